/*
 * Round-trips a save through Cryptography's cipher, checks that key strings too short to use make
 * either direction return null instead of throwing, and pins CrCFast to the BZIP2 variant of
 * CRC-32. Each test starts from a reset engine loop.
 */
using System.Text;
using Playful.Unity.Cryptography;
using Xunit;

namespace Tests.Save
{
    // The save data's cipher and checksum.
    public class CryptographyTests
    {
        const string ServiceConfig = "0123456789abcdefghijklmnop";
        const string Title = "title-01";

        public CryptographyTests() { UnityEngine.EngineLoop.Reset(); }

        [Fact]
        public void EncryptedSaveDecryptsOnlyForItsUser()
        {
            byte[] save = Encoding.UTF8.GetBytes("level 3, 120 coins");
            byte[] sealedData = Cryptography.EncryptData(save, ServiceConfig, Title, "lucky");

            // The save is 18 UTF-8 bytes, which round up to three 8-byte blocks, so 24 bytes come
            // out and the decrypted result ends in 6 zero bytes.
            Assert.Equal(24, sealedData.Length); // padded with zeros to whole 8-byte blocks
            Assert.NotEqual(save, sealedData[..save.Length]);
            byte[] opened = Cryptography.DecryptData(sealedData, ServiceConfig, Title, "lucky");
            Assert.Equal(save, opened[..save.Length]);
            Assert.All(opened[save.Length..], b => Assert.Equal(0, b));
            // With another last argument the same data decrypts to different bytes, so that
            // argument takes part in the key.
            Assert.NotEqual(save, Cryptography.DecryptData(sealedData, ServiceConfig, Title, "someone else")[..save.Length]);
        }

        [Fact]
        public void KeyMaterialTooShortFailsWithoutResult()
        {
            Assert.Null(Cryptography.EncryptData(new byte[8], "short", Title, "lucky"));
            Assert.Null(Cryptography.DecryptData(new byte[8], ServiceConfig, "tiny", "lucky"));
        }

        [Fact]
        public void CrcIsTheStandardBzip2Checksum()
        {
            Assert.Equal(0xFC891918u, new CrCFast().DoCrc(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
