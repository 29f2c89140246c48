using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

    /// <summary>
    ///     Pink accent
    /// </summary>
    public class Pink : AccentPalette
    {

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Pink()
            : base(Colors.PinkA100, 
                   Colors.PinkA200, 
                   Colors.PinkA400, 
                   Colors.PinkA700, 
                   Colors.White, 
                   Colors.White, 
                   Colors.White) {}

    }
}
