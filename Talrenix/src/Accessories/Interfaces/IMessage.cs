/*
 * Message kinds and the minimal message contract, which AccessoryMessageEventArgs implements;
 * Vortexer marks each reply as Error or another kind.
 */
namespace Talrenix.Accessories.Interfaces
{
    public enum MessageType
    {
        Error,
        Log,
        RackConfig,
        HWConfig,
        Connection,
        Shutdown,
        AutosamplerInfo,
        Status
    }

    interface IMessage
    {
        string CmdResponse { get; set; }
        MessageType MsgType { get; set; }
    }
}
