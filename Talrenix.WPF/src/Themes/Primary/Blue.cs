/*
 * Fills a PrimaryPalette with the blue 50–900 scale and its A100–A700 shades;
 * PrimaryPalette.Create also returns it for any unlisted PrimaryColor.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Blue : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds are white on Color (500), black on Light (300) and white on Dark (700).
        /// </summary>
        public Blue()
            : base(
                Colors.Blue50,
                Colors.Blue100,
                Colors.Blue200, 
                Colors.Blue300,
                Colors.Blue400,
                Colors.Blue500, 
                Colors.Blue600,
                Colors.Blue700,
                Colors.Blue800,
                Colors.Blue900,
                Colors.BlueA100, 
                Colors.BlueA200, 
                Colors.BlueA400, 
                Colors.BlueA700,
                Colors.White,
                Colors.Black,  
                Colors.White)
        {
        }
    }
}
