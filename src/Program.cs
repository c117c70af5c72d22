/*
 * Parses the first argument as a command name and dispatches it. The five serial commands go to
 * serial, which stores the port name in the shared settings, sends hex-decoded bytes through a
 * serialPort and prints the reply as hex. File, backup and sound commands each construct their
 * helper and print what it returns. Backup, restore and import first create the audio folder
 * through inDataFolder. Main turns a too-short argument array into the usage text, and any other
 * exception into its message, both with exit code 1.
 */
using System;
using System.IO;
using okulZili.utils;

namespace okulZili
{
    /// <summary>
    /// The start: runs one command a run through the program's classes and prints what they return.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Printed in two cases: when a required argument is missing, caught in Main as
        /// IndexOutOfRangeException, and when the command is unknown or absent, where run prints it
        /// and returns 1.
        /// </summary>
        const string usage = @"usage: okulZili <command> ...
  send <port> <hex> [timeout]
  sendwait <port> <ms> <hex>
  sendlong <port> <ms> <hex>
  write <port> <hex>
  read <port>
  writefile <text> [path]
  readfile [path]
  readall [path]
  backup <folder>
  restore <backup folder>
  import <database file>
  mp3towav <mp3> <wav>
  trim <in.wav> <out.wav> <start> <length>";

        /// <summary>
        /// Returns run's exit code, and either catch falls through to return 1. For example, "send
        /// am01" without hex fails on args[2] inside serial's try, so the port is closed first and
        /// then usage is printed. A hex or number that does not parse prints the FormatException
        /// message instead.
        /// </summary>
        internal static int Main(string[] args)
        {
            try
            {
                return run(args);
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine(usage);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return 1;
        }

        /// <summary>
        /// Returns null instead of throwing when index is past the end. An empty command line
        /// therefore reaches run's default case, and the helpers receive null for an omitted path.
        /// </summary>
        static String optional(string[] args, int index)
        {
            return args.Length > index ? args[index] : null;
        }

        static int run(string[] args)
        {
            // An empty args array gives null here, which matches no case and prints usage.
            switch (optional(args, 0))
            {
                case "send":
                case "sendwait":
                case "sendlong":
                case "write":
                case "read":
                    // All five share serial, which switches on args[0] again.
                    return serial(args);
                case "writefile":
                    // The text is required and fails through Main's usage path when absent, but
                    // the path is optional.
                    Console.WriteLine(new fileProcess().writeFile(args[1], optional(args, 2)));
                    return 0;
                case "readfile":
                    Console.WriteLine(new fileProcess().readFile(optional(args, 1)));
                    return 0;
                case "readall":
                    Console.WriteLine(new fileProcess().readAllDataFromFile(optional(args, 1)));
                    return 0;
                case "backup":
                    Console.WriteLine(inDataFolder().dataBackup(args[1]));
                    return 0;
                case "restore":
                    Console.WriteLine(inDataFolder().applyBackup(args[1]));
                    return 0;
                case "import":
                    // Nothing is printed for import, so success shows as empty output with exit 0.
                    inDataFolder().getBackup(args[1]);
                    return 0;
                case "mp3towav":
                    Console.WriteLine(new soundProcessing().NAudioMp3ToWav(args[1], args[2]));
                    return 0;
                case "trim":
                    // Read before Start, so that a bad argument leaves no worker running.
                    TimeSpan cutFromStart = TimeSpan.Parse(args[3]), timeLenght = TimeSpan.Parse(args[4]);
                    soundProcessing sound = new soundProcessing();
                    // Each progress report prints its percent followed by % on its own line, and
                    // the message argument is dropped.
                    sound.Progress += (message, percent) => Console.WriteLine(percent + "%");
                    sound.Start();
                    Console.WriteLine(sound.trimWavFile(args[1], args[2], cutFromStart, timeLenght));
                    return 0;
                default:
                    Console.WriteLine(usage);
                    return 1;
            }
        }

        /// <summary>
        /// Creates the data folder that backup works in when it is missing, as the installed program has it.
        /// </summary>
        static backup inDataFolder()
        {
            // CreateDirectory also creates the data folder itself and does nothing when the
            // folders already exist.
            Directory.CreateDirectory(@"C:\Users\Public\Documents\AM01\" + @"\audioFiles");
            return new backup();
        }

        static int serial(string[] args)
        {
            // The port name is written into the shared settings before the serialPort is
            // constructed, and it is never saved here.
            Properties.Settings.Default.PortName = args[1];
            serialPort port = new serialPort();
            byte[] reply;
            try
            {
                switch (args[0])
                {
                    case "send":
                        // Only send takes a timeout, as its optional fourth argument.
                        if (args.Length > 3)
                        {
                            port.setTimeut(int.Parse(args[3]));
                        }
                        // FromHexString needs an even number of hex digits. For example, 0102A0
                        // gives the bytes 01 02 A0, and 3 is passed as the length.
                        byte[] data = Convert.FromHexString(args[2]);
                        reply = untilLastByte(port.deviceWriteRead(data, data.Length));
                        break;
                    case "sendwait":
                        // sendwait and sendlong take the millisecond value before the hex, unlike
                        // send.
                        data = Convert.FromHexString(args[3]);
                        reply = untilLastByte(port.deviceWriteRead_timeout(data, data.Length, int.Parse(args[2])));
                        break;
                    case "sendlong":
                        data = Convert.FromHexString(args[3]);
                        reply = untilLastByte(port.deviceWriteRead_timeout_for_10_sec(data, data.Length, int.Parse(args[2])));
                        break;
                    case "write":
                        data = Convert.FromHexString(args[2]);
                        port.deviceWrite(data, data.Length);
                        // Returns without printing anything, and the finally block still closes
                        // the port.
                        return 0;
                    default:
                        // Only read reaches this case. Its reply is not passed through
                        // untilLastByte, so trailing zero bytes are kept.
                        reply = port.deviceRead();
                        break;
                }
            }
            finally
            {
                // Runs on every path, including parse failures and the early return for write.
                port.deviceClose();
            }

            // A null reply prints "no reply" and exits 1. The tests expect this for a
            // one-millisecond timeout and for a port that does not exist.
            if (reply == null)
            {
                Console.WriteLine("no reply");
                return 1;
            }
            // A reply of all zero bytes, once trimmed, has length zero and prints as an empty line
            // with exit 0.
            Console.WriteLine(Convert.ToHexString(reply));
            return 0;
        }

        /// <summary>
        /// A deviceWriteRead reply is always 1024 bytes long; this cuts it after its last non-zero byte.
        /// </summary>
        static byte[] untilLastByte(byte[] reply)
        {
            if (reply == null)
            {
                return null;
            }
            int length = reply.Length;
            // Walks back from the end while the last byte is zero. For 01 02 A0 00 00, length
            // stops at 3. Zero bytes that are really part of the reply's end are dropped as well.
            while (length > 0 && reply[length - 1] == 0)
            {
                length--;
            }
            // The range copies the first length bytes into a new array, and a length of 0 gives an
            // empty array, not null.
            return reply[..length];
        }
    }
}
