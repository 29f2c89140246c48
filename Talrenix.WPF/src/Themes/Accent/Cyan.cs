using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Cyan accent
	/// </summary>
	public class Cyan : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Cyan()
			: base(Colors.CyanA100, 
                   Colors.CyanA200, 
                   Colors.CyanA400, 
                   Colors.CyanA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
