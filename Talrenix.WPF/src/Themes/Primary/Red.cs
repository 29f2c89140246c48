/*
 * Fills a PrimaryPalette with the red 50–900 scale and its four A shades; the accent Red palette
 * uses the same A shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Red : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds: white on Color (500), black on Light (300), white on Dark (700).
        /// </summary>
        public Red()
            : base(
                Colors.Red50, 
                Colors.Red100, 
                Colors.Red200, 
                Colors.Red300, 
                Colors.Red400, 
                Colors.Red500, 
                Colors.Red600, 
                Colors.Red700, 
                Colors.Red800, 
                Colors.Red900,

                Colors.RedA100,
                Colors.RedA200,
                Colors.RedA400,
                Colors.RedA700,
                Colors.White,
                Colors.Black,
                Colors.White)
        {
        }
    }
}
