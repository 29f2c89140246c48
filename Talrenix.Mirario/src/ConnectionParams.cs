/*
 * Base type for a connection venue. It carries the address, firmware version, serial number,
 * personality string, delegate overrides and comm parameters that CommHandler and ASX_7x00 read
 * when a link is opened. Derived types supply the open and initialize steps through the two
 * abstract methods, each of which takes the CommHandler and returns a string.
 */
using System;

using TALRENIX.Mirario;
using TALRENIX.Mirario.ASX7x00CommandSet;

using extensibles;
using TALRENIX.Mirario.RS232Comm;

namespace Talrenix.Mirario
{
public abstract class ConnectionParams
{
  /// <summary>
  /// Placeholder kept in serNo until a real serial number is assigned.
  /// </summary>
  protected static string       SN_inapplicable       = "SN: Not Applicable";


  protected event ASX_7000.MsgDisplayRequest MessageDisplayRequest;


  public      string          address               { get; internal set; }
  public      string          FirmwareVersion       { get; internal set; }
  public      string          serNo                 { get; internal set; }
  /// <summary>
  /// Only the copying constructor sets this to true; the other two constructors leave it false.
  /// ASX_7x00 does not open a venue whose flag is false.
  /// </summary>
  public      bool            constructedProperly   { get; internal set; }
  public      ASX_7000        UserIntfc             { get; internal set; }
  public      string          dvcPersonality        { get; internal set; }
  public      DelegateList    pDelegateOverrides;
  internal    commParamPacket commParameters;


  /******************/
  internal ConnectionParams ()
  {
    MessageDisplayRequest = null;
    pDelegateOverrides    = null;
    FirmwareVersion       =
    address               =
    dvcPersonality        = String.Empty;
    serNo                 = SN_inapplicable;
  }

  /******************/
  internal ConnectionParams (string addr)
  {
    address               = addr;
    dvcPersonality        =
    FirmwareVersion       = String.Empty;

    MessageDisplayRequest = null;
    pDelegateOverrides    = null;
    UserIntfc             = null;
    serNo                 = SN_inapplicable;
  }

  /******************/
  internal ConnectionParams (ConnectionParams preferredBase)
  {
    // Copies the identity and shared settings of another venue. The delegate overrides and comm
    // parameters become the same values as the base's, and the messaging handler is taken from
    // those overrides.
    address                 =  preferredBase.address;
    FirmwareVersion         =  preferredBase.FirmwareVersion;
    serNo                   =  preferredBase.serNo;
    pDelegateOverrides      =  preferredBase.pDelegateOverrides;
    MessageDisplayRequest   =  pDelegateOverrides.messageDisplayRequest;
    commParameters          =  preferredBase.commParameters;
    dvcPersonality          =  string.Empty;
    UserIntfc               =  null;
    constructedProperly     =  true;
  }

  /// <summary>
  /// True once a message-display handler has been attached.
  /// </summary>
  protected bool validMessenger { get { return (MessageDisplayRequest != null ? true : false); } }

  protected void deliverMessage (object[] messagingElements)
  {
    // Hands the elements to Delegation, which runs the display request on a new thread. UserIntfc
    // and its p7x00_DLL must already be set.
    UserIntfc.p7x00_DLL.events.sequesterMessageDisplayRequest (messagingElements);
  }

  internal abstract string attemptToOpenConnection (CommHandler pComm);
  internal abstract string initializeConnection (CommHandler pComm);
}
}
