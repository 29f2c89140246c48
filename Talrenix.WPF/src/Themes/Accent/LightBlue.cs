using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     LightBlue accent
	/// </summary>
	public class LightBlue : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public LightBlue()
			: base(Colors.LightBlueA100, 
                   Colors.LightBlueA200, 
                   Colors.LightBlueA400, 
                   Colors.LightBlueA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.White) { }

	}
}
