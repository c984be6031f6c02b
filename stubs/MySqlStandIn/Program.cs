// The MySQL server's stand-in: MariaDB stands in for MySQL, behind this pass-through. It copies
// the MySQL protocol both ways untouched, but for one statement: MySql.EntityFrameworkCore takes
// its migration lock with GET_LOCK('__EFMigrationsLock',-1), which MySQL answers by waiting without
// limit and MariaDB answers with NULL, and whose result the provider reads as a BIGINT where MariaDB
// gives an INT. That call is rewritten to wait a year and to give a BIGINT.
//
// Usage: MySqlStandIn <listen port> <MariaDB port>; both on 127.0.0.1.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

int listenPort = int.Parse(args[0]);
int serverPort = int.Parse(args[1]);

var listener = new TcpListener(IPAddress.Loopback, listenPort);
listener.Start();
Console.WriteLine($"MySQL stand-in on 127.0.0.1:{listenPort}, passing to MariaDB on 127.0.0.1:{serverPort}");

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => PassThrough(client, serverPort));
}

static async Task PassThrough(TcpClient client, int serverPort)
{
    using (client)
    using (var server = new TcpClient())
    {
        try
        {
            await server.ConnectAsync(IPAddress.Loopback, serverPort);
            client.NoDelay = server.NoDelay = true;
            Task toServer = CopyCommands(client.GetStream(), server.GetStream());
            Task toClient = server.GetStream().CopyToAsync(client.GetStream());
            await Task.WhenAny(toServer, toClient);
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
        }
    }
}

// Copies the client's packets to the server; each packet is a 3-byte little-endian payload length,
// a sequence number and the payload. A query (payload byte 0x03, then the SQL text) that takes the
// migration lock is rewritten.
static async Task CopyCommands(Stream client, Stream server)
{
    var header = new byte[4];
    while (await ReadExactly(client, header))
    {
        int length = header[0] | header[1] << 8 | header[2] << 16;
        var payload = new byte[length];
        if (!await ReadExactly(client, payload))
        {
            return;
        }

        if (length > 0 && payload[0] == 0x03)
        {
            string sql = Encoding.UTF8.GetString(payload, 1, length - 1);
            string rewritten = MigrationLock().Replace(sql, "GET_LOCK('__EFMigrationsLock',31536000) + 10000000000 - 10000000000");
            if (rewritten != sql)
            {
                payload = [0x03, .. Encoding.UTF8.GetBytes(rewritten)];
                header[0] = (byte)payload.Length;
                header[1] = (byte)(payload.Length >> 8);
                header[2] = (byte)(payload.Length >> 16);
            }
        }

        await server.WriteAsync(header);
        await server.WriteAsync(payload);
    }
}

static async Task<bool> ReadExactly(Stream stream, byte[] buffer)
{
    try
    {
        await stream.ReadExactlyAsync(buffer);
        return true;
    }
    catch (EndOfStreamException)
    {
        return false;
    }
}

partial class Program
{
    [GeneratedRegex(@"GET_LOCK\('__EFMigrationsLock',\s*-1\)")]
    private static partial Regex MigrationLock();
}
