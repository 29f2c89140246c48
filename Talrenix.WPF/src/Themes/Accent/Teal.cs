using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Teal accent
	/// </summary>
	public class Teal : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Teal()
			: base(Colors.TealA100, 
                   Colors.TealA200, 
                   Colors.TealA400, 
                   Colors.TealA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
