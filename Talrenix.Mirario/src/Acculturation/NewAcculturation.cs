namespace TALRENIX.Mirario.Acculturation {
    using System;
    using System.Globalization;
    using System.Threading;

    /// <summary>
    /// collects stuff engineered with foreknowledge of potential multi-cultural deployment 
    /// </summary>
    public class acculturation {

        public acculturation() { }

        /// <summary>
        /// switches the current thread to a copy of its culture with fixed date and time patterns and returns the current local date and time
        /// </summary>
        public string standardizedDateTimeString() {
            /* DateTimeFormat.LongTimePattern
            >>> http://msdn.microsoft.com/en-us/library/zdtaw1bw(v=VS.100).aspx
            */
            CultureInfo ci = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            // These patterns apply to the copy; the culture's own date separator is kept between
            // the fields.
            ci.DateTimeFormat.LongTimePattern = "H:mm:ss.fff";
            ci.DateTimeFormat.LongDatePattern = "yyyy" + ci.DateTimeFormat.DateSeparator + "MM" + ci.DateTimeFormat.DateSeparator + "dd";
            // Replaces the calling thread's culture, and the change persists after return, so
            // later formatting on this thread uses these patterns.
            CultureInfo threadHandle = Thread.CurrentThread.CurrentCulture = ci;

            var done = threadHandle.NumberFormat;
            var bailed = threadHandle.DateTimeFormat;
            var now_PT = DateTime.Now;
            // Result is the date as year, month, day, then " @ ", the H:mm:ss.fff time and three
            // trailing spaces.
            return now_PT.ToLongDateString() + " @ " + now_PT.ToLongTimeString() + "   ";
        }
    }

    public static class acculturedStatics {
        public static string ToAcculturedString(this double x) {
            var primus = string.Empty;
            if (!double.IsNaN(x)) {
                // Always en-US formatting, so '.' is the decimal separator whatever the thread
                // culture. NaN gives an empty string.
                primus = x.ToString(CultureInfo.CreateSpecificCulture("en-US").NumberFormat);
            }
            return primus;
        }
    }
}
