/*
 * Stores text on disk as AES ciphertext and reads it back, with one key and IV made from the UTF-8
 * bytes of two constants. The public methods wrap the private encrypt and decrypt helpers. The two
 * write methods catch every exception, print its message and return false, while ReadEncryptedFile
 * lets exceptions reach its caller. A file written by WriteEncryptedFile can be read back by
 * ReadEncryptedFile or by WriteUnencryptedFile, because all three use the same key and IV.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace TelviRel
{
    public static class Encryption
    {
        /// <summary>
        /// The UTF-8 byte count of this string sets the AES key size, so it must be 16, 24 or 32
        /// bytes or assigning Key throws. IV_seed must likewise encode to exactly 16 bytes.
        /// </summary>
        private const string key_seed   = @"REPLACE_WITH_32_CHAR_AES_KEY____";
        private const string IV_seed    = @"REPLACE_16CH_IV_";

        /// <summary>
        /// Overwrites any existing file at path. It returns false on any failure, including empty
        /// content, which the encrypt helper rejects with an exception.
        /// </summary>
        public static bool WriteEncryptedFile(string path, string content)
        {
            try
            {
                File.WriteAllBytes(path, Encryption.EncryptStringToBytes_Aes(content, Encoding.UTF8.GetBytes(key_seed), Encoding.UTF8.GetBytes(IV_seed)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The destination comes first and the encrypted source second; the decrypted text is
        /// written to destinationPath.
        /// </summary>
        public static bool WriteUnencryptedFile(string destinationPath, string path)
        {
            try
            {
                File.WriteAllText(destinationPath, Encryption.DecryptStringFromBytes_Aes(File.ReadAllBytes(path), Encoding.UTF8.GetBytes(key_seed), Encoding.UTF8.GetBytes(IV_seed)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// There is no try/catch here, so a missing file, a wrong key or corrupt ciphertext throws
        /// to the caller.
        /// </summary>
        public static string ReadEncryptedFile(string path)
        {
            return Encryption.DecryptStringFromBytes_Aes(File.ReadAllBytes(path), Encoding.UTF8.GetBytes(key_seed), Encoding.UTF8.GetBytes(IV_seed));
        }

        // Encrypt
        static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0) throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0) throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0) throw new ArgumentNullException("Key");

            byte[] encrypted;
            // AesManaged defaults to CBC with PKCS7 padding, so the output is the UTF-8 byte count
            // rounded up to the next multiple of 16; for example, 20 bytes of text give 32 bytes
            // of ciphertext.
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key          = Key;
                aesAlg.IV           = IV;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key,
                    aesAlg.IV);
                using (MemoryStream msEncrypt   = new MemoryStream())
                {
                    using (CryptoStream csEncrypt   = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt   = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs after the StreamWriter is disposed, which also closes the
                        // CryptoStream and flushes the final padded block; reading the buffer
                        // earlier would miss that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        // Decrypt
        static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("Key");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    // ReadToEnd pulls every byte through the decryptor, so a wrong key or corrupt
                    // data usually fails here with a padding CryptographicException.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }

            }

            return plaintext;

        }
    }
}
