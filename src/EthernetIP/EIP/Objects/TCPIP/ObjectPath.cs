using System;
using System.IO;

using EthernetIPTool.EthernetIP.CIP.Path;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// A path prefixed by its size in 16-bit words, so the byte length is always twice PathSize.
    /// </summary>
    public class ObjectPath : CIPPath, IResiveItem, ISendItem
    {
        #region Deserialization

        /// <summary>
        /// Deserializes an IInputItemStream to create a new instance of ObjectPath
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at an
        /// ObjectPath data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public new virtual void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 2)
                throw new IOException("insufficient bytes for CIPPath");

            byte[] data = new byte[2];
            
            // path size in words
            serializationStream.Read(data, 0, 2);
            // PathSize counts words: a value of 3 means 6 path bytes follow.
            PathSize = BitConverter.ToUInt16(data, 0);

            // path
            if ((serializationStream.Length - serializationStream.Position) < (PathSize * 2))
                throw new IOException("insufficient bytes for CIPPath");

            // A PathSize of 0 gives an empty path, and the write in Serialize then adds nothing
            // after the size field.
            Path = new byte[PathSize * 2];
            serializationStream.Read(Path, 0, Path.Length);
        }

        /// <summary>
        /// Serializes this data item to an IOutputItemStream
        /// </summary>
        /// <param name="serializationStream">Destination IOutputItemStream</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public new virtual void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // PathSize is written as stored and must stay equal to Path.Length / 2 for the
            // receiver to read the same path back.
            serializationStream.Write(BitConverter.GetBytes(PathSize), 0, 2);
            serializationStream.Write(Path, 0, Path.Length);
        }
        #endregion
    }
}
