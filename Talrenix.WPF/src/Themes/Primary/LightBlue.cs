/*
 * Fills a PrimaryPalette with the light blue 50–900 scale and its A100, A200, A400 and A700
 * shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class LightBlue : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds run black on Color (500), black on Light (300) and white on Dark (700), the
        /// last argument.
        /// </summary>
        public LightBlue()
            : base(
                Colors.LightBlue50,
                Colors.LightBlue100, 
                Colors.LightBlue200,
                Colors.LightBlue300,
                Colors.LightBlue400,
                Colors.LightBlue500, 
                Colors.LightBlue600,
                Colors.LightBlue700,
                Colors.LightBlue800,
                Colors.LightBlue900,
                Colors.LightBlueA100,
                Colors.LightBlueA200,
                Colors.LightBlueA400,
                Colors.LightBlueA700,
                Colors.Black,
                Colors.Black,
                Colors.White)
        {
        }
    }
}
