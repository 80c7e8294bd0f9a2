// Stand-in for the EAN lookup web services that Lager's EAN providers (Seyfried, Elriwa, EAN-Search) ask: an HTTP
// server that answers GET <any path>?ean=<EAN> (or .../<EAN>) from its own table, as JSON:
// 200 [{"ean":"...","name":"..."}] when the EAN is in the table, else 404 [{"error":"Barcode not found"}].
//   EANService [prefix, default http://127.0.0.1:5080/] [table, default ean-tabelle.txt beside it: lines "EAN;name"]
// Point the Lager settings at it, e.g. EANSeyfried=http://127.0.0.1:5080/seyfried?ean={ean}
using System.Net;
using System.Text;
using System.Text.Json;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
string table = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "ean-tabelle.txt");
using var listener = EANService.Server.Start(prefix, EANService.Server.LoadTable(table));
Console.WriteLine("EAN-Dienst an " + prefix + " - Return beendet");
Console.ReadLine();

namespace EANService
{
    public static class Server
    {
        public static Dictionary<string, string> LoadTable(string file)
        {
            return File.ReadAllLines(file, Encoding.UTF8)
                .Where(line => line.Contains(';') && !line.StartsWith('#'))
                .ToDictionary(line => line[..line.IndexOf(';')].Trim(), line => line[(line.IndexOf(';') + 1)..].Trim());
        }

        public static HttpListener Start(string prefix, IReadOnlyDictionary<string, string> table)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        break;
                    }
                    Answer(context, table);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, IReadOnlyDictionary<string, string> table)
        {
            string ean = context.Request.QueryString["ean"] ?? context.Request.Url!.Segments.Last().Trim('/');
            object answer = table.TryGetValue(ean, out var name)
                ? new[] { new { ean, name } }
                : new[] { new { error = "Barcode not found" } };
            context.Response.StatusCode = name != null ? 200 : 404;
            context.Response.ContentType = "application/json; charset=utf-8";
            byte[] body = JsonSerializer.SerializeToUtf8Bytes(answer);
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }
}
