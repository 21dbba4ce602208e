/*
 * Tests the library helpers: serialization through a file path and through a stream, turning
 * command-line arguments into a dictionary, merging dictionaries, the Base64 string functions, and
 * a web client that requests gzip from a LocalHttpServer and unpacks the reply. The serialization
 * test owns a temp file and deletes it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AlbeLix.Collections;
using AlbeLix.Encryption;
using AlbeLix.Internet;
using AlbeLix.Serialization;
using Tests.Helpers;
using Xunit;

namespace Tests.AlbeLix
{
    public class HelperTests
    {
        public class Sample
        {
            public string Name;
            public List<int> Numbers = new List<int>();
        }

        [Fact]
        public void Serialization_round_trips_through_a_file_and_a_stream()
        {
            string file = Path.GetTempFileName();
            // GetTempFileName creates the file, so it is deleted at once; the first assertion then
            // shows that Deserialize returns null for a missing path.
            File.Delete(file);
            try
            {
                Assert.Null(SerializationHelper.Deserialize(typeof(Sample), file));
                // The collection initializer adds 1 and 2 to the list Numbers already holds.
                Assert.True(SerializationHelper.Serialize(new Sample { Name = "n", Numbers = { 1, 2 } }, file));
                var fromFile = (Sample)SerializationHelper.Deserialize(typeof(Sample), file);
                var stream = File.OpenRead(file);
                var fromStream = (Sample)StreamBasedSerializationHelper.Deserialize(typeof(Sample), stream);
                // The stream overload closes the stream it reads, so CanRead is false afterwards.
                Assert.False(stream.CanRead);
                // Both copies must flatten to "name:numbers", so "n" with [1,2] gives "n:1,2".
                foreach (var sample in new[] { fromFile, fromStream })
                    Assert.Equal("n:1,2", sample.Name + ":" + string.Join(",", sample.Numbers));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CommandLineArgsToDictionary_joins_quoted_values_and_lowercases_listed_keys()
        {
            // The quote opened in "Title=\"Hello" is closed by "world\"", so three tokens join
            // with spaces and lose their quotes. Mode appears twice and the later "y" wins. The
            // empty token adds nothing, a token without '=' maps to null, and only the first '='
            // splits.
            var args = new[] { "-uninstall", "Title=\"Hello", "big", "world\"", "LANG=de", "Mode=\"x\"", "", "Mode=\"y\"", "Code=YQ==" };
            // Only the keys named in the list argument are lowercased (Title, LANG); Mode and Code
            // keep their case.
            var expected = new Dictionary<string, string> { { "-uninstall", null }, { "title", "Hello big world" }, { "lang", "de" }, { "Mode", "y" }, { "Code", "YQ==" } };
            Assert.Equal(expected, DictionaryHelper.CommandLineArgsToDictionary(args, new List<string> { "title", "lang" }));
        }

        [Fact]
        public void Merge_adds_only_missing_keys()
        {
            var into = new Dictionary<string, int> { { "b", 9 }, { "c", 3 } };
            // Keys from the first dictionary go into the ref one only where missing: "a" is added
            // and "b" keeps 9, not 2.
            DictionaryHelper<string, int>.Merge(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, ref into);
            Assert.Equal(new Dictionary<string, int> { { "a", 1 }, { "b", 9 }, { "c", 3 } }, into);
        }

        [Theory]
        [InlineData("abc", "YWJj")]
        [InlineData("Grüße", "R3LDvMOfZQ==")]
        public void BasicEncryption_is_utf8_base64(string plain, string encoded)
        {
            // Each pair must convert both ways; the second row has multibyte UTF-8 characters.
            Assert.Equal(encoded, BasicEncryption.EncryptStringBase64(plain));
            Assert.Equal(plain, BasicEncryption.DecryptStringBase64(encoded));
        }

        [Fact]
        public void WebClientGzip_asks_for_gzip_and_unpacks_it()
        {
            using (var server = new LocalHttpServer(r =>
            {
                string accepted;
                // Without gzip in Accept-Encoding, the plain reply makes the final assertion fail
                // with a readable value.
                if (!r.Headers.TryGetValue("Accept-Encoding", out accepted) || !accepted.Contains("gzip"))
                    return HttpAnswer.Text("not asked for gzip");
                var packed = new MemoryStream();
                // The GZipStream is disposed before ToArray so that all compressed bytes are
                // flushed into packed; the 8 bytes are the body of "unpacked".
                using (var gzip = new GZipStream(packed, CompressionMode.Compress))
                    gzip.Write(HttpAnswer.Text("unpacked").Body, 0, 8);
                var answer = new HttpAnswer { Body = packed.ToArray() };
                answer.Headers["Content-Encoding"] = "gzip";
                return answer;
            }))
            {
                Assert.Equal("unpacked", new WebClientGzip().DownloadString(server.Url));
            }
        }
    }
}
