/*
 * Tests the RFID Reader API end to end against an emulator on a pseudo-terminal, in both the
 * Default and Bitek packet formats. The ReaderEvent handler only queues each event into a
 * BlockingCollection, and Next takes from it with an eight-second limit. Reply and BitekReply then
 * check the kind and render the payload as ASCII text or hex. Each test connects first, which must
 * yield a Connected event, then issues commands and checks the reply events in the order sent.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ReaderStub;
using weltetra.reader.api;
using Xunit;

namespace ReaderApi.Tests
{
    /// <summary>
    /// Each test gets the reader stand-in on a new pseudo-terminal and a Reader on its other end.
    /// Needs LD_PRELOAD=stubs/ReaderStub/bin/libptyioctl.so (Mono's SerialPort on a pty) and, for
    /// the timer, an X display; test.sh sets both.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        private const string Epc = "3000E20034120123456789ABCDEF";
        /// <summary>
        /// A fresh path per test instance, so the emulators of different tests never share a port.
        /// </summary>
        private readonly string port = Path.Combine(Path.GetTempPath(), "rfid-" + Guid.NewGuid().ToString("N"));
        private readonly ReaderEmulator emulator;
        private readonly BlockingCollection<ReaderEventArgs> events = new BlockingCollection<ReaderEventArgs>();
        private Reader reader;

        public ReaderTests()
        {
            emulator = new ReaderEmulator(port);
        }

        public void Dispose()
        {
            // The reader is disposed first, before the emulator's end of the terminal goes away.
            if (reader != null) reader.Dispose();
            emulator.Dispose();
        }

        private Reader Connect(PacketType packetType)
        {
            reader = new Reader(packetType);
            reader.ReaderEvent += (sender, e) => events.Add(e);
            // 115200 is the baud rate.
            Assert.True(reader.ConnectSerial(port, 115200));
            Assert.Equal(ReaderEventKind.Connected, Next().Kind);
            return reader;
        }

        private ReaderEventArgs Next()
        {
            ReaderEventArgs e;
            // A missing event fails the test with a message after 8000 ms instead of hanging the
            // run.
            Assert.True(events.TryTake(out e, 8000), "no reader event");
            return e;
        }

        /// <summary>The next event's kind and its Default payload as text.</summary>
        private string Reply(ReaderEventKind kind)
        {
            ReaderEventArgs e = Next();
            Assert.Equal(kind, e.Kind);
            // Default payloads are ASCII text, so trailing whitespace is dropped before comparing.
            return Encoding.ASCII.GetString(e.Payload).TrimEnd();
        }

        private string BitekReply(ReaderEventKind kind)
        {
            ReaderEventArgs e = Next();
            Assert.Equal(kind, e.Kind);
            // Bitek payloads are binary; BitConverter renders them as uppercase hex pairs joined
            // by dashes, which are removed, e.g. bytes 01 and BE give "01BE".
            return BitConverter.ToString(e.Payload).Replace("-", string.Empty);
        }

        [Fact]
        public void ConnectThenCloseRaisesConnectedAndDisconnected()
        {
            Connect(PacketType.Default);
            // Connecting again ends the first connection's reading before the second one starts.
            Assert.True(reader.ConnectSerial(port, 115200));
            // The first connection's Disconnected must arrive before the new Connected.
            Assert.Equal(ReaderEventKind.Disconnected, Next().Kind);
            Assert.Equal(ReaderEventKind.Connected, Next().Kind);
            for (int i = 0; i < 3; i++)
            {
                reader.GetPower();
                Assert.Equal("0120", Reply(ReaderEventKind.Power));
            }
            // IsHandling is true while connected and false once Close has raised the Disconnected
            // event carrying the CloseType.
            Assert.True(reader.IsHandling);
            reader.Close(CloseType.Close);
            ReaderEventArgs e = Next();
            Assert.Equal(ReaderEventKind.Disconnected, e.Kind);
            Assert.Equal(CloseType.Close, e.CloseType);
            Assert.False(reader.IsHandling);
        }

        [Fact]
        public void ConnectingToAMissingPortFails()
        {
            reader = new Reader(PacketType.Default);
            reader.ReaderEvent += (sender, e) => events.Add(e);
            // A port that does not exist returns false and still raises Disconnected, whose
            // message is not the Connected one.
            Assert.False(reader.ConnectSerial(port + ".missing", 115200));
            ReaderEventArgs ev = Next();
            Assert.Equal(ReaderEventKind.Disconnected, ev.Kind);
            Assert.NotEqual("Connected", ev.Message);
        }

        [Fact]
        public void InventoryOnceAndContinuouslyUntilStopped()
        {
            Connect(PacketType.Default);
            reader.ReadTagId(ReadType.One);
            Assert.Equal("01" + Epc, Reply(ReaderEventKind.TagId));

            reader.ReadTagId(ReadType.Multi);
            // Multi keeps inventorying and raising TagId events until StopOperation.
            Assert.True(reader.IsInventorying);
            for (int i = 0; i < 3; i++) Assert.StartsWith("01", Reply(ReaderEventKind.TagId));
            Assert.True(reader.StopOperation());
            Assert.False(reader.IsInventorying);
            // Waits, drains whatever arrived before the stop took effect, then expects nothing for
            // another 800 ms, so any continued inventory would show up as a late event.
            Thread.Sleep(800);
            while (events.Count > 0) events.Take();
            ReaderEventArgs late;
            Assert.False(events.TryTake(out late, 800));
        }

        [Fact]
        public void DefaultWriteThenReadGivesTheData()
        {
            Connect(PacketType.Default);
            // Bank 3, address 4: writing 8 hex digits and reading a count of 2 gives the same 8
            // digits back, so each unit of the count is four hex digits.
            reader.WriteTagMemory(3, 4, "CAFEBABE", "");
            Assert.Equal("01", Reply(ReaderEventKind.SetTagMemory));
            reader.ReadTagMemory(3, 4, 2, "");
            Assert.Equal("01CAFEBABE", Reply(ReaderEventKind.GetTagMemory));
            // Reading at address 40 gives a status code without data.
            reader.ReadTagMemory(3, 40, 2, "");
            Assert.Equal("74", Reply(ReaderEventKind.GetTagMemory));
        }

        [Fact]
        public void BitekWriteThenReadGivesTheData()
        {
            Connect(PacketType.Bitek);
            // The same write and read in Bitek frames; the reply is the 01 status byte followed by
            // the data.
            reader.WriteTagMemory(3, 2, "BEEF0102", "");
            Assert.Equal("01", BitekReply(ReaderEventKind.SetTagMemory));
            reader.ReadTagMemory(3, 2, 2, "");
            Assert.Equal("01BEEF0102", BitekReply(ReaderEventKind.GetTagMemory));
        }

        [Fact]
        public void WrittenTextIsTheInventoriedEpc()
        {
            Connect(PacketType.Default);
            // The text overload writes an EPC that the next inventory returns exactly as
            // MakeEpcHexFromText computes it.
            reader.WriteTagMemory("WELTETRA", "");
            Assert.Equal("01", Reply(ReaderEventKind.SetTagMemory));
            reader.ReadTagId(ReadType.One);
            Assert.Equal("01" + reader.MakeEpcHexFromText("WELTETRA"), Reply(ReaderEventKind.TagId));
        }

        [Fact]
        public void LockRefusesWritesAndKillSilencesTheTag()
        {
            Connect(PacketType.Default);
            // After locking, a write is refused with 04. A kill with an all-zero password gives 00
            // and with another password 01, after which inventory finds no tag.
            reader.LockTag("3FF", "2AA", "");
            Assert.Equal("01", Reply(ReaderEventKind.LockTag));
            reader.WriteTagMemory(3, 0, "1111", "");
            Assert.Equal("04", Reply(ReaderEventKind.SetTagMemory));
            reader.KillTag("00000000");
            Assert.Equal("00", Reply(ReaderEventKind.KillTag));
            reader.KillTag("12345678");
            Assert.Equal("01", Reply(ReaderEventKind.KillTag));
            reader.ReadTagId(ReadType.One);
            Assert.Equal("No tag error", Reader.Responses(Reply(ReaderEventKind.TagId)));
        }

        [Fact]
        public void SettingReadAfterSetGivesTheNewValue()
        {
            Connect(PacketType.Default);
            // The three arrays are matched by index, so setter i, getter i and event kind i must
            // stay in the same order.
            Action<int>[] setters = { reader.SetPower, reader.SetQValue, reader.SetContinueMode, reader.SetBuzzer, reader.SetScanTime, reader.SetHopping, reader.SetSession };
            Action[] getters = { reader.GetPower, reader.GetQValue, reader.GetContinueMode, reader.GetBuzzer, reader.GetScanTime, reader.GetHopping, reader.GetSession };
            ReaderEventKind[] kinds = { ReaderEventKind.Power, ReaderEventKind.QValue, ReaderEventKind.ContinueMode, ReaderEventKind.Buzzer, ReaderEventKind.ScanTime, ReaderEventKind.Hopping, ReaderEventKind.Session };
            for (int i = 0; i < setters.Length; i++)
            {
                // Each setting gets its own value 10 + i, e.g. i = 2 sets continue mode 12 and
                // expects 0112 back; the set acknowledgement is compared untrimmed and its kind is
                // not checked.
                setters[i](10 + i);
                Assert.Equal("01", Encoding.ASCII.GetString(Next().Payload));
                getters[i]();
                Assert.Equal("01" + (10 + i), Reply(kinds[i]));
            }
        }

        [Fact]
        public void BitekSetPowerThenGetPower()
        {
            Connect(PacketType.Bitek);
            reader.SetPower(9);
            Assert.Equal("01", BitekReply(ReaderEventKind.SetPower));
            reader.GetPower();
            // The power value sits at hex characters 8 and 9, the fifth byte of the reply, so
            // SetPower(9) reads back as 09.
            Assert.Equal("09", BitekReply(ReaderEventKind.Power).Substring(8, 2));
        }

        [Fact]
        public void TimerRaisesItsMessageAndStopTimerStopsIt()
        {
            Reader timed = new Reader(PacketType.Default);
            string message = null;
            bool stoppedTimerFired = false;
            // The Windows Forms timer needs a message loop on the thread that creates it, so an
            // STA thread sets the timer and runs Application.Run.
            Thread loop = new Thread(() =>
            {
                System.Windows.Forms.Timer end = new System.Windows.Forms.Timer { Interval = 1500 };
                end.Tick += (s, e) => Application.ExitThread();
                timed.ReaderEvent += (s, e) =>
                {
                    // Only the first event is recorded; any later one means the stopped timer
                    // fired.
                    if (message != null) { stoppedTimerFired = true; return; }
                    message = e.Message;
                    // A second timer is set and stopped at once, and its message must not arrive
                    // in the 1500 ms before the loop exits.
                    timed.SetTimer(300, "second");
                    timed.StopTimer();
                    end.Start();
                };
                timed.SetTimer(100, "first");
                Assert.True(timed.IsTiming);
                Application.Run();
            });
            loop.SetApartmentState(ApartmentState.STA);
            loop.Start();
            // The loop thread must end within 10 seconds, which the end timer's ExitThread brings
            // about.
            Assert.True(loop.Join(10000));
            Assert.Equal("first", message);
            Assert.False(stoppedTimerFired);
            Assert.False(timed.IsTiming);
        }

        [Fact]
        public void ResponsesConversionsAndRawSend()
        {
            // Responses is case-sensitive: "0B" maps to its text, while "0b", like "99", gives
            // Reader.Unknown.
            Assert.Equal("Insufficient power", Reader.Responses("0B"));
            Assert.Equal(Reader.Unknown, Reader.Responses("0b"));
            Assert.Equal(Reader.Unknown, Reader.Responses("99"));

            Connect(PacketType.Default);
            string hex = reader.MakeEpcHexFromText("RFID");
            // Four characters give a 1000 prefix and six give 1800, and the hex after the prefix
            // turns back into the text through MakeTextFromHex.
            Assert.Equal("1000", hex.Substring(0, 4));
            Assert.Equal("RFID", reader.MakeTextFromHex(hex.Substring(4)));
            Assert.Equal("1800", reader.MakeEpcHexFromText("ABCDEF").Substring(0, 4));

            // A Default frame built by hand: 60 65 reads the tag once.
            Assert.True(reader.Send(new byte[] { 0x7E, 0x03, 0x60, 0x65, 0x05, 0x7D }, 6));
            // The 6 passed to Send is the frame's byte count, and the reply starts with 01
            // followed by the EPC's first digits.
            Assert.StartsWith("01" + "3000", Encoding.ASCII.GetString(Next().Payload));
        }
    }
}
