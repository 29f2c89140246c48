/*
 * Builds the shapes drawn for an alignment layout and keeps their colours in step with alignment
 * progress. The constructor turns every zone of the alignment data into one boundary rectangle
 * plus one circle per landmark and per test point, all in a single flat collection. It also
 * creates a label and a selection handler for each zone, alongside a write-status list keyed by
 * zone index. A shape is found by its zone key, index and kind taken together. The colour update
 * methods and the selection handler recolour shapes and broadcast a PopulateZone message through
 * the portal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talrenix.Portal;
using System.Windows.Media;
using Autosampler_Alignment_Utility.ViewModels;

namespace Autosampler_Alignment_Utility.Models
{
    public class DrawZones
    {
        /// <summary>
        /// Half the 20-unit mark size, so the rounded rectangles used as marks draw as circles.
        /// </summary>
        private const int MARK_RADIUS = 10;
        private ObservableCollection<ZoneRectangle> _zoneCollection;
        private ObservableCollection<ZoneLabels> _zoneLabelCollection;
        /// <summary>
        /// Ends up pointing at the label of the last zone built; every label is also kept in
        /// _zoneLabelCollection.
        /// </summary>
        private ZoneLabels _zoneLabels;
        private List<ZoneWriteStatus> _zoneWriteStatus;

        public ZoneLabels ZoneLabels { get { return _zoneLabels; } }
        public ObservableCollection<ZoneRectangle> GetZoneCollecion { get { return _zoneCollection; } }
        public ObservableCollection<ZoneLabels> GetZoneLabelCollection { get { return _zoneLabelCollection; } }
        private Portal Portal { get; set; }
        private AlignmentData AlignmentData { get; set; }
        public int ActiveZone { get; set; }
        /// <summary>
        /// The first entry of the alignment data's ZOrder, or 0 when there is none; it is passed to
        /// each ZoneLabels.
        /// </summary>
        private int StartingIndex { get; set; }
        public List<ZoneWriteStatus> ZoneWriteStatus { get { return _zoneWriteStatus; } }
        private readonly Brush MarkUnsaved = Brushes.LightGray;
        /// <summary>
        /// MarkSaved and ZoneSaved use the same colour code but are separate brush instances.
        /// </summary>
        private readonly Brush MarkSaved = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F9D58");
        private readonly Brush MarkInTransition = (SolidColorBrush)new BrushConverter().ConvertFromString("#F4B400");
        private readonly Brush MarkArived = (SolidColorBrush)new BrushConverter().ConvertFromString("#4285F4");
        private readonly Brush MarkSettingZHeight = (SolidColorBrush)new BrushConverter().ConvertFromString("#000000");
        private readonly Brush ZoneSaved = (SolidColorBrush)new BrushConverter().ConvertFromString("#0F9D58");
        /// <summary>
        /// Transparent fill for zone boundaries by default, and for marks of zones that are neither
        /// active nor written.
        /// </summary>
        private Brush MarkUnobserved = Brushes.Transparent;


        /// <summary>
        /// When doOriginOnly is true, an Origin mark and a status entry are added ahead of the
        /// zones.
        /// </summary>
        public DrawZones(Portal portal, AlignmentData alignmentData, bool doOriginOnly)
        {
            Portal = portal;
            AlignmentData = alignmentData;

            if (AlignmentData != null)
                if (AlignmentData.ZOrder.Count > 0)
                    StartingIndex = AlignmentData.ZOrder[0];

            CreateZoneRectangles(alignmentData, doOriginOnly);
        }

        private void CreateZoneRectangles(AlignmentData aData, bool doOriginOnly)
        {
            // The zone keys start at 0 from the first entry in ZoneParameters, so zoneKey begins one
            // below that.
            int zoneKey = -1;
            _zoneLabelCollection = null;
            _zoneCollection = new ObservableCollection<ZoneRectangle>();
            _zoneLabelCollection = new ObservableCollection<ZoneLabels>();
            _zoneWriteStatus = new List<ZoneWriteStatus>();
            ZoneRectangle rectangle = null;

            // Origin-only mode adds a status entry with Index -1, which matches no zone key. It
            // also adds an Origin circle at the canvas corner whose ZoneKey 0 is shared with the
            // first zone.
            if (doOriginOnly)
            {
                _zoneWriteStatus.Add(
                    new ZoneWriteStatus()
                    {
                        Index = zoneKey,
                        Description = "Performing Home/Origin alignment only.",
                        Written = false
                    });

                rectangle = new ZoneRectangle()
                {
                    ZoneKey = 0,
                    RectangleIndex = 0,
                    RName = RectangleName.Origin,
                    Height = 20,
                    Width = 20,
                    RadiusX = MARK_RADIUS,
                    RadiusY = MARK_RADIUS,
                    StrokeThickness = 1,
                    Stroke = Brushes.Black,
                    CanvasLeft = 0,
                    CanvasTop = 0,
                    Opacity = 1.0,
                    Fill = MarkArived
                };
                _zoneCollection.Add(rectangle);
            }

            // rIdx counts zones, so a boundary rectangle's RectangleIndex equals its zone key;
            // landmark and test point indexes restart at 0 for each zone.
            int rIdx = 0;
            foreach (ZoneInfo zInfo in aData.ZoneParameters)
            {
                // zoneKey is the zone's 0-based position in ZoneParameters, and the same key is
                // given to the status entry, every shape and the label of that zone.
                zoneKey++; //The count of zones in the alignment XML for model the ZoneKey masters
                _zoneWriteStatus.Add(
                    new ZoneWriteStatus()
                    {
                        Index = zoneKey,
                        Description = zInfo.Description,
                        Written = false
                    });

                //Get Current Zone boundaries
                int w = (int)(Convert.ToDouble(zInfo.LowerRight_X) - Convert.ToDouble(zInfo.UpperLeft_X));
                // Like the width above, the height is a corner difference cut toward zero by the
                // int cast: corners at Y 100.7 and 300 give 199, and CanvasTop is cast the same
                // way to 100.
                int h = (int)(Convert.ToDouble(zInfo.LowerRight_Y) - Convert.ToDouble(zInfo.UpperLeft_Y));

                //Create Rectangle to represent Zone Boundary
                rectangle = new ZoneRectangle()
                {
                    ZoneKey = zoneKey,
                    RectangleIndex = rIdx++,
                    RName = RectangleName.Zone,
                    Height = h,
                    Width = w,
                    RadiusX = 02,
                    RadiusY = 02,
                    StrokeThickness = 2,
                    Stroke = Brushes.Black,
                    CanvasLeft = (int)Convert.ToDouble(zInfo.UpperLeft_X),
                    CanvasTop = (int)Convert.ToDouble(zInfo.UpperLeft_Y),
                    Opacity = 0.15,
                    Fill = MarkUnobserved
                };
                _zoneCollection.Add(rectangle);

                //Land Marks for the Zone
                int lmIdx = 0;
                foreach (LandMark lm in zInfo.LandMarks)
                {
                    int w1 = 20, h1 = 20;
                    int posX = 0;
                    // An unparsable X leaves the mark at 0 with no display offset; otherwise the
                    // offset is added when it parses. Example: X "150" with DisplayOffsetX "25"
                    // gives posX 175 and CanvasLeft 165, which centres the 20-wide circle on that
                    // point.
                    if (double.TryParse(lm.X, out var xPos))
                    {
                        posX = Convert.ToInt32(xPos);

                        if (zInfo.DisplayOffsetX != null)
                            if (double.TryParse(zInfo.DisplayOffsetX, out var offsetX))
                                posX = Convert.ToInt32(xPos + offsetX);
                    }

                    int posY = 0;
                    if (double.TryParse(lm.Y, out var yPos))
                    {
                        posY = Convert.ToInt32(yPos);
                        if (zInfo.DisplayOffsetY != null)
                            if (double.TryParse(zInfo.DisplayOffsetY, out var offsetY))
                                posY = Convert.ToInt32(yPos + offsetY);
                    }

                    rectangle = new ZoneRectangle()
                    {
                        ZoneKey = zoneKey,
                        RectangleIndex = lmIdx++,
                        RName = RectangleName.LandMark,
                        Height = h1,
                        Width = w1,
                        CanvasLeft = posX - (int)(0.5 * w1),
                        CanvasTop = posY - (int)(0.5 * h1),
                        Opacity = 1.0,
                        Stroke = Brushes.Black,
                        StrokeThickness = 1,
                        Fill = MarkUnobserved,
                        RadiusX = MARK_RADIUS,
                        RadiusY = MARK_RADIUS
                    };
                    _zoneCollection.Add(rectangle);
                }
                //Test Points for Zone
                int tpIdx = 0;
                // Test points follow the same placement rules as landmarks, with their own index
                // count starting from 0.
                foreach (TestPoint tp in zInfo.TestPoints)
                {
                    int w2 = 20, h2 = 20;
                    int tPosX = 0;
                    if (double.TryParse(tp.X, out var xPos))
                    {
                        tPosX = Convert.ToInt32(xPos);

                        if (zInfo.DisplayOffsetX != null)
                            if (double.TryParse(zInfo.DisplayOffsetX, out var offsetX))
                                tPosX = Convert.ToInt32(xPos + offsetX);
                    }

                    int tPosY = 0;
                    if (double.TryParse(tp.Y, out var yPos))
                    {
                        tPosY = Convert.ToInt32(yPos);

                        if (zInfo.DisplayOffsetY != null)
                            if (double.TryParse(zInfo.DisplayOffsetY, out var offsetY))
                                tPosY = Convert.ToInt32(yPos + offsetY);
                    }

                    rectangle = new ZoneRectangle()
                    {
                        ZoneKey = zoneKey,
                        RectangleIndex = tpIdx++,
                        RName = RectangleName.TestPoint,
                        Height = h2,
                        Width = w2,
                        CanvasLeft = tPosX - (int)(0.5 * w2),
                        CanvasTop = tPosY - (int)(0.5 * h2),
                        Opacity = 1.0,
                        Fill = MarkUnobserved,
                        Stroke = Brushes.Black,
                        StrokeThickness = 1,
                        RadiusX = MARK_RADIUS,
                        RadiusY = MARK_RADIUS
                    };

                    _zoneCollection.Add(rectangle);
                }

                // Each label gets the zone key and StartingIndex, and its messenger is wired to
                // the selection handler below so that choosing a zone recolours the shapes.
                _zoneLabels = new ZoneLabels(zInfo, zoneKey, StartingIndex);
                _zoneLabelCollection.Add(_zoneLabels);

                _zoneLabels._zoneLabelViewModel.ZoneChangeMessenger += _zoneLabelViewModel_ZoneSelectionChanged;
                _zoneLabels._zoneLabelViewModel.RBIsChecked = _zoneLabels._zoneLabelViewModel.RBIsChecked;
            }
        }

        /// <summary>
        /// Clearing the written flag first also paints every shape of the zone with ZoneSaved and
        /// sends the PopulateZone broadcast. The loop then repaints the marks and the boundary, so
        /// it must come after that call. An Origin mark sharing key 0 keeps its ZoneSaved fill.
        /// </summary>
        public void RevertZoneToDefaultColors(int zoneKey)
        {
            UpdateWriteStatusForZone(zoneKey, false);

            foreach (ZoneRectangle zr in _zoneCollection)
            {
                if (zr.ZoneKey.Equals(zoneKey) && (zr.RName.Equals(RectangleName.LandMark) || zr.RName.Equals(RectangleName.TestPoint)))
                {
                    zr.Fill = MarkUnsaved;
                }
                else if (zr.ZoneKey.Equals(zoneKey) && zr.RName.Equals(RectangleName.Zone))
                {
                    zr.Fill = MarkUnobserved;
                }
            }
        }

        /// <summary>
        /// Only the shape that matches key, index and kind together changes. A status with no case
        /// leaves the fill as it was, and the broadcast is sent even when nothing matched.
        /// </summary>
        public void UpdateZonePointColor(int zoneKey, int rectIdx, RectangleName name, FocusedZone.Status status)
        {
            foreach (ZoneRectangle zr in _zoneCollection)
            {
                if (zr.ZoneKey.Equals(zoneKey))
                {
                    if (zr.RectangleIndex.Equals(rectIdx))
                    {
                        if (zr.RName.Equals(name))
                        {
                            switch (status)
                            {
                                case FocusedZone.Status.InTransition:
                                    zr.Fill = MarkInTransition;
                                    break;
                                case FocusedZone.Status.InLocation:
                                    zr.Fill = MarkArived;
                                    break;
                                case FocusedZone.Status.Marked:
                                    zr.Fill = MarkSaved;
                                    break;
                                case FocusedZone.Status.Error:
                                    zr.Fill = Brushes.Red;
                                    break;
                                case FocusedZone.Status.SettingZHeight:
                                    zr.Fill = MarkSettingZHeight;
                                    break;
                                case FocusedZone.Status.ZHeightSet:
                                    zr.Fill = Brushes.LimeGreen;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            BroadCastEventArgs e = new BroadCastEventArgs()
            {
                Topic = BroadCastEventArgs.BroadCastTopics.PopulateZone,
            };
            Portal.BroadcastMessage(e);
        }

        /// <summary>
        /// Every shape of the zone is filled with ZoneSaved whatever the value of status. The
        /// Select calls change items as a side effect, and ToList forces the deferred queries to
        /// run; without it nothing would be updated.
        /// </summary>
        public void UpdateWriteStatusForZone(int zoneKey, bool status)
        {
            _zoneWriteStatus.Where(x => x.Index.Equals(zoneKey)).Select(y => { y.Written = status; return y; }).ToList();
            _zoneCollection.Where(x => x.ZoneKey.Equals(zoneKey)).Select(y => { y.Fill = ZoneSaved; return y; }).ToList();

            BroadCastEventArgs e = new BroadCastEventArgs()
            {
                Topic = BroadCastEventArgs.BroadCastTopics.PopulateZone,
            };
            Portal.BroadcastMessage(e);
        }

        /// <summary>
        /// Basically, this runs after a zone has been successfully written to the autosampler controller; the idea is to automatically reset the
        /// ZoneLabelViewModel's RBIsChecked property of the zone after the currently alignment zone is complete.
        /// </summary>
        public bool ActivateNextAvailableZone(int nextZoneIndex = 0)
        {
            // The loop index is not used for the lookup. As soon as any status entry is unwritten,
            // the label whose ZoneKey equals nextZoneIndex is checked and true is returned. False
            // means every entry is written or no label has that key.
            for (int x = 0; x < _zoneWriteStatus.Count; x++)
            {
                if (!_zoneWriteStatus[x].Written)
                {
                    foreach (var zoneLabel in _zoneLabelCollection)
                    {
                        if (zoneLabel._zoneLabelViewModel.ZoneKey.Equals(nextZoneIndex))
                        {
                            zoneLabel._zoneLabelViewModel.RBIsChecked = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by every label's messenger. e must be a ZoneSelectionChangedEventArgs or the cast
        /// throws, and events with InFocus false change nothing.
        /// </summary>
        private void _zoneLabelViewModel_ZoneSelectionChanged(object sender, EventArgs e)
        {
            ZoneSelectionChangedEventArgs args = (ZoneSelectionChangedEventArgs)e;

            if (args.InFocus) //True if checkbox RadioButton, is currently checked.
            {
                ActiveZone = args.Key;
                // Unchecks every other checked label, so only the newly selected zone stays
                // checked.
                foreach (var x in _zoneLabelCollection)
                    if (x._zoneLabelViewModel.ZoneKey != args.Key)
                        if (x._zoneLabelViewModel.RBIsChecked)
                            x._zoneLabelViewModel.RBIsChecked = false;

                foreach (var rectangle in _zoneCollection)
                {
                    //Update Land Marks and Test Points for Active Zone, show the zone boundaries of the Active Zone
                    if (rectangle.RName.Equals(RectangleName.LandMark) || rectangle.RName.Equals(RectangleName.TestPoint))
                    {
                        if (rectangle.ZoneKey.Equals(ActiveZone))
                        {
                            rectangle.Fill = MarkUnsaved;
                        }
                        else if (HasZoneBeenWritten(rectangle.ZoneKey))
                        {
                            rectangle.Fill = MarkSaved;
                        }
                        else
                        {
                            rectangle.Fill = MarkUnobserved;
                        }
                    }
                    else if (rectangle.RName.Equals(RectangleName.Zone))
                    {
                        // Only the active zone's boundary, and only while it is unwritten, is
                        // raised to 0.5 opacity; every other boundary drops back to 0.15.
                        if (rectangle.ZoneKey.Equals(ActiveZone) && !HasZoneBeenWritten(rectangle.ZoneKey))
                        {
                            rectangle.Opacity = 0.5;
                        }
                        else
                        {
                            rectangle.Opacity = 0.15;
                        }
                    }
                }

                // PopulateZone is sent first, then AlignmentZoneSelectionChanged with a text
                // message.
                BroadCastEventArgs BCargs = new BroadCastEventArgs()
                {
                    Topic = BroadCastEventArgs.BroadCastTopics.PopulateZone,
                };

                Portal.BroadcastMessage(BCargs);

                BCargs = new BroadCastEventArgs()
                {
                    Topic = BroadCastEventArgs.BroadCastTopics.AlignmentZoneSelectionChanged,
                    BroadcastMessage = "Alignment Zone Selection has changed"
                };
                Portal.BroadcastMessage(BCargs);
            }
        }

        /// <summary>
        /// If several entries matched, the last one would decide; a key with no entry counts as not
        /// written.
        /// </summary>
        private bool HasZoneBeenWritten(int zoneKey)
        {
            var boolList = _zoneWriteStatus.Where(agent => agent.Index.Equals(zoneKey)).Select(agent => new { wStatus = agent.Written });

            bool returnValue = false;
            foreach (var item in boolList)
                returnValue = item.wStatus;

            return returnValue;
        }
    }
}
