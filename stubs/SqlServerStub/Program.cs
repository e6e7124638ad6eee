// Stand-in for Microsoft SQL Server, which can't be had here: a small TDS 7.x server on a loopback
// port that System.Data.SqlClient can talk to (pre-login without encryption and without MARS, login,
// SQL batches, sp_executesql calls) and that hands every statement to SQLite on a database file.
// Usage: SqlServerStub <port> <database file> [SQL files to run at start, e.g. schema then data]
// When SQL files are named, the database file is made anew from them.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Accepts TDS connections on the loopback port and serves each one on its own background thread.
// Every statement runs on one SQLite connection that all sessions share, serialized by the lock in
// Execute. Naming SQL files deletes the database file and rebuilds it from them before listening.
// Unlike SQL Server, statements go to SQLite as they are, so T-SQL other than a leading select top
// N is not translated.
if (args.Length > 2)
{
    File.Delete(args[1]);
}
var db = new SqliteConnection("Data Source=" + args[1]);
db.Open();
foreach (var file in args.Skip(2))
{
    using var command = db.CreateCommand();
    command.CommandText = File.ReadAllText(file);
    command.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SqlServerStub listening on 127.0.0.1:{args[0]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, db).Run()) { IsBackground = true }.Start();
}

/// <summary>
/// One client connection: reads TDS messages and answers each with a tabular result.
/// </summary>
class Session
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly SqliteConnection db;

    public Session(TcpClient client, SqliteConnection db)
    {
        this.client = client;
        stream = client.GetStream();
        this.db = db;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = Read();
                var answer = new Tokens();
                switch (type)
                {
                    case 0x12: Send(PreLogin()); continue;
                    case 0x10: Login(message, answer); break;
                    case 0x01:
                        var headers = BitConverter.ToInt32(message, 0);
                        Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<(string, object)>(), false, answer);
                        break;
                    case 0x03: Rpc(message, answer); break;
                    // Unlike SQL Server, which cancels the running request on an attention, this
                    // only answers with a done token carrying the attention flag. Each batch has
                    // already finished before the next message is read.
                    case 0x06: answer.Done(0xFD, 0x20, 0); break;
                    default:
                        answer.Error("Nem támogatott TDS üzenet: " + type);
                        answer.Done(0xFD, 0x02, 0);
                        break;
                }
                Send(answer.ToArray());
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException)
        {
        }
        finally
        {
            client.Close();
        }
    }

    (byte, byte[]) Read()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], message.ToArray());
    }

    void Send(byte[] data)
    {
        byte packetId = 1;
        for (var offset = 0; offset == 0 || offset < data.Length; offset += PacketSize - 8)
        {
            var length = Math.Min(PacketSize - 8, data.Length - offset);
            var header = new byte[] { 0x04, (byte)(offset + length >= data.Length ? 1 : 0), 0, 0, 0, 0, packetId++, 0 };
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(length + 8));
            stream.Write(header);
            stream.Write(data, offset, length);
        }
    }

    /// <summary>
    /// Version, no encryption supported, instance accepted, MARS declined.
    /// </summary>
    static byte[] PreLogin()
    {
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 })
        };
        var result = new List<byte>();
        var offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            result.AddRange(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
            offset += data.Length;
        }
        result.Add(0xFF);
        foreach (var option in options)
        {
            result.AddRange(option.Data);
        }
        return result.ToArray();
    }

    /// <summary>
    /// Unlike SQL Server, no user name or password is checked and any login is accepted. Only the
    /// requested database name is read from the login record and echoed back in an environment
    /// change.
    /// </summary>
    void Login(byte[] login, Tokens answer)
    {
        var database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        answer.EnvChange(1, database);
        answer.EnvChange(4, PacketSize.ToString());
        answer.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(Collation).Byte(0);
        var name = "SqlServerStub";
        answer.Byte(0xAD).UShort((ushort)(10 + name.Length * 2)).Byte(1);
        answer.Bytes(BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(BitConverter.ToUInt32(login, 4))));
        answer.BVarChar(name).Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        answer.Done(0xFD, 0, 0);
    }

    /// <summary>
    /// sp_executesql (procedure ID 10 or by name): the statement, its parameter list, the values.
    /// </summary>
    void Rpc(byte[] m, Tokens answer)
    {
        var pos = BitConverter.ToInt32(m, 0);
        var nameLength = BitConverter.ToUInt16(m, pos);
        pos += 2;
        var procedure = nameLength == 0xFFFF ? (BitConverter.ToUInt16(m, pos) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, pos))
            : Encoding.Unicode.GetString(m, pos, nameLength * 2);
        pos += nameLength == 0xFFFF ? 4 : nameLength * 2 + 2;
        var values = new List<(string, object)>();
        while (pos < m.Length && m[pos] != 0x80 && m[pos] != 0xFF)
        {
            var name = Encoding.Unicode.GetString(m, pos + 1, m[pos] * 2);
            pos += 2 + m[pos] * 2;
            values.Add((name, Value(m, ref pos)));
        }
        // Unlike SQL Server, which runs any stored procedure, only sp_executesql is carried out.
        // Its parameter declaration list, the second value, is skipped, so parameters reach SQLite
        // with the types of their values.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            answer.Error("Nem támogatott eljárás: " + procedure);
            answer.Done(0xFE, 0x02, 0);
            return;
        }
        Execute((string)values[0].Item2, values.Skip(2).ToList(), true, answer);
    }

    /// <summary>
    /// Reads one parameter value with its TYPE_INFO.
    /// </summary>
    static object Value(byte[] m, ref int pos)
    {
        var type = m[pos++];
        int length;
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E:
                pos++;
                length = m[pos++];
                break;
            case 0x30: case 0x32: length = 1; break;
            case 0x34: length = 2; break;
            case 0x38: length = 4; break;
            case 0x7F: case 0x3E: case 0x3D: length = 8; break;
            case 0x6A: case 0x6C:
                var scale = m[pos + 2];
                pos += 3;
                length = m[pos++];
                pos += length;
                if (length == 0)
                {
                    return null;
                }
                var magnitude = (decimal)new BigInteger(m.AsSpan(pos - length + 1, length - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                return m[pos - length] == 1 ? magnitude : -magnitude;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                var maxLength = BitConverter.ToUInt16(m, pos);
                pos += type == 0xA5 || type == 0xAD ? 2 : 7;
                var text = new MemoryStream();
                if (maxLength == 0xFFFF)
                {
                    if (BitConverter.ToInt64(m, pos) == -1)
                    {
                        pos += 8;
                        return null;
                    }
                    for (pos += 8; BitConverter.ToInt32(m, pos) > 0; pos += 4 + BitConverter.ToInt32(m, pos))
                    {
                        text.Write(m, pos + 4, BitConverter.ToInt32(m, pos));
                    }
                    pos += 4;
                }
                else
                {
                    length = BitConverter.ToUInt16(m, pos);
                    pos += 2;
                    if (length == 0xFFFF)
                    {
                        return null;
                    }
                    text.Write(m, pos, length);
                    pos += length;
                }
                return type == 0xA5 || type == 0xAD ? text.ToArray()
                    : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(text.ToArray()) : Encoding.Latin1.GetString(text.ToArray());
            default:
                throw new NotSupportedException("TDS type " + type);
        }
        var data = m.AsSpan(pos, length);
        pos += length;
        if (length == 0)
        {
            return null;
        }
        return type switch
        {
            0x68 or 0x32 => data[0] != 0,
            0x6D or 0x3E => length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data),
            0x6F or 0x3D => length == 4
                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data[2..]))
                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data)).AddMilliseconds(BitConverter.ToUInt32(data[4..]) * 10 / 3.0),
            0x6E => length == 4 ? BitConverter.ToInt32(data) / 10000m : (((long)BitConverter.ToInt32(data) << 32) | BitConverter.ToUInt32(data[4..])) / 10000m,
            _ => length switch { 1 => data[0], 2 => BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => BitConverter.ToInt64(data) }
        };
    }

    /// <summary>
    /// Runs the statement on SQLite and writes its result sets, row counts or error. SQLite has no
    /// "select top N", so that form becomes "select ... limit N".
    /// </summary>
    void Execute(string sql, List<(string Name, object Value)> parameters, bool rpc, Tokens answer)
    {
        // SQL Server accepts TOP anywhere, but only a batch that begins with select top N is
        // rewritten here. A TOP in a subquery, in parentheses or in a later statement of the batch
        // reaches SQLite unchanged.
        var top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (top.Success)
        {
            sql = $"select {top.Groups[2].Value} limit {top.Groups[1].Value}";
        }
        lock (db)
        {
            try
            {
                using var command = db.CreateCommand();
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value switch
                    {
                        null => DBNull.Value,
                        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        _ => value
                    });
                }
                using var reader = command.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        var columns = Enumerable.Range(0, reader.FieldCount).Select(i => Column.Of(reader.GetName(i), reader.GetDataTypeName(i))).ToList();
                        answer.ColMetadata(columns);
                        long rows = 0;
                        while (reader.Read())
                        {
                            answer.Row(columns, reader);
                            rows++;
                        }
                        answer.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, rows, 0xC1);
                    }
                } while (reader.NextResult());
                if (rpc)
                {
                    answer.Byte(0x79).Int(0);
                }
                answer.Done(rpc ? (byte)0xFE : (byte)0xFD, (ushort)(reader.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(reader.RecordsAffected, 0));
            }
            catch (SqliteException e)
            {
                // Every SQLite error goes out with number 50000, state 1 and class 16, not the
                // specific error number SQL Server would give, and the batch ends with the error
                // flag.
                answer.Error(e.Message);
                answer.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
        }
    }

    /// <summary>
    /// A result column, typed from the declared type of the table column.
    /// </summary>
    public record Column(string Name, char Kind, byte Size, byte Precision, byte Scale)
    {
        /// <summary>
        /// Unlike SQL Server's exact metadata, the result type is chosen only from the declared
        /// type name, and a declaration matching none of the cases is sent as text.
        /// </summary>
        public static Column Of(string name, string declared)
        {
            var type = declared.ToLowerInvariant();
            var size = Regex.Match(type, @"\((\d+)\s*,\s*(\d+)\)");
            return type switch
            {
                _ when type.Contains("char") || type.Contains("text") => new Column(name, 's', 0, 0, 0),
                _ when type.StartsWith("bigint") || type == "integer" => new Column(name, 'i', 8, 0, 0),
                _ when type.StartsWith("smallint") => new Column(name, 'i', 2, 0, 0),
                _ when type.StartsWith("tinyint") => new Column(name, 'i', 1, 0, 0),
                _ when type.StartsWith("int") => new Column(name, 'i', 4, 0, 0),
                _ when type.StartsWith("bit") => new Column(name, 'b', 1, 0, 0),
                _ when type.StartsWith("decimal") || type.StartsWith("numeric") || type.StartsWith("money") =>
                    new Column(name, 'd', 17, size.Success ? byte.Parse(size.Groups[1].Value) : (byte)19, size.Success ? byte.Parse(size.Groups[2].Value) : (byte)4),
                _ when type.Contains("date") || type.Contains("time") => new Column(name, 't', 8, 0, 0),
                _ when type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("double") => new Column(name, 'f', 8, 0, 0),
                _ => new Column(name, 's', 0, 0, 0)
            };
        }
    }

    /// <summary>
    /// Builds the token stream of one answer.
    /// </summary>
    class Tokens
    {
        readonly MemoryStream data = new();

        public byte[] ToArray() => data.ToArray();
        public Tokens Byte(byte value) { data.WriteByte(value); return this; }
        public Tokens Bytes(byte[] value) { data.Write(value); return this; }
        public Tokens UShort(ushort value) => Bytes(BitConverter.GetBytes(value));
        public Tokens Int(int value) => Bytes(BitConverter.GetBytes(value));
        public Tokens BVarChar(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
        public Tokens UsVarChar(string value) => UShort((ushort)value.Length).Bytes(Encoding.Unicode.GetBytes(value));

        public void Done(byte token, ushort status, long count, ushort command = 0) => Byte(token).UShort(status).UShort(command).Bytes(BitConverter.GetBytes(count));

        public void EnvChange(byte type, string value) => Byte(0xE3).UShort((ushort)(3 + value.Length * 2)).Byte(type).BVarChar(value).Byte(0);

        public void Error(string message)
        {
            var server = "SqlServerStub";
            Byte(0xAA).UShort((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            Int(50000).Byte(1).Byte(16).UsVarChar(message).BVarChar(server).BVarChar("").Int(1);
        }

        public void ColMetadata(List<Column> columns)
        {
            Byte(0x81).UShort((ushort)columns.Count);
            foreach (var c in columns)
            {
                Int(0).UShort(0x0001);
                switch (c.Kind)
                {
                    case 's': Byte(0xE7).UShort(8000).Bytes(Collation); break;
                    case 'i': Byte(0x26).Byte(c.Size); break;
                    case 'b': Byte(0x68).Byte(1); break;
                    case 'd': Byte(0x6A).Byte(17).Byte(c.Precision).Byte(c.Scale); break;
                    case 't': Byte(0x6F).Byte(8); break;
                    default: Byte(0x6D).Byte(8); break;
                }
                BVarChar(c.Name);
            }
        }

        public void Row(List<Column> columns, SqliteDataReader reader)
        {
            Byte(0xD1);
            for (var i = 0; i < columns.Count; i++)
            {
                var c = columns[i];
                if (reader.IsDBNull(i))
                {
                    if (c.Kind == 's') UShort(0xFFFF); else Byte(0);
                    continue;
                }
                switch (c.Kind)
                {
                    case 's':
                        var text = Encoding.Unicode.GetBytes(reader.GetString(i));
                        UShort((ushort)text.Length).Bytes(text);
                        break;
                    case 'i':
                        Byte(c.Size).Bytes(BitConverter.GetBytes(reader.GetInt64(i))[..c.Size]);
                        break;
                    case 'b':
                        Byte(1).Byte((byte)(reader.GetInt64(i) != 0 ? 1 : 0));
                        break;
                    case 'd':
                        var value = reader.GetDecimal(i);
                        var digits = new BigInteger(Math.Round(Math.Abs(value) * (decimal)Math.Pow(10, c.Scale))).ToByteArray(isUnsigned: true);
                        var bytes = new byte[16];
                        digits.CopyTo(bytes, 0);
                        Byte(17).Byte((byte)(value < 0 ? 0 : 1)).Bytes(bytes);
                        break;
                    case 't':
                        var time = reader.GetDateTime(i);
                        Byte(8).Int((time.Date - new DateTime(1900, 1, 1)).Days).Int((int)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        Byte(8).Bytes(BitConverter.GetBytes(reader.GetDouble(i)));
                        break;
                }
            }
        }
    }
}
