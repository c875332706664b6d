using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Debug = System.Diagnostics.Debug;

namespace MsgPack
{
	public class BoxingPacker
	{
		Type KeyValuePairDefinitionType;

		// thread sleep times. For when devices can't handle concurrent access to doing this.
		int threadSleepTime;
		int threadSleepProbability;
		System.Random rand;

		/// <summary>
		/// Initializes the packer.
		/// </summary>
		public BoxingPacker()
		{
			// Open generic definition, so arrays of any KeyValuePair<K,V> match the map check
			// below.
			KeyValuePairDefinitionType = typeof(KeyValuePair<object, object>).GetGenericTypeDefinition();
		}

		/// <summary>
		/// Only this constructor creates rand. The sleep branch in Unpack needs it.
		/// </summary>
		public BoxingPacker(int p_threadSleepTime, int p_threadSleepProbability)
		{
			KeyValuePairDefinitionType = typeof(KeyValuePair<object, object>).GetGenericTypeDefinition();
			threadSleepTime = p_threadSleepTime;
			threadSleepProbability = p_threadSleepProbability;
			// A fixed seed makes the sleep pattern repeat from run to run.
			rand = new System.Random(1234);
		}

		/// <summary>
		/// Serializes an object to a stream.
		/// </summary>
		/// <param name="strm">The stream to serialize to.</param>
		/// <param name="o">The object. An object of bool, sbyte, byte, short, uint, int, ulong, long, float, double,
		/// null, string or <c>IDictionary{object, object}</c> or among array only.</param>
		public void Pack(Stream strm, object o)
		{
			MsgPackWriter writer = new MsgPackWriter(strm);
			Pack(writer, o);
		}

        public byte[] Pack(object o)
        {
            using (MemoryStream mstream = new MemoryStream())
            {
                Pack(mstream, o);
                // ToArray copies only the bytes written, not the stream's spare capacity.
                return mstream.ToArray();
            }
        }

