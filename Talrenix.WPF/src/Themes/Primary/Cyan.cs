/*
 * Fills a PrimaryPalette with the cyan 50–900 scale and its A100, A200, A400 and A700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Cyan : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds are black on Color (500) and Light (300) but white on the darker Dark (700).
        /// </summary>
        public Cyan()
            : base(
                Colors.Cyan50,
                Colors.Cyan100,
                Colors.Cyan200,
                Colors.Cyan300,
                Colors.Cyan400,
                Colors.Cyan500,
                Colors.Cyan600,
                Colors.Cyan700,
                Colors.Cyan800,
                Colors.Cyan900,
                Colors.CyanA100,
                Colors.CyanA200,
                Colors.CyanA400,
                Colors.CyanA700,
                Colors.Black,
                Colors.Black,
                Colors.White)
        {
        }
    }
}
