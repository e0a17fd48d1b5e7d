using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.Serializers;

/// <summary>
/// The protobuf type model of the real-time socket (RealTimeNetwork). It serves the game's
/// [ProtoContract] types through protobuf-net's runtime model, so no serializer code is generated.
/// </summary>
public class MySerializer : TypeModel
{
	/// <summary>
	/// Only contract types are served here; anything else is left to protobuf-net's built-in
	/// serializers.
	/// </summary>
	protected override ISerializer<T> GetSerializer<T>()
	{
		if(Attribute.IsDefined(typeof(T), typeof(ProtoContractAttribute), false))
		{
			return new RuntimeSerializer<T>();
		}
		return null;
	}

	/// <summary>
	/// Reads and writes one message through RuntimeTypeModel.Default: the message's fields are
	/// copied one by one between this model's reader or writer and a buffer of the runtime model.
	/// </summary>
	private class RuntimeSerializer<T> : ISerializer<T>
	{
		public SerializerFeatures Features
		{
			get
			{
				return SerializerFeatures.CategoryMessage | SerializerFeatures.WireTypeString;
			}
		}

		public T Read(ref ProtoReader.State state, T value)
		{
			MemoryStream buffer = new MemoryStream();
			ProtoWriter.State writer = ProtoWriter.State.Create(buffer, null);
			try
			{
				int field;
				while((field = state.ReadFieldHeader()) > 0)
				{
					CopyField(ref state, ref writer, field);
				}
				writer.Close();
			}
			finally
			{
				writer.Dispose();
			}

			buffer.Position = 0;
			return (T)RuntimeTypeModel.Default.Deserialize(buffer, (object)value, typeof(T));
		}

		public void Write(ref ProtoWriter.State state, T value)
		{
			MemoryStream buffer = new MemoryStream();
			RuntimeTypeModel.Default.Serialize(buffer, value);
			buffer.Position = 0;

			ProtoReader.State reader = ProtoReader.State.Create(buffer, null);
			try
			{
				int field;
				while((field = reader.ReadFieldHeader()) > 0)
				{
					CopyField(ref reader, ref state, field);
				}
			}
			finally
			{
				reader.Dispose();
			}
		}

		/// <summary>
		/// Copies the field whose header was just read; groups are not used by the game and are
		/// skipped.
		/// </summary>
		private static void CopyField(ref ProtoReader.State from, ref ProtoWriter.State to, int field)
		{
			WireType wireType = from.WireType;
			switch(wireType)
			{
				case WireType.Varint:
				case WireType.Fixed64:
					to.WriteFieldHeader(field, wireType);
					to.WriteUInt64(from.ReadUInt64());
					break;

				case WireType.Fixed32:
					to.WriteFieldHeader(field, wireType);
					to.WriteUInt32(from.ReadUInt32());
					break;

				case WireType.String:
					to.WriteFieldHeader(field, wireType);
					to.WriteBytes(from.AppendBytes(null));
					break;

				default:
					from.SkipField();
					break;
			}
		}
	}
}
