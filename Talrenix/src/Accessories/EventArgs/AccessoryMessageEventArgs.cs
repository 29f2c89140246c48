/*
 * Event payload for accessory command traffic: the command sent, the reply, the message kind, and
 * a device name that subclasses override.
 */
using Talrenix.Accessories.Interfaces;
using System;

namespace Talrenix.Accessories.EventArgs
{
    public class AccessoryMessageEventArgs : System.EventArgs, IMessage
    {
        public virtual string DeviceType { get; set; }
        public string CmdResponse { get; set; }
        public string CmdSent { get; set; }
        public MessageType MsgType { get; set; }
    }
}
