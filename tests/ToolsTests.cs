/*
 * Exercises the helper layer with no database: the string cipher round trip and its raw DES form,
 * bitmap loading, colour conversion and TIFF output, file save, read and delete helpers, storage
 * path building per version, copying DataRow columns into typed properties, and the XML fragments
 * of the parameter classes. Every test builds its own inputs, and the only shared state is one
 * temporary folder created when the class is first used. The image tests rely on System.Drawing,
 * so where a result depends on the GDI+ implementation (libgdiplus on Linux), the expected outcome
 * is pinned to what that implementation does.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BusinessWsImagenes.DataObject;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>String encryption, images and files, storage paths, rows and XML parameters.</summary>
    public class ToolsTests
    {
        /// <summary>
        /// Created once for the class and never removed here; tests write under distinct names
        /// (doc.tif, lote) so they don't collide inside it.
        /// </summary>
        private static readonly String Carpeta = Directory.CreateTempSubdirectory("wsi-tools").FullName;

        /// <summary>A bitmap whose columns are the given grays, two rows high.</summary>
        private static Bitmap Grises(params int[] grises)
        {
            // 24 bpp with equal R, G and B gives each column a known gray; the second row lets
            // tests read y = 1 and check that a conversion covers rows past the first.
            Bitmap bmp = new Bitmap(grises.Length, 2, PixelFormat.Format24bppRgb);
            for (int x = 0; x < grises.Length; x++)
                for (int y = 0; y < 2; y++) bmp.SetPixel(x, y, Color.FromArgb(grises[x], grises[x], grises[x]));
            return bmp;
        }

        [Fact]
        public void Encrypt_GivesDesWithTheKeyOfHost_AndDecryptReadsItBack()
        {
            // The round trip comes first, so the raw check below only has to prove the wire
            // format.
            UtilCryptography cripto = new UtilCryptography();
            String cifrado = cripto.Encrypt("usuario:clave");
            Assert.Equal("usuario:clave", cripto.Decrypt(cifrado));

            // App.config: UseKeyGen=1, Host=localhost, whose key is 12C87311.
            using (DES des = DES.Create())
            using (ICryptoTransform descifra = des.CreateDecryptor(Encoding.ASCII.GetBytes("12C87311"), new byte[] { 0xEF, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0x21 }))
            {
                // Decrypting the Base64 bytes directly shows that the plaintext carries a trailing
                // Environment.NewLine, which Decrypt strips; a client decrypting by hand sees that
                // terminator.
                byte[] datos = Convert.FromBase64String(cifrado);
                Assert.Equal("usuario:clave" + Environment.NewLine, Encoding.UTF8.GetString(descifra.TransformFinalBlock(datos, 0, datos.Length)));
            }
            // Text that is not Base64 fails on decoding; eight zero bytes decode fine, but the
            // test expects the decryption itself to throw.
            Assert.ThrowsAny<Exception>(() => cripto.Decrypt("no es base64"));
            Assert.ThrowsAny<Exception>(() => cripto.Decrypt(Convert.ToBase64String(new byte[8])));
        }

        [Fact]
        public void SaveImage_OfAPngMadeHere_StopsWhereLibgdiplusSavesNoBitonalTiff()
        {
            byte[] png;
            using (Bitmap bmp = Grises(20, 20, 250, 250))
            using (MemoryStream ms = new MemoryStream())
            {
                // The PNG is written in memory, so GetImage receives bytes from a known encoder.
                bmp.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            Bitmap imagen = ToolImage.GetImage(png);
            // GetImage keeps the source's RawFormat and size, 4 columns by 2 rows.
            Assert.Equal((ImageFormat.Png, 4, 2), (imagen.RawFormat, imagen.Width, imagen.Height));

            // Its last step saves a 1 bpp CCITT3 TIFF, which GDI+ on Windows writes and libgdiplus refuses.
            Assert.Throws<NotImplementedException>(() => ToolImage.SaveImage(Path.Combine(Carpeta, "doc.tif"), imagen));
        }

        [Fact]
        public void ImageConversions_KeepSizeAndColours_AndBitonalCutsAtFiveHundredOf765()
        {
            using (Bitmap bmp = Grises(100, 150, 180, 255))
            {
                // 300 dpi is set explicitly so the checks below show that ConvertToRGB carries the
                // resolution over, not just the pixels.
                bmp.SetResolution(300, 300);
                Bitmap rgb = ToolImage.ConvertToRGB(bmp);
                Assert.Equal(PixelFormat.Format32bppArgb, rgb.PixelFormat);
                Assert.Equal(300f, rgb.HorizontalResolution);
                // Column 1 held gray 150 and reads back unchanged in the 32 bpp ARGB copy.
                Assert.Equal(Color.FromArgb(150, 150, 150).ToArgb(), rgb.GetPixel(1, 0).ToArgb());

                // 150 * 3 = 450 stays black, 180 * 3 = 540 turns white, from 24 bpp and from 32 bpp alike.
                foreach (Bitmap origen in new[] { bmp, rgb })
                {
                    // Both the original 24 bpp bitmap and its 32 bpp copy go through the same
                    // threshold.
                    Bitmap bitonal = ToolImage.ConvertToBitonal(origen);
                    Assert.Equal(PixelFormat.Format1bppIndexed, bitonal.PixelFormat);
                    // Row 1 is read, and R alone is enough because each pixel of a 1 bpp indexed
                    // image comes back either black (0) or white (255) in every channel.
                    Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { bitonal.GetPixel(0, 1).R, bitonal.GetPixel(1, 1).R, bitonal.GetPixel(2, 1).R, bitonal.GetPixel(3, 1).R });
                }
            }
            // The default Bitmap constructor gives 32 bpp ARGB, so pure red and pure green isolate
            // the channel weights of the gray conversion.
            using (Bitmap color = new Bitmap(2, 1))
            {
                color.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
                color.SetPixel(1, 0, Color.FromArgb(0, 255, 0));
                Bitmap gris = ToolImage.ConvertToGrayscale(color);
                // Pure red gives 76 and pure green 150, matching 255 × 0.299 ≈ 76 and 255 × 0.587
                // ≈ 150.
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), gris.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(150, 150, 150).ToArgb(), gris.GetPixel(1, 0).ToArgb());

                byte[] tiff = ToolImage.GetThumbnailInfo(color);
                // "II" followed by '*' (42) is the little-endian TIFF header, and reloading the
                // bytes reports Tiff as the format.
                Assert.Equal("II*", Encoding.ASCII.GetString(tiff, 0, 3));
                Assert.Equal(ImageFormat.Tiff, ToolImage.GetImage(tiff).RawFormat);
            }
            // Null in gives null out for both helpers, while bytes that aren't an image throw.
            Assert.Null(ToolImage.GetThumbnailInfo(null));
            Assert.Null(ToolImage.GetImage(null));
            Assert.ThrowsAny<Exception>(() => ToolImage.GetImage(Encoding.ASCII.GetBytes("no es una imagen")));
        }

        [Fact]
        public void HsmFiles_SaveReadDelete_AndFailOnTheirErrorPaths()
        {
            // A subfolder is created so that HSM_DelDirectory has to remove a non-empty tree.
            String dir = Path.Combine(Carpeta, "lote");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            String archivo = Path.Combine(dir, "0001.tif");
            byte[] datos = { 1, 2, 3, 4, 5 };

            ToolImage.HSM_SaveFile(archivo, datos);
            // A second save to an existing path throws IOException rather than overwriting the
            // file.
            Assert.Throws<IOException>(() => ToolImage.HSM_SaveFile(archivo, datos));
            // getByte returns exactly the file's five bytes.
            using (FileStream fs = File.OpenRead(archivo)) Assert.Equal(datos, ToolImage.getByte(fs));
            // A stream without Length that gives its bytes in more than one read.
            byte[] grande = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            MemoryStream comprimido = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the compressor is disposed;
            // disposing it flushes the compressed data into the stream.
            using (GZipStream gz = new GZipStream(comprimido, CompressionMode.Compress, true)) gz.Write(grande, 0, grande.Length);
            comprimido.Position = 0;
            // GZipStream has no Length and hands back its 10,000 bytes over several reads, so this
            // checks that getByte keeps reading until the end of the stream.
            using (GZipStream gz = new GZipStream(comprimido, CompressionMode.Decompress)) Assert.Equal(grande, ToolImage.getByte(gz));

            ToolImage.HSM_DelFile(archivo);
            Assert.False(File.Exists(archivo));
            // Deleting a file that no longer exists is silent.
            ToolImage.HSM_DelFile(archivo);
            // A path ending in a separator names a folder, and the error message asks the caller
            // to check the path.
            Assert.Contains("Verifique la Ruta", Assert.ThrowsAny<Exception>(() => ToolImage.HSM_DelFile(dir + "/")).Message);

            ToolImage.HSM_DelDirectory(dir);
            Assert.False(Directory.Exists(dir));
            // A second delete of the same folder throws, with a message saying the directory does
            // not exist.
            Assert.Contains("No existe el directorio", Assert.ThrowsAny<Exception>(() => ToolImage.HSM_DelDirectory(dir)).Message);
        }

        [Fact]
        public void Clonar_CopiesTheWritableProperties()
        {
            // Every property gets a non-default value, so a property that was skipped would show
            // up in the comparison.
            clsExtension origen = new clsExtension { ExtID = 4, Descripcion = ".pdf", Manejador = "visor", Activo = true, Sizemax = 10 };
            clsExtension destino = new clsExtension();
            ToolImage.Clonar(origen, destino);
            Assert.Equal((4, ".pdf", "visor", true, 10), (destino.ExtID, destino.Descripcion, destino.Manejador, destino.Activo, destino.Sizemax));
        }

        [Fact]
        public void ToolHSM_BuildsThePathsOfEachVersion()
        {
            // Version 1 appends the stored relative path to the root. Version 2 ignores that path
            // and joins expId, lote and the docId padded with the mask (42 → 000042) using
            // backslashes. Version 3 gives no image path.
            Assert.Equal("/hsm/7/L1/0001.tif", ToolHSM.GetRutaIMG(1, "/hsm", "7/L1/0001.tif", 7, "L1", 42, "000000"));
            Assert.Equal("/hsm/7\\L1\\000042", ToolHSM.GetRutaIMG(2, "/hsm", "", 7, "L1", 42, "000000"));
            Assert.Equal("", ToolHSM.GetRutaIMG(3, "/hsm", "Package", 7, "L1", 42, "000000"));

            // For the lote folder, version 1 drops the file name from the stored path, versions 2
            // and 3 both give the backslash form with a trailing separator, and version 4 gives an
            // empty string.
            Assert.Equal("/hsm/7/L1", ToolHSM.GetRutaLote(1, "/hsm", "7/L1/0001.tif", 7, "L1"));
            Assert.Equal("/hsm/7\\L1\\", ToolHSM.GetRutaLote(2, "/hsm", "", 7, "L1"));
            Assert.Equal("/hsm/7\\L1\\", ToolHSM.GetRutaLote(3, "/hsm", "Package", 7, "L1"));
            Assert.Equal("", ToolHSM.GetRutaLote(4, "/hsm", "Package", 7, "L1"));

            // The UNC root that version 1 builds on Windows is a plain name on Linux.
            Assert.EndsWith("/7/L1", ToolHSM.GetEstructuraRutaLote(1, "7/L1/0001.tif", 7, "L1"));
            // Without the root, versions 2 and 3 give just expId and lote.
            Assert.Equal("7\\L1\\", ToolHSM.GetEstructuraRutaLote(2, "", 7, "L1"));
            Assert.Equal("7\\L1\\", ToolHSM.GetEstructuraRutaLote(3, "Package", 7, "L1"));
            // Version 1 needs a stored path it can split; a bare word, an empty string, null or
            // text without a separator each throw, and the message names the lote in brackets.
            foreach (String ruta in new[] { "Package", "", null, "separador" })
            {
                Assert.Contains("[L1]", Assert.ThrowsAny<Exception>(() => ToolHSM.GetRutaLote(1, "/hsm", ruta, 7, "L1")).Message);
                Assert.Contains("[L1]", Assert.ThrowsAny<Exception>(() => ToolHSM.GetEstructuraRutaLote(1, ruta, 7, "L1")).Message);
            }
        }

        /// <summary>
        /// A target with one property per common scalar type, so each column exercises a different
        /// conversion.
        /// </summary>
        public class Destino
        {
            public String Texto { get; set; }
            public Int16 Corto { get; set; }
            public Int32 Entero { get; set; }
            public Int64 Largo { get; set; }
            public Double Doble { get; set; }
            public Decimal Dec { get; set; }
            public Boolean Activo { get; set; }
            public DateTime Fecha { get; set; }
        }

        [Fact]
        public void SetPropertiesValues_ConvertsEachColumnToItsProperty_AndSkipsNullsAndOthers()
        {
            DataTable tabla = new DataTable();
            // Texto is an int column while all the others are strings, so conversion runs in both
            // directions; Sobra has no matching property.
            foreach (String columna in new[] { "Texto", "Corto", "Entero", "Largo", "Doble", "Dec", "Activo", "Fecha", "Sobra" })
                tabla.Columns.Add(columna, columna == "Texto" ? typeof(int) : typeof(String));
            tabla.Rows.Add(12, "3", "40000", "5000000000", "1.5", "2.25", "True", "2026-01-01", "x");
            Destino destino = new Destino();
            Tools.SetPropertiesValues(tabla.Rows[0], destino);
            // 12 becomes "12", numbers and booleans parse from text, 5000000000 fits the Int64,
            // Sobra is ignored, and Fecha is expected to keep its default value.
            Assert.Equal(("12", (short)3, 40000, 5000000000L, 1.5, 2.25m, true, default(DateTime)),
                (destino.Texto, destino.Corto, destino.Entero, destino.Largo, destino.Doble, destino.Dec, destino.Activo, destino.Fecha));

            // A fresh row holds DBNull in every column except Entero.
            DataRow nula = tabla.NewRow();
            nula["Entero"] = "7";
            Tools.SetPropertiesValues(nula, destino);
            // Null columns leave their properties untouched, so Texto keeps "12" from the first
            // row while Entero becomes 7.
            Assert.Equal(("12", 7), (destino.Texto, destino.Entero));
        }

        [Fact]
        public void SerializeToXML_GivesTheBareParamAndRowFragments()
        {
            StringParam nombres = new StringParam();
            nombres.Names.AddRange(new[] { "UsaValija", "RutaTemporal" });
            // The fragments have no XML declaration or namespace attributes; line endings are
            // normalized so the check holds on both Windows and Linux.
            Assert.Equal("<Reg>\n  <Param>UsaValija</Param>\n  <Param>RutaTemporal</Param>\n</Reg>", nombres.SerializeToXML().Replace("\r\n", "\n"));
            // With no names, the root serializes as a self-closing element.
            Assert.Equal("<Reg />", new StringParam().SerializeToXML());

            LoteDocs docs = new LoteDocs();
            // An ID above the Int32 range checks that docId is written as a full 64-bit value;
            // IsNew maps to the insert attribute as lowercase true or false.
            docs.Documentos.Add(new LoteDoc { ID = 5000000000, Type = 3, IsNew = true });
            docs.Documentos.Add(new LoteDoc { ID = 6, Type = 4 });
            Assert.Equal("<Rows>\n  <Row docId=\"5000000000\" tipoDoc=\"3\" insert=\"true\" />\n  <Row docId=\"6\" tipoDoc=\"4\" insert=\"false\" />\n</Rows>",
                docs.SerializeToXML().Replace("\r\n", "\n"));
        }
    }
}
