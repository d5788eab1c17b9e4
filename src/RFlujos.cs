/*
 * Creates non-digital expedientes from subproduct catalog data. ObtieneESubproducto turns
 * DataTable rows into ESubproducto objects. CreaExpedientesND then copies each one onto an
 * EExpedienteSubprod, gets a folio from BusinessValija and hands the result to CreaExpedientes.
 * CreaExpedientes takes the first child document type of the expediente template from
 * BusinessWebScan, writes the folio into the key field and calls CreaDocumento, which saves
 * through BusinessHSM and then registers the document through BusinessTracking. The connection
 * string, both business objects and the user, profile, group, project and IP fields are shared by
 * every save and tracking call.
 */
using System;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Data;

using System.Xml.Xsl;
using Syvirix.WSImagenes;
using System.Configuration;


namespace Syvirix.WSImagenes
{
    public class RFlujos
    {
        #region "Propiedades"
        private int _ProyId;
        private string _TipoValija;
        private int _ExpID;
        private int _FlujoID;
        private int _ProcesoID;
        private int _TareaID;
        private int _FlujoIDExpDig;
        private int _FlujoIDExpNDig;
        private string _SIRHDestino;

        private int _UserId;
        private int _PerfilUsuarioID;
        private int _GrupoAdminID;
        private string _IP;
        private string _UsrID;
        private string _ConnectionString;


        private BusinessHSM _pBD;
        private BusinessTracking _pTR;
        
        public string SIRHDestino
        {
            get { return _SIRHDestino; }
            set { _SIRHDestino = value; }
        }

        #endregion

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="sConnectionString">Cadena de conexión (el proveedor es el appSetting DbProvider).</param>
        public RFlujos(string sConnectionString)
        {
            
            _FlujoIDExpDig = 2; //Flujo de Recepción de Expedientes Digitales (ID GenFlujos)
            _FlujoIDExpNDig = 3; //Flujo de Recepción de Expedientes No Digitales (ID GenFlujos)
            // Reads TKF_SIRHDestino from appSettings; a missing key makes ToString throw
            // NullReferenceException, so construction fails before any business object exists.
            SIRHDestino = System.Configuration.ConfigurationManager.AppSettings["TKF_SIRHDestino"].ToString();
            _ConnectionString = sConnectionString;
            // Both business objects are built once here and reused by every CreaDocumento call,
            // whereas a new BusinessValija is created for each folio request.
            _pBD = new BusinessHSM(ConfigurationManager.AppSettings["DbProvider"], sConnectionString);
            _pTR = new BusinessTracking(sConnectionString);
        }

        /// <summary>
        /// Builds an XML row list wrapped in single quotes so it can be embedded as a SQL string
        /// literal: {5, 7} gives
        /// '&lt;ROW&gt;&lt;EXPID&gt;5&lt;/EXPID&gt;&lt;/ROW&gt;&lt;ROW&gt;&lt;EXPID&gt;7&lt;/EXPID&gt;&lt;/ROW&gt;'.
        /// An empty array returns an empty string with no quotes, and a null array throws.
        /// </summary>
        public string ObtieneIdTipoEsp(int[] tiposExpId)
        {
            string ssqlIdTipoEsp = string.Empty;
            if (tiposExpId.Length > 0)
            {
                ssqlIdTipoEsp = "'";
                foreach (int x in tiposExpId)
                    ssqlIdTipoEsp = ssqlIdTipoEsp + "<ROW><EXPID>" + x.ToString() + "</EXPID></ROW>";

                ssqlIdTipoEsp = ssqlIdTipoEsp + "'";
            }

            return ssqlIdTipoEsp;
        }

