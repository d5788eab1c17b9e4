-- The viewer (BusinessVisor, BusinessTiposDoc; they stop at the licence check, but
-- their procedures are complete) and storage paths and history (BusinessHSMTool).
USE wsimagenes;

-- A document's encryption (0: none; else the algorithm, see BusinessSecurity) and file extension.
ALTER TABLE DigitalizaMain ADD COLUMN IF NOT EXISTS CifradoID INT NOT NULL DEFAULT 0;
ALTER TABLE DigitalizaMain ADD COLUMN IF NOT EXISTS ExtID INT NULL;
-- Document types: mandatory, and separator pages (a separator has no file).
ALTER TABLE CFG_TipoDocumento ADD COLUMN IF NOT EXISTS EsObligatorio BIT NOT NULL DEFAULT 0;
ALTER TABLE CFG_TipoDocumento ADD COLUMN IF NOT EXISTS Separador BIT NOT NULL DEFAULT 0;
-- Fields: minimum length and whether the viewer shows the field.
ALTER TABLE CFG_CamposTipoDocumento ADD COLUMN IF NOT EXISTS LongMin INT NOT NULL DEFAULT 1;
ALTER TABLE CFG_CamposTipoDocumento ADD COLUMN IF NOT EXISTS Mostrar BIT NOT NULL DEFAULT 1;

