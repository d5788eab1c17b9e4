-- Extractor configuration (BussinesExtractor): a project's export settings for bulk
-- digitization (MEGA), its document types (1 project => N types) and their metadata fields.
USE wsimagenes;

CREATE TABLE IF NOT EXISTS CFG_ProyectoMega (
  ProyectoID SMALLINT NOT NULL,
  ExpID INT NOT NULL,
  Digicenter INT NOT NULL,
  ProyIDMega INT NOT NULL,
  DispositivoID SMALLINT NOT NULL,
  EstadoID SMALLINT NOT NULL,
  TipoLoteID INT NOT NULL,
  EntidadID INT NOT NULL,
  UsrID INT NOT NULL,
  GenerarArchivo BIT NOT NULL,
  PRIMARY KEY (ProyectoID, ExpID)
);

-- A document type of the project and its identifiers in MEGA.
CREATE TABLE IF NOT EXISTS CFG_TipoDocMega (
  ProyectoID SMALLINT NOT NULL,
  ExpID INT NOT NULL,
  TipodocID INT NOT NULL,
  TipoDocMega INT NOT NULL,
  ValidarMetadato BIT NOT NULL,
  V1 INT NOT NULL,
  V2 INT NOT NULL,
  PRIMARY KEY (ProyectoID, ExpID, TipodocID)
);

-- The fields (CFG_CamposTipoDocumento.CampoID) of a document type that go to the export.
CREATE TABLE IF NOT EXISTS CFG_ExpMetadata (
  ExpID INT NOT NULL,
  TipodocID INT NOT NULL,
  MetadatoID INT NOT NULL,
  Exportable BIT NOT NULL,
  PRIMARY KEY (ExpID, TipodocID, MetadatoID)
);

DELIMITER //

CREATE OR REPLACE PROCEDURE TMG_INS_CFGPROYMEGA(IN ProyID SMALLINT, IN ExpID SMALLINT, IN Digicenter INT,
  IN ProyIDMega INT, IN DispositivoID SMALLINT, IN EstadoID SMALLINT, IN TipoLoteID INT, IN EntidadID INT,
  IN UsrID INT, IN GenerarArchivo BOOLEAN)
BEGIN
  INSERT INTO CFG_ProyectoMega (ProyectoID, ExpID, Digicenter, ProyIDMega, DispositivoID, EstadoID, TipoLoteID,
    EntidadID, UsrID, GenerarArchivo)
  VALUES (ProyID, ExpID, Digicenter, ProyIDMega, DispositivoID, EstadoID, TipoLoteID, EntidadID, UsrID, GenerarArchivo);
END //

CREATE OR REPLACE PROCEDURE TMG_UP_CFG_PROYMEGA(IN ProyectoID SMALLINT, IN ExpID SMALLINT, IN Digicenter INT,
  IN ProyIDMega INT, IN DispositivoID SMALLINT, IN EstadoID SMALLINT, IN TipoLoteID INT, IN EntidadID INT,
  IN UsrID INT, IN GenerarArchivo BOOLEAN)
BEGIN
  UPDATE CFG_ProyectoMega p SET p.Digicenter = Digicenter, p.ProyIDMega = ProyIDMega, p.DispositivoID = DispositivoID,
    p.EstadoID = EstadoID, p.TipoLoteID = TipoLoteID, p.EntidadID = EntidadID, p.UsrID = UsrID,
    p.GenerarArchivo = GenerarArchivo
   WHERE p.ProyectoID = ProyectoID AND p.ExpID = ExpID;
END //

-- ValidarMetadato comes as text ('1'/'0' or 'True'/'False').
CREATE OR REPLACE PROCEDURE TMG_INS_TIPODOCMEGA(IN ProyectoID SMALLINT, IN ExpID SMALLINT, IN TipodocID SMALLINT,
  IN TipoDocMega INT, IN ValidarMetadato VARCHAR(5), IN V1 INT, IN V2 INT)
