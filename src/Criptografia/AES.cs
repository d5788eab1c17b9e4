using System;
using System.Security.Cryptography;

namespace SyviRix.Criptografia
{
    /// <summary>
    /// AES (CBC, PKCS7 padding) over a document's bytes, with the central key of its CifradoID.
    /// Key formats: PublicKey is the AES key in Base64 (16, 24 or 32 bytes), Keypair the IV in
    /// Base64 (16 bytes). A failure returns null and leaves its message in the error string.
    /// </summary>
    public class AES
    {
        public byte[] Encrypt(byte[] data, string publicKey, string keypair, ref string error)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(publicKey);
                    return aes.EncryptCbc(data, Convert.FromBase64String(keypair));
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public byte[] Decrypt(byte[] data, string publicKey, string keypair, ref string error)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(publicKey);
                    return aes.DecryptCbc(data, Convert.FromBase64String(keypair));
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
