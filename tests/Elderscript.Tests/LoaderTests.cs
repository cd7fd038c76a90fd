/*
 * Checks the built assembly outside the test host. One test runs a lone copy under mono in a fresh
 * temporary folder that holds an empty Loader.swf, and counts it as started if it is still running
 * after five seconds. The other calls Costura.AssemblyLoader.ResolveAssembly by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ElderscriptTests
{
    public class LoaderTests
    {
        /// <summary>
        /// Without the embedded Flash control and the attached loader, Mono fails to load the
        /// form's type and the process ends at once.
        /// </summary>
        [Fact]
        public void ExeStartsAloneWithLoaderSwfBesideIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "Elderscript.exe");
            File.Copy(typeof(Elderscript.Elderscript).Assembly.Location, exe);
            File.WriteAllText(Path.Combine(folder, "Loader.swf"), "");

            // The path is quoted so a folder containing spaces stays one argument. With
            // UseShellExecute false, mono is started directly.
            using (var mono = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
            {
                bool exited = mono.WaitForExit(5000);
                // Still running means the form came up; it is killed so the test run does not wait
                // on it.
                if (!exited)
                    mono.Kill();
                Assert.False(exited);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ResolveTakesALoadedAssemblyAndReturnsNullForAnUnknownName()
        {
            var resolve = typeof(Elderscript.Elderscript).Assembly.GetType("Costura.AssemblyLoader").GetMethod("ResolveAssembly");
            Func<string, object> Resolve = name => resolve.Invoke(null, new object[] { null, new ResolveEventArgs(name) });

            // The loaded xunit.core assembly is expected back even though this name differs in
            // case and version.
            Assert.Same(typeof(FactAttribute).Assembly, Resolve("XUNIT.CORE, Version=9.9.9.9"));
            Assert.Null(Resolve("NoSuchAssembly"));
        }
    }
}
