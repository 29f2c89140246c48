/*
 * Builds a fixed navy-grey primary palette by passing fourteen shades and three contrast colours
 * to the PrimaryPalette base constructor, adding nothing else.
 */
using System.Windows.Media;
namespace Talrenix.WPF.Themes.Primary
{
    public class NavyGrey : PrimaryPalette
    {
        /// <summary>
        /// The accent slots A100, A200, A400 and A700 reuse the plain 100, 200, 400 and 700 shades,
        /// and White fills all three contrast arguments.
        /// </summary>
        public NavyGrey() 
            : base(Colors.NavyGrey50, // 50
                Colors.NavyGrey100, // 100
                Colors.NavyGrey200, // 200
                Colors.NavyGrey300, // 300
                Colors.NavyGrey400, // 400
                Colors.NavyGrey500, // 500
                Colors.NavyGrey600, // 600
                Colors.NavyGrey700, // 700
                Colors.NavyGrey800, // 800
                Colors.NavyGrey900, // 900
                Colors.NavyGrey100, // A100
                Colors.NavyGrey200, // A200
                Colors.NavyGrey400, // A400
                Colors.NavyGrey700, // A700
                Colors.White, // ContrastLightThreshold50
                Colors.White, // ContrastLightThreshold100
                Colors.White) // ContrastLightThreshold200
        {
        }
    }
}
