using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     LightGreen accent
	/// </summary>
	public class LightGreen : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public LightGreen()
			: base(Colors.LightGreenA100, 
                   Colors.LightGreenA200, 
                   Colors.LightGreenA400, 
                   Colors.LightGreenA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
