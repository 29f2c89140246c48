using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Amber accent
	/// </summary>
	public class Amber : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Amber()
			: base(Colors.AmberA100, 
                   Colors.AmberA200, 
                   Colors.AmberA400, 
                   Colors.AmberA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
