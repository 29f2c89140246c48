/*
 * Fills a PrimaryPalette with the navy gray 50–900 scale; with no A shades given, NavyGray100,
 * 200, 400 and 700 fill the accent slots.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class NavyGray : PrimaryPalette
    {
        /// <summary>
        /// White is the foreground for Color (500), Light (300) and Dark (700).
        /// </summary>
        public NavyGray()
            : base(
                Colors.NavyGray50,
                Colors.NavyGray100,
                Colors.NavyGray200,
                Colors.NavyGray300,
                Colors.NavyGray400,
                Colors.NavyGray500,
                Colors.NavyGray600,
                Colors.NavyGray700,
                Colors.NavyGray800,
                Colors.NavyGray900,

                Colors.NavyGray100,
                Colors.NavyGray200,
                Colors.NavyGray400,
                Colors.NavyGray700, 
                Colors.White, 
                Colors.White, 
                Colors.White)
        {
        }
    }
}
