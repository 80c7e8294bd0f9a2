/*
 * Lists and creates central unit implementations by reflection. GetZentralen returns the names of
 * concrete classes under Shared.Zentralen that implement IZentrale, with the namespace prefix
 * removed. CreateZentrale takes such a name from a record's "Zentrale" text field, resolves the
 * type and calls its public static Create(Record). It checks that the result is non-null and
 * implements IZentrale.
 */
using System.Reflection;

using Shared.Database;

namespace Shared.Zentralen
{
    public static class ZentraleFactory
    {
        private static readonly string Namespace = "Shared.Zentralen";

        public static List<string> GetZentralen()
        {
            List<string> list = new();
            var moduleClasses = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Types that loaded from a partly failing assembly are still considered.
                        return ex.Types.Where(t => t != null);
                    }
                })
                .Where(t =>
                    t != null &&
                    t.IsClass &&
                    !t.IsAbstract &&
                    t.Namespace != null &&
                    t.Namespace.StartsWith(Namespace, StringComparison.Ordinal) &&
                    typeof(IZentrale).IsAssignableFrom(t));

            foreach (var moduleClass in moduleClasses)
            {
                // Example: "Shared.Zentralen.Foo" is listed as "Foo", the form CreateZentrale
                // expects in the record.
                list.Add(moduleClass.FullName.Replace(Namespace + ".", ""));
            }

            return list.OrderBy(x => x).ToList();
        }



        public static IZentrale CreateZentrale(Record record)
        {
            // Type.GetType with a namespace-qualified name and no assembly name looks only in the
            // calling assembly and the core library; a record value "Foo" resolves
            // "Shared.Zentralen.Foo".
            Type type = Type.GetType(Namespace + "." + record.GetTextValue("Zentrale"));
            if (type == null)
                throw new ArgumentException(
                    $"Typ '{record.GetTextValue("Zentrale")}' konnte nicht gefunden werden.",
                    record.GetTextValue("Zentrale"));

            // Needs a method whose single parameter is exactly Record; instance methods or other
            // overloads are not matched.
            MethodInfo createMethod = type.GetMethod(
                "Create",
                BindingFlags.Public | BindingFlags.Static,
                null,
                new[] { typeof(Record) },
                null);

            if (createMethod == null)
                throw new InvalidOperationException(
                    $"Typ '{record.GetTextValue("Zentrale")}' besitzt keine öffentliche statische Create(Record)-Methode.");

            // Exceptions thrown inside Create reach the caller wrapped in
            // TargetInvocationException.
            object result = createMethod.Invoke(null, new object[] { record });
            if (result == null)
                throw new InvalidOperationException(
                    $"Create(...) von '{record.GetTextValue("Zentrale")}' hat null zurückgegeben.");

            if (result is not IZentrale zentrale)
                throw new InvalidCastException(
                    $"Instanz von '{record.GetTextValue("Zentrale")}' implementiert IZentraleBase nicht.");

            return zentrale;
        }

    }
}
