/*
 * Integration tests for reading client and global parameters, opening connections, listing file
 * extensions and handing out pouch (valija) folios. Before each test the constructor resets client
 * 9001 to two parameters and overwrites global rows, with UsaValija '0' globally but '1' for the
 * client, so each assertion can tell which source a value came from. Most business objects are
 * built from a provider name and connection string; one test uses the connection-string-only
 * constructor and another passes a different provider name.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Syvirix.WSImagenes;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>Connection, client parameters, extensions, valija.</summary>
    [Collection("db")]
    public class ParametrosTests
    {
        /// <summary>
        /// Client ID whose CFG_CfgCliente rows the constructor rebuilds.
        /// </summary>
        private const int ExpId = 9001;

        public ParametrosTests()
        {
            Db.Sql("DELETE FROM CFG_CfgCliente WHERE ExpID = @p0", ExpId);
            Db.Sql("INSERT INTO CFG_CfgCliente VALUES (@p0, 'CfgFolio', '7'), (@p0, 'UsaValija', '1')", ExpId);
            // REPLACE overwrites the global values whatever earlier tests left.
            Db.Sql("REPLACE INTO CFG_CatParametros VALUES ('UsaValija', '0'), ('RutaTemporal', '/tmp')");
        }

        [Fact]
        public void AbreConexion_OpensTheConnection_AsTheFirstCallOfAProcess()
        {
            // A fresh copy of the library: nothing has set CDataAccessLayer.DbProvider in it yet.
            AssemblyLoadContext contexto = new AssemblyLoadContext("primera", true);
            // The type from the collectible context differs from BusinessConexion here, so it is
            // reached through reflection.
            Type tipo = contexto.LoadFromAssemblyPath(typeof(BusinessConexion).Assembly.Location).GetType(typeof(BusinessConexion).FullName);
            // The fresh copy uses the one-argument overload without a provider; the normal copy
            // uses the two-argument one.
            using (DbConnection primera = (DbConnection)tipo.GetMethod("AbreConexion", new[] { typeof(String) }).Invoke(Activator.CreateInstance(tipo), new object[] { Db.Connection }))
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                Assert.Equal(ConnectionState.Open, primera.State);
                Assert.Equal(ConnectionState.Open, con.State);
            }
            // Unloading only after both connections are disposed releases the fresh copy.
            contexto.Unload();
        }

        [Fact]
        public void CargaParametrosCliente_ReadsTheClientRows_ByStringConnectionAndTransaction()
        {
            CargaParametros carga = new CargaParametros(Db.Provider, Db.Connection);
            DataTable tabla = carga.CargaParametrosCliente(ExpId).Tables[0];
            // Rows come back in the order CfgFolio, UsaValija.
            Assert.Equal(new[] { "CfgFolio", "UsaValija" }, tabla.AsEnumerable().Select(r => r.Field<String>("Parametro")));
            Assert.Empty(carga.CargaParametrosCliente(-1).Tables[0].Rows);

            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            {
                // Once Conexion is set to an open connection, calls run on it.
                carga.Conexion = con;
                Assert.Equal(2, carga.CargaParametrosCliente(ExpId).Tables[0].Rows.Count);
                using (DbTransaction tran = con.BeginTransaction())
                {
                    // The transaction is only read through and is disposed without a commit.
                    Assert.Equal("7", carga.CargaParametrosCliente(ExpId, tran).Tables[0].Rows[0]["Valor"]);
                }
            }
        }

        [Fact]
        public void ObtenerParametros_GivesGlobalValues_AndTheClientsOwnWithExpId()
        {
            CargaParametros carga = new CargaParametros(Db.Provider, Db.Connection);
            // Without a client ID the global value '0' comes back.
            Assert.Equal("0", carga.ObtenerParametros("UsaValija").Tables[0].Rows[0]["Valor"]);
            // The unknown name gives no row, so three names yield two, and UsaValija carries the
            // client's '1' instead of the global '0'.
            DataTable tabla = carga.ObtenerParametros(ExpId, "UsaValija", "RutaTemporal", "NoExiste").Tables[0];
            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("1", tabla.Select("Parametro = 'UsaValija'")[0]["Valor"]);
        }

        [Fact]
        public void ObtieneEsquema_ReadsTheFileNamedByRutaEsquema_AndIsEmptyWithoutIt()
        {
            // RutaEsquema holds a file path; ObtieneEsquema returns that file's text, or an empty
            // string when the client has no such row.
            String archivo = Path.GetTempFileName();
            File.WriteAllText(archivo, "<xs:schema/>");
            Db.Sql("INSERT INTO CFG_CfgCliente VALUES (@p0, 'RutaEsquema', @p1)", ExpId, archivo);
            CargaParametros carga = new CargaParametros(Db.Connection);
            Assert.Equal("<xs:schema/>", carga.ObtieneEsquema(ExpId));
            Assert.Equal(String.Empty, carga.ObtieneEsquema(-1));
        }

        [Fact]
        public void ScannerResolucionAndReemplazo_ReadTheirRows()
        {
            Db.Sql("REPLACE INTO CFG_Scanner (ScannerId, Descripcion, ExtID, VSTwain_Resolution) VALUES (91, 'fi-7160', 3, 300)");
            Db.Sql("REPLACE INTO CFG_CatResolucion (ResolucionID, Descripcion, ExtID, VSTwain_Resolution) VALUES (91, 'alta', 3, 600), (92, 'baja', 3, 150)");
            long docId = Convert.ToInt64(Db.Sql("INSERT INTO DigitalizaMain (ProyectoID, TipoDocumentoID, Ruta) VALUES (@p0, 5, 'r'); SELECT LAST_INSERT_ID()", ExpId));
            CargaParametros carga = new CargaParametros(Db.Provider, Db.Connection);

            Assert.Equal(300, Convert.ToInt32(carga.CargaCFGScanner("fi-7160").Tables[0].Rows[0]["VSTwain_Resolution"]));
            // Looking up ID 91 gives exactly one clsCatResolucion.
            clsCatResolucion alta = carga.CargaCatResolucion(91).Single();
            Assert.Equal(600, alta.VSTwain_Resolution);
            // DBNull.Value as the ID returns every resolution, at least the two seeded.
            Assert.True(carga.CargaCatResolucion(DBNull.Value).Count >= 2);
            // The replacement info is read by document ID and gives its type.
            Assert.Equal(5, Convert.ToInt32(carga.CargaInfoDocReemplazo(docId).Tables[0].Rows[0]["TipoDocumentoID"]));
            using (DbConnection con = new BusinessConexion().AbreConexion(Db.Connection, Db.Provider))
            using (DbTransaction tran = con.BeginTransaction())
            {
                Assert.Empty(carga.CargaInfoDocReemplazo(-1, tran).Tables[0].Rows);
            }
        }

        [Fact]
        public void AnotherProvider_SendsNoParameters()
        {
            // With this provider name, the scanner query and GetExtensiones return null and the
            // client parameter query throws.
            CargaParametros carga = new CargaParametros("MySqlConnector", Db.Connection);
            Assert.Null(carga.CargaCFGScanner("fi-7160"));
            Assert.ThrowsAny<Exception>(() => carga.CargaParametrosCliente(ExpId));
            Assert.Null(new CargaExtension("MySqlConnector", Db.Connection).GetExtensiones());
        }

        [Fact]
        public void GetExtensiones_ListsTheActiveExtensions()
        {
            // Each row's last column is 1 or 0; 92, with 0, must be left out.
            Db.Sql("REPLACE INTO CFG_Extension VALUES (91, '.tif', NULL, 2048, 1), (92, '.old', NULL, NULL, 0), (93, '.raw', NULL, NULL, 1)");
            clsExtension[] extensiones = new CargaExtension(Db.Provider, Db.Connection).GetExtensiones();
            clsExtension tif = extensiones.Single(e => e.ExtID == 91);
            Assert.Equal(".tif", tif.Descripcion);
            Assert.Equal(2048, tif.Sizemax);
            // A NULL Sizemax comes back as 0.
            Assert.Equal(0, extensiones.Single(e => e.ExtID == 93).Sizemax);
            Assert.DoesNotContain(extensiones, e => e.ExtID == 92);
        }

        [Fact]
        public void Valija_ListsSubproductsOfTheTypes_AndHandsOutNewFolios()
        {
            Db.Sql("DELETE FROM TKF.Subproducto WHERE TipoExpediente IN (9001, 9002)");
            Db.Sql("INSERT INTO TKF.Subproducto (FamiliaID, ProductoID, TipoExpediente, DescripcionFamilia, DescripcionProducto, DescripcionSubproducto, SIRHDestinoDigital, SIRHDestinoFisico, EsDigitalizado, EsLote) VALUES (1, 2, 9001, 'F', 'P', 'S1', 10, 20, 1, 0), (1, 3, 9002, 'F', 'P', 'S2', 10, 20, 0, 0)");
            BusinessValija valija = new BusinessValija(Db.Provider, Db.Connection);
            // The filter is a quoted XML fragment naming the types; only type 9001 matches.
            DataTable subproductos = valija.ObtieneDTSubproducto("'<ROW><EXPID>9001</EXPID></ROW>'");
            Assert.Equal("S1", Assert.Single(subproductos.AsEnumerable())["DescripcionSubproducto"]);

            // Two identical calls must give different folios, each starting with the client ID and
            // a dash.
            String primero = Convert.ToString(valija.FolioExpediente("u1", ExpId, "20261214", 1).Rows[0][0]);
            String segundo = Convert.ToString(valija.FolioExpediente("u1", ExpId, "20261214", 1).Rows[0][0]);
            Assert.StartsWith("9001-", primero);
            Assert.NotEqual(primero, segundo);
        }
    }
}
