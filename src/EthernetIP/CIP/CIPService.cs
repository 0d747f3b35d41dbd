/*
 * Byte-sized CIP codes used when building and reading EtherNet/IP messages: object class IDs,
 * service codes and the general status values a reply carries. The byte backing lets each value be
 * cast directly to or from its single protocol byte.
 */
namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// Class IDs addressed in request paths. The TCP/IP Interface and Ethernet Link classes hold a
    /// device's network settings.
    /// </summary>
    enum CIPClassCode : byte
    {
        TCPIPInterface = 0xf5,
        EthernetLink = 0xf6,

        ConnectionManager = 0x06,
        Assembly = 0x04,
    }

    enum CIPServiceCode : byte
    {
        GetAttributesAll = 0x01,
        SetAttributesAll = 0x02,
        GetAttributeSingle = 0x0e,
        SetAttributeSingle = 0x10,
        Nop = 0x17,

        /// <summary>
        /// Prefixed because these codes are specific to the Connection Manager class, and the same
        /// byte can mean a different service on another class.
        /// </summary>
        ConnectionManager_ForwardOpen = 0x54,
        ConnectionManager_ForwardClose = 0x4e,
    }

    /// <summary>
    /// Public, unlike the other two enums. A status byte with no listed name still casts to this
    /// type, giving an unnamed value that ToString shows as a number.
    /// </summary>
    public enum CIPGeneralSatusCode : byte
    {
        Success = 0x00,
        ConnectionFailure = 0x01,
        ResourceUnavailable = 0x02,
        InvalidParameterValue = 0x03,
        PathSegmentError = 0x04,
        PathDestinationUnknown = 0x05,
        PartialTransfer = 0x06,
        ConnectionLost = 0x07,
        ServiceNotSupported = 0x08,
        InvalidAttributeValue = 0x09,
        AttributeListError = 0x0a,
        AlreadyInRequestedMode = 0x0b,
        ObjectStateConflict = 0x0c,
        ObjectAlreadyExists = 0x0d,
        AttributeNotSettable = 0x0e,
        PrivilegeViolation = 0x0f,
        DeviceStateConflict = 0x10,
        ReplyDataTooLarge = 0x11,
        FragmentationOfAPrimitiveValue = 0x12,
        NotEnoughData = 0x13,
        AttributeNotSupported = 0x14,
        TooMuchData = 0x15,
        ObjectDoesNotExist = 0x16,
        ServiceFragmentationSequenceNotInProgress = 0x17,
        NoStoredAttributeData = 0x18,
        StoreOperationFailure = 0x19,
        RoutingFailureRequestPacketTooLarge = 0x1a,
        RoutingFailureResponsePacketTooLarge = 0x1b,
        MissingAttributeListEntryData = 0x1c,
        InvalidAttributeValueList = 0x1d,
        EmbeddedServiceError = 0x1e,
        VendorSpecificError = 0x1f,
        InvalidParameter = 0x20,
        WriteOnceValueOrMediumAlreadyWritten = 0x21,
        InvalidReplyReceived = 0x22,
        BufferOverflow = 0x23,
        MessageFormatError = 0x24,
        KeyFailureInPath = 0x25,
        PathSizeInvalid = 0x26,
        UnexpectedAttributeInList = 0x27,
        InvalidMemberID = 0x28,
        MemberNotSettable = 0x29,
        Group2OnlyServerGeneralFailure = 0x2a,
        UnknownModbusError = 0x2b,
        AttributeNotGettable = 0x2c
    }
}
