/*
 * Fills a PrimaryPalette with the orange 50–900 scale and the OrangeA100 to OrangeA700 shades.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Orange : PrimaryPalette
    {
        /// <summary>
        /// Black is the foreground on all three of Color (500), Light (300) and Dark (700), unlike
        /// DeepOrange, whose Dark foreground is white.
        /// </summary>
        public Orange()
            : base(
                Colors.Orange50, 
                Colors.Orange100, 
                Colors.Orange200, 
                Colors.Orange300, 
                Colors.Orange400, 
                Colors.Orange500,
                Colors.Orange600,
                Colors.Orange700,
                Colors.Orange800,
                Colors.Orange900,

                Colors.OrangeA100,
                Colors.OrangeA200, 
                Colors.OrangeA400, 
                Colors.OrangeA700,
                Colors.Black,
                Colors.Black, 
                Colors.Black)
        {
        }
    }
}
