using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Shared.Zentralen;

namespace Shared.Decoder
{
    public class Tool
    {
        // Basis-Namespace der Decoder-Klassen

        private static readonly string DecoderNamespacePrefix = "Shared.Decoder";

        /// <summary>
        /// Erzeugt den Anzeigenamen aus dem voll qualifizierten Klassennamen,
        /// z.B. "Shared.Decoder.Zimo.MX645" -> "Zimo.MX645".
        /// </summary>
        public static string GetDecoderName(string className)
        {
            return className.Replace(DecoderNamespacePrefix + ".", "");
        }

        private static string GetName(Type _class)
        {
            return _class.FullName.Replace(DecoderNamespacePrefix + ".", "");
        }

        /// <summary>
        /// Picks a template only from CV 8. CV 7 is read and logged but does not affect the result.
        /// Unknown manufacturers return null.
        /// </summary>
        public static async Task<string> GetTemplateName(IZentrale zentrale)
        {
            // CV 7 - Versionsnummer
            var cv7 = await zentrale.ReadCV(7);
            // CV 8 - Herstellernummer
            var cv8 = await zentrale.ReadCV(8);

            /**
             * Liste:
             * 
             * CV8   | CV7     | Decoder
             *-----------------------
             * 85    | beliebig | Uhlenbrock
             * 97    | 10       | ESU 2000 Serie
             * 97    | 42       | ESU 2017 Serie
             * 97    | 43       | ESU 2018 Serie
             * 109   | beliebig | MTC-Decoder (Lenz)
             * 131   | 22       | Atlas N-Decoder
             * 131   | 25       | Atlas 3-Decoder
             * 145   | beliebig | ZIMO
             * 151   | beliebig | ESU LokSound V4.0 / V5.0
             * 162   | 138      | TsuDeco TsuDos TD003 Funktionsdekoder
             */

            Console.WriteLine($"CV7: {cv7.Value} | CV8: {cv8.Value}");

            switch (cv8.Value)
            {
                // The returned name has the namespace prefix removed, e.g. "Uhlenbrock.Default",
                // so it can be passed back to GetDecoderInstance.
                case 85:
                    return GetName(typeof(Uhlenbrock.Default));
                case 97:
                    return GetName(typeof(Default.DefaultLongAddress));
                case 109:
                    return GetName(typeof(Default.DefaultLongAddress));
                case 131:
                    return GetName(typeof(Default.DefaultLongAddress));
                case 145:
                    return GetName(typeof(Default.DefaultLongAddress));
                case 151:
                    return GetName(typeof(ESU.LokSound5));
                case 162:
                    return GetName(typeof(Default.DefaultLongAddress));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Holt alle kompilierten Decoder der Anwendung über Reflection
        /// und gibt die Liste der Decoder zurück.
        /// </summary>
        public static List<string> GetDecoderList()
        {
            var decoderList = new List<string>();

            // Durch alle geladenen Assemblies iterieren
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    // If an assembly cannot be fully loaded, the types that did load are still
                    // used instead of dropping the whole assembly.
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e)
                    {
                        // Manche Typen können nicht geladen werden
                        return e.Types.Where(t => t != null);
                    }
                })
                .Where(t => t != null &&
                             t.IsClass &&
                             !t.IsAbstract &&
                             t.Namespace != null &&
                             t.Namespace.StartsWith(DecoderNamespacePrefix, StringComparison.Ordinal)
                             && typeof(DecoderInterface).IsAssignableFrom(t)
                ))
            {
                // Name im gewünschten Format erzeugen
                decoderList.Add(GetDecoderName(type.FullName));
            }

            // Sortieren der Liste
            return decoderList.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Creates one instance of each listed decoder. Entries are null if the type is found in
        /// another assembly than the executing one.
        /// </summary>
        public static Dictionary<string, DecoderInterface> GetDecoderDictionary() {
            Dictionary<string, DecoderInterface> ret = new Dictionary<string, DecoderInterface>();

            foreach(string decoderName in Tool.GetDecoderList()) {
                ret[decoderName] = Tool.GetDecoderInstance(decoderName);
            }

            return ret;
        }

        /// <summary>
        /// Erstellt eine Instanz des angegebenen Decoders (oder null, falls nicht gefunden).
        /// </summary>
        /// <param name="decoderName">Name im Format 'Zimo.MX645' o.ä.</param>
        /// <returns>Instanz des Decoders, falls vorhanden; sonst null.</returns>
        public static DecoderInterface GetDecoderInstance(string decoderName)
        {
            // Only searches the executing assembly, while GetDecoderList scans all loaded
            // assemblies. A type without a parameterless constructor throws here.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string fullClassName = $"{DecoderNamespacePrefix}.{decoderName}";
            Type decoderType = assembly.GetType(fullClassName);
            if (decoderType == null)
                return null;
            return (DecoderInterface)Activator.CreateInstance(decoderType);
        }
    }
}
