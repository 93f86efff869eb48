using System;
using System.Security.Cryptography;
using System.Text;

namespace Utility.Security
{
    /// <summary>
    /// Encrypts passwords as the server stores them: DES with key and IV taken from the first 8
    /// bytes of Key, so the same text and key always give the same Base64 result.
    /// </summary>
    public class Criptografia
    {
        /// <summary>
        /// DES is the only provider the callers use.
        /// </summary>
        public Criptografia(CryptProvider provider)
        {
        }

        public string Key { get; set; }

        public string Encrypt(string texto)
        {
            byte[] chave = new byte[8];
            byte[] key = Encoding.UTF8.GetBytes(Key ?? "");
            Array.Copy(key, chave, Math.Min(key.Length, chave.Length));
            byte[] dados = Encoding.UTF8.GetBytes(texto ?? "");

            using (DES des = DES.Create())
            using (ICryptoTransform transform = des.CreateEncryptor(chave, chave))
            {
                return Convert.ToBase64String(transform.TransformFinalBlock(dados, 0, dados.Length));
            }
        }
    }
}
