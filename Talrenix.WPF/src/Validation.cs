using System.Text.RegularExpressions;
using Talrenix.WPF.Framework;

namespace Talrenix.WPF
{
    /// <summary>
    /// Input checks, usable as ViewModel.SetProperty validators.
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// True when the text holds only the letters A-Z, a-z and the digits 0-9; the empty text
        /// passes, so a field can be cleared.
        /// </summary>
        public static Result IsAlphaNumeric(string value)
        {
            if (value == null || !Regex.IsMatch(value, "^[A-Za-z0-9]*$"))
            {
                return "Only letters and digits are allowed";
            }
            return true;
        }
    }
}
