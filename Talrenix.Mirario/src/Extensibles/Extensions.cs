using System;

namespace TALRENIX.Mirario.Extensibles
{
    public static class extensions
    {
        internal static bool PointsToDefaultLogger(this Talrenix.Mirario.ASX_7000.StringLogger x)
        {
            // A null delegate counts as the default logger.
            if (x == null || (x.Target is Logging.Logger && x.Method.Name.Equals("default_StringLoggerEventHandler")))
            {
                return true;
            }
            return false;
        }

        internal static void AssignUserLoggerHandler(this Talrenix.Mirario.ASX_7000.StringLogger x, Talrenix.Mirario.ASX_7000 UI_ptr)
        {
            bool hasDefaultLogger = UI_ptr.logger.PointsToDefaultLogger();
            // With no user handler given, the default logger is the target.
            bool userLessLogged = x == null || x.PointsToDefaultLogger();

            // Only a switch between default and user logging closes or creates the default logger;
            // the handler given is taken in every case.
            if (hasDefaultLogger != userLessLogged)
            {
                if (hasDefaultLogger)               // logger --> userlessLogger
                {
                    UI_ptr.p7x00_DLL.pLogger.closeLogger();
                }
                else    // userlessLogger --> logger
                {
                    UI_ptr.p7x00_DLL.pLogger = new Logging.Logger(UI_ptr);
                }
            }
            // Null selects the default handler of the logger that is current at this point.
            UI_ptr.p7x00_DLL.events.logger = x == null ? new Talrenix.Mirario.ASX_7000.StringLogger(UI_ptr.p7x00_DLL.pLogger.default_StringLoggerEventHandler) : x;

        } // end-of-function AssignUserLoggerHandler


    } // end-of-class extensions
}
