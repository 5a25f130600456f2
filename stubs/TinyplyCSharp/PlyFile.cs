// TinyplyCSharp replacement: a small PLY reader (ascii and binary little endian; header, elements, properties, lists).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TinyplyCSharp
{
    public enum Type { INVALID, INT8, UINT8, INT16, UINT16, INT32, UINT32, FLOAT32, FLOAT64 }

    public class PropertyInfo
    {
        public int Stride;
        public string Str;
    }

    public static class PlyHelper
    {
        public static readonly Dictionary<Type, PropertyInfo> PropertyTable = new Dictionary<Type, PropertyInfo>
        {
            { Type.INT8, new PropertyInfo { Stride = 1, Str = "char" } },
            { Type.UINT8, new PropertyInfo { Stride = 1, Str = "uchar" } },
            { Type.INT16, new PropertyInfo { Stride = 2, Str = "short" } },
            { Type.UINT16, new PropertyInfo { Stride = 2, Str = "ushort" } },
            { Type.INT32, new PropertyInfo { Stride = 4, Str = "int" } },
            { Type.UINT32, new PropertyInfo { Stride = 4, Str = "uint" } },
            { Type.FLOAT32, new PropertyInfo { Stride = 4, Str = "float" } },
            { Type.FLOAT64, new PropertyInfo { Stride = 8, Str = "double" } },
            { Type.INVALID, new PropertyInfo { Stride = 0, Str = "INVALID" } },
        };

        private static readonly Dictionary<string, Type> s_Names = new Dictionary<string, Type>
        {
            { "char", Type.INT8 }, { "int8", Type.INT8 }, { "uchar", Type.UINT8 }, { "uint8", Type.UINT8 },
            { "short", Type.INT16 }, { "int16", Type.INT16 }, { "ushort", Type.UINT16 }, { "uint16", Type.UINT16 },
            { "int", Type.INT32 }, { "int32", Type.INT32 }, { "uint", Type.UINT32 }, { "uint32", Type.UINT32 },
            { "float", Type.FLOAT32 }, { "float32", Type.FLOAT32 }, { "double", Type.FLOAT64 }, { "float64", Type.FLOAT64 },
        };

        internal static Type Parse(string name)
            => s_Names.TryGetValue(name, out var t) ? t : throw new InvalidDataException("ply: unknown property type " + name);
    }

    public class PlyProperty
    {
        public string Name;
        public Type PropertyType;
        public bool IsList;
        public Type ListType = Type.INVALID;
    }

    public class PlyElement
    {
        public string Name;
        public int Size;
        public List<PlyProperty> Properties = new List<PlyProperty>();
    }

    /// <summary>Little-endian bytes of the requested values, row after row (list counts left out).</summary>
    public class Buffer
    {
        private readonly MemoryStream m_Data = new MemoryStream();

        internal Stream Writer => m_Data;

        public byte[] Get() => m_Data.ToArray();

        public long SizeBytes() => m_Data.Length;
    }

    public class PlyData
    {
        public Type T;
        public int Count;
        public Buffer Buffer = new Buffer();
        internal List<string> Names;
    }

    public class PlyFile
    {
        private readonly List<PlyElement> m_Elements = new List<PlyElement>();
        private readonly List<string> m_Comments = new List<string>();
        private readonly List<string> m_Info = new List<string>();
        private readonly Dictionary<string, PlyData> m_Requests = new Dictionary<string, PlyData>();
        private string m_Format;

        public bool IsBinaryFile() => m_Format != "ascii";

        public List<string> GetComments() => m_Comments;

        public List<string> GetInfo() => m_Info;

        public List<PlyElement> GetElements() => m_Elements;

        /// <summary>Reads the header; the stream is left at the first data byte.</summary>
        public bool ParseHeader(Stream stream)
        {
            if (ReadLine(stream) != "ply") throw new InvalidDataException("ply: missing magic");
            while (true)
            {
                var line = ReadLine(stream) ?? throw new InvalidDataException("ply: missing end_header");
                var parts = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                switch (parts[0])
                {
                    case "format":
                        m_Format = parts[1];
                        if (m_Format != "ascii" && m_Format != "binary_little_endian")
                            throw new InvalidDataException("ply: unsupported format " + m_Format);
                        break;
                    case "comment":
                        m_Comments.Add(line.Length > 8 ? line.Substring(8) : string.Empty);
                        break;
                    case "obj_info":
                        m_Info.Add(line.Length > 9 ? line.Substring(9) : string.Empty);
                        break;
                    case "element":
                        m_Elements.Add(new PlyElement { Name = parts[1], Size = int.Parse(parts[2], CultureInfo.InvariantCulture) });
                        break;
                    case "property":
                        var e = m_Elements.LastOrDefault() ?? throw new InvalidDataException("ply: property before element");
                        e.Properties.Add(parts[1] == "list"
                            ? new PlyProperty { Name = parts[4], IsList = true, ListType = PlyHelper.Parse(parts[2]), PropertyType = PlyHelper.Parse(parts[3]) }
                            : new PlyProperty { Name = parts[2], PropertyType = PlyHelper.Parse(parts[1]) });
                        break;
                    case "end_header":
                        if (m_Format == null) throw new InvalidDataException("ply: missing format");
                        return true;
                }
            }
        }

        /// <summary>
        /// Asks for properties of an element, filled by Read in the asked order. Gives null when the
        /// element or a property is missing. The properties must share one value type.
        /// </summary>
        public PlyData RequestPropertiesFromElement(string elementKey, List<string> propertyKeys)
        {
            var e = m_Elements.FirstOrDefault(x => x.Name == elementKey);
            if (e == null || propertyKeys.Any(k => e.Properties.All(p => p.Name != k))) return null;
            var types = propertyKeys.Select(k => e.Properties.First(p => p.Name == k).PropertyType).Distinct().ToList();
            if (types.Count != 1) throw new InvalidDataException("ply: requested properties differ in type");
            var data = new PlyData { T = types[0], Count = e.Size, Names = propertyKeys.ToList() };
            m_Requests[elementKey] = data;
            return data;
        }

        public void Read(Stream stream)
        {
            var ascii = IsBinaryFile() ? null : new AsciiTokens(stream);
            var binary = ascii == null ? new BinaryReader(stream) : null;
            var scratch = new byte[8];
            foreach (var e in m_Elements)
            {
                m_Requests.TryGetValue(e.Name, out var data);
                var slots = e.Properties.Select(p => data?.Names.IndexOf(p.Name) ?? -1).ToArray();
                if (binary != null && e.Properties.All(p => !p.IsList))
                {
                    ReadFixedRows(binary, e, slots, data);
                    continue;
                }
                var row = new MemoryStream[data?.Names.Count ?? 0];
                for (int i = 0; i < row.Length; i++) row[i] = new MemoryStream();
                for (int r = 0; r < e.Size; r++)
                {
                    foreach (var s in row) s.SetLength(0);
                    for (int pi = 0; pi < e.Properties.Count; pi++)
                    {
                        var p = e.Properties[pi];
                        var target = slots[pi] >= 0 ? row[slots[pi]] : null;
                        int n = 1;
                        if (p.IsList) n = (int)ReadValue(binary, ascii, p.ListType, null, scratch);
                        for (int k = 0; k < n; k++) ReadValue(binary, ascii, p.PropertyType, target, scratch);
                    }
                    foreach (var s in row) s.WriteTo(data.Buffer.Writer);
                }
            }
        }

        /// <summary>Binary rows of fixed size: read a row at once and copy the asked slices in asked order.</summary>
        private static void ReadFixedRows(BinaryReader binary, PlyElement e, int[] slots, PlyData data)
        {
            int rowSize = e.Properties.Sum(p => PlyHelper.PropertyTable[p.PropertyType].Stride);
            var src = new byte[rowSize];
            var dst = new byte[data != null ? data.Names.Count * PlyHelper.PropertyTable[data.T].Stride : 0];
            var copies = new List<(int from, int to, int size)>();
            for (int pi = 0, offset = 0; pi < e.Properties.Count; pi++)
            {
                int stride = PlyHelper.PropertyTable[e.Properties[pi].PropertyType].Stride;
                if (slots[pi] >= 0) copies.Add((offset, slots[pi] * stride, stride));
                offset += stride;
            }
            for (int r = 0; r < e.Size; r++)
            {
                if (binary.Read(src, 0, rowSize) != rowSize) throw new EndOfStreamException("ply: data ends early");
                if (data == null) continue;
                foreach (var c in copies) System.Buffer.BlockCopy(src, c.from, dst, c.to, c.size);
                data.Buffer.Writer.Write(dst, 0, dst.Length);
            }
        }

        /// <summary>Reads one value; copies its little-endian bytes to target when given.</summary>
        private static double ReadValue(BinaryReader binary, AsciiTokens ascii, Type t, Stream target, byte[] bytes)
        {
            int stride = PlyHelper.PropertyTable[t].Stride;
            double v;
            if (binary != null)
            {
                if (binary.Read(bytes, 0, stride) != stride) throw new EndOfStreamException("ply: data ends early");
                v = t switch
                {
                    Type.INT8 => (sbyte)bytes[0],
                    Type.UINT8 => bytes[0],
                    Type.INT16 => System.BitConverter.ToInt16(bytes, 0),
                    Type.UINT16 => System.BitConverter.ToUInt16(bytes, 0),
                    Type.INT32 => System.BitConverter.ToInt32(bytes, 0),
                    Type.UINT32 => System.BitConverter.ToUInt32(bytes, 0),
                    Type.FLOAT32 => System.BitConverter.ToSingle(bytes, 0),
                    _ => System.BitConverter.ToDouble(bytes, 0),
                };
            }
            else
            {
                v = double.Parse(ascii.Next(), NumberStyles.Float, CultureInfo.InvariantCulture);
                switch (t)
                {
                    case Type.INT8: bytes[0] = (byte)(sbyte)v; break;
                    case Type.UINT8: bytes[0] = (byte)v; break;
                    case Type.INT16: System.BitConverter.TryWriteBytes(bytes, (short)v); break;
                    case Type.UINT16: System.BitConverter.TryWriteBytes(bytes, (ushort)v); break;
                    case Type.INT32: System.BitConverter.TryWriteBytes(bytes, (int)v); break;
                    case Type.UINT32: System.BitConverter.TryWriteBytes(bytes, (uint)v); break;
                    case Type.FLOAT32: System.BitConverter.TryWriteBytes(bytes, (float)v); break;
                    default: System.BitConverter.TryWriteBytes(bytes, v); break;
                }
            }
            target?.Write(bytes, 0, stride);
            return v;
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') sb.Append((char)b);
            if (b < 0 && sb.Length == 0) return null;
            return sb.ToString().TrimEnd('\r');
        }

        private sealed class AsciiTokens
        {
            private readonly StreamReader m_Reader;
            private string[] m_Line = new string[0];
            private int m_Index;

            public AsciiTokens(Stream stream) { m_Reader = new StreamReader(stream, Encoding.ASCII); }

            public string Next()
            {
                while (m_Index >= m_Line.Length)
                {
                    var line = m_Reader.ReadLine() ?? throw new EndOfStreamException("ply: data ends early");
                    m_Line = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                    m_Index = 0;
                }
                return m_Line[m_Index++];
            }
        }
    }
}
