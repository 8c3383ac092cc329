/*
 * Static helpers for file system and resource work that share no state between calls.
 * MakePathRelative builds on CorectPathEnding, and the bool GenerateFile overload forwards to the
 * Encoding one with UTF-8. GetEmbeddedResourceAsString resolves short names through
 * GetFullyQualifiedEmbeddedResourceName, and the two directory-tree methods call themselves once
 * per subdirectory. Most methods let IO exceptions reach the caller; only GetFileContent and the
 * embedded resource name lookup take a flag that returns an empty string on some failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.FileProviders;

namespace syntax
{
    /// <summary>
    /// Convenience class for file operations.
    /// </summary>
    public static class IoFx
    {
        /// <summary>
        /// Deletes a directory (including all sub-directories and files).
        /// </summary>
        /// <param name="targeDir">The directory to be deleted.</param>
        public static void DeleteDirectoryRecursively(string targeDir)
        {
            // Both listings are taken before anything is deleted, so the loops below work on a
            // snapshot of the directory.
            string[]
                files
                    = Directory.GetFiles(targeDir);
            string[]
                dirs
                    = Directory.GetDirectories(targeDir);

            foreach (string file in files)
            {
                // Clearing the attributes lets read-only files be deleted, since File.Delete
                // refuses a file marked read-only.
                File.SetAttributes(file,
                    FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                // Subdirectories are emptied and removed depth first, so each level is empty by
                // the time its own Directory.Delete runs.
                DeleteDirectoryRecursively(dir);
            }

            // The non-recursive delete succeeds only because the files and subdirectories have
            // already been removed above; a directory that still had entries would make it throw.
            Directory.Delete(targeDir, false);
        }


        /// <summary>
        /// Replaces a text in a file.
        /// </summary>
        /// <param name="filePath">The file which contains content that shall be replaced.</param>
        /// <param name="searchText">The text that shall be replaced.</param>
        /// <param name="replaceText">The text that shall replace the search text.</param>
        public static void ReplaceInFile(string filePath,
            string searchText,
            string replaceText)
        {
            // The whole file is read into memory, and the reader is closed before the writer opens
            // the same path, because an open reader keeps the file from being opened for writing.
            var reader
                = new StreamReader(filePath);
            string content
                = reader.ReadToEnd();
            reader.Close();

            // searchText is a regular expression pattern, so "a.b" also matches "axb", and
            // replaceText may use substitutions such as $1; every match in the file is replaced.
            content
                = Regex.Replace(content, searchText,
                    replaceText);

            // StreamWriter on a path truncates the file and writes the text back as UTF-8 without
            // a byte-order mark.
            var writer
                = new StreamWriter(filePath);
            writer.Write(content);
            writer.Close();
        }


        /// <summary>
        /// Makes path relative to a base path.
        /// </summary>
        /// <param name="basePath">The base path that shall be used to make a path relative.</param>
        /// <param name="fullPath">A full path that shall be made relative to a base path.</param>
        /// <returns>A relative path.</returns>
        public static string MakePathRelative(string basePath,
            string fullPath)
        {
            // Example: basePath "C:\a" becomes "C:\a\", so "C:\a\b\c.txt" gives "b\c.txt". Every
            // occurrence anywhere in fullPath is removed, and a fullPath that does not contain the
            // base comes back unchanged.
            return fullPath.Replace(
                CorectPathEnding(basePath, "\\"),
                string.Empty);
        }

        /// <summary>
        /// Makes sure a path ends with the right symbol.
        /// </summary>
        /// <param name="path">Some path.</param>
        /// <param name="pathSeparator">The symbol to end the path with.</param>
        /// <returns>A path that has the correct ending symbol.</returns>
        public static string CorectPathEnding(string path,
            string pathSeparator)
        {
            // Null or empty paths come back as they are, so a separator is never added to an empty
            // path; "dir" with "\" gives "dir\".
            if (string.IsNullOrEmpty(path)
                || path.EndsWith(pathSeparator))
            {
                return path;
            }

            return path + pathSeparator;
        }


        /// <summary>
        /// Transforms a path from one system to another by replacing the symbols.
        /// </summary>
        /// <param name="path">Some file path.</param>
        /// <param name="separatorFrom">The separator symbol in the original path.</param>
        /// <param name="separatorTo">The separator symbol in the destination path.</param>
        /// <returns>The path represented in another system.</returns>
        public static string TransformFilePath(string path,
            char separatorFrom, char separatorTo)
        {
            // Example with '\' to '/': " a\b\ " is trimmed to "a\b\", becomes "a/b/", and then
            // loses the outer slashes to give "a/b". A path that is null, empty or just the source
            // separator gives the empty string.
            return string.IsNullOrEmpty(path)
                   || path == separatorFrom.ToString()
                ? string.Empty
                : path.Trim()
                    .Replace(separatorFrom, separatorTo)
                    .Trim(separatorTo);
        }


        /// <summary>
        /// Safely gets a file's content or returns the empty string if file does not exist or content is empty.
        /// </summary>
        /// <param name="file">The file which shall be read safely.</param>
        /// <param name="failSilently">Swallow exception that might be generated.</param>
        /// <returns>The content of the file.</returns>
        public static string GetFileContent(string file,
            bool failSilently)
        {
            // When failSilently is false, a missing file does not throw; the error text is
            // returned as if it were the file's content.
            if (!File.Exists(file))
            {
                return failSilently
                    ? string.Empty
                    : @"ERROR: File """
                      + file
                      + @""" doesn't exist!";
            }

            string content = string.Empty;

            try
            {
                // FileStream.Close() or StreamReader.Close() are not necessary.
                // https://msdn.microsoft.com/en-us/library/system.io.filestream(v=vs.80).aspx
                // https://msdn.microsoft.com/en-us/library/system.io.streamreader(v=vs.80).aspx
                // Note: You do not need to call Close because the C# compiler automatically
                //       adds a try/finally block and calls Dispose in the finally block.
                using
                    (
                    StreamReader
                        sr
                            = new
                                StreamReader(file))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Any read failure, such as access denied or a locked file, is either swallowed as
                // an empty string or rethrown as a plain Exception whose message carries the path
                // and the original message.
                if (failSilently)
                {
                    return string.Empty;
                }

                throw new
                    Exception(
                        @"ERROR: File """
                        + file
                        + @""" could not be read:"
                        + "\n" + ex.Message);
            }

            return content;
        }

        /// <summary>
        /// Safely gets a file's content or returns the empty string if file does not exist or content is empty.
        /// </summary>
        /// <param name="file">The file which shall be read safely.</param>
        /// <param name="encoding">Encoding of the file.</param>
        /// <returns>The content of the file.</returns>
        public static string GetFileContent(string file,
            Encoding encoding)
        {
            // This overload has no existence check and no catch, so a missing file or a read error
            // throws straight to the caller. The given encoding applies only when the file has no
            // byte-order mark, because StreamReader detects one by default.
            using
                (
                StreamReader
                    sr
                        = new StreamReader(file,
                            encoding)
                )
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Generates a file with given content.
        /// </summary>
        /// <param name="filenameFull">Path of file to generate.</param>
        /// <param name="fileContent">Content of file to generate.</param>
        /// <param name="encoding">Encoding of the content.</param>
        public static void GenerateFile(string filenameFull,
            object fileContent, Encoding encoding)
        {
            using
                (
                FileStream
                    fileStream
                        = new
                            FileStream(
                                filenameFull,
                                FileMode
                                    .Create,
                                FileAccess
                                    .ReadWrite,
                                FileShare
                                    .None
                            ))
            {
                // FileMode.Create has already created or truncated the file at this point, so
                // content of any type other than string or byte[] leaves an empty file behind.
                if (fileStream.CanWrite)
                {
                    if (fileContent.GetType()
                        == typeof(string))
                    {
                        using
                            (
                            StreamWriter
                                sw
                                    =
                                        new StreamWriter(fileStream,
                                            encoding))
                        {
                            // The writer emits the encoding's preamble, if it has one, before the
                            // text. Closing the writer also closes fileStream, and the outer using
                            // then disposes an already closed stream.
                            sw.Write((string)
                                     fileContent);
                            sw.Close();
                        }
                    }
                    else if (fileContent.GetType()
                             == typeof(
                                 byte[]))
                    {
                        byte[] contentBytes
                            = (byte[])
                              fileContent;
                        // Byte arrays are written exactly as given; the encoding argument plays no
                        // part for them.
                        fileStream.Write(contentBytes,
                            0,
                            contentBytes
                                .Length);
                    }
                }
            }
        }

        /// <summary>
        /// Generates a file with given content.
        /// </summary>
        /// <param name="filenameFull">Path of file to generate.</param>
        /// <param name="fileContent">Content of file to generate.</param>
        /// <param name="includeBOM">Define whether encoding should include byte-order mark or not.</param>
        public static void GenerateFile(string filenameFull,
            object fileContent, bool includeBOM)
        {
            // UTF8Encoding(true) makes string content start with the three-byte UTF-8 byte-order
            // mark; false writes the text without one.
            GenerateFile(filenameFull, fileContent,
                new
                    UTF8Encoding(includeBOM));
        }

        /// <summary>
        /// Creates the specified directory if does not exist.
        /// </summary>
        /// <param name="dir">Path of directory to create.</param>
        public static void CreateDirectoryIfNonexistent(string dir)
        {
            // Directory.CreateDirectory also creates any missing parent directories on the way.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Copies the contents of a directory to another directory, including all contained sub-directories.
        /// </summary>
        /// <param name="sourcePath">Source directory</param>
        /// <param name="destinationPath">Destination search directory</param>
        /// <param name="recursive">Copy files recursively.</param>
        /// <param name="overwriteExisting">Overwrite existing files.</param>
        public static bool CopyDirectory(string sourcePath,
            string destinationPath,
            bool recursive, bool overwriteExisting)
        {
            // This becomes false only when a nested call returns false. IO failures throw instead
            // of being reported here, for example when a destination file exists and
            // overwriteExisting is false.
            bool succesful = true;

            // Assure separator at the end
            sourcePath
                = sourcePath.EndsWith(Path.DirectorySeparatorChar)
                    ? sourcePath
                    : sourcePath + Path.DirectorySeparatorChar;
            // With the platform's separator at the end of both paths, file and folder names can be
            // joined below by plain concatenation.
            destinationPath
                = destinationPath.EndsWith(Path.DirectorySeparatorChar)
                    ? destinationPath
                    : destinationPath + Path.DirectorySeparatorChar;

            // A source directory that does not exist copies nothing and still returns true.
            if (Directory.Exists(sourcePath))
            {
                if (!Directory.Exists(
                    destinationPath))
                {
                    Directory.CreateDirectory(
                        destinationPath);
                }

                foreach (string fileName in
                    Directory
                        .GetFiles(sourcePath))
                {
                    FileInfo file = new(fileName);
                    // Example: source "C:\s\" holding "C:\s\a.txt" and destination "D:\d" copy the
                    // file to "D:\d\a.txt".
                    file.CopyTo(
                        destinationPath
                        + file.Name,
                        overwriteExisting);
                }

                if (recursive)
                {
                    foreach (string directoryName
                        in Directory
                            .GetDirectories(
                                sourcePath))
                    {
                        DirectoryInfo
                            directoryInfo
                                = new
                                    DirectoryInfo(
                                        directoryName);

                        // The subfolder path is passed without a trailing separator and the nested
                        // call adds it, so "D:\d\" plus "sub" becomes "D:\d\sub\".
                        if (!CopyDirectory(
                            directoryName,
                            destinationPath
                            + directoryInfo
                                .Name,
                            recursive,
                            overwriteExisting))
                        {
                            succesful
                                = false;
                        }
                    }
                }
            }

            return succesful;
        }

        /// <summary>
        /// Gets an embedded resource as string.
        /// </summary>
        /// <param name="assembly">The assembly in which to search for the embedded resource.</param>
        /// <param name="resourceName">The embedded resource's name.</param>
        /// <param name="isResourceNameFullyQualified">Resource name is fully qualified and does not need to be searched with regards to namespace.</param>
        /// <param name="swallowExceptions">Exceptions that might occur in process are swallowed.</param>
        public static string GetEmbeddedResourceAsString(
            Assembly assembly, string resourceName,
            bool isResourceNameFullyQualified,
            bool swallowExceptions = false)
        {
            // An embedded resource named "MyFile.txt" that is placed directly inside the
            // Resources folder of the MyProject project will be named "MyProject.Resources.MyFile.txt"
            assembly
                = assembly
                  ?? Assembly
                      .GetExecutingAssembly();
            // A null assembly has already been replaced by the assembly containing this class.
            // swallowExceptions only reaches the name lookup; opening and reading the stream below
            // are not guarded by it.
            resourceName
                = isResourceNameFullyQualified
                    ? resourceName
                    : GetFullyQualifiedEmbeddedResourceName(
                        assembly, resourceName,
                        swallowExceptions);

            using
                (
                Stream? stream
                    =
                        assembly
                            .GetManifestResourceStream(
                                resourceName))

            using (StreamReader reader = new(stream))
            {
                // Reads the whole resource as text, with the encoding taken from a byte-order mark
                // if present and UTF-8 otherwise.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Finds the manifest resource name that ends with the given name, so "MyFile.txt" resolves
        /// to "MyProject.Resources.MyFile.txt". A null assembly or an empty name returns an empty
        /// string when swallowExceptions is set and throws ArgumentNullException otherwise.
        /// </summary>
        public static string GetFullyQualifiedEmbeddedResourceName(
            Assembly assembly, string resourceName,
            bool swallowExceptions = false)
        {
            if (assembly == null)
            {
                if (swallowExceptions)
                {
                    return string.Empty;
                }

                throw new ArgumentNullException(
                    nameof(assembly),
                    "Assembly is null");
            }
            else
            {
                if (string.IsNullOrEmpty(
                    resourceName))
                {
                    if (swallowExceptions)
                    {
                        return string.Empty;
                    }

                    throw new ArgumentNullException(
                        nameof(
                            resourceName),
                        "Resource name is empty");
                }

                // The suffix match is plain text, so "File.txt" also matches "OtherFile.txt".
                // Single throws InvalidOperationException when no name matches or when several do,
                // and swallowExceptions does not cover that case.
                return
                    assembly
                        .GetManifestResourceNames()
                        .Single(
                            str => str
                                .EndsWith(
                                    resourceName));
            }
        }

        public static string GetApplicationResource(
            string resourceFile,
            string resourcePath)
        {
            // A relative resourcePath is resolved under the application base directory, while a
            // rooted resourcePath is returned by Path.Combine unchanged.
            resourcePath = Path.Combine(
                AppDomain.CurrentDomain
                    .BaseDirectory.TrimEnd('/',
                        '\\'),
                resourcePath);

            // The provider is rooted at the combined folder, and resourceFile is looked up
            // relative to that root.
            IFileProvider resource
                = new PhysicalFileProvider(
                    resourcePath);

            IFileInfo fileInfo
                = resource.GetFileInfo(
                    resourceFile);
            // A missing file is returned as an entry whose Exists is false rather than as an
            // exception, so this check is what reports it.
            if (!fileInfo.Exists)
            {
                throw new InvalidOperationException(
                    "Could not locate resource file "
                    + resourceFile);
            }

            using (
                Stream
                stream
                    = fileInfo
                        .CreateReadStream())
            {
                if (stream == null)
                {
                    throw new InvalidOperationException(
                        "Could not load manifest resource stream for file "
                        + resourceFile);
                }

                using (
                    StreamReader
                    reader
                        = new StreamReader(
                            stream))
                {
                    return
                        reader.ReadToEnd();
                }
            }
        }


        public static string RemoveIllegalFilenameChars(
            string s)
        {
            // Union drops characters that appear in both lists. The file name set contains '/'
            // and, on Windows, '\', so directory separators are stripped as well.
            char[]
                invalidChars
                    = Path
                        .GetInvalidPathChars()
                        .Union(
                            Path
                                .GetInvalidFileNameChars())
                        .ToArray();

            // Characters are dropped, not replaced: on Windows "a:b/c?.txt" becomes "abc.txt".
            return new string(s.Where(
                    x => !invalidChars
                        .Contains(x))
                .ToArray());
        }
    }
}
