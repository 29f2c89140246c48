/*
 * Holds the caller-supplied or default callbacks for logging, message display, unsolicited
 * responses, transmission alerts, serial-line severance and position reports, and runs them off
 * the caller's thread. Each sequester method starts a new Thread whose launch method checks the
 * delegate, invokes it and catches any exception. Failures while displaying, alerting or reporting
 * are sent to the logger. A failure inside the logger becomes a message-display request, so each
 * of those two paths reports the other's failures. ASX_7x00 builds one instance and shares it with
 * the ASX_7000 object through its events field.
 */
using System;
using System.Threading;

using Talrenix.Mirario.MessageForm;
using TALRENIX.Mirario.InstrumentSpecific;
using TALRENIX.Mirario.Logging;

namespace Talrenix.Mirario
{
internal class Delegation
{
  // Class stores delegated function pointers ...

  private ASX_7000 Autosampler;

  // Delegate defined stub -->
  internal ASX_7000.StringLogger             logger                       { get; set; }
  internal ASX_7000.MsgDisplayRequest        messageDisplayRequest        { get; set; }
  internal ASX_7x00.DissociatedString      unsolicitedResponse          { get; set; }
  internal ASX_7000.TransmitNotificationFunction transmissionAlert            { get; set; }
  internal ASX_7000.SerialSeveranceHndlr     serialSeveranceSubscriber    { get; set; }
  internal ASX_7000.PositionReport           positionReportEvent          { get; set; }

  /// <summary>
  /// Each string names the handler's target object and method on one line. The constructor gives
  /// each of these five delegates a handler.
  /// </summary>
  internal string loggerString                  { get { return "LOGGER: "            + logger                   .Target + "::" + logger                   .Method + "\n"; } }
  internal string messageDisplayRequestString   { get { return "MESSAGING: "         + messageDisplayRequest    .Target + "::" + messageDisplayRequest    .Method + "\n"; } }
  internal string unsolicitedResponseString     { get { return "UNSOLICITED RESPONSE: "+ unsolicitedResponse      .Target + "::" + unsolicitedResponse      .Method + "\n"; } }
  internal string transmissionAlertString       { get { return "TX_ALERT"            + transmissionAlert        .Target + "::" + transmissionAlert        .Method + "\n"; } }
  internal string serialSeveranceSubscriberStg  { get { return "SERIAL SEVERANCE: "  + serialSeveranceSubscriber.Target + "::" + serialSeveranceSubscriber.Method + "\n"; } }

  /// <summary>
  /// Each null argument is replaced by a default handler, except the position report, which stays
  /// null when none is given. The properties are still null when Delegate.Combine runs, so each
  /// combined field ends up holding just the chosen handler.
  /// </summary>
  internal Delegation (
     ASX_7000.StringLogger             null_OR_PreferredLoggingHandler
    ,ASX_7000.MsgDisplayRequest        null_OR_messagingHandler
    ,ASX_7x00.DissociatedString  null_OR_unsolicitedRspns
    ,ASX_7000.TransmitNotificationFunction null_OR_TransmissionAlert
    ,ASX_7000.SerialSeveranceHndlr     null_OR_serialSeveranceHandler
    ,ASX_7000.PositionReport           null_OR_PositionReportHandler
    ,ASX_7000                          UI_ptr )
  {
    logger                      = null_OR_PreferredLoggingHandler != null
                                ? null_OR_PreferredLoggingHandler
                                : new ASX_7000.StringLogger(new Logger(UI_ptr).default_StringLoggerEventHandler);

    messageDisplayRequest       = (ASX_7000.MsgDisplayRequest)Delegate.Combine(messageDisplayRequest, (null_OR_messagingHandler != null
                                ?  null_OR_messagingHandler
                                :  new ASX_7000.MsgDisplayRequest(default_MessagingEventHandler)));

    unsolicitedResponse       = (ASX_7x00.DissociatedString)Delegate.Combine(this.unsolicitedResponse, (null_OR_unsolicitedRspns != null
                              ? null_OR_unsolicitedRspns
                              : new ASX_7x00.DissociatedString(default_UnsolicitedResponseHandler)));

    transmissionAlert           = null_OR_TransmissionAlert != null
                                ? null_OR_TransmissionAlert
                                : new ASX_7000.TransmitNotificationFunction(defaultTransmissionAlert);

    serialSeveranceSubscriber   = (ASX_7000.SerialSeveranceHndlr)Delegate.Combine(serialSeveranceSubscriber, (null_OR_serialSeveranceHandler != null
                                ?                           null_OR_serialSeveranceHandler
                                :                           new ASX_7000.SerialSeveranceHndlr(default_SerialSeveranceHandler)));

    positionReportEvent         = (ASX_7000.PositionReport)Delegate.Combine(this.positionReportEvent, (null_OR_PositionReportHandler != null
                                ?                           null_OR_PositionReportHandler
                                :                           null));

    // Stored so that launchMessagingThread can pass it as the sender of every display request.
    this.Autosampler = UI_ptr;
  }

