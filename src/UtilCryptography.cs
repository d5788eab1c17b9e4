/*
 * Encrypts and decrypts strings with DES, using an eight-character key derived from a host name
 * and a fixed IV. Encrypt writes the text plus a line break and returns Base64; Decrypt reverses
 * this and drops that line break. Both sides must derive the key from the same host name or Host
 * setting to agree.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net;

namespace Syvirix.WSImagenes
{
      public sealed class UtilCryptography
    {
        private string EncryptionKey = string.Empty;
        private byte[] IV = new byte[8] {   0xEF, 0x34, 0x56, 0x78,
                                            0x90, 0xAB, 0xCD, 0x21};
        /// <summary>
        /// Inicializa la Clase
        /// </summary>
        /// <remarks>
        /// Lee de App.config el parámetro "UseKeyGen"; si está activo genera la llave a partir del parámetro "Host", si no a partir del nombre del equipo
        /// </remarks>
        public UtilCryptography()
        {
            // UseKeyGen is read as a number. A value of 0 or a missing setting selects the local
            // DNS host name, and any nonzero value selects the Host setting; either name is
            // lower-cased before the key is derived. Non-numeric text throws FormatException.
            if (!Convert.ToBoolean(Convert.ToInt16( System.Configuration.ConfigurationManager.AppSettings["UseKeyGen"])))
                EncryptionKey = GetKey(Dns.GetHostName().ToLower());
            else
            {
                EncryptionKey = GetKey(System.Configuration.ConfigurationManager.AppSettings["Host"].ToLower());
            }
        }
        /// <summary>
        /// Desencripta un string utilizando el algoritmo DES
        /// </summary>
        /// <param name="String">String a desencriptar</param>
        /// <returns>String desencriptado</returns>
        public string Decrypt(string String)
        {
            try
            {
                using MemoryStream ms = new MemoryStream(Convert.FromBase64String(String));
                byte[] key = System.Text.Encoding.ASCII.GetBytes(EncryptionKey);
                using DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                using CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key,IV),
                  CryptoStreamMode.Read);
                using StreamReader sr = new StreamReader(cs);
                // The whole text, less the line break that Encrypt's WriteLine ends it with.
                string val = sr.ReadToEnd();
                if (val.EndsWith("\n")) val = val.Remove(val.Length - (val.EndsWith("\r\n") ? 2 : 1));
                sr.Close(); sr.Dispose();
                cs.Close(); cs.Dispose();
                ms.Close(); ms.Dispose();
                return val;
            }
            catch (Exception e)
            {
                // Callers see a plain Exception carrying only the original message.
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Encripta un string utilizando el algoritmo DES
        /// </summary>
        /// <param name="String">String a encriptar</param>
        /// <returns>String encriptado</returns>
        public string Encrypt(string String)
        {
            try
            {
                using MemoryStream ms = new MemoryStream();
                byte[] key = System.Text.Encoding.ASCII.GetBytes(EncryptionKey);
                using DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                using CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key,IV),
                    CryptoStreamMode.Write);
                using StreamWriter sw = new StreamWriter(cs);
                sw.WriteLine(String);
                // Closing the writer flushes it through the CryptoStream, which writes the final
                // padded block; reading ms before this point would miss that block. ToArray still
                // works after the stream is closed.
                sw.Close(); sw.Dispose();
                cs.Close(); cs.Dispose();
                byte[] b = ms.ToArray();
                ms.Close(); ms.Dispose();
                return Convert.ToBase64String(b);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        private string GetKey(string str)
        {
            try
            {
                // len is the string length cast to byte, so it wraps for strings longer than 255
                // characters.
                byte len = (byte)str.Length;
                long vres = 0;
                string key, x;
                for (int i = 0; i < len; i++)
                    vres += Convert.ToInt32(Convert.ToChar(str.Substring(i,1)));
                // Integer division followed by multiplication rounds the character sum down to a
                // multiple of len; for example, "ab" sums 97 + 98 = 195, averages 97 and gives y =
                // 194.
                vres /= len;
                int y = (int)(vres * len);

                key = "";
                x = (y + 1230000).ToString("X");
                key += x.Substring(x.Length - 6, 6);
                x = (y + 1155000).ToString("X");
                key += x.Substring(x.Length - 6, 6);
                x = (y + 2117500).ToString("X");
                key += x.Substring(0, 6);
                // Keeps eight characters, which become the eight ASCII key bytes DES needs; the
                // additions keep every hex string at least six digits long.
                key = key.Substring(0, 8);

                return key;
            }
            catch
            {
                throw;
            }
        }

    }
}
