/*
 * Combines an EncapsulationHeader with raw command data and serves as the base of the specific
 * packets. Those set the command in their constructors and override Serialize and Deserialize to
 * fill or parse CommandData. Serialize writes the header, then the data as it stands. Deserialize
 * reads the header, then uses its Length to read exactly that many body bytes. Only the
 * constructors that take data set Header.Length from it, so code that later changes CommandData
 * must also update the length.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// Chapter 2-4 
    /// </summary>
    public class EncapsulationPacket : ISendItem, IResiveItem
    {
        public EncapsulationPacket()
        {
            this.Header = new EncapsulationHeader();
            // Empty command data matches the header's default length of zero.
            this.CommandData = new byte[0];
        }


        public EncapsulationPacket(EncapsulationCommand command, UInt32 sessionHandle, byte[] commandData)
        {
            this.Header = new EncapsulationHeader();
            this.Header.Command = command;
            this.Header.SessionHandle = sessionHandle;
            // Casting the length to UInt16 cannot wrap, because the setter refuses more than 65535
            // bytes.
            this.CommandData = commandData;
            if (this.CommandData != null)
            {
                this.Header.Length = (UInt16)this.CommandData.Length;
            }
        }


        public EncapsulationPacket(EncapsulationCommand command, UInt32 sessionHandle, EncapsulationStatus status, byte[] commandData)
        {
            this.Header = new EncapsulationHeader();
            this.Header.Command = command;
            this.Header.SessionHandle = sessionHandle;
            this.Header.Status = status;
            this.CommandData = commandData;
            if (this.CommandData != null)
            {
                this.Header.Length = (UInt16)this.CommandData.Length;
            }
        }


        public EncapsulationPacket(EncapsulationCommand command, UInt32 sessionHandle, EncapsulationStatus status, byte[] senderContext, byte[] commandData)
        {
            this.Header = new EncapsulationHeader();
            this.Header.Command = command;
            this.Header.SessionHandle = sessionHandle;
            this.Header.Status = status;
            // Goes through the header's setter, so a short context is zero-padded and a long one
            // is cut to eight bytes.
            this.Header.SenderContext = senderContext;
            this.CommandData = commandData;
            if (this.CommandData != null)
            {
                this.Header.Length = (UInt16)this.CommandData.Length;
            }
        }


        private EncapsulationHeader _header = null;
        public EncapsulationHeader Header
        {
            get { return this._header; }
            protected set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this._header = value;
            }
        }
        
        private byte[] _commandData = null;
        public byte[] CommandData
        {
            get { return this._commandData; }
            protected set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (value != null && value.Length > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("CommandData too much bytes");
                }
                this._commandData = value;
            }
        }

        public int Size
        {
            get
            {
                // Example: a header with a Length of 4 gives 24 + 4 = 28 bytes.
                return this.Header.Size + this.Header.Length;
            }
        }

        public virtual void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            this.Header.Serialize(serializationStream);
            if (this.CommandData != null)
            {
                serializationStream.Write(this.CommandData, 0, this.CommandData.Length); 
            }
        }


        public virtual void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // The remaining bytes are measured before the header read moves Position, so the
            // comparison with Size covers header and body together.
            long packetMinSize = serializationStream.Length - serializationStream.Position;
            this.Header.Deserialize(serializationStream);
            // Example: with 30 bytes remaining and a Length of 10, the packet needs 34, so this
            // throws.
            if (packetMinSize < this.Size)
            {
                throw new IOException("insufficient message bytes");
            }
            // A new array replaces the data each time; a zero length reads nothing.
            this.CommandData = new byte[this.Header.Length];
            serializationStream.Read(this.CommandData, 0, this.CommandData.Length);
        }
    }
}
