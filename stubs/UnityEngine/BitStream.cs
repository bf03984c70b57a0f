// Stand-in for the engine's BitStream (state synchronisation stream passed to OnSerializeNetworkView).
using System;
using System.IO;

namespace UnityEngine
{
	public class BitStream
	{
		readonly MemoryStream _data;
		readonly BinaryWriter _writer;
		readonly BinaryReader _reader;

		internal BitStream()
		{
			_data = new MemoryStream();
			_writer = new BinaryWriter(_data);
		}

		internal BitStream(byte[] data)
		{
			_data = new MemoryStream(data, false);
			_reader = new BinaryReader(_data);
		}

		public bool isWriting { get { return _writer != null; } }
		public bool isReading { get { return _reader != null; } }

		internal byte[] ToArray() { return _data.ToArray(); }

		// Reading past the end leaves the value unchanged, as a short packet would.
		bool CanRead(int n) { return _data.Position + n <= _data.Length; }

		public void Serialize(ref bool value)
		{
			if (isWriting) _writer.Write(value);
			else if (CanRead(1)) value = _reader.ReadBoolean();
		}

		public void Serialize(ref char value)
		{
			if (isWriting) _writer.Write((ushort)value);
			else if (CanRead(2)) value = (char)_reader.ReadUInt16();
		}

		public void Serialize(ref short value)
		{
			if (isWriting) _writer.Write(value);
			else if (CanRead(2)) value = _reader.ReadInt16();
		}

		public void Serialize(ref int value)
		{
			if (isWriting) _writer.Write(value);
			else if (CanRead(4)) value = _reader.ReadInt32();
		}

		public void Serialize(ref float value) { Serialize(ref value, 0.00001f); }

		public void Serialize(ref float value, float maxDelta)
		{
			if (isWriting) _writer.Write(value);
			else if (CanRead(4)) value = _reader.ReadSingle();
		}

		public void Serialize(ref Vector3 value) { Serialize(ref value, 0.00001f); }

		public void Serialize(ref Vector3 value, float maxDelta)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
		}

		public void Serialize(ref Quaternion value) { Serialize(ref value, 0.00001f); }

		public void Serialize(ref Quaternion value, float maxDelta)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
			Serialize(ref value.w);
		}

		public void Serialize(ref NetworkPlayer value) { Serialize(ref value.index); }

		public void Serialize(ref NetworkViewID value) { Serialize(ref value.id); }
	}
}
