using System;

namespace Autosampler_Alignment_Utility.Models
{
    /// <summary>
    /// A TargetInfo class is a real squirrely class.
    /// By design, we want to asign one thing (User Adjusted values) and reference another, but we
    /// do not want the references to update. So, 
    /// This class has those methods to make sure the user values and the file values stay independantly.
    /// </summary>
    public class TargetInfo
    {
        private string _userAdjustedX;
        private string _userAdjustedY;
        private string _userAdjustedZ;

        /// <summary>
        /// Kept as the raw Index attribute text from the zone XML.
        /// </summary>
        public string Index { get; set; }
        public string X { get; set; }
        public string UserAdjustedX
        {
            get
            {
                return _userAdjustedX;
            }
            set
            {
                //I also want the difference between the file and adjusted valus
                //when the value is set so lets not be lazy it was just for that.
                _userAdjustedX = value;
                // The diff is the adjusted value minus the file value, formatted to 3 decimals in
                // the current culture. For example, file "12.5" and adjusted "12.75" give "0.250".
                // X must be set first; a null X converts to 0, so the diff would equal the
                // adjusted value itself.
                DiffBetweenXandAdjustedX = (Convert.ToDouble(value) - Convert.ToDouble(X)).ToString("F3");

            }
        }
        //we need this so we can provide adjusted values to the next points.
        public string DiffBetweenXandAdjustedX { get; set; }
        public string Y { get; set; }
        public string UserAdjustedY
        {
            get
            {
                return _userAdjustedY;
            }
            set
            {
                _userAdjustedY = value;
                DiffBetweenYandAdjustedY = (Convert.ToDouble(value) - Convert.ToDouble(Y)).ToString("F3");
            }
        }
        public string DiffBetweenYandAdjustedY { get; set; }
        public string Z { get; set; }

        public string UserAdjustedZ
        {
            get
            {
                return _userAdjustedZ;
            }
            set
            {
                _userAdjustedZ = value;
                DiffBetweenZandAdjustedZ = (Convert.ToDouble(value) - Convert.ToDouble(Z)).ToString("F3");
            }
        }
        /// <summary>
        /// W has no user-adjusted value or diff.
        /// </summary>
        public string W { get; set; }
        public string  DiffBetweenZandAdjustedZ { get; set; }
        public string Column { get; set; }
    }
}
