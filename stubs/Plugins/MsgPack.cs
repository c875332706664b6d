// A small working stand-in for the MessagePack reader/writer plug-in the game used, written from
// the calls in src/MsgPack/BoxingPacker.cs and the public MessagePack format specification. Only
// the members BoxingPacker uses are here. Multi-byte values are big-endian, as the spec requires.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace MsgPack
{
	/// <summary>MessagePack type prefix bytes. Fix* values are the prefixes with their low bits cleared.</summary>
	public enum TypePrefixes : byte
	{
		PositiveFixNum = 0x00, // 0x00-0x7f
		FixMap = 0x80,         // 0x80-0x8f
		FixArray = 0x90,       // 0x90-0x9f
		FixRaw = 0xa0,         // 0xa0-0xbf
		Nil = 0xc0,
		False = 0xc2,
		True = 0xc3,
		Float = 0xca,
		Double = 0xcb,
		UInt8 = 0xcc,
		UInt16 = 0xcd,
		UInt32 = 0xce,
		UInt64 = 0xcf,
		Int8 = 0xd0,
		Int16 = 0xd1,
		Int32 = 0xd2,
		Int64 = 0xd3,
		Raw16 = 0xda,
		Raw32 = 0xdb,
		Array16 = 0xdc,
		Array32 = 0xdd,
		Map16 = 0xde,
		Map32 = 0xdf,
		NegativeFixNum = 0xe0  // 0xe0-0xff
	}

	/// <summary>Writes MessagePack values to a stream, each in its smallest encoding.</summary>
	public class MsgPackWriter
	{
		readonly Stream _strm;
		readonly byte[] _buf = new byte[9];

		public MsgPackWriter(Stream strm)
		{
			_strm = strm;
		}

		public void WriteNil() { _strm.WriteByte((byte) TypePrefixes.Nil); }

		public void Write(bool x) { _strm.WriteByte((byte) (x ? TypePrefixes.True : TypePrefixes.False)); }

		public void Write(sbyte x) { Write((long) x); }
		public void Write(short x) { Write((long) x); }
		public void Write(int x) { Write((long) x); }
		public void Write(byte x) { Write((ulong) x); }
		public void Write(ushort x) { Write((ulong) x); }
		public void Write(uint x) { Write((ulong) x); }

		/// <summary>Non-negative values use the unsigned forms; negative ones the smallest signed form.</summary>
		public void Write(long x)
		{
			if (x >= 0)
			{
				Write((ulong) x);
				return;
			}
			if (x >= -32)
			{
				_strm.WriteByte((byte) (sbyte) x); // negative fixnum 0xe0-0xff
			}
			else if (x >= sbyte.MinValue)
			{
				_buf[0] = (byte) TypePrefixes.Int8;
				_buf[1] = (byte) (sbyte) x;
				_strm.Write(_buf, 0, 2);
			}
			else if (x >= short.MinValue)
			{
				_buf[0] = (byte) TypePrefixes.Int16;
				BinaryPrimitives.WriteInt16BigEndian(_buf.AsSpan(1), (short) x);
				_strm.Write(_buf, 0, 3);
			}
			else if (x >= int.MinValue)
			{
				_buf[0] = (byte) TypePrefixes.Int32;
				BinaryPrimitives.WriteInt32BigEndian(_buf.AsSpan(1), (int) x);
				_strm.Write(_buf, 0, 5);
			}
			else
			{
				_buf[0] = (byte) TypePrefixes.Int64;
				BinaryPrimitives.WriteInt64BigEndian(_buf.AsSpan(1), x);
				_strm.Write(_buf, 0, 9);
			}
		}

		public void Write(ulong x)
		{
			if (x <= 0x7f)
			{
				_strm.WriteByte((byte) x); // positive fixnum
			}
			else if (x <= byte.MaxValue)
			{
				_buf[0] = (byte) TypePrefixes.UInt8;
				_buf[1] = (byte) x;
				_strm.Write(_buf, 0, 2);
			}
			else if (x <= ushort.MaxValue)
			{
				_buf[0] = (byte) TypePrefixes.UInt16;
				BinaryPrimitives.WriteUInt16BigEndian(_buf.AsSpan(1), (ushort) x);
				_strm.Write(_buf, 0, 3);
			}
			else if (x <= uint.MaxValue)
			{
				_buf[0] = (byte) TypePrefixes.UInt32;
				BinaryPrimitives.WriteUInt32BigEndian(_buf.AsSpan(1), (uint) x);
				_strm.Write(_buf, 0, 5);
			}
			else
			{
				_buf[0] = (byte) TypePrefixes.UInt64;
				BinaryPrimitives.WriteUInt64BigEndian(_buf.AsSpan(1), x);
				_strm.Write(_buf, 0, 9);
			}
		}

		public void Write(float x)
		{
			_buf[0] = (byte) TypePrefixes.Float;
			BinaryPrimitives.WriteSingleBigEndian(_buf.AsSpan(1), x);
			_strm.Write(_buf, 0, 5);
		}

		public void Write(double x)
		{
			_buf[0] = (byte) TypePrefixes.Double;
			BinaryPrimitives.WriteDoubleBigEndian(_buf.AsSpan(1), x);
			_strm.Write(_buf, 0, 9);
		}

		/// <summary>Writes the string as UTF-8 raw bytes (fixraw, raw16 or raw32); null is written as nil.</summary>
		public void Write(string x)
		{
			if (x == null)
			{
				WriteNil();
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(x);
			WriteHeader(bytes.Length, TypePrefixes.FixRaw, 31, TypePrefixes.Raw16, TypePrefixes.Raw32);
			_strm.Write(bytes, 0, bytes.Length);
		}

		public void WriteMapHeader(int count)
		{
			WriteHeader(count, TypePrefixes.FixMap, 15, TypePrefixes.Map16, TypePrefixes.Map32);
		}

		public void WriteArrayHeader(int count)
		{
			WriteHeader(count, TypePrefixes.FixArray, 15, TypePrefixes.Array16, TypePrefixes.Array32);
		}

		void WriteHeader(int length, TypePrefixes fix, int fixMax, TypePrefixes type16, TypePrefixes type32)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException(nameof(length));
			if (length <= fixMax)
			{
				_strm.WriteByte((byte) ((int) fix | length));
			}
			else if (length <= ushort.MaxValue)
			{
				_buf[0] = (byte) type16;
				BinaryPrimitives.WriteUInt16BigEndian(_buf.AsSpan(1), (ushort) length);
				_strm.Write(_buf, 0, 3);
			}
			else
			{
				_buf[0] = (byte) type32;
				BinaryPrimitives.WriteUInt32BigEndian(_buf.AsSpan(1), (uint) length);
				_strm.Write(_buf, 0, 5);
			}
		}
	}

	/// <summary>
	/// Reads MessagePack values from a stream one item at a time. After <see cref="Read"/>,
	/// <see cref="Type"/> tells which value property holds the item: ValueSigned for fixnums and
	/// int8/16/32, ValueSigned64 for int64, ValueUnsigned for uint8/16/32, ValueUnsigned64 for uint64,
	/// ValueFloat, ValueDouble, or Length for raw, array and map headers. A raw's bytes are then read
	/// with <see cref="ReadValueRaw"/>; an array's or map's items follow as further Read calls.
	/// </summary>
	public class MsgPackReader
	{
		readonly Stream _strm;
		readonly byte[] _buf = new byte[8];
		uint _rawLeft;

		public MsgPackReader(Stream strm)
		{
			_strm = strm;
		}

		public TypePrefixes Type { get; private set; }
		public uint Length { get; private set; }
		public int ValueSigned { get; private set; }
		public long ValueSigned64 { get; private set; }
		public uint ValueUnsigned { get; private set; }
		public ulong ValueUnsigned64 { get; private set; }
		public float ValueFloat { get; private set; }
		public double ValueDouble { get; private set; }

		/// <summary>
		/// Reads the next item's header and any fixed-size value. Returns false at the end of the
		/// stream. A str8 (0xd9) is reported as Raw16. Other prefixes (bin, ext) are reported as
		/// their raw byte value, which is not a named TypePrefixes member, and their payload is not
		/// read. Throws FormatException if the stream ends inside a value.
		/// </summary>
		public bool Read()
		{
			// Skip whatever the caller left unread of the previous raw.
			if (_rawLeft > 0)
			{
				byte[] skip = new byte[Math.Min(_rawLeft, 4096u)];
				while (ReadValueRaw(skip, 0, skip.Length) > 0) { }
			}

			int b = _strm.ReadByte();
			if (b < 0)
				return false;

			if (b <= 0x7f)
			{
				Type = TypePrefixes.PositiveFixNum;
				SetSigned(b);
				return true;
			}
			if (b >= 0xe0)
			{
				Type = TypePrefixes.NegativeFixNum;
				SetSigned((sbyte) b);
				return true;
			}
			if (b <= 0x8f)
			{
				Type = TypePrefixes.FixMap;
				Length = (uint) (b & 0x0f);
				return true;
			}
			if (b <= 0x9f)
			{
				Type = TypePrefixes.FixArray;
				Length = (uint) (b & 0x0f);
				return true;
			}
			if (b <= 0xbf)
			{
				Type = TypePrefixes.FixRaw;
				SetRawLength((uint) (b & 0x1f));
				return true;
			}

			Type = (TypePrefixes) b;
			switch (Type)
			{
				case TypePrefixes.Int8: SetSigned((sbyte) ReadBytes(1)[0]); break;
				case TypePrefixes.Int16: SetSigned(BinaryPrimitives.ReadInt16BigEndian(ReadBytes(2))); break;
				case TypePrefixes.Int32: SetSigned(BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4))); break;
				case TypePrefixes.Int64: ValueSigned64 = BinaryPrimitives.ReadInt64BigEndian(ReadBytes(8)); break;
				case TypePrefixes.UInt8: SetUnsigned(ReadBytes(1)[0]); break;
				case TypePrefixes.UInt16: SetUnsigned(BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2))); break;
				case TypePrefixes.UInt32: SetUnsigned(BinaryPrimitives.ReadUInt32BigEndian(ReadBytes(4))); break;
				case TypePrefixes.UInt64: ValueUnsigned64 = BinaryPrimitives.ReadUInt64BigEndian(ReadBytes(8)); break;
				case TypePrefixes.Float: ValueFloat = BinaryPrimitives.ReadSingleBigEndian(ReadBytes(4)); break;
				case TypePrefixes.Double: ValueDouble = BinaryPrimitives.ReadDoubleBigEndian(ReadBytes(8)); break;
				case TypePrefixes.Raw16: SetRawLength(BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2))); break;
				case TypePrefixes.Raw32: SetRawLength(BinaryPrimitives.ReadUInt32BigEndian(ReadBytes(4))); break;
				case TypePrefixes.Array16:
				case TypePrefixes.Map16: Length = BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2)); break;
				case TypePrefixes.Array32:
				case TypePrefixes.Map32: Length = BinaryPrimitives.ReadUInt32BigEndian(ReadBytes(4)); break;
				case (TypePrefixes) 0xd9: // str8, from newer encoders
					Type = TypePrefixes.Raw16;
					SetRawLength(ReadBytes(1)[0]);
					break;
			}
			return true;
		}

		/// <summary>
		/// Reads up to <paramref name="count"/> bytes of the current raw value into
		/// <paramref name="buf"/>, never past the raw's end. Returns the number of bytes read,
		/// which is 0 once the raw is used up or the stream has ended.
		/// </summary>
		public int ReadValueRaw(byte[] buf, int offset, int count)
		{
			count = (int) Math.Min((uint) count, _rawLeft);
			int total = 0;
			while (total < count)
			{
				int n = _strm.Read(buf, offset + total, count - total);
				if (n <= 0)
				{
					_rawLeft = 0; // stream ended; nothing more can be read
					break;
				}
				total += n;
			}
			_rawLeft -= Math.Min((uint) total, _rawLeft);
			return total;
		}

		void SetSigned(int v)
		{
			ValueSigned = v;
			ValueSigned64 = v;
		}

		void SetUnsigned(uint v)
		{
			ValueUnsigned = v;
			ValueUnsigned64 = v;
		}

		void SetRawLength(uint length)
		{
			Length = length;
			_rawLeft = length;
		}

		byte[] ReadBytes(int n)
		{
			int total = 0;
			while (total < n)
			{
				int read = _strm.Read(_buf, total, n - total);
				if (read <= 0)
					throw new FormatException("Stream ended inside a MessagePack value.");
				total += read;
			}
			return _buf;
		}
	}
}
