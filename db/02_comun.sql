-- Tables and procedures that several classes share: batches (lotes), storage devices, the central
-- key and a document's error state. A later file may add columns with
-- ALTER TABLE ... ADD COLUMN IF NOT EXISTS.
USE wsimagenes;

-- Storage devices (DevNoID) with their capacity and the space already used, in bytes.
CREATE TABLE IF NOT EXISTS Dispositivos (
  DevNoID SMALLINT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(100) NOT NULL,
  RutaFis VARCHAR(500) NOT NULL,
  Capacidadmax BIGINT NOT NULL,
  EspacioUsado BIGINT NOT NULL DEFAULT 0,
  Activo BIT NOT NULL DEFAULT 1
);

-- Batches of documents (LoteID: julian date yyyyddd followed by a consecutive number), each on a
-- device; Version is the storage path rule (ToolHSM), Ruta the batch folder under RutaFis.
CREATE TABLE IF NOT EXISTS Lotes (
  LoteID VARCHAR(20) NOT NULL PRIMARY KEY,
  ProyectoID INT NOT NULL,
  NumDoctos INT NOT NULL DEFAULT 0,
  CDID VARCHAR(50) NULL,
  DevNoID SMALLINT NULL,
  EstadoLoteID INT NOT NULL DEFAULT 1,
  FechaJuliana VARCHAR(10) NULL,
  Version INT NOT NULL DEFAULT 1,
  Ruta VARCHAR(500) NULL,
  SizePackage BIGINT NOT NULL DEFAULT 0,
  EntidadID INT NULL,
  TipoLoteID INT NULL,
  UsrID INT NULL,
  FueraDeLinea INT NOT NULL DEFAULT 0,
  Respaldado INT NOT NULL DEFAULT 0,
  FechaCreacion DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UltimoAcceso DATETIME NULL
);

-- The central key pair that encrypts stored documents (formats: see src/Criptografia).
CREATE TABLE IF NOT EXISTS CFG_LlaveCentral (
  LlaveID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PublicKey TEXT NOT NULL,
  Keypair TEXT NOT NULL,
  Activo BIT NOT NULL DEFAULT 1
);

-- Document types of each expediente type (ExpID), as a tree (TipoDocPID: the parent type, NULL
-- for the root, the case document); Tabla: the table that holds the type's own fields
-- (filled through WSI_InsDoc<TipoDocumentoID>).
CREATE TABLE IF NOT EXISTS CFG_TipoDocumento (
  TipoDocumentoID INT NOT NULL PRIMARY KEY,
  ExpID INT NOT NULL,
  Descripcion VARCHAR(200) NOT NULL,
  TipoDocPID INT NULL,
  Orden INT NOT NULL DEFAULT 0,
  Tabla VARCHAR(100) NULL,
  Activo BIT NOT NULL DEFAULT 1
);

-- Fields (metadata) of each document type; EsLlave marks the field that keys a case.
CREATE TABLE IF NOT EXISTS CFG_CamposTipoDocumento (
  TipoDocumentoID INT NOT NULL,
  CampoID INT NOT NULL,
  Nombre VARCHAR(100) NOT NULL,
  Descripcion VARCHAR(200) NULL,
  TipoDato INT NOT NULL DEFAULT 7,
  Longitud INT NOT NULL DEFAULT 50,
  EsLlave BIT NOT NULL DEFAULT 0,
  Obligatorio BIT NOT NULL DEFAULT 0,
  Orden INT NOT NULL DEFAULT 0,
  PRIMARY KEY (TipoDocumentoID, CampoID)
);

-- Workflow instances: one per case document (Llave = DocID) in a workflow (FlujoID), in a state.
CREATE TABLE IF NOT EXISTS TK_Instancia (
  InstanciaID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FlujoID INT NOT NULL,
  EstadoID INT NOT NULL,
  Llave BIGINT NOT NULL,
  ExpID BIGINT NULL,
  Tipo INT NOT NULL DEFAULT 0,
  UsrID VARCHAR(50) NULL,
  GrupoID VARCHAR(50) NULL,
  Observaciones VARCHAR(1000) NULL,
  TerminalIP VARCHAR(50) NULL,
  FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FechaEstado DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UsrReserva VARCHAR(50) NULL,
  FechaReserva DATETIME NULL
);

DELIMITER //

-- The active keys, newest first: callers take the first row of the CifradoID they need
-- (column added by db/04_contesta.sql).
CREATE OR REPLACE PROCEDURE CFG_GETLLAVECENTRAL()
BEGIN
  SELECT l.LlaveID, l.PublicKey, l.Keypair, l.CifradoID FROM CFG_LlaveCentral l
   WHERE l.Activo = 1 ORDER BY l.LlaveID DESC;
END //

-- The device asked for, if active.
CREATE OR REPLACE PROCEDURE WEB_OBTENDVNOID(IN DevNoID SMALLINT)
BEGIN
  SELECT d.DevNoID, d.Descripcion, d.RutaFis, d.Capacidadmax, d.EspacioUsado FROM Dispositivos d
   WHERE d.DevNoID = DevNoID AND d.Activo = 1;
END //

-- The device that holds a batch.
CREATE OR REPLACE PROCEDURE WEB_OBTENDVNOIDPORLOTE(IN LoteId VARCHAR(20))
BEGIN
  SELECT d.DevNoID, d.Descripcion, d.RutaFis, d.Capacidadmax, d.EspacioUsado, l.LoteID, l.Ruta
    FROM Lotes l JOIN Dispositivos d ON d.DevNoID = l.DevNoID WHERE l.LoteID = LoteId;
END //

-- Sets a document's error (catalogue TipoCatalogoID) as the user's.
CREATE OR REPLACE PROCEDURE WEB_UPERROR(IN DocId BIGINT, IN valor INT, IN TipoCatalogoID INT, IN usuarioId INT)
BEGIN
  UPDATE DigitalizaMain d SET d.ErrorID = valor, d.UsrID = usuarioId WHERE d.DocID = DocId;
END //

DELIMITER ;
