/*
 * Fills a PrimaryPalette with the amber scale from 50 to 900 and its four A shades, so Theme can
 * turn them into brushes.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Amber : PrimaryPalette
    {
        /// <summary>
        /// Black is passed as the foreground for all three of Color (500), Light (300) and Dark
        /// (700).
        /// </summary>
        public Amber()
            : base(
                Colors.Amber50,
                Colors.Amber100,
                Colors.Amber200, 
                Colors.Amber300,
                Colors.Amber400, 
                Colors.Amber500,
                Colors.Amber600,
                Colors.Amber700,
                Colors.Amber800,
                Colors.Amber900,

                Colors.AmberA100,
                Colors.AmberA200,
                Colors.AmberA400,
                Colors.AmberA700, 
                Colors.Black,
                Colors.Black, 
                Colors.Black)
        {
        }
    }
}
