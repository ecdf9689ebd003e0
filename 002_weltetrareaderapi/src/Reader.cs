/*
 * Drives a tag reader over a serial port: public command methods turn requests into payloads and
 * queue them as PACKET frames, and a background thread started by ConnectSerial moves bytes both
 * ways. On each turn that thread reads one byte into rcvBuf, checks whether a whole frame has
 * arrived and reports it through ReaderEvent under the kind of the last command, then writes at
 * most one queued frame. A short Default frame carrying 0x90 is treated as an ack; it signals an
 * AutoResetEvent that Awake and WaitingForAck block on. A stopwatch raises a Timeout event when a
 * partial frame or an expected reply stalls for more than 12 seconds. ReaderEvent must have a
 * handler before ConnectSerial is called, and most events are raised on the reading thread rather
 * than the caller's.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace weltetra.reader.api
{
    #region Enumeration and Delegate
    public enum PacketType { Default = 0, Bitek = 1 }
    public enum ModelType { None = 0, NL_RD400 = 1, NL_RD600 = 2, NL_RF300 = 3, NL_RM100 = 4, NL_RM400 = 5}
    public enum ReaderEventKind
    { None = 0, Connected, Disconnected, Timeout, TagId, GetTagMemory, SetTagMemory, LockTag, KillTag, Power, QValue, ScanTime, ContinueMode, Buzzer, Hopping, Session, Command, Timer, SetPower }
    public delegate void ReaderEventHandler(object sender, ReaderEventArgs e);
    public enum CloseType { None = 0, Close, FormClose }
    /// <summary>
    /// These are flags: Set and UnSetReaderState combine them with | and &amp; ~, and All clears
    /// both bits at once.
    /// </summary>
    public enum ReaderState { None = 0, Handling = 1, Inventorying = 2, All = Handling | Inventorying }
    public enum ReadType { None = 0, One = 1, Multi = 2 }
    public enum TagType { ISO18000_6B = 0, ISO18000_6C_GEN2 = 1 }
    #endregion Enumeration and Delegate
    
    public class Reader : IDisposable
    {
        /// <summary>
        /// Returned by Responses for codes that have no entry, and used as the event message for
        /// unexpected exceptions.
        /// </summary>
        public const string Unknown = "Unknown";

        /// <summary>
        /// Maps two-character uppercase hex code strings to descriptions; the static constructor
        /// fills it once.
        /// </summary>
        private static Dictionary<string, string> responses;

        [DllImport("User32.dll")]
        private static extern bool MessageBeep(uint beepType);

        #region 변수 선언

        #region 초보
        private PacketType packetType = PacketType.Default;
        private SerialPort port = null;
        /// <summary>
        /// Invoked from the serial thread for received frames, timeouts and disconnects, so those
        /// handlers do not run on the thread that called the command.
        /// </summary>
        private event ReaderEventHandler readerEvent;

        /// <summary>
        /// Holds one incoming frame at a time; the same size is used for the send buffer, so a
        /// queued frame must fit in 5120 bytes.
        /// </summary>
        private static readonly int M_RCVBUF = 5 * 1024;
        private static readonly int M_SNDBUF = M_RCVBUF;
        /// <summary>
        /// Milliseconds a partial frame or an awaited reply may take before the reading thread
        /// discards it and raises Timeout.
        /// </summary>
        private static readonly int M_TIMEOUT = 12000;
        /// <summary>
        /// Serves as the port write timeout, as the wait for each ack and as the wait for a previous
        /// connection's reading thread to end.
        /// </summary>
        private static readonly int M_WAITING = 2664;    // for command

        /// <summary>
        /// Count of bytes of the current frame already in rcvBuf, and also the index where the next
        /// byte lands; it resets to 0 after each analyzed frame or timeout.
        /// </summary>
        private int nTotalReceive = 0;
        private int nTotalSend = 0;

        private byte[] rcvBuf = null;
        private byte[] sndBuf = null;
        #endregion 초보

        #region 중급
        // currentEvent of arguments
        private ReaderEventKind currentEvent = ReaderEventKind.None;
        // closeType of arguments
        private CloseType closeType = CloseType.None;
        #endregion 중급

        #region 고급
        private TagType tagType = TagType.ISO18000_6C_GEN2;
        private ModelType modelType = ModelType.NL_RD600;

        // prevent from error
        private object lockReaderState = new object();
        private ReaderState readerState = ReaderState.None;

        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the message loop of the thread that created
        /// it, not on the reading thread.
        /// </summary>
        private System.Windows.Forms.Timer timer = null;
        private string timerMessage = String.Empty;
        #endregion 고급

        #region 최고급
        /// <summary>
        /// Runs while a frame is partly received or a response-required packet is waiting for its
        /// reply; it is reset when a whole frame arrives.
        /// </summary>
        private Stopwatch watch = new Stopwatch();
        /// <summary>
        /// FIFO of frames waiting to be written by the reading thread; every access holds
        /// lockOfPackets.
        /// </summary>
        private List<PACKET> packets = new List<PACKET>();
        private object lockOfPackets = new object();
        /// <summary>
        /// One Set releases one wait. An ack that arrives with no waiter stays signalled, so the
        /// next WaitingForAck returns true at once.
        /// </summary>
        private AutoResetEvent ack = new AutoResetEvent(false);
        private Thread serialThread = null;
        #endregion 최고급

        #endregion

        #region Responses
        static Reader()
        {
            responses = new Dictionary<string, string>();

            // Common
            responses["01"] = "Success";
            responses["00"] = "Other error";
            responses["03"] = "Memory overrun";
            responses["04"] = "Memory locked";
            responses["05"] = "Not detect";
            responses["06"] = "Data error";
            responses["0B"] = "Insufficient power";
            responses["0F"] = "Non-specific error";

            // ISO18000-6B
            responses["10"] = "Frame error";
            responses["11"] = "Format error";
            responses["12"] = "BCC error";

            // ISO18000-6C
            responses["21"] = "Setup error";
            responses["22"] = "Command error";
            responses["23"] = "HEX format error";
            responses["24"] = "Verify error";
            responses["25"] = "FPGA write error";

            // ISO18000-6C
            responses["70"] = "Communication ACK";
            responses["71"] = "Read error";
            responses["72"] = "Write error";
            responses["73"] = "No tag error";
            responses["74"] = "Address error";
            responses["76"] = "Not used tag";
            responses["77"] = "Write error 2";
            responses["78"] = "Memory full error";
            responses["79"] = "MAX timeout error";
            responses["80"] = "RF H/W setup error";
        }

        /// <summary>
        /// Lookup is case-sensitive, so "0B" gives "Insufficient power" while "0b", null, an empty
        /// string or an unlisted code give Unknown.
        /// </summary>
        public static string Responses(string code)
        {
            string desc = null;

            if (!String.IsNullOrEmpty(code))
                responses.TryGetValue(code, out desc);

            return (String.IsNullOrEmpty(desc) ? Reader.Unknown : desc);
        }
        #endregion Responses

        #region Constructor and Destructor
        public Reader(PacketType packetType)
        {
            this.packetType = packetType;
        }

        /// <summary>
        /// With disposing false nothing is closed, so the port is released only by an explicit
        /// Dispose or Close.
        /// </summary>
        ~Reader()
        {
            Dispose(false);
        }
        #endregion Constructor and Destructor

        #region IDisposable and Close
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// The close type is stored before the port is closed so that the reading thread, whose
        /// next read then fails, reports Disconnected with it.
        /// </summary>
        public void Close(CloseType closeType)
        {
            this.closeType = closeType;
            Dispose();
        }

        // Prevent from error
        private void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                {
                    if (port != null) port.Close();
                }
            }
        }
        #endregion IDisposable and Close

        #region Basic Attributes [Properties]
        /// <summary>
        /// Changing this affects frames built afterwards and how incoming bytes are framed; packets
        /// already queued keep the layout they were built with.
        /// </summary>
        public PacketType PacketType
        {
            get { return packetType; }
            set { packetType = value; }
        }

        public event ReaderEventHandler ReaderEvent
        {
            // Synchronized accessors lock on this instance while handlers are added or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.readerEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.readerEvent -= value; }
        }

        public TagType TagType
        {
            get { return tagType; }
            set { tagType = value; }
        }

        public ModelType ModelType
        {
            get { return modelType; }
            set { modelType = value; }
        }

        public bool IsAwakeSeries
        {
            get { return AwakeSeries(modelType); }
        }

        /// <summary>
        /// StopOperation sends its stop byte only for models for which this returns true.
        /// </summary>
        public static bool AwakeSeries(ModelType modelType)
        {
            return (modelType == ModelType.NL_RD400 || modelType == ModelType.NL_RD600 || modelType == ModelType.NL_RF300);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // prevent from error
        public void SetReaderState(ReaderState state)
        {
            lock (lockReaderState)
            {
                readerState |= state;
            }
        }

        public void UnSetReaderState(ReaderState state)
        {
            lock (lockReaderState)
            {
                readerState &= ~state;
            }
        }

        public ReaderState GetReaderState()
        {
            lock (lockReaderState)
            {
                return readerState;
            }
        }

        public bool IsHandling
        {
            // True while the reading thread runs, because SerialHandler sets Handling on entry and
            // every exit path clears it.
            get { return ((GetReaderState() & ReaderState.Handling) > 0); }
        }

        public bool IsInventorying
        {
            get { return ((GetReaderState() & ReaderState.Inventorying) > 0); }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        public void SetTimer(int interval, string message)
        {
            // The timer and its Tick handler are created once, so repeated calls change only the
            // interval and message and never add a second handler.
            if (timer == null)
            {
                timer = new System.Windows.Forms.Timer();
                timer.Tick += new EventHandler(TimerHandler);
            }

            this.timerMessage = message;
            timer.Interval = interval;
            timer.Enabled = true;
        }

        public void StopTimer()
        {
            if (timer != null) timer.Enabled = false;
        }

        /// <summary>
        /// Disabling on the first tick makes each SetTimer call one-shot; the Timer event carries
        /// the stored message and no payload.
        /// </summary>
        private void TimerHandler(object sender, EventArgs e)
        {
            timer.Enabled = false;
            if (readerEvent != null) readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Timer, timerMessage, null, 0));
        }

        public bool IsTiming
        {
            get { return (timer != null && timer.Enabled); }
        }
        #endregion

        #region Connect and Channel Thread
        /// <summary>
        /// Resets per-connection state before a new thread starts; the buffers are allocated on the
        /// first connect only and are reused afterwards.
        /// </summary>
        private void Initialize()
        {
            currentEvent = ReaderEventKind.None;
            closeType = CloseType.None;
            readerState = ReaderState.None;

            watch.Reset();
            nTotalReceive = 0;
            nTotalSend = 0;

            packets.Clear();

            if (rcvBuf == null)
            {
                rcvBuf = new byte[M_RCVBUF];
                sndBuf = new byte[M_SNDBUF];
            }
        }

        /// <summary>
        /// The event starts as Disconnected and switches to Connected only after the port opens and
        /// the thread starts, so any exception leaves it Disconnected with the exception's message.
        /// It is raised on the caller's thread whatever the outcome.
        /// </summary>
        public bool ConnectSerial(string portName, int baudRate)
        {
            bool success = false;
            ReaderEventArgs e = new ReaderEventArgs(packetType, ReaderEventKind.Disconnected, "Connected", null, 0);

            try
            {
                if (port != null) port.Close();
                // The previous connection's reading thread ends on the closed port before the
                // shared state is reset and a new thread starts.
                if (serialThread != null) serialThread.Join(M_WAITING);
                Initialize();

                port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                port.Open();

                // A short read timeout wakes the loop at least every 333 ms, so it can check the
                // stopwatch and send queued packets even when no bytes arrive.
                port.ReadTimeout = 333;
                port.WriteTimeout = M_WAITING;

                serialThread = new Thread(new ParameterizedThreadStart(SerialHandler));
                serialThread.Start(this);

                success = true;
                e.Kind = ReaderEventKind.Connected;
            }
            #region 개선된 예외처리
            catch (System.IO.IOException ex)
            {
                e.Message = ex.Message;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                e.Message = ex.Message;
            }
            catch (System.InvalidOperationException ex)
            {
                e.Message = ex.Message;
            }
            #endregion 개선된 예외처리
            catch (Exception)
            {
                e.Message = Reader.Unknown;
            }

            // The handler is called without a null check, so a ReaderEvent subscriber must exist
            // before connecting.
            readerEvent(this, e);
            return success;
        }

        /// <summary>
        /// Loops over a timeout check, a one-byte read and one send, and leaves only when a read
        /// throws something other than TimeoutException. Because the send comes after the read, a
        /// queued packet can wait up to the 333 ms read timeout before it is written.
        /// </summary>
        private void SerialHandler(object state)
        {
            SetReaderState(ReaderState.Handling);

            while (true)
            {
                #region Timeout 체크
                // timeout
                if (watch.IsRunning)
                {

                    // Drops the partial frame by resetting the byte count, so the next byte starts
                    // a new frame at index 0.
                    if (watch.ElapsedMilliseconds > M_TIMEOUT)
                    {

                        watch.Reset();
                        nTotalReceive = 0;
                        if (readerEvent != null) readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Timeout, ReaderEventKind.Timeout.ToString(), null, 0));
                    }
                }
                #endregion

                #region 데이터 수신
                try
                {
                    // Reads one byte at a time into the next free slot, so frame boundaries are
                    // found byte by byte in Analyzable.
                    int nReceive = port.Read(rcvBuf, nTotalReceive, 1);

                    if (nReceive > 0)
                    {
                        if (!Analyzable(nReceive))
                        {
                            // Start on a watch that is already running keeps its elapsed time, so
                            // the 12-second limit counts from the first byte of the frame.
                            watch.Start();
                        }
                        else
                        {
                            watch.Reset();

                            Analyze(rcvBuf);

                            // Cleared only after Analyze, which still uses the count to size the
                            // payload.
                            nTotalReceive = 0;
                        }
                    }
                }
                catch (System.TimeoutException) { } // timeout pass
                #region 개선된 예외처리
                catch (System.IO.IOException ex)
                {
                    // Clears both state bits and reports the closeType recorded by Close, or None
                    // on an unrequested disconnect.
                    UnSetReaderState(ReaderState.All);
                    readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Disconnected, ex.Message, closeType));
                    break;
                }
                catch (ObjectDisposedException ex)
                {

                    UnSetReaderState(ReaderState.All);
                    readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Disconnected, ex.Message, closeType));

                    break;
                }
                #endregion 개선된 예외처리
                catch (Exception)
                {
                    UnSetReaderState(ReaderState.All);
                    readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Disconnected, Reader.Unknown, closeType));

                    break;
                }
                #endregion

                #region 데이터 송신
                bool bResponseRequired = false;
                int nSend = GetPacket(sndBuf, out bResponseRequired);
                if (nSend > 0)
                {
                    if (Send(port, sndBuf, nSend))
                    {
                        // Only packets queued as response-required arm the timeout; the others
                        // rely on acks awaited by the caller.
                        if (bResponseRequired) watch.Start();
                    }
                }
                #endregion
            }

            UnSetReaderState(ReaderState.All);
        }

        /// <summary>
        /// Adds the new bytes to the running count and decides whether rcvBuf now holds a whole
        /// frame, using only the end byte and, for Bitek, the length byte.
        /// </summary>
        private bool Analyzable(int nReceive)
        {
            bool success = false;

            nTotalReceive += nReceive;
            if (packetType == PacketType.Default)
            {
                // A Default frame is complete as soon as more than 4 bytes are held and the latest
                // one is 0x7D; neither the length byte nor the BCC is checked.
                if (nTotalReceive > 4)    // 04 ~ 12
                {
                    if (rcvBuf[nTotalReceive - 1] == 0x7D)
                    {
                        success = true;
                    }
                }
            }
            else if (packetType == PacketType.Bitek)
            {
                if (nTotalReceive > 6)    // 06 ~ 260
                {
                    if (rcvBuf[nTotalReceive - 1] == 0x03)
                    {
                        // For example, 8 bytes ending in 0x03 with rcvBuf[3] == 2 complete a Bitek
                        // frame with a 2-byte payload.
                        if (rcvBuf[3] == nTotalReceive - 6)
                        {
                            success = true;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Uses rcvBuf and nTotalReceive rather than the argument, so it must run before the count
        /// is reset.
        /// </summary>
        private void Analyze(byte[] packet)
        {
            #region 코드 이해
            if (packetType == PacketType.Default)
            {
                bool isAck = false;

                // TotalReceive == 5, RCode == 0x90
                if (nTotalReceive == 5)
                {
                    // A 5-byte Default frame with 0x90 right after the length byte is an ack: it
                    // wakes the waiter and is not reported as an event.
                    if (rcvBuf[2] == 0x90) // Ack Code
                    {
                        ack.Set();  // Awakeness
                        isAck = true;
                    }
                }

                if (!isAck) readerEvent(this, new ReaderEventArgs(packetType, currentEvent, null, rcvBuf, nTotalReceive));
            }
            else if (packetType == PacketType.Bitek)
            {
                // Bitek has no ack frames, so every complete frame is reported.
                readerEvent(this, new ReaderEventArgs(packetType, currentEvent, null, rcvBuf, nTotalReceive));
            }
            #endregion
        }

        /// <summary>
        /// Returns false on any exception, and nTotalSend keeps the written length only on success.
        /// Write may block up to the 2664 ms write timeout.
        /// </summary>
        private bool Send(SerialPort port, byte[] packet, int nLength)
        {
            bool success = false;

            nTotalSend = 0;

            try
            {
                port.Write(packet, 0, nLength);
                nTotalSend = nLength;

                success = true;
            }
            catch (System.InvalidOperationException) { }
            catch (System.TimeoutException) { }
            catch (Exception) { }

            return success;
        }

        /// <summary>
        /// Writes the given bytes at once on the caller's thread, with no framing and no queueing.
        /// </summary>
        public bool Send(byte[] packet, int nLength)
        {
            return Send(port, packet, nLength);
        }

        private void AddPacket(byte[] payload, int length, bool bResponseRequired)
        {
            PACKET packet;

            lock (lockOfPackets)
            {
                // The frame is built with the packet type in force at queue time.
                packet = new PACKET(this.packetType, payload, length, bResponseRequired);
                packets.Add(packet);
            }
        }

        /// <summary>
        /// Removes the oldest queued frame, copies it into the given buffer and returns its length,
        /// or 0 with bResponseRequired false when the queue is empty.
        /// </summary>
        private int GetPacket(byte[] packet, out bool bResponseRequired)
        {
            int result;

            lock (lockOfPackets)
            {
                bResponseRequired = false;
                result = 0;

                if (packets.Count > 0)
                {
                    PACKET first = packets[0];

                    bResponseRequired = first.bResponseRequired;

                    result = first.packet.Length;
                    Array.Copy(first.packet, packet, result);

                    packets.RemoveAt(0);
                }

                return result;
            }
        }

        public bool WaitingForAck(int nTimeout)
        {
            // The Timeout event is raised on the caller's thread. A true result may come from an
            // ack that was signalled before this call.
            bool success = ack.WaitOne(nTimeout, false);
            if (!success) readerEvent(this, new ReaderEventArgs(packetType, ReaderEventKind.Timeout, ReaderEventKind.Timeout.ToString(), null, 0));

            return success;
        }
        #endregion

        #region Parsing (Writing)
        public bool Awake()
        {
            // The wake byte goes out raw and unframed, bypassing the queue. The ack is recognised
            // only by the reading thread, so calling this from a ReaderEvent handler raised on
            // that thread blocks the reading and the wait ends in a timeout.
            Send(port, new byte[] { 0x01 }, 1);

            return WaitingForAck(M_WAITING);
        }

        public void ReadTagId(ReadType readType)
        {
            // Inventorying is set before the tag type is checked, so it is set even for
            // ISO18000_6B, which sends nothing.
            SetReaderState(ReaderState.Inventorying);

            currentEvent = ReaderEventKind.TagId;

            switch (tagType)
            {
                case TagType.ISO18000_6B:
                    break;

                case TagType.ISO18000_6C_GEN2:
                    if (Awake())
                    {
                        // 0x65 requests a single read and 0x67 a multiple read.
                        byte readCommand = (byte)(readType == ReadType.One ? 0x65 : 0x67);
                        AddPacket(new byte[] { 0x60, readCommand }, 2, false);
                        // Waits for the ack of the queued command, which the reading thread writes
                        // on one of its next turns.
                        WaitingForAck(M_WAITING);
                    }
                    break;
            }
        }

        public bool StopOperation()
        {
            // Inventorying is cleared whatever the model; models outside the awake series send
            // nothing, and the call returns true.
            UnSetReaderState(ReaderState.Inventorying);
            bool success = true;

            if (IsAwakeSeries)
            {
                success = Send(port, new byte[] { 0x23 }, 1);
            }

            return success;
        }

        /// <summary>
        /// For example, bank 3, location 0, length 4 and no password give "r 3 0 4": 7 characters
        /// plus the 0x60 prefix make an 8-byte payload and a 12-byte Default frame.
        /// </summary>
        public void ReadTagMemory(uint bank, uint location, uint length, string password)
        {
            currentEvent = ReaderEventKind.GetTagMemory;

            if (packetType == PacketType.Default)
            {
                switch (tagType)
                {
                    case TagType.ISO18000_6B:
                        break;

                    case TagType.ISO18000_6C_GEN2:
                        //-------------------------------------------------------------
                        // Command							: Read
                        // Command + Parameter1				: r Bank
                        // Command + Parameter1 + Parameter 2	: r Bank StartAddr
                        // Command + ~ + Parameter3           : r Bank StartAddr Offset
                        // Command + ~ + Parameter4           : r Bank StartAddr Offset Password
                        //-------------------------------------------------------------

                        string cmd = "r " + bank + " " + location + " " + length;

                        if (!String.IsNullOrEmpty(password)) cmd += (" " + password);

                        // Make Packet
                        byte[] byteCmd = new byte[2 * 16];
                        byteCmd[0] = 0x60;

                        // The text goes after the 0x60 at index 0 of a 32-byte buffer, so the
                        // command may be at most 31 characters or GetBytes throws.
                        int cmdLen = Encoding.ASCII.GetBytes(cmd, 0, cmd.Length, byteCmd, 1);

                        if (Awake())
                        {
                            AddPacket(byteCmd, cmdLen + 1, false);
                            // The reply is not flagged as required in the packet, so the timeout
                            // watch is started here once the ack confirms the command.
                            if (WaitingForAck(M_WAITING)) watch.Start();
                        }
                        break;
                }
            }
            else if (packetType == PacketType.Bitek)
            {
                // Only the low bytes of location and length are sent; bank and password are not
                // used in the Bitek layout.
                byte[] cmd = new byte[] { 0x52/* R */, 0x42/* B */, 0x00, 0x00, (byte)location, (byte)length };
                AddPacket(cmd, cmd.Length, true);
            }
        }

        public void WriteTagMemory(uint bank, uint location, string data, string password)
        {
            currentEvent = ReaderEventKind.SetTagMemory;

            if (packetType == PacketType.Default)
            {
                switch (tagType)
                {
                    case TagType.ISO18000_6B:
                        break;

                    case TagType.ISO18000_6C_GEN2:
                        // The leading '`' is the ASCII character 0x60, so this text begins with
                        // the same prefix byte that ReadTagMemory puts in front of its text.
                        string cmd = "`w " + bank + " " + location + " " + data;
                        if (!String.IsNullOrEmpty(password)) cmd += (" " + password);

                        byte[] byteCmd = Encoding.ASCII.GetBytes(cmd);
                        if (Awake())
                        {
                            AddPacket(byteCmd, byteCmd.Length, false);
                            if (WaitingForAck(M_WAITING)) watch.Start();
                        }

                        break;
                }
            }
            else if (packetType == PacketType.Bitek)
            {
                byte[] cmd = new byte[128];

                #region 기본 작성 부분
                cmd[0] = 0x57; // W
                cmd[1] = 0x42; // B
                cmd[2] = 0x00; // WriteMode : 0x00 = Hex Data, 0x01=String
                cmd[3] = 0x00; // WriteMask : 0x00 = Array, 0xff = Data

                cmd[4] = (byte)location;
                // Data is a hex string, two characters per byte; "1234ABCD" gives 4 here, bytes 12
                // 34 AB CD at indices 6 to 9, and a 10-byte payload. An odd length or a non-hex
                // character makes Substring or Convert throw. The 128-byte buffer limits data to
                // 244 characters.
                cmd[5] = (byte)(data.Length >> 1); // length (==Word)
                #endregion 기본 작성 부분

                int i = 0; int j = 6;
                for (; i < data.Length; i += 2, j++)
                {
                    cmd[j] = Convert.ToByte(data.Substring(i, 2), 16);
                }

                AddPacket(cmd, j, true);
            }
        }

        /// <summary>
        /// Writes text as an EPC: MakeEpcHexFromText turns it into hex behind a computed PC word,
        /// sent to bank 1 at word 1 in the Default text form.
        /// </summary>
        public void WriteTagMemory(string data, string password)
        {
            currentEvent = ReaderEventKind.SetTagMemory;

            uint bank = 1 /* EPC */, location = 1 /* PC, CRC Skip */;

            string cmd = "`w " + bank + " " + location + " " + MakeEpcHexFromText(data);
            if (!String.IsNullOrEmpty(password)) cmd += (" " + password);

            byte[] byteCmd = Encoding.ASCII.GetBytes(cmd);
            if (Awake())
            {
                AddPacket(byteCmd, byteCmd.Length, false);
                if (WaitingForAck(M_WAITING)) watch.Start();
            }
        }

        public void LockTag(string mask, string action, string password)
        {
            currentEvent = ReaderEventKind.LockTag;

            // Mask and Action is string type
            string cmd = "`l " + mask + " " + action;
            if (!String.IsNullOrEmpty(password)) cmd += (" " + password);

            byte[] byteCmd = Encoding.ASCII.GetBytes(cmd);
            if (Awake())
            {
                AddPacket(byteCmd, byteCmd.Length, false);
                if (WaitingForAck(M_WAITING)) watch.Start();
            }
        }

        public void KillTag(string password)
        {
            currentEvent = ReaderEventKind.KillTag;

            // The space after "`k" is always sent, and so is the password even when it is empty.
            string cmd = "`k " + password;
            byte[] byteCmd = Encoding.ASCII.GetBytes(cmd);

            // Debug.WriteLine output appears only in debug builds.
            Debug.WriteLine(BitConverter.ToString(byteCmd));

            if (Awake())
            {
                AddPacket(byteCmd, byteCmd.Length, false);
                if (WaitingForAck(M_WAITING)) watch.Start();
            }
        }

        /// <summary>
        /// Queues a response-required request and records the kind that labels the reply.
        /// </summary>
        private void GetSetting(ReaderEventKind type, byte code)
        {
            currentEvent = type;

            byte[] cmd;

            switch (packetType)
            {
                case PacketType.Default:
                    cmd = new byte[] { (byte)'m', code };
                    break;

                default:
                    // Every packet type other than Default sends the same four bytes whatever the
                    // setting, so for Bitek the replies differ only by the kind stored in
                    // currentEvent.
                    cmd = new byte[] { (byte)'H', (byte)'R', 0x00, 0x00 };
                    break;
            }

            AddPacket(cmd, cmd.Length, true);
        }

        #region Get Command
        public void GetPower()
        {
            GetSetting(ReaderEventKind.Power, 0x70);
        }

        public void GetQValue()
        {
            GetSetting(ReaderEventKind.QValue, 0x71);
        }

        public void GetContinueMode()
        {
            GetSetting(ReaderEventKind.ContinueMode, 0x63);
        }

        public void GetBuzzer()
        {
            GetSetting(ReaderEventKind.Buzzer, 0x62);
        }

        public void GetScanTime()
        {
            GetSetting(ReaderEventKind.ScanTime, 0x74);
        }

        public void GetHopping()
        {
            GetSetting(ReaderEventKind.Hopping, 0x66);
        }

        public void GetSession()
        {
            GetSetting(ReaderEventKind.Session, 0x73);
        }
        #endregion Get Command
        #region Write가 가능한 고급설정 값
        /// <summary>
        /// Builds text from "l", the code as a character and the decimal value; for example,
        /// SetPower(20) on Default gives "lp 20". currentEvent is left unchanged, so the reply is
        /// reported under the kind set by the previous command.
        /// </summary>
        private void SetSetting(byte code, int value)
        {


            string strCmd = "l" + Convert.ToChar(code) + " " + value.ToString();


            byte[] cmd = Encoding.ASCII.GetBytes(strCmd);
            AddPacket(cmd, cmd.Length, true);

        }

        public void SetPower(int value)
        {
            if (packetType == PacketType.Default)
                SetSetting(0x70, value);

            else if (packetType == PacketType.Bitek)
            {
                currentEvent = ReaderEventKind.SetPower;


                byte[] cmd = new byte[] { 0x48/* H */, 0x53/* S */, 0x00, 0x00, 0x01, 0x03, 0x00, 0x00 };
                // Only the low byte of value fits in the last position.
                cmd[7] = (byte)value;

                AddPacket(cmd, cmd.Length, true);


            }
        }

        public void SetQValue(int value)
        {
            SetSetting(0x71, value);
        }

        

        public void SetContinueMode(int value)
        {
            SetSetting(0x63, value);
        }

        public void SetBuzzer(int value)
        {
            SetSetting(0x62, value);
        }

        public void SetScanTime(int value)
        {
            SetSetting(0x74, value);
        }

        public void SetHopping(int value)
        {
            SetSetting(0x66, value);
        }

        public void SetSession(int value)
        {
            SetSetting(0x73, value);
        }
        #endregion Write가 가능한 고급설정
        private void SetDefault(byte code, int value)
        {
            byte[] cmd;

            cmd = new byte[] { (byte)'l', (byte)'d' };
            AddPacket(cmd, cmd.Length, true);
        }
        #endregion Parsing (Writing)

        #region HEX and Ascii String
        /// <summary>
        /// Turns text into a hex EPC string behind a PC prefix. For example, "ABC" becomes bytes 41
        /// 42 43, is padded with "20" to a whole word to give "41424320", gets pc = 8 / 4 + 1 = 3,
        /// so pc1 = 1 and pc2 = 1, and the result is "100041424320". "AB" stays "4142", gets pc =
        /// 2, and the result is "08004142".
        /// </summary>
        public string MakeEpcHexFromText(string tagId)
        {
            byte[] ascii = Encoding.UTF8.GetBytes(tagId);                   // Ascii 변환
            string epc = BitConverter.ToString(ascii).Replace("-", "");    // Unit16 형식 변환

            int epcLen = epc.Length >> 1; // Byte Unit
            // Pads an odd byte count with one 0x20 byte so the hex always fills whole 16-bit
            // words.
            if (epcLen % 2 > 0) epc += "20"; // for Word Unit (Byte * 2) + (CRC16 정보 = 0)
            int pc = (epc.Length >> 2) + 1; // Word Unit (Word单位)
            int pc1 = pc >> 1; // Byte Unit
            int pc2 = pc % 2; // Remain Byte
            // The prefix is four characters only while its leading number stays a single hex
            // digit.
            string strPC = (pc2 == 0 ? String.Format("{0:X}800", pc1 - 1) : String.Format("{0:X}000", pc1));

            epc = strPC + epc; // (PC + EPC)
            return epc;
        }

        public string MakeTextFromHex(string hex)
        {
            // An odd-length string cannot form byte pairs, so it gives an empty string instead of
            // a partial result.
            if (hex.Length % 2 > 0) return String.Empty;

            byte[] ascii = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length; i += 2)
            {
                char ch1 = hex[i], ch2 = hex[i + 1];

                // Only digits and uppercase A to F map to their hex values; no other character is
                // checked.
                byte b1 = (byte)(ch1 >= 'A' ? (ch1 - 'A' + 10) : (ch1 - '0'));
                byte b2 = (byte)(ch2 >= 'A' ? (ch2 - 'A' + 10) : (ch2 - '0'));
                ascii[i >> 1] = (byte)((b1 << 4) + b2);
            }

            // Decodes the bytes as UTF-8, with invalid sequences becoming replacement characters;
            // for example, "4142" gives "AB".
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int charLen = decoder.GetCharCount(ascii, 0, ascii.Length);
            char[] chars = new char[charLen];
            charLen = decoder.GetChars(ascii, 0, ascii.Length, chars, 0);
            string str = new string(chars);

            return str;
        }
        #endregion HEX and Ascii String
    }
}
