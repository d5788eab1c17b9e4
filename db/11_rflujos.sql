-- RFlujos: a valija's subproducts become cases. Each case is a document of the first
-- child type of case type 3 (the non-digital valija, RFlujos.ExpIDVal), stored through
-- BusinessHSM (WSI_InsDoc<type>), tracked in flow 3 and given a folio (TKF.FolioExpediente).
USE wsimagenes;

-- The case document of the tests' valija: type 11002 under root 11001 of case type 3. DocID and
-- Fecha_Creacion are filled by the database, not sent (RFlujos.ExcluirColumna).
CREATE TABLE IF NOT EXISTS TD11002 (
  DocID BIGINT NOT NULL PRIMARY KEY,
  Folio VARCHAR(50) NULL,
  Fecha_Creacion DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
REPLACE INTO CFG_TipoDocumento (TipoDocumentoID, ExpID, Descripcion, TipoDocPID, Orden, Tabla) VALUES
  (11001, 3, 'Valija no digital', NULL, 1, NULL), (11002, 3, 'Expediente', 11001, 1, 'TD11002');
REPLACE INTO CFG_CamposTipoDocumento (TipoDocumentoID, CampoID, Nombre, Orden) VALUES
  (11002, 1, 'DocID', 1), (11002, 2, 'Folio', 2), (11002, 3, 'Fecha_Creacion', 3);

DELIMITER //

CREATE OR REPLACE PROCEDURE WSI_InsDoc11002(IN iDocID BIGINT, IN Folio VARCHAR(50))
BEGIN
  INSERT INTO TD11002 (DocID, Folio) VALUES (iDocID, Folio);
END //

DELIMITER ;
