/*
 * Builds image and batch-folder paths for three storage layouts chosen by a version number.
 * Version 1 relies on a stored relative path, and versions 2 and 3 build proyecto\loteid\ from
 * ids. An unknown version yields an empty string.
 */
using System;
using Syvirix.WSImagenes;
using System.IO;

namespace Syvirix.WSImagenes
{
    public static class ToolHSM
    {

        /// <summary>
        /// Version 1 joins the physical root with the stored path. Version 2 ignores ruta and
        /// builds proyecto\loteid\docid, with docid formatted by the mask: proyecto 7, loteid "A1",
        /// docid 42 and mascara "00000000" give rutaFis\7\A1\00000042. Version 3 returns "".
        /// </summary>
        public static string GetRutaIMG(int version ,string rutaFis,string ruta,int proyecto,string loteid, int docid, string mascara)
        {
            try
            {
                string rutaImagen=string.Empty;

               switch(version)
                {
                    case 1:
                   rutaImagen = Path.Combine(rutaFis,ruta);    
                        break;
                    case 2:
                        string rutaFile= proyecto.ToString() + "\\" + loteid+ "\\"+ String.Format("{0:" +mascara + "}", docid);
                        rutaImagen = Path.Combine(rutaFis,rutaFile );
                        break;
                    case 3:
                  break;
                }

              return rutaImagen;
             
            }
            catch
            {               
                throw;
            }
        }

        public static string GetRutaLote(int version,string rutaFis,string ruta,int proyecto, string loteid)
        {
            try
            {
                string rutaReturn = string.Empty;
                string rutaCorta = string.Empty;
                switch(version)
                {
                    case 1:
                        // These three values of ruta throw for version 1, because the folder is
                        // taken from the file path below.
                        if (ruta == "Package" || string.IsNullOrEmpty(ruta) || ruta == "separador") throw new Exception("Error al obtener la ruta del lote:["+loteid+"]. No coincide la version con la ruta. Favor de comunicarse con el administrador.");
                        FileInfo file = new FileInfo(Path.Combine( rutaFis,ruta ));                                         
                        // The folder is the directory part of rutaFis\ruta and has no trailing
                        // separator, while the results of versions 2 and 3 end in one.
                        rutaReturn = file.DirectoryName.ToString();
                        break;
                    case 2:
                          rutaCorta =proyecto.ToString() + "\\" + loteid + "\\" ;
                          rutaReturn = Path.Combine( rutaFis,rutaCorta ) ;
                        break;
                    case 3:
                        rutaCorta = proyecto.ToString() + "\\" + loteid + "\\";
                        rutaReturn = Path.Combine(rutaFis, rutaCorta);
                        break;
                }
         
                return rutaReturn;

            }
            catch
            {
                throw;
            }
        }


        public static string GetEstructuraRutaLote(int version, string ruta, int proyecto, string loteid)
        {
            try
            {
                string rutaReturn = string.Empty;               
                switch (version)
                {
                    case 1:
                        if (ruta == "Package" || string.IsNullOrEmpty(ruta) || ruta == "separador") throw new Exception("Error al obtener la ruta del lote:[" + loteid + "]. No coincide la version con la ruta. Favor de comunicarse con el administrador.");
                        // Prefixing \\ gives FileInfo a rooted path so it can split off the
                        // directory. The Replace then removes the double backslash again, leaving
                        // the relative folder of ruta.
                        FileInfo file = new FileInfo(Path.Combine(@"\\", ruta));
                        rutaReturn = file.DirectoryName.ToString();
                        rutaReturn = rutaReturn.Replace(@"\\", "");
                        break;
                    case 2:
                        // The same relative proyecto\loteid\ folder as versions 2 and 3 of
                        // GetRutaLote, without the physical root.
                        rutaReturn = proyecto.ToString() + "\\" + loteid + "\\";
                        break;
                    case 3:
                        rutaReturn = proyecto.ToString() + "\\" + loteid + "\\";
                        break;
                }

                return rutaReturn;

            }
            catch
            {
                throw;
            }
        }

    }

   

}
