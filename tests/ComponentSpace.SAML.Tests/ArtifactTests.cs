/*
 * Checks the byte layouts of both artifact types by Base64 decoding their ToString output and
 * comparing slices against a fixed handle. It then checks that the string constructors, the byte
 * constructor and IsValid reject wrong type codes and lengths. CreateAssertionHandle is checked
 * for length, padding and freshness. The tests share only the read-only handle array.
 */
using System;
using System.Linq;
using ComponentSpace.SAML.Profiles;
using Xunit;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// The browser artifact layouts: type 1 (type code, source ID, handle) and type 2 (type code, handle, location).
    /// </summary>
    public class ArtifactTests
    {
        /// <summary>
        /// Bytes 100 through 119 give twenty nonzero values that stand apart from the zero-filled
        /// inputs used below.
        /// </summary>
        private static readonly byte[] handle = Enumerable.Range(100, 20).Select(i => (byte)i).ToArray();

        [Fact]
        public void Type1_LaysOutTypeCodeSourceIdAndHandle()
        {
            byte[] sourceId = BrowserArtifactProfile.CreateSourceId("https://idp.example.com");
            byte[] bytes = Convert.FromBase64String(new BrowserArtifactProfile.ArtifactType1(sourceId, handle).ToString());

            // The 2 type code bytes, 20 source ID bytes and 20 handle bytes give 42.
            Assert.Equal(42, bytes.Length);
            Assert.Equal(new byte[] { 0, 1 }, bytes.Take(2));
            Assert.Equal(sourceId, bytes.Skip(2).Take(20));
            Assert.Equal(handle, bytes.Skip(22));
            // A second call with the same URL gives the same source ID.
            Assert.Equal(sourceId, BrowserArtifactProfile.CreateSourceId("https://idp.example.com"));
        }

        [Fact]
        public void Type2_CarriesTheSourceLocationAfterTheHandle()
        {
            string artifact = new BrowserArtifactProfile.ArtifactType2(handle, "https://idp.example.com/artifact").ToString();
            BrowserArtifactProfile.ArtifactType2 parsed = new BrowserArtifactProfile.ArtifactType2(artifact);

            Assert.Equal(handle, parsed.AssertionHandle);
            Assert.Equal("https://idp.example.com/artifact", parsed.SourceLocation);
            Assert.True(BrowserArtifactProfile.ArtifactType2.IsValid(artifact));
            Assert.False(BrowserArtifactProfile.ArtifactType1.IsValid(artifact));
        }

        [Fact]
        public void Artifacts_RejectWrongTypeCodesAndLengths()
        {
            string type2 = new BrowserArtifactProfile.ArtifactType2(handle, new string('x', 20)).ToString();

            // 42 bytes like a type 1 artifact, but with type code 2.
            Assert.Throws<SAMLSerializationException>(() => new BrowserArtifactProfile.ArtifactType1(type2));
            Assert.Throws<SAMLSerializationException>(() => new BrowserArtifactProfile.ArtifactType1(Convert.ToBase64String(new byte[22])));
            // These three bytes have type code 2 and leave a one-byte body, shorter than the
            // 20-byte handle alone.
            Assert.Throws<SAMLSerializationException>(() => new BrowserArtifactProfile.ArtifactType2(Convert.ToBase64String(new byte[] { 0, 2, 1 })));
            // A 19-byte source ID is refused at construction, before anything is encoded.
            Assert.Throws<SAMLSerializationException>(() => new BrowserArtifactProfile.ArtifactType1(new byte[19], handle));
            Assert.False(BrowserArtifactProfile.ArtifactType1.IsValid("not an artifact"));
            Assert.False(BrowserArtifactProfile.ArtifactType2.IsValid("not an artifact"));
        }

        [Fact]
        public void AssertionHandle_IsTwentyBytesFromAFreshGuid()
        {
            byte[] first = BrowserArtifactProfile.CreateAssertionHandle();

            Assert.Equal(20, first.Length);
            // Only the first 16 bytes vary; the last 4 are zero.
            Assert.Equal(new byte[4], first.Skip(16));
            Assert.NotEqual(first, BrowserArtifactProfile.CreateAssertionHandle());
        }
    }
}
