/*
 * Fills a PrimaryPalette with the pink 50–900 scale and its four A shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Pink : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds alternate: white on Color (500), black on the lighter Light (300), white on
        /// Dark (700).
        /// </summary>
        public Pink()
            : base(
                Colors.Pink50,
                Colors.Pink100,
                Colors.Pink200, 
                Colors.Pink300, 
                Colors.Pink400,
                Colors.Pink500,
                Colors.Pink600, 
                Colors.Pink700,
                Colors.Pink800,
                Colors.Pink900,
                Colors.PinkA100,
                Colors.PinkA200,
                Colors.PinkA400,
                Colors.PinkA700,
                Colors.White,
                Colors.Black,
                Colors.White)
        {
        }
    }
}