-- The viewer's consultations of offline documents: the case's parent document, the offline
-- request (HSM_SolicitudFL, db/08_hsm.sql) it gave or found, who asked and from where.
CREATE TABLE IF NOT EXISTS HSM_HistConsultasFL (
  HistID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DocID BIGINT NOT NULL,
  NumSolicitudFL BIGINT NOT NULL,
  UserID INT NOT NULL,
  Direccion_ip VARCHAR(50) NULL,
  FechaIngresoHist DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The users named in the reports, with their area.
CREATE TABLE IF NOT EXISTS HSM_Usuario (
  UserID INT NOT NULL PRIMARY KEY,
  NombreUsuario VARCHAR(100) NOT NULL,
  NombreArea VARCHAR(100) NULL
);

DELIMITER //

-- A case (its root document DocID) and every document under it.
CREATE OR REPLACE PROCEDURE WEB_OBTENEREXPEDIENTE(IN DocID BIGINT)
BEGIN
  WITH RECURSIVE arbol AS (
    SELECT d.DocID FROM DigitalizaMain d WHERE d.DocID = DocID
    UNION ALL
    SELECT h.DocID FROM DigitalizaMain h JOIN arbol a ON h.DocPID = a.DocID)
  SELECT d.DocID, d.DocPID, d.TipoDocumentoID, t.Descripcion, d.ProyectoID, d.LoteID, d.Consecutivo,
         d.Ruta, d.Status, d.ErrorID, d.FechaDigitalizacion
    FROM arbol a JOIN DigitalizaMain d ON d.DocID = a.DocID
    LEFT JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
   ORDER BY d.DocPID, d.Consecutivo, d.DocID;
END //

-- Whether a key value is already held by a document of the expediente type: the type's table
-- (Tabla) and field (nombreCampo) as named in CFG_TipoDocumento / CFG_CamposTipoDocumento.
-- Without NombreMostrar one row with the count; with it, the documents that hold the value.
-- ClienteID: one client per database here, so it narrows nothing.
CREATE OR REPLACE PROCEDURE WEB_VERIFICALLAVE(IN Tabla VARCHAR(128), IN nombreCampo VARCHAR(128), IN Valor VARCHAR(500),
                                              IN expId INT, IN NombreMostrar INT, IN ClienteID INT)
BEGIN
  SET @wsi_sql = CONCAT(IF(NombreMostrar IS NULL, 'SELECT COUNT(*) AS Existe', CONCAT('SELECT d.DocID, t.`', REPLACE(nombreCampo, '`', '``'), '` AS Valor')),
                        ' FROM `', REPLACE(Tabla, '`', '``'), '` t JOIN DigitalizaMain d ON d.DocID = t.DocID',
                        ' WHERE d.ProyectoID = ? AND t.`', REPLACE(nombreCampo, '`', '``'), '` = ?');
  SET @wsi_exp = expId, @wsi_valor = Valor;
  PREPARE consulta FROM @wsi_sql;
  EXECUTE consulta USING @wsi_exp, @wsi_valor;
  DEALLOCATE PREPARE consulta;
END //

-- Before updating a document's key: how many other documents of the type hold the value.
CREATE OR REPLACE PROCEDURE WEB_VERIFICALLAVEACTUALIZA(IN Tabla VARCHAR(128), IN nombreCampo VARCHAR(128), IN Valor VARCHAR(500),
                                                       IN expId INT, IN docId BIGINT)
BEGIN
  SET @wsi_sql = CONCAT('SELECT COUNT(*) AS Existe FROM `', REPLACE(Tabla, '`', '``'), '` t JOIN DigitalizaMain d ON d.DocID = t.DocID',
                        ' WHERE d.ProyectoID = ? AND t.`', REPLACE(nombreCampo, '`', '``'), '` = ? AND d.DocID <> ?');
  SET @wsi_exp = expId, @wsi_valor = Valor, @wsi_doc = docId;
  PREPARE consulta FROM @wsi_sql;
  EXECUTE consulta USING @wsi_exp, @wsi_valor, @wsi_doc;
  DEALLOCATE PREPARE consulta;
END //

-- The parent (root) document of a document's case, and its type.
CREATE OR REPLACE PROCEDURE HSM_GETREGPADRE(IN DocID BIGINT)
BEGIN
  WITH RECURSIVE arriba AS (
    SELECT d.DocID, d.DocPID, d.TipoDocumentoID FROM DigitalizaMain d WHERE d.DocID = DocID
    UNION ALL
    SELECT p.DocID, p.DocPID, p.TipoDocumentoID FROM DigitalizaMain p JOIN arriba a ON p.DocID = a.DocPID)
  SELECT a.DocID AS DocidPadre, a.TipoDocumentoID AS TipoDoc FROM arriba a WHERE a.DocPID = 0;
END //

-- The document types (first result) and their fields (second). BusinessTiposDoc reads both by
-- position: types 1 TipoDocID, 2 TipoDocPID, 4 Descripcion, 5 EsObligatorio, 6 Orden, 7 Activo,
-- 20 Separador, 24 Tabla; fields 2 to 14, 16 and 18 (Tabla). Jerarquia, Img, ExtID, CodigoID,
-- ObligatorioRFormas and EsPredeterminado are not stored here.
CREATE OR REPLACE PROCEDURE WEB_GETTIPOSDOCUMENTO(IN ExpedienteID INT, IN TipoDocID INT)
BEGIN
  SELECT t.ExpID, t.TipoDocumentoID AS TipoDocID, COALESCE(t.TipoDocPID, 0) AS TipoDocPID, NULL AS DocID,
         t.Descripcion, t.EsObligatorio, t.Orden AS OrdenDigitalizacion, t.Activo,
         NULL AS Jerarquia, t.Captura, t.Guardarse, NULL AS Img, NULL AS ExtID, NULL AS CodigoID,
         t.Nombre, t.Clon, t.TipoDocClon, t.NombreMostrar, t.EnvioImg,
         t.ResolucionID, t.Separador, NULL AS ObligatorioRFormas, NULL AS EsPredeterminado,
         t.MultiTiff, t.Tabla
    FROM CFG_TipoDocumento t
   WHERE (ExpedienteID IS NULL OR t.ExpID = ExpedienteID) AND (TipoDocID IS NULL OR t.TipoDocumentoID = TipoDocID)
   ORDER BY t.ExpID, t.Orden, t.TipoDocumentoID;
  SELECT c.TipoDocumentoID, t.ExpID, c.CampoID, c.Nombre, c.Descripcion AS NombreCampo,
         c.TipoDato, c.Longitud AS LongMax, c.LongMin, c.Obligatorio, c.Mostrar, c.Mascara, c.Regla,
         c.Accion, c.PedirScaner, c.PermisoID, c.TipoDato AS TipoDatoIDCliente,
         c.EsLlave AS CampoLlaveConsulta, c.Orden AS OrdenMostrar, t.Tabla
    FROM CFG_CamposTipoDocumento c JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = c.TipoDocumentoID
   WHERE (ExpedienteID IS NULL OR t.ExpID = ExpedienteID) AND (TipoDocID IS NULL OR t.TipoDocumentoID = TipoDocID)
   ORDER BY c.TipoDocumentoID, c.Orden, c.CampoID;
END //

-- The child documents of a document, of one type (all types when DocType is NULL).
CREATE OR REPLACE PROCEDURE WEB_DOCHIJOS(IN DocId BIGINT, IN DocType INT)
BEGIN
  SELECT d.DocID, d.DocPID, d.TipoDocumentoID AS TipoDocID, t.Descripcion, d.Consecutivo, d.LoteID,
         d.FechaDigitalizacion
    FROM DigitalizaMain d LEFT JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
   WHERE d.DocPID = DocId AND (DocType IS NULL OR d.TipoDocumentoID = DocType)
   ORDER BY d.Consecutivo, d.DocID;
END //

-- Where a document's file is: its batch (state 2: offline), storage version, device root and
-- relative path, encryption and extension.
CREATE OR REPLACE PROCEDURE HSM_WEB_REGRESARUTA(IN docid BIGINT)
BEGIN
  SELECT d.DocID, COALESCE(t.Separador, 0) AS separador, l.EstadoLoteID AS EstadoLoteid, l.Version AS version,
         COALESCE(v.RutaFis, '') AS Dispositivo, COALESCE(d.Ruta, '') AS ruta, l.ProyectoID AS Proyectoid, l.LoteID,
         d.CifradoID, e.Descripcion AS Extension
    FROM DigitalizaMain d JOIN Lotes l ON l.LoteID = d.LoteID
    LEFT JOIN Dispositivos v ON v.DevNoID = l.DevNoID
    LEFT JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
    LEFT JOIN CFG_Extension e ON e.ExtID = d.ExtID
   WHERE d.DocID = docid;
END //

-- A client setting (CFG_CfgCliente, else the global CFG_CatParametros) for the case of a document.
CREATE OR REPLACE PROCEDURE CFG_Get_ValorParametroXDocid(IN DocID BIGINT, IN Parametro VARCHAR(100))
BEGIN
  SELECT COALESCE(c.Valor, g.Valor) AS Valor
    FROM DigitalizaMain d
    LEFT JOIN CFG_CfgCliente c ON c.ExpID = d.ProyectoID AND c.Parametro = Parametro
    LEFT JOIN CFG_CatParametros g ON g.Parametro = Parametro
   WHERE d.DocID = DocID;
END //

-- The files of a case (the document DocID and those under it; separators have none), each with its
-- full path as the C# path rules build it for its batch's storage version (WSI_RUTAARCHIVO, db/04).
CREATE OR REPLACE PROCEDURE WEB_OBTENEREXPEDIENTEIMAGEN(IN DocID BIGINT)
BEGIN
  WITH RECURSIVE arbol AS (
    SELECT d.DocID FROM DigitalizaMain d WHERE d.DocID = DocID
    UNION ALL
    SELECT h.DocID FROM DigitalizaMain h JOIN arbol a ON h.DocPID = a.DocID)
  SELECT d.CifradoID, d.DocID, WSI_RUTAARCHIVO(l.Version, v.RutaFis, d.Ruta, l.ProyectoID, l.LoteID, d.DocID) AS RutaImagen,
         e.Descripcion AS Extension
    FROM arbol a JOIN DigitalizaMain d ON d.DocID = a.DocID
    JOIN Lotes l ON l.LoteID = d.LoteID JOIN Dispositivos v ON v.DevNoID = l.DevNoID
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID AND t.Separador = 0
    LEFT JOIN CFG_Extension e ON e.ExtID = d.ExtID
   ORDER BY d.DocPID, d.Consecutivo, d.DocID;
END //

-- A batch's device root (RutaFis), storage version and a path to build its folder from: for
-- version 1 the relative path of its first file (WSI_RUTAPRIMERARCHIVO, db/08), else the same
-- column, which versions 2 and 3 leave unread.
CREATE OR REPLACE PROCEDURE HSM_GETRUTALOTE(IN LoteID VARCHAR(20), IN ProyectoID INT)
BEGIN
  SELECT v.RutaFis, l.ProyectoID, l.LoteID, l.Version,
         WSI_RUTAPRIMERARCHIVO(l.LoteID) AS ruta
    FROM Lotes l LEFT JOIN Dispositivos v ON v.DevNoID = l.DevNoID
   WHERE l.LoteID = LoteID AND l.ProyectoID = ProyectoID;
END //

-- The fields of a document type (first result) and its own rows (its table, CFG_TipoDocumento.Tabla)
-- for the documents listed in Docid as "|101|205" (second result).
CREATE OR REPLACE PROCEDURE HSM_HISTCONSULTASFLTIPODOC(IN TipoDoc INT, IN Docid TEXT)
BEGIN
  DECLARE vTabla VARCHAR(100);
  SELECT t.Tabla INTO vTabla FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDoc;
  IF vTabla IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El tipo de documento no tiene tabla de campos.';
  END IF;
  SELECT c.CampoID, c.Nombre, c.Descripcion, c.TipoDato, c.Longitud FROM CFG_CamposTipoDocumento c
   WHERE c.TipoDocumentoID = TipoDoc ORDER BY c.Orden, c.CampoID;
  SET @wsi_sql = CONCAT('SELECT t.* FROM `', REPLACE(vTabla, '`', '``'), '` t WHERE FIND_IN_SET(t.DocID, ?) > 0');
  SET @wsi_docs = REPLACE(TRIM(BOTH '|' FROM Docid), '|', ',');
  PREPARE consulta FROM @wsi_sql;
  EXECUTE consulta USING @wsi_docs;
  DEALLOCATE PREPARE consulta;
END //

-- A batch's offline disc (CDID 0: none; HSM_MediosOffLine, db/08_hsm.sql) and its label.
CREATE OR REPLACE PROCEDURE HSM_GETCDID_LOTE(IN loteid VARCHAR(20))
BEGIN
  SELECT CAST(COALESCE(l.CDID, '0') AS SIGNED) AS CDID, m.Descripcion
    FROM Lotes l LEFT JOIN HSM_MediosOffLine m ON m.CDID = l.CDID
   WHERE l.LoteID = loteid;
END //

-- The offline batches (state 2) of a case's documents, each with its latest request not yet
-- attended (NumSolicitud 0: none) and that request's status.
CREATE OR REPLACE PROCEDURE HSM_GetLotesFLExpediente(IN ExpedienteID BIGINT)
BEGIN
  WITH RECURSIVE caso AS (
    SELECT d.DocID FROM DigitalizaMain d WHERE d.DocID = ExpedienteID
    UNION ALL
    SELECT h.DocID FROM DigitalizaMain h JOIN caso c ON h.DocPID = c.DocID)
  SELECT l.ProyectoID, l.LoteID, COALESCE(s.NumSolicitud, 0) AS NumSolicitud, COALESCE(s.Status, 0) AS Status
    FROM Lotes l
    LEFT JOIN HSM_SolicitudFL s ON s.NumSolicitud =
         (SELECT MAX(x.NumSolicitud) FROM HSM_SolicitudFL x
           WHERE x.ProyectoID = l.ProyectoID AND x.LoteID = l.LoteID AND x.Status <> 2)
   WHERE l.EstadoLoteID = 2
     AND l.LoteID IN (SELECT d.LoteID FROM caso c JOIN DigitalizaMain d ON d.DocID = c.DocID)
   ORDER BY l.LoteID;
END //

-- A new offline request for a batch (pending); returns its number.
CREATE OR REPLACE PROCEDURE HSM_INSSOLICITUDFL(IN ProyectoID INT, IN LoteID VARCHAR(20), IN Usr_Sol INT)
BEGIN
  INSERT INTO HSM_SolicitudFL (ProyectoID, LoteID, Usr_Sol) VALUES (ProyectoID, LoteID, Usr_Sol);
  SELECT LAST_INSERT_ID() AS NumSolicitud;
END //

CREATE OR REPLACE PROCEDURE HSM_INSHISTCONSULTASFL(IN Docid BIGINT, IN NumSolicitudFL BIGINT, IN UserID INT, IN Direccion_ip VARCHAR(50))
BEGIN
  INSERT INTO HSM_HistConsultasFL (DocID, NumSolicitudFL, UserID, Direccion_ip) VALUES (Docid, NumSolicitudFL, UserID, Direccion_ip);
END //

-- The consultations between two dates (both days included), with the document's type, whether
-- it is a parent (EsPadre), the user and the request's current status.
CREATE OR REPLACE PROCEDURE HSM_HISTCONSULTASFLFECHAS(IN Fechaini VARCHAR(30), IN FechaFin VARCHAR(30))
BEGIN
  SELECT h.DocID, IF(d.DocPID = 0, 1, 0) AS EsPadre, d.TipoDocumentoID AS TipoDocumento, h.FechaIngresoHist,
         u.NombreArea, u.NombreUsuario, h.NumSolicitudFL, e.Descripcion AS EstatusActualSolicitudFL, s.Observacion
    FROM HSM_HistConsultasFL h JOIN DigitalizaMain d ON d.DocID = h.DocID
    LEFT JOIN HSM_Usuario u ON u.UserID = h.UserID
    LEFT JOIN HSM_SolicitudFL s ON s.NumSolicitud = h.NumSolicitudFL
    LEFT JOIN HSM_EstatusSolicitudFL e ON e.Status = s.Status
   WHERE h.FechaIngresoHist >= CAST(Fechaini AS DATE) AND h.FechaIngresoHist < CAST(FechaFin AS DATE) + INTERVAL 1 DAY
   ORDER BY h.HistID;
END //

-- The offline requests made between two dates (both days included) through the viewer, by a
-- user (NULL or 0: any) and in a status (NULL or empty: any), with the document consulted.
CREATE OR REPLACE PROCEDURE NOSEUSA_HSM_CONSULTASESTATUSFL(IN Fechaini VARCHAR(30), IN FechaFin VARCHAR(30), IN UserID INT, IN EstatusSFL VARCHAR(10))
BEGIN
  SELECT h.DocID, s.NumSolicitud AS NumSolicitudFL, s.ProyectoID, s.LoteID, s.FechaSolicitud, u.NombreUsuario,
         e.Descripcion AS EstatusActualSolicitudFL, s.Observacion
    FROM HSM_SolicitudFL s
    JOIN HSM_HistConsultasFL h ON h.HistID = (SELECT MIN(x.HistID) FROM HSM_HistConsultasFL x WHERE x.NumSolicitudFL = s.NumSolicitud)
    LEFT JOIN HSM_Usuario u ON u.UserID = s.Usr_Sol
    LEFT JOIN HSM_EstatusSolicitudFL e ON e.Status = s.Status
   WHERE s.FechaSolicitud >= CAST(Fechaini AS DATE) AND s.FechaSolicitud < CAST(FechaFin AS DATE) + INTERVAL 1 DAY
     AND (UserID IS NULL OR UserID = 0 OR s.Usr_Sol = UserID)
     AND (EstatusSFL IS NULL OR EstatusSFL = '' OR CAST(s.Status AS CHAR) = EstatusSFL)
   ORDER BY s.NumSolicitud;
END //

DELIMITER ;