  /// <summary>
  /// Lists five handlers in a fixed order; the position-report handler is not among them.
  /// </summary>
  internal string handlersCurrentlyInEffect ()
  {
    return     loggerString
                + messageDisplayRequestString
                + unsolicitedResponseString
                + transmissionAlertString
                + serialSeveranceSubscriberStg;
  }

  /// <summary>
  /// The shape of args chooses the call. One string is the text, shown under the title
  /// messagesOutbound[17] plus the venue. Two strings are text and title. Two strings and an Int32
  /// add the display time in seconds; otherwise the common self-destruct time is used. Any other
  /// count is only logged through the sender's logger. The sender must be an ASX_7000, because it
  /// is cast to one.
  /// </summary>
  internal void default_MessagingEventHandler (object sender, object[] args)
  {
    int displayTimeInSECS = TALRENIX.Mirario.ASX7x00Common.common.MsgForm_SELF_DESTRUCT_in_15_Secs;

    ASX_7000 instigator = (ASX_7000)sender;
    // sourcedFrom starts as the venue prefix and is overwritten by the displayed text, so it
    // becomes empty only when that text was empty.
    string sourcedFrom = String.Format ("{0}: ", instigator.CommVenue);

    string infoTitle = ASX_7000.messagesOutbound[17] + instigator.CommVenue;

    switch (args.Length)
    {
      case 1:
        if (args[0].GetType().FullName.Equals("System.String"))
          MessageForm.MessageForm.Show ( sourcedFrom = (string)args[0],
                                infoTitle,
                                displayTimeInSECS,
                                instigator);
        break;

      case 2:
        if (args[0].GetType().FullName.Equals("System.String") &&  args[1].GetType().FullName.Equals("System.String"))
          MessageForm.MessageForm.Show ( sourcedFrom = (string)args[0],
                                (string)args[1],
                                displayTimeInSECS,
                                instigator);
        break;

      case 3:
        if (args[0].GetType().FullName.Equals("System.String") &&  args[1].GetType().FullName.Equals("System.String") && args[2].GetType().FullName.Equals("System.Int32"))
          MessageForm.MessageForm.Show ( sourcedFrom = (string)args[0],
                                (string)args[1],
                                (int)args[2],
                                instigator);
        break;

      default:
        if (instigator.logger != null)
          instigator.logger ("Attempt to display MessageBox from inside DLL denied", new EventArgs());
        break;
    }

    // Records loggerMessages[4] through the logger thread when the text that was shown was empty.
    if (string.IsNullOrEmpty (sourcedFrom))
      instigator.p7x00_DLL.events.sequesterCallToLogger ( ASX_7000.loggerMessages[4] );
  }

  /// <summary>
  /// These default handlers do nothing; they keep the delegate fields non-null when the caller
  /// supplies none.
  /// </summary>
  private void default_UnsolicitedResponseHandler (object sender, EventArgs e)
  {
    return;
  }

  private void default_SerialSeveranceHandler (bool copyOfCommLinkEstablished)
  {
    return;
  }

  private void defaultTransmissionAlert (object[] txAlertArgs_a1_is_bool)
  {
    return;
  }

  internal void sequesterMessageDisplayRequest (object[] messageElements)
  {
    // Returns at once. The display runs on its own thread, so the caller is not held while a
    // MessageForm is shown.
    new Thread (new ParameterizedThreadStart (launchMessagingThread)).Start (messageElements);
    return;
  }

