/*
 * Turns text into Base64-encoded TripleDES ciphertext and back, using ECB mode, PKCS7 padding and
 * a key built from a fixed string inside each method. Text becomes UTF-8 bytes, is encrypted in
 * one TransformFinalBlock call, and the result is Base64-encoded; decryption reverses these steps.
 * The one-argument pair always uses the MD5 hash of the string as the key, while the two-argument
 * pair hashes only when useHashing is true, so a value must be decrypted with a matching key
 * choice. Every method logs exceptions through WebExceptionHandel.AddToLogFile and returns
 * String.Empty rather than throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using BelleLia.DataAccess;

namespace BelleLia.Helper
{
    class CryptographyHelper
    {
        #region Encrypt/Decrypt text

        /// <summary>
        /// Null or empty input returns String.Empty without encrypting, so an empty result can mean
        /// either empty input or a logged failure.
        /// </summary>
        public static string Encrypt(string toEncrypt)
        {
            try
            {
                if (toEncrypt != null)
                {
                    string Key = "YOUR_ENCRYPTION_KEY";
                    byte[] inputBytes = Encoding.UTF8.GetBytes(toEncrypt);
                    if (inputBytes.Length != 0)
                    {
                        // MD5 yields 16 bytes, a length TripleDES accepts as a key.
                        // Decrypt(string) and the useHashing-true overloads derive the key the
                        // same way, which lets them read each other's output.
                        byte[] keyBytes = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(Key));
                        //Set Services 
                        TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
                        tripleDES.Key = keyBytes;
                        tripleDES.Mode = CipherMode.ECB;
                        tripleDES.Padding = PaddingMode.PKCS7;
                        //Create encrypted data 
                        ICryptoTransform cTransform = tripleDES.CreateEncryptor();
                        // PKCS7 pads to the next multiple of the 8-byte block and adds a whole
                        // block when the length already fits. For example, 5 bytes become 8 bytes
                        // of ciphertext (12 Base64 characters), and 8 bytes become 16 (24
                        // characters).
                        byte[] Result = cTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                        //Clear All resourcr 
                        tripleDES.Clear();
                        return Convert.ToBase64String(Result, 0, Result.Length);
                    }
                    else
                        return String.Empty;
                }
                else
                    return String.Empty;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Encrypt() func ");
                return String.Empty;
            }
        }

        /// <summary>
        /// Null input or non-Base64 text makes FromBase64String throw. Text made with another key
        /// fails the padding check in the final transform. Each of these is logged and returns
        /// String.Empty, and an empty string also returns String.Empty.
        /// </summary>
        public static string Decrypt(string cipherString)
        {
            try
            {
                string Key = "YOUR_ENCRYPTION_KEY";
                byte[] keyBytes, clearBytes;
                byte[] inputBytes = Convert.FromBase64String(cipherString);

                using (MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider())
                {
                    keyBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(Key));
                    hash.Clear();
                }

                if (inputBytes.Length != 0)
                {
                    using (TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider())
                    {
                        tripleDES.Key = keyBytes;
                        tripleDES.Mode = CipherMode.ECB;
                        tripleDES.Padding = PaddingMode.PKCS7;
                        ICryptoTransform cTransform = tripleDES.CreateDecryptor();
                        clearBytes = cTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                        tripleDES.Clear();
                    }
                    return Encoding.UTF8.GetString(clearBytes);
                }
                else
                    return String.Empty;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Encrypt() func ");
                return String.Empty;
            }
        }

        /// <summary>
        /// This overload has no null or empty check. Null makes GetBytes throw, while an empty
        /// string still encrypts to one padding block of 12 Base64 characters. With useHashing
        /// true, output equals Encrypt(toEncrypt) for non-empty input, since ECB uses no random IV.
        /// </summary>
        public static String Encrypt(String toEncrypt, Boolean useHashing)
        {
            try
            {
                byte[] keyBytes;
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

                var key = @"YOUR_ENCRYPTION_KEY";

                // If hashing use get hash key
                if (useHashing)
                {
                    MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                    keyBytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                    hash.Clear();
                }
                else
                    keyBytes = System.Text.Encoding.UTF8.GetBytes(key);

                // Set protocols 
                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
                tripleDES.Key = keyBytes;
                tripleDES.Mode = CipherMode.ECB;
                tripleDES.Padding = PaddingMode.PKCS7;

                //Create encrypted data 
                ICryptoTransform cTransform = tripleDES.CreateEncryptor();
                byte[] Result = cTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                tripleDES.Clear();

                //Return as base64 
                return Convert.ToBase64String(Result, 0, Result.Length);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Encrypt() func ");
                return String.Empty;
            }
        }

        /// <summary>
        /// useHashing must match the value used at encryption. Otherwise the key differs,
        /// decryption fails in the catch, and String.Empty is returned.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            try
            {
                byte[] keyBytes;
                byte[] inputBytes = Convert.FromBase64String(cipherString);
                var key =  @"YOUR_ENCRYPTION_KEY";

                if (useHashing)
                {
                    MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                    keyBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(key));
                    hash.Clear();
                }
                else
                    keyBytes = Encoding.UTF8.GetBytes(key);

                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
                tripleDES.Key = keyBytes;
                tripleDES.Mode = CipherMode.ECB;
                tripleDES.Padding = PaddingMode.PKCS7;
                ICryptoTransform cTransform = tripleDES.CreateDecryptor();
                byte[] clearBytes = cTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                tripleDES.Clear();
                return Encoding.UTF8.GetString(clearBytes);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Encrypt() func ");
                return String.Empty;
            }
        }
        #endregion
    }
}
