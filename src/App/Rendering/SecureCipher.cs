/*
 * Encrypts and decrypts ASCII strings with Triple DES in ECB mode and exchanges the ciphertext as
 * Base64. The key is the MD5 hash of a string read from StringTable entry 71. Both methods set Key
 * and Mode on one shared static provider before creating their transform.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Rendering
{
    internal static class SecureCipher
    {
        #region Private, Internal variables

        private static readonly TripleDESCryptoServiceProvider CryptoService = new TripleDESCryptoServiceProvider();
        private static readonly MD5CryptoServiceProvider HashService = new MD5CryptoServiceProvider();

        #endregion

        #region Private, Internal Methods

        /// <summary>
        /// MD5 yields 16 bytes, a valid Triple DES key length.
        /// </summary>
        internal static byte[] ComputeKeyHash(String cKeystr)
        {

            return HashService.ComputeHash(Encoding.ASCII.GetBytes(cKeystr));
        }

        internal static string Decrypt(string cSource)
        {
            try 
	        {	        
                CryptoService.Key = ComputeKeyHash(StringTable.ReadString(71));
                CryptoService.Mode = CipherMode.ECB;
                byte[] buffer = Convert.FromBase64String(cSource);
                return Encoding.ASCII.GetString(CryptoService.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
	        }
	        catch (Exception)
	        {
                // Malformed Base64 or a padding error ends here as an empty string, which looks
                // the same as decrypting empty plaintext.
                return String.Empty;
	        }
        }

        internal static string Encrypt(string cSource)
        {
            CryptoService.Key = ComputeKeyHash(StringTable.ReadString(71));
            CryptoService.Mode = CipherMode.ECB;
            // Non-ASCII characters become '?' under ASCII encoding, so they do not survive a round
            // trip.
            byte[] buffer = Encoding.ASCII.GetBytes(cSource);
        	return Convert.ToBase64String(CryptoService.CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length));
        }
        #endregion
    }
}
