/*
 * Opens embedded resource streams by prefixing the resource name with the assembly's simple name
 * and asking the assembly's manifest directly. Assembly names are cached per assembly, either
 * preloaded from the constructor or added on first read, and every Read overload ends in
 * ReadInternal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace syntax
{
    public class EmbeddedResourceQuery : IEmbeddedResourceQuery
    {
        private readonly Dictionary<Assembly, string>
            _assemblyNames;

        public EmbeddedResourceQuery() : this(Array.Empty<Assembly>())
        {
        }

        public EmbeddedResourceQuery(
            IEnumerable<Assembly> assembliesToPreload)
        {
            _assemblyNames
                = new Dictionary<Assembly, string>();
            foreach (var assembly in assembliesToPreload)
            {
                // Dictionary.Add throws if the preload list holds the same assembly twice.
                _assemblyNames.Add(assembly,
                    assembly.GetName().Name);
            }
        }

        public Stream Read<T>(string resource)
        {
            return ReadInternal(typeof(T).Assembly, resource);
        }

        public Stream Read(Assembly assembly, string resource)
        {
            return ReadInternal(assembly, resource);
        }

        public Stream Read(string assemblyName, string resource)
        {
            Assembly assembly = Assembly.Load(assemblyName);
            return ReadInternal(assembly, resource);
        }

        internal Stream ReadInternal(Assembly assembly, string resource)
        {
            if (!_assemblyNames.ContainsKey(assembly))
            {
                _assemblyNames[assembly]
                    = assembly.GetName().Name;
            }

            // Example: assembly "syntax.IoFx" and resource "Data.a.txt" give
            // "syntax.IoFx.Data.a.txt", so folders must be written with dots. A name that is not
            // in the manifest yields null rather than an exception.
            return assembly.GetManifestResourceStream(
                _assemblyNames[assembly] + "."
                                         + resource);
        }
    }
}
