/*
 * Provides password-based AES helpers. A key is derived from the password and salt, then used with
 * AES-CBC and PKCS7 padding. EncryptAes and DecryptAes derive the key with default settings, so
 * data can be decrypted only with the same password and salt. The salt is not stored in the
 * ciphertext, so the caller must keep it.
 */
using System;
using System.Text;
using PCLCrypto;

namespace ZALTALIA
{
    public static class Crypto
    {
        public static byte[] CreateSalt(int lengthInBytes)
        {
            return WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        /// <summary>
        /// The defaults give a 32-byte key (AES-256) from 1000 iterations. Changing either default
        /// makes data encrypted earlier undecryptable.
        /// </summary>
        public static byte[] CreateDerivedKey(String password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        public static byte[] EncryptAes(string data, String password, byte[] salt)
        {
            byte[] key = CreateDerivedKey(password, salt);

            PCLCrypto.ICryptographicKey CsymKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);

            return WinRTCrypto.CryptographicEngine.Encrypt(CsymKey, Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// A wrong password or salt yields a different key, so decryption fails on its padding
        /// check or returns meaningless text.
        /// </summary>
        public static string DecryptAes(byte[] data, String password, byte[] salt)
        {
            byte[] key = CreateDerivedKey(password, salt);

            PCLCrypto.ICryptographicKey CsymKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);

            var bRet = WinRTCrypto.CryptographicEngine.Decrypt(CsymKey, data);

            return Encoding.UTF8.GetString(bRet, 0, bRet.Length);
        }
    }

    
}
