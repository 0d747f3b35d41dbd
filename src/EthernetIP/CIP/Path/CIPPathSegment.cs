using System;

namespace EthernetIPTool.EthernetIP.CIP.Path
{
    /// <summary>
    /// Values are the 3-bit segment type, so each must stay within 0 to 7 once shifted into the
    /// segment byte.
    /// </summary>
    internal enum CIPSegmentType : byte
    {
        PortSegment = 0x00,
        LogicalSegment = 0x01,
        NetworkSegment = 0x02,
        SymbolicSegment = 0x03,
        DataSegment = 0x04,
        DataTypeConstructed = 0x05,
        DataTypeElementary = 0x06,
    }

    /// <summary>
    /// Logical format selects the width of the logical value that follows, 8 or 16 bits.
    /// </summary>
    internal enum CIPLogicalFormat : byte
    {
        Addr_8bit = 0x00,
        Addr_16bit = 0x01,
    }

    /// <summary>
    /// Logical type values are 3-bit fields of the logical segment header; keep them within 0 to 7.
    /// </summary>
    internal enum CIPLogicalType : byte
    {
        ClassID = 0x00,
        InstanceID = 0x01,
        MemberID = 0x02,
        ConnectionPoint = 0x03,
        AttributeID = 0x04,
    }

    /// <summary>
    /// By convention the Padded Byte Format assumes USINT, UINT, UDINT,
    /// and ULINT constant data values. By convention, the Packed Byte
    /// Format assumes <EPATH> ANSI Extended Symbolic data in the request path.
    /// </summary>
    internal enum CIPPathFormat
    {
        /// <summary>
        /// Byte padding | 2-byte length fields | Identifiers are expanded into entire bytes
        /// Suitable for egmentation
        /// </summary>
        Padded = 0x00,
        /// <summary>
        /// No byte padding | 1-byte length fields | Identifiers are packed (if IDs are 16bit, a Padd Byte is still required)
        /// Do not fits smaller networks
        /// </summary>
        Packed = 0x01,
    }
}
