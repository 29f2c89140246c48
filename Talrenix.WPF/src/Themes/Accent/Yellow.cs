using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Yellow accent
	/// </summary>
	public class Yellow : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Yellow()
			: base(Colors.YellowA100, 
                   Colors.YellowA200, 
                   Colors.YellowA400, 
                   Colors.YellowA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
