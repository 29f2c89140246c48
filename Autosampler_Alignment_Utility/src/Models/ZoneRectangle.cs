/*
 * Plain settable data for one drawn shape: a zone boundary, landmark, test point or origin mark.
 * DrawZones finds a shape by ZoneKey, RectangleIndex and RName together, then changes its Fill and
 * Opacity in place.
 */
using System.Windows;
using System.Windows.Media;

namespace Autosampler_Alignment_Utility.Models
{
    public class ZoneRectangle
    {
        public int ZoneKey { get; set; }
        public int RectangleIndex { get; set; }
        public RectangleName RName { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int CanvasLeft { get; set; }
        public int CanvasTop { get; set; }
        public double Opacity { get; set; }
        public Thickness Margin { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public int StrokeThickness { get; set; }
        public int RadiusX { get; set; }
        public int RadiusY { get; set; }
    }
}
