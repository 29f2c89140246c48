/*
 * Fills a PrimaryPalette with the deep purple 50–900 scale followed by its A100, A200, A400 and
 * A700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class DeepPurple : PrimaryPalette
    {
        /// <summary>
        /// White is passed for all three foregrounds, so Color (500), Light (300) and Dark (700)
        /// all carry white foregrounds.
        /// </summary>
        public DeepPurple()
            : base(
                Colors.DeepPurple50,
                Colors.DeepPurple100,
                Colors.DeepPurple200,
                Colors.DeepPurple300, 
                Colors.DeepPurple400, 
                Colors.DeepPurple500, 
                Colors.DeepPurple600, 
                Colors.DeepPurple700, 
                Colors.DeepPurple800, 
                Colors.DeepPurple900,
                Colors.DeepPurpleA100,
                Colors.DeepPurpleA200,
                Colors.DeepPurpleA400,
                Colors.DeepPurpleA700,
                Colors.White, 
                Colors.White, 
                Colors.White)
        {
        }
    }
}
