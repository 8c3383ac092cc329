/*
 * Contract for reading embedded resources located by type, assembly or assembly name.
 */
using System.IO;
using System.Reflection;

namespace syntax
{
    public interface IEmbeddedResourceQuery
    {
        Stream Read<T>(string resource);
        Stream Read(Assembly assembly, string resource);
        Stream Read(string assemblyName, string resource);
    }
}