BEGIN
  INSERT INTO CFG_TipoDocMega (ProyectoID, ExpID, TipodocID, TipoDocMega, ValidarMetadato, V1, V2)
  VALUES (ProyectoID, ExpID, TipodocID, TipoDocMega, ValidarMetadato IN ('1', 'true'), V1, V2);
END //

CREATE OR REPLACE PROCEDURE TMG_UP_TIPO_DOCMEGA(IN ProyectoID SMALLINT, IN ExpID SMALLINT, IN TipodocID SMALLINT,
  IN TipoDocMega INT, IN ValidarMetadato VARCHAR(5), IN V1 INT, IN V2 INT)
BEGIN
  UPDATE CFG_TipoDocMega t SET t.TipoDocMega = TipoDocMega, t.ValidarMetadato = ValidarMetadato IN ('1', 'true'),
    t.V1 = V1, t.V2 = V2
   WHERE t.ProyectoID = ProyectoID AND t.ExpID = ExpID AND t.TipodocID = TipodocID;
END //

CREATE OR REPLACE PROCEDURE TMG_GET_TIPODOCMEGA(IN ProyectoID SMALLINT, IN ExpID SMALLINT, IN TipodocID INT)
BEGIN
  SELECT t.ProyectoID, t.ExpID, t.TipodocID, t.ValidarMetadato, t.V1, t.V2, t.TipoDocMega FROM CFG_TipoDocMega t
   WHERE t.ProyectoID = ProyectoID AND t.ExpID = ExpID AND t.TipodocID = TipodocID;
END //

CREATE OR REPLACE PROCEDURE TMG_INS_CFGEXPMETADATA(IN ExpID SMALLINT, IN TipodocID SMALLINT, IN MetadatoID INT,
  IN Exportable BOOLEAN)
BEGIN
  INSERT INTO CFG_ExpMetadata (ExpID, TipodocID, MetadatoID, Exportable) VALUES (ExpID, TipodocID, MetadatoID, Exportable);
END //

CREATE OR REPLACE PROCEDURE TMG_UP_METADATA(IN ExpID SMALLINT, IN TipodocID SMALLINT, IN MetadatoID INT,
  IN Exportable BOOLEAN)
BEGIN
  UPDATE CFG_ExpMetadata m SET m.Exportable = Exportable
   WHERE m.ExpID = ExpID AND m.TipodocID = TipodocID AND m.MetadatoID = MetadatoID;
END //

-- The metadata of a document type, with the field's description.
CREATE OR REPLACE PROCEDURE TMG_GET_EXPMETADATA(IN ExpID SMALLINT, IN TipodocID INT)
BEGIN
  SELECT m.ExpID, m.TipodocID, m.MetadatoID, m.Exportable, c.Descripcion FROM CFG_ExpMetadata m
    LEFT JOIN CFG_CamposTipoDocumento c ON c.TipoDocumentoID = m.TipodocID AND c.CampoID = m.MetadatoID
   WHERE m.ExpID = ExpID AND m.TipodocID = TipodocID ORDER BY m.MetadatoID;
END //

-- The relation that InsertaRelacion made: the project's document type and its metadata.
CREATE OR REPLACE PROCEDURE TMG_DEL_CFG_EXPMETADATA(IN ProyectoID SMALLINT, IN ExpID SMALLINT, IN TipodocID INT)
BEGIN
  DELETE m FROM CFG_ExpMetadata m JOIN CFG_TipoDocMega t ON t.ExpID = m.ExpID AND t.TipodocID = m.TipodocID
   WHERE t.ProyectoID = ProyectoID AND m.ExpID = ExpID AND m.TipodocID = TipodocID;
  DELETE t FROM CFG_TipoDocMega t WHERE t.ProyectoID = ProyectoID AND t.ExpID = ExpID AND t.TipodocID = TipodocID;
END //

DELIMITER ;
