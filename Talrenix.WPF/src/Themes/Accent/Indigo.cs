using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Indigo accent
	/// </summary>
	public class Indigo : AccentPalette
    {

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Indigo()
		    : base(Colors.IndigoA100, 
                   Colors.IndigoA200, 
                   Colors.IndigoA400, 
                   Colors.IndigoA700, 
                   Colors.White, 
                   Colors.White, 
                   Colors.White) {}

	}
}
