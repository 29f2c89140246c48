/*
 * Fills a PrimaryPalette with the gray 50–900 scale, reusing Gray100, 200, 400 and 700 as its four
 * A-shade values.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Gray : PrimaryPalette
    {
        /// <summary>
        /// Foregrounds are black on Color (500) and Light (300), white on Dark (700).
        /// </summary>
        public Gray()
            : base(
                Colors.Gray50,
                Colors.Gray100, 
                Colors.Gray200, 
                Colors.Gray300,
                Colors.Gray400, 
                Colors.Gray500, 
                Colors.Gray600, 
                Colors.Gray700, 
                Colors.Gray800, 
                Colors.Gray900,

                Colors.Gray100,
                Colors.Gray200,
                Colors.Gray400,
                Colors.Gray700,
                Colors.Black, 
                Colors.Black, 
                Colors.White)
        {
        }
    }
}
