using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Syvirix.DAL
{
    /// <summary>
    /// Builds parameters of the current provider (CDataAccessLayer.DbProvider).
    /// </summary>
    public static class CDataAddParam
    {
        /// <summary>
        /// Adds a parameter to the list; a null value is sent as DBNull.
        /// </summary>
        public static void AddParametro(ref List<DbParameter> lParametros, Object valor, String sNombre, ParameterDirection direccion, DbType tipo)
        {
            DbParameter param = CDataAccessLayer.dpf.CreateParameter();
            param.ParameterName = sNombre;
            param.DbType = tipo;
            param.Direction = direccion;
            param.Value = valor ?? DBNull.Value;
            lParametros.Add(param);
        }
    }
}
