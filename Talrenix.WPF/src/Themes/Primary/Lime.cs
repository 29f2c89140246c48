/*
 * Fills a PrimaryPalette with the lime 50–900 scale and the LimeA100 to LimeA700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Lime : PrimaryPalette
    {
        /// <summary>
        /// All three foregrounds, for Color (500), Light (300) and Dark (700), are black.
        /// </summary>
        public Lime()
            : base(
                Colors.Lime50,
                Colors.Lime100, 
                Colors.Lime200, 
                Colors.Lime300,
                Colors.Lime400, 
                Colors.Lime500, 
                Colors.Lime600, 
                Colors.Lime700, 
                Colors.Lime800, 
                Colors.Lime900,

                Colors.LimeA100,
                Colors.LimeA200,
                Colors.LimeA400,
                Colors.LimeA700, 
                Colors.Black,
                Colors.Black, 
                Colors.Black)
        {
        }
    }
}
