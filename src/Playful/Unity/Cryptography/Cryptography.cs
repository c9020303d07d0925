/*
 * Encrypts and decrypts byte arrays with Triple DES in CBC mode. The key is taken from the UTF-8
 * bytes of serviceConfigId, cut to the key size and XORed with the bytes of userOnlineId. The IV
 * is the bytes of titleId, cut to the block size. Cipher padding is off, so data is zero-padded to
 * whole blocks before encryption. Any exception makes encryption or decryption return null, and
 * both directions need the same three strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Playful.Unity.Cryptography
{
    public class Cryptography
    {
        /// <summary>
        /// With the provider's default 192-bit key this needs at least 24 bytes. A 30-byte string
        /// is cut to its first 24 bytes, and a 5-byte user id changes only the first 5 key bytes.
        /// Bytes of the user id beyond the key length are ignored.
        /// </summary>
        private static byte[] GetKeyMaterial(int expectedBitCount, string serviceConfigId, string userOnlineId)
        {
            byte[] configBytes = Encoding.UTF8.GetBytes(serviceConfigId);
            byte[] key = null;
            if (expectedBitCount / 8 > configBytes.Length || expectedBitCount % 8 != 0)
            {
                throw new ArgumentException("Invalid key size");
            }
            if (expectedBitCount / 8 == configBytes.Length)
            {
                key = configBytes;
            }
            else
            {
                key = new byte[expectedBitCount / 8];
                Buffer.BlockCopy(configBytes, 0, key, 0, expectedBitCount / 8);
            }
            byte[] userBytes = Encoding.UTF8.GetBytes(userOnlineId);
            for (int i = 0; i < userBytes.Length && i < key.Length; i++)
            {
                key[i] = (byte)(key[i] ^ userBytes[i]);
            }
            return key;
        }

        /// <summary>
        /// With the 64-bit block this takes the first 8 bytes of titleId. A shorter string throws,
        /// which the callers turn into a null result.
        /// </summary>
        private static byte[] GetInitializationVector(int expectedBitCount, string titleId)
        {
            byte[] titleBytes = Encoding.UTF8.GetBytes(titleId);
            if (expectedBitCount / 8 > titleBytes.Length || expectedBitCount % 8 != 0)
            {
                throw new ArgumentException("Invalid initialization vector size");
            }
            if (expectedBitCount / 8 == titleBytes.Length)
            {
                return titleBytes;
            }
            byte[] iv = new byte[expectedBitCount / 8];
            Buffer.BlockCopy(titleBytes, 0, iv, 0, expectedBitCount / 8);
            return iv;
        }

        /// <summary>
        /// Pads 13 bytes with an 8-byte block as (8 - 13 % 8) % 8 = 3 zero bytes, giving 16. The
        /// outer modulo makes an exact multiple, such as 16 bytes, get no padding.
        /// </summary>
        private static byte[] PadData(byte[] data, uint padding)
        {
            uint paddingLength = (padding - (uint)data.Length % padding) % padding;
            uint paddedLength = (uint)data.Length + paddingLength;
            byte[] padded = new byte[paddedLength];
            Buffer.BlockCopy(data, 0, padded, 0, data.Length);
            for (uint i = 0u; i < paddingLength; i++)
            {
                padded[data.Length + i] = 0;
            }
            return padded;
        }

        /// <summary>
        /// Cuts the data down to whole blocks, so 20 bytes become 16. The zero padding added by
        /// PadData is not removed.
        /// </summary>
        private static byte[] UnpadData(byte[] data, uint padding)
        {
            uint unpaddedLength = (uint)data.Length - (uint)data.Length % padding;
            byte[] unpadded = new byte[unpaddedLength];
            Buffer.BlockCopy(data, 0, unpadded, 0, unpadded.Length);
            return unpadded;
        }

        /// <summary>
        /// Reads stream.Length bytes into one buffer from the current position, then uses the array
        /// overload, so the stream must report its Length.
        /// </summary>
        public static byte[] EncryptData(Stream stream, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
            byte[] encrypted = EncryptData(buffer, serviceConfigId, titleId, userOnlineId);
            return encrypted;
        }

        public static byte[] EncryptData(byte[] data, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] result = null;
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                tripleDes.Padding = PaddingMode.None;
                tripleDes.Mode = CipherMode.CBC;
                byte[] key = GetKeyMaterial(tripleDes.KeySize, serviceConfigId, userOnlineId);
                byte[] iv = GetInitializationVector(tripleDes.BlockSize, titleId);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, tripleDes.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                data = PadData(data, (uint)tripleDes.BlockSize / 8u);
                cryptoStream.Write(data, 0, data.Length);
                result = memoryStream.ToArray();
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Lowercase hex, two characters per byte: {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder builder = new StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
            {
                builder.AppendFormat("{0:x2}", ba[i]);
            }
            return builder.ToString();
        }

        public static byte[] DecryptData(byte[] data, string serviceConfigId, string titleId, string userOnlineId)
        {
            byte[] result = null;
            try
            {
                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                tripleDes.Padding = PaddingMode.None;
                tripleDes.Mode = CipherMode.CBC;
                data = UnpadData(data, (uint)tripleDes.BlockSize / 8u);
                MemoryStream memoryStream = new MemoryStream(data);
                byte[] key = GetKeyMaterial(tripleDes.KeySize, serviceConfigId, userOnlineId);
                byte[] iv = GetInitializationVector(tripleDes.BlockSize, titleId);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, tripleDes.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                // The output is sized to the whole-block input, so the trailing zero bytes added
                // by PadData remain in the plaintext.
                result = new byte[data.Length];
                cryptoStream.Read(result, 0, result.Length);
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }
    }
}
