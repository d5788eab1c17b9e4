-- BusinessContestaExp: answer a case (the case document and the documents under it) with its files, found by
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

-- A document's field values are in its type's table (CFG_TipoDocumento.Tabla: DocID and a
-- column per field, named as CFG_CamposTipoDocumento.Nombre).
DROP TABLE IF EXISTS DocCampoValor;

DELIMITER //

-- A document's file as the C# path rules build it (BusinessHSMTool.HSM_GetRutaArchivo,
-- ToolHSM.GetRutaIMG): its batch's storage Version 1 joins the device root RutaFis and the stored
-- relative Ruta; 2 and 3 join it and Proyecto\Lote\DocID, DocID padded to the length of the
-- LoteCFG (2) or DocIDCFG (3) mask (CFG_InfoLote). Joined as Path.Combine joins on this platform:
-- with '/' unless the root ends in it; an empty root or a rooted Ruta gives Ruta alone.
CREATE OR REPLACE FUNCTION WSI_RUTAARCHIVO(Version INT, RutaFis VARCHAR(500), Ruta VARCHAR(500), ProyectoID INT,
  LoteID VARCHAR(20), DocID BIGINT) RETURNS VARCHAR(1000) READS SQL DATA
BEGIN
  DECLARE vRaiz VARCHAR(500) DEFAULT COALESCE(TRIM(RutaFis), '');
  DECLARE vRuta VARCHAR(1000) DEFAULT TRIM(Ruta);
  IF Version IN (2, 3) THEN
    SELECT CONCAT(ProyectoID, '\\', LoteID, '\\', LPAD(DocID, GREATEST(CHAR_LENGTH(DocID),
             CHAR_LENGTH(COALESCE(GROUP_CONCAT(TRIM(c.Mascara) ORDER BY c.Orden SEPARATOR ''), ''))), '0'))
      INTO vRuta FROM CFG_InfoLote c WHERE c.Propiedad = IF(Version = 2, 'LoteCFG', 'DocIDCFG');
  END IF;
  RETURN IF(vRaiz = '' OR vRuta LIKE '/%', vRuta, CONCAT(vRaiz, IF(vRaiz LIKE '%/', '', '/'), vRuta));
END //

-- The documents of a case: the case document CasoID and every document under it, each with the
-- full path of its file (WSI_RUTAARCHIVO for its batch and device); a separator keeps its Ruta.
CREATE OR REPLACE PROCEDURE CONTESTA_DOCSEXPEDIENTE(IN CasoID BIGINT)
BEGIN
  WITH RECURSIVE caso AS (
    SELECT d.DocID FROM DigitalizaMain d WHERE d.DocID = CasoID
    UNION ALL SELECT h.DocID FROM DigitalizaMain h JOIN caso c ON h.DocPID = c.DocID)
  SELECT d.DocID, d.DocPID AS DocPId, d.TipoDocumentoID AS TipoDocID, t.Descripcion,
         COALESCE(e.Descripcion, CONCAT('.', SUBSTRING_INDEX(d.Ruta, '.', -1))) AS Extension,
         IF(t.Separador, d.Ruta, WSI_RUTAARCHIVO(l.Version, v.RutaFis, d.Ruta, l.ProyectoID, l.LoteID, d.DocID)) AS Ruta,
         d.CifradoID, t.Separador, d.ErrorID AS Error, d.FechaDigitalizacion,
         d.ProyectoID AS ExpID, t.TipoDocIdGrupo, d.UsrID AS CreatedBy
    FROM caso c JOIN DigitalizaMain d ON d.DocID = c.DocID
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
    LEFT JOIN Lotes l ON l.LoteID = d.LoteID LEFT JOIN Dispositivos v ON v.DevNoID = l.DevNoID
    LEFT JOIN CFG_Extension e ON e.ExtID = d.ExtID
   ORDER BY d.DocID;
END //

