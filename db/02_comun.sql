-- Tables and procedures that several jobs share: batches (lotes), storage devices, the central
-- key and a document's error state. A job's own file may add columns with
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

DELIMITER //

CREATE OR REPLACE PROCEDURE CFG_GETLLAVECENTRAL()
BEGIN
  SELECT l.LlaveID, l.PublicKey, l.Keypair FROM CFG_LlaveCentral l
   WHERE l.Activo = 1 ORDER BY l.LlaveID DESC LIMIT 1;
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
