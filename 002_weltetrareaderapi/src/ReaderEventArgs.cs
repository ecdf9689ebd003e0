/*
 * Carries the kind, message, close reason and optional payload of a reader event, where the
 * payload is cut out of a received frame by dropping the framing bytes of the given packet type.
 */
using System;

namespace weltetra.reader.api
{
    public class ReaderEventArgs : EventArgs
    {
        private ReaderEventKind kind;
        private string message;
        private byte[] payload;
        private CloseType closeType = CloseType.None;

        /// <summary>
        /// With no packet, Payload stays null. A Default frame loses two leading and two trailing
        /// bytes, so a 7-byte frame gives a 3-byte payload from index 2. A Bitek frame loses four
        /// leading bytes plus the BCC and ETX.
        /// </summary>
        public ReaderEventArgs(PacketType packetType, ReaderEventKind kind, string message, byte[] packet, int length)
        {
            this.kind = kind;
            this.message = message;

            if (packet != null)
            {
                if (packetType == PacketType.Default)
                {
                    payload = new byte[length - 4];
                    Array.Copy(packet, 2, payload, 0, length - 4);
                }
                else if (packetType == PacketType.Bitek)
                {
                    payload = new byte[length - 6];
                    Array.Copy(packet, 4, payload, 0, length - 6);
                }
            }
        }

        /// <summary>
        /// Used for Disconnected events: it carries the close reason and no payload.
        /// </summary>
        public ReaderEventArgs(PacketType packetType, ReaderEventKind kind, string message, CloseType closeType) : this(packetType, kind, message, null, 0)
        {
            this.closeType = closeType;
        }

        public ReaderEventKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Returns the array itself, so a handler that changes it changes what later handlers of
        /// the same event see.
        /// </summary>
        public byte[] Payload
        {
            get { return payload; }
        }

        public CloseType CloseType
        {
            get { return closeType; }
            set { closeType = value; }
        }
    }
}
