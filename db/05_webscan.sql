-- BusinessWebScan and BusinessDispositivo: the document-type tree of a case type, the
-- folios, terminal and scanner settings. Devices use WEB_OBTENDVNOID* of 02_comun.sql.
USE wsimagenes;

-- What scanning needs of a document type (EsObligatorio: the type must be captured; Captura:
-- it has fields to capture; Guardarse: its image is stored; EnvioImg: its image is sent;
-- Clon/TipoDocClon: it copies another type; ResolucionID: CFG_CatResolucion).
ALTER TABLE CFG_TipoDocumento
  ADD COLUMN IF NOT EXISTS Nombre VARCHAR(100) NULL,
  ADD COLUMN IF NOT EXISTS NombreMostrar VARCHAR(200) NULL,
  ADD COLUMN IF NOT EXISTS EsObligatorio BIT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Captura BIT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS Separador BIT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS Guardarse BIT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS EnvioImg BIT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS Clon BIT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS TipoDocClon INT NULL,
  ADD COLUMN IF NOT EXISTS ResolucionID SMALLINT NULL,
  ADD COLUMN IF NOT EXISTS MultiTiff BIT NOT NULL DEFAULT 0;

-- How a field is captured and shown (Longitud is its maximum length, Orden its display order).
ALTER TABLE CFG_CamposTipoDocumento
  ADD COLUMN IF NOT EXISTS LongMin INT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS Mostrar BIT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS Mascara VARCHAR(100) NULL,
  ADD COLUMN IF NOT EXISTS Regla VARCHAR(500) NULL,
  ADD COLUMN IF NOT EXISTS Accion VARCHAR(500) NULL,
  ADD COLUMN IF NOT EXISTS ProConsulta VARCHAR(200) NULL,
  ADD COLUMN IF NOT EXISTS TemplateID INT NULL,
  ADD COLUMN IF NOT EXISTS PedirScaner BIT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS PermisoID INT NULL,
  ADD COLUMN IF NOT EXISTS EsEditable BIT NOT NULL DEFAULT 1,
  ADD COLUMN IF NOT EXISTS FolioAutomatico BIT NOT NULL DEFAULT 0;

-- A document type as BusinessWebScan reads it (TipoDocPID 0: the root).
CREATE OR REPLACE VIEW VW_TipoDocumento AS
SELECT t.TipoDocumentoID AS TipoDocID, COALESCE(t.TipoDocPID, 0) AS TipoDocPID, t.ExpID, t.Nombre,
       t.NombreMostrar, t.Descripcion, t.Tabla, t.EsObligatorio, t.Orden AS OrdenDigitalizacion, t.Activo,
       t.Clon, t.TipoDocClon, t.EnvioImg, t.ResolucionID, t.Separador, t.MultiTiff
  FROM CFG_TipoDocumento t;

-- A field as BusinessWebScan reads it, by name and (LlenaCampos) by position.
CREATE OR REPLACE VIEW VW_CamposTipoDocumento AS
SELECT c.TipoDocumentoID AS TipoDocId, c.CampoID, c.Nombre, c.Descripcion AS NombreCampo, c.TipoDato,
       c.Longitud AS LongMax, c.LongMin, c.Obligatorio, c.Mostrar, c.Mascara, c.Regla, c.Accion,
       c.ProConsulta, c.TemplateID, c.PedirScaner, c.PermisoID, c.TipoDato AS TipoDatoID,
       c.TipoDato AS TipoDatoIDCliente, c.EsEditable, c.Orden AS OrdenMostrar, c.FolioAutomatico,
       c.EsLlave AS CampoLlaveConsulta
  FROM CFG_CamposTipoDocumento c;

-- Fields of a folio, in order (Accion: BusinessWebScan.TipoAccion; OrdenAgrupacion other than 0:
-- the field's value groups the consecutive numbers; NombreTabla, NombreCampo, NombreCampoValor:
-- the column read and the column that matches the case or group, for Accion 2 and 7).
CREATE TABLE IF NOT EXISTS CFG_FolioConfigDetalle (
  IdFolioConfig INT NOT NULL,
  Orden INT NOT NULL,
  Campo VARCHAR(100) NOT NULL,
  Accion INT NOT NULL,
  Mascara VARCHAR(50) NULL,
  ValorConstante VARCHAR(100) NULL,
  NombreTabla VARCHAR(100) NULL,
  NombreCampo VARCHAR(100) NULL,
  NombreCampoValor VARCHAR(100) NULL,
  OrdenAgrupacion INT NOT NULL DEFAULT 0,
  PRIMARY KEY (IdFolioConfig, Orden)
);

