using System;
using System.Security.Cryptography;
using System.Text;
using BelleLia.DataAccess;

namespace BelleLia.Helper
{
    class CryptographyHelper
    {
        #region Encrypt/Decrypt text

        public static string Encrypt(string toEncrypt)
        {
            try
            {
                if (toEncrypt != null)
                {
                    string Key = "YOUR_ENCRYPTION_KEY";
                    byte[] inputBytesB = Encoding.UTF8.GetBytes(toEncrypt);
                    if (inputBytesB.Length != 0)
                    {
                        byte[] inputBytesA = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(Key));
                        //Set Services 
                        TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                        DES.Key = inputBytesA;
                        DES.Mode = CipherMode.ECB;
                        DES.Padding = PaddingMode.PKCS7;
                        //Create encrypted data 
                        ICryptoTransform cTransform = DES.CreateEncryptor();
                        byte[] Result = cTransform.TransformFinalBlock(inputBytesB, 0, inputBytesB.Length);
                        //Clear All resourcr 
                        DES.Clear();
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

        public static string Decrypt(string cipherString)
        {
            try
            {
                string Key = "YOUR_ENCRYPTION_KEY";
                byte[] inputBytesA, clearBytes;
                byte[] inputBytesB = Convert.FromBase64String(cipherString);

                using (MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider())
                {
                    inputBytesA = hash.ComputeHash(Encoding.UTF8.GetBytes(Key));
                    hash.Clear();
                }

                if (inputBytesB.Length != 0)
                {
                    using (TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider())
                    {
                        DES.Key = inputBytesA;
                        DES.Mode = CipherMode.ECB;
                        DES.Padding = PaddingMode.PKCS7;
                        ICryptoTransform cTransform = DES.CreateDecryptor();
                        clearBytes = cTransform.TransformFinalBlock(inputBytesB, 0, inputBytesB.Length);
                        DES.Clear();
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

        public static String Encrypt(String toEncrypt, Boolean useHashing)
        {
            try
            {
                byte[] inputBytesA;
                byte[] inputBytesB = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

                var key = @"YOUR_ENCRYPTION_KEY";

                // If hashing use get hash key
                if (useHashing)
                {
                    MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                    inputBytesA = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                    hash.Clear();
                }
                else
                    inputBytesA = System.Text.Encoding.UTF8.GetBytes(key);

                // Set protocols 
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Key = inputBytesA;
                DES.Mode = CipherMode.ECB;
                DES.Padding = PaddingMode.PKCS7;

                //Create encrypted data 
                ICryptoTransform cTransform = DES.CreateEncryptor();
                byte[] Result = cTransform.TransformFinalBlock(inputBytesB, 0, inputBytesB.Length);
                DES.Clear();

                //Return as base64 
                return Convert.ToBase64String(Result, 0, Result.Length);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Encrypt() func ");
                return String.Empty;
            }
        }

        public static string Decrypt(string cipherString, bool useHashing)
        {
            try
            {
                byte[] inputBytesA;
                byte[] inputBytesB = Convert.FromBase64String(cipherString);
                var key =  @"YOUR_ENCRYPTION_KEY";

                if (useHashing)
                {
                    MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                    inputBytesA = hash.ComputeHash(Encoding.UTF8.GetBytes(key));
                    hash.Clear();
                }
                else
                    inputBytesA = Encoding.UTF8.GetBytes(key);

                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Key = inputBytesA;
                DES.Mode = CipherMode.ECB;
                DES.Padding = PaddingMode.PKCS7;
                ICryptoTransform cTransform = DES.CreateDecryptor();
                byte[] clearBytes = cTransform.TransformFinalBlock(inputBytesB, 0, inputBytesB.Length);
                DES.Clear();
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
