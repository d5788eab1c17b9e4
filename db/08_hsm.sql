-- Burner batches (backup to disc, recovery, reservations), offline requests and
-- batch cache validity. Batch states (Lotes.EstadoLoteID, eEstadosLote): 1 online, 2 offline,
-- 3 copying, 4 being burned, 5 being deleted.
USE wsimagenes;

-- Offline media (discs) that batches are burned to; Lotes.CDID names the disc of a batch (0: none).
-- Descripcion is the disc's label, also the folder where it is read.
CREATE TABLE IF NOT EXISTS HSM_MediosOffLine (
  CDID INT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(200) NOT NULL UNIQUE,
  FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- States of an offline request (the viewer names 1, 4 and 5; 2 closes a request).
CREATE TABLE IF NOT EXISTS HSM_EstatusSolicitudFL (
  Status INT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(50) NOT NULL
);
INSERT IGNORE INTO HSM_EstatusSolicitudFL VALUES (1, 'Pendiente'), (2, 'Atendida'), (4, 'En Proceso'), (5, 'Pendiente[r]');

-- Offline requests: a user (Usr_Sol) asks for an offline batch to be brought back from its disc.
-- A new request needs only ProyectoID, LoteID and Usr_Sol; it starts pending (Status 1).
CREATE TABLE IF NOT EXISTS HSM_SolicitudFL (
  NumSolicitud INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProyectoID INT NOT NULL,
  LoteID VARCHAR(20) NOT NULL,
  Usr_Sol INT NOT NULL,
  FechaSolicitud DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Status INT NOT NULL DEFAULT 1,
  usr_atenc INT NULL,
  FechaAtencion DATETIME NULL,
  Observacion VARCHAR(500) NULL,
  EstadoLoteID INT NULL,
  DevNoID SMALLINT NULL,
  FOREIGN KEY (Status) REFERENCES HSM_EstatusSolicitudFL (Status)
);

-- Batches a user has reserved to burn them to a disc: one reservation a batch.
CREATE TABLE IF NOT EXISTS HSM_LotesReservados (
  LoteID VARCHAR(20) NOT NULL PRIMARY KEY,
  ProyectoID SMALLINT NOT NULL,
  Usuario VARCHAR(50) NOT NULL,
  IP VARCHAR(50) NULL,
  FechaReserva DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Who changed the state of a batch, from which workstation and application.
CREATE TABLE IF NOT EXISTS HSM_BitacoraLote (
  BitacoraID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProyectoID INT NOT NULL,
  LoteID VARCHAR(20) NOT NULL,
  EstadoLoteID INT NOT NULL,
  UserID INT NULL,
  EstacionTrabajo VARCHAR(50) NULL,
  Aplicacion VARCHAR(100) NULL,
  Fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Days a batch stays on disk after its last access once it is on a disc.
INSERT IGNORE INTO CFG_CatParametros VALUES ('VigenciaLoteDias', '30');

DELIMITER //

-- The newest batch (LoteID: julian date and consecutive).
CREATE OR REPLACE PROCEDURE HSM_OBTENERULTIMOLOTE()
BEGIN
  SELECT l.LoteID, l.ProyectoID, l.FechaCreacion FROM Lotes l ORDER BY l.LoteID DESC LIMIT 1;
END //

-- The relative path of a batch's first file: a version-1 batch's folder is that file's
-- (ToolHSM.GetRutaLote, BusinessHSMTool.HSM_GetRutaLotePackage).
CREATE OR REPLACE FUNCTION WSI_RUTAPRIMERARCHIVO(LoteID VARCHAR(20)) RETURNS VARCHAR(500) READS SQL DATA
  RETURN (SELECT d.Ruta FROM DigitalizaMain d WHERE d.LoteID = LoteID AND d.Ruta <> 'separador' ORDER BY d.DocID LIMIT 1);

-- Online batches before UltimoLote not yet backed up to a disc. Ruta: for version 1 the batch's
-- first file (WSI_RUTAPRIMERARCHIVO), as HSM_GETRUTALOTE gives it.
CREATE OR REPLACE PROCEDURE HSM_GETLOTESBACKUP(IN UltimoLote VARCHAR(20))
BEGIN
  SELECT l.ProyectoID, l.LoteID, l.Version,
         IF(l.Version = 1, WSI_RUTAPRIMERARCHIVO(l.LoteID), l.Ruta) AS Ruta, d.RutaFis, l.DevNoID, l.NumDoctos, l.SizePackage
    FROM Lotes l JOIN Dispositivos d ON d.DevNoID = l.DevNoID
   WHERE l.LoteID < UltimoLote AND l.Respaldado = 0 AND l.EstadoLoteID = 1
   ORDER BY l.LoteID;
END //

-- The batches on the disc labelled Etiqueta (Ruta as in HSM_GETLOTESBACKUP).
CREATE OR REPLACE PROCEDURE HSM_GET_ETIQUETADVDXDESC(IN Etiqueta VARCHAR(200))
BEGIN
  SELECT l.ProyectoID, l.LoteID, l.Version,
         IF(l.Version = 1, WSI_RUTAPRIMERARCHIVO(l.LoteID), l.Ruta) AS Ruta, d.RutaFis, l.DevNoID, l.NumDoctos, l.SizePackage, m.CDID, m.Descripcion
    FROM HSM_MediosOffLine m JOIN Lotes l ON l.CDID = m.CDID JOIN Dispositivos d ON d.DevNoID = l.DevNoID
   WHERE m.Descripcion = Etiqueta
   ORDER BY l.LoteID;
END //

-- Reservations of a batch by a user (either left NULL: any).
CREATE OR REPLACE PROCEDURE HSM_GET_LOTE_RESERVADO(IN LoteID VARCHAR(20), IN Usuario VARCHAR(50))
BEGIN
  SELECT r.ProyectoID, r.LoteID, r.Usuario, r.IP, r.FechaReserva FROM HSM_LotesReservados r
   WHERE (LoteID IS NULL OR r.LoteID = LoteID) AND (Usuario IS NULL OR r.Usuario = Usuario)
   ORDER BY r.LoteID;
END //

CREATE OR REPLACE PROCEDURE HSM_DEL_LOTE_RESERVADO(IN LoteID VARCHAR(20))
BEGIN
  DELETE r FROM HSM_LotesReservados r WHERE r.LoteID = LoteID;
END //

-- Fails while the batch is reserved.
CREATE OR REPLACE PROCEDURE HSM_INSERT_LOTE_RESERVADO(IN ProyectoID SMALLINT, IN LoteID VARCHAR(20), IN Usuario VARCHAR(50), IN IP VARCHAR(50))
BEGIN
  INSERT INTO HSM_LotesReservados (ProyectoID, LoteID, Usuario, IP) VALUES (ProyectoID, LoteID, Usuario, IP);
END //

-- The discs that hold batches with pending requests, and how many.
CREATE OR REPLACE PROCEDURE HSM_GETMEDIOSOFFLINE()
BEGIN
  SELECT m.CDID, m.Descripcion, COUNT(*) AS Solicitudes
    FROM HSM_MediosOffLine m JOIN Lotes l ON l.CDID = m.CDID
    JOIN HSM_SolicitudFL s ON s.ProyectoID = l.ProyectoID AND s.LoteID = l.LoteID
   WHERE s.Status = 1
   GROUP BY m.CDID, m.Descripcion ORDER BY m.CDID;
END //

-- The requests in a state for the batches of a disc.
CREATE OR REPLACE PROCEDURE HSM_GETSOLICITUDDETALLEXCD(IN CDID INT, IN Status INT)
BEGIN
  SELECT s.NumSolicitud, s.ProyectoID, s.LoteID, l.Version, l.Ruta, l.SizePackage, l.NumDoctos, l.EstadoLoteID,
         s.Usr_Sol, s.FechaSolicitud, s.Status
    FROM HSM_SolicitudFL s JOIN Lotes l ON l.ProyectoID = s.ProyectoID AND l.LoteID = s.LoteID
   WHERE l.CDID = CDID AND s.Status = Status
   ORDER BY s.NumSolicitud;
END //

CREATE OR REPLACE PROCEDURE HSM_LEEINFOLOTE(IN LoteID VARCHAR(20), IN ProyectoID INT)
BEGIN
  SELECT l.ProyectoID, l.LoteID, l.NumDoctos, l.CDID, l.DevNoID, d.RutaFis, l.EstadoLoteID, l.Version, l.Ruta,
         l.SizePackage, l.FueraDeLinea, l.Respaldado, l.UltimoAcceso
    FROM Lotes l LEFT JOIN Dispositivos d ON d.DevNoID = l.DevNoID
   WHERE l.LoteID = LoteID AND l.ProyectoID = ProyectoID;
END //

-- Sets a batch's state and logs who did it; a batch back online starts its validity anew.
CREATE OR REPLACE PROCEDURE HSM_UPDSTATUSLOTEFL(IN ProyectoID INT, IN LoteID VARCHAR(20), IN EstadoLoteid INT, IN UserID INT,
                                                IN EstacionTrabajo VARCHAR(50), IN Aplicacion VARCHAR(100))
BEGIN
  UPDATE Lotes l SET l.EstadoLoteID = EstadoLoteid, l.UltimoAcceso = IF(EstadoLoteid = 1, NOW(), l.UltimoAcceso)
   WHERE l.LoteID = LoteID AND l.ProyectoID = ProyectoID;
  INSERT INTO HSM_BitacoraLote (ProyectoID, LoteID, EstadoLoteID, UserID, EstacionTrabajo, Aplicacion)
  VALUES (ProyectoID, LoteID, EstadoLoteid, UserID, EstacionTrabajo, Aplicacion);
END //

-- Moves a request to a state (HSM_EstatusSolicitudFL), as attended by usr_atenc.
CREATE OR REPLACE PROCEDURE HSM_UPDSOLICITUDFL(IN NumSolicitud INT, IN usr_atenc INT, IN status INT, IN observacion VARCHAR(500), IN EstadoLoteid INT)
BEGIN
  UPDATE HSM_SolicitudFL s SET s.Status = status, s.usr_atenc = usr_atenc, s.Observacion = observacion,
         s.EstadoLoteID = EstadoLoteid, s.FechaAtencion = NOW()
   WHERE s.NumSolicitud = NumSolicitud;
END //

-- Puts a batch coming back from its disc on the active device with the most room that can hold
-- SizePackage, in state StatusLote, and returns that device; no device has room: no row, no change.
CREATE OR REPLACE PROCEDURE HSM_ASIGNADISPOSITIVO(IN ProyectoID INT, IN LoteID VARCHAR(20), IN SizePackage BIGINT, IN StatusLote INT, IN NumSolicitud INT)
BEGIN
  DECLARE dev SMALLINT DEFAULT NULL;
  START TRANSACTION;
  SELECT d.DevNoID INTO dev FROM Dispositivos d
   WHERE d.Activo = 1 AND d.EspacioUsado + SizePackage <= d.Capacidadmax
   ORDER BY d.Capacidadmax - d.EspacioUsado DESC LIMIT 1 FOR UPDATE;
  IF dev IS NOT NULL THEN
    UPDATE Dispositivos d SET d.EspacioUsado = d.EspacioUsado + SizePackage WHERE d.DevNoID = dev;
    UPDATE Lotes l SET l.DevNoID = dev, l.SizePackage = SizePackage, l.EstadoLoteID = StatusLote
     WHERE l.LoteID = LoteID AND l.ProyectoID = ProyectoID;
    UPDATE HSM_SolicitudFL s SET s.DevNoID = dev WHERE s.NumSolicitud = NumSolicitud;
  END IF;
  COMMIT;
  SELECT d.DevNoID, d.Descripcion, d.RutaFis, d.Capacidadmax, d.EspacioUsado FROM Dispositivos d WHERE d.DevNoID = dev;
END //

-- A batch's last access and the date its copy on disk expires (VigenciaLoteDias later).
CREATE OR REPLACE PROCEDURE HSM_GETULTIMOACCESOLOTE(IN ProyectoID INT, IN LoteID VARCHAR(20))
BEGIN
  SELECT l.ProyectoID, l.LoteID, l.UltimoAcceso,
         COALESCE(l.UltimoAcceso, l.FechaCreacion) + INTERVAL
           (SELECT CAST(p.Valor AS SIGNED) FROM CFG_CatParametros p WHERE p.Parametro = 'VigenciaLoteDias') DAY AS FechaVigencia
    FROM Lotes l WHERE l.LoteID = LoteID AND l.ProyectoID = ProyectoID;
END //

-- Online batches already on a disc whose copy on disk has expired.
CREATE OR REPLACE PROCEDURE HSM_GETCADUCIDADLOTE()
BEGIN
  DECLARE dias INT DEFAULT (SELECT CAST(p.Valor AS SIGNED) FROM CFG_CatParametros p WHERE p.Parametro = 'VigenciaLoteDias');
  SELECT l.ProyectoID, l.LoteID, l.Version, l.Ruta, d.RutaFis, l.DevNoID, l.SizePackage, l.CDID, l.UltimoAcceso
    FROM Lotes l JOIN Dispositivos d ON d.DevNoID = l.DevNoID
   WHERE l.EstadoLoteID = 1 AND l.Respaldado = 1 AND COALESCE(l.UltimoAcceso, l.FechaCreacion) + INTERVAL dias DAY < NOW()
   ORDER BY l.LoteID;
END //

DELIMITER ;
