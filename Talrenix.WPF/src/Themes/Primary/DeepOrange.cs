/*
 * Fills a PrimaryPalette with the deep orange 50–900 scale and its four A shades, in the
 * constructor's fixed order.
 */
using System.Windows;
using System.Windows.Media;

namespace Talrenix.WPF.Themes.Primary
{
    public class DeepOrange : PrimaryPalette
    {
        /// <summary>
        /// Black is the foreground for Color (500) and Light (300); only Dark (700) switches to
        /// white.
        /// </summary>
        public DeepOrange()
            : base(
                Colors.DeepOrange50,
                Colors.DeepOrange100,
                Colors.DeepOrange200, 
                Colors.DeepOrange300, 
                Colors.DeepOrange400, 
                Colors.DeepOrange500, 
                Colors.DeepOrange600, 
                Colors.DeepOrange700, 
                Colors.DeepOrange800, 
                Colors.DeepOrange900,

                Colors.DeepOrangeA100,
                Colors.DeepOrangeA200, 
                Colors.DeepOrangeA400, 
                Colors.DeepOrangeA700,
                Colors.Black,
                Colors.Black, 
                Colors.White)
        {
        }
    }
}
