/*
 * Keeps named values in a string-keyed dictionary. Names are added with their exact spelling,
 * while lookups and removal compare them case-insensitively by scanning every key.
 */
using System;
using System.Collections.Generic;

namespace Syvirix.WSImagenes
{
    class EntidadBase
    {
        protected Dictionary<string, object> _propiedades = new Dictionary<string, object>();

        public object Propiedad
        
        {
            get { return _propiedades; }
            // The cast throws InvalidCastException for any value that is not a Dictionary<string,
            // object>; a null is accepted and makes later calls fail.
            set { _propiedades = (Dictionary<string, object>)value; }
        }

        public Dictionary<string, object> Propiedades
        {
            get
            {
                return _propiedades;
            }
        }

        /// <summary>
        /// Metodo para Agregar nueva propiedad en GenEntidades
        /// </summary>
        /// <param name="nombrePropiedad"></param>
        /// <param name="valor"></param>
        public void AgregaPropiedad(string nombrePropiedad, object valor)
        {
            try
            {
                // A duplicate exact key throws ArgumentException, but "Nombre" and "nombre" can
                // both be added, and lookups then return whichever the dictionary enumerates
                // first.
                _propiedades.Add(nombrePropiedad, valor);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool ExistePropiedad(string nomPropiedad)
        {
            nomPropiedad = nomPropiedad.ToLower();
            foreach (string key in _propiedades.Keys)
            {
                if (key.ToLower() == nomPropiedad)
                {
                    return true;
                }
            }
            return false;
        }

        public string NombrePropiedad(string nomPropiedad)
        {
            // Returns the stored spelling of the key, or "" when none matches, which
            // EliminaPropiedad uses as its not-found signal.
            nomPropiedad = nomPropiedad.ToLower();
            foreach (string key in _propiedades.Keys)
            {
                if (key.ToLower() == nomPropiedad)
                {
                    return key;
                }
            }
            return "";
        }

        public void EliminaPropiedad(string nomPropiedad)
        {
            nomPropiedad = NombrePropiedad(nomPropiedad);

            if (nomPropiedad != "")
            {
                _propiedades.Remove(nomPropiedad);
            }
        }
    }
}
