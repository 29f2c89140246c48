/*
 * Supplies the red accent palette: the RedA100, A200, A400 and A700 shades plus white three times,
 * handed to the AccentPalette constructor.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent
{
    public class Red : AccentPalette
    {
        public Red()
            : base(
                Colors.RedA100,
                Colors.RedA200,
                Colors.RedA400,
                Colors.RedA700, 
                Colors.White, 
                Colors.White,  
                Colors.White)
        {
        }
    }
}
