/*
 * Drives a Reader interactively: Main builds the reader with the chosen packet framing and prints
 * each event it raises. A background thread reads console lines and marshals each one, through a
 * hidden Control, onto the thread running Application.Run, where Run parses it into one Reader
 * call. The order matters: the control's handle must exist before the input thread calls Invoke.
 * Application.Run must also keep pumping until the input thread posts ExitThread, and only then is
 * the reader disposed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using weltetra.reader.api;

namespace ReaderApi.Example
{
    /// <summary>
    /// Opens the reader on the port given and runs the commands typed, one a line, printing every
    /// ReaderEvent. The calls run on the thread of a WinForms message loop, so SetTimer's Timer
    /// event arrives.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Printed once when input starts and again for any command word Run does not recognise.
        /// </summary>
        private const string HELP =
            "commands: connect [baud] | inventory one|multi | stop | read BANK LOC LEN [PWD] | write BANK LOC HEX [PWD] |\n" +
            "  writetext TEXT [PWD] | lock MASK ACTION [PWD] | kill PWD | get SETTING | set SETTING VALUE |\n" +
            "  timer MS MESSAGE | stoptimer | response CODE | epc TEXT | text HEX | send HEX | close | quit\n" +
            "  SETTING: power q continue buzzer scantime hopping session";

        /// <summary>
        /// reader and port are shared between Main and the command handlers. They are only used on
        /// the message-loop thread, because every command arrives through ui.Invoke.
        /// </summary>
        private static Reader reader;
        private static string port;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ReaderApi.Example.exe PORT [default|bitek]");
                return 1;
            }
            port = args[0];
            // Only a second argument of "bitek", in any case, selects Bitek framing; any other
            // value, or none, gives Default.
            reader = new Reader(args.Length > 1 && args[1].ToLower() == "bitek" ? PacketType.Bitek : PacketType.Default);
            // BitConverter.ToString prints the payload as dash-separated hex pairs, such as
            // "0A-FF". The close type is appended only for Disconnected events.
            reader.ReaderEvent += (sender, e) => Console.WriteLine("event {0}: {1} [{2}]{3}", e.Kind, e.Message,
                e.Payload == null ? string.Empty : BitConverter.ToString(e.Payload), e.Kind == ReaderEventKind.Disconnected ? " " + e.CloseType : string.Empty);

            Control ui = new Control();
            // CreateControl creates the window handle on this thread, which later runs
            // Application.Run. Without the handle, the input thread's Invoke calls would have no
            // thread to marshal to and would fail.
            ui.CreateControl();
            // IsBackground lets the process end after Application.Run returns, even though this
            // thread may still be blocked in Console.ReadLine.
            Thread input = new Thread(() =>
            {
                Console.WriteLine(HELP);
                string line;
                // Input stops at "quit" or at end of input, when ReadLine returns null.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string command = line.Trim();
                    // Invoke waits for Run to finish, so commands run one at a time, in the order
                    // typed. Blank lines are skipped, so Run always gets at least one word.
                    if (command != string.Empty) ui.Invoke(new MethodInvoker(() => Run(command)));
                }
                // ExitThread must run on the message-loop thread to end Application.Run there.
                ui.Invoke(new MethodInvoker(Application.ExitThread));
            }) { IsBackground = true };
            input.Start();
            Application.Run();
            reader.Dispose();
            return 0;
        }

        private static void Run(string line)
        {
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Missing arguments become empty strings. Commands that need a number then fail in the
            // parse and are reported by the catch below.
            string arg1 = a.Length > 1 ? a[1] : string.Empty, arg2 = a.Length > 2 ? a[2] : string.Empty;
            string arg3 = a.Length > 3 ? a[3] : string.Empty, arg4 = a.Length > 4 ? a[4] : string.Empty;
            try
            {
                switch (a[0].ToLower())
                {
                    // The baud rate defaults to 115200 when connect has no argument.
                    case "connect": Console.WriteLine("ConnectSerial: " + reader.ConnectSerial(port, a.Length > 1 ? int.Parse(arg1) : 115200)); break;
                    // Any argument other than "multi" selects a single-tag inventory.
                    case "inventory": reader.ReadTagId(arg1.ToLower() == "multi" ? ReadType.Multi : ReadType.One); break;
                    case "stop": Console.WriteLine("StopOperation: " + reader.StopOperation()); break;
                    case "read": reader.ReadTagMemory(uint.Parse(arg1), uint.Parse(arg2), uint.Parse(arg3), arg4); break;
                    case "write": reader.WriteTagMemory(uint.Parse(arg1), uint.Parse(arg2), arg3, arg4); break;
                    case "writetext": reader.WriteTagMemory(arg1, arg2); break;
                    case "lock": reader.LockTag(arg1, arg2, arg3); break;
                    case "kill": reader.KillTag(arg1); break;
                    case "get": Setting(arg1, null); break;
                    case "set": Setting(arg1, int.Parse(arg2)); break;
                    // The message is the rest of the line after the first occurrence of the
                    // interval. For example, "timer 500 hello world" gives interval 500 and
                    // message "hello world".
                    case "timer": reader.SetTimer(int.Parse(arg1), line.Substring(line.IndexOf(arg1) + arg1.Length).Trim()); break;
                    case "stoptimer": reader.StopTimer(); Console.WriteLine("IsTiming: " + reader.IsTiming); break;
                    case "response": Console.WriteLine(arg1 + ": " + Reader.Responses(arg1)); break;
                    case "epc": Console.WriteLine(reader.MakeEpcHexFromText(arg1)); break;
                    case "text": Console.WriteLine(reader.MakeTextFromHex(arg1)); break;
                    case "send":
                        byte[] bytes = new byte[arg1.Length / 2];
                        // Reads two hex digits per byte, so "A0FF" sends A0 and FF. An odd final
                        // digit is dropped by the integer halving above.
                        for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(arg1.Substring(2 * i, 2), 16);
                        Console.WriteLine("Send: " + reader.Send(bytes, bytes.Length));
                        break;
                    case "close": reader.Close(CloseType.Close); break;
                    default: Console.WriteLine(HELP); break;
                }
            }
            catch (Exception ex)
            {
                // Parse errors and reader exceptions are caught here on the message-loop thread.
                // Otherwise they would reach the input thread through Invoke and end the session.
                Console.WriteLine("error: " + ex.Message);
            }
        }

        /// <summary>
        /// A null value means the get command and calls the Get method; a value means set and calls
        /// the Set method. The setting name is matched case-insensitively.
        /// </summary>
        private static void Setting(string name, int? value)
        {
            switch (name.ToLower())
            {
                case "power": if (value == null) reader.GetPower(); else reader.SetPower(value.Value); break;
                case "q": if (value == null) reader.GetQValue(); else reader.SetQValue(value.Value); break;
                case "continue": if (value == null) reader.GetContinueMode(); else reader.SetContinueMode(value.Value); break;
                case "buzzer": if (value == null) reader.GetBuzzer(); else reader.SetBuzzer(value.Value); break;
                case "scantime": if (value == null) reader.GetScanTime(); else reader.SetScanTime(value.Value); break;
                case "hopping": if (value == null) reader.GetHopping(); else reader.SetHopping(value.Value); break;
                case "session": if (value == null) reader.GetSession(); else reader.SetSession(value.Value); break;
                default: Console.WriteLine("unknown setting: " + name); break;
            }
        }
    }
}
