/*
 * Pairs a zone's label view model with its view by setting the view's DataContext, and exposes the
 * view as a UserControl. DrawZones reaches the view model through the public field to wire up
 * selection events.
 */
using Autosampler_Alignment_Utility.ViewModels;
using Autosampler_Alignment_Utility.Views;
using System.Windows.Controls;

namespace Autosampler_Alignment_Utility.Models
{
    public class ZoneLabels
    {
        public ZoneLabelViewModel _zoneLabelViewModel;
        public ZoneLabelView _zoneLabelView;
        UserControl _zoneLabelControl;
        public UserControl ZoneLabelControl { get { return _zoneLabelControl; } set { _zoneLabelControl = value; } }

        public ZoneLabels(ZoneInfo zoneInfo, int zoneKey, int startingIndex = 0)
        {
            _zoneLabelViewModel = new ZoneLabelViewModel(zoneInfo, zoneKey, startingIndex);
            _zoneLabelView = new ZoneLabelView() { DataContext = _zoneLabelViewModel };

            ZoneLabelControl = _zoneLabelView;
        }
    }
}