        public List<ESubproducto> ObtieneESubproducto(DataTable vDatos)
        {
            List<ESubproducto> lSubproducto = new List<ESubproducto>();

            // Every listed column must exist in the table. Numeric and boolean values go through
            // ToString, so a DBNull becomes "" and Convert throws FormatException, and a boolean
            // column must print as True or False.
            foreach (DataRow dr in vDatos.Rows)
            {
                ESubproducto vSubproducto = new ESubproducto();
                vSubproducto.FamiliaID = Convert.ToInt32(dr["FamiliaID"].ToString());
                vSubproducto.ProductoID = Convert.ToInt32(dr["ProductoID"].ToString());
                vSubproducto.TipoExpediente = Convert.ToInt32(dr["TipoExpediente"].ToString());
                vSubproducto.DescripcionFamilia = dr["DescripcionFamilia"].ToString();
                vSubproducto.DescripcionProducto = dr["DescripcionProducto"].ToString();
                vSubproducto.DescripcionSubproducto = dr["DescripcionSubproducto"].ToString();
                vSubproducto.ProductoID = Convert.ToInt32(dr["ProductoID"].ToString());
                vSubproducto.SIRHDestinoDigital = Convert.ToInt32(dr["SIRHDestinoDigital"].ToString());
                vSubproducto.SIRHDestinoFisico = Convert.ToInt32(dr["SIRHDestinoFisico"].ToString());
                vSubproducto.EsDigitalizado = Convert.ToBoolean(dr["EsDigitalizado"].ToString());
                vSubproducto.EsLote = Convert.ToBoolean(dr["EsLote"].ToString());
                vSubproducto.NombreFolioLlave = dr["NombreFolioLlave"].ToString();
                vSubproducto.NombreSIRHDestinoFisico = dr["NombreSIRHDestinoFisico"].ToString();

                

                // Must run after EsLote and EsDigitalizado are assigned, because the code is
                // derived from them; for example, EsLote false and EsDigitalizado true give "ED".
                vSubproducto.TipoExpedienteCve = ValGlobal.TipoExpedienteCve(vSubproducto.EsLote, vSubproducto.EsDigitalizado);

                lSubproducto.Add(vSubproducto);
            }


            return lSubproducto;
        }





        /// <summary>
        /// Every subproduct is processed with TipoValijaEnum.VN, so each becomes an expediente of
        /// template 3 under the non-digital flow, saved with xDocIDVal as its parent document id.
        /// If one item throws, the loop stops and the items already processed remain created.
        /// </summary>
        public void CreaExpedientesND( List<ESubproducto> lSubproductos, long xDocIDVal , BusinessWebScan pBDWS)
        {
            foreach (ESubproducto vSubproducto in lSubproductos)
            {
                EExpedienteSubprod vExpediente = new EExpedienteSubprod();
                vExpediente.NombreFolioLlave = vSubproducto.NombreFolioLlave;                

                //Carga Subproducto a Expediente
                vExpediente = CargaSubproductoAExpediente( vExpediente , vSubproducto);


                //Obtiene Folio del Expediente
                vExpediente.Folio = CreaFolio(vExpediente.ExpID);


                //Crea Documentos Expediente y sus Hijos
                CreaExpedientes( vExpediente, TipoValijaEnum.VN, xDocIDVal, pBDWS);
            }
        }

        /// <summary>
        /// Carga datos de Subproducto a Expediente
        /// </summary>
        /// <param name="xExpediente"></param>
        /// <param name="xSubproducto"></param>
        /// <returns></returns>
        public EExpedienteSubprod CargaSubproductoAExpediente(EExpedienteSubprod xExpediente , ESubproducto xSubproducto)
        {
            // The passed expediente is changed in place and also returned, so the caller's
            // reference and the return value are the same object.
            xExpediente.FamiliaID = xSubproducto.FamiliaID;
            xExpediente.ProductoID = xSubproducto.ProductoID;
            // The subproduct's TipoExpediente becomes the expediente's ExpID, which CreaFolio then
            // uses to request the folio.
            xExpediente.ExpID = xSubproducto.TipoExpediente;
            xExpediente.DescripcionFamilia = xSubproducto.DescripcionFamilia;
            xExpediente.DescripcionProducto = xSubproducto.DescripcionProducto;
            xExpediente.DescripcionSubproducto = xSubproducto.DescripcionSubproducto;
            xExpediente.SIRHDestinoFisico = xSubproducto.SIRHDestinoFisico;
            xExpediente.SIRHDestinoDigital = xSubproducto.SIRHDestinoDigital;
            xExpediente.EsDigitalizado = xSubproducto.EsDigitalizado;
            xExpediente.EsLote = xSubproducto.EsLote;
            xExpediente.ProyectoID = xSubproducto.ProyectoID;
            xExpediente.NombreFolioLlave = xSubproducto.NombreFolioLlave;
            xExpediente.NombreSIRHDestinoFisico = xSubproducto.NombreSIRHDestinoFisico;

           

            return xExpediente;
        }

       

