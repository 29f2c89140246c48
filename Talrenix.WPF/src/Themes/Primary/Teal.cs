/*
 * Fills a PrimaryPalette with the teal 50–900 scale and the TealA100 to TealA700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Teal : PrimaryPalette
    {
        /// <summary>
        /// White is the foreground on Color (500) and Dark (700); Light (300) takes black.
        /// </summary>
        public Teal()
            : base(
                Colors.Teal50,
                Colors.Teal100,
                Colors.Teal200,
                Colors.Teal300,
                Colors.Teal400,
                Colors.Teal500,
                Colors.Teal600,
                Colors.Teal700,
                Colors.Teal800,
                Colors.Teal900,
                Colors.TealA100,
                Colors.TealA200,
                Colors.TealA400,
                Colors.TealA700,
                Colors.White,
                Colors.Black,
                Colors.White)
        {
        }
    }
}
