using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Lime accent
	/// </summary>
	public class Lime : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Lime()
			: base(Colors.LimeA100, 
                   Colors.LimeA200, 
                   Colors.LimeA400, 
                   Colors.LimeA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
