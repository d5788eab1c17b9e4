/*
 * Encrypts and decrypts image bytes with a key pair chosen by algorithm id from the central key
 * table that BusinessWebScan.ObtieneLlaveCentral returns. Each call builds a BusinessWebScan from
 * the provider and connection string held here and reads the first table of its result. It picks
 * the row whose CifradoID column matches, then hands that row's PublicKey and Keypair text to a
 * DES, RSA or AES object. An id of 0 skips the key row and passes the bytes through untouched.
 */
using System.Data;
using System.Data.Common;
using System.Linq;
using Syvirix.DAL;
using SyviRix.Criptografia;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// Holds only the provider name and connection string; no key material is kept between calls,
    /// so every call queries the key table again.
    /// </summary>
    class BusinessSecurity
    {
        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }

        public BusinessSecurity(string BdbProvider, string BconnectionString)
        {
            BDbProvider = BdbProvider;
            BConnectionString = BconnectionString;
        }


        /// <summary>
        /// Realiza el proceso para cifrar los datos
        /// </summary>
        /// <param name="Imagen">Imagen a encriptar</param>
        /// <param name="CifradoID">Identificador del algoritmo de encriptado</param>
        public byte[] Encryp(byte[] Imagen, int CifradoID)
        {
            string strPublicKeySource = string.Empty;
            string strPrivateKeyPairSource = string.Empty;
            string strError = string.Empty;

            DataSet dsCenLlavePublica = null;

            BusinessWebScan cls_sc = new BusinessWebScan(this.BDbProvider, this.BConnectionString);

            // The key table is fetched on every call, even when CifradoID is 0 and no key is used.
            dsCenLlavePublica = cls_sc.ObtieneLlaveCentral();

            if (CifradoID != 0)
            {

                // object.Equals compares type as well as value, so a row matches only when its
                // CifradoID cell is a boxed Int32 equal to the id; if several rows match, the
                // first in table order wins.
                var row = dsCenLlavePublica.Tables[0].AsEnumerable().Where(p => p["CifradoID"].Equals(CifradoID)).FirstOrDefault();
                strPublicKeySource = row["PublicKey"].ToString();
                strPrivateKeyPairSource = row["Keypair"].ToString();

                // The same algorithm for each id as Decryp: 1 DES, 2 RSA, otherwise AES.
                switch (CifradoID)
                {
                    case 1:
                        return new DES().Encrypt(Imagen, strPublicKeySource, strPrivateKeyPairSource, ref strError);
                    case 2:
                        // RSA receives only the PublicKey text; the Keypair value read above is
                        // not passed to it.
                        return new RSA().Encrypt(Imagen, strPublicKeySource, ref strError);
                }
                AES aes = new AES();
                return aes.Encrypt(Imagen, strPublicKeySource, strPrivateKeyPairSource, ref strError);
            };

            // Reached only when CifradoID is 0; the caller gets back the same array it passed in,
            // not a copy.
            return Imagen;
        }

        /// <summary>
        /// Realiza la decodificación de informacion cifrada en la base de datos.
        /// </summary>
        public byte[] Decryp(byte[] Imagen, int CifradoID)
        {

            string strPublicKeySource = string.Empty;
            string strPrivateKeyPairSource = string.Empty;
            string strError = string.Empty;

            DataSet dsCenLlavePublica = null;
            BusinessWebScan cls_sc = new BusinessWebScan(this.BDbProvider, this.BConnectionString);
            dsCenLlavePublica = cls_sc.ObtieneLlaveCentral();

            if (CifradoID != 0)
            {
                var row = dsCenLlavePublica.Tables[0].AsEnumerable().Where(p => p["CifradoID"].Equals(CifradoID)).FirstOrDefault();
                strPublicKeySource = row["PublicKey"].ToString();
                strPrivateKeyPairSource = row["Keypair"].ToString();
            }

            // Unlike Encryp, each id is matched explicitly; any id other than 0 to 3 falls to
            // default and the method returns null, so callers must handle a null result.
            switch (CifradoID)
            {
                case 0:
                    //Sin criptografía
                    {
                        return Imagen;
                    }
                case 1:
                    //Encriptado DES
                    {
                        DES des = new DES();
                        return des.Decrypt(Imagen, strPublicKeySource, strPrivateKeyPairSource, ref strError);
                    }
                case 2:
                    //Encriptado RSA
                    {
                        RSA rsa = new RSA();
                        // As in Encryp, RSA decryption is given only the PublicKey text.
                        return rsa.Decrypt(Imagen, strPublicKeySource, ref strError);
                    }
                case 3:
                    //Encriptado AES
                    {
                        AES aes = new AES();
                        return aes.Decrypt(Imagen, strPublicKeySource, strPrivateKeyPairSource, ref strError);

                    }
                default:
                    break;

            }
            return null;
        }

    }
}
