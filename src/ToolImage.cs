using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Syvirix.WSImagenes
{
    /// <summary>
    /// GDI+ helpers that turn images into 200 dpi bitonal CCITT3 TIFF files, plus stream,
    /// reflection and file utilities.
    /// </summary>
    public class ToolImage
    {

        public static Bitmap GetImage(byte[] abyt)
        {
            try
            {
                if (abyt == null) return null;
                // GDI+ needs the stream for as long as the bitmap lives, so the MemoryStream is
                // not disposed here.
                Bitmap img = new Bitmap(new MemoryStream(abyt));
                
                return img;
            }
            catch (Exception e)
            {
                // Callers get a plain Exception that carries only the message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Enables a 24-bppRGB image data to be converted into a 32bbpARGB encoded image stream
        /// That's compatible with the .Net GDI+ Libraries.
        /// </summary>
        /// <returns></returns>
        public static Bitmap ConvertToRGB(Bitmap original)
        {


            //Create the formatted bitmap
            Bitmap bmOut = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
            // Setting the DPI first keeps DrawImageUnscaled from rescaling by the DPI ratio. The
            // caller owns the new bitmap; the original is untouched.
            bmOut.SetResolution(original.HorizontalResolution, original.VerticalResolution);

            Graphics g = Graphics.FromImage(bmOut);

            g.DrawImageUnscaled(original, 0, 0, original.Width, original.Height);
            g.Dispose();

            return bmOut;
        }



        /// <summary>
        /// Converts an image of any depth into a bitonal image with
        /// a threshold color of 500 (out of a possible 765)
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>

        public static Bitmap ConvertToBitonal(Bitmap original)
        {

            Bitmap source = null;

            // Any other format, including 32bppPArgb, is redrawn into a 32bpp ARGB copy, so the
            // loop below can assume 4 bytes per pixel.
            if (original.PixelFormat != PixelFormat.Format32bppArgb)
            {

                // If original bitmap is not already in 32 BPP, ARGB format, then convert
                source = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
                source.SetResolution(original.HorizontalResolution, original.VerticalResolution);
                Graphics g = Graphics.FromImage(source);
                g.DrawImageUnscaled(original, 0, 0);
                g.Dispose();
            }
            else
            {
                source = original;
            }

            // Lock source bitmap in memory
            BitmapData sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Copy image data to binary array
            int imageSize = sourceData.Stride * sourceData.Height;
            byte[] sourceBuffer = new byte[imageSize + 1];
            Marshal.Copy(sourceData.Scan0, sourceBuffer, 0, imageSize);

            // Unlock source bitmap
            source.UnlockBits(sourceData);

            // Create destination bitmap
            Bitmap destination = new Bitmap(source.Width, source.Height, PixelFormat.Format1bppIndexed);

            // Lock destination bitmap in memory
            BitmapData destinationData = destination.LockBits(new Rectangle(0, 0, destination.Width, destination.Height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

            // Create destination buffer
            imageSize = destinationData.Stride * destinationData.Height;
            byte[] destinationBuffer = new byte[imageSize + 1];

            int sourceIndex = 0;
            int destinationIndex = 0;
            int pixelTotal = 0;
            int byteValue = 0;

            // Pixels fill each byte starting at the most significant bit, so the leftmost of every
            // 8 pixels lands in 0x80.
            int bit = 0x80;
            // Compared with the sum of the B, G and R bytes (offsets 0 to 2), so the range is 0 to
            // 765 and alpha is ignored. Gray 170 sums to 510 and sets the bit, which is white in
            // the default 1bpp palette. Gray 166 sums to 498 and stays black.
            int threshold = 500;

            int srcHeight = source.Height;
            int srcWidth = source.Width;

            // Iterate lines
            for (int y = 0; y < srcHeight; y++)
            {

                // Rows start at y * Stride, not y * width, because GDI+ pads every row to a
                // multiple of 4 bytes.
                sourceIndex = y * sourceData.Stride;
                destinationIndex = y * destinationData.Stride;

                // Each row restarts the byte. With width 10, the second byte holds 2 pixels in its
                // top bits, and its padding bits stay 0.
                byteValue = 0;

                bit = 0x80;

                // Iterate pixels
                for (int x = 0; x < srcWidth; x++)
                {

                    // Get pixel value
                    byte mValue = sourceBuffer[sourceIndex];

                    // Calculate total (ATTN: Max 765)
                    pixelTotal = mValue + sourceBuffer[sourceIndex + 1] + sourceBuffer[sourceIndex + 2];

                    // Test threshold
                    if (pixelTotal > threshold)
                    {
                        byteValue += bit;
                    }

                    // Next bit
                    if (bit == 1)
                    {
                        // Write the byte
                        destinationBuffer[destinationIndex] = (byte)byteValue;
                        destinationIndex++;

                        // Reset the byte
                        byteValue = 0;
                        bit = 0x80;
                    }
                    else
                    {
                        bit >>= 1;
                    }

                    // Scan next pixel
                    sourceIndex += 4;
                }

                // Write the last byte
                if (bit != 0x80)
                    destinationBuffer[destinationIndex] = (byte)byteValue;
            }

            // Copy binary image data to destination bitmap
            Marshal.Copy(destinationBuffer, 0, destinationData.Scan0, imageSize);

            // Unlock destination bitmap
            destination.UnlockBits(destinationData);

            // Dispose of source if not originally supplied bitmap
            if (source != original)
                source.Dispose();

            // Return
            return destination;

        }
        /// <summary>
        /// Converts an image into grayscale
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Bitmap ConvertToGrayscale(Bitmap source)
        {
            // The source's resolution and alpha are not copied; every output pixel is opaque.
            Bitmap imgrgb = new Bitmap(source.Width, source.Height);

            for (int y = 0; y <= imgrgb.Height - 1; y++)
            {
                for (int x = 0; x <= imgrgb.Width - 1; x++)
                {

        Color getPixelColor = source.GetPixel(x, y);                    

        // The luma weights sum to 1, so the result stays within 0 to 255. For example, (200, 100,
        // 50) gives 124.5, which Convert.ToInt32 rounds to even: 124.
        int voutColor = Convert.ToInt32(getPixelColor.R * 0.3 + getPixelColor.G * 0.59 + getPixelColor.B * 0.11);
                    imgrgb.SetPixel(x, y, Color.FromArgb(voutColor, voutColor, voutColor));
                }

            }

            return imgrgb;
        }
        /// <summary>
        /// Gets Thumbnail info of a bitmap
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static byte[] GetThumbnailInfo(Bitmap bmp)
        {
            try
            {
                // The whole image is encoded as TIFF at full size, with no scaling. A null bitmap
                // returns null.
                if (bmp != null)
                {
                    MemoryStream ms = new MemoryStream();
                    bmp.Save(ms, ImageFormat.Tiff);
                    return ms.ToArray();
                }
                return null;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Retrieves image codec for a given MIME type
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int vIndice = 0;
            ImageCodecInfo[] imageCodec = null;

            // Get the installed codecs
            imageCodec = ImageCodecInfo.GetImageEncoders();

            // Find the first one that matches the mime type
            vIndice = 0;

            for (; vIndice <= imageCodec.Length - 1; vIndice++)
            {
                // Exact, case-sensitive MIME comparison. Returns null when no installed encoder
                // matches.
                if (imageCodec[vIndice].MimeType == mimeType)
                {
                    return imageCodec[vIndice];
                }
            }

            // Didn't find one
            return null;
        }

        /// <summary>
        /// Writes originalBitmap to FileName as a 200 dpi bitonal TIFF with CCITT Group 3
        /// compression. A null bitmap writes nothing.
        /// </summary>
        public static void SaveImage(string FileName, Bitmap originalBitmap)
        {
            int nNewWidth = 0;
            int nNewHeight = 0;
            Bitmap tmpBitmap = null;
            Bitmap bmpBitmap = null;
            Graphics graphics = null;
            ImageAttributes attributes = null;
            Bitmap bitmapBitonal = null;

            try
            {
                if (originalBitmap != null)
                {
                    tmpBitmap = ConvertToRGB(originalBitmap);

                    nNewWidth = tmpBitmap.Width;
                    nNewHeight = tmpBitmap.Height;

                    // Create the new bitmap and associated graphics object
                    bmpBitmap = new Bitmap(nNewWidth, nNewHeight);
                    graphics = Graphics.FromImage(bmpBitmap);

                    Rectangle rectDestination = new Rectangle(0, 0, nNewWidth, nNewHeight);
                    Rectangle srcRect = new Rectangle(0, 0, nNewWidth, nNewHeight);

                    attributes = new ImageAttributes();
                    ColorMatrix cm = null;

                    // Each output channel gets .3R + .59G + .11B, the same weights
                    // ConvertToGrayscale uses; alpha passes through.
                    cm = new System.Drawing.Imaging.ColorMatrix(new float[][] {
                        new float[] {.3f, .3f, .3f, 0, 0},
						new float[] {.59f, .59f, .59f, 0, 0},
						new float[] {.11f, .11f, .11f, 0, 0},
						new float[] {0, 0, 0, 1, 0},
						new float[] {0, 0, 0, 0, 1}});

                    attributes.SetColorMatrix(cm);
                    graphics.DrawImage(tmpBitmap,
                        rectDestination, 0, 0, nNewWidth, nNewHeight, GraphicsUnit.Pixel, attributes);


                    // Store the resized and original image with the indicated format tag
                    Bitmap bitmap = ConvertToGrayscale(bmpBitmap);
                    graphics.Dispose();

                    bmpBitmap.Dispose();
                    // The grayscale result takes over bmpBitmap, so the finally block disposes it.
                    // The drawn bitmap was disposed just above.
                    bmpBitmap = bitmap;

                    // CCITT3 compression applies only to 1bpp images, so the bitonal step has to
                    // come before saving.
                    bitmapBitonal = ConvertToBitonal(bmpBitmap);

                    ImageCodecInfo vImageCodecInfo = GetEncoderInfo("image/tiff");
                    System.Drawing.Imaging.Encoder vEncoder = System.Drawing.Imaging.Encoder.Compression;

                    EncoderParameters encoderParameters = new EncoderParameters(1);
                    EncoderParameter encoderParameter = new EncoderParameter(vEncoder, (long)EncoderValue.CompressionCCITT3);
                    encoderParameters.Param[0] = encoderParameter;

                    // Set after conversion because the bitmap from ConvertToBitonal doesn't carry
                    // the source resolution.
                    bitmapBitonal.SetResolution(200f, 200f);
                    bitmapBitonal.Save(FileName, vImageCodecInfo, encoderParameters);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The RGB copy, the grayscale bitmap, the bitonal one and the drawing objects.
                tmpBitmap?.Dispose();
                bmpBitmap?.Dispose();
                bitmapBitonal?.Dispose();
                attributes?.Dispose();
                graphics?.Dispose();
            }
        }
        
        /// <summary>
        /// Obtiene un byte[] del Stream (Parámetro)
        /// </summary>
        /// <param name="stream">Stream a convertir</param>
        /// <returns>Regresa un byte[] del Stream </returns>
        public static byte[] getByte(Stream stream)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                byte[] block = new byte[4096];
                // Reads from the stream's current position to its end; the stream is neither
                // rewound nor closed.
                int l = stream.Read(block, 0, block.Length);

                while (l > 0)
                {
                    ms.Write(block, 0, l);
                    l = stream.Read(block, 0, block.Length);
                }
                return ms.ToArray();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Método para copiar las propiedades escribibles de un objeto origen a un objeto destino
        /// </summary>
        /// <param name="src"></param>
        /// <param name="target"></param>
        public static void Clonar (object src ,object target ) 
        {
            // Uses src's runtime type, so target must be that type or derive from it, or SetValue
            // throws TargetException. Values are copied by reference, not deep-cloned. Indexed
            // properties throw on GetValue.
            foreach (PropertyInfo sourceProperty in src.GetType().GetProperties())
            {
                if (sourceProperty.CanWrite)
                {
                    sourceProperty.SetValue(target, sourceProperty.GetValue(src, null), null);
                }
            }
            src = null;
        }         



         /// <summary>
        /// Método creado para salvar un archvio en disco duro a partir de un buffer.
        /// </summary>
        /// <param name="PathDestino">Ruta donde se salvará el archivo</param>
        /// <param name="file">archivo en bytes </param>
        /// <returns>No tiene retorno. Regresa Excepción en caso de falla</returns>
        public static void HSM_SaveFile(string PathDestino, Byte[] file)
        {
            try
            {
                // CreateNew throws IOException if the file already exists, so an existing file is
                // never overwritten. The folder must already exist.
                using (FileStream fileStream = new FileStream(PathDestino, FileMode.CreateNew))
                {
                    fileStream.Write(file, 0, file.Length);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Método para Eliminar un archivo del Disco Duro
        /// </summary>
        /// <param name="Path">Archivo a Eliminar con su ruta formato de salida c:\..</param>
        /// <returns></returns>
        public static void HSM_DelFile(string Path)
        {
            try
            {
                FileInfo vInfo = new FileInfo(Path);
                // Name is empty when Path ends in a separator, that is, when it names a folder. A
                // missing file is not an error, because FileInfo.Delete does nothing.
                if (vInfo.Name == string.Empty)
                    throw new Exception("Verifique la Ruta. Error en el nombre del archivo: " + Path);
                vInfo.Delete();
            }
            catch
            {
                throw;
            }
        }

        public static void HSM_DelDirectory(string Path)
        {
            try
            {
                DirectoryInfo vInfoDir = new DirectoryInfo(Path);
                if (!vInfoDir.Exists)
                    throw new Exception("No existe el directorio a Eliminar" + Path);

                // Recursive: deletes all files and subfolders.
                vInfoDir.Delete(true);
            }
            catch
            {
                throw;
            }
        }
        
    }



}
