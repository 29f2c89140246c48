/*
 * Fills a PrimaryPalette with the purple 50–900 scale and its A100, A200, A400 and A700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Purple : PrimaryPalette
    {
        /// <summary>
        /// White is passed for all three foregrounds: Color (500), Light (300) and Dark (700).
        /// </summary>
        public Purple()
            : base(
                Colors.Purple50,
                Colors.Purple100,
                Colors.Purple200,
                Colors.Purple300, 
                Colors.Purple400,
                Colors.Purple500,
                Colors.Purple600, 
                Colors.Purple700,
                Colors.Purple800,
                Colors.Purple900,
                Colors.PurpleA100,
                Colors.PurpleA200,
                Colors.PurpleA400,
                Colors.PurpleA700,
                Colors.White, 
                Colors.White, 
                Colors.White)
        {
        }
    }
}
