// Stands in for PCLCrypto: random bytes, PBKDF2 (HMAC-SHA1) and AES, handed on to System.Security.Cryptography.
using System;
using Crypto = System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// This enum has only four AES members. The library's enum also lists other algorithms, such as
    /// DES, TripleDES, RC2 and RC4, and further AES modes.
    /// </summary>
    public enum SymmetricAlgorithm { AesCbc, AesCbcPkcs7, AesEcb, AesEcbPkcs7 }

    public interface ICryptographicKey : IDisposable { int KeySize { get; } }
    public interface ICryptographicBuffer { byte[] GenerateRandom(int length); }
    public interface IDeriveBytes { byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes); }
    public interface ISymmetricKeyAlgorithmProvider { SymmetricAlgorithm Algorithm { get; } int BlockLength { get; } ICryptographicKey CreateSymmetricKey(byte[] keyMaterial); }
    public interface ISymmetricKeyAlgorithmProviderFactory { ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm); }
    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public static class WinRTCrypto
    {
        public static ICryptographicBuffer CryptographicBuffer { get; } = new Implementation();
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new Implementation();
        public static ICryptographicEngine CryptographicEngine { get; } = new Implementation();
    }

    public static class NetFxCrypto
    {
        public static IDeriveBytes DeriveBytes { get; } = new Implementation();
    }

    sealed class Implementation : ICryptographicBuffer, IDeriveBytes, ISymmetricKeyAlgorithmProviderFactory, ICryptographicEngine
    {
        public byte[] GenerateRandom(int length) => Crypto.RandomNumberGenerator.GetBytes(length);

        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes) =>
            Crypto.Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, Crypto.HashAlgorithmName.SHA1, countBytes);

        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new AesProvider(algorithm);

        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => Transform(key, data, iv, true);
        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => Transform(key, data, iv, false);

        static byte[] Transform(ICryptographicKey key, byte[] data, byte[] iv, bool encrypt)
        {
            var k = (AesKey)key;
            using (var aes = Crypto.Aes.Create())
            {
                aes.Key = k.Material;
                var padding = k.Algorithm == SymmetricAlgorithm.AesCbcPkcs7 || k.Algorithm == SymmetricAlgorithm.AesEcbPkcs7 ? Crypto.PaddingMode.PKCS7 : Crypto.PaddingMode.None;
                if (k.Algorithm == SymmetricAlgorithm.AesEcb || k.Algorithm == SymmetricAlgorithm.AesEcbPkcs7)
                    return encrypt ? aes.EncryptEcb(data, padding) : aes.DecryptEcb(data, padding);
                var vector = iv ?? new byte[aes.BlockSize / 8];
                return encrypt ? aes.EncryptCbc(data, vector, padding) : aes.DecryptCbc(data, vector, padding);
            }
        }
    }

    sealed class AesProvider : ISymmetricKeyAlgorithmProvider
    {
        public AesProvider(SymmetricAlgorithm algorithm) => Algorithm = algorithm;
        public SymmetricAlgorithm Algorithm { get; }
        public int BlockLength => 16;
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey(Algorithm, (byte[])keyMaterial.Clone());
    }

    sealed class AesKey : ICryptographicKey
    {
        public AesKey(SymmetricAlgorithm algorithm, byte[] material) { Algorithm = algorithm; Material = material; }
        public SymmetricAlgorithm Algorithm { get; }
        public byte[] Material { get; }
        public int KeySize => Material.Length * 8;
        public void Dispose() { }
    }
}
