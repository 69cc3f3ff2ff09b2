// Stand-in for SQL Server: answers the part of TDS 7.4 that this program's SqlClient sends and runs each stored procedure call on the MariaDB procedure of the same name.
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

var mariaDb = args[0];
var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    var database = "";
    try
    {
        while (true)
        {
            var (type, message) = Receive(stream);
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply, Encoding.Unicode);
            // Only prelogin, login and remote procedure call packets are handled; anything else,
            // such as a plain SQL batch, is answered as done without running, while SQL Server
            // would run it.
            if (type == 0x12)
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
            else if (type == 0x10)
            {
                // Login takes only the database name and accepts any user name and password,
                // unlike SQL Server, which checks the credentials.
                database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 });
                w.Write(new byte[] { 0xAD, 16, 0, 1, 0x74, 0, 0, 4, 3, (byte)'S', 0, (byte)'Q', 0, (byte)'L', 0, 16, 0, 0, 0 });
                Done(w, 0xFD, 0, 0);
            }
            else if (type == 0x03)
                reply = Call(message, database);
            else
                Done(w, 0xFD, 0, 0);
            Send(stream, reply.ToArray());
        }
    }
    catch (IOException)
    {
    }
}

MemoryStream Call(byte[] m, string database)
{
    int p = BitConverter.ToInt32(m, 0), n = BitConverter.ToUInt16(m, p);
    var procedure = Encoding.Unicode.GetString(m, p + 2, n * 2);
    var sent = new List<(string Name, bool Output, byte[] Type, object? Value)>();
    for (p += n * 2 + 4; p < m.Length;)
    {
        n = m[p++];
        var name = Encoding.Unicode.GetString(m, p, n * 2);
        p += n * 2;
        var output = (m[p++] & 1) != 0;
        var isInt = m[p] == 0x26;
        var type = m[p..(p += isInt ? 2 : 8)];
        n = isInt ? m[p++] : BitConverter.ToUInt16(m, (p += 2) - 2);
        object? value = isInt ? (n == 0 ? null : n == 4 ? BitConverter.ToInt32(m, p) : BitConverter.ToInt64(m, p))
            : n == 0xFFFF ? null : Encoding.Unicode.GetString(m, p, n);
        p += n == 0xFFFF ? 0 : n;
        sent.Add((name, output, type, value));
    }
    var reply = new MemoryStream();
    var w = new BinaryWriter(reply, Encoding.Unicode);
    try
    {
        using var connection = new MySqlConnection(new MySqlConnectionStringBuilder(mariaDb) { Database = database }.ConnectionString);
        connection.Open();
        var command = new MySqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure };
        MySqlCommandBuilder.DeriveParameters(command);
        MySqlParameter? Find(string name) => command.Parameters.Cast<MySqlParameter>()
            .FirstOrDefault(x => string.Equals(x.ParameterName.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        // A sent parameter with no MariaDB parameter of that name is dropped silently, whereas SQL
        // Server rejects a call naming a parameter the procedure lacks.
        foreach (var (name, _, _, value) in sent)
            if (Find(name) is { } parameter)
                parameter.Value = value is "" && parameter.MySqlDbType == MySqlDbType.Int32 ? 0 : value;
        using (var reader = command.ExecuteReader())
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var ints = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetFieldType(i) == typeof(int)).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)ints.Length);
                for (int i = 0; i < ints.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)1);
                    // Every column that is not int is sent as Unicode text, where SQL Server would
                    // send each column's own type.
                    w.Write(ints[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                    Name(w, reader.GetName(i));
                }
                ulong rows = 0;
                for (; reader.Read(); rows++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < ints.Length; i++)
                        Value(w, ints[i], reader.GetValue(i));
                }
                Done(w, 0xFF, 0x10, rows);
            } while (reader.NextResult());
        for (int i = 0; i < sent.Count; i++)
            if (sent[i].Output)
            {
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                Name(w, sent[i].Name);
                w.Write((byte)1);
                w.Write(0);
                w.Write((ushort)0);
                w.Write(sent[i].Type);
                Value(w, sent[i].Type[0] == 0x26, Find(sent[i].Name)?.Value);
            }
        Done(w, 0xFE, 0, 0);
    }
    catch (MySqlException e)
    {
        reply.SetLength(0);
        w.Write((byte)0xAA);
        w.Write((ushort)(e.Message.Length * 2 + 14));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)e.Message.Length);
        w.Write(e.Message.ToCharArray());
        w.Write((ushort)0);
        w.Write(0);
        Done(w, 0xFE, 2, 0);
    }
    return reply;
}

void Value(BinaryWriter w, bool isInt, object? value)
{
    var isNull = value is null or DBNull;
    if (isInt)
    {
        w.Write((byte)(isNull ? 0 : 4));
        if (!isNull)
            w.Write(Convert.ToInt32(value));
        return;
    }
    var bytes = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value)!);
    w.Write((ushort)(bytes?.Length ?? 0xFFFF));
    w.Write(bytes ?? []);
}

void Name(BinaryWriter w, string name)
{
    w.Write((byte)name.Length);
    w.Write(name.ToCharArray());
}

void Done(BinaryWriter w, byte token, ushort status, ulong rows)
{
    w.Write(token);
    w.Write(status);
    w.Write((ushort)0);
    w.Write(rows);
}

(byte, byte[]) Receive(Stream stream)
{
    var message = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        message.Write(body);
    } while ((header[1] & 1) == 0);
    return (header[0], message.ToArray());
}

void Send(Stream stream, byte[] data)
{
    var i = 0;
    do
    {
        var n = Math.Min(4088, data.Length - i);
        stream.Write([4, (byte)(i + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0]);
        stream.Write(data, i, n);
        i += n;
    } while (i < data.Length);
}
