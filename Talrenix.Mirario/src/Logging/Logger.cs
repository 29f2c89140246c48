/*
 * Writes timestamped diagnostic text to a per-run log file. The constructor creates a folder under
 * ApplicationData, named from the executable, a timestamp and CommVenue, then opens an
 * auto-flushing writer. logThis splits each message with logSplitter, prefixes every piece with
 * one date-time string and writes under a lock. closeLogger flushes and releases the writer.
 * Exceptions are passed to sequesterMessageDisplayRequest instead of being rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace TALRENIX.Mirario.Logging
{
    using Acculturation;

    public class Logger {
            private object[]         lox;
            private StreamWriter     writer;
            private string           APPLICATION_DATA, LOG_LOCATION;

            internal string availablePorts;

            private static readonly string sLOG_FILE_PATH = "log.txt";
            private static readonly string[] privilegedStgs = new string[] { "XMIT:", "Shut", "SpdTst:", "EXCEPTION:" };
            private static readonly string loggerConstructorMessage = "\n\nException in logger constructor\n";
            private static readonly string logThisExceptionMessage = "Logger Exception thrown: \n";
            private static readonly string sRGX_CONVERT_DATE_TIME_DIRECTORY = string.Format("[{0}{1}{2}]", '\\', '/', ':');

            private const Char backSlash = '\\';
            private const Char period = '.';
            private const Char fwdSlash = '/';
            private const Char colon = ':';
            private Talrenix.Mirario.ASX_7000 UI_Ptr;

            internal Logger(Talrenix.Mirario.ASX_7000 UI_Layer) {
                try {
                    string FILENAME = string.Empty;
                    // Gives the executable name without path or extension. For example,
                    // "C:\Apps\Tool.v2.exe" gives "Tool", because only the text before the first
                    // period is kept.
                    string aPPLICATION = Environment.GetCommandLineArgs()[0].Split(backSlash).Last().Split(period).First();

                    UI_Ptr = UI_Layer;
                    APPLICATION_DATA = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TALRENIX Technologies\" + aPPLICATION + @"\";

                    if (!Directory.Exists(APPLICATION_DATA)) Directory.CreateDirectory(APPLICATION_DATA);

                    // The regex strips any backslash, slash or colon from the formatted time, so
                    // the result can be used as a folder name. The trailing backslash lets
                    // FILENAME be appended directly.
                    LOG_LOCATION = APPLICATION_DATA + @"Logs\" + Regex.Replace(DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"), sRGX_CONVERT_DATE_TIME_DIRECTORY, String.Empty) + @"_" + UI_Layer.CommVenue + @"\";
                    if (!Directory.Exists(LOG_LOCATION)) Directory.CreateDirectory(LOG_LOCATION);

                    availablePorts = Talrenix.Mirario.COMPort.availablesStg;
                    lox = new object[] { new object(), new object(), new object(), new object() };


                    FILENAME = LOG_LOCATION + UI_Layer.CommVenue + @"_" + sLOG_FILE_PATH;
                    // Passing false overwrites any existing file. AutoFlush makes each WriteLine
                    // reach the file without a separate Flush call.
                    writer = new StreamWriter(FILENAME, false);
                    writer.AutoFlush = true;
                    if (!String.IsNullOrEmpty(availablePorts)) writer.WriteLine("\n\n" + availablePorts + "\n\n");
                }
                catch (Exception e) { UI_Layer.p7x00_DLL.events.sequesterMessageDisplayRequest(new object[] {loggerConstructorMessage + e.Message + "\n" + e.StackTrace }); }
            }


            internal void logThis(string x) {
                System.DateTime.Now.ToLongTimeString();
                try {
                    // All writes go through lox[0], so the lines of one message are not
                    // interleaved with another caller's. If the constructor failed before lox or
                    // writer was set, the resulting exception lands in the catch blocks here.
                    lock (lox[0]) {
                        string dateTime = new acculturation().standardizedDateTimeString();
                        foreach (string line in logSplitter(x)) {
                            try {
                                foreach (string privilegedStg in privilegedStgs) {
                                    // Lines that begin with one of the privilegedStgs prefixes get
                                    // a blank line above them. The per-line catch lets the
                                    // remaining lines still be written.
                                    if (line.StartsWith(privilegedStg)) {
                                        writer.WriteLine("");
                                        break;
                                    }
                                }
                                writer.WriteLine(dateTime + line);
                            }
                            catch (Exception e) { UI_Ptr.p7x00_DLL.events.sequesterMessageDisplayRequest(new object[] { logThisExceptionMessage + e.Message + "\n" + e.StackTrace }); }
                        }
                    }
                }
                catch (Exception ex) { UI_Ptr.p7x00_DLL.events.sequesterMessageDisplayRequest(new object[] { logThisExceptionMessage + "\"" + x + "\"\n" + ex.Message + "\n" + ex.StackTrace }); }
            }

            /// <summary>
            /// Setting writer to null makes any further call do nothing.
            /// </summary>
            internal void closeLogger() { 
                if (writer != null) {
                    writer.Flush();
                    writer.Close();
                    writer = null;
                }
            }

            /// <summary>
            /// Collapses runs of spaces and splits on every \n or \r, so \r\n also yields an empty
            /// line. Lines of up to 125 characters are kept whole. A longer line is cut only when
            /// some whitespace or comma lies at or past the current window end. The cut falls at
            /// the last such separator inside the window, and each cut piece ends in " + ... ".
            /// </summary>
            private string[] logSplitter(string x) {
                System.Collections.Generic.List<string> returnValue = new System.Collections.Generic.List<string>();

                Regex spacingRgx = new Regex(@"[\s,]");
                MatchCollection mttchs;
                int maxLength,referenceIndex, cnt, rhsFragmentLength;

                const int signalLength = 125;
                int betterBreak = -1;
                string[] logStrgs;

                try {
                    string[] splitLines = Regex.Split(Regex.Replace(x, " +", " "), "[\\n\\r]");

                    foreach (string line in splitLines) {
                        if (line.Length <= signalLength) {
                            returnValue.Add(line);
                            continue;
                        }

                        maxLength = signalLength;
                        referenceIndex = 0;
                        betterBreak = -1;

                        mttchs = spacingRgx.Matches(line);
                        // Example: a 300-character line with a space at each index ending in 9.
                        // Separators up to 119 set betterBreak, and 129 triggers a cut of
                        // characters 0–118; referenceIndex becomes 119 and the window end 244.
                        // Then 249 cuts 119–238, the window end becomes 300, and the rest from 239
                        // is added after the loop. Each later piece starts with the separator it
                        // was cut at.
                        for (int i = 0; i < mttchs.Count; i++) {
                            int mtchIndex; 
                            if ((mtchIndex = mttchs[i].Index) < maxLength) {
                                betterBreak = mtchIndex;
                                continue;
                            } else {    
                                if (betterBreak > referenceIndex) maxLength = betterBreak;
                                rhsFragmentLength = (maxLength - referenceIndex);

                                returnValue.Add(line.Substring(referenceIndex, rhsFragmentLength) + " + ... ");
                                referenceIndex += rhsFragmentLength;

                                maxLength += (signalLength <= line.Length - referenceIndex) ? signalLength : (line.Length - referenceIndex);
                            }
                        }
                        returnValue.Add(line.Substring(referenceIndex));
                    }
                    logStrgs = returnValue.ToArray();
                }
                catch (Exception ex) {
                    System.Windows.Forms.MessageBox.Show("\n\nException in logger.Show\n\"" + x + "\"\n" + ex.Message + "\n" + ex.StackTrace);
                    // On failure, the message is logged unsplit as a single line after the message
                    // box.
                    logStrgs = new string[] { x };
                }
                return logStrgs;
            }


            internal void default_StringLoggerEventHandler(object sender, System.EventArgs a) {
                // The sender itself carries the text to log; a sender that is not a string throws
                // at this cast.
                string logThis = (string)sender;
                try { this.logThis(logThis); }
                catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show("\n\nException in stringloggerEventHandler.Show\n" + ex.Message + "\n" + ex.StackTrace);
                    while (true) { }
                }
            }


    }


}
