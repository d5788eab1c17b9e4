-- BusinessSeparaLotes: split a document out of its batch into a case of another
-- expediente type, link it to its batch, rebuild a document of a batch. This file also holds
-- BusinessWebScan's procedures for cases in error and the descriptions of their types and states.
USE wsimagenes;

-- Case documents recorded for the pouch (valija) when they were split out of their batch.
CREATE TABLE IF NOT EXISTS TKF_ExpLotes (
  ExpLoteID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DocID BIGINT NOT NULL,
  LoteID VARCHAR(50) NULL,
  Created_By VARCHAR(50) NULL,
  Fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Each case document split out of a batch, with the batch document it came from.
CREATE TABLE IF NOT EXISTS TKF_ExpLotDig (
  DocIDExp BIGINT NOT NULL,
  DocIDLote BIGINT NOT NULL,
  NoIdentidad INT NULL,
  Fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (DocIDExp, DocIDLote)
);

DELIMITER //

-- Document DocID, of type TipoDocDesc, becomes the case document (type TipoDocPIdNvo) of a case
-- of expediente type ExpIdNvo; the documents in DocHijos (DocIDs separated by commas, or the
-- text NULL) become its children. Its row in the old type's table goes; the new type's table
-- gets a row with the fields named in Campos and their values in Valores (both separated by |).
CREATE OR REPLACE PROCEDURE WEB_CAMBIATIPOEXPEDIENTE(IN DocID BIGINT, IN TipoDocDesc SMALLINT, IN ExpIdNvo SMALLINT,
  IN TipoDocPIdNvo SMALLINT, IN DocHijos TEXT, IN Campos TEXT, IN Valores TEXT)
BEGIN
  DECLARE vTablaAnt, vTabla, vCampo VARCHAR(100);
  DECLARE i INT DEFAULT 1;
  DECLARE n INT DEFAULT IF(IFNULL(Campos, '') = '', 0, 1 + LENGTH(Campos) - LENGTH(REPLACE(Campos, '|', '')));
  IF NOT EXISTS (SELECT 1 FROM DigitalizaMain d WHERE d.DocID = DocID AND d.TipoDocumentoID = TipoDocDesc) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El documento no existe o no es del tipo a separar';
  END IF;
  IF NOT EXISTS (SELECT 1 FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDocPIdNvo AND t.ExpID = ExpIdNvo) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El tipo de documento no es del tipo de expediente';
  END IF;
  SELECT t.Tabla INTO vTablaAnt FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDocDesc;
  SELECT t.Tabla INTO vTabla FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDocPIdNvo;

  UPDATE DigitalizaMain d SET d.TipoDocumentoID = TipoDocPIdNvo, d.ProyectoID = ExpIdNvo, d.DocPID = 0 WHERE d.DocID = DocID;
  UPDATE DigitalizaMain d SET d.DocPID = DocID, d.ProyectoID = ExpIdNvo
   WHERE FIND_IN_SET(d.DocID, REPLACE(IFNULL(DocHijos, ''), ' ', '')) > 0;

  SET @sepDoc = DocID;
  IF EXISTS (SELECT 1 FROM information_schema.TABLES x WHERE x.TABLE_SCHEMA = DATABASE() AND x.TABLE_NAME = vTablaAnt) THEN
    SET @sepSql = CONCAT('DELETE FROM `', vTablaAnt, '` WHERE DocID = ?');
    PREPARE s FROM @sepSql; EXECUTE s USING @sepDoc; DEALLOCATE PREPARE s;
  END IF;
  IF vTabla IS NOT NULL THEN
    SET @sepSql = CONCAT('INSERT INTO `', vTabla, '` (DocID) VALUES (?)');
    PREPARE s FROM @sepSql; EXECUTE s USING @sepDoc; DEALLOCATE PREPARE s;
    WHILE i <= n DO
      SET vCampo = TRIM(SUBSTRING_INDEX(SUBSTRING_INDEX(Campos, '|', i), '|', -1));
      IF NOT EXISTS (SELECT 1 FROM information_schema.COLUMNS c
                      WHERE c.TABLE_SCHEMA = DATABASE() AND c.TABLE_NAME = vTabla AND c.COLUMN_NAME = vCampo) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El campo no es del tipo de documento';
      END IF;
      SET @sepValor = SUBSTRING_INDEX(SUBSTRING_INDEX(Valores, '|', i), '|', -1);
      SET @sepSql = CONCAT('UPDATE `', vTabla, '` SET `', vCampo, '` = ? WHERE DocID = ?');
      PREPARE s FROM @sepSql; EXECUTE s USING @sepValor, @sepDoc; DEALLOCATE PREPARE s;
      SET i = i + 1;
    END WHILE;
  END IF;
END //

-- Records a split case document, with its batch, for the pouch.
CREATE OR REPLACE PROCEDURE TKF_INS_EXPLOTES(IN DocIdD BIGINT, IN Created_By VARCHAR(50))
BEGIN
  INSERT INTO TKF_ExpLotes (DocID, LoteID, Created_By)
  SELECT d.DocID, d.LoteID, Created_By FROM DigitalizaMain d WHERE d.DocID = DocIdD;
END //

-- Links a case document to the batch document it was split from.
CREATE OR REPLACE PROCEDURE TKF_INS_EXPLOTDIG(IN DocIDExp BIGINT, IN DocIDLote BIGINT, IN NoIdentidad INT)
BEGIN
  INSERT INTO TKF_ExpLotDig (DocIDExp, DocIDLote, NoIdentidad) VALUES (DocIDExp, DocIDLote, NoIdentidad);
END //

-- Builds a document of a batch: the batch document LoteDocId (type LoteTipoDocId, expediente type
-- LoteExpId) gets document DocId, or a new one when DocId is 0, of type TipoDocId. The documents
-- of Docs (<Rows><Row docId=".." tipoDoc=".." insert="true|false"/></Rows>) take their tipoDoc;
-- with insert true they go into that document, with false back to the batch document.
-- Answers the document's DocID.
CREATE OR REPLACE PROCEDURE ARMALOTEREASIGNADO(IN DocId BIGINT, IN TipoDocId SMALLINT, IN Docs TEXT, IN LoteDocId BIGINT,
  IN LoteTipoDocId SMALLINT, IN LoteExpId INT)
BEGIN
  DECLARE vDoc BIGINT DEFAULT IFNULL(DocId, 0);
  DECLARE i INT DEFAULT 1;
  DECLARE n INT DEFAULT ExtractValue(IFNULL(Docs, '<Rows/>'), 'count(/Rows/Row)');
  IF NOT EXISTS (SELECT 1 FROM DigitalizaMain l
                  WHERE l.DocID = LoteDocId AND l.TipoDocumentoID = LoteTipoDocId AND l.ProyectoID = LoteExpId) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El documento del lote no existe';
  END IF;
  IF vDoc = 0 THEN
    INSERT INTO DigitalizaMain (ProyectoID, LoteID, TipoDocumentoID, UsrID, DocPID)
    SELECT l.ProyectoID, l.LoteID, TipoDocId, l.UsrID, l.DocID FROM DigitalizaMain l WHERE l.DocID = LoteDocId;
    SET vDoc = LAST_INSERT_ID();
  ELSE
    UPDATE DigitalizaMain d SET d.TipoDocumentoID = TipoDocId WHERE d.DocID = vDoc;
  END IF;
  WHILE i <= n DO
    UPDATE DigitalizaMain d
       SET d.TipoDocumentoID = ExtractValue(Docs, CONCAT('/Rows/Row[', i, ']/@tipoDoc')),
           d.DocPID = IF(ExtractValue(Docs, CONCAT('/Rows/Row[', i, ']/@insert')) = 'true', vDoc, LoteDocId)
     WHERE d.DocID = ExtractValue(Docs, CONCAT('/Rows/Row[', i, ']/@docId'));
    SET i = i + 1;
  END WHILE;
  SELECT vDoc AS DocID;
END //

-- 8: the active cases created by User whose document, or one of its documents, is in error.
CREATE OR REPLACE PROCEDURE TK_ObtenExpedientesErro(IN User VARCHAR(50))
BEGIN
  SELECT i.Llave AS DOCID, i.InstanciaID AS INSTANCIAID, i.ExpID AS EXPID, i.EstadoID AS ESTADOID, i.FechaAlta AS FECHAALTA
    FROM TK_Instancia i
   WHERE i.UsrID = User AND i.Tipo = 0
     AND EXISTS (SELECT 1 FROM DigitalizaMain d WHERE (d.DocID = i.Llave OR d.DocPID = i.Llave) AND d.ErrorID <> 0)
   ORDER BY i.FechaAlta, i.InstanciaID;
END //

-- The descriptions of the expediente types in ExpID (their root document type) and of the
-- states in Estados (both lists separated by commas).
CREATE OR REPLACE PROCEDURE TK_ObtenExpedientesDesc(IN ExpID VARCHAR(1000), IN Estados VARCHAR(1000))
BEGIN
  SELECT t.ExpID AS EXPID, t.Descripcion AS DESCRIPCION FROM CFG_TipoDocumento t
   WHERE IFNULL(t.TipoDocPID, 0) = 0 AND FIND_IN_SET(t.ExpID, REPLACE(ExpID, ' ', '')) > 0 ORDER BY t.ExpID;
  SELECT e.EstadoID AS ESTADOID, e.Descripcion AS DESCRIPCION FROM TK_Estado e
   WHERE FIND_IN_SET(e.EstadoID, REPLACE(Estados, ' ', '')) > 0 ORDER BY e.EstadoID;
END //

DELIMITER ;