-- The case of type TipoDocID and expediente ExpID whose key fields, written as
-- "Campo=Valor|Campo=[Valor]" in field order (brackets unless TipoDato 1), are Llave, with a
-- workflow instance of group Grupo (in state EdoTracking, unless NULL).
CREATE OR REPLACE PROCEDURE OBTENEXPEDIENTEXLLAVEXEDOTRACKING(IN TipoDocID INT, IN Llave TEXT, IN ExpID SMALLINT, IN Grupo INT, IN EdoTracking BIGINT)
BEGIN
  DECLARE tabla VARCHAR(100);
  DECLARE llaves TEXT;
  SELECT t.Tabla INTO tabla FROM CFG_TipoDocumento t WHERE t.TipoDocumentoID = TipoDocID;
  SELECT GROUP_CONCAT(CONCAT('CONCAT(', QUOTE(CONCAT(c.Nombre, '=', IF(c.TipoDato = 1, '', '['))), ', v.`',
                             REPLACE(c.Nombre, '`', ''), '`, ', QUOTE(IF(c.TipoDato = 1, '', ']')), ')')
                      ORDER BY c.Orden, c.CampoID SEPARATOR ', ') INTO llaves
    FROM CFG_CamposTipoDocumento c WHERE c.TipoDocumentoID = TipoDocID AND c.EsLlave = 1;
  SET @wsi_caso = NULL;
  IF tabla <> '' AND llaves IS NOT NULL THEN
    SET @wsi_sql = CONCAT('SELECT d.DocID INTO @wsi_caso FROM DigitalizaMain d JOIN `', REPLACE(tabla, '`', ''), '` v ON v.DocID = d.DocID',
                          ' WHERE d.TipoDocumentoID = ? AND d.ProyectoID = ? AND CONCAT_WS(''|'', ', llaves, ') = ?',
                          ' AND EXISTS (SELECT 1 FROM TK_Instancia i WHERE i.Llave = d.DocID AND i.GrupoID = ?',
                          ' AND (? IS NULL OR i.EstadoID = ?)) ORDER BY d.DocID DESC LIMIT 1');
    PREPARE busca FROM @wsi_sql;
    EXECUTE busca USING TipoDocID, ExpID, Llave, Grupo, EdoTracking, EdoTracking;
    DEALLOCATE PREPARE busca;
  END IF;
  CALL CONTESTA_DOCSEXPEDIENTE(@wsi_caso);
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
  DECLARE tabla, columna VARCHAR(100);
  WITH RECURSIVE arriba AS (
    SELECT d.DocID, d.DocPID, 0 AS n FROM DigitalizaMain d WHERE d.DocID = DocId
    UNION ALL SELECT p.DocID, p.DocPID, a.n + 1 FROM DigitalizaMain p JOIN arriba a ON p.DocID = a.DocPID)
  SELECT a.DocID INTO caso FROM arriba a JOIN DigitalizaMain d ON d.DocID = a.DocID
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
   WHERE t.TipoDocPID IS NULL ORDER BY a.n LIMIT 1;
  SELECT t.Tabla, c.Nombre INTO tabla, columna FROM DigitalizaMain d
    JOIN CFG_TipoDocumento t ON t.TipoDocumentoID = d.TipoDocumentoID
    JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = d.TipoDocumentoID AND c.Nombre = Campo
   WHERE d.DocID = DocId;
  SET @wsi_hay = 0;
  IF tabla <> '' THEN
    SET @wsi_sql = CONCAT('SELECT COUNT(*) INTO @wsi_hay FROM `', REPLACE(tabla, '`', ''), '` v WHERE v.DocID = ? AND v.`',
                          REPLACE(columna, '`', ''), '` = ?');
    PREPARE busca FROM @wsi_sql;
    EXECUTE busca USING DocId, Valor;
    DEALLOCATE PREPARE busca;
  END IF;
  IF @wsi_hay = 0 OR NOT EXISTS (SELECT 1 FROM TK_Instancia i WHERE i.Llave = caso AND i.GrupoID = Grupo) THEN
    SET caso = NULL;
  END IF;
  CALL CONTESTA_DOCSEXPEDIENTE(caso);
END //

-- The DocID (first column) of the case whose key field holds Folio, read from each type's table.
CREATE OR REPLACE PROCEDURE GET_DOCIDXEXP(IN Folio VARCHAR(100))
BEGIN
  DECLARE vSql TEXT;
  SET SESSION group_concat_max_len = 65535;
  SELECT GROUP_CONCAT(CONCAT('SELECT v.DocID, v.`', k.COLUMN_NAME, '` AS Valor FROM `', t.Tabla, '` v JOIN DigitalizaMain d',
                             ' ON d.DocID = v.DocID AND d.TipoDocumentoID = ', t.TipoDocumentoID) SEPARATOR ' UNION ALL ')
    INTO vSql
    FROM CFG_TipoDocumento t
    JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = t.TipoDocumentoID AND c.EsLlave = 1
    JOIN information_schema.COLUMNS k ON k.TABLE_SCHEMA = DATABASE() AND k.TABLE_NAME = t.Tabla AND k.COLUMN_NAME = c.Nombre;
  SET @wsi_sql = CONCAT('SELECT u.DocID FROM (', COALESCE(vSql, 'SELECT NULL AS DocID, NULL AS Valor FROM DUAL WHERE FALSE'),
                        ') u WHERE u.Valor = ? ORDER BY u.DocID DESC LIMIT 1');
  PREPARE busca FROM @wsi_sql;
  EXECUTE busca USING Folio;
  DEALLOCATE PREPARE busca;
END //

DELIMITER ;
