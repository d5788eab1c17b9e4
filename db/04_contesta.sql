-- Job 22: answer a case (the case document and the documents under it) with its files, found by
-- its key fields, by a document and one of its fields, or its DocID by folio.
USE wsimagenes;

-- The algorithm of each central key (1 DES, 2 RSA, 3 AES; formats: see src/Criptografia).
ALTER TABLE CFG_LlaveCentral ADD COLUMN IF NOT EXISTS CifradoID INT NOT NULL DEFAULT 0;
-- How a document's file is stored: CifradoID (0 plain) and its extension (CFG_Extension).
ALTER TABLE DigitalizaMain ADD COLUMN IF NOT EXISTS CifradoID INT NOT NULL DEFAULT 0;
ALTER TABLE DigitalizaMain ADD COLUMN IF NOT EXISTS ExtID INT NULL;
-- A separator type has no file; TipoDocIdGrupo groups the types of a case (NULL: its own).
ALTER TABLE CFG_TipoDocumento ADD COLUMN IF NOT EXISTS Separador BIT NOT NULL DEFAULT 0;
ALTER TABLE CFG_TipoDocumento ADD COLUMN IF NOT EXISTS TipoDocIdGrupo INT NULL;

-- The value of each field (CFG_CamposTipoDocumento) of a document.
CREATE TABLE IF NOT EXISTS DocCampoValor (
  DocID BIGINT NOT NULL,
  CampoID INT NOT NULL,
  Valor VARCHAR(500) NULL,
  PRIMARY KEY (DocID, CampoID)
);

DELIMITER //

-- The documents of a case: the case document CasoID and every document under it.
CREATE OR REPLACE PROCEDURE CONTESTA_DOCSEXPEDIENTE(IN CasoID BIGINT)
BEGIN
  WITH RECURSIVE caso AS (
    SELECT d.DocID FROM DigitalizaMain d WHERE d.DocID = CasoID
    UNION ALL SELECT h.DocID FROM DigitalizaMain h JOIN caso c ON h.DocPID = c.DocID)
  SELECT d.DocID, d.DocPID AS DocPId, d.TipoDocumentoID AS TipoDocID, t.Descripcion,
         COALESCE(e.Descripcion, CONCAT('.', SUBSTRING_INDEX(d.Ruta, '.', -1))) AS Extension,
         d.Ruta, d.CifradoID, t.Separador, d.ErrorID AS Error, d.FechaDigitalizacion,
         d.ProyectoID AS ExpID, t.TipoDocIdGrupo, d.UsrID AS CreatedBy
    FROM caso c JOIN DigitalizaMain d ON d.DocID = c.DocID
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
    LEFT JOIN CFG_Extension e ON e.ExtID = d.ExtID
   ORDER BY d.DocID;
END //

-- The case of type TipoDocID and expediente ExpID whose key fields, written as
-- "Campo=Valor|Campo=[Valor]" in field order (brackets unless TipoDato 1), are Llave, with a
-- workflow instance of group Grupo (in state EdoTracking, unless NULL).
CREATE OR REPLACE PROCEDURE OBTENEXPEDIENTEXLLAVEXEDOTRACKING(IN TipoDocID INT, IN Llave TEXT, IN ExpID SMALLINT, IN Grupo INT, IN EdoTracking BIGINT)
BEGIN
  DECLARE caso BIGINT;
  SELECT d.DocID INTO caso FROM DigitalizaMain d
    JOIN DocCampoValor v ON v.DocID = d.DocID
    JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = d.TipoDocumentoID AND c.CampoID = v.CampoID AND c.EsLlave = 1
   WHERE d.TipoDocumentoID = TipoDocID AND d.ProyectoID = ExpID
     AND EXISTS (SELECT 1 FROM TK_Instancia i WHERE i.Llave = d.DocID AND i.GrupoID = Grupo
                   AND (EdoTracking IS NULL OR i.EstadoID = EdoTracking))
   GROUP BY d.DocID
  HAVING GROUP_CONCAT(CONCAT(c.Nombre, '=', IF(c.TipoDato = 1, v.Valor, CONCAT('[', v.Valor, ']')))
                      ORDER BY c.Orden, c.CampoID SEPARATOR '|') = Llave
   ORDER BY d.DocID DESC LIMIT 1;
  CALL CONTESTA_DOCSEXPEDIENTE(caso);
END //

CREATE OR REPLACE PROCEDURE OBTENEXPEDIENTEXLLAVE(IN TipoDocID INT, IN Llave TEXT, IN ExpID SMALLINT, IN Grupo INT)
BEGIN
  CALL OBTENEXPEDIENTEXLLAVEXEDOTRACKING(TipoDocID, Llave, ExpID, Grupo, NULL);
END //

-- The case of document DocId (the nearest document above it, or itself, of a root type) when
-- DocId holds Valor in its field Campo and the case has a workflow instance of group Grupo.
CREATE OR REPLACE PROCEDURE OBTENEXPEDIENTEXMETADOCID(IN DocId BIGINT, IN Grupo INT, IN Campo VARCHAR(100), IN Valor VARCHAR(500))
BEGIN
  DECLARE caso BIGINT;
  WITH RECURSIVE arriba AS (
    SELECT d.DocID, d.DocPID, 0 AS n FROM DigitalizaMain d WHERE d.DocID = DocId
    UNION ALL SELECT p.DocID, p.DocPID, a.n + 1 FROM DigitalizaMain p JOIN arriba a ON p.DocID = a.DocPID)
  SELECT a.DocID INTO caso FROM arriba a JOIN DigitalizaMain d ON d.DocID = a.DocID
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
   WHERE t.TipoDocPID IS NULL ORDER BY a.n LIMIT 1;
  IF NOT EXISTS (SELECT 1 FROM DigitalizaMain d JOIN DocCampoValor v ON v.DocID = d.DocID
                   JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = d.TipoDocumentoID AND c.CampoID = v.CampoID
                  WHERE d.DocID = DocId AND c.Nombre = Campo AND v.Valor = Valor)
     OR NOT EXISTS (SELECT 1 FROM TK_Instancia i WHERE i.Llave = caso AND i.GrupoID = Grupo) THEN
    SET caso = NULL;
  END IF;
  CALL CONTESTA_DOCSEXPEDIENTE(caso);
END //

-- The DocID (first column) of the case whose key field holds Folio.
CREATE OR REPLACE PROCEDURE GET_DOCIDXEXP(IN Folio VARCHAR(100))
BEGIN
  SELECT v.DocID FROM DocCampoValor v JOIN DigitalizaMain d ON d.DocID = v.DocID
    JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = d.TipoDocumentoID AND c.CampoID = v.CampoID
   WHERE c.EsLlave = 1 AND v.Valor = Folio
   ORDER BY v.DocID DESC LIMIT 1;
END //

DELIMITER ;
