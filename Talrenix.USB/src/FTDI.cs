/*
 * Wraps the native D2XX library, loaded once per process into a shared static interface, as a
 * per-device object that enumerates, opens, configures and exchanges bytes with FTDI USB serial
 * devices. Enumeration depends on the platform: on Windows it walks SetupAPI device interfaces and
 * queries each device by IOCTL, and on Linux it reads the driver's own device list. Both produce
 * Info records, and Open picks one by instance ID or port name, then opens it by its position in
 * that list. Line settings are cached in fields, sent by property setters while the device is
 * open, and replayed by SyncProperties after each open, followed by a purge and an optional
 * background thread that raises DataReceived and ModemStatusChanged. Driver calls go through
 * StatusCheck, which throws FTDI.Exception on failure while ThrowOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AdvancedDLSupport;
using Talrenix.USB.D2XX;

using static Talrenix.USB.Windows.Native;

namespace Talrenix.USB {

  /// <summary>
  /// VID:          1027 (0x0403)
  /// PID:         24577 (0x6001) - FT232
  /// PID:         24592 (0x6010) - FT2232H
  /// PID:         24593 (0x6011) - FT4232H
  /// PID:         24596 (0x6014) - FT232H
  /// PID:         24597 (0x6015) - FT-X Series
  /// </summary>
  public class FTDI : IFTDI, IDisposable {
    private bool disposed = false;
    /// <summary>
    /// Cached line settings. Setters store the new value here first and send it only while a handle
    /// is open. SyncProperties replays these on every open, and Reset restores them to these
    /// initial values.
    /// </summary>
    private DataBits dataBits = DataBits.Eight;
    private StopBits stopBits = StopBits.One;
    private Parity parity = Parity.None;
    private FlowControl flowControl = FlowControl.None;
    private BitMode bitMode = BitMode.Reset;
    private byte bitMask = 0;
    private bool dtr = false, rts = false, @break = false;

    public const ushort DEFAULT_VID = 0x0403;
    public const ushort DEFAULT_PID = 0x6001;
    public const ushort PID_2232 = 0x6010;
    public const ushort PID_4232H = 0x6011;
    public const ushort PID_232H = 0x6014;
    public const ushort PID_XSERIES = 0x6015;
    public const ushort USB1 = 0x0110;
    public const ushort USB2 = 0x0200;

    #region Types

    /// <summary>
    /// Inside FTDI, an unqualified Exception resolves to this nested type, so every throw and
    /// catch(Exception) in the class means FTDI.Exception, not System.Exception. The message-only
    /// constructor leaves Status at its initializer value, OtherError.
    /// </summary>
    [Serializable]
    public class Exception : System.Exception {
      public Exception(Status status) : base() { Status = status; }
      public Exception(Status status, string message) : base(message) { Status = status; }
      public Exception(string message) : base(message) { }
      public Status Status { get; } = Talrenix.USB.D2XX.Status.OtherError;
    }

    /// <summary>
    /// FT_DEVICE, FT_DEVICE_LIST_INFO_NODE
    /// </summary>
    [Serializable]
    public class Info {
      /// <summary>
      /// VID and PID stay 0 when Info comes from the parameterless constructor; the other
      /// constructors fill them from a packed driver ID or a parsed instance path.
      /// </summary>
      public ushort VID { get; internal set; }
      public ushort PID { get; internal set; }
      public byte MI { get; internal set; } // 0xFF if not applicable
      public string DeviceID { get; internal set; } // USB device ID, e.g. 1234, identifies device functionality
      public string InstanceID { get; internal set; } // PnP instance ID, e.g. 1234[A[b]], both parent & device, [A[interface number]]
      public DeviceType DeviceType { get; internal set; } = DeviceType.Unknown;
      public string SerialNumber { get; internal set; } = string.Empty;
      public string Description { get; internal set; } = string.Empty;
      public string Port { get; internal set; } = string.Empty;

      public Info() {
        MI = NO_MI;
        DeviceID = string.Empty;
        InstanceID = string.Empty;
        DeviceType = DeviceType.Unknown;
        SerialNumber = string.Empty;
        Description = string.Empty;
        Port = string.Empty;
      }
      // location is PnP instance or USB port
      internal Info(uint id, DeviceType deviceType, string serialNumber, string description, uint location) : this() {
        // The driver packs the vendor into the upper 16 bits and the product into the lower 16: id
        // 0x04036010 gives VID 0x0403 and PID 0x6010.
        VID = (ushort)((id & 0xFFFF0000) >> 16);
        PID = (ushort)(id & 0xFFFF);

        // Small locations are used whole with no interface number: 0x0123 gives "0123" for both
        // IDs. Larger ones split off the low nibble as MI: 0x12341 gives DeviceID "1234",
        // InstanceID "12341" and MI 1.
        if (location < FTDI.DEFAULT_TRANSFER_SIZE) {
          DeviceID = location.ToString("X04");
          InstanceID = DeviceID;
          MI = NO_MI;
        }
        else {
          DeviceID = (location >> 4).ToString("X04");
          InstanceID = location.ToString("X05");
          MI = (byte)(location & 0x0F);
        }
        DeviceType = deviceType;
        SerialNumber = serialNumber;
        Description = description;
        // Port copies InstanceID here, so on Linux Open(portName) matches by this hex string
        // rather than by a COM name.
        Port = InstanceID;
      }
      // MI_* not always present in the SetupAPI name
      internal Info(string instanceId, string deviceId) : this() {
        // The interface path is parsed for VID, PID, instance ID and an optional interface number.
        var inst = new InstancePath(instanceId);
        VID = inst.VendorID;
        PID = inst.ProductID;
        InstanceID = inst.InstanceID;
        // With no MI the device is its own parent, so DeviceID repeats InstanceID. Otherwise
        // DeviceID comes from the parent device path and MI from the interface path.
        if (!inst.MI.HasValue) {
          MI = NO_MI;
          DeviceID = InstanceID;
        }
        else {
          var dev = new InstancePath(deviceId);
          DeviceID = dev.InstanceID;
          MI = inst.MI.Value;
        }
      }
    }

    /// <summary>
    /// FT_STATUS
    /// </summary>
    public readonly struct Status {
      /// <summary>
      /// Thin wrapper over the driver status. The implicit conversion from D2XX.Status lets methods
      /// return driver results or constants such as Status.OK directly, and the conversion to bool
      /// lets callers write if(status).
      /// </summary>
      public Status(Talrenix.USB.D2XX.Status status) { Value = status; }
      public D2XX.Status Value { get; } // FT_OK

      public static implicit operator Status(Talrenix.USB.D2XX.Status status) {
        return new Status(status);
      }

      /// <summary>
      /// True only for OK; every other value, NotSupported included, converts to false.
      /// </summary>
      public static implicit operator bool(Status status) {
        return status.Value == D2XX.Status.OK;
      }

      /// <summary>
      /// FT_StatusToString
      /// </summary>
      public string Message {
        get {
          // Values not listed here, such as NotSupported, fall through to the default text.
          switch(Value) {
            case Talrenix.USB.D2XX.Status.OK:                      return "OK";
            case Talrenix.USB.D2XX.Status.DeviceNotFound:          return "Device not found";
            case Talrenix.USB.D2XX.Status.DeviceNotOpened:         return "Device not opened";
            case Talrenix.USB.D2XX.Status.DeviceNotOpenedForErase: return "Device not opened for erase";
            case Talrenix.USB.D2XX.Status.DeviceNotOpenedForWrite: return "Device not opened for write";
            case Talrenix.USB.D2XX.Status.EEPROM_EraseFailed:      return "Failed to erase EEPROM";
            case Talrenix.USB.D2XX.Status.EEPROM_NotPresent:       return "No EEPROM present";
            case Talrenix.USB.D2XX.Status.EEPROM_NotProgrammed:    return "EEPROM not programmed";
            case Talrenix.USB.D2XX.Status.EEPROM_ReadFailed:       return "Failed to read EEPROM";
            case Talrenix.USB.D2XX.Status.EEPROM_WriteFailed:      return "Failed to write EEPROM";
            case Talrenix.USB.D2XX.Status.FailedToWriteDevice:     return "Failed to write to device";
            case Talrenix.USB.D2XX.Status.InsufficientResources:   return "Insufficient resources";
            case Talrenix.USB.D2XX.Status.InvalidArguments:        return "Invalid arguments for D2XX function call";
            case Talrenix.USB.D2XX.Status.InvalidBaudrate:         return "Invalid baud rate";
            case Talrenix.USB.D2XX.Status.InvalidHandle:           return "Invalid device handle";
            case Talrenix.USB.D2XX.Status.InvalidParameter:        return "Invalid parameter for D2XX function call";
            case Talrenix.USB.D2XX.Status.IOError:                 return "Device IO error";
            case Talrenix.USB.D2XX.Status.OtherError:
            default:                                            return "An unexpected error has occurred";
          }
        }
      }
    }

    /// <summary>
    /// The delegate carries no data, so a handler has to query Received, ModemStatus or similar
    /// members itself.
    /// </summary>
    public delegate void EventHandler();

    #endregion

    /// <summary>
    /// When false, failing driver calls return a Status that converts to false instead of throwing.
    /// Count mismatches in Read, Write and UserAreaRead, and a failed device lookup in OpenDevice,
    /// still throw either way.
    /// </summary>
    public bool ThrowOnError { get; set; } = true;

    #region Local

    /// <summary>
    /// IntPtr.Zero means closed, and IsOpen tests exactly this. Several methods (ResetDevice, Read,
    /// Write, the EEPROM calls) pass it to the driver without checking IsOpen.
    /// </summary>
    private IntPtr handle = IntPtr.Zero;
    /// <summary>
    /// Replaced by the matched enumeration record on each open, so the VID/PID/ID properties below
    /// describe the most recently opened device.
    /// </summary>
    private Info info = new Info();

    #endregion

    public FTDI() {
      // With no native library loaded, no instance can exist; the static Enumerate relies on this
      // throw to return an empty sequence.
      if (!DriverLoaded) throw new InvalidOperationException("FTDI driver not loaded");
    }
    ~FTDI() { Dispose(false); }
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    /// <summary>
    /// Close runs on both paths and, if a handle is open, stops the event thread itself. The
    /// explicit StopEventThread on the disposing path also covers a thread left running while the
    /// handle is already closed.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (!this.disposed) {
        if (disposing) StopEventThread();
        Close();
        this.disposed = true;
      }
    }

    #region Properties

    // Parameters
    public const uint DEFAULT_TIMEOUT = 300;              // ms
    public const uint DEFAULT_BAUDRATE = 9600;
    public const byte DEFAULT_XON = 0x11;
    public const byte DEFAULT_XOFF = 0x13;
    public const uint DEFAULT_DEADMAN_TIMEOUT = 5000;     // ms
    public const uint DEFAULT_TRANSFER_SIZE = 4096;
    public const byte DEFAULT_LATENCY = 16;               // ms
    public const uint DEFAULT_PIPE_RETRY_COUNT = 100;

    // EEPROM

    public const int MANUFACTURER_LENGTH = 39;                              // D2XX.h
    public const int DESCRIPTION_LENGTH = 39;                               // FT_DEVICE
    public const int SERIAL_LENGTH = 15;
    public const int STRINGS_LENGTH = 46;
    internal const int MANUFACTURER_ID_LENGTH = 2;
    internal const int MANU_DESC_LENGTH = 39;

    /// <summary>
    /// Never-browsable members are not evaluated by debugger windows; many getters here call into
    /// the driver or the OS.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint DeviceCount => GetDeviceCount();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Version LibraryVersion {
      get {
        // The packed version keeps build in byte 0, revision in byte 1 and major in byte 2.
        // 0x00030215 gives major 3, revision 2 passed as Version's minor, and build 21. A failed
        // call yields an empty Version rather than throwing.
        if ((Status)driver.GetLibraryVersion(out uint version)) {
          int build = (int)(version & 0xFF);
          int revision = (int)((version >> 8) & 0xFF);
          int major = (int)((version >> 16) & 0xFF);
          return new Version(major, revision, build);
        }
        return new Version();
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Version DriverVersion {
      get {
        // Needs an open handle; when closed, or when the call fails, an empty Version is returned.
        if (IsOpen && (Status)driver.GetDriverVersion(handle, out uint version)) {
          int build = (int)(version & 0xFF);
          int revision = (int)((version >> 8) & 0xFF);
          int major = (int)((version >> 16) & 0xFF);
          return new Version(major, revision, build);
        }
        return new Version();
      }
    }

    // Local Info
    public bool IsOpen => handle != IntPtr.Zero;
    public ushort VID => info.VID;
    public ushort PID => info.PID;
    public byte MI => info.MI;
    public string DeviceID => info.DeviceID;
    public string InstanceID => info.InstanceID;
    public DeviceType DeviceType => info.DeviceType;
    public string SerialNumber => info.SerialNumber;
    public string Description => info.Description;
    public string Port => info.Port;

    // Parameters
    uint baudrate = DEFAULT_BAUDRATE;
    /// <summary>
    /// Cached parameter values. Like the fields above, they persist across Close and are pushed
    /// again by SyncProperties on the next open.
    /// </summary>
    uint readTimeout = DEFAULT_TIMEOUT;
    uint writeTimeout = DEFAULT_TIMEOUT;
    byte xon = DEFAULT_XON;
    byte xoff = DEFAULT_XOFF;
    byte latency = DEFAULT_LATENCY;
    uint inTransferSize = DEFAULT_TRANSFER_SIZE;
    uint outTransferSize = DEFAULT_TRANSFER_SIZE;
    uint deadmanTimeout = DEFAULT_DEADMAN_TIMEOUT;
    uint pipeRetry = DEFAULT_PIPE_RETRY_COUNT;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             Baudrate {                 // 300 to 12 Mbaud, D2XX: RS232, 987 kBaud - 3 Mbaud MPSSE
      get => baudrate;
      // Pattern shared by the setters below: the cache is updated before the driver call. When the
      // device is closed the value waits for the next open, and a failed send still leaves the new
      // value cached.
      set {
        baudrate = value;
        if(IsOpen) StatusCheck(driver.SetBaudRate(handle, baudrate));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public DataBits         DataBits  {                // D2XX: RS232, MPSSE: 8
      get => dataBits;
      set {
        dataBits = value;
        // SetDataCharacteristics always takes all three framing values, so the DataBits, StopBits
        // and Parity setters each resend the whole trio.
        if(IsOpen) StatusCheck(driver.SetDataCharacteristics(handle, dataBits, stopBits, parity));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public StopBits         StopBits  {                // D2XX: RS232, MPSSE: 1
      get => stopBits;
      set {
        stopBits = value;
        if(IsOpen) StatusCheck(driver.SetDataCharacteristics(handle, dataBits, stopBits, parity));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Parity           Parity    {                // D2XX: RS232, MPSSE: None
      get => parity;
      set {
        parity = value;
        if(IsOpen) StatusCheck(driver.SetDataCharacteristics(handle, dataBits, stopBits, parity));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FlowControl      FlowControl {              // D2XX: RS232, MPSSE: None
      get => flowControl;
      set {
        flowControl = value;
        // FlowControl, XOn and XOff share one driver call, so changing any of them resends all
        // three.
        if(IsOpen) StatusCheck(driver.SetFlowControl(handle, flowControl, xon, xoff));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte             XOn {                      // D2XX: RS232, MPSSE: 0x11
      get => xon;
      set {
        xon = value;
        if(IsOpen) StatusCheck(driver.SetFlowControl(handle, flowControl, xon, xoff));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte             XOff {                     // D2XX: RS232, MPSSE: 0x13
      get => xoff;
      set {
        xoff = value;
        if(IsOpen) StatusCheck(driver.SetFlowControl(handle, flowControl, xon, xoff));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             ReadTimeout {              // D2XX: 300, MPSSE: 5000
      get => readTimeout;
      set {
        readTimeout = value;
        // Both timeouts go in one call, so setting either resends the pair.
        if(IsOpen) StatusCheck(driver.SetTimeouts(handle, readTimeout, writeTimeout));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             WriteTimeout {             // D2XX: 300, MPSSE: 5000
      get => writeTimeout;
      set {
        writeTimeout = value;
        if(IsOpen) StatusCheck(driver.SetTimeouts(handle, readTimeout, writeTimeout));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public BitMode          BitMode {                  // Local
      get {
        // While open, the getter reads the live mode from the device and overwrites the cache, so
        // it can differ from the last value set.
        if(IsOpen) StatusCheck(driver.GetBitMode(handle, out bitMode));
        return bitMode;
      }
      set {
        bitMode = value;
        // The mode is sent together with the current BitMask, so set BitMask first if both change.
        if(IsOpen) StatusCheck(driver.SetBitMode(handle, bitMask, bitMode));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte             BitMask {                  // Local
      get => bitMask;
      set {
        bitMask = value;
        // The mask is sent only while a nonzero mode is cached; otherwise it is just stored until
        // BitMode is set.
        if(IsOpen && bitMode != 0) StatusCheck(driver.SetBitMode(handle, bitMask, bitMode));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte             Latency {                  // 2 to 255 ms, D2XX: MPSSE 16 ms
      get {
        // While open, the device's current timer value replaces the cache.
        if(IsOpen) StatusCheck(driver.GetLatencyTimer(handle, out latency));
        return latency;
      }
      set {
        // Values below 2 are raised to 2, so setting 0 or 1 stores and sends 2.
        if(value < 2) value = 2;
        latency = value;
        if(IsOpen) StatusCheck(driver.SetLatencyTimer(handle, latency));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             InTransferSize {           // D2XX: 4096
      get => inTransferSize;
      set {
        inTransferSize = value;
        // Both transfer sizes go in one call, so setting either resends the pair.
        if(IsOpen) StatusCheck(driver.SetUSBParameters(handle, inTransferSize, outTransferSize));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             OutTransferSize {          // D2XX: 4096
      get => outTransferSize;
      set {
        outTransferSize = value;
        if(IsOpen) StatusCheck(driver.SetUSBParameters(handle, inTransferSize, outTransferSize));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             DeadmanTimeout {           // 5000 ms
      get => deadmanTimeout;
      set {
        deadmanTimeout = value;
        if(IsOpen) StatusCheck(driver.SetDeadmanTimeout(handle, deadmanTimeout));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             PipeRetryCount {           // Windows only
      get => pipeRetry;
      set {
        pipeRetry = value;
        // Sent only on Windows; on other platforms the value is only cached.
        if(IsOpen && IsWindows) StatusCheck(driver.SetResetPipeRetryCount(handle, pipeRetry));
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool             DTR {                      // D2XX: DTR
      get => dtr;
      set {
        // Unlike the cached settings, the line state changes only when open and the driver call
        // succeeds. Setting it while closed is ignored.
        if(IsOpen) {
          var status = value ? driver.SetDtr(handle) : driver.ClrDtr(handle);
          if(StatusCheck(status)) dtr = value;
        }
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool             RTS {                      // D2XX: RTS ON/OFF
      get => rts;
      set {
        if(IsOpen) {
          var status = value ? driver.SetRts(handle) : driver.ClrRts(handle);
          if(StatusCheck(status)) rts = value;
        }
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool             Break {                    // D2XX: Break ON/OFF
      get => @break;
      set {
        if(IsOpen) {
          var status = value ? driver.SetBreakOn(handle) : driver.SetBreakOff(handle);
          if(StatusCheck(status)) @break = value;
        }
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             Received {                 // D2XX: Bytes in RX buffer
      get {
        // The queue getters below bypass StatusCheck and never throw: they return 0 when closed or
        // when the driver call fails.
        if(IsOpen && (Status)driver.GetQueueStatus(handle, out uint value))
          return value;
        return 0;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             Transmitting {             // D2XX: Bytes in TX buffer
      get {
        // GetStatus reports receive queue, transmit queue and pending events; only the transmit
        // count is kept here.
        if(IsOpen && (Status)driver.GetStatus(handle, out uint _, out uint value, out EventNotification _))
          return value;
        return 0;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public ModemStatus      ModemStatus {              // D2XX: COM port modem status
      get {
        if(IsOpen && (Status)driver.GetModemStatus(handle, out ModemStatus value))
          return value;
        // A zero ModemStatus stands for both a closed device and a failed query.
        return 0;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public uint             UserAreaSize {             // D2XX: User area in EEPROM
      get {
        // This value also sets the buffer size for UserAreaRead and the cap in UserAreaWrite.
        if(IsOpen && (Status)driver.EE_UASize(handle, out uint value))
          return value;
        return 0;
      }
    }

    #endregion

    #region Device, Descriptor enumeration

    /// <summary>
    /// Get device count.
    /// </summary>
    private uint GetDeviceCount() {
      uint deviceCount = 0;

      // Platforms other than Windows and Linux report 0 devices.
      if(IsWindows) deviceCount = GetDeviceCount_Windows();
      else if(IsLinux) deviceCount = GetDeviceCount_Linux();

      return deviceCount;
    }

    /// <summary>
    /// Return list of attached devices
    /// </summary>
    private List<Info> EnumerateDevices() {
      // The order of this list matters: OpenDevice passes a device's position in it to the driver
      // as the open index.
      if(IsWindows) return EnumerateDevices_Windows();
      else if(IsLinux) return EnumerateDevices_Linux();
      return new List<Info>();      // Not supported
    }

    #endregion

    #region drvOpen, drvOpenEx, drvClose

    /// <summary>
    /// Each assignment goes through the property setter, which now sees an open handle and sends
    /// the cached value. The setters cover their partners: DataBits sends stop bits and parity,
    /// FlowControl sends XOn/XOff, ReadTimeout sends the write timeout, InTransferSize sends the
    /// out size, and BitMode sends the mask. DTR, RTS and Break are forced low rather than
    /// restored.
    /// </summary>
    private void SyncProperties() {
      Baudrate = baudrate;
      DataBits = dataBits;
      FlowControl = flowControl;
      ReadTimeout = readTimeout;
      BitMode = bitMode;
      Latency = latency;
      InTransferSize = inTransferSize;
      DeadmanTimeout = deadmanTimeout;
      PipeRetryCount = pipeRetry;
      DTR = false;
      RTS = false;
      Break = false;
    }

    /// <summary>
    /// Any open handle is closed first, so calling Open again switches devices.
    /// </summary>
    private Status OpenDevice(string instanceId = null, string portName = null, bool useEvents = true) {
      if(IsOpen) Close();
      var devices = EnumerateDevices();
      // Only one key is supplied per call. The other is null and never equals the non-null strings
      // that Info holds, so only the intended field can match, and the first match wins.
      var index = devices.FindIndex(x => (x.InstanceID == instanceId) || (x.Port == portName));
      if(index == -1) throw new Exception("No device found");

      // info is replaced before the driver open, so after a failed open the identity properties
      // already describe the new device.
      info = devices[index];
      var status = (Status)driver.Open((uint)index, out handle);
      // The order matters: the device is reset, then the cached settings are sent, then both
      // queues are purged, and only then does the event thread start, so the first events follow a
      // clean state.
      if(status) {
        ResetDevice();          // Recommended after opening device
        SyncProperties();
        Purge(PurgeMask.RX | PurgeMask.TX);
        if(useEvents) StartEventThread();
      }
      // A failed open returns its status, or throws when ThrowOnError is set.
      return StatusCheck(status);
    }

    public Status Open(Info info, bool useEvents = true) {
      // Matches only by InstanceID, so an Info from an earlier enumeration still works if the
      // device keeps its instance path.
      return OpenDevice(info.InstanceID, null, useEvents);
    }

    public Status Open(string portName, bool useEvents = true) {
      // On Windows this is a COM name such as "COM3"; on Linux Port holds the hex instance ID.
      return OpenDevice(null, portName, useEvents);
    }

    public Status Close() {
      if(IsOpen) {
        // The event thread is stopped before the handle goes away, so it no longer waits on a
        // closed handle. The driver's close status is returned without StatusCheck, so Close never
        // throws, and the handle is cleared even if the close fails.
        StopEventThread();
        var status = driver.Close(handle);
        handle = IntPtr.Zero;
        return status;
      }
      return Talrenix.USB.D2XX.Status.OK;
    }

    #endregion

    #region drvReadData, drvWriteData

    public Status Read(byte[] buffer, uint length) {
      // The length is clamped to the buffer: an 8-byte buffer read with length 20 reads 8.
      if(buffer.Length < length) length = (uint)buffer.Length;

      var retry = false;
      while(true) {
        var status = StatusCheck(driver.Read(handle, buffer, length, out uint read));
        // Only an exact count counts as success. A short multi-byte read throws at once; a
        // single-byte read gets one more try before throwing.
        if(read == length) return status;
        // Some devices send the status followed by a delay, followed by the expected value:
        // single character transfers are retried once, so as not to hang forever
        if(length != 1 || retry) throw new Exception($"Read mismatch! Expected: {length} Read: {read}");
        retry = true;
      }
    }

    public byte[] Read(uint count) {
      // Any mismatch throws inside the inner Read, so the returned array is either fully read or
      // never returned.
      var buffer = new byte[count];
      Read(buffer, (uint)buffer.Length);
      return buffer;
    }

    public byte Read() { return Read(1)[0]; }

    public Status Write(byte[] buffer, uint length) {
      // Same clamping and single-byte retry as Read, applied to the written count.
      if(buffer.Length < length) length = (uint)buffer.Length;

      var retry = false;
      while(true) {
        var status = StatusCheck(driver.Write(handle, buffer, length, out uint wrote));
        if(wrote == length) return status;
        if(length != 1 || retry) throw new Exception($"Write mismatch! Expected: {length} Wrote: {wrote}");
        retry = true;
      }
    }

    public Status Write(params byte[] buffer) {
      return Write(buffer, (uint)buffer.Length);
    }

    #endregion

    #region drvReset, drvPurge, drvResetPort, drvCyclePort

    public Status Reset() {
      // The fields are set directly rather than through the setters, so nothing but the device
      // reset is sent now; the defaults reach the hardware on the next SyncProperties.
      baudrate = DEFAULT_BAUDRATE;
      dataBits = DataBits.Eight;
      stopBits = StopBits.One;
      parity = Parity.None;
      flowControl = FlowControl.None;
      xon = DEFAULT_XON;
      xoff = DEFAULT_XOFF;
      readTimeout = DEFAULT_TIMEOUT;
      writeTimeout = DEFAULT_TIMEOUT;
      bitMode = BitMode.Reset;
      bitMask = 0;
      latency = DEFAULT_LATENCY;
      inTransferSize = DEFAULT_TRANSFER_SIZE;
      outTransferSize = DEFAULT_TRANSFER_SIZE;
      deadmanTimeout = DEFAULT_DEADMAN_TIMEOUT;
      pipeRetry = DEFAULT_PIPE_RETRY_COUNT;

      dtr = false;
      rts = false;
      @break = false;

      return ResetDevice();
    }

    /// <summary>
    /// These three forward straight to the driver with the current handle and do not check IsOpen.
    /// </summary>
    public Status ResetDevice() { return StatusCheck(driver.ResetDevice(handle)); }
    public Status StopInTask() { return StatusCheck(driver.StopInTask(handle)); }
    public Status RestartInTask() { return StatusCheck(driver.RestartInTask(handle)); }

    /// <summary>
    /// Purge RX/TX
    /// </summary>
    public Status Purge(PurgeMask mask = (PurgeMask.RX | PurgeMask.TX)) {
      // Receive processing is paused around the purge and then restarted; the pause and restart
      // throw through their own StatusCheck, while the purge status is returned. A closed device
      // just returns OK.
      if(IsOpen) {
        StopInTask();
        var status = driver.Purge(handle, mask);
        RestartInTask();
        return StatusCheck(status);
      }
      return Talrenix.USB.D2XX.Status.OK;
    }

    /// <summary>
    /// Elsewhere it returns NotSupported without StatusCheck, so no exception is thrown.
    /// </summary>
    public Status ResetPort() { return IsWindows ? StatusCheck(driver.ResetPort(handle)) : Talrenix.USB.D2XX.Status.NotSupported; }

    public Status CyclePort(bool delay = true) {
      // This status bypasses StatusCheck. On success the handle is closed, because the port
      // re-enumerates. The default 5000 ms sleep gives it time before a new enumeration or open.
      var status = (Status)driver.CyclePort(handle);
      if(status) {
        Close();
        if(delay) Thread.Sleep(5000);
      }
      return status;
    }

    #endregion

    #region Plug

    /// <summary>
    /// Available on Windows and Linux
    /// </summary>
    public Status Rescan() {
      // Other platforms get NotSupported, returned without throwing.
      if(IsWindows) return Rescan_Windows();
      else if(IsLinux) return Rescan_Linux();
      return Talrenix.USB.D2XX.Status.NotSupported;
    }

    #endregion

    #region Enumerate

    public IEnumerable<Info> Enumerate(string deviceId = null) {
      // retry counts waits across all passes, so the total wait for a device whose driver never
      // finishes loading is capped at 45 × 500 ms, about 22.5 s.
      var retry = 0;
      while(true) {
        var list = new List<Info>();
        var again = false;
        foreach(var info in EnumerateDevices()) {
          // With a device ID, an Unknown type means the driver is still being set up: the scan
          // sleeps and restarts from scratch. Once the retries are used up, such devices are
          // skipped rather than added.
          if(deviceId != null) {        // specific device type
            if(info.DeviceID != deviceId) continue;       // not this device
            if(info.DeviceType == DeviceType.Unknown) {
              if(retry++ < 45) {
                Thread.Sleep(500);              // special driver service install check
                again = true;                   // Try again
                break;
              }
            }
            else list.Add(info);                // else this driver is ready
          }
          else {                               // any devices
            // Without a device ID nothing waits; devices of Unknown type are left out at once.
            if(info.DeviceType != DeviceType.Unknown) list.Add(info);        // else this driver is still loading
          }
        }
        if(!again) return list;
      }
    }

    public static IEnumerable<Info> Enumerate() {
      try {
        // The result is a List built before the temporary instance is disposed. A missing driver
        // makes the constructor throw, and the catch turns that into an empty sequence.
        using(var ftdi = new FTDI()) return ftdi.Enumerate(null);
      } catch { }
      return Enumerable.Empty<Info>();
    }

    #endregion

    #region EEPROM

    /// <summary>
    /// Evaluated once per process; they choose the enumeration, rescan and event-thread code paths.
    /// </summary>
    private static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    private static readonly bool IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    private static readonly bool IsOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    private static readonly string LIBNAME = "ftd2xx";

    /// <summary>
    /// Shared by every instance, so loading or unloading affects all of them at once.
    /// </summary>
    private static ID2XX driver = null;
    public static bool DriverLoaded => driver != null;

    static FTDI() {
      try {
        // A failure here is swallowed and leaves DriverLoaded false; LoadDriver can then be called
        // with an explicit path.
        LoadDriver(LIBNAME);
      } catch { }
    }

    public static void LoadDriver(string path) {
      // The first successful load wins; later calls, even with another path, are ignored until
      // UnloadDriver.
      if(DriverLoaded) return;

      // Lazy binding resolves each native function at its first call, not all at load time.
      driver = new NativeLibraryBuilder(ImplementationOptions.UseLazyBinding).ActivateInterface<ID2XX>(path);
    }

    public static void UnloadDriver() {
      if(!DriverLoaded) return;
      // Only the reference is dropped. Constructing new instances throws afterwards, and driver
      // calls through existing instances no longer have a driver.
      driver = null;
    }

    public Status UserAreaWrite(byte[] data) {
      var length = (uint)data.Length;
      var userSize = UserAreaSize;
      // Data longer than the user area is cut to its size. When closed, UserAreaSize is 0, so the
      // write length is 0.
      if(length > userSize) length = userSize;
      return StatusCheck(driver.EE_UAWrite(handle, data, length));
    }

    public byte[] UserAreaRead() {
      var buffer = new byte[UserAreaSize];
      var status = StatusCheck(driver.EE_UARead(handle, buffer, (uint)buffer.Length, out uint bytesRead));
      // A short read throws even when ThrowOnError is off, with the driver status attached.
      if(bytesRead != buffer.Length) throw new Exception(status, "UserArea read mismatch");
      return buffer;
    }

    /// <summary>
    /// Program EEPROM contents
    /// </summary>
    public Status ProgramEEPROM<T>(T eeprom) where T : EEPROM {
      // ProgramData is built from the EEPROM object by its one-argument constructor and passed by
      // ref; it is disposed whether the call returns or throws.
      var data = (ProgramData)Activator.CreateInstance(typeof(ProgramData), new object[] { eeprom });
      try {
        return StatusCheck(driver.EE_Program(handle, ref data));
      }
      finally {
        data.Dispose();
      }
    }

    /// <summary>
    /// Read EEPROM contents
    /// </summary>
    public Status ReadEEPROM<T>(out T eeprom) where T : EEPROM {
      // A default T supplies the template for ProgramData, so T needs a public parameterless
      // constructor as well as one taking ProgramData; Activator throws otherwise.
      eeprom = Activator.CreateInstance<T>();
      var data = (ProgramData)Activator.CreateInstance(typeof(ProgramData), new object[] { eeprom });
      try {
        var status = (Status)driver.EE_Read(handle, ref data);
        // Only on success is a new T built from the filled data. On failure the caller keeps the
        // default instance.
        if(status) eeprom = (T)Activator.CreateInstance(typeof(T), data);
        return StatusCheck(status);
      }
      finally {
        data.Dispose();
      }
    }

    public Status ProgramEEPROM(EEPROM_XSERIES eeprom, string manufacturer, string description, string serialNumber) {
      // Strings are trimmed to the length limits before programming, and null is passed for the
      // manufacturer ID.
      TruncateStrings(ref manufacturer, ref description, ref serialNumber);
      return StatusCheck(driver.EEPROM_Program(handle, eeprom, (uint)Marshal.SizeOf<EEPROM_XSERIES>(eeprom), manufacturer, null, description, serialNumber));
    }

    public Status ReadEEPROM(out EEPROM_XSERIES eeprom, out string manufacturer, out string description, out string serialNumber) {
      // Each buffer is one byte larger than its string limit (39, 2, 39, 15), leaving room for a
      // terminating NUL that GetString cuts at. The manufacturer ID buffer is read, but its
      // contents are not returned.
      var manufacturerBuffer = new byte[40];
      var manufacturerIdBuffer = new byte[3];
      var descriptionBuffer = new byte[40];
      var serialNumberBuffer = new byte[16];
      eeprom = new EEPROM_XSERIES();       // We want to display stuff even if it fails
      var status = StatusCheck(driver.EEPROM_Read(handle, eeprom, (uint)Marshal.SizeOf<EEPROM_XSERIES>(eeprom), manufacturerBuffer, manufacturerIdBuffer, descriptionBuffer, serialNumberBuffer));
      if(status) {
        manufacturer = GetString(manufacturerBuffer);
        description = GetString(descriptionBuffer);
        serialNumber = GetString(serialNumberBuffer);
        return status;
      }
      manufacturer = string.Empty;
      description = string.Empty;
      serialNumber = string.Empty;
      return status;
    }

    #endregion

    #region Events

    /// <summary>
    /// Both events are raised on the background event thread, not on the thread that opened the
    /// device.
    /// </summary>
    public event EventHandler DataReceived;
    public event EventHandler ModemStatusChanged;

    private void StartEventThread() {
      // The flag makes a second start a no-op. Windows gets an auto-reset handle that the driver
      // signals, so each signal wakes exactly one wait; other platforms use a thread that blocks
      // in the driver's comm-event wait.
      if(!eventThreadRunning) {
        eventThreadRunning = true;
        if(IsWindows) {
          eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
          // Background threads do not keep the process alive if Close is never called.
          eventThread = new Thread(EventThread_Windows) { IsBackground = true };
        }
        else {
          eventThread = new Thread(EventThread_Linux) { IsBackground = true };
        }
        eventThread.Start();
      }
    }

    private void StopEventThread() {
      if(eventThreadRunning) {
        // The flag is cleared before signalling, so the woken Windows loop sees it and exits
        // without reading status.
        eventThreadRunning = false;
        try {
          if(IsWindows) eventWaitHandle.Set();
          // The join waits at most 500 ms, so a thread still blocked in the driver can outlive
          // this call.
          eventThread.Join(500);
        } catch { }
        if(IsWindows) eventWaitHandle.Dispose();
      }
    }

    /// <summary>
    /// Event thread state, touched only by StartEventThread, StopEventThread and the two thread
    /// loops.
    /// </summary>
    EventWaitHandle eventWaitHandle = null;
    Thread eventThread = null;
    bool eventThreadRunning = false;

    #endregion

    #region StatusCheck

    /// <summary>
    /// StatusCheck - Returns if no issues, else throws an Exception
    /// </summary>
    private Status StatusCheck(Status status, [CallerMemberName] string name = null) {
      // CallerMemberName fills in the calling member, so a failed baud rate set from the Baudrate
      // setter throws "FTDI.Baudrate: Invalid baud rate". With ThrowOnError off, the status is
      // returned unchanged.
      if(ThrowOnError && !status) ErrorHandler(status, name);
      return status;
    }

    private void ErrorHandler(Status status, string name) {
      if(!status) {
        var message = status.Message;
        if(name != null) message = "FTDI." + name + ": " + message;
        else message = "FTDI: " + message;
        throw new Exception(status, message);
      }
    }

    #endregion

    #region Util

    protected static string GetString(byte[] data) {
      // Bytes are decoded as ASCII and cut at the first NUL: 'A','B',0,'C' gives "AB". With no
      // NUL, the whole buffer is kept.
      var s = Encoding.ASCII.GetString(data);
      var i = s.IndexOf('\0');
      if(i != -1) s = s.Substring(0, i);
      return s;
    }

    static private int TruncateString(ref string value, int max) {
      // The result is the room left over. A negative max empties the value and returns the excess
      // still to remove (max -4 returns 4). A string over max is cut and returns 0: "ABCDEF" with
      // max 4 gives "ABCD". Otherwise it returns the spare room: "AB" with max 4 returns 2.
      if(max < 0) {
        value = string.Empty;
        return -max;
      }
      var overrun = value.Length - max;
      if(overrun > 0) {
        value = value.Substring(0, value.Length - overrun);
        return 0;
      }
      return -overrun;        // no truncation needed
    }

    static private void TruncateStrings(ref string manufacturer, ref string description, int overrun) {
      // The description length minus the overrun is the target length. If the overrun is larger
      // than the description, the description is emptied and the remainder carries over to the
      // manufacturer: a 10-character description with overrun 14 becomes empty, and 4 is taken
      // from the manufacturer.
      if(overrun > 0) overrun = TruncateString(ref description, description.Length - overrun);        // truncate description first
      if(overrun > 0) TruncateString(ref manufacturer, manufacturer.Length - overrun);                // truncate manufacturer second
    }

    internal static void TruncateStrings(ref string manufacturer, ref string description, ref string serialNumber) {
      // First each string is cut to its own limit; the two combined checks after it never shorten
      // the serial number.
      TruncateString(ref manufacturer, MANUFACTURER_LENGTH);
      TruncateString(ref description, DESCRIPTION_LENGTH);
      TruncateString(ref serialNumber, SERIAL_LENGTH);

      var count = manufacturer.Length + description.Length;
      // Manufacturer plus description is capped at 39. With lengths 20, 30 and 15, the overrun of
      // 11 cuts the description to 19.
      TruncateStrings(ref manufacturer, ref description, count - MANU_DESC_LENGTH);

      count = manufacturer.Length + description.Length + serialNumber.Length;
      // Then all three are capped at 46. Continuing the example, 20 + 19 + 15 = 54, so 8 more come
      // off the description, leaving 11 and a total of exactly 46.
      TruncateStrings(ref manufacturer, ref description, count - STRINGS_LENGTH);
    }

    #endregion

    #region Private Platform API

    #region Shared
    // Managed GUID is Little Endian
    internal static readonly Guid InterfaceGuid = new Guid(0x219d0508, 0x57a8, 0x4ff5, 0x97, 0xa1, 0xbd, 0x86, 0x58, 0x7c, 0x6c, 0x7e);    // 219D0508-57A8-4FF5-97A1-BD86587C6C7E
    /// <summary>
    /// Marks an Info with no USB interface number; WindowsPath then leaves out the MI_ part.
    /// </summary>
    internal const byte NO_MI = 0xFF;
    #endregion

    #region Linux

    /// <summary>
    /// Returned directly, so it never throws even with ThrowOnError set.
    /// </summary>
    Status Rescan_Linux() { return Talrenix.USB.D2XX.Status.NotSupported; }

    uint GetDeviceCount_Linux() {
      // The call also rebuilds the driver's device list that GetDeviceInfoDetail reads by index;
      // its status is not checked.
      driver.CreateDeviceInfoList(out uint deviceCount);
      return deviceCount;
    }

    List<Info> EnumerateDevices_Linux() {
      var list = new List<Info>();
      // Reading DeviceCount rebuilds the driver list once before the loop, so the indices below
      // refer to that snapshot.
      var deviceCount = DeviceCount;
      for(uint i = 0; i < deviceCount; i++) {
        for(int n = 0; n < 10; n++) {                         // Initial data available, but handles may and will remain 0 until stable
          var serialNumber = new byte[16];
          var description = new byte[40];
          // Fresh buffers are used on each try. If all ten tries fail, the device is left out of
          // the list, which shifts the positions of later entries.
          var status = (Status)driver.GetDeviceInfoDetail(i, out uint _, out DeviceType deviceType, out uint id, out uint location, serialNumber, description, out IntPtr _);
          if(status) {
            var serial = GetString(serialNumber);
            var desc = GetString(description);
            var info = new Info(id, deviceType, serial, desc, location);
            list.Add(info);
            break;
          }
        }
      }
      return list;
    }

    private void EventThread_Linux() {
      while(eventThreadRunning) {
        try {
          // The mask is set again on every pass before each blocking wait.
          driver.W32_SetCommMask(handle, EventMask.RXCHAR | EventMask.CTS | EventMask.DSR | EventMask.DCD | EventMask.BREAK | EventMask.ERR | EventMask.RING);

          var status = driver.W32_WaitCommEvent(handle, out EventMask mask, IntPtr.Zero);
          if(status) {
            // Any line or modem flag raises ModemStatusChanged before DataReceived, when both
            // arrive in one event.
            if(mask.HasFlag(EventMask.CTS) || mask.HasFlag(EventMask.DSR) || mask.HasFlag(EventMask.RING) ||
               mask.HasFlag(EventMask.DCD) || mask.HasFlag(EventMask.BREAK) || mask.HasFlag(EventMask.ERR)) {
              ModemStatusChanged?.Invoke();
            }

            if(mask.HasFlag(EventMask.RXCHAR)) {
              DataReceived?.Invoke();
            }
          }
          else {
            // A failed wait backs off 1 ms so the loop does not spin at full speed.
            Thread.Sleep(1);
          }
        }
        catch(Exception) { /* Just exit */ }
      }
    }

    #endregion

    #region Windows

    // Windows only system paths and methods

    static string WindowsPath(Info info) { return @"\\?\USB#VID_" + $"{info.VID:X4}&PID_{info.PID:X4}" + ((info.MI == NO_MI) ? "" : $"&MI_{info.MI:X2}") + $"#{info.InstanceID}#{InterfaceGuid:B}"; }

    /// <summary>
    /// The driver's status is returned without StatusCheck.
    /// </summary>
    Status Rescan_Windows() { return driver.Rescan(); }

    uint GetDeviceCount_Windows() {
      uint count = 0;

      Guid guid = InterfaceGuid;
      var devInfoSet = SetupApi.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, DIGCF.PRESENT | DIGCF.DEVICEINTERFACE);
      if(devInfoSet != INVALID_HANDLE) {
        var info = new SP_DEVINFO_DATA() { cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>() };
        // The index goes up until SetupAPI reports no more entries, so count ends at the number of
        // present interfaces.
        for(var i = 0; SetupApi.SetupDiEnumDeviceInfo(devInfoSet, i++, ref info);) count++;
        SetupApi.SetupDiDestroyDeviceInfoList(devInfoSet);
      }

      return count;
    }

    List<Info> EnumerateDevices_Windows() {
      var list = new List<Info>();

      var guid = InterfaceGuid;
      var devInfoSet = SetupApi.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, DIGCF.PRESENT | DIGCF.DEVICEINTERFACE);
      if(devInfoSet != INVALID_HANDLE) {
        var info = new SP_DEVINFO_DATA() { cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };

        // Reusable 256-byte buffers hold the UTF-16 instance ID strings (up to 128 chars) and are
        // freed in the finally below.
        var instanceIdBuffer = Marshal.AllocHGlobal(256);
        var parentIdBuffer = Marshal.AllocHGlobal(256);
        try {
          for(int i = 0; SetupApi.SetupDiEnumDeviceInfo(devInfoSet, i++, ref info);) {

            // retrieve the friendly instance & controller names
            var instanceId = string.Empty;
            // If a CM call fails, the string stays empty and Info parses an empty path.
            if(SetupApi.CM_Get_Device_ID(info.DevInst, instanceIdBuffer, 256, 0) == 0) instanceId = Marshal.PtrToStringUni(instanceIdBuffer);
            var deviceId = string.Empty;
            // The parent device's ID supplies DeviceID for multi-interface devices.
            if(SetupApi.CM_Get_Parent(out var parent, info.DevInst, 0) == 0 && SetupApi.CM_Get_Device_ID(parent, parentIdBuffer, 256, 0) == 0) deviceId = Marshal.PtrToStringUni(parentIdBuffer);

            // WindowsPath builds the device path from this record: VID 0x0403, PID 0x6010, MI 1
            // and instance X give \\?\USB#VID_0403&PID_6010&MI_01#X#{guid}, with no MI_ part when
            // MI is NO_MI.
            var devInfo = new Info(instanceId, deviceId);

            // retrieve the details of the device
            var deviceHandle = Kernel32.CreateFile(WindowsPath(devInfo), FileAccess.GenericRead | FileAccess.GenericWrite, FileShare.None, IntPtr.Zero, FileMode.OpenExisting, 0, IntPtr.Zero);
            // The device is opened with no sharing; if that fails, for example because it is
            // already open, the record is still added with type Unknown and no details.
            if(deviceHandle != INVALID_HANDLE) {
              var infoNode = new FT_DEVICE_LIST_INFO_NODE();
              var infoSize = Marshal.SizeOf<FT_DEVICE_LIST_INFO_NODE>();        // 172 Bytes
              var infoBuffer = Marshal.AllocHGlobal(infoSize);
              // The empty node is copied into the buffer, which serves as both input and output of
              // the IOCTL.
              Marshal.StructureToPtr(infoNode, infoBuffer, false);

              var comSize = Marshal.SizeOf<int>();
              var comBuffer = Marshal.AllocHGlobal(comSize);
              try {
                // Details are applied only if both IOCTLs succeed and each returns exactly the
                // expected size; otherwise the type stays Unknown, and Enumerate treats the device
                // as still loading.
                if(Kernel32.DeviceIoControl(deviceHandle, IOCTL_GETDEVICEINFO, infoBuffer, infoSize, infoBuffer, infoSize, out int returned, IntPtr.Zero) && returned == infoSize &&
                   Kernel32.DeviceIoControl(deviceHandle, IOCTL_GETCOMPORT, IntPtr.Zero, 0, comBuffer, comSize, out returned, IntPtr.Zero) && returned == comSize) {
                  infoNode = Marshal.PtrToStructure<FT_DEVICE_LIST_INFO_NODE>(infoBuffer);
                  devInfo.DeviceType = infoNode.RawDeviceType.ToDeviceType();
                  devInfo.SerialNumber = infoNode.SerialNumber;
                  devInfo.Description = infoNode.Description;

                  var port = Marshal.ReadInt32(comBuffer);
                  // A port number of 0 or less leaves Port empty, so Open(portName) cannot match
                  // this device.
                  if(port > 0) devInfo.Port = $"COM{port}";
                }
              }
              finally {
                Marshal.FreeHGlobal(infoBuffer);
                Marshal.FreeHGlobal(comBuffer);
                Kernel32.CloseHandle(deviceHandle);
              }
            }

            // Every SetupAPI entry is added, including those whose details could not be read.
            list.Add(devInfo);
          }
        }
        finally {
          SetupApi.SetupDiDestroyDeviceInfoList(devInfoSet);
          Marshal.FreeHGlobal(instanceIdBuffer);
          Marshal.FreeHGlobal(parentIdBuffer);
        }
      }

      return list;
    }

    private void EventThread_Windows() {
      // The driver signals the auto-reset handle on receive, modem or line events; GetStatus then
      // tells which ones occurred.
      driver.SetEventNotification(handle, EventNotification.RXCHAR | EventNotification.MODEMSTATUS | EventNotification.LINESTATUS, eventWaitHandle.SafeWaitHandle);
      eventWaitHandle.Reset();            // There is some event left behind, probably ModemStatus, from SetEventNotification
      while(eventThreadRunning) {
        try {
          // StopEventThread signals the same handle to wake this wait at shutdown.
          eventWaitHandle.WaitOne();
          if(eventThreadRunning) {        // skip if exit requested
            // A failed status read skips both events for this wake-up without throwing.
            if((Status)driver.GetStatus(handle, out uint _, out uint _, out EventNotification notification)) {
              if(notification.HasFlag(EventNotification.MODEMSTATUS) || notification.HasFlag(EventNotification.LINESTATUS)) {
                ModemStatusChanged?.Invoke();
              }

              if(notification.HasFlag(EventNotification.RXCHAR)) {
                DataReceived?.Invoke();
              }
            }
          }
        }
        catch(Exception) { /* Just exit */ }
      }
    }

    private const uint IOCTL_GETDEVICEINFO = 0x00222198;    // CTL_CODE(FILE_DEVICE_UNKNOWN, 0x866, METHOD_BUFFERED, FILE_ANY_ACCESS)
    private const uint IOCTL_GETLOCATION = 0x002220A4;      // CTL_CODE(FILE_DEVICE_UNKNOWN, 0x829, METHOD_BUFFERED, FILE_ANY_ACCESS)
    private const uint IOCTL_GETCOMPORT = 0x002221C8;       // CTL_CODE(FILE_DEVICE_UNKNOWN, 0x872, METHOD_BUFFERED, FILE_ANY_ACCESS)
    #endregion

    #endregion
  }
}
