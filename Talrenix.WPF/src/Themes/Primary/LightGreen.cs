/*
 * Fills a PrimaryPalette with the light green 50–900 scale and its four A shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class LightGreen : PrimaryPalette
    {
        /// <summary>
        /// Black is passed for all three foregrounds, including Dark (700), unlike Green, whose
        /// Dark foreground is white.
        /// </summary>
        public LightGreen()
            : base(
                Colors.LightGreen50, 
                Colors.LightGreen100, 
                Colors.LightGreen200,
                Colors.LightGreen300, 
                Colors.LightGreen400, 
                Colors.LightGreen500, 
                Colors.LightGreen600, 
                Colors.LightGreen700,
                Colors.LightGreen800, 
                Colors.LightGreen900,
                Colors.LightGreenA100,
                Colors.LightGreenA200,
                Colors.LightGreenA400,
                Colors.LightGreenA700,
                Colors.Black, 
                Colors.Black, 
                Colors.Black)
        {
        }
    }
}
