/*
 * Bundles a document id, its parent id, an extension id and the field values.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class clsPackage
    {
        /// <summary>
        /// These public fields are the same storage the properties below expose, so writing through
        /// either one changes both.
        /// </summary>
        public Int64 pDocID;
        public Int64 pDocPID;
        public int pExt;
        public CampoReceive[] pCampo;

        public Int64 DocID
        {
            get { return pDocID; }
            set { pDocID = value; }
        }
        public Int64 DocPID
        {
            get { return pDocPID; }
            set { pDocPID = value; }
        }
        public int Ext
        {
            get { return pExt; }
            set { pExt = value; }
        }
        public CampoReceive[] Campo
        {
            get { return pCampo; }
            set { pCampo = value; }
        }
    }
}
