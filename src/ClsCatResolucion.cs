/*
 * Holds one resolution catalog entry: its ids, the VsTwain/VSTwain scan settings as short values,
 * and an Activo flag. Each public property simply reads or writes its matching private field.
 */
namespace Syvirix.WSImagenes
{
    public class clsCatResolucion
    {
        #region Variables privadas    

        /// <summary>
        /// The fields start at 0 and false until set; the setters accept any short value, including
        /// negatives, with no range check.
        /// </summary>
        private short pResolucionID;
        private short pExtID;
        private short pVsTwain_PixelType;
        private short pVsTwain_TiffCompression;
        private short pVSTwain_Resolution;
        private short pVSTwain_UnitOfMeasure;
        private short pVSTwain_AutoBright;
        private short pVSTwain_Brightness;
        private short pVSTwain_Contrast;
        private bool pActivo;
        #endregion
        #region Propiedades    
        public short ResolucionID
        {
            get { return pResolucionID; }
            set { pResolucionID = value; }
        }

        public short ExtID
        {
            get { return pExtID; }
            set { pExtID = value; }
        }

        /// <summary>
        /// Property names mix the VsTwain_ and VSTwain_ prefixes. C# is case-sensitive, so any
        /// reference must use each name exactly as declared here.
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

        /// <summary>
        /// A plain flag with no effect inside this class.
        /// </summary>
        public bool Activo
        {
            get { return pActivo; }
            set { pActivo = value; }
        }
        #endregion
    }
}