-- The last consecutive number handed out under each key.
CREATE TABLE IF NOT EXISTS FolioConsecutivo (
  Llave VARCHAR(700) NOT NULL PRIMARY KEY,
  Consecutivo INT NOT NULL
);

-- The complementary folio of a document, beside the folio of its case.
CREATE TABLE IF NOT EXISTS FolioComplemento (
  DocID BIGINT NOT NULL PRIMARY KEY,
  FolioExp VARCHAR(100) NULL,
  DocIDExp BIGINT NULL,
  FolioComp VARCHAR(100) NOT NULL,
  EsValija BIT NOT NULL DEFAULT 0,
  Fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Scanning terminals, by alias.
CREATE TABLE IF NOT EXISTS CFG_ConfigTerminal (
  TerminalAlias VARCHAR(50) NOT NULL PRIMARY KEY,
  TerminalIP VARCHAR(50) NULL,
  ProyectoID INT NULL,
  DescScanner VARCHAR(100) NULL,
  Activo BIT NOT NULL DEFAULT 1
);

DELIMITER //

-- The document types of a case type (roots and children), then their fields.
CREATE OR REPLACE PROCEDURE CFG_GetTipoExpediente(IN Expedienteid INT)
BEGIN
  SELECT t.* FROM VW_TipoDocumento t WHERE t.ExpID = Expedienteid ORDER BY t.OrdenDigitalizacion;
  SELECT c.* FROM VW_CamposTipoDocumento c JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = c.TipoDocId
   WHERE t.ExpID = Expedienteid ORDER BY c.TipoDocId, c.OrdenMostrar;
END //

-- One document type of a case type, then its fields.
CREATE OR REPLACE PROCEDURE CFG_GETTIPODOCUMENTO(IN ExpedienteID INT, IN TipoDocID INT)
BEGIN
  SELECT t.* FROM VW_TipoDocumento t WHERE t.ExpID = ExpedienteID AND t.TipoDocID = TipoDocID;
  SELECT c.* FROM VW_CamposTipoDocumento c JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = c.TipoDocId
   WHERE t.ExpID = ExpedienteID AND c.TipoDocId = TipoDocID ORDER BY c.OrdenMostrar;
END //

CREATE OR REPLACE PROCEDURE WEB_GETCAMPOSTIPODOCUMENTO(IN docyType INT)
BEGIN
  SELECT c.* FROM VW_CamposTipoDocumento c WHERE c.TipoDocId = docyType ORDER BY c.OrdenMostrar;
END //

-- The children of a document type; Jerarquia: how many types stand above each child.
CREATE OR REPLACE PROCEDURE WEB_GETHIJOSTIPODOCUMENTO(IN tipoDocPID INT)
BEGIN
  DECLARE nivel INT;
  WITH RECURSIVE arriba AS (
    SELECT p.TipoDocumentoID, p.TipoDocPID FROM CFG_TipoDocumento p WHERE p.TipoDocumentoID = tipoDocPID
    UNION ALL
    SELECT p.TipoDocumentoID, p.TipoDocPID FROM CFG_TipoDocumento p JOIN arriba a ON p.TipoDocumentoID = a.TipoDocPID)
  SELECT COUNT(*) INTO nivel FROM arriba;
  SELECT t.TipoDocumentoID, t.Descripcion, t.Tabla, nivel AS Jerarquia, t.EsObligatorio, t.Orden, t.TipoDocPID,
         t.Captura, t.Separador, t.Guardarse, t.Activo
    FROM CFG_TipoDocumento t WHERE t.TipoDocPID = tipoDocPID ORDER BY t.Orden;
END //

-- A document with its type, then the fields its type captures (to replace it).
CREATE OR REPLACE PROCEDURE WEB_OBTIENECAMPOSREMPLAZO(IN iDocid BIGINT)
BEGIN
  SELECT d.DocID, d.ProyectoID, d.LoteID, d.TipoDocumentoID, t.Descripcion, t.Tabla, d.DocPID, d.Ruta, d.Status
    FROM DigitalizaMain d JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID WHERE d.DocID = iDocid;
  SELECT c.* FROM DigitalizaMain d JOIN VW_CamposTipoDocumento c ON c.TipoDocId = d.TipoDocumentoID
   WHERE d.DocID = iDocid ORDER BY c.OrdenMostrar;
END //

CREATE OR REPLACE PROCEDURE WEB_Web_GetTipoDoc(IN DocID BIGINT)
BEGIN
  SELECT d.TipoDocumentoID, t.Descripcion, t.Tabla, d.ProyectoID
    FROM DigitalizaMain d LEFT JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID WHERE d.DocID = DocID;
END //

-- Deletes a document of a type: its row in the type's own table (keyed by DocID), then in
-- DigitalizaMain; gives how many documents it deleted.
CREATE OR REPLACE PROCEDURE WEB_DELDOCTABLADIGITALIZAMAIN(IN idreg BIGINT, IN iTipoDocumentoID INT)
BEGIN
  DECLARE tabla VARCHAR(100);
  SELECT t.Tabla INTO tabla FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = iTipoDocumentoID;
  IF tabla IS NOT NULL AND tabla <> '' THEN
    SET @wsi_sql = CONCAT('DELETE FROM `', REPLACE(tabla, '`', ''), '` WHERE DocID = ?'), @wsi_doc = idreg;
    PREPARE borra FROM @wsi_sql;
    EXECUTE borra USING @wsi_doc;
    DEALLOCATE PREPARE borra;
  END IF;
  DELETE FROM DigitalizaMain WHERE DocID = idreg AND TipoDocumentoID = iTipoDocumentoID;
  SELECT ROW_COUNT() AS Eliminados;
END //

CREATE OR REPLACE PROCEDURE CFG_Get_FolioConfigDetalle(IN IdFolioConfig INT)
BEGIN
  SELECT f.Orden, f.Campo, f.Accion, f.Mascara, f.ValorConstante, f.NombreTabla, f.NombreCampo,
         f.NombreCampoValor, f.OrdenAgrupacion
    FROM CFG_FolioConfigDetalle f WHERE f.IdFolioConfig = IdFolioConfig ORDER BY f.Orden;
END //

-- Value of column Campo in the row of Tabla whose CampoValor is CampoLlave.
CREATE OR REPLACE PROCEDURE dbo_Get_TablaCampo(IN Tabla VARCHAR(100), IN Campo VARCHAR(100), IN CampoValor VARCHAR(100), IN CampoLlave VARCHAR(100))
BEGIN
  SET @wsi_sql = CONCAT('SELECT `', REPLACE(Campo, '`', ''), '` FROM `', REPLACE(Tabla, '`', ''),
                        '` WHERE `', REPLACE(CampoValor, '`', ''), '` = ? LIMIT 1'), @wsi_llave = CampoLlave;
  PREPARE lee FROM @wsi_sql;
  EXECUTE lee USING @wsi_llave;
  DEALLOCATE PREPARE lee;
END //

-- The next number under a key (1 for a new key).
CREATE OR REPLACE PROCEDURE SiguienteConsecutivo(IN Llave VARCHAR(700), OUT Siguiente INT)
BEGIN
  INSERT INTO FolioConsecutivo (Llave, Consecutivo) VALUES (Llave, LAST_INSERT_ID(1))
    ON DUPLICATE KEY UPDATE Consecutivo = LAST_INSERT_ID(Consecutivo + 1);
  SET Siguiente = LAST_INSERT_ID();
END //

-- Builds a folio from <Folio><Campo><Nombre/><Mascara/><Valor/><Agrupacion/><Orden/></Campo>...,
-- the fields in order. A field that its configuration computes in the database (Accion 4 or 6)
-- takes the next consecutive number among the folios with the same values in the grouping
-- fields (Agrupacion other than 0), padded with zeros to its mask ("0000").
CREATE OR REPLACE PROCEDURE dbo_Get_Folio(IN Documento TEXT)
BEGIN
  DECLARE total INT DEFAULT ExtractValue(Documento, 'count(/Folio/Campo)');
  DECLARE i INT DEFAULT 1;
  DECLARE grupo, folio, campo, mascara, valor VARCHAR(700) DEFAULT '';
  DECLARE numero INT;
  WHILE i <= total DO
    IF ExtractValue(Documento, CONCAT('/Folio/Campo[', i, ']/Agrupacion')) NOT IN ('', '0') THEN
      SET grupo = CONCAT(grupo, '|', ExtractValue(Documento, CONCAT('/Folio/Campo[', i, ']/Valor')));
    END IF;
    SET i = i + 1;
  END WHILE;
  SET i = 1;
  WHILE i <= total DO
    SET campo = ExtractValue(Documento, CONCAT('/Folio/Campo[', i, ']/Nombre')),
        mascara = ExtractValue(Documento, CONCAT('/Folio/Campo[', i, ']/Mascara')),
        valor = ExtractValue(Documento, CONCAT('/Folio/Campo[', i, ']/Valor'));
    IF EXISTS (SELECT 1 FROM CFG_FolioConfigDetalle f WHERE f.Campo = campo AND f.Accion IN (4, 6)) THEN
      CALL SiguienteConsecutivo(CONCAT(campo, grupo), numero);
      SET valor = IF(mascara REGEXP '^0+$', LPAD(numero, GREATEST(LENGTH(mascara), LENGTH(numero)), '0'), numero);
    END IF;
    SET folio = CONCAT(folio, valor), i = i + 1;
  END WHILE;
  SELECT folio AS Folio;
END //

-- The next consecutive number of a user on a (julian) day.
CREATE OR REPLACE PROCEDURE GetFolioConsecutivo(IN UsrID INT, IN DiaJuliano VARCHAR(10))
BEGIN
  DECLARE numero INT;
  CALL SiguienteConsecutivo(CONCAT('Usuario|', UsrID, '|', DiaJuliano), numero);
  SELECT numero AS Consecutivo;
END //

CREATE OR REPLACE PROCEDURE dbo_Ins_FolioComplemento(IN DocID BIGINT, IN FolioExp VARCHAR(100), IN DocIDExp BIGINT,
                                                     IN FolioComp VARCHAR(100), IN EsValija BIT)
BEGIN
  REPLACE INTO FolioComplemento (DocID, FolioExp, DocIDExp, FolioComp, EsValija) VALUES (DocID, FolioExp, DocIDExp, FolioComp, EsValija);
END //

CREATE OR REPLACE PROCEDURE SFW_Get_ConfigTerminal(IN TerminalAlias VARCHAR(50))
BEGIN
  SELECT t.TerminalAlias, t.TerminalIP, t.ProyectoID, t.DescScanner FROM CFG_ConfigTerminal t
   WHERE t.TerminalAlias = TerminalAlias AND t.Activo = 1;
END //

-- The scanning settings of a project: its client parameters, then the scanner's settings.
CREATE OR REPLACE PROCEDURE GET_TABLACONFIG_CTRLDIG(IN ProyID INT, IN DescScanner VARCHAR(100))
BEGIN
  CALL CFG_GETCFGCLIENTE(ProyID);
  CALL CFG_OBTEN_CFGSCANNER(DescScanner);
END //

-- The listed documents (DocIDs: "|101|205") of type TipoDocID of case type ExpID with their field
-- values: DocID and a column per field of the type, read from its table (CFG_TipoDocumento.Tabla).
CREATE OR REPLACE PROCEDURE WEB_OBTIENECAMPOSXTIPODOCID(IN TipoDocID INT, IN ExpID INT, IN DocIDs TEXT)
BEGIN
  DECLARE vTabla VARCHAR(100);
  DECLARE vCampos TEXT;
  SELECT t.Tabla INTO vTabla FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDocID AND t.ExpID = ExpID;
  IF vTabla IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El tipo de documento no tiene tabla de campos.';
  END IF;
  SELECT GROUP_CONCAT(CONCAT(', v.`', REPLACE(c.Nombre, '`', ''), '`') ORDER BY c.Orden, c.CampoID SEPARATOR '') INTO vCampos
    FROM CFG_CamposTipoDocumento c WHERE c.TipoDocumentoID = TipoDocID AND c.Nombre <> 'DocID';
  SET @wsi_sql = CONCAT('SELECT v.DocID', COALESCE(vCampos, ''), ' FROM `', REPLACE(vTabla, '`', ''), '` v',
                        ' JOIN DigitalizaMain d ON d.DocID = v.DocID AND d.TipoDocumentoID = ?',
                        ' WHERE FIND_IN_SET(v.DocID, REPLACE(?, ''|'', '','')) > 0 ORDER BY v.DocID');
  PREPARE busca FROM @wsi_sql;
  EXECUTE busca USING TipoDocID, DocIDs;
  DEALLOCATE PREPARE busca;
END //

DELIMITER ;
