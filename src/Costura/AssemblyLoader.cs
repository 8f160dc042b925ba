/*
 * Resolves assembly loads that the runtime cannot satisfy by serving libraries embedded as
 * manifest resources. Attach hooks ResolveAssembly onto the current AppDomain's AssemblyResolve
 * event once. Each failed lookup then checks a negative cache, then the assemblies already loaded,
 * then the resource tables that the static constructor fills. Deflate-compressed resources are
 * inflated into memory before Assembly.Load. Names that find nothing are remembered in nullCache
 * under a lock, so repeated requests return null at once.
 */
#pragma warning disable 1591

namespace Costura
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Reflection;
  using System.Threading;

  [ExcludeFromCodeCoverage]
  internal static class AssemblyLoader
  {
    /// <summary>
    /// Guards every read and write of nullCache in ResolveAssembly.
    /// </summary>
    private static Object nullCacheLock;
    /// <summary>
    /// Keyed by the full requested name from ResolveEventArgs.Name for requests that found nothing;
    /// only the key matters, and the stored value is always true.
    /// </summary>
    private static Dictionary<string, bool> nullCache;

    /// <summary>
    /// Maps a lowercase simple name, optionally prefixed with a culture name and a dot, to a
    /// manifest resource name; symbolNames uses the same keys for debug-symbol resources.
    /// </summary>
    private static Dictionary<string, string> assemblyNames;
    private static Dictionary<string, string> symbolNames;


    /// <summary>
    /// Turning a null culture into an empty string lets two culture-less names compare equal in
    /// ReadExistingAssembly.
    /// </summary>
    private static string CultureToString(CultureInfo culture)
    {
      if (culture == null)
      {
        return "";
      }
      return culture.Name;
    }

    /// <summary>
    /// Matches on simple name and culture only, case-insensitively, ignoring version and public key
    /// token, so any loaded version satisfies the request; returns the first match or null.
    /// </summary>
    private static Assembly ReadExistingAssembly(AssemblyName name)
    {
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        var currentName = assembly.GetName();
        if (string.Equals(currentName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
            string.Equals(CultureToString(currentName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
        {
          return assembly;
        }
      }
      return null;
    }

    static AssemblyLoader()
    {
      nullCacheLock = new Object();
      nullCache = new Dictionary<string, bool>();
      
      assemblyNames = new Dictionary<string, string>();
      symbolNames = new Dictionary<string, string>();
      
      // costura has no symbolNames entry, so it is loaded from its image bytes alone.
      assemblyNames.Add("costura", "costura.costura.dll.compressed");
      
      assemblyNames.Add("dafentity", "costura.dafentity.dll.compressed");
      symbolNames.Add("dafentity", "costura.dafentity.pdb.compressed");
      
      assemblyNames.Add("htmlagilitypack", "costura.htmlagilitypack.dll.compressed");
      symbolNames.Add("htmlagilitypack", "costura.htmlagilitypack.pdb.compressed");
      

    }

    

    private static void CopyTo(Stream source, Stream destination)
    {
      // Copies in 81920-byte chunks until Read returns 0 at end of stream.
      var buffer = new byte[81920];
      int read;

      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
      {
        destination.Write(buffer, 0, read);
      }
    }
    
    private static Stream LoadStream(string fullName)
    {
      var assembly = Assembly.GetExecutingAssembly();

      // Resources ending in .compressed are Deflate data; inflating them fully into a MemoryStream
      // gives the caller a seekable stream with a known Length, which ReadStream needs.
      if (fullName.EndsWith(".compressed"))
      {
        using (var arrStream = assembly.GetManifestResourceStream(fullName))
        using (var decompress = new DeflateStream(arrStream, CompressionMode.Decompress))
        {
          var memStream = new MemoryStream();
          CopyTo(decompress, memStream);
          // Rewinds so the caller reads from the start; the using blocks dispose the resource and
          // deflate streams but not memStream, which the caller owns and disposes.
          memStream.Position = 0;

          return memStream;
        }
      }

      // Uncompressed resources are returned as is; GetManifestResourceStream gives null when no
      // resource has that name.
      return assembly.GetManifestResourceStream(fullName);
    }
    
    private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
      string resourceName;
      // A key absent from the table yields null, which ReadFromEmbeddedResources treats as not
      // embedded.
      if (resourceNames.TryGetValue(name, out resourceName))
      {
        return LoadStream(resourceName);
      }

      return null;
    }
    
    private static byte[] ReadStream(Stream stream)
    {
      // Sizes the buffer from Length, so the stream must be seekable, as the MemoryStream from
      // LoadStream is.
      var buffer = new byte[stream.Length];
      stream.Read(buffer, 0, buffer.Length);

      return buffer;
    }
    
    private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
    {
      // Builds the table key: a request for "HtmlAgilityPack, Culture=neutral" becomes
      // "htmlagilitypack", while culture "de" for "Foo" becomes "de.foo"; the culture prefix keeps
      // its own case.
      var requestedName = requestedAssemblyName.Name.ToLowerInvariant();

      if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
      {
        requestedName = requestedAssemblyName.CultureInfo.Name + "." + requestedName;
      }

      byte[] assemblyData;
      // Without an assembly resource there is nothing to load, so symbols are never looked up.
      using (var stream = LoadStream(assemblyNames, requestedName))
      {
        if (stream == null)
        {
          return null;
        }
        
        assemblyData = ReadStream(stream);
      }
      
      // When a symbol resource exists under the same key, the assembly is loaded together with its
      // symbol bytes; otherwise it is loaded from the image bytes alone.
      using (var stream = LoadStream(symbolNames, requestedName))
      {
        if (stream != null)
        {
            var symbolData = ReadStream(stream);

            return Assembly.Load(assemblyData, symbolData);
        }
      }

      return Assembly.Load(assemblyData);
    }

    public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
    {
      lock (nullCacheLock)
      {
        // A name already known to fail returns null without parsing the name or scanning loaded
        // assemblies.
        if (nullCache.ContainsKey(e.Name))
        {
          return null;
        }
      }
      
      var requestedAssemblyName = new AssemblyName(e.Name);
      
      // Already-loaded assemblies are preferred over embedded copies, so this path does not load a
      // second copy of a library.
      var assembly = ReadExistingAssembly(requestedAssemblyName);
      if (assembly != null)
      {
        return assembly;
      }

      assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

      if (assembly == null)
      {
        lock (nullCacheLock)
        {
          // The miss is cached before the Retargetable fallback, so later requests for this name
          // return null immediately, whatever the fallback does.
          nullCache[e.Name] = true;
        }

        if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
        {
          // This is needed to load retargetable assemblies
          // See https://blogs.msdn.microsoft.com/dotnet/2017/04/02/microsoft-net-standard-2-0-and-retargeting/
          // See https://github.com/dotnet/coreclr/blob/bc146608854d1db9cdbcc0b08029a87754e12b49/src/System.Private.CoreLib/shared/System/Reflection/AssemblyNameParser.cs#L78
          // It seems that the AssemblyName is not capable of parsing "Retargetable=Yes" which comes from the "System.Runtime, Version=4.2.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, Retargetable=Yes" reference that some libraries use
          assembly = Assembly.Load(requestedAssemblyName);
        } 
      }
      
      return assembly;
    }

    private static int isAttached;

    public static void Attach()
    {
      // Exchange sets the flag and returns its previous value atomically, so only the first caller
      // subscribes, even across threads; the handler is never removed.
      if (Interlocked.Exchange(ref isAttached, 1) == 1)
      {
        return;
      }

      AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
    }
  }
}

#pragma warning restore 1591