        /// <summary>
        /// Obtiene el Folio
        /// </summary>
        /// <returns></returns>
        public string CreaFolio( int xExpID)
        {
            DataSet dsFolio = new DataSet();
            // The expediente id goes in both the second and the fourth argument, and the date is
            // sent as yyyyMMdd text from FechaBD.
            dsFolio.Merge(new BusinessValija(ConfigurationManager.AppSettings["DbProvider"], _ConnectionString).FolioExpediente(_UsrID, xExpID, FechaBD(DateTime.Now), xExpID));

            // The folio is the first column of the first row of the first table; an empty result
            // throws IndexOutOfRangeException.
            return Convert.ToString(dsFolio.Tables[0].Rows[0][0]);
        }


        /// <summary>
        /// Crea Expediente y FlujoID 
        /// </summary>
        /// <param name="xExpediente"></param>
        private void CreaExpedientes(  EExpedienteSubprod xExpediente, TipoValijaEnum xTipoValija, long xDocIDVal, BusinessWebScan pBDWS)
        {
            // Requests the full template of expediente type ExpIDVal(xTipoValija) and keeps only
            // the first entry. Its first child document type then serves as the field layout for
            // the new expediente.
            TiposDocumento vTipoDocExpediente = pBDWS.ObtieneExpCompleto(ExpIDVal(xTipoValija))[0];

            DocReceive rDatos = null;          
                     
            //Ciclo para insertar los expedientes
            rDatos = CargaDatosPorTipoDocumento(vTipoDocExpediente.TipoDocHijo[0]);
            // The field whose name equals NombreFolioLlave, compared exactly and case-sensitively,
            // receives the folio; if no field matches, the document is saved without it.
            foreach (CampoReceive vCampo in rDatos.Campos)
            {
                if (vCampo.NombreCampo == xExpediente.NombreFolioLlave) vCampo.Valor = xExpediente.Folio;
            }

            //Insertamos el documento de tipo expediente
            CreaDocumento(FlujoID(xTipoValija), MDProcesoExpedientes.procesoID
                , (int)(MDProcesoExpedientes.Tarea.CrearExpedientes)
                , ExpIDVal(xTipoValija)
                , xDocIDVal, 0
                , rDatos, Observaciones());
                      

        }

        /// <summary>
        /// VN maps to 3, VD to 2 and VL to 4; any other value returns 0.
        /// </summary>
        public int ExpIDVal(TipoValijaEnum xTipoValija)
        {
            int vValor = 0;
            switch (xTipoValija)
            {
                case TipoValijaEnum.VN:
                    vValor = 3;
                    break;
                case TipoValijaEnum.VD:
                    vValor = 2;
                    break;
                case TipoValijaEnum.VL:
                    vValor = 4;
                    break;
            }
            return vValor;
        }


        /// <summary>
        /// Eight digits, year then month then day, with no separators.
        /// </summary>
        public string FechaBD(DateTime xFecha)
        {
            return (string.Format("{0:yyyyMMdd}", xFecha));
        }


