/*
 * Fills a PrimaryPalette with the yellow 50–900 scale and its four A shades, in the order the
 * constructor expects.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Yellow : PrimaryPalette
    {
        /// <summary>
        /// Black is passed for all three foregrounds, those of Color (500), Light (300) and Dark
        /// (700).
        /// </summary>
        public Yellow()
            : base(
                Colors.Yellow50,
                Colors.Yellow100, 
                Colors.Yellow200, 
                Colors.Yellow300, 
                Colors.Yellow400, 
                Colors.Yellow500, 
                Colors.Yellow600, 
                Colors.Yellow700, 
                Colors.Yellow800, 
                Colors.Yellow900,

                Colors.YellowA100, 
                Colors.YellowA200, 
                Colors.YellowA400, 
                Colors.YellowA700,
                Colors.Black, 
                Colors.Black, 
                Colors.Black)
        {
        }
    }
}
