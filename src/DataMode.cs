/*
 * Two enums: a text-or-hex data mode and five kinds of log message.
 */
namespace okulZili
{
    public enum DataMode { Text, Hex }
    public enum LogMsgType { Incoming, Outgoing, Normal, Warning, Error };
}
