/*
 * Protobuf contract implementing IClientResourceData that carries one map of asset file data at
 * tag 1.
 */
using ProtoBuf;

/*
===============================================================================
  CLIENT RESOURCE
===============================================================================
*/
namespace SG2
{
	[ProtoContract]
	public sealed class ClientResourceData : IClientResourceData
	{
		[ProtoMember( 1, IsRequired = false )]
		public MasterAssetFileDataMap		files { get; set; }
	}
}
