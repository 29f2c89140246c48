/*
 * Backs one selectable zone label with a header taken from the zone's description, a key for the
 * zone, and a checked flag. Setting the flag to true raises ZoneChangeMessenger with a
 * ZoneSelectionChangedEventArgs carrying the key, header and focus state, so a listener learns
 * which zone was chosen. Setting it to false raises nothing.
 */
using System;
using Autosampler_Alignment_Utility.Models;
using Talrenix.WPF.MVVM;

namespace Autosampler_Alignment_Utility.ViewModels
{
    public class ZoneLabelViewModel: ViewModel
    {
        #region publicFields

        public ZoneSelectionChangedEventArgs ZoneSelectionChangedEventArgs;
        public event EventHandler ZoneChangeMessenger;
        public ZoneInfo ZoneInfo;

        #endregion

        #region publicProperties

        /// <summary>
        /// Label Desription associated with a zone
        /// </summary>
        //*===============================================================================
        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }
        private string _header;

        /// <summary>
        /// Project Zone
        /// </summary>
        //*===============================================================================
        public int ZoneKey { get; private set; }

        /// <summary>
        /// Checked on control
        /// </summary>
        //*===============================================================================
        public bool RBIsChecked
        {
            get { return _rBIsChecked; }
            set
            {
                SetProperty(ref _rBIsChecked, value);
                // The event is raised on every assignment of true, even when the flag was already
                // true, because it does not depend on whether SetProperty changed the value.
                if (value)
                    DriveStateChange(new ZoneSelectionChangedEventArgs
                    {
                        Key = ZoneKey,
                        ZoneName = Header,
                        InFocus = value
                    });
            }
        }
        private bool _rBIsChecked;

        #endregion
        public ZoneLabelViewModel(ZoneInfo zoneInfo, int zoneKey, int startingIndex = 0)
        {
            // With a null zoneInfo nothing is set: ZoneKey stays 0, the flag stays false and
            // Header stays null.
            if (zoneInfo != null)
            {
                ZoneKey = zoneKey;
                // For example, zoneKey 0 with the default startingIndex 0 starts checked, while
                // zoneKey 2 starts unchecked. No handler can be subscribed yet, so this initial
                // check raises no event.
                RBIsChecked = ZoneKey == startingIndex;
                ZoneInfo = zoneInfo;
                Header = ZoneInfo.Description;
            }
        }

        /// <summary>
        /// Implementing class must invoke this method to trigger handlers when
        /// focus changes.
        /// </summary>
        //*===============================================================================
        public void DriveStateChange(EventArgs e)
        {
            // With no subscribers this does nothing; the sender passed is this view model.
            ZoneChangeMessenger?.Invoke(this, e);
        }
    }
    
    public class ZoneSelectionChangedEventArgs : EventArgs
    {
        public int Key { get; set; }
        public string ZoneName { get; set; }
        public bool InFocus { get; set; }
    }
}
