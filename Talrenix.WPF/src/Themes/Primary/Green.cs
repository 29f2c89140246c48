/*
 * Fills a PrimaryPalette with the green 50–900 scale and the GreenA100 to GreenA700 accent shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Green : PrimaryPalette
    {
        /// <summary>
        /// Black serves as foreground for Color (500) and Light (300); Dark (700) gets white.
        /// </summary>
        public Green()
            : base(
                Colors.Green50, 
                Colors.Green100, 
                Colors.Green200, 
                Colors.Green300, 
                Colors.Green400, 
                Colors.Green500, 
                Colors.Green600,
                Colors.Green700, 
                Colors.Green800, 
                Colors.Green900,

                Colors.GreenA100,
                Colors.GreenA200,
                Colors.GreenA400,
                Colors.GreenA700,
                Colors.Black,
                Colors.Black,  
                Colors.White)
        {
        }
    }
}
