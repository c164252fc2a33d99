/*
 * Protobuf-serializable pair of floats x and y, stored as public fields under tags 1 and 2,
 * defaulting to zero.
 */
using ProtoBuf;

namespace SG2
{
	// シリアライズ対応Vector2
	[ProtoContract()]
	public sealed class SerializedVector2
	{
		// コンストラクタ
		public SerializedVector2()
		{
			x = 0.0f;
			y = 0.0f;
		}

		public SerializedVector2(float initX, float initY)
		{
			x = initX;
			y = initY;
		}

		// X値
		[ProtoMember(1, IsRequired = false)]
		public float x;

		// Y値
		[ProtoMember(2, IsRequired = false)]
		public float y;
	}
}
