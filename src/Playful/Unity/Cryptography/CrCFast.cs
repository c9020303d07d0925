/*
 * Computes a 32-bit CRC one byte at a time. The constructor builds a 256-entry remainder table
 * once per instance, and DoCrc then does one table lookup per message byte, starting the remainder
 * at all ones and XORing it with all ones at the end.
 */
namespace Playful.Unity.Cryptography
{
    public class CrCFast
    {
        private static readonly int skCrcTableSize = 256;
        private static readonly int skWidth = 32;
        private static readonly int skTopBit = 1 << (skWidth - 1);
        private static readonly uint skPolynomial = 79764919u;
        private static readonly uint skFinalXorValue = 4294967295u;
        private static readonly uint skInitialRemainder = 4294967295u;

        private uint[] crcTable;

        public CrCFast()
        {
            CrcInit();
        }

        /// <summary>
        /// Each entry is the remainder left after placing its index byte in the top 8 bits and
        /// doing eight shift-and-XOR steps of polynomial division.
        /// </summary>
        private void CrcInit()
        {
            crcTable = new uint[skCrcTableSize];
            for (int dividend = 0; dividend < skCrcTableSize; dividend++)
            {
                uint remainder = (uint)(dividend << (skWidth - 8));
                for (int bit = 8; bit > 0; bit--)
                {
                    if ((remainder & skTopBit) != 0)
                    {
                        remainder = (remainder << 1) ^ skPolynomial;
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                }
                crcTable[dividend] = remainder;
            }
        }

        public uint DoCrc(byte[] message)
        {
            uint remainder = skInitialRemainder;
            int length = message.Length;
            for (int i = 0; i < length; i++)
            {
                // The top byte of the running remainder, XORed with the message byte, picks the
                // entry; shifting left by 8 drops that byte. An empty array returns 0, because the
                // initial and final values are equal.
                byte data = (byte)(message[i] ^ (remainder >> (skWidth - 8)));
                remainder = crcTable[data] ^ (remainder << 8);
            }
            return remainder ^ skFinalXorValue;
        }
    }
}
