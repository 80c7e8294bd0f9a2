/*
 * Finds classes by reflection among the assemblies already loaded into the current AppDomain.
 * GetModules collects concrete classes under a namespace prefix that implement an interface,
 * matched by simple or full name, and returns their names with the prefix stripped.
 * GetModuleInstance takes such a name with the same prefix and resolves it back to a Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shared
{
    public static class ModuleHelper
    {
        public static List<string> GetModules(string interfaceName, string namespacePrefix)
        {
            var moduleClasses = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // An assembly that loads only partly still contributes the types that did
                        // load. A nested type of a type that did not load throws on reading its
                        // namespace, so only top-level types count.
                        return ex.Types.Where(t => t != null && (t.Attributes & TypeAttributes.VisibilityMask) <= TypeAttributes.Public);
                    }
                })
                .Where(t =>
                    t != null &&
                    t.IsClass &&
                    !t.IsAbstract &&
                    t.Namespace != null &&
                    t.Namespace.StartsWith(namespacePrefix, StringComparison.Ordinal) &&
                    t.GetInterfaces().Any(i => i.Name == interfaceName || i.FullName == interfaceName));

            List<string> list = new();
            foreach (var moduleClass in moduleClasses)
            {
                // Example: prefix "Shared.Zentralen" turns "Shared.Zentralen.Foo.Bar" into
                // "Foo.Bar"; Replace removes the text wherever it occurs, not only at the start.
                list.Add(moduleClass.FullName.Replace(namespacePrefix + ".", ""));
            }

            // Sorted with the default string comparer so callers get a stable order regardless of
            // assembly load order.
            return list.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Returns the Type, not an object; the first assembly in load order that defines the name
        /// wins, and when none does it prints to the console and returns null.
        /// </summary>
        public static Type GetModuleInstance(string namespacePrefix, string module)
        {
            var fullClassName = namespacePrefix + "." + module;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            Type type = null;
            foreach (var asm in assemblies)
            {
                type = asm.GetType(fullClassName);
                if (type != null)
                    break;
            }

            if (type == null)
            {
                Console.WriteLine("Class " + fullClassName + " not found!");
                return null;
            }

            return type;
        }
    }
}
