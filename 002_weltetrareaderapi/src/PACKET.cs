/*
 * Builds one outgoing serial frame from a payload, in one of two layouts chosen by the packet
 * type, and keeps the finished bytes with a flag that says whether a reply is expected. Both
 * layouts wrap the payload in header bytes, an XOR check byte and an end byte, but the XOR covers
 * different bytes in each.
 */
using System;
using System.Windows.Forms;

namespace weltetra.reader.api
{
    public class PACKET
    {
        public bool bResponseRequired;
        public byte[] packet;

        public PACKET(PacketType packetType, byte[] payload, int length, bool bResponseRequired)
        {
            this.bResponseRequired = bResponseRequired;

            if (packetType == PacketType.Default)
            {
                // Four framing bytes surround the payload; for example, a 2-byte payload gives a
                // 6-byte frame whose length byte is 3. The cast keeps only the low 8 bits of
                // length + 1.
                packet = new byte[length + 4];
                packet[0] = 0x7E;  // Start Flag
                packet[1] = (byte)(length + 1);  // length
                Array.Copy(payload, 0, packet, 2, length);  // Payload
                packet[length + 2] = XOR(packetType, payload, length);  // BCC
                packet[length + 3] = 0x7D;  // End Flag
            }
            else if (packetType == PacketType.Bitek)
            {
                packet = new byte[length + 6];
                packet[0] = 0x02; // STX
                packet[1] = 0x01; // High Address
                packet[2] = 0xFF; // Low Address
                packet[3] = (byte)length; // Data Length
                Array.Copy(payload, 0, packet, 4, length); // Payload
                // The XOR runs over the finished frame while the BCC and ETX slots are still zero,
                // and it skips index 0 and the last two bytes. It therefore covers the address,
                // length and payload bytes: for a 6-byte payload, indices 1 to 9 of a 12-byte
                // frame.
                packet[length + 4] = XOR(packetType, packet, packet.Length); // BCC
                packet[length + 5] = 0x03; // ETX
            }
        }

        // Check Sum
        private byte XOR(PacketType packetType, byte[] payload, int length)
        {
            byte result = 0x00;

            if (packetType == PacketType.Default)
            {
                for (int i = 0; i < length; i++)
                {
                    result ^= payload[i];
                }
            }
            else if (packetType == PacketType.Bitek)
            {
                // Stops two bytes short of the given length so that the BCC and ETX positions are
                // left out.
                for (int i = 1; i < length - 2; i++)
                {
                    result ^= payload[i];
                }
            }

            return result;
        }
    }
}
