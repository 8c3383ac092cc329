/*
 * Opens streams over resources embedded in assemblies through one EmbeddedFileProvider per
 * assembly, kept in a dictionary. The dictionary is filled up front from the constructor's
 * assembly list, or lazily the first time an assembly is read. All three Read overloads only
 * differ in how they obtain the Assembly and then funnel into ReadInternal, which reuses the
 * cached provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.FileProviders;

namespace syntax
{
    public class EmbeddedResourceFileProvider : IEmbeddedResourceQuery
    {
        /// <summary>
        /// Cache keyed by assembly; it grows with each new assembly that is read and is never
        /// cleared.
        /// </summary>
        private readonly Dictionary<Assembly, EmbeddedFileProvider>
            _fileProviders;

        public EmbeddedResourceFileProvider() : this(Array.Empty<Assembly>())
        {
        }

        public EmbeddedResourceFileProvider(
            IEnumerable<Assembly> assembliesToPreload)
        {
            _fileProviders
                = new Dictionary<Assembly,
                    EmbeddedFileProvider>();
            // Dictionary.Add throws ArgumentException if the same assembly appears twice in the
            // preload list.
            foreach (var assembly in assembliesToPreload)
            {
                EmbeddedFileProvider
                    fileProvider
                        = new EmbeddedFileProvider(assembly);
                _fileProviders.Add(assembly, fileProvider);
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
            // An assembly not preloaded gets its provider created here and kept for later reads.
            if (!_fileProviders.ContainsKey(assembly))
            {
                _fileProviders[assembly]
                    = new EmbeddedFileProvider(assembly);
            }

            EmbeddedFileProvider
                fileProvider = _fileProviders[assembly];
            IFileInfo fileInfo = fileProvider.GetFileInfo(resource);

            // For an unknown resource name GetFileInfo returns a not-found entry, and its
            // CreateReadStream throws FileNotFoundException, so a missing resource fails here
            // instead of returning null.
            return fileInfo.CreateReadStream();
        }
    }
}
