/*
 * Turns values into a tagged byte stream and back. Serialize and Deserialize wrap a MemoryStream
 * around the recursive WriteValue and ReadValue, and the Auto file calls only add FileOperations
 * around those bytes. WriteValue picks a tag with GetDataType and then writes the payload.
 * ReadValue reads the tag and builds a value of the caller's target type, using Expect to throw
 * when the stored kind does not fit it. Lists, arrays and dictionaries recurse for each element,
 * so every nested element carries its own tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using QuateVia.files;

namespace QuateVia.GraphoTools.serialization {
	/// <summary>
	/// Writes values as bytes, each value behind its DataType tag, and reads them back as the
	/// type the caller asks for. Numbers, strings, enums (as long), byte arrays, lists, arrays,
	/// dictionaries, IGraphoSerializable objects (tag, GraphoSerializableID, length, the object's
	/// own bytes), ICustomSerializable objects (likewise with their CustomSerializationType) and
	/// protobuf contracts are known; null is tag 0. The "BinaryFileAuto" calls save the bytes
	/// through FileOperations' safe Auto files.
	/// </summary>
	public static class GraphoSerializer {
		private const byte NULL_TAG = 0;

		public static byte[] Serialize(object value) {
			using (var ms = new MemoryStream())
			using (var writer = new BinaryWriter(ms)) {
				WriteValue(writer, value);
				// Flushing before ToArray puts any buffered bytes in the array. For example,
				// Serialize(5) gives five bytes: the INT tag, then 05 00 00 00, because
				// BinaryWriter writes little-endian.
				writer.Flush();
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Reads a value written by Serialize. A tag or id that does not fit T throws
		/// InvalidDataException.
		/// </summary>
		public static T Deserialize<T>(byte[] data) {
			using (var reader = new BinaryReader(new MemoryStream(data))) {
				// The cast holds because ReadValue ends by checking that the value is an instance
				// of T. Reading those five bytes of an int as long throws InvalidDataException,
				// since a boxed int is not a long.
				return (T)ReadValue(reader, typeof(T));
			}
		}

		public static void SerializeToBinaryFileAuto(object value, FileInfo file) {
			FileOperations.WriteBinaryFileAuto(Serialize(value), file, FileOperations.DefaultFileFlags);
		}

		public static T DeserializeBinaryFileAuto<T>(FileInfo file) {
			return Deserialize<T>(FileOperations.ReadBinaryFileBytesAuto(file));
		}

		private static void WriteValue(BinaryWriter writer, object value) {
			if (value == null) {
				// A null nested in a list or dictionary is this one byte too, and it reads back as
				// null for any target type.
				writer.Write(NULL_TAG);
				return;
			}
			DataType type = GetDataType(value);
			writer.Write((byte)type);
			switch (type) {
				case DataType.BYTE: writer.Write((byte)value); break;
				case DataType.BOOL: writer.Write((bool)value); break;
				case DataType.SHORT: writer.Write((short)value); break;
				case DataType.INT: writer.Write((int)value); break;
				case DataType.LONG: writer.Write((long)value); break;
				case DataType.FLOAT: writer.Write((float)value); break;
				case DataType.DOUBLE: writer.Write((double)value); break;
				case DataType.STRING: writer.Write((string)value); break;
				// Enums are stored as a long whatever their underlying type, so reading them back
				// needs the enum type as the target.
				case DataType.ENUM: writer.Write(Convert.ToInt64(value)); break;
				case DataType.RAW_BYTES: WriteBlock(writer, (byte[])value); break;
				case DataType.ZALNENOR_SERIALIZABLE:
					var graphoObj = (IGraphoSerializable)value;
					// The id is stored as a single byte and compared on read with the id of the
					// type being rebuilt.
					writer.Write((byte)graphoObj.GetSerializableID());
					WriteBlock(writer, graphoObj.Serialize());
					break;
				case DataType.CUSTOM:
					var customObj = (ICustomSerializable)value;
					writer.Write((byte)customObj.GetCustomSerializationType());
					WriteBlock(writer, customObj.Serialize());
					break;
				case DataType.PROTOBUF:
					using (var ms = new MemoryStream()) {
						Serializer.NonGeneric.Serialize(ms, value);
						WriteBlock(writer, ms.ToArray());
					}
					break;
				case DataType.DICTIONARY:
					var dict = (IDictionary)value;
					// The count is followed by key and value pairs, each side written with its own
					// tag.
					writer.Write(dict.Count);
					foreach (DictionaryEntry entry in dict) {
						WriteValue(writer, entry.Key);
						WriteValue(writer, entry.Value);
					}
					break;
				default: // ARRAY and LIST
					var list = (ICollection)value;
					// Arrays and lists share this layout, a count and then each tagged element, so
					// the reader tells them apart only by the target type.
					writer.Write(list.Count);
					foreach (object item in list) {
						WriteValue(writer, item);
					}
					break;
			}
		}

		private static DataType GetDataType(object value) {
			// The order of these checks decides the tag. byte[] is tested before Array, so raw
			// bytes go as one block rather than element by element. A protobuf contract is tested
			// before the collection cases, so it goes through protobuf even if it is also a list.
			if (value is byte) return DataType.BYTE;
			if (value is bool) return DataType.BOOL;
			if (value is short) return DataType.SHORT;
			if (value is int) return DataType.INT;
			if (value is long) return DataType.LONG;
			if (value is float) return DataType.FLOAT;
			if (value is double) return DataType.DOUBLE;
			if (value is string) return DataType.STRING;
			if (value is Enum) return DataType.ENUM;
			if (value is byte[]) return DataType.RAW_BYTES;
			if (value is IGraphoSerializable) return DataType.ZALNENOR_SERIALIZABLE;
			if (value is ICustomSerializable) return DataType.CUSTOM;
			if (Attribute.IsDefined(value.GetType(), typeof(ProtoContractAttribute))) return DataType.PROTOBUF;
			if (value is Array) return DataType.ARRAY;
			if (value is IDictionary) return DataType.DICTIONARY;
			if (value is IList) return DataType.LIST;
			throw new NotSupportedException("GraphoSerializer cannot write a " + value.GetType());
		}

		private static object ReadValue(BinaryReader reader, Type target) {
			byte tag = reader.ReadByte();
			if (tag == NULL_TAG) {
				return null;
			}
			DataType type = (DataType)tag;
			object value;
			switch (type) {
				case DataType.BYTE: value = reader.ReadByte(); break;
				case DataType.BOOL: value = reader.ReadBoolean(); break;
				case DataType.SHORT: value = reader.ReadInt16(); break;
				case DataType.INT: value = reader.ReadInt32(); break;
				case DataType.LONG: value = reader.ReadInt64(); break;
				case DataType.FLOAT: value = reader.ReadSingle(); break;
				case DataType.DOUBLE: value = reader.ReadDouble(); break;
				case DataType.STRING: value = reader.ReadString(); break;
				case DataType.ENUM:
					Expect(target.IsEnum, type, target);
					value = Enum.ToObject(target, reader.ReadInt64());
					break;
				case DataType.RAW_BYTES: value = ReadBlock(reader); break;
				case DataType.ZALNENOR_SERIALIZABLE:
					// The instance is created before the id is read, so that the stored id can be
					// checked against the one the target type reports. Activator needs a public
					// parameterless constructor.
					Expect(typeof(IGraphoSerializable).IsAssignableFrom(target) && !target.IsAbstract, type, target);
					var graphoObj = (IGraphoSerializable)Activator.CreateInstance(target);
					byte id = reader.ReadByte();
					Expect(id == (byte)graphoObj.GetSerializableID(), type, target);
					graphoObj.Deserialize(ReadBlock(reader));
					value = graphoObj;
					break;
				case DataType.CUSTOM:
					Expect(typeof(ICustomSerializable).IsAssignableFrom(target) && !target.IsAbstract, type, target);
					var customObj = (ICustomSerializable)Activator.CreateInstance(target);
					byte customType = reader.ReadByte();
					Expect(customType == (byte)customObj.GetCustomSerializationType(), type, target);
					customObj.Deserialize(ReadBlock(reader));
					value = customObj;
					break;
				case DataType.PROTOBUF:
					using (var ms = new MemoryStream(ReadBlock(reader))) {
						value = Serializer.NonGeneric.Deserialize(target, ms);
					}
					break;
				case DataType.DICTIONARY:
					// The target must be a concrete generic dictionary such as Dictionary<string,
					// int>. Keys and values are read as its generic arguments, and a repeated key
					// keeps the later value.
					Expect(typeof(IDictionary).IsAssignableFrom(target) && target.IsGenericType && !target.IsAbstract, type, target);
					var dict = (IDictionary)Activator.CreateInstance(target);
					Type[] kv = target.GetGenericArguments();
					for (int n = reader.ReadInt32(); n > 0; n--) {
						object key = ReadValue(reader, kv[0]);
						dict[key] = ReadValue(reader, kv[1]);
					}
					value = dict;
					break;
				case DataType.ARRAY:
				case DataType.LIST:
					Expect(target.IsArray || (target.IsGenericType && typeof(IList).IsAssignableFrom(target)), type, target);
					Type element = target.IsArray ? target.GetElementType() : target.GetGenericArguments()[0];
					// Elements are collected in a List of the element type. For an array target
					// they are then copied into a new array, so int[] {1, 2} comes back as a fresh
					// int[] of length 2.
					var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
					for (int n = reader.ReadInt32(); n > 0; n--) {
						items.Add(ReadValue(reader, element));
					}
					if (target.IsArray) {
						var array = Array.CreateInstance(element, items.Count);
						items.CopyTo(array, 0);
						items = array;
					}
					value = items;
					break;
				default:
					throw new InvalidDataException("Unknown data type tag " + tag);
			}
			// Primitives and strings ignore the target until this check. An INT tag read for a
			// short target therefore throws here and is not converted.
			Expect(target.IsInstanceOfType(value), type, target);
			return value;
		}

		private static void Expect(bool fits, DataType type, Type target) {
			if (!fits) {
				throw new InvalidDataException("Saved " + type + " data cannot be read as " + target.Name);
			}
		}

		private static void WriteBlock(BinaryWriter writer, byte[] bytes) {
			writer.Write(bytes.Length);
			writer.Write(bytes);
		}

		private static byte[] ReadBlock(BinaryReader reader) {
			int length = reader.ReadInt32();
			// ReadBytes returns fewer bytes when the stream ends early, so this check turns
			// truncated data into an EndOfStreamException.
			byte[] bytes = reader.ReadBytes(length);
			if (bytes.Length != length) {
				throw new EndOfStreamException("Serialized data ends too early");
			}
			return bytes;
		}
	}
}
