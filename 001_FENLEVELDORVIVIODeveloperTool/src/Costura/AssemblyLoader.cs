/*
 * Serves assemblies that the runtime cannot find by itself from resources embedded in the
 * executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's AssemblyResolve
 * event at most once. The static constructor first fills assemblyNames and symbolNames, mapping a
 * lower-case simple name to a manifest resource name. For each request, ResolveAssembly checks a
 * cache of names that failed before, then assemblies already loaded, then the embedded resources.
 * It inflates resources ending in ".compressed" with DeflateStream and loads symbols when a symbol
 * entry exists. Names it cannot serve are cached, so repeated requests return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.IO.Compression;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards only nullCache. The two name maps are written solely by the static constructor,
        /// which the runtime completes before any other member runs, so they are read without a
        /// lock.
        /// </summary>
        static readonly object nullCacheLock = new object();
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// The key is the lower-case simple name, prefixed with the culture name and a dot for
        /// culture-specific requests. The value is the manifest resource name passed to LoadStream.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames, but only for entries that ship symbols; a missing
        /// key just means the assembly loads without them.
        /// </summary>
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Holds 0 until Attach first runs, then 1. It is an int rather than a bool so it can go
        /// through Interlocked.Exchange.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Maps a null culture to an empty string, which equals the invariant culture's Name. A
        /// request carrying no culture therefore matches a loaded culture-neutral assembly.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (Equals(culture, null))
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            // Null sends ResolveAssembly on to the embedded resources.
            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            // Loops until Read returns 0 at end of stream, writing only the bytes read on each
            // pass. The 81920-byte buffer is 80 KiB, below the 85,000-byte large-object-heap
            // threshold.
            byte[] buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Returns a stream of the resource's bytes, decompressed when the name ends in
        /// ".compressed"; the caller owns the returned stream.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullname.EndsWith(".compressed"))
            {
                // The using blocks dispose the resource and deflate streams on return, but not
                // memStream, which is handed to the caller.
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // Rewinds after the copy; without this the caller would start reading at the
                    // end and get no bytes.
                    memStream.Position = 0;

                    return memStream;
                }
            }

            // Uncompressed resources are returned as-is. GetManifestResourceStream returns null
            // when no resource has that name.
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        /// <summary>
        /// Returns null when the map has no entry for name. For assemblies this means "not
        /// embedded"; for symbols it means "none".
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the array from stream.Length and fills it with one Read call, so it depends on the
        /// stream reporting its Length.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return data;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key from the lower-cased simple name, with the culture name in
            // front for culture-specific requests. For example, "MyLib.resources" with culture
            // "de" becomes "de.mylib.resources". The culture part is not lower-cased.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = String.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }
            byte[] assemblyData;

            // Without an assembly resource there is nothing to load, so null is returned and
            // ResolveAssembly caches the miss.
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional. If a symbol resource exists, both byte arrays go to
            // Assembly.Load; otherwise the assembly bytes load alone.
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
        /// The AssemblyResolve handler. It returns the assembly to use for e.Name, or null to let
        /// the load fail.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The lock covers only this lookup and is released before the slower loading work
            // below.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            // Parses the display name into its simple name, culture and flags for the lookups
            // below.
            var requestedAssemblyName = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Records the miss so later requests with this exact display name skip the
                    // search.
                    nullCache[e.Name] = true;
                }

                // Equality, not a bit test: the fallback runs only when Retargetable is the only
                // flag set. If that Assembly.Load raises AssemblyResolve again with the same name,
                // the entry cached just above makes the handler return null instead of recursing.
                if (requestedAssemblyName.Flags==AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. A repeated key here would fail type
        /// initialization and make every later use of this class throw TypeInitializationException.
        /// </summary>
        static AssemblyLoader()
        {
            // Keys must be lower-case because ReadFromEmbeddedResources lower-cases the requested
            // name before lookup. Resource names follow "costura.<key>.dll.compressed", except
            // that "reoscripttests" maps to an .exe resource, and only some keys get a .pdb entry.
            assemblyNames.Add("aialib", "costura.aialib.dll.compressed");
            symbolNames.Add("aialib", "costura.aialib.pdb.compressed");
            assemblyNames.Add("antlr3.runtime", "costura.antlr3.runtime.dll.compressed");
            assemblyNames.Add("controlzex", "costura.controlzex.dll.compressed");
            symbolNames.Add("controlzex", "costura.controlzex.pdb.compressed");
            assemblyNames.Add("customradiobutton", "costura.customradiobutton.dll.compressed");
            symbolNames.Add("customradiobutton", "costura.customradiobutton.pdb.compressed");
            assemblyNames.Add("epplus", "costura.epplus.dll.compressed");
            assemblyNames.Add("gembox.document", "costura.gembox.document.dll.compressed");
            assemblyNames.Add("gongsolutions.wpf.dragdrop", "costura.gongsolutions.wpf.dragdrop.dll.compressed");
            symbolNames.Add("gongsolutions.wpf.dragdrop", "costura.gongsolutions.wpf.dragdrop.pdb.compressed");
            assemblyNames.Add("google.api.commonprotos", "costura.google.api.commonprotos.dll.compressed");
            symbolNames.Add("google.api.commonprotos", "costura.google.api.commonprotos.pdb.compressed");
            assemblyNames.Add("google.api.gax", "costura.google.api.gax.dll.compressed");
            symbolNames.Add("google.api.gax", "costura.google.api.gax.pdb.compressed");
            assemblyNames.Add("google.api.gax.grpc", "costura.google.api.gax.grpc.dll.compressed");
            assemblyNames.Add("google.api.gax.grpc.grpccore", "costura.google.api.gax.grpc.grpccore.dll.compressed");
            symbolNames.Add("google.api.gax.grpc.grpccore", "costura.google.api.gax.grpc.grpccore.pdb.compressed");
            symbolNames.Add("google.api.gax.grpc", "costura.google.api.gax.grpc.pdb.compressed");
            assemblyNames.Add("google.apis.auth", "costura.google.apis.auth.dll.compressed");
            symbolNames.Add("google.apis.auth", "costura.google.apis.auth.pdb.compressed");
            assemblyNames.Add("google.apis.core", "costura.google.apis.core.dll.compressed");
            symbolNames.Add("google.apis.core", "costura.google.apis.core.pdb.compressed");
            assemblyNames.Add("google.apis", "costura.google.apis.dll.compressed");
            symbolNames.Add("google.apis", "costura.google.apis.pdb.compressed");
            assemblyNames.Add("google.apis.sheets.v4", "costura.google.apis.sheets.v4.dll.compressed");
            symbolNames.Add("google.apis.sheets.v4", "costura.google.apis.sheets.v4.pdb.compressed");
            assemblyNames.Add("google.cloud.aiplatform.v1", "costura.google.cloud.aiplatform.v1.dll.compressed");
            symbolNames.Add("google.cloud.aiplatform.v1", "costura.google.cloud.aiplatform.v1.pdb.compressed");
            assemblyNames.Add("google.cloud.iam.v1", "costura.google.cloud.iam.v1.dll.compressed");
            symbolNames.Add("google.cloud.iam.v1", "costura.google.cloud.iam.v1.pdb.compressed");
            assemblyNames.Add("google.cloud.location", "costura.google.cloud.location.dll.compressed");
            symbolNames.Add("google.cloud.location", "costura.google.cloud.location.pdb.compressed");
            assemblyNames.Add("google.longrunning", "costura.google.longrunning.dll.compressed");
            symbolNames.Add("google.longrunning", "costura.google.longrunning.pdb.compressed");
            assemblyNames.Add("google.protobuf", "costura.google.protobuf.dll.compressed");
            symbolNames.Add("google.protobuf", "costura.google.protobuf.pdb.compressed");
            assemblyNames.Add("grpc.auth", "costura.grpc.auth.dll.compressed");
            symbolNames.Add("grpc.auth", "costura.grpc.auth.pdb.compressed");
            assemblyNames.Add("grpc.core.api", "costura.grpc.core.api.dll.compressed");
            symbolNames.Add("grpc.core.api", "costura.grpc.core.api.pdb.compressed");
            assemblyNames.Add("grpc.core", "costura.grpc.core.dll.compressed");
            symbolNames.Add("grpc.core", "costura.grpc.core.pdb.compressed");
            assemblyNames.Add("grpc.net.client", "costura.grpc.net.client.dll.compressed");
            symbolNames.Add("grpc.net.client", "costura.grpc.net.client.pdb.compressed");
            assemblyNames.Add("grpc.net.common", "costura.grpc.net.common.dll.compressed");
            symbolNames.Add("grpc.net.common", "costura.grpc.net.common.pdb.compressed");
            assemblyNames.Add("icsharpcode.avalonedit", "costura.icsharpcode.avalonedit.dll.compressed");
            symbolNames.Add("icsharpcode.avalonedit", "costura.icsharpcode.avalonedit.pdb.compressed");
            assemblyNames.Add("mathnet.numerics", "costura.mathnet.numerics.dll.compressed");
            assemblyNames.Add("microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll.compressed");
            assemblyNames.Add("microsoft.extensions.dependencyinjection.abstractions", "costura.microsoft.extensions.dependencyinjection.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.logging.abstractions", "costura.microsoft.extensions.logging.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.visualstudio.qualitytools.unittestframework", "costura.microsoft.visualstudio.qualitytools.unittestframework.dll.compressed");
            assemblyNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.dll.compressed");
            symbolNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.pdb.compressed");
            assemblyNames.Add("mono.cecil", "costura.mono.cecil.dll.compressed");
            assemblyNames.Add("mvvmsubsystem", "costura.mvvmsubsystem.dll.compressed");
            symbolNames.Add("mvvmsubsystem", "costura.mvvmsubsystem.pdb.compressed");
            assemblyNames.Add("newtonsoft.json.bson", "costura.newtonsoft.json.bson.dll.compressed");
            symbolNames.Add("newtonsoft.json.bson", "costura.newtonsoft.json.bson.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("npoi", "costura.npoi.dll.compressed");
            assemblyNames.Add("reoscripttests", "costura.reoscripttests.exe.compressed");
            symbolNames.Add("reoscripttests", "costura.reoscripttests.pdb.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
            assemblyNames.Add("system.codedom", "costura.system.codedom.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
            assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
            assemblyNames.Add("system.net.http.formatting", "costura.system.net.http.formatting.dll.compressed");
            assemblyNames.Add("system.net.http.winhttphandler", "costura.system.net.http.winhttphandler.dll.compressed");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
            assemblyNames.Add("system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll.compressed");
            assemblyNames.Add("system.valuetuple", "costura.system.valuetuple.dll.compressed");
            assemblyNames.Add("uglytoad.pdfpig.core", "costura.uglytoad.pdfpig.core.dll.compressed");
            symbolNames.Add("uglytoad.pdfpig.core", "costura.uglytoad.pdfpig.core.pdb.compressed");
            assemblyNames.Add("uglytoad.pdfpig", "costura.uglytoad.pdfpig.dll.compressed");
            assemblyNames.Add("uglytoad.pdfpig.documentlayoutanalysis", "costura.uglytoad.pdfpig.documentlayoutanalysis.dll.compressed");
            symbolNames.Add("uglytoad.pdfpig.documentlayoutanalysis", "costura.uglytoad.pdfpig.documentlayoutanalysis.pdb.compressed");
            assemblyNames.Add("uglytoad.pdfpig.fonts", "costura.uglytoad.pdfpig.fonts.dll.compressed");
            symbolNames.Add("uglytoad.pdfpig.fonts", "costura.uglytoad.pdfpig.fonts.pdb.compressed");
            symbolNames.Add("uglytoad.pdfpig", "costura.uglytoad.pdfpig.pdb.compressed");
            assemblyNames.Add("uglytoad.pdfpig.tokenization", "costura.uglytoad.pdfpig.tokenization.dll.compressed");
            symbolNames.Add("uglytoad.pdfpig.tokenization", "costura.uglytoad.pdfpig.tokenization.pdb.compressed");
            assemblyNames.Add("uglytoad.pdfpig.tokens", "costura.uglytoad.pdfpig.tokens.dll.compressed");
            symbolNames.Add("uglytoad.pdfpig.tokens", "costura.uglytoad.pdfpig.tokens.pdb.compressed");
            assemblyNames.Add("unvell.reoscript", "costura.unvell.reoscript.dll.compressed");
            symbolNames.Add("unvell.reoscript", "costura.unvell.reoscript.pdb.compressed");
            assemblyNames.Add("utf8json", "costura.utf8json.dll.compressed");
        }

        /// <summary>
        /// Only the first call sees the old value 0 from Exchange, so later or concurrent calls
        /// return without subscribing again. Attach must run before the first load that needs it,
        /// because loads that fail earlier never reach the handler.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
