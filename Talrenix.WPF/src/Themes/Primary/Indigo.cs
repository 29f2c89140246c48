/*
 * Fills a PrimaryPalette with the indigo 50–900 scale and its four A shades; the constructor maps
 * 500, 300 and 700 to Color, Light and Dark.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Indigo : PrimaryPalette
    {
        /// <summary>
        /// White is used for all three foregrounds.
        /// </summary>
        public Indigo()
            : base(
                Colors.Indigo50,
                Colors.Indigo100, 
                Colors.Indigo200, 
                Colors.Indigo300, 
                Colors.Indigo400, 
                Colors.Indigo500, 
                Colors.Indigo600, 
                Colors.Indigo700, 
                Colors.Indigo800, 
                Colors.Indigo900,
                Colors.IndigoA100, 
                Colors.IndigoA200, 
                Colors.IndigoA400, 
                Colors.IndigoA700,
                Colors.White,
                Colors.White, 
                Colors.White)
        {
        }
    }
}
