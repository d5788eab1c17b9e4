/*
 * Holds one scanner's capture settings as short codes named after TWAIN options. It also holds an
 * active flag, an image quality code, the scanner id and an extension id. Its properties only read
 * and write their fields.
 */
namespace Syvirix.WSImagenes
{
    public class clsScanerCFG
    {
        /// <summary>
        /// Values are kept as raw shorts with no range check, so callers get back exactly what was
        /// set.
        /// </summary>
        private short pVsTwain_PixelType;
        private short pVsTwain_TiffCompression;
        private short pVSTwain_Resolution;
        private short pVSTwain_UnitOfMeasure;
        private short pVSTwain_AutoBright;
        private short pVSTwain_Brightness;
        private short pVSTwain_Contrast;
        private bool pActivo;
        private short pImgCalidad;
        private int pScannerId;
        /// <summary>
        /// ExtID is a short here, while clsExtension.ExtID is an int, so copying a catalogue id
        /// into this field needs an explicit cast.
        /// </summary>
        private short pExtID;

        /// <summary>
        /// Property names mix the VsTwain and VSTwain spellings and must be used exactly as
        /// written.
        /// </summary>
        public short VsTwain_PixelType
        {
            get { return pVsTwain_PixelType; }
            set { pVsTwain_PixelType = value; }
        }

        public short VsTwain_TiffCompression
        {
            get { return pVsTwain_TiffCompression; }
            set { pVsTwain_TiffCompression = value; }

        }

        public short VSTwain_Resolution
        {
            get { return pVSTwain_Resolution; }
            set { pVSTwain_Resolution = value; }
        }

        public short VSTwain_UnitOfMeasure
        {
            get { return pVSTwain_UnitOfMeasure; }
            set { pVSTwain_UnitOfMeasure = value; }
        }

        public short VSTwain_AutoBright
        {
            get { return pVSTwain_AutoBright; }
            set { pVSTwain_AutoBright = value; }
        }

        public short VSTwain_Brightness
        {
            get { return pVSTwain_Brightness; }
            set { pVSTwain_Brightness = value; }
        }

        public short VSTwain_Contrast
        {
            get { return pVSTwain_Contrast; }
            set { pVSTwain_Contrast = value; }
        }

        public bool Activo
        {
            get { return pActivo; }
            set { pActivo = value; }
        }

        public short ImgCalidad
        {
            get { return pImgCalidad; }
            set { pImgCalidad = value; }
        }

        public int ScannerId
        {
            get { return pScannerId; }
            set { pScannerId = value; }
        }

        public short ExtID
        {
            get { return pExtID; }
            set { pExtID = value; }
        }
    }
}
