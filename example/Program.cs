// How a caller uses the library: register the ADO.NET provider under "System.Data.SqlClient"
// (here the MariaDB stand-in from stubs/), then hand a business class the provider name and the
// connection string.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Syvirix.Stubs;
using Syvirix.WSImagenes;

DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlServerStandInFactory.Instance);
String connection = ConfigurationManager.ConnectionStrings["WsImagenes"].ConnectionString;
int expId = args.Length > 0 ? int.Parse(args[0]) : 1;

CargaParametros parametros = new CargaParametros("System.Data.SqlClient", connection);
DataTable tabla = parametros.CargaParametrosCliente(expId).Tables[0];
Console.WriteLine("Parameters of client (ExpID) {0}: {1}", expId, tabla.Rows.Count);
foreach (DataRow row in tabla.Rows)
    Console.WriteLine("  {0} = {1}", row["Parametro"], row["Valor"]);

foreach (clsExtension extension in new CargaExtension("System.Data.SqlClient", connection).GetExtensiones())
    Console.WriteLine("Extension {0}: {1}, up to {2} KB", extension.ExtID, extension.Descripcion, extension.Sizemax);
