/*
 * Fills a PrimaryPalette with the blue-gray 50–900 scale; no A shades are passed, so the four
 * accent slots reuse BlueGray100, 200, 400 and 700.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class BlueGray : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds: white on Color (500), black on Light (300), white on Dark (700).
        /// </summary>
        public BlueGray()
            : base(
                Colors.BlueGray50,
                Colors.BlueGray100,
                Colors.BlueGray200, 
                Colors.BlueGray300, 
                Colors.BlueGray400, 
                Colors.BlueGray500, 
                Colors.BlueGray600, 
                Colors.BlueGray700,
                Colors.BlueGray800,
                Colors.BlueGray900,

                Colors.BlueGray100, 
                Colors.BlueGray200,
                Colors.BlueGray400,
                Colors.BlueGray700, 
                Colors.White, 
                Colors.Black, 
                Colors.White)
        {
        }
    }
}
