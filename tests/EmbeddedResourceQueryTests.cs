/*
 * Tests of the two IEmbeddedResourceQuery implementations, reading Data/x.txt, which is embedded
 * in this test assembly, through each of the three Read forms.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace syntax
{
    /// <summary>
    /// Tests of EmbeddedResourceQuery and EmbeddedResourceFileProvider.
    /// </summary>
    public class EmbeddedResourceQueryTests
    {
        private static readonly Assembly TestAssembly = typeof(EmbeddedResourceQueryTests).Assembly;

        private static string ReadText(Stream stream)
        {
            using (StreamReader reader = new(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The manifest name is found by type, assembly or assembly name; an unknown one gives
        /// null.
        /// </summary>
        [Fact]
        public void EmbeddedResourceQuery_ReadsByEachFormOrGivesNull()
        {
            IEmbeddedResourceQuery query = new EmbeddedResourceQuery();

            Assert.Equal("embedded text",
                ReadText(query.Read<EmbeddedResourceQueryTests>("Data.x.txt")));
            Assert.Equal("embedded text", ReadText(query.Read(TestAssembly, "Data.x.txt")));
            Assert.Equal("embedded text", ReadText(query.Read("syntax.Tests", "Data.x.txt")));
            Assert.Null(query.Read(TestAssembly, "Data.none.txt"));
        }

        /// <summary>
        /// A preloaded and an empty provider read by each form and path style; an unknown name
        /// throws.
        /// </summary>
        [Fact]
        public void EmbeddedResourceFileProvider_ReadsByEachFormOrThrows()
        {
            IEmbeddedResourceQuery[] queries =
            {
                new EmbeddedResourceFileProvider(new[] { TestAssembly }),
                new EmbeddedResourceFileProvider()
            };

            foreach (IEmbeddedResourceQuery query in queries)
            {
                Assert.Equal("embedded text",
                    ReadText(query.Read<EmbeddedResourceQueryTests>("Data/x.txt")));
                Assert.Equal("embedded text", ReadText(query.Read(TestAssembly, "Data.x.txt")));
                Assert.Equal("embedded text", ReadText(query.Read("syntax.Tests", "Data/x.txt")));
                Assert.Throws<FileNotFoundException>(
                    () => query.Read(TestAssembly, "Data/none.txt"));
            }
        }
    }
}
