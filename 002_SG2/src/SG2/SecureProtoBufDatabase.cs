/*
 * Stores T objects in a SecureSerializableDatabase by turning them into protobuf bytes and back,
 * using one SG2ProtoSerializer created per instance.
 */
using ProtoBuf;
using System.IO;

namespace SG2
{
	public class SecureProtoBufDatabase<T> : SecureSerializableDatabase<T> where T : class, new()
	{
		protected SG2ProtoSerializer _serializer;

		public SecureProtoBufDatabase(string name, string path, AESCrypt crypt) : base(name, path, crypt)
		{
			_serializer = new SG2ProtoSerializer();
		}

		protected override T Deserialize(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes, false)) {
				// as T yields null instead of throwing when the read object is not a T.
				return _serializer.Deserialize(ms, null, typeof(T)) as T;
			}
		}

		protected override byte[] Serialize(T data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				_serializer.Serialize(ms, data);
				return ms.ToArray();
			}
		}

	}
}
