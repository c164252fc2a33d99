using System;
using System.IO;

using ProtoBuf.Meta;

/// <summary>
/// Protobuf serializer for the game's messages and stored data. It hands on to protobuf-net's
/// runtime model, which reads the [ProtoContract] attributes of the SG2 classes.
/// </summary>
public class SG2ProtoSerializer
{
	protected TypeModel _model;

	public SG2ProtoSerializer()
	{
		_model = RuntimeTypeModel.Default;
	}

	public void Serialize(Stream dest, object value)
	{
		_model.Serialize(dest, value);
	}

	/// <summary>
	/// Reads an object of the given type from the stream; a non-null value is merged into.
	/// </summary>
	public object Deserialize(Stream source, object value, Type type)
	{
		return _model.Deserialize(source, value, type);
	}
}
