using System;
using System.Security.Cryptography;
using System.Text;

namespace PELTENOR.DataHub
{
    /// <summary>
    /// Secure storage wrapper class.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        /// Uses DPAPI with LocalMachine scope, so any process on this machine can decrypt the
        /// result, but it cannot be decrypted on another machine. A null plaintext throws from
        /// Encoding.GetBytes before any encryption.
        /// </summary>
        public static byte[] Encrypt(string plaintext)
        {
            // Convert the plaintext to a byte[]
            var plaintextBytes = Encoding.UTF8.GetBytes(plaintext);

            // Encrypt the bytes using DPAPI and return
            return ProtectedData.Protect(plaintextBytes, null, DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// Throws CryptographicException if the data was protected on a different machine or has
        /// been altered.
        /// </summary>
        public static string Decrypt(byte[] encryptedData)
        {
            // Convert the encryptedData to an unencrypted byte[]
            var unprotectedBytes = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);

            // Convert the byte[] to a string and return
            return Encoding.UTF8.GetString(unprotectedBytes);
        }

        /// <summary>
        /// Same protection as Encrypt, returned as Base64 so it can be stored as text. Read it back
        /// only with DecryptFromBase64.
        /// </summary>
        public static string EncryptToBase64(string plaintext)
        {
            // Convert the plaintext to a byte[]
            var plaintextBytes = Encoding.UTF8.GetBytes(plaintext);

            // Encrypt the bytes using DPAPI and return
            var encryptedData = ProtectedData.Protect(plaintextBytes, null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Throws FormatException for invalid Base64 before DPAPI is reached.
        /// </summary>
        public static string DecryptFromBase64(string base64EncryptedData)
        {
            // Decode the base64 string
            var encryptedData = Convert.FromBase64String(base64EncryptedData);

            // Convert the encryptedData to an unencrypted byte[]
            var unprotectedBytes = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(unprotectedBytes);
        }
    }
}
