using System.Windows.Controls;

namespace Autosampler_Alignment_Utility.Views
{
    /// <summary>
    /// One selectable zone label, bound to a ZoneLabelViewModel.
    /// </summary>
    public partial class ZoneLabelView : UserControl
    {
        public ZoneLabelView()
        {
            InitializeComponent();
        }
    }
}
