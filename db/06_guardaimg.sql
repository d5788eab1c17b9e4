-- BusinessGuardaImg: saving a document into a batch, image status and replacement.
USE wsimagenes;

-- Masks of the batch settings (LoteCFG: julian date and consecutive of a LoteID; DocIDCFG: a
-- document's file name), joined in Orden.
CREATE TABLE IF NOT EXISTS CFG_InfoLote (
  Propiedad VARCHAR(50) NOT NULL,
  Orden INT NOT NULL,
  Mascara VARCHAR(50) NOT NULL,
  PRIMARY KEY (Propiedad, Orden)
);
INSERT IGNORE INTO CFG_InfoLote VALUES ('LoteCFG', 1, '0000000'), ('LoteCFG', 2, '00000'), ('DocIDCFG', 1, '0000000000');

-- Batches queued (prioritised) for the extractor, when a project needs no reference; Ruta: the
-- batch folder with its device.
CREATE TABLE IF NOT EXISTS LotesMega (
  LoteID VARCHAR(20) NOT NULL PRIMARY KEY,
  ProyectoID INT NOT NULL,
  EntidadID INT NOT NULL,
  Doctos INT NOT NULL,
  TipoLoteID INT NOT NULL,
  UsrID INT NULL,
  DevNoID INT NULL,
  EstadoID INT NULL,
  Ruta VARCHAR(500) NULL,
  CDID VARCHAR(50) NULL,
  FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The images of those batches, by the name the extractor gives them.
CREATE TABLE IF NOT EXISTS ImgMega (
  ImgMegaID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProyectoID INT NOT NULL,
  LoteID VARCHAR(20) NOT NULL,
  Consecutivo INT NOT NULL,
  TipoDocumentoID INT NOT NULL,
  Nombre VARCHAR(200) NOT NULL,
  ErrorID INT NULL,
  EstadoID INT NULL
);

-- The document that a document replaces.
ALTER TABLE DigitalizaMain ADD COLUMN IF NOT EXISTS DocIDReemplazo BIGINT NULL;

-- Document type 6001 (the tests' type) and its fields table.
CREATE TABLE IF NOT EXISTS TD6001 (
  DocID BIGINT NOT NULL PRIMARY KEY,
  Nombre VARCHAR(100) NULL,
  Folio VARCHAR(50) NULL
);
REPLACE INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, Tabla) VALUES (6001, 6001, 'Solicitud', 'TD6001');
REPLACE INTO CFG_CamposTipoDocumento (TipoDocumentoID, CampoID, Nombre, Orden) VALUES (6001, 1, 'Nombre', 1), (6001, 2, 'Folio', 2);

DELIMITER //

CREATE OR REPLACE PROCEDURE WSI_InsDoc6001(IN iDocID BIGINT, IN Nombre VARCHAR(100), IN Folio VARCHAR(50))
BEGIN
  INSERT INTO TD6001 (DocID, Nombre, Folio) VALUES (iDocID, Nombre, Folio);
END //

CREATE OR REPLACE PROCEDURE WSI_SP_INFOLOTE(IN sPropiedad VARCHAR(50))
BEGIN
  SELECT c.Mascara FROM CFG_InfoLote c WHERE c.Propiedad = sPropiedad ORDER BY c.Orden;
END //

-- Opens a new batch for iDoctos documents and returns its LoteID: the julian date (ijuliana, or
-- today's) followed by the next consecutive of that date.
CREATE OR REPLACE PROCEDURE WSI_AGREGALOTETRANS(IN proyectoid INT, IN iDoctos INT, IN sCDID VARCHAR(50),
  IN iDevNoid INT, IN iEstadoLoteid INT, IN ijuliana VARCHAR(10))
BEGIN
  DECLARE vJuliana VARCHAR(10) DEFAULT COALESCE(NULLIF(ijuliana, ''), DATE_FORMAT(CURDATE(), '%Y%j'));
  DECLARE vLote VARCHAR(20);
  SELECT CONCAT(vJuliana, LPAD(COALESCE(MAX(CAST(SUBSTRING(l.LoteID, 8) AS UNSIGNED)), 0) + 1, 5, '0')) INTO vLote
    FROM Lotes l WHERE l.LoteID LIKE CONCAT(vJuliana, '%') AND SUBSTRING(l.LoteID, 8) REGEXP '^[0-9]+$';
  INSERT INTO Lotes (LoteID, ProyectoID, NumDoctos, CDID, DevNoID, EstadoLoteID, FechaJuliana, Ruta)
  VALUES (vLote, proyectoid, iDoctos, NULLIF(sCDID, ''), iDevNoid, iEstadoLoteid, vJuliana,
          CONCAT(proyectoid, '\\', vJuliana, '\\', SUBSTRING(vLote, 8)));
  SELECT vLote AS LoteID;
END //

CREATE OR REPLACE PROCEDURE WSI_INSLOTESMEGA(IN iproyectoid INT, IN sLoteidnvo VARCHAR(20), IN Entidadid INT,
  IN doctos INT, IN TipoLoteid INT, IN usrid INT, IN devnoid INT, IN Estadoid INT, IN ruta VARCHAR(500), IN cdid VARCHAR(50))
BEGIN
  INSERT INTO LotesMega (LoteID, ProyectoID, EntidadID, Doctos, TipoLoteID, UsrID, DevNoID, EstadoID, Ruta, CDID)
  VALUES (sLoteidnvo, iproyectoid, Entidadid, doctos, TipoLoteid, usrid, devnoid, Estadoid, ruta, NULLIF(cdid, ''));
END //

-- A document into its batch, while the batch holds fewer than its NumDoctos; returns the DocID.
CREATE OR REPLACE PROCEDURE WSI_INSDIGITALIZAMAIN(IN iProyectoID INT, IN sLoteID VARCHAR(20), IN iConsecutivo INT,
  IN iTipoDocumentoID INT, IN iUsrID INT, IN iErrorID INT, IN sRuta VARCHAR(500), IN DocPID BIGINT)
BEGIN
  DECLARE vDoctos INT;
  SELECT l.NumDoctos INTO vDoctos FROM Lotes l WHERE l.LoteID = sLoteID FOR UPDATE;
  IF vDoctos IS NULL OR (SELECT COUNT(*) FROM DigitalizaMain d WHERE d.LoteID = sLoteID) >= vDoctos THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El lote no existe o ya tiene todos sus documentos';
  END IF;
  INSERT INTO DigitalizaMain (ProyectoID, LoteID, Consecutivo, TipoDocumentoID, UsrID, ErrorID, Ruta, DocPID)
  VALUES (iProyectoID, sLoteID, iConsecutivo, iTipoDocumentoID, iUsrID, iErrorID, sRuta, IFNULL(DocPID, 0));
  SELECT LAST_INSERT_ID() AS DocID;
END //

CREATE OR REPLACE PROCEDURE WSI_INSERTAIMGMEGA(IN iproyectoid INT, IN sLoteidnvo VARCHAR(20), IN sconsecutivonvo INT,
  IN TipoDocumentoID INT, IN Nombre VARCHAR(200), IN ErrorID INT, IN EstadoID INT)
BEGIN
  INSERT INTO ImgMega (ProyectoID, LoteID, Consecutivo, TipoDocumentoID, Nombre, ErrorID, EstadoID)
  VALUES (iproyectoid, sLoteidnvo, sconsecutivonvo, TipoDocumentoID, Nombre, ErrorID, EstadoID);
END //

-- The image status (ErrorID) of DocIdRef, of its children when EsDocPadre, and of the documents
-- in xmlDocs (<Rows><Row docId=".."/></Rows>); DocID, when not 0, is the document it replaces.
CREATE OR REPLACE PROCEDURE WEB_UPDATESTATUSIMAGE(IN ProyectoID INT, IN DocID BIGINT, IN DocIdRef BIGINT,
  IN EsDocPadre BOOLEAN, IN Error INT, IN xmlDocs TEXT)
BEGIN
  IF IFNULL(DocID, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM DigitalizaMain r WHERE r.DocID = DocID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El documento a reemplazar no existe';
  END IF;
  UPDATE DigitalizaMain d SET d.ErrorID = Error
   WHERE d.ProyectoID = ProyectoID AND (d.DocID = DocIdRef OR (EsDocPadre AND d.DocPID = DocIdRef)
      OR FIND_IN_SET(d.DocID, REPLACE(ExtractValue(IFNULL(xmlDocs, ''), '/Rows/Row/@docId'), ' ', ',')) > 0);
  IF IFNULL(DocID, 0) <> 0 THEN
    UPDATE DigitalizaMain d SET d.DocIDReemplazo = DocID WHERE d.DocID = DocIdRef;
  END IF;
END //

-- DocNuevo replaces DocIDViejo: the old one's children move to the new one, which records it.
CREATE OR REPLACE PROCEDURE WEB_ProcesaReemplazo_UPD(IN DocIDViejo BIGINT, IN DocNuevo BIGINT)
BEGIN
  IF (SELECT COUNT(*) FROM DigitalizaMain d WHERE d.DocID IN (DocIDViejo, DocNuevo)) < 2 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El documento del reemplazo no existe';
  END IF;
  UPDATE DigitalizaMain d SET d.DocPID = DocNuevo WHERE d.DocPID = DocIDViejo;
  UPDATE DigitalizaMain d SET d.DocIDReemplazo = DocIDViejo WHERE d.DocID = DocNuevo;
END //

DELIMITER ;
