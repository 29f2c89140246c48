using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     DeepPurple accent
	/// </summary>
	public class DeepPurple : AccentPalette
    {

        /// <summary>
        ///     Default constructor
        /// </summary>
        public DeepPurple()
		    : base(Colors.DeepPurpleA100, 
                   Colors.DeepPurpleA200, 
                   Colors.DeepPurpleA400, 
                   Colors.DeepPurpleA700, 
                   Colors.White, 
                   Colors.White, 
                   Colors.White) {}

	}
}
