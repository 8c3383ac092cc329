/*
 * Tests of the IoFx helpers, one for each job the class offers and then the branches and error
 * paths those jobs rest on. File tests work in a fresh temporary folder that is removed
 * afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace syntax
{
    /// <summary>
    /// Tests of IoFx.
    /// </summary>
    public class IoFxTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(),
            "IoFxTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Creates the temporary folder.
        /// </summary>
        public IoFxTests()
        {
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Removes the temporary folder.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A tree with a read-only file in a subfolder is deleted whole.
        /// </summary>
        [Fact]
        public void DeleteDirectoryRecursively_RemovesTreeWithReadOnlyFile()
        {
            string file = WriteFile(Path.Combine("tree", "sub", "r.txt"), "r");
            File.SetAttributes(file, FileAttributes.ReadOnly);

            IoFx.DeleteDirectoryRecursively(Path.Combine(_dir, "tree"));

            Assert.False(Directory.Exists(Path.Combine(_dir, "tree")));
        }

        /// <summary>
        /// The search text is a pattern and every match is replaced.
        /// </summary>
        [Fact]
        public void ReplaceInFile_ReplacesEveryPatternMatch()
        {
            string file = WriteFile("r.txt", "a1b22c333");

            IoFx.ReplaceInFile(file, @"\d+", "#");

            Assert.Equal("a#b#c#", File.ReadAllText(file));
        }

        /// <summary>
        /// The base path, given without its ending backslash, is cut from the full path.
        /// </summary>
        [Fact]
        public void MakePathRelative_CutsBasePath()
        {
            Assert.Equal(@"b\c.txt", IoFx.MakePathRelative(@"C:\a", @"C:\a\b\c.txt"));
        }

        /// <summary>
        /// The separator is added once; an empty path stays empty.
        /// </summary>
        [Fact]
        public void CorectPathEnding_AddsSeparatorOnlyWhereMissing()
        {
            Assert.Equal("dir/", IoFx.CorectPathEnding("dir", "/"));
            Assert.Equal("dir/", IoFx.CorectPathEnding("dir/", "/"));
            Assert.Equal(string.Empty, IoFx.CorectPathEnding(string.Empty, "/"));
        }

        /// <summary>
        /// Separators are turned and the path trimmed; null, empty and a lone separator give "".
        /// </summary>
        [Fact]
        public void TransformFilePath_TurnsSeparatorsAndTrims()
        {
            Assert.Equal("a/b", IoFx.TransformFilePath(@" a\b\ ", '\\', '/'));
            Assert.Equal(string.Empty, IoFx.TransformFilePath(null!, '\\', '/'));
            Assert.Equal(string.Empty, IoFx.TransformFilePath(string.Empty, '\\', '/'));
            Assert.Equal(string.Empty, IoFx.TransformFilePath(@"\", '\\', '/'));
        }

        /// <summary>
        /// A file's text is read; a missing file gives "" or error text, a read error "" or an
        /// exception.
        /// </summary>
        [Fact]
        public void GetFileContent_ReadsTextOrHandlesMissingAndUnreadableFile()
        {
            string file = WriteFile("c.txt", "content");
            string missing = Path.Combine(_dir, "none.txt");

            Assert.Equal("content", IoFx.GetFileContent(file, false));
            Assert.Equal(string.Empty, IoFx.GetFileContent(missing, true));
            Assert.Equal(@"ERROR: File """ + missing + @""" doesn't exist!",
                IoFx.GetFileContent(missing, false));

            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(string.Empty, IoFx.GetFileContent(file, true));
                Exception ex = Assert.Throws<Exception>(() => IoFx.GetFileContent(file, false));
                Assert.StartsWith(@"ERROR: File """ + file + @""" could not be read:", ex.Message);
            }
        }

        /// <summary>
        /// The Encoding overload reads a Latin-1 file without a byte-order mark and throws on a
        /// missing file.
        /// </summary>
        [Fact]
        public void GetFileContent_WithEncoding_ReadsLatin1OrThrows()
        {
            string file = Path.Combine(_dir, "l.txt");
            File.WriteAllBytes(file, new byte[] { 0x63, 0x61, 0x66, 0xE9 });

            Assert.Equal("caf\u00E9", IoFx.GetFileContent(file, Encoding.Latin1));
            Assert.Throws<FileNotFoundException>(
                () => IoFx.GetFileContent(Path.Combine(_dir, "none.txt"), Encoding.Latin1));
        }

        /// <summary>
        /// Text is written with or without the UTF-8 byte-order mark or in a given encoding, bytes
        /// exactly, and other content leaves an empty file.
        /// </summary>
        [Fact]
        public void GenerateFile_WritesTextBytesOrNothing()
        {
            string file = Path.Combine(_dir, "g.txt");

            IoFx.GenerateFile(file, "hi", true);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, 0x68, 0x69 }, File.ReadAllBytes(file));

            IoFx.GenerateFile(file, "hi", false);
            Assert.Equal(new byte[] { 0x68, 0x69 }, File.ReadAllBytes(file));

            IoFx.GenerateFile(file, "\u00E9", Encoding.Latin1);
            Assert.Equal(new byte[] { 0xE9 }, File.ReadAllBytes(file));

            IoFx.GenerateFile(file, new byte[] { 0, 1, 255 }, true);
            Assert.Equal(new byte[] { 0, 1, 255 }, File.ReadAllBytes(file));

            IoFx.GenerateFile(file, 42, true);
            Assert.Empty(File.ReadAllBytes(file));
        }

        /// <summary>
        /// A missing folder is created with its parents; an existing one is kept.
        /// </summary>
        [Fact]
        public void CreateDirectoryIfNonexistent_CreatesWithParents()
        {
            string dir = Path.Combine(_dir, "a", "b");

            IoFx.CreateDirectoryIfNonexistent(dir);
            File.WriteAllText(Path.Combine(dir, "k.txt"), "k");
            IoFx.CreateDirectoryIfNonexistent(dir);

            Assert.True(File.Exists(Path.Combine(dir, "k.txt")));
        }

        /// <summary>
        /// A recursive copy gives the same files and bytes; a flat copy leaves subfolders out.
        /// </summary>
        [Fact]
        public void CopyDirectory_CopiesFilesAndOptionallySubfolders()
        {
            WriteFile(Path.Combine("s", "x.txt"), "x");
            Directory.CreateDirectory(Path.Combine(_dir, "s", "sub"));
            File.WriteAllBytes(Path.Combine(_dir, "s", "sub", "y.bin"), new byte[] { 1, 2 });

            Assert.True(IoFx.CopyDirectory(Path.Combine(_dir, "s"), Path.Combine(_dir, "d"), true,
                false));
            Assert.True(IoFx.CopyDirectory(Path.Combine(_dir, "s"), Path.Combine(_dir, "f"),
                false, false));

            Assert.Equal("x", File.ReadAllText(Path.Combine(_dir, "d", "x.txt")));
            Assert.Equal(new byte[] { 1, 2 },
                File.ReadAllBytes(Path.Combine(_dir, "d", "sub", "y.bin")));
            Assert.Equal("x", File.ReadAllText(Path.Combine(_dir, "f", "x.txt")));
            Assert.False(Directory.Exists(Path.Combine(_dir, "f", "sub")));
        }

        /// <summary>
        /// An existing file is kept with an IOException or replaced; a missing source copies
        /// nothing.
        /// </summary>
        [Fact]
        public void CopyDirectory_HandlesExistingFileAndMissingSource()
        {
            string source = Path.GetDirectoryName(WriteFile(Path.Combine("s", "x.txt"), "new"))!;
            string target = WriteFile(Path.Combine("d", "x.txt"), "old");

            Assert.Throws<IOException>(
                () => IoFx.CopyDirectory(source, Path.Combine(_dir, "d"), false, false));
            Assert.Equal("old", File.ReadAllText(target));
            Assert.True(IoFx.CopyDirectory(source, Path.Combine(_dir, "d"), false, true));
            Assert.Equal("new", File.ReadAllText(target));

            Assert.True(IoFx.CopyDirectory(Path.Combine(_dir, "none"), Path.Combine(_dir, "e"),
                true, false));
            Assert.False(Directory.Exists(Path.Combine(_dir, "e")));
        }

        /// <summary>
        /// An embedded resource is read by short and by fully qualified name.
        /// </summary>
        [Fact]
        public void GetEmbeddedResourceAsString_ReadsByShortOrFullName()
        {
            Assembly assembly = typeof(IoFxTests).Assembly;

            Assert.Equal("embedded text",
                IoFx.GetEmbeddedResourceAsString(assembly, "x.txt", false));
            Assert.Equal("embedded text",
                IoFx.GetEmbeddedResourceAsString(assembly, "syntax.Tests.Data.x.txt", true));
        }

        /// <summary>
        /// A null assembly or empty name throws or gives ""; an unknown name throws.
        /// </summary>
        [Fact]
        public void GetFullyQualifiedEmbeddedResourceName_RejectsBadInput()
        {
            Assembly assembly = typeof(IoFxTests).Assembly;

            Assert.Throws<ArgumentNullException>(
                () => IoFx.GetFullyQualifiedEmbeddedResourceName(null!, "x.txt"));
            Assert.Throws<ArgumentNullException>(
                () => IoFx.GetFullyQualifiedEmbeddedResourceName(assembly, string.Empty));
            Assert.Equal(string.Empty,
                IoFx.GetFullyQualifiedEmbeddedResourceName(null!, "x.txt", true));
            Assert.Equal(string.Empty,
                IoFx.GetFullyQualifiedEmbeddedResourceName(assembly, string.Empty, true));
            Assert.Throws<InvalidOperationException>(
                () => IoFx.GetFullyQualifiedEmbeddedResourceName(assembly, "none.txt", true));
        }

        /// <summary>
        /// A file in a folder under the application's base folder is read; a missing one throws.
        /// </summary>
        [Fact]
        public void GetApplicationResource_ReadsFileUnderBaseFolder()
        {
            string folder = "res-" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(AppContext.BaseDirectory, folder);
            Directory.CreateDirectory(path);
            try
            {
                File.WriteAllText(Path.Combine(path, "r.txt"), "resource");

                Assert.Equal("resource", IoFx.GetApplicationResource("r.txt", folder));
                Assert.Throws<InvalidOperationException>(
                    () => IoFx.GetApplicationResource("none.txt", folder));
            }
            finally
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Characters that no file name may hold are dropped.
        /// </summary>
        [Fact]
        public void RemoveIllegalFilenameChars_DropsInvalidChars()
        {
            Assert.Equal("abc.txt", IoFx.RemoveIllegalFilenameChars("a/b\0c.txt"));
        }
    }
}
