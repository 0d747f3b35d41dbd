/*
 * Reads and writes the fixed 24-byte encapsulation header: command, length, session handle,
 * status, an eight-byte sender context and options, in that order and in BitConverter's host byte
 * order. Size is computed once in the constructor, and Deserialize uses it as the minimum number
 * of bytes. Deserialize also refuses command and status values not defined in their enums.
 * EncapsulationPacket writes this header before its command data and uses Length to know how many
 * body bytes follow.
 */
using System;

namespace EthernetIPTool.EthernetIP.EIP
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.1.1 Encapsulation Message Type
    /// </summary>
    public class EncapsulationHeader : ISendItem, IResiveItem
    {
        public EncapsulationHeader()
        {
            this.Command = EncapsulationCommand.Nop;
            this.Length = 0;
            this.SessionHandle = 0;
            this.Status = EncapsulationStatus.Success;
            // The SenderContext setter copies into the existing buffer, so this puts eight zero
            // bytes into the field's initial array.
            this.SenderContext = new byte[SenderContextSize];
            this.Options = 0;
            // 2 + 2 + 4 + 4 + 8 + 4 gives 24.
            this.Size = CommandSize + LengthSize + SessionHandleSize + StatusSize + SenderContextSize + OptionsSize;
        }


        public EncapsulationCommand Command
        {
            get;
            set;
        }

        /// <summary>
        /// Length counts only the bytes after the header; whoever builds the packet must set it to
        /// match the command data.
        /// </summary>
        public UInt16 Length
        {
            get;
            set;
        }

        public UInt32 SessionHandle
        {
            get;
            set;
        }

        public EncapsulationStatus Status
        {
            get;
            set;
        }

        private byte[] _senderContext = new byte[SenderContextSize];
        public byte[] SenderContext
        {
            get { return this._senderContext; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Shorter input is zero-padded into a new array: a 4-byte context becomes those 4
                // bytes followed by 4 zeros.
                if (value.Length < SenderContextSize)
                {
                    this._senderContext = new byte[SenderContextSize];
                    Array.Copy(value, this._senderContext, value.Length);
                }
                else
                {
                    // Longer input is cut to its first eight bytes and copied into the current
                    // array, so an array returned earlier by the getter also sees the new bytes.
                    Array.Copy(value, this._senderContext, SenderContextSize);
                }
            }
        }

        public UInt32 Options
        {
            get;
            set;
        }


        public int Size
        {
            get;
            private set;
        }
        

        public void Serialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Command and status are written from their enum values as UInt16 and UInt32, the same
            // widths Deserialize reads.
            serializationStream.Write(BitConverter.GetBytes((UInt16)Command), 0, CommandSize);
            serializationStream.Write(BitConverter.GetBytes(Length), 0, LengthSize);
            serializationStream.Write(BitConverter.GetBytes(SessionHandle), 0, SessionHandleSize);
            serializationStream.Write(BitConverter.GetBytes((UInt32)Status), 0, StatusSize);
            serializationStream.Write(SenderContext, 0, SenderContextSize);
            serializationStream.Write(BitConverter.GetBytes(Options), 0, OptionsSize);
        }


        public void Deserialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }

            // One check covers all 24 header bytes before any field is read.
            if (serializationStream.Length - serializationStream.Position < Size)
            {
                throw new System.IO.IOException("insufficient bytes for EncpsulationHeader");
            }

            // This buffer takes every field except the sender context, which is read straight into
            // its own array.
            byte[] buff = new byte[ReadBuffSize];
            serializationStream.Read(buff, 0, CommandSize);
            UInt16 command = BitConverter.ToUInt16(buff, 0);
            // Enum.IsDefined requires the boxed value to have the enum's underlying type, so this
            // check works only while EncapsulationCommand is based on UInt16; the status check
            // needs UInt32 the same way.
            if (!Enum.IsDefined(typeof(EncapsulationCommand), command))
            {
                throw new NotSupportedException("Unsupported EncapsulatopnCommand");
            }
            // Fields are assigned as they are read, so if the status check throws, Command, Length
            // and SessionHandle are already updated.
            this.Command = (EncapsulationCommand)command;
            serializationStream.Read(buff, 0, LengthSize);
            this.Length = BitConverter.ToUInt16(buff, 0);
            serializationStream.Read(buff, 0, SessionHandleSize);
            this.SessionHandle = BitConverter.ToUInt32(buff, 0);
            serializationStream.Read(buff, 0, StatusSize);
            UInt32 status = BitConverter.ToUInt32(buff, 0);
            if (!Enum.IsDefined(typeof(EncapsulationStatus), status))
            {
                throw new NotSupportedException("Unsupported EncapsulationStatus");
            }
            this.Status = (EncapsulationStatus)status;
            // Reads into the existing context array rather than replacing it.
            serializationStream.Read(this.SenderContext, 0, SenderContextSize);
            serializationStream.Read(buff, 0, OptionsSize);
            this.Options = BitConverter.ToUInt32(buff, 0);
        }
        
        

        /// <summary>
        /// Public, so code outside the class can use the fixed context width.
        /// </summary>
        public static readonly int SenderContextSize = 8;
        private static readonly int CommandSize = sizeof(UInt16);
        private static readonly int LengthSize = sizeof(UInt16);
        private static readonly int SessionHandleSize = sizeof(UInt32);
        private static readonly int StatusSize = sizeof(UInt32);
        private static readonly int OptionsSize = sizeof(UInt32);

        private static readonly int ReadBuffSize = 8;
    }
}
