using System;

namespace SyviRix.Criptografia
{
    /// <summary>
    /// DES (CBC, PKCS7 padding) over a document's bytes, with the central key of its CifradoID.
    /// Key formats: PublicKey is the DES key in Base64 (8 bytes), Keypair the IV in Base64
    /// (8 bytes). A failure returns null and leaves its message in the error string.
    /// </summary>
    public class DES
    {
        public byte[] Encrypt(byte[] data, string publicKey, string keypair, ref string error)
        {
            try
            {
                using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
                {
                    des.Key = Convert.FromBase64String(publicKey);
                    return des.EncryptCbc(data, Convert.FromBase64String(keypair));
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
                using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
                {
                    des.Key = Convert.FromBase64String(publicKey);
                    return des.DecryptCbc(data, Convert.FromBase64String(keypair));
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
