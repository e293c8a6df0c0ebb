/*
 * SQL Server stand-in (a test double, not SQL Server) for the library's tests and example. It
 * listens on 127.0.0.1 at the port given as its first argument, else in SQLSERVER_STANDIN_PORT,
 * else 14330, speaks the part of TDS 7.4 that SqlClient uses for the library's calls (no
 * encryption, any login accepted) and hands the data work to one SQLite database, kept in memory
 * for the stand-in's lifetime and shared by all its connections.
 */
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        var port = int.Parse(args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330");
        var engine = new Engine();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");

        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>
/// One client connection, served on its own thread: it reads request messages and answers each
/// with one tabular-result message.
/// </summary>
sealed class Session
{
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly Engine _engine;
    private int _packetSize = 4096;

    public Session(TcpClient client, Engine engine)
    {
        _client = client;
        _stream = client.GetStream();
        _engine = engine;
    }

    public bool FmtOnly { get; set; }

    public bool InTransaction { get; set; }

    /// <summary>The table named by the last INSERT BULK statement, which the bulk load that follows fills.</summary>
    public string BulkTable { get; set; }

    public void Run()
    {
        try
        {
            while (ReadMessage(out var type, out var body))
            {
                var writer = new TdsWriter();
                Handle(type, body, writer);
                Send(writer.ToArray());
            }
        }
        catch (Exception e)
        {
            // A request that the stand-in cannot read ends this connection only.
            if (e is not IOException)
            {
                Console.Error.WriteLine(e);
            }
        }
        finally
        {
            _engine.EndSession(this);
            _client.Close();
        }
    }

    private void Handle(int type, byte[] body, TdsWriter writer)
    {
        var reader = new TdsReader(body);
        switch (type)
        {
            case 0x12:
                // PRELOGIN: version 15.0, encryption not supported, no instance, no MARS.
                writer.Raw(new byte[]
                {
                    0x00, 0x00, 0x15, 0x00, 0x06, 0x01, 0x00, 0x1B, 0x00, 0x01, 0x02, 0x00, 0x1C, 0x00, 0x01,
                    0x04, 0x00, 0x1D, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x00, 0x01, 0x00, 0x00, 0x02, 0x00, 0x00
                });
                break;
            case 0x10:
                // LOGIN7: any login is accepted; the packet size and database are taken from it.
                _packetSize = BitConverter.ToInt32(body, 8);
                var database = System.Text.Encoding.Unicode.GetString(body, BitConverter.ToUInt16(body, 68), BitConverter.ToUInt16(body, 70) * 2);
                writer.LoginAck(database.Length > 0 ? database : "master", _packetSize);
                break;
            case 0x01:
                reader.SkipAllHeaders();
                _engine.Batch(this, reader.Rest(), new Dictionary<string, object>(), writer, false);
                break;
            case 0x03:
                Rpc(reader, writer);
                break;
            case 0x0E:
                reader.SkipAllHeaders();
                _engine.Transaction(this, reader.U16(), writer);
                break;
            case 0x07:
                BulkLoad(reader, writer);
                break;
            case 0x06:
                // Attention: nothing runs in the background, so it is acknowledged at once.
                writer.Done(0xFD, 0x20, 0, 0);
                break;
            default:
                writer.Error(50000, $"The stand-in does not handle TDS messages of type {type}.");
                writer.Done(0xFD, 0x02, 0, 0);
                break;
        }
    }

    /// <summary>Only sp_executesql is served: its statement, its declarations, then the named values.</summary>
    private void Rpc(TdsReader reader, TdsWriter writer)
    {
        reader.SkipAllHeaders();
        var nameLength = reader.U16();
        var procedure = nameLength == 0xFFFF ? reader.U16().ToString() : reader.Unicode(nameLength);
        reader.Skip(2);
        if (procedure != "10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            writer.Error(2812, $"Could not find stored procedure '{procedure}'.");
            writer.Done(0xFE, 0x02, 0, 0);
            return;
        }

        string sql = null;
        var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; reader.More; index++)
        {
            var name = reader.Unicode(reader.U8());
            reader.Skip(1);
            var value = reader.Value(reader.TypeInfo());
            if (index == 0)
            {
                sql = (string)value;
            }
            else if (index > 1)
            {
                arguments[name.ToLowerInvariant()] = value;
            }
        }

        _engine.Batch(this, sql, arguments, writer, true);
    }

    /// <summary>A bulk load: column metadata, then ROW tokens, then DONE.</summary>
    private void BulkLoad(TdsReader reader, TdsWriter writer)
    {
        reader.U8();
        var columns = new List<(string Name, TypeInfo Type)>();
        for (var count = reader.U16(); columns.Count < count;)
        {
            reader.Skip(6);
            var type = reader.TypeInfo();
            columns.Add((reader.Unicode(reader.U8()), type));
        }

        var rows = new List<object[]>();
        while (reader.More && reader.U8() == 0xD1)
        {
            rows.Add(columns.Select(column => reader.Value(column.Type)).ToArray());
        }

        _engine.BulkInsert(this, columns.Select(column => column.Name).ToList(), rows, writer);
    }

    private bool ReadMessage(out int type, out byte[] body)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (_stream.ReadAtLeast(header, 8, false) < 8)
            {
                body = null;
                return false;
            }
            type = header[0];
            var packet = new byte[(header[2] << 8 | header[3]) - 8];
            _stream.ReadExactly(packet);
            message.Write(packet);
        }
        while ((header[1] & 0x01) == 0);

        body = message.ToArray();
        return true;
    }

    private void Send(byte[] message)
    {
        var chunk = _packetSize - 8;
        var packetId = 1;
        for (var offset = 0; offset == 0 || offset < message.Length; offset += chunk)
        {
            var length = Math.Min(chunk, message.Length - offset);
            var last = offset + length >= message.Length;
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = (byte)packetId++;
            Array.Copy(message, offset, packet, 8, length);
            _stream.Write(packet);
        }
    }
}
