/*
 * SQL Server stand-in (a test double, not SQL Server): reading and writing the parts of TDS 7.4
 * that SqlClient uses for the library's calls: data types, tokens and the login answer.
 */
using System.Text;

namespace SqlServerStandIn;

/// <summary>Column types that the stand-in declares in its result sets.</summary>
enum ColType { Int, Bit, Float, Guid, DateTime2, NVarChar }

record Column(string Name, ColType Type, bool Identity);

/// <summary>A TYPE_INFO read from the client: the type byte, its length and its scale.</summary>
record TypeInfo(byte Type, int Length, int Scale);

sealed class TdsReader
{
    private readonly byte[] _data;
    private int _pos;

    public TdsReader(byte[] data) => _data = data;

    public bool More => _pos < _data.Length;

    public int U8() => _data[_pos++];

    public int U16() => U8() | U8() << 8;

    public uint U32() => (uint)(U16() | U16() << 16);

    public ulong U64() => U32() | (ulong)U32() << 32;

    public byte[] Bytes(int count)
    {
        var bytes = _data[_pos..(_pos + count)];
        _pos += count;
        return bytes;
    }

    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public string Rest() => Unicode((_data.Length - _pos) / 2);

    public void Skip(int count) => _pos += count;

    /// <summary>ALL_HEADERS opens batches, RPCs and transaction requests; its first DWORD is its whole length.</summary>
    public void SkipAllHeaders() => _pos += BitConverter.ToInt32(_data, _pos);

    public TypeInfo TypeInfo()
    {
        var type = (byte)U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                return new TypeInfo(type, U8(), 0);
            case 0x2A:
                return new TypeInfo(type, 0, U8());
            case 0xE7: case 0xEF:
                var length = U16();
                Skip(5);
                return new TypeInfo(type, length, 0);
            default:
                // Any other TYPE_INFO throws here, while SQL Server accepts many more types.
                throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    public object Value(TypeInfo info)
    {
        if (info.Type is 0xE7 or 0xEF)
        {
            if (info.Length != 0xFFFF)
            {
                var size = U16();
                return size == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(size));
            }

            if (U64() == ulong.MaxValue)
            {
                return null;
            }

            var text = new MemoryStream();
            for (uint chunk; (chunk = U32()) != 0;)
            {
                text.Write(Bytes((int)chunk));
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }

        var length = U8();
        if (length == 0)
        {
            return null;
        }

        var b = Bytes(length);
        switch (info.Type)
        {
            case 0x26:
                return length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0x68:
                return b[0] != 0;
            case 0x6D:
                return length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x24:
                return new Guid(b);
            case 0x6F:
                // datetime counts days from 1900-01-01 and three-hundredths of a second;
                // smalldatetime counts days and minutes.
                return length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
            default:
                // datetime2: the time in units of 10^-scale seconds, then three bytes of days.
                long time = 0;
                for (var i = length - 4; i >= 0; i--)
                {
                    time = time << 8 | b[i];
                }
                var days = b[length - 3] | b[length - 2] << 8 | b[length - 1] << 16;
                return DateTime.MinValue.AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - info.Scale));
        }
    }
}

sealed class TdsWriter
{
    /// <summary>SQL_Latin1_General_CP1_CI_AS, the collation that the stand-in reports for all text.</summary>
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly MemoryStream _out = new MemoryStream();

    public byte[] ToArray() => _out.ToArray();

    public void U8(int value) => _out.WriteByte((byte)value);

    public void U16(int value)
    {
        U8(value);
        U8(value >> 8);
    }

    public void U32(long value)
    {
        U16((int)value);
        U16((int)(value >> 16));
    }

    public void U64(long value)
    {
        U32(value);
        U32(value >> 32);
    }

    public void Raw(byte[] bytes) => _out.Write(bytes);

    public void BVarChar(string text)
    {
        U8(text.Length);
        Raw(Encoding.Unicode.GetBytes(text));
    }

    private void Token(int token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        var bytes = inner.ToArray();
        U8(token);
        U16(bytes.Length);
        Raw(bytes);
    }

