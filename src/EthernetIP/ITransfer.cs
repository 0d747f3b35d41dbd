/*
 * Contracts for items that write themselves to, or read themselves from, a stream.
 */
using System.IO;

namespace EthernetIPTool.EthernetIP
{
    interface ISendItem
    {
        void Serialize(Stream serializationStream);
    }

	interface IResiveItem
	{
		void Deserialize(Stream serializationStream);
	}
}
