/*
 * Plain data holder for a valija: identifiers, folio, type, destination and shipping numbers, each
 * a read/write property over a private field with no checks.
 */
using System;

namespace Syvirix.WSImagenes
{
    public class EValija
    {
        private int _DocID;        
        /// <summary>
        /// Stamped with the local clock when the object is constructed, not when it is saved; set
        /// it explicitly to carry a stored date.
        /// </summary>
        private DateTime _FechaCreacion = DateTime.Now ;        
        private string _Folio= string.Empty ;
        /// <summary>
        /// Starts as the enum's zero value until assigned.
        /// </summary>
        private TipoValijaEnum _Tipo; 
        /// <summary>
        /// A text destination, unlike the integer SIRH destination ids on ESubproducto.
        /// </summary>
        private string _SIRHDestino = string.Empty;
        /// <summary>
        /// DocIDVal and DocIDExp stay 0 until a caller assigns them.
        /// </summary>
        private int _DocIDVal;      
        private int _DocIDExp;    
        private int _NumCintillo;
        private int _NumGuia;


        public int DocID
        {
            get { return _DocID; }
            set { _DocID = value; }
        }

        public DateTime FechaCreacion
        {
            get { return _FechaCreacion; }
            set { _FechaCreacion = value; }
        }

        public string Folio
        {
            get { return _Folio; }
            set { _Folio = value; }
        }

        public TipoValijaEnum Tipo
        {
            get { return _Tipo; }
            set { _Tipo = value; }
        }

        public string SIRHDestino
        {
            get { return _SIRHDestino; }
            set { _SIRHDestino = value; }
        }

        public int DocIDVal
        {
            get { return _DocIDVal; }
            set { _DocIDVal = value; }
        }

        public int DocIDExp
        {
            get { return _DocIDExp; }
            set { _DocIDExp = value; }
        }

        public int NumCintillo
        {
            get { return _NumCintillo; }
            set { _NumCintillo = value; }
        }

        public int NumGuia
        {
            get { return _NumGuia; }
            set { _NumGuia = value; }
        }
    }
}