    /// <summary>ENVCHANGE: text values for the database and packet size, byte values otherwise.</summary>
    public void EnvChange(int type, object newValue, object oldValue) => Token(0xE3, t =>
    {
        t.U8(type);
        foreach (var value in new[] { newValue, oldValue })
        {
            if (value is byte[] bytes)
            {
                t.U8(bytes.Length);
                t.Raw(bytes);
            }
            else
            {
                t.BVarChar((string)value);
            }
        }
    });

    public void LoginAck(string database, int packetSize)
    {
        EnvChange(1, database, "master");
        EnvChange(7, Collation, Array.Empty<byte>());
        Token(0xAD, t =>
        {
            t.U8(1);
            t.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            t.BVarChar("SQL Server stand-in");
            t.Raw(new byte[] { 15, 0, 0, 1 });
        });
        EnvChange(4, packetSize.ToString(), packetSize.ToString());
        Done(0xFD, 0, 0, 0);
    }

    public void Done(int token, int status, int command, long count)
    {
        U8(token);
        U16(status);
        U16(command);
        U64(count);
    }

    public void Error(int number, string message) => Token(0xAA, t =>
    {
        t.U32(number);
        // State 1 and class 16 are fixed for every error, where SQL Server sends each error's own
        // state and severity.
        t.U8(1);
        t.U8(16);
        t.U16(message.Length);
        t.Raw(Encoding.Unicode.GetBytes(message));
        t.BVarChar("standin");
        t.BVarChar("");
        t.U32(1);
    });

    public void ReturnStatus()
    {
        U8(0x79);
        U32(0);
    }

    public void ColumnMetadata(IReadOnlyList<Column> columns)
    {
        U8(0x81);
        U16(columns.Count);
        foreach (var column in columns)
        {
            U32(0);
            // Nullable and updatable; identity columns carry their flag so SqlBulkCopy skips them.
            U16(0x05 | (column.Identity ? 0x10 : 0));
            switch (column.Type)
            {
                case ColType.Int: U8(0x26); U8(4); break;
                case ColType.Bit: U8(0x68); U8(1); break;
                case ColType.Float: U8(0x6D); U8(8); break;
                case ColType.Guid: U8(0x24); U8(16); break;
                // Every DateTime2 column is declared with scale 7, and Row always sends 8 bytes,
                // whatever scale the real column would have.
                case ColType.DateTime2: U8(0x2A); U8(7); break;
                // Every text column is declared as nvarchar(max) with the fixed collation, unlike
                // SQL Server, which reports each column's own length and collation.
                default: U8(0xE7); U16(0xFFFF); Raw(Collation); break;
            }
            BVarChar(column.Name);
        }
    }

    public void Row(IReadOnlyList<Column> columns, object[] values)
    {
        U8(0xD1);
        for (var i = 0; i < columns.Count; i++)
        {
            var value = values[i];
            if (columns[i].Type == ColType.NVarChar)
            {
                // nvarchar(max) travels as partially length-prefixed chunks.
                if (value == null)
                {
                    U64(-1);
                    continue;
                }
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                U64(bytes.Length);
                if (bytes.Length > 0)
                {
                    U32(bytes.Length);
                    Raw(bytes);
                }
                U32(0);
                continue;
            }

            if (value == null)
            {
                U8(0);
                continue;
            }

            switch (columns[i].Type)
            {
                case ColType.Int: U8(4); U32(Convert.ToInt32(value)); break;
                case ColType.Bit: U8(1); U8(Convert.ToInt64(value) != 0 ? 1 : 0); break;
                case ColType.Float: U8(8); Raw(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                case ColType.Guid: U8(16); Raw((value is byte[] b ? new Guid(b) : Guid.Parse((string)value)).ToByteArray()); break;
                default:
                    var date = value is DateTime d ? d : DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
                    U8(8);
                    U32(date.TimeOfDay.Ticks);
                    U8((int)(date.TimeOfDay.Ticks >> 32));
                    var days = (date.Date - DateTime.MinValue).Days;
                    U16(days);
                    U8(days >> 16);
                    break;
            }
        }
    }
}
