using System;
using System.IO;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    /// <summary>
    /// RSA over a document's bytes, with the central key of its CifradoID. Key format: the string
    /// (the key row's PublicKey, the only one the callers pass) is the key in .NET XML form,
    /// RSA.ToXmlString(true): decrypting needs its private part. The data is a run of blocks of
    /// the key's size, each one chunk of the plain bytes encrypted with OAEP (SHA-1) padding.
    /// A failure returns null and leaves its message in the error string.
    /// </summary>
    public class RSA
    {
        public byte[] Encrypt(byte[] data, string publicKey, ref string error)
        {
            try
            {
                using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create())
                using (MemoryStream cifrado = new MemoryStream())
                {
                    rsa.FromXmlString(publicKey);
                    // The largest chunk that OAEP (SHA-1) takes: the key's size less 42 bytes.
                    int bloque = rsa.KeySize / 8 - 42;
                    for (int i = 0; i < data.Length; i += bloque)
                    {
                        byte[] parte = rsa.Encrypt(data.AsSpan(i, Math.Min(bloque, data.Length - i)).ToArray(), RSAEncryptionPadding.OaepSHA1);
                        cifrado.Write(parte, 0, parte.Length);
                    }
                    return cifrado.ToArray();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public byte[] Decrypt(byte[] data, string publicKey, ref string error)
        {
            try
            {
                using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create())
                using (MemoryStream plano = new MemoryStream())
                {
                    rsa.FromXmlString(publicKey);
                    int bloque = rsa.KeySize / 8;
                    for (int i = 0; i < data.Length; i += bloque)
                    {
                        byte[] parte = rsa.Decrypt(data.AsSpan(i, Math.Min(bloque, data.Length - i)).ToArray(), RSAEncryptionPadding.OaepSHA1);
                        plano.Write(parte, 0, parte.Length);
                    }
                    return plano.ToArray();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
    }
}