  private void launchMessagingThread (object msgElements)
  {
    object[] messageElements = (object[])msgElements;

    if (messageDisplayRequest != null)
      try
      {
        messageDisplayRequest (Autosampler, messageElements);
      }
      catch (Exception ill)
      {
        // A failing display handler is reported to the logger with its message and stack trace.
        sequesterCallToLogger (ASX_7000.loggerMessages[5] + ASX_7000.loggerMessages[6] + "\n"
          +                             ASX_7000.loggerMessages[7] + ill.Message + "\n"
          +                             ASX_7000.loggerMessages[8] + ill.StackTrace + "\n");
      }
  }

  internal void sequesterCallToLogger (string lineToBeLogged)
  {
    if (logger != null)
      try
      {
        logger (lineToBeLogged, new EventArgs());
      }
      catch (Exception ill)
      {
        // A logger failure is shown as two elements: the text with the exception details, and a
        // title.
        sequesterMessageDisplayRequest (new object[] { ASX_7000.messagesOutbound[0] + ill.Message + ill.StackTrace, "Exception Taken while logging" });
      }
  }

  internal void sequesterTransmissionAlertHandler (object[] Args)
  {
    // Each alert gets its own thread, so several alerts can run at the same time and in no fixed
    // order.
    new Thread (new ParameterizedThreadStart (launchTransmissionAlertThread)).Start (Args);
    return;
  }

  private void launchTransmissionAlertThread (object msgElements)
  {
    object[] Args = (object[])msgElements;
    // Element 0 must be the handler itself. The whole array, including that element, is then
    // passed to the handler.
    ASX_7000.TransmitNotificationFunction handler = (ASX_7000.TransmitNotificationFunction)Args[0];

    if (handler != null)
      try
      {
        handler (Args);
      }
      catch (Exception ill)
      {
        sequesterCallToLogger (ASX_7000.loggerMessages[5] + ASX_7000.loggerMessages[6] + "\n"
          +                             ASX_7000.loggerMessages[7] + ill.Message + "\n"
          +                             ASX_7000.loggerMessages[8] + ill.StackTrace + "\n");
      }
  }

  internal void sequesterSerialSeverance (object[] copyOfCommLink_Established)
  {
    Thread SerialSeveranceThread
      = new Thread (new ParameterizedThreadStart (launchSerialSeveranceThread));
    // Only element 0 is passed on. launchSerialSeveranceThread unboxes it as a bool, so it must be
    // a boxed bool.
    SerialSeveranceThread.Start (copyOfCommLink_Established[0]);
  }

  private void launchSerialSeveranceThread (object x)
  {
    bool copyOfCommLinkEstablished = (bool)x;

    if (serialSeveranceSubscriber != null)
      try
      {
        serialSeveranceSubscriber (copyOfCommLinkEstablished);
      }
      catch (Exception ill)
      {
        // Severance failures are logged with their own prefix, loggerMessages[10], instead of the
        // [5] and [6] pair used for display and alert failures.
        sequesterCallToLogger (ASX_7000.loggerMessages[10] + ASX_7000.loggerMessages[7] + ill.Message + "\n"
          +                             ASX_7000.loggerMessages[8] + ill.StackTrace + "\n");
      }
  }

  internal void sequesterPositionReportEvent (string[] instPositionAsStrings)
  {
    Thread PositionReportThread
      = new Thread (new ParameterizedThreadStart (launchPositionReportThread));
    PositionReportThread.Start (instPositionAsStrings);
  }

  private void launchPositionReportThread (object instPositionAsStrings)
  {
    // The argument must be a string array. When no position-report handler was registered, the
    // thread ends without calling anything.
    string[] positionAsStrings = (string[])instPositionAsStrings;

    // Passes this Delegation as sender.
    if (positionReportEvent != null)
      try
      {
        positionReportEvent (this, positionAsStrings);
      }
      catch (Exception ill)
      {
        sequesterCallToLogger (ASX_7000.loggerMessages[40] + ASX_7000.loggerMessages[7] + ill.Message + "\n"
          +                             ASX_7000.loggerMessages[8] + ill.StackTrace + "\n");
      }
  }
}
}
