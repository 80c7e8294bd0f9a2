// Stand-in for the label generator program that Shared's print queue (Printservice.Dialog) starts as
//   LabelGenerator -p <printer> -t <template.lbx> -c <copies> -v <key=value> ...
// No printer is driven: each job is appended as one JSON line to Etiketten.txt beside the program, so a print
// can be checked here. Unknown or incomplete arguments end with exit code 2 and a message on stderr, which the
// print queue shows as the job's error.
using System.Text.Json;

string printer = null, template = null;
int copies = 1;
var values = new Dictionary<string, string>();
for (int i = 0; i < args.Length; i += 2)
{
    string value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "-p": printer = value; break;
        case "-t": template = value; break;
        case "-c" when int.TryParse(value, out copies) && copies > 0: break;
        case "-v" when value != null && value.Contains('='):
            values[value[..value.IndexOf('=')]] = value[(value.IndexOf('=') + 1)..];
            break;
        default:
            Console.Error.WriteLine("Unbekanntes Argument: " + string.Join(" ", args));
            return 2;
    }
}
if (string.IsNullOrEmpty(template))
{
    Console.Error.WriteLine("Keine Vorlage (-t) angegeben");
    return 2;
}

string line = JsonSerializer.Serialize(new
{
    Zeit = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
    Drucker = printer ?? "",
    Vorlage = template,
    Kopien = copies,
    Werte = values
}, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Etiketten.txt"), line + Environment.NewLine);
Console.WriteLine($"{copies} x {template} an {printer}");
return 0;
