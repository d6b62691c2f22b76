using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CylaRen.Helpers
{
    /// <summary>
    /// Encrypts text with DES (CBC, PKCS7) under a fixed key and IV and returns Base64, so the
    /// same text always gives the same result; passwords travel in this form.
    /// </summary>
    public class FileCryptor
    {
        static readonly byte[] Key = Encoding.ASCII.GetBytes("Cy1aR3n!");
        static readonly byte[] IV = Encoding.ASCII.GetBytes("8uFf3r#7");

        public static FileCryptor GetInstance { get; } = new FileCryptor();

        public string EncryptDES(string text)
        {
            using (DES des = DES.Create())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
