using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Blue accent
	/// </summary>
	public class Blue : AccentPalette
    {

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Blue()
		    : base(Colors.BlueA100, 
                   Colors.BlueA200, 
                   Colors.BlueA400, 
                   Colors.BlueA700, 
                   Colors.White, 
                   Colors.White, 
                   Colors.White) {}

	}
}
