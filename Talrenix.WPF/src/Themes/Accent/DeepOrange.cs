using System.Windows.Media;

namespace Talrenix.WPF.Themes.Accent {

	/// <summary>
	///     DeepOrange accent
	/// </summary>
	public class DeepOrange : AccentPalette
	{

        /// <summary>
        ///     Default constructor
        /// </summary>
        public DeepOrange()
			: base(Colors.DeepOrangeA100, 
                   Colors.DeepOrangeA200, 
                   Colors.DeepOrangeA400, 
                   Colors.DeepOrangeA700, 
                   Colors.White, 
                   Colors.Black, 
                   Colors.White) { }

    }
}
