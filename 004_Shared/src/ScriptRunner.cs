/*
 * Runs an executable and waits for it, throwing when it exits with a nonzero code. If the whole
 * path string is not an existing file, it tries a quoted leading path or a split at the first
 * space to separate arguments embedded in it. The arguments parameter is appended after those.
 * Standard output and error are redirected and read concurrently before the exit is awaited, and
 * their text goes into the exception message on failure.
 */
using System.Diagnostics;
using System.IO;

namespace Shared
{
    public static class ScriptRunner
    {
        public static async Task RunScriptAsync(string scriptPath, string? arguments = null)
        {
            if (string.IsNullOrWhiteSpace(scriptPath))
            {
                throw new ArgumentException("Der Script-Pfad darf nicht leer sein.", nameof(scriptPath));
            }

            string fileName = scriptPath;
            string processArgs = "";
            // Splitting is tried only when the full string is not a file, so an existing path
            // containing spaces is kept whole.
            if (!File.Exists(fileName))
            {
                if (fileName.StartsWith("\""))
                {
                    // Example: for "\"a b.exe\" -v" the closing quote is at index 8, the candidate
                    // is "a b.exe", and the arguments become "-v".
                    int end = fileName.IndexOf('"', 1);
                    if (end > 0)
                    {
                        string candidate = fileName.Substring(1, end - 1);
                        if (File.Exists(candidate))
                        {
                            fileName = candidate;
                            // The unquoted path length plus its two quotes is compared with the
                            // total length; when nothing follows the closing quote the arguments
                            // stay empty.
                            processArgs = fileName.Length + 2 < scriptPath.Length
            ? scriptPath[(end + 1)..].Trim()
            : "";
                        }
                    }
                }
                else
                {
                    // Splits only at the first space: "run.exe -a -b" gives file "run.exe" and
                    // arguments "-a -b"; an unquoted path containing spaces fails the existence
                    // check below.
                    string[] parts = fileName.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1 && File.Exists(parts[0]))
                    {
                        fileName = parts[0];
                        processArgs = parts[1];
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(arguments))
            {
                processArgs = string.IsNullOrWhiteSpace(processArgs)
                    ? arguments
                    : $"{processArgs} {arguments}";
            }

            // Reached by every branch; if no reading of scriptPath named a file, this throws.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Die angegebene Datei wurde nicht gefunden: " + fileName);
            }

            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = processArgs,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = psi })
            {
                process.Start();

                // Both streams are drained at once; reading one to the end first could stall while
                // the child blocks on a full buffer of the other.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                await Task.WhenAll(outputTask, errorTask);

                string output = outputTask.Result;
                string error = errorTask.Result;

                // Waits for exit after both streams close so ExitCode is available.
                await process.WaitForExitAsync();
                if (!string.IsNullOrWhiteSpace(output))
                    Debug("[OUTPUT] " + output);

                if (!string.IsNullOrWhiteSpace(error))
                    Debug("[ERROR] " + error);

                Debug($"[ExitCode] {process.ExitCode}");

                if (process.ExitCode != 0)
                {
                    string exMsg = $"Prozess beendet mit ExitCode {process.ExitCode}";
                    // The message prefers the error stream text, then standard output, so the
                    // caller sees the child's own diagnostic.
                    if (!string.IsNullOrWhiteSpace(error))
                        exMsg += ": " + error;
                    else if (!string.IsNullOrWhiteSpace(output))
                        exMsg += ": " + output;

                    Debug("[EXCEPTION WIRD GEWORFEN] " + exMsg);
                    throw new Exception(exMsg);
                }
                else
                {
                    Debug("[ERFOLG] Prozess erfolgreich beendet");
                }
            }
        }

        private static void Debug(string line)
        {
        }
    }
}
