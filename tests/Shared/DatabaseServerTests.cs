/*
 * Checks that once the database is initialised on the "InMemoryFilesystem.Client" driver, a server
 * on a loopback port serves the record calls and works on the same folder the Filesystem driver
 * wrote. StartServer finds a free port, writes the driver, IP and port into the settings and
 * initialises the database again, which starts the server. Send talks to that server over raw TCP,
 * sending one CRLF-terminated "###"-separated command and reading one answer line at a time. The
 * "Database" collection keeps these tests from running at the same time as the other tests that
 * use the static settings.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Shared.Database.Driver.InMemoryFilesystem;
using Shared.Settings;
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;

namespace Tests.Shared
{
    [Collection("Database")]
    public class DatabaseServerTests
    {
        [Fact]
        public async Task DriverCallsGoThroughTheServerItsProgramStarted()
        {
            using var db = new TestDatabase();
            // Written by the Filesystem driver, indented, before the server is chosen.
            await Db.SaveRecord(new Record("Historie") { ParentId = "7" }.SetValue("Text", "a\r\nb"));
            // Parent "17" gives the key "17_1", which ends in "7_1", so the single result asserted
            // below shows that only the exact parent "7" is matched.
            await Db.SaveRecord(new Record("Historie") { ParentId = "17" }.SetValue("Text", "c"));

            int port = await StartServer(db);
            string lockFile = Path.Combine(db.Folder, "Test", "lockfile");
            // The server leaves a lock file in the instance folder, and its last line is the port
            // it listens on.
            Assert.EndsWith("\n" + port, File.ReadAllText(lockFile));

            // The text holds CRLF, the protocol's own line end, and still comes back whole from a
            // record the Filesystem driver wrote.
            Assert.Equal("a\r\nb", (await Db.LoadRecord("Historie", "7_1")).GetTextValue("Text"));
            Assert.Equal("7_1", Assert.Single(await Db.LoadRecordsForParent("Historie", "7")).Key);

            var lok = new Record("Lok").SetValue("Name", "218 001");
            await Db.SaveRecord(lok);
            // No Lok exists yet, so the first one saved gets id "1".
            Assert.Equal("1", lok.Id);
            Assert.Equal("218 001", (await Db.LoadRecord("Lok", "1")).GetTextValue("Name"));
            // The server stores the record as a file under the instance folder, just as the
            // Filesystem driver does.
            Assert.True(File.Exists(Path.Combine(db.Folder, "Test", "Lok", "1")));
            Assert.Equal(new[] { "Historie", "Lok" }, await Db.GetTypes());
            await Db.DeleteRecord(lok);
            Assert.False(await Db.RecordExists("Lok", "1"));
            // With the third argument true, a missing record gives null.
            Assert.Null(await Db.LoadRecord("Lok", "1", true));
            await Db.SetVersion(new Version(1, 2, 3));
            Assert.Equal(new Version(1, 2, 3), await Db.GetVersion());
            // The server's ERROR answer is thrown by the client.
            await Assert.ThrowsAnyAsync<Exception>(() => Db.DeleteRecord("Lok", ".."));

            // Shutting down removes the lock file again.
            await db.Database.Shutdown(db);
            Assert.False(File.Exists(lockFile));
        }

        [Fact]
        public async Task WritesFromSeveralConnectionsAreAllListedWhileAnotherLists()
        {
            using var db = new TestDatabase();
            int port = await StartServer(db);

            // Three connections each write 100 Lok records with the keys 1_1 to 3_100, while a
            // fourth connection asks for the listing 300 times.
            var connections = Enumerable.Range(1, 3)
                .Select(w => Send(port, Enumerable.Range(1, 100).Select(i => $"WriteRecord###Lok###{w}_{i}###{{}}")))
                .Append(Send(port, Enumerable.Repeat("LoadRecords###Lok", 300)));
            Assert.All((await Task.WhenAll(connections)).SelectMany(a => a), a => Assert.False(a.StartsWith("ERROR"), a));

            string listing = Assert.Single(await Send(port, new[] { "LoadRecords###Lok" }));
            // 3 × 100 distinct keys give 300 entries in the JSON listing.
            Assert.Equal(300, JsonSerializer.Deserialize<Dictionary<string, string>>(listing).Count);
        }

        [Fact]
        public async Task TextWithTheSeparatorOrACharacterCutBetweenTwoReadsIsStoredWhole()
        {
            using var db = new TestDatabase();
            int port = await StartServer(db);
            // The value "a###b" holds the separator; the GetRecord answer below shows that
            // everything after the key is kept as the text.
            Assert.Equal("OK", Assert.Single(await Send(port, new[] { "WriteRecord###Lok###1###a###b" })));

            using var connection = new TcpClient();
            await connection.ConnectAsync(IPAddress.Loopback, port);
            var stream = connection.GetStream();
            byte[] befehl = Encoding.UTF8.GetBytes("WriteRecord###Lok###2###ä\r\n");
            // "ä" is two bytes in UTF-8, and 0xC3 is the first of them, so the first write ends in
            // the middle of the character.
            int schnitt = Array.IndexOf(befehl, (byte)0xC3) + 1;
            await stream.WriteAsync(befehl.AsMemory(0, schnitt));
            // The pause lets the server read the two halves separately, so the decoding has to
            // carry the cut character over to the next read.
            await Task.Delay(200);
            await stream.WriteAsync(befehl.AsMemory(schnitt));
            Assert.Equal("OK", await new StreamReader(stream).ReadLineAsync());

            Assert.Equal(new[] { "a###b", "ä" }, await Send(port, new[] { "GetRecord###Lok###1", "GetRecord###Lok###2" }));
        }

        /// <summary>
        /// Initialises the database on the server driver, which starts the server on a free port of 127.0.0.1.
        /// </summary>
        private static async Task<int> StartServer(TestDatabase db)
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            IniParser.SetValue("DatabaseDriver", "InMemoryFilesystem.Client");
            IniParser.SetValue(Client.SettingsIP, IPAddress.Loopback);
            IniParser.SetValue(Client.SettingsPort, port);
            // Initialize reads the driver, IP and port set above.
            await db.Database.Initialize(db);
            return port;
        }

        /// <summary>
        /// Sends the commands one after another over one connection, as a program does, and gives the answers.
        /// </summary>
        private static async Task<List<string>> Send(int port, IEnumerable<string> commands)
        {
            using var connection = new TcpClient();
            await connection.ConnectAsync(IPAddress.Loopback, port);
            var reader = new StreamReader(connection.GetStream());
            // AutoFlush sends each command at once, and NewLine makes each one end in CRLF.
            var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var answers = new List<string>();
            foreach (string command in commands)
            {
                await writer.WriteLineAsync(command);
                // Each command waits for its answer line before the next one is sent.
                answers.Add(await reader.ReadLineAsync());
            }

            return answers;
        }
    }
}
