/*
 * Lists the keys of the entry assembly's compiled WPF resources, which are stored in the embedded
 * "<AssemblyName>.g.resources" resource.
 */
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Collections;

namespace AbApi
{
    public class ApplicationTools
    {
        public static string[] GetResourceNames(string differentProject = null)
        {
            var entry = Assembly.GetEntryAssembly();
            var resourceName = entry.GetName().Name + ".g.resources";

            using (var stream = entry.GetManifestResourceStream(resourceName))
            using (var reader = new ResourceReader(stream))
            {
                // Each key is cast to string. The array is built before the using blocks dispose
                // the reader and stream.
                return (from resource in reader.Cast<DictionaryEntry>() select (string) resource.Key).ToArray();
            }
        }
    }
}
