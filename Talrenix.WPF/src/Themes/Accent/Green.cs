using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Green accent
	/// </summary>
	public class Green : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Green()
			: base(Colors.GreenA100, 
                   Colors.GreenA200, 
                   Colors.GreenA400, 
                   Colors.GreenA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
