// Stand-in for the RFID reader device (not a real reader). It makes a pseudo-terminal pair with
// socat, leaves one end (the port name given) to weltetra.reader.api's Reader, and answers on the
// other end in both framings Reader speaks: Default (7E, length, payload, XOR, 7D) and Bitek
// (02 01 FF, length, payload, XOR, 03). It holds one tag (its four banks, the kill and access
// passwords, locked and killed state) and the reader settings. Default replies are ASCII: a result
// code that Reader.Responses knows ("01" success, "73" no tag, ...) followed by the data as hex;
// Bitek replies are the code byte followed by the data bytes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace ReaderStub
{
    public class ReaderEmulator : IDisposable
    {
        private static readonly byte[] ACK = { 0x7E, 0x02, 0x90, 0x90, 0x7D };
        // Bitek HR/HS register order; register 3 is the power.
        private const string BITEK_REGISTERS = "qcbptfs";

        private readonly Process socat;
        private readonly FileStream input;
        private readonly FileStream output;
        private readonly object state = new object();
        private readonly Dictionary<char, int> settings = new Dictionary<char, int>();
        private ushort[][] banks;
        private bool killed;
        private bool locked;
        private volatile bool inventorying;
        private volatile bool disposed;

        public ReaderEmulator(string port)
        {
            string device = port + ".device";
            File.Delete(port);
            File.Delete(device);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,rawer,link=" + port + " pty,rawer,link=" + device) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(port) && File.Exists(device)); i++) Thread.Sleep(50);
            // Separate streams: a FileStream that reads and writes writes its read buffer back.
            input = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Reset();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            disposed = true;
            inventorying = false;
            try { socat.Kill(); } catch (Exception) { }
            input.Dispose();
            output.Dispose();
        }

        private void Reset()
        {
            banks = new ushort[][] {
                new ushort[] { 0x1234, 0x5678, 0x0000, 0x0000 },                                        // kill, access password
                new ushort[] { 0x0000, 0x3000, 0xE200, 0x3412, 0x0123, 0x4567, 0x89AB, 0xCDEF, 0, 0, 0, 0, 0, 0, 0, 0 }, // CRC, PC, EPC
                new ushort[] { 0xE200, 0x3412, 0x0000, 0x0001, 0x0000, 0x0002 },                        // TID
                new ushort[32] };                                                                        // user
            killed = false;
            locked = false;
            ResetSettings();
        }

        private void ResetSettings()
        {
            settings['p'] = 20; settings['q'] = 4; settings['c'] = 0; settings['b'] = 1;
            settings['t'] = 100; settings['f'] = 1; settings['s'] = 0;
        }

        private int Next()
        {
            int b = input.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        private byte[] Next(int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = (byte)Next();
            return bytes;
        }

        private void Serve()
        {
            try
            {
                while (!disposed)
                {
                    int b = Next();
                    if (b == 0x01) Write(ACK);                  // wake byte
                    else if (b == 0x23) inventorying = false;   // stop
                    else if (b == 0x7E)
                    {
                        byte[] body = Next(Next());             // payload and XOR
                        Next();                                 // 7D
                        byte[] payload = new byte[body.Length - 1];
                        Array.Copy(body, payload, payload.Length);
                        Write(ACK);
                        lock (state)
                            SendDefault(Xor(payload, 0, payload.Length) == body[body.Length - 1] ? Default(payload) : "12");
                    }
                    else if (b == 0x02)
                    {
                        byte[] head = Next(3);                  // 01 FF length
                        byte[] payload = Next(head[2]);
                        int bcc = Next();
                        Next();                                 // 03
                        byte[] all = new byte[3 + payload.Length];
                        head.CopyTo(all, 0);
                        payload.CopyTo(all, 3);
                        lock (state)
                            SendBitek(Xor(all, 0, all.Length) == bcc ? Bitek(payload) : new byte[] { 0x12 });
                    }
                }
            }
            catch (Exception) { }
        }

        private static byte Xor(byte[] bytes, int from, int count)
        {
            byte result = 0;
            for (int i = from; i < from + count; i++) result ^= bytes[i];
            return result;
        }

        private void Write(byte[] frame)
        {
            lock (output)
            {
                output.Write(frame, 0, frame.Length);
                output.Flush();
            }
        }

        private void SendDefault(string reply)
        {
            // A XOR of 7D would read as the end flag, so such a reply gets a trailing space.
            if (Xor(Encoding.ASCII.GetBytes(reply), 0, reply.Length) == 0x7D) reply += " ";
            byte[] payload = Encoding.ASCII.GetBytes(reply);
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = 0x7E;
            frame[1] = (byte)(payload.Length + 1);
            payload.CopyTo(frame, 2);
            frame[payload.Length + 2] = Xor(payload, 0, payload.Length);
            frame[payload.Length + 3] = 0x7D;
            Write(frame);
        }

        private void SendBitek(byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 6];
            frame[0] = 0x02; frame[1] = 0x01; frame[2] = 0xFF;
            frame[3] = (byte)payload.Length;
            payload.CopyTo(frame, 4);
            frame[payload.Length + 4] = Xor(frame, 1, payload.Length + 3);
            frame[payload.Length + 5] = 0x03;
            Write(frame);
        }

        private static string Hex(ushort[] words, int from, int count)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = from; i < from + count; i++) hex.Append(words[i].ToString("X4"));
            return hex.ToString();
        }

        private string Epc()
        {
            // A real reader reports whatever tags are in its field; this stub always has the one
            // tag set up by Reset in range, so an EPC read answers "73" only once that tag is
            // killed.
            return killed ? "73" : "01" + Hex(banks[1], 1, 1 + (banks[1][1] >> 11));
        }

        private string AccessPassword()
        {
            return Hex(banks[0], 2, 2);
        }

        private string Default(byte[] payload)
        {
            string text = Encoding.ASCII.GetString(payload);
            if (payload.Length == 2 && payload[0] == 0x60 && payload[1] == 0x65) return Epc();
            if (payload.Length == 2 && payload[0] == 0x60 && payload[1] == 0x67)
            {
                inventorying = true;
                new Thread(Inventory) { IsBackground = true }.Start();
                return Epc();
            }
            if (text == "ld")
            {
                ResetSettings();
                return "01";
            }
            if (text.Length == 2 && text[0] == 'm')
                return settings.ContainsKey(text[1]) ? "01" + settings[text[1]] : "21";
            if (text.Length > 3 && text[0] == 'l' && text[2] == ' ')
            {
                int value;
                if (!settings.ContainsKey(text[1]) || !int.TryParse(text.Substring(3), out value)) return "21";
                settings[text[1]] = value;
                return "01";
            }
            if (!text.StartsWith("`")) return "22";

            string[] args = text.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (killed) return "73";
            string password = string.Empty;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "r":
                    {
                        // r bank location length [password]
                        int bank, location, length;
                        if (args.Length < 4 || !int.TryParse(args[1], out bank) || !int.TryParse(args[2], out location) || !int.TryParse(args[3], out length)) return "22";
                        if (bank < 0 || bank > 3 || location < 0 || length < 1 || location + length > banks[bank].Length) return "74";
                        return "01" + Hex(banks[bank], location, length);
                    }
                case "w":
                    {
                        // w bank location data [password]; a locked tag takes writes with its access password only.
                        int bank, location;
                        if (args.Length < 4 || !int.TryParse(args[1], out bank) || !int.TryParse(args[2], out location)) return "22";
                        if (args.Length > 4) password = args[4];
                        string data = args[3];
                        ushort word;
                        if (data.Length % 4 != 0) return "23";
                        if (bank < 0 || bank > 3 || location < 0 || location + data.Length / 4 > banks[bank].Length) return "74";
                        if (locked && !password.Equals(AccessPassword(), StringComparison.OrdinalIgnoreCase)) return "04";
                        for (int i = 0; i < data.Length; i += 4)
                        {
                            if (!ushort.TryParse(data.Substring(i, 4), NumberStyles.HexNumber, null, out word)) return "23";
                            banks[bank][location + i / 4] = word;
                        }
                        return "01";
                    }
                case "l":
                    {
                        // l mask action [password]: any action bit set write-locks the tag.
                        int action;
                        if (args.Length < 3 || !int.TryParse(args[2], NumberStyles.HexNumber, null, out action)) return "22";
                        if (args.Length > 3) password = args[3];
                        if (AccessPassword() != "00000000" && !password.Equals(AccessPassword(), StringComparison.OrdinalIgnoreCase)) return "04";
                        locked = action != 0;
                        return "01";
                    }
                case "k":
                    {
                        // k password: a zero kill password never kills.
                        string kill = Hex(banks[0], 0, 2);
                        if (args.Length < 2 || kill == "00000000" || !args[1].Equals(kill, StringComparison.OrdinalIgnoreCase)) return "00";
                        killed = true;
                        return "01";
                    }
            }
            return "22";
        }

        private void Inventory()
        {
            while (inventorying && !disposed)
            {
                Thread.Sleep(200);
                lock (state)
                    if (inventorying) SendDefault(Epc());
            }
        }

        private byte[] Bitek(byte[] payload)
        {
            string command = payload.Length >= 2 ? Encoding.ASCII.GetString(payload, 0, 2) : string.Empty;
            List<byte> reply = new List<byte>();
            reply.Add(0x01);
            if (command == "HR")
            {
                foreach (char register in BITEK_REGISTERS) reply.Add((byte)settings[register]);
                return reply.ToArray();
            }
            if (command == "HS" && payload.Length >= 8 && payload[5] < BITEK_REGISTERS.Length)
            {
                // HS 00 00 count register value-high value-low
                settings[BITEK_REGISTERS[payload[5]]] = (payload[6] << 8) | payload[7];
                return reply.ToArray();
            }
            if ((command == "RB" || command == "WB") && killed) return new byte[] { 0x73 };
            ushort[] user = banks[3];
            if (command == "RB" && payload.Length >= 6)
            {
                // RB 00 00 location length: words of the user bank.
                int location = payload[4], length = payload[5];
                if (length < 1 || location + length > user.Length) return new byte[] { 0x74 };
                for (int i = location; i < location + length; i++) { reply.Add((byte)(user[i] >> 8)); reply.Add((byte)user[i]); }
                return reply.ToArray();
            }
            if (command == "WB" && payload.Length >= 6 && payload.Length == 6 + payload[5] && payload[5] % 2 == 0)
            {
                // WB mode mask location length data: words into the user bank. Reader sends the
                // data's byte count as the length.
                int location = payload[4], length = payload[5] / 2;
                if (location + length > user.Length) return new byte[] { 0x74 };
                if (locked) return new byte[] { 0x04 };
                for (int i = 0; i < length; i++) user[location + i] = (ushort)((payload[6 + 2 * i] << 8) | payload[7 + 2 * i]);
                return reply.ToArray();
            }
            return new byte[] { 0x22 };
        }
    }
}
