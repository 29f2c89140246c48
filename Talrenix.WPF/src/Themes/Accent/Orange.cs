using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     Orange accent
	/// </summary>
	public class Orange : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Orange()
			: base(Colors.OrangeA100, 
                   Colors.OrangeA200, 
                   Colors.OrangeA400, 
                   Colors.OrangeA700, 
                   Colors.Black, 
                   Colors.Black, 
                   Colors.Black) { }

	}
}