        /// <summary>
        /// Carga los datos del Documento
        /// </summary>
        /// <param name="xTipoDocumento"></param>
        /// <returns></returns>
       public DocReceive CargaDatosPorTipoDocumento(TiposDocumento xTipoDocumento)
        {
            #region "Carga Documento"
            // Builds a document with no image bytes, extension code 2, size 1, Guardarse false and
            // no children; only the copied fields carry data.
            DocReceive rDatos = new DocReceive();

            rDatos.TipoDoc = xTipoDocumento.TipoDocID;
            rDatos.TipoDocPID = xTipoDocumento.TipoDocPID;
            rDatos.Descripcion = xTipoDocumento.Descripcion;
            rDatos.Tabla = xTipoDocumento.Tabla;
            rDatos.Img = new byte[0];
            rDatos.Ext = 2;
            rDatos.Guardarse = false;
            rDatos.ResolucionId = 0;
            rDatos.Separador = false;
            rDatos.SizeFile = 1;
            rDatos.TipoDocHijo = null;



            List<CampoReceive> lCampos = new List<CampoReceive>();
            foreach (CamposDocumento x in xTipoDocumento.Campos)
            {
                // docid and fecha_creacion, in any letter case, are left out of the field list, so
                // the template's values for them are not sent to the save.
                if (!ExcluirColumna(x.Nombre))
                {
                    CampoReceive nCampo = new CampoReceive();
                    nCampo.NombreCampo = x.Nombre;
                    nCampo.TipoDatoID = x.TipoDatoID;
                    nCampo.Valor = x.Valor;
                    lCampos.Add(nCampo);
                }
            }
            rDatos.Campos = lCampos.ToArray();

            return rDatos;

            #endregion
        }

       /// <summary>
       /// Lista de Excepciones para los Valores de los Campos
       /// </summary>
       /// <param name="xNombreColumna"></param>
       /// <returns></returns>
        public bool ExcluirColumna(string xNombreColumna)
        {
            // Compares in lower case, so DocID, DOCID and Fecha_Creacion all match; a null name
            // throws NullReferenceException.
            return xNombreColumna.ToLower() == "docid"
            || xNombreColumna.ToLower() == "fecha_creacion";
        }

        /// <summary>
        /// Creación del Documento con las Propiedades de un DocReceive (Inserta o Actualiza devolviendo el DocID)
        /// </summary>
        /// <param name="xFlujoID">Número de Flujo</param>
        /// <param name="xProcesoID">Número de Proceso</param>
        /// <param name="xTarea">Número de Tarea</param>
        /// <param name="xExpID"></param>
        /// <param name="xDocPID"></param>
        /// <param name="xDocID"></param>
        /// <param name="xDatos">Datos del Documento</param>
        /// <param name="xObservaciones"></param>
        public void CreaDocumento(int xFlujoID, int xProcesoID, int xTarea, int xExpID
        , long xDocPID, long xDocID, DocReceive xDatos, string xObservaciones)
        {
            string xFileName = string.Empty;
            string xMsgImg = string.Empty;
            string xDescRes = "0";
            string xFisNameFile = string.Empty;
            // xDocID is passed by ref, so the id the save writes back is the one sent to tracking
            // below. The caller's own variable is not updated, because xDocID is a value parameter
            // of this method.
            _pBD.GuardarArchivoPackage( xDocPID, 1, _ProyId, ref xFileName , ref xDocID, _UserId, xDatos, ref xMsgImg,2, xDescRes, ref xFisNameFile, 0, xExpID);

            // Tracking runs only after the save has returned without throwing.
            _pTR.CreaExpediente(xDocID, _PerfilUsuarioID, Observaciones(),xFlujoID,_UsrID,_GrupoAdminID, _IP);            

        }

        /// <summary>
        /// Only VD selects the digital flow 2; VN, VL and any other value fall to flow 3.
        /// </summary>
        public int FlujoID(TipoValijaEnum xTipoValija)
        {
            int iFlujoID;
            if (xTipoValija == TipoValijaEnum.VD)
            {
                iFlujoID = _FlujoIDExpDig;
            }
            else
            {
                iFlujoID = _FlujoIDExpNDig;
            }

            return iFlujoID;
        }


        public string Observaciones()
        {
            return "Creación de expediente";
        }

        /// <summary>
        /// Process 2 and its task codes; CreaExpedientes passes procesoID and CrearExpedientes
        /// (102) to CreaDocumento.
        /// </summary>
        public class MDProcesoExpedientes
        {
            public const int procesoID = 2;

            public enum Tarea : int
            {
                CrearExpedientes = 102,
                EnviarExpediente = 103,
                ImprimeEtiquetaExpediente = 104
            }
        }
    }
}
