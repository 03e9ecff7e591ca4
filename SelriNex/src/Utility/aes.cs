/*
 * Encrypts or decrypts a whole byte array in one call with Rijndael in ECB mode and PKCS7 padding,
 * the block and key sizes picked by the two enums.
 */
using System;
using System.Security.Cryptography;

namespace SelriNex.Utility
{
    /// <summary>AES (Rijndael) of the given block and key size, ECB with PKCS7 padding.</summary>
    public class aes
    {
        public enum nBlock { B128 = 128, B192 = 192, B256 = 256 }
        public enum nKey { K128 = 128, K192 = 192, K256 = 256 }

        /// <summary>
        /// The ref arrays are only read; output is padded up to a whole block, so 20 bytes with
        /// B128 gives 32 and exactly 16 bytes also gives 32.
        /// </summary>
        public byte[] EncryptData(ref byte[] data, ref byte[] key, nBlock block, nKey keySize)
        {
            using (var r = Create(key, block, keySize))
            using (var t = r.CreateEncryptor())
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// A wrong key usually leaves invalid padding, and TransformFinalBlock then throws a
        /// CryptographicException.
        /// </summary>
        public byte[] DecryptData(ref byte[] data, ref byte[] key, nBlock block, nKey keySize)
        {
            using (var r = Create(key, block, keySize))
            using (var t = r.CreateDecryptor())
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        private static RijndaelManaged Create(byte[] key, nBlock block, nKey keySize)
        {
            // The key is cut or zero-padded to the chosen size: a 20-byte key with K128 keeps its
            // first 16 bytes, a 10-byte key with K256 gets 22 zeros.
            var k = new byte[(int)keySize / 8];
            Array.Copy(key, k, Math.Min(key.Length, k.Length));
            return new RijndaelManaged { BlockSize = (int)block, KeySize = (int)keySize, Key = k, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };
        }
    }
}
