using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

    /// <summary>
    ///     Purple accent
    /// </summary>
    public class Purple : AccentPalette
    {

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Purple()
            : base(Colors.PurpleA100, 
                   Colors.PurpleA200, 
                   Colors.PurpleA400, 
                   Colors.PurpleA700, 
                   Colors.White, 
                   Colors.White, 
                   Colors.White) {}

    }
}
