/*
 * Fills a PrimaryPalette with the brown 50–900 scale, reusing Brown100, 200, 400 and 700 in the
 * four A-shade slots.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class Brown : PrimaryPalette
    {
        /// <summary>
        /// White is passed for all three foregrounds, those of Color (500), Light (300) and Dark
        /// (700).
        /// </summary>
        public Brown()
            : base(
                Colors.Brown50, 
                Colors.Brown100, 
                Colors.Brown200, 
                Colors.Brown300,
                Colors.Brown400, 
                Colors.Brown500, 
                Colors.Brown600, 
                Colors.Brown700, 
                Colors.Brown800, 
                Colors.Brown900,

                Colors.Brown100, 
                Colors.Brown200, 
                Colors.Brown400,
                Colors.Brown700,
                Colors.White,
                Colors.White,  
                Colors.White)
        {
        }
    }
}
