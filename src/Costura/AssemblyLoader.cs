/*
 * Resolves assemblies that the runtime cannot find on its own by loading them from resources
 * embedded in the executing assembly. Attach runs as the module initializer and hooks
 * ResolveAssembly to the AppDomain's AssemblyResolve event. Each request first checks a negative
 * cache, then the assemblies already loaded in the domain, then a table that maps a lookup key to
 * a resource name. Resources ending in ".compressed" are inflated with Deflate before
 * Assembly.Load. The name tables are filled by the static constructor and only read afterwards,
 * while the negative cache is shared across threads behind a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    /// <summary>
    ///   This class will make sure that all assemblies stored as resources are loaded into the current application domain.
    /// </summary>
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache only; the name tables need no lock because nothing writes them after
        /// the static constructor.
        /// </summary>
        private static readonly object nullCacheLock = new object();
        /// <summary>
        /// Holds full display names that already failed to resolve, so repeated requests return
        /// null at once instead of rescanning and re-reading resources; only the key matters, the
        /// bool value is never read.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keys are the lookup keys built in ReadFromEmbeddedResources (lowercase simple name,
        /// prefixed with the culture name when there is one), values are manifest resource names.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as assemblyNames; an entry here makes the loader pass debug symbols along with
        /// the assembly bytes.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        /// <summary>
        /// 0 until Attach runs, then 1; an int so that Interlocked.Exchange can flip it atomically.
        /// </summary>
        private static int isAttached;

        static AssemblyLoader()
        {
            assemblyNames.Add("axinterop.shockwaveflashobjects", "costura.axinterop.shockwaveflashobjects.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("interop.shockwaveflashobjects", "costura.interop.shockwaveflashobjects.dll.compressed");
            assemblyNames.Add("stdole", "costura.stdole.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
        }

        /// <summary>
        ///   Locates an assembly by the name of the requested assembly.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                    return null;
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            
			var assembly = ReadExistingAssembly(requestedAssemblyName);
            if(assembly != null)
            {
                return assembly;
            }

			// Only reached when no loaded assembly matches both name and culture.
			assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if(assembly == null)
            {
                lock (nullCacheLock) {
                    // The key is the full name, so a request for another version or public key
                    // token of the same simple name is tried again.
                    nullCache[e.Name] = true;
                }

                if((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    return Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Maps a null culture to "", which equals the Name of the invariant culture, so a neutral
        /// request matches an assembly with no culture either way.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
                return "";
            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            // Reads up to 81920 bytes at a time; the loop ends only when Read returns 0, so short
            // reads are handled.
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                destination.Write(buffer, 0, read);
        }

        private static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            // Only the suffix decides; every entry in the tables ends in ".compressed".
            if (fullName.EndsWith(".compressed"))
            {
                using (var resourceStream = currentAssembly.GetManifestResourceStream(fullName))
                using (var compressionStream = new DeflateStream(resourceStream, CompressionMode.Decompress))
                {
                    // The MemoryStream outlives the using block and belongs to the caller, while
                    // the resource and Deflate streams are closed on return.
                    var assemblyData = new MemoryStream();
                    CopyTo(compressionStream, assemblyData);
                    // Rewinds after copying; otherwise the caller would start reading at the end
                    // and get nothing.
                    assemblyData.Position = 0;
                    return assemblyData;
                }
            }

            // Returns null when no resource has that name.
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            // A key missing from the table yields null, which callers treat as having no embedded
            // copy.
            if (!resourceNames.TryGetValue(name, out resourceName))
                return null;

            return LoadStream(resourceName);
        }

        private static byte[] ReadStream(Stream stream)
        {
            // Sizes the array from Length, which works because LoadStream returns a seekable
            // MemoryStream for compressed entries.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the table key: "Costura" with neutral culture gives "costura"; a satellite
            // "Foo" for culture fr-FR gives "fr-FR.foo", the culture part keeping its case.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                    return null;

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional: only "costura" has a pdb entry, so "stdole", for example,
            // loads from its bytes alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Runs as the module's initializer, before any type of the program is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Attach()
        {
            // Exchange returns the old value, so only the first caller sees 0 and subscribes;
            // later calls return without adding the handler twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
                return;

            var currentDomain = AppDomain.CurrentDomain;
            
            
            currentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this attribute; C# 9 makes the method it marks the module's initializer.
    /// </summary>
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
