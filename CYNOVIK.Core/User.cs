using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;

namespace CYNOVIK.Core
{
    /// <summary>
    /// The user
    /// </summary>
    public class User
    {
        /// <summary>
        /// Used when no key is passed. Any key's UTF-8 bytes become the Triple DES key, which must
        /// be 16 or 24 bytes long or setting Key throws.
        /// </summary>
        private const string DEFAULT_KEY = "PLACEHOLDER_KEY_24_BYTES";
        public const string DEFAULT_USER_NAME = "Guest";
        public const string DEFAULT_USER_FULLNAME = "Guest";
        public const string DEFAULT_USER_DESCRIPTION = "Default account for everybody";
        public const string DEFAULT_PASSWORD = "password";

        public int ID {get; set;}

        [Required]
        public string Name {get; set;}

        [Required]
        public string FullName { get; set; }

        [Required]
        public string Password {get; set;}

        [Required]
        public bool IsAdministrator {get; set;}
              
        public string Description {get; set;}

        /// <summary>
        /// Encrypts with Triple DES in ECB mode with PKCS7 padding to 8-byte blocks. A 5-byte
        /// password becomes 8 bytes, or 12 Base64 characters, and an 8-byte password becomes 16
        /// bytes, or 24 characters. A null input throws.
        /// </summary>
        public static string EncryptPassword(string input, string key = DEFAULT_KEY)
        {
            byte[] byteInput = System.Text.Encoding.UTF8.GetBytes(input);
            TripleDESCryptoServiceProvider tdCryptoService = new TripleDESCryptoServiceProvider();
            tdCryptoService.Key = System.Text.Encoding.UTF8.GetBytes(key);
            tdCryptoService.Mode = System.Security.Cryptography.CipherMode.ECB;
            tdCryptoService.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            ICryptoTransform transform = tdCryptoService.CreateEncryptor();
            byte[] output = transform.TransformFinalBlock(byteInput, 0, byteInput.Length);
            // Clears the provider's state once the single block transform is done.
            tdCryptoService.Clear();
            return Convert.ToBase64String(output, 0, output.Length);
        }

        /// <summary>
        /// Reverses EncryptPassword and needs the same key. A null or empty input returns an empty
        /// string without decrypting.
        /// </summary>
        public static string DecryptPassword(string input, string key = DEFAULT_KEY)
        {
            if (string.IsNullOrEmpty(input)) { return ""; }
            // Input that is not valid Base64 throws FormatException.
            byte[] byteInput = Convert.FromBase64String(input);
            TripleDESCryptoServiceProvider tdCryptoService = new TripleDESCryptoServiceProvider();
            tdCryptoService.Key = System.Text.Encoding.UTF8.GetBytes(key);
            tdCryptoService.Mode = System.Security.Cryptography.CipherMode.ECB;
            tdCryptoService.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            ICryptoTransform transform = tdCryptoService.CreateDecryptor();
            byte[] output = transform.TransformFinalBlock(byteInput, 0, byteInput.Length);
            tdCryptoService.Clear();
            return Encoding.UTF8.GetString(output);
        }
    }
}
