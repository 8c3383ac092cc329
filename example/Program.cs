/*
 * Example use of the library: reads an embedded text two ways, writes it into a folder, replaces a
 * word in it, copies the folder and reads the copied file back.
 */
using System;
using System.IO;
using System.Reflection;

namespace syntax
{
    /// <summary>
    /// Entry point of the example.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Runs the example in the folder given as the only argument.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <folder>");
                return 1;
            }

            Assembly assembly = typeof(Program).Assembly;
            string text = IoFx.GetEmbeddedResourceAsString(assembly, "greeting.txt", false);
            IEmbeddedResourceQuery query = new EmbeddedResourceQuery();
            using (StreamReader reader = new(query.Read<Program>("greeting.txt")))
            {
                Console.WriteLine("Both reads agree: " + (reader.ReadToEnd() == text));
            }

            string folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(args[0]));
            string file = Path.Combine(folder, "greeting.txt");
            IoFx.CreateDirectoryIfNonexistent(folder);
            IoFx.GenerateFile(file, text, false);
            IoFx.ReplaceInFile(file, "world", "library");

            IoFx.CopyDirectory(folder, folder + "-copy", true, true);
            string copy = Path.Combine(folder + "-copy", "greeting.txt");
            Console.Write(IoFx.GetFileContent(copy, false));
            return 0;
        }
    }
}
