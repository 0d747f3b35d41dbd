/*
 * Builds a ListIdentity request, which is a header with the ListIdentity command and no command
 * data; both overrides only call the base.
 */
namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.3 ListIdentity 
    /// </summary>
    internal class ListIdentityRequestPacket : EncapsulationPacket
    {
        public ListIdentityRequestPacket() : base()
        {
            // The session handle, sender context and Length all stay zero from the base
            // constructor.
            this.Header.Command = EncapsulationCommand.ListIdentity;
        }

        public override void Serialize(System.IO.Stream serializationStream)
        {
            base.Serialize(serializationStream);
        }


        public override void Deserialize(System.IO.Stream serializationStream)
        {
            base.Deserialize(serializationStream);
        }
    }
}