		/// <summary>
		/// Serializes an object to a stream.
		/// </summary>
		/// <param name="writer">The writer to serialize to.</param>
		/// <param name="o">The object. An object of bool, sbyte, byte, short, uint, int, ulong, long, float, double,
		/// null, string or <c>IDictionary{object, object}</c> or among array only.</param>
		private void Pack(MsgPackWriter writer, object o)
		{
			if (o == null)
			{
				writer.WriteNil();
				return;
			}

			Type t = o.GetType();

			// primitive
			if (t.IsPrimitive)
			{
				// A boxed value unboxes only to its exact type, so each type needs its own cast.
				// Others, such as char, throw.
				if (t.Equals(typeof (Int32)))
					writer.Write((int) o);
				else if (t.Equals(typeof (UInt32)))
					writer.Write((uint) o);
				else if (t.Equals(typeof (Single)))
					writer.Write((float) o);
				else if (t.Equals(typeof (Double)))
					writer.Write((double) o);
				else if (t.Equals(typeof (Int64)))
					writer.Write((long) o);
				else if (t.Equals(typeof (UInt64)))
					writer.Write((ulong) o);
				else if (t.Equals(typeof (bool)))
					writer.Write((bool) o);
				else if (t.Equals(typeof (byte)))
					writer.Write((byte) o);
				else if (t.Equals(typeof (sbyte)))
					writer.Write((sbyte) o);
				else if (t.Equals(typeof (Int16)))
					writer.Write((short) o);
				else if (t.Equals(typeof (UInt16)))
					writer.Write((ushort) o);
				else
					throw new NotSupportedException();

				return;
			}

			// string
			if (t.FullName == "System.String")
			{
				writer.Write((string) o);
				return;
			}
			
			// IDictionary
			IDictionary dict = o as IDictionary;
			if (dict != null)
			{
				writer.WriteMapHeader(dict.Count);
				foreach (DictionaryEntry entry in dict)
				{
					Pack(writer, entry.Key);
					Pack(writer, entry.Value);
				}
				return;
			}

			// Array
			if (t.IsArray)
			{
				Array array = (Array) o;
				Type elementType = t.GetElementType();
				// An array of KeyValuePair is written as a map. Key and Value are read by
				// reflection because K and V vary.
				if (elementType.IsGenericType && elementType.GetGenericTypeDefinition().Equals(KeyValuePairDefinitionType))
				{
					PropertyInfo keyProp = elementType.GetProperty("Key");
					PropertyInfo valProp = elementType.GetProperty("Value");
					writer.WriteMapHeader(array.Length);
					for (int i = 0; i < array.Length; i++)
					{
						object pair = array.GetValue(i);
						Pack(writer, keyProp.GetValue(pair, null));
						Pack(writer, valProp.GetValue(pair, null));
					}
				}
				else
				{
					// Any other array becomes a msgpack array, with each element packed
					// recursively.
					writer.WriteArrayHeader(array.Length);
					for (int i = 0; i < array.Length; i++)
						Pack(writer, array.GetValue(i));
				}
				return;
			}

			// Any other type, such as a list, throws rather than writing nothing.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Deserializes an object from a stream.
		/// </summary>
		/// <param name="strm">The stream to deserialize object from.</param>
		/// <returns>deserialized object.</returns>
		/// <remarks>
		/// The following table shows deserialized .NET object.
		/// <list type="">
		///		<listheader>
		///			<term>MessagePack type</term>
		///			<description>Deserialized .NET object</description>
		///		</listheader>
		///		<item>
		///			<term>signed integer</term>
		///			<description>sbyte, short, int or long</description>
		///		</item>
		///		<item>
		///			<term>unsigned integer</term>
		///			<description>byte, ushort, uint or ulong</description>
		///		</item>
		///		<item>
		///			<term>bool</term>
		///			<description>bool</description>
		///		</item>
		///		<item>
		///			<term>float</term>
		///			<description>float</description>
		///		</item>
		///		<item>
		///			<term>double</term>
		///			<description>double</description>
		///		</item>
		///		<item>
		///			<term>nil</term>
		///			<description>null</description>
		///		</item>
		///		<item>
		///			<term>raw byte array</term>
		///			<description>string</description>
		///		</item>
		///		<item>
		///			<term>array</term>
		///			<description>object[]</description>
		///		</item>
		///		<item>
		///			<term>map</term>
		///			<description><c>IDictionary{object, object}</c></description>
		///		</item>
		///	</list>
		/// </remarks>
		public object Unpack(Stream strm)
		{
			MsgPackReader reader = new MsgPackReader(strm);
			return Unpack(reader);
		}

        public object Unpack(byte[] buf, int offset, int size)
        {
            using (MemoryStream mstream = new MemoryStream(buf, offset, size))
            {
                return Unpack(mstream);
            }
        }

        public object Unpack(byte[] buf)
        {
            return Unpack(buf, 0, buf.Length);
        }

		private object Unpack(MsgPackReader reader)
		{
			// A stream that ends before a value throws FormatException.
			if (!reader.Read())
				 throw new FormatException();

			switch (reader.Type)
			{
				case TypePrefixes.Int8:
				case TypePrefixes.Int16:
				case TypePrefixes.Int32:
				case TypePrefixes.NegativeFixNum:
				case TypePrefixes.PositiveFixNum:
					// All of these share one getter, so callers can't tell which width was on the
					// wire.
					return reader.ValueSigned;

				case TypePrefixes.Int64:
					return reader.ValueSigned64;

				case TypePrefixes.UInt8:
				case TypePrefixes.UInt16:
				case TypePrefixes.UInt32:
					return reader.ValueUnsigned;

				case TypePrefixes.UInt64:
					return reader.ValueUnsigned64;

				case TypePrefixes.True:
					return true;

				case TypePrefixes.False:
					return false;

				case TypePrefixes.Float:
					return reader.ValueFloat;

				case TypePrefixes.Double:
					return reader.ValueDouble;

				case TypePrefixes.Nil:
					return null;

				case TypePrefixes.Raw16:
				case TypePrefixes.Raw32:
				case TypePrefixes.FixRaw:
					uint rawRemaining = reader.Length;
					// The buffer is capped at 4096 bytes. A 10000-byte raw is read as 4096, 4096
					// and 1808. A zero length skips the loop and yields "".
					byte[] rawChunk = new byte[Math.Min(rawRemaining, 4096u)];
					using (MemoryStream rawStream = new MemoryStream())
					{
						while (rawRemaining > 0)
						{
							int rawRead = reader.ReadValueRaw(rawChunk, 0, (int) Math.Min(rawRemaining, (uint) rawChunk.Length));
							// A read of zero bytes means the stream ended early. Throwing here
							// stops an endless loop.
							if (rawRead <= 0)
								throw new FormatException();
							rawStream.Write(rawChunk, 0, rawRead);
							rawRemaining -= (uint) rawRead;
						}
						// Raw bytes are always decoded as UTF-8 text.
						return Encoding.UTF8.GetString(rawStream.ToArray());
					}

				case TypePrefixes.Array16:
				case TypePrefixes.Array32:
				case TypePrefixes.FixArray:
					uint arrayLength = reader.Length;
					List<object> array = new List<object>();
					for (uint i = 0; i < arrayLength; i++)
						array.Add(Unpack(reader));
					return array.ToArray();

				case TypePrefixes.Map16:
				case TypePrefixes.Map32:
				case TypePrefixes.FixMap:
					IDictionary<object, object> dict = new Dictionary<object, object>();
					for (int i = 0, count = (int) reader.Length; i < count; i++)
					{
						object key = Unpack(reader);
						object value = Unpack(reader);
						// For a duplicate key, the first value stays and the later pair is logged
						// and dropped. A null key also throws inside Add and is dropped the same
						// way.
						try
						{
							dict.Add(key, value);
						}
						catch(Exception)
						{
							Console.WriteLine("Tried to add key " + key + " which already exists!");
						}
						
						// Stays zero under the default constructor, so rand is used only when the
						// two-argument constructor made it.
						if (threadSleepProbability > 0)
						{
							// Sleeps when the draw from 0 to 999 exceeds threadSleepProbability.
							if (rand.Next(1000) > threadSleepProbability)
								Thread.Sleep(threadSleepTime);
						}
					}
					return dict;

				default:
					// An unknown type prefix ends unpacking with FormatException.
					throw new FormatException();
			}
		}
	}
}
