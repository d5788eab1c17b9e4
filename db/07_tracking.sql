-- Workflow tracking (BusinessTracking, BusinessRptInv): workflows (flujos), their states, the
-- events that move a case's instance (TK_Instancia, db/02) from one state to the next, the
-- processes and tasks the events belong to, and the teams whose users may run each event.
USE wsimagenes;

CREATE TABLE IF NOT EXISTS TK_Flujo (
  FlujoID INT NOT NULL PRIMARY KEY,
  Nombre VARCHAR(100) NOT NULL UNIQUE
);

-- Inicial: where a new case starts; Final: the end of the flow (the case is validated);
-- PermisoID: the permission that sees the state.
CREATE TABLE IF NOT EXISTS TK_Estado (
  EstadoID INT NOT NULL PRIMARY KEY,
  FlujoID INT NOT NULL,
  Descripcion VARCHAR(100) NOT NULL,
  Inicial BIT NOT NULL DEFAULT 0,
  Final BIT NOT NULL DEFAULT 0,
  PermisoID INT NULL
);

CREATE TABLE IF NOT EXISTS TK_Proceso (
  ProcesoID INT NOT NULL PRIMARY KEY,
  FlujoID INT NOT NULL,
  Descripcion VARCHAR(100) NOT NULL
);

-- An event moves a case from EstadoIniID to EstadoFinID; it is task TareaID of its process.
CREATE TABLE IF NOT EXISTS TK_Evento (
  EventoID INT NOT NULL PRIMARY KEY,
  FlujoID INT NOT NULL,
  ProcesoID INT NULL,
  TareaID INT NULL,
  Descripcion VARCHAR(100) NOT NULL,
  EstadoIniID INT NOT NULL,
  EstadoFinID INT NOT NULL,
  Tipo INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS TK_Equipo (
  EquipoID INT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS TK_EquipoUsuario (
  EquipoID INT NOT NULL,
  UsrID VARCHAR(50) NOT NULL,
  PRIMARY KEY (EquipoID, UsrID)
);

-- The teams allowed to run each event.
CREATE TABLE IF NOT EXISTS TK_EventoEquipo (
  EventoID INT NOT NULL,
  EquipoID INT NOT NULL,
  PRIMARY KEY (EventoID, EquipoID)
);

-- An instance is active while Tipo = 0 (a cut for reprocessing sets 1). UsrEstado: who moved it
-- last; ReservaID: the reservation that handed it to UsrReserva.
ALTER TABLE TK_Instancia ADD COLUMN IF NOT EXISTS UsrEstado VARCHAR(50) NULL,
  ADD COLUMN IF NOT EXISTS ReservaID CHAR(36) NULL;

DELIMITER //

-- 13: create a case in a workflow
CREATE OR REPLACE PROCEDURE TK_OBTIENE_ESTADO_INICIAL(IN iFlujoID INT)
BEGIN
  SELECT e.EstadoID, e.Descripcion FROM TK_Estado e WHERE e.FlujoID = iFlujoID AND e.Inicial = 1 ORDER BY e.EstadoID;
END //

-- A new instance of the case Llave in state iEstadoID; ExpID defaults to the document's ProyectoID.
CREATE OR REPLACE PROCEDURE TK_AB_INSTANCIA(IN iTipo INT, IN iEstadoID INT, IN sUsrID VARCHAR(50), IN iGrupoID VARCHAR(50),
  IN sObservaciones VARCHAR(1000), IN iInstanciaID BIGINT, IN STerminalIP VARCHAR(50), IN Llave BIGINT, IN ExpID BIGINT)
BEGIN
  DECLARE vFlujo INT DEFAULT (SELECT e.FlujoID FROM TK_Estado e WHERE e.EstadoID = iEstadoID);
  IF vFlujo IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El estado no existe en el tracking';
  END IF;
  IF EXISTS (SELECT 1 FROM TK_Instancia i WHERE i.Llave = Llave AND i.Tipo = 0) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'El expediente ya tiene instancia en el tracking';
  END IF;
  INSERT INTO TK_Instancia (FlujoID, EstadoID, Llave, ExpID, UsrID, GrupoID, Observaciones, TerminalIP, UsrEstado)
  VALUES (vFlujo, iEstadoID, Llave, COALESCE(ExpID, (SELECT d.ProyectoID FROM DigitalizaMain d WHERE d.DocID = Llave)),
          sUsrID, iGrupoID, sObservaciones, STerminalIP, sUsrID);
  SELECT LAST_INSERT_ID() AS InstanciaID;
END //

-- Takes the active instance out (Tipo iTipo) so that the case can be created again.
CREATE OR REPLACE PROCEDURE TK_AC_CORTE_INSTANCIA(IN iTipo INT, IN iInstanciaID BIGINT, IN Docid BIGINT)
BEGIN
  UPDATE TK_Instancia i SET i.Tipo = iTipo, i.UsrReserva = NULL, i.ReservaID = NULL
   WHERE i.Tipo = 0 AND (i.InstanciaID = iInstanciaID OR i.Llave = Docid);
END //

-- 14: move a case. Answers 999 (no such instance or event), 888 (the event does not leave the
-- instance's state) or 0 (moved).
CREATE OR REPLACE PROCEDURE TK_TRANSITARINSTANCIA(IN InstanciaID BIGINT, IN EventoID INT, IN Observaciones VARCHAR(1000),
  IN sUsuarioID VARCHAR(50), IN STerminalIP VARCHAR(50))
BEGIN
  DECLARE vEstado INT DEFAULT (SELECT i.EstadoID FROM TK_Instancia i WHERE i.InstanciaID = InstanciaID AND i.Tipo = 0);
  DECLARE vFin INT DEFAULT (SELECT e.EstadoFinID FROM TK_Evento e WHERE e.EventoID = EventoID AND e.EstadoIniID = vEstado);
  IF vEstado IS NULL OR NOT EXISTS (SELECT 1 FROM TK_Evento e WHERE e.EventoID = EventoID) THEN
    SELECT 999 AS Respuesta;
  ELSEIF vFin IS NULL THEN
    SELECT 888 AS Respuesta;
  ELSE
    UPDATE TK_Instancia i SET i.EstadoID = vFin, i.FechaEstado = NOW(), i.Observaciones = Observaciones,
           i.UsrEstado = sUsuarioID, i.TerminalIP = STerminalIP, i.UsrReserva = NULL, i.FechaReserva = NULL, i.ReservaID = NULL
     WHERE i.InstanciaID = InstanciaID;
    SELECT 0 AS Respuesta;
  END IF;
END //

-- 15: workflow, state and event queries
CREATE OR REPLACE PROCEDURE TK_OBTIENE_FLUJOS()
BEGIN
  SELECT f.FlujoID, f.Nombre FROM TK_Flujo f ORDER BY f.FlujoID;
END //

CREATE OR REPLACE PROCEDURE TK_OBTIENE_FLUJOXNOMBRE(IN Nombre VARCHAR(100))
BEGIN
  SELECT f.FlujoID, f.Nombre FROM TK_Flujo f WHERE f.Nombre = Nombre;
END //

CREATE OR REPLACE PROCEDURE TK_OBTIENE_ESTADOS_POR_FLUJO(IN FlujoID INT)
BEGIN
  SELECT e.EstadoID, e.FlujoID, e.Descripcion, e.Inicial, e.Final, e.PermisoID FROM TK_Estado e
   WHERE e.FlujoID = FlujoID ORDER BY e.EstadoID;
END //

CREATE OR REPLACE PROCEDURE TK_OBTIENE_EVENTOS_X_FLUJO(IN FlujoID INT)
BEGIN
  SELECT e.EventoID, e.FlujoID, e.ProcesoID, e.TareaID, e.Descripcion, e.EstadoIniID, e.EstadoFinID, e.Tipo FROM TK_Evento e
   WHERE e.FlujoID = FlujoID ORDER BY e.EventoID;
END //

-- The teams allowed to run an event.
CREATE OR REPLACE PROCEDURE TK_OBTIENE_EVENTOS_X_EQUIPO(IN EventoID INT)
BEGIN
  SELECT q.EquipoID, q.Descripcion FROM TK_EventoEquipo x JOIN TK_Equipo q ON q.EquipoID = x.EquipoID
   WHERE x.EventoID = EventoID ORDER BY q.EquipoID;
END //

-- The active instance of a case.
CREATE OR REPLACE PROCEDURE TK_OBTIENEINSTANCIAXLLAVE(IN Llave BIGINT)
BEGIN
  SELECT i.InstanciaID, i.FlujoID, i.EstadoID, e.Descripcion AS Estado, i.Llave, i.ExpID, i.UsrID, i.GrupoID,
         i.UsrEstado, i.UsrReserva, i.FechaAlta, i.FechaEstado
    FROM TK_Instancia i JOIN TK_Estado e ON e.EstadoID = i.EstadoID WHERE i.Llave = Llave AND i.Tipo = 0;
END //

-- The events of type iTipo that leave a state.
CREATE OR REPLACE PROCEDURE TK_OBTIENE_EVENTOS(IN EstadoID INT, IN iTipo INT)
BEGIN
  SELECT e.EventoID, e.FlujoID, e.ProcesoID, e.TareaID, e.Descripcion, e.EstadoIniID, e.EstadoFinID, e.Tipo FROM TK_Evento e
   WHERE e.EstadoIniID = EstadoID AND e.Tipo = iTipo ORDER BY e.EventoID;
END //

-- The events that end in a state, with the states they come from.
CREATE OR REPLACE PROCEDURE TK_OBTIENEEVENTOSXEDOFIN(IN FlujoID INT, IN EstadoID INT)
BEGIN
  SELECT e.EventoID, e.Descripcion, e.EstadoIniID, s.Descripcion AS EstadoIni, e.EstadoFinID
    FROM TK_Evento e JOIN TK_Estado s ON s.EstadoID = e.EstadoIniID
   WHERE e.FlujoID = FlujoID AND e.EstadoFinID = EstadoID ORDER BY e.EventoID;
END //

-- The processes that have events leaving a state.
CREATE OR REPLACE PROCEDURE TK_OBTIENE_PROCESOS(IN EstadoID INT)
BEGIN
  SELECT DISTINCT p.ProcesoID, p.FlujoID, p.Descripcion FROM TK_Proceso p JOIN TK_Evento e ON e.ProcesoID = p.ProcesoID
   WHERE e.EstadoIniID = EstadoID ORDER BY p.ProcesoID;
END //

-- The events reachable from an event, for drawing the flow.
CREATE OR REPLACE PROCEDURE TK_OBTIENE_EVENTOS_FLUJO_VISUAL(IN EventoID INT)
BEGIN
  WITH RECURSIVE v AS (
    SELECT e.EventoID, e.EstadoFinID FROM TK_Evento e WHERE e.EventoID = EventoID
    UNION
    SELECT n.EventoID, n.EstadoFinID FROM v JOIN TK_Evento n ON n.EstadoIniID = v.EstadoFinID)
  SELECT e.EventoID, e.Descripcion, e.EstadoIniID, si.Descripcion AS EstadoIni, e.EstadoFinID, sf.Descripcion AS EstadoFin
    FROM v JOIN TK_Evento e ON e.EventoID = v.EventoID
    JOIN TK_Estado si ON si.EstadoID = e.EstadoIniID JOIN TK_Estado sf ON sf.EstadoID = e.EstadoFinID
   ORDER BY e.EventoID;
END //

-- The events of a process that a user's teams may run (and, with PIID, that leave the instance's state).
CREATE OR REPLACE PROCEDURE TK_DEVUELVE_EVENTOS_POR_PERMISO_Y_PIID(IN iProcesoID INT, IN iFlujoID INT, IN vUsrID VARCHAR(50), IN PIID BIGINT)
BEGIN
  SELECT DISTINCT e.EventoID, e.TareaID, e.Descripcion, e.EstadoIniID, e.EstadoFinID, e.ProcesoID
    FROM TK_Evento e JOIN TK_EventoEquipo x ON x.EventoID = e.EventoID JOIN TK_EquipoUsuario u ON u.EquipoID = x.EquipoID
   WHERE e.ProcesoID = iProcesoID AND e.FlujoID = iFlujoID AND u.UsrID = vUsrID
     AND (PIID IS NULL OR e.EstadoIniID = (SELECT i.EstadoID FROM TK_Instancia i WHERE i.InstanciaID = PIID AND i.Tipo = 0))
   ORDER BY e.TareaID, e.EventoID;
END //

CREATE OR REPLACE PROCEDURE TK_DEVUELVE_EVENTOS_POR_PERMISO(IN iProcesoID INT, IN iFlujoID INT, IN vUsrID VARCHAR(50))
BEGIN
  CALL TK_DEVUELVE_EVENTOS_POR_PERMISO_Y_PIID(iProcesoID, iFlujoID, vUsrID, NULL);
END //

-- Active instances in a state, optionally created between two dates.
CREATE OR REPLACE PROCEDURE TK_OBTEN_INSTANCIA_POR_ESTADO(IN iEstadoID INT, IN iFlujoID INT, IN dFEcha VARCHAR(30), IN dFEchah VARCHAR(30))
BEGIN
  CALL TK_BUSCA_INST_X_ESTADO_FECHA_PAG(iEstadoID, iFlujoID, dFEcha, dFEchah, 0, 2147483647);
END //

-- The same, one page: pageSize rows after the first lastRow.
CREATE OR REPLACE PROCEDURE TK_BUSCA_INST_X_ESTADO_FECHA_PAG(IN iEstadoId INT, IN iFlujoId INT, IN dFecha VARCHAR(30),
  IN dFechaH VARCHAR(30), IN lastRow INT, IN pageSize INT)
BEGIN
  SELECT i.InstanciaID, i.Llave, i.ExpID, i.FlujoID, i.EstadoID, i.UsrID, i.GrupoID, i.UsrReserva, i.FechaAlta, i.FechaEstado
    FROM TK_Instancia i
   WHERE i.EstadoID = iEstadoId AND i.FlujoID = iFlujoId AND i.Tipo = 0
     AND (dFecha IS NULL OR DATE(i.FechaAlta) >= CAST(dFecha AS DATE))
     AND (dFechaH IS NULL OR DATE(i.FechaAlta) <= CAST(dFechaH AS DATE))
   ORDER BY i.FechaAlta, i.InstanciaID LIMIT lastRow, pageSize;
END //

-- 16: reserve cases for work. Hands up to iRegistros active instances that wait in the state the
-- event leaves, and that no one has reserved, to SUsuario; answers their cases (Llave first).
CREATE OR REPLACE PROCEDURE TK_ReservaInstancias(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50), IN STerminalIP VARCHAR(50),
  IN fecIni VARCHAR(30), IN fecFin VARCHAR(30), IN grupoadmin VARCHAR(50), IN ExpTipoId INT)
BEGIN
  DECLARE vReserva CHAR(36) DEFAULT UUID();
  UPDATE TK_Instancia i SET i.UsrReserva = SUsuario, i.FechaReserva = NOW(), i.ReservaID = vReserva, i.TerminalIP = STerminalIP
   WHERE i.Tipo = 0 AND i.UsrReserva IS NULL
     AND i.EstadoID = (SELECT e.EstadoIniID FROM TK_Evento e WHERE e.EventoID = iEventoID)
     AND (ExpTipoId IS NULL OR i.ExpID = ExpTipoId)
     AND (grupoadmin IS NULL OR i.GrupoID = grupoadmin)
     AND (fecIni IS NULL OR DATE(i.FechaAlta) >= CAST(fecIni AS DATE))
     AND (fecFin IS NULL OR DATE(i.FechaAlta) <= CAST(fecFin AS DATE))
   ORDER BY i.FechaAlta, i.InstanciaID LIMIT iRegistros;
  SELECT i.Llave, i.InstanciaID, i.ExpID, i.EstadoID, i.FechaAlta FROM TK_Instancia i
   WHERE i.ReservaID = vReserva ORDER BY i.FechaAlta, i.InstanciaID;
END //

CREATE OR REPLACE PROCEDURE TK_RESERVA_INSTANCIA_POR_EVENTO(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50), IN STerminalIP VARCHAR(50))
BEGIN
  CALL TK_ReservaInstancias(iEventoID, iRegistros, SUsuario, STerminalIP, NULL, NULL, NULL, NULL);
END //

CREATE OR REPLACE PROCEDURE TK_RESERVA_INSTANCIA_X_EVENTO_X_EXPID(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50),
  IN STerminalIP VARCHAR(50), IN ExpTipoId INT)
BEGIN
  CALL TK_ReservaInstancias(iEventoID, iRegistros, SUsuario, STerminalIP, NULL, NULL, NULL, ExpTipoId);
END //

CREATE OR REPLACE PROCEDURE TK_RESERVAINSTANCIASXEVENTOF(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50),
  IN STerminalIP VARCHAR(50), IN fecIni VARCHAR(30), IN fecFin VARCHAR(30), IN grupoadmin VARCHAR(50))
BEGIN
  CALL TK_ReservaInstancias(iEventoID, iRegistros, SUsuario, STerminalIP, fecIni, fecFin, grupoadmin, NULL);
END //

CREATE OR REPLACE PROCEDURE TK_RESERVAINSTXEVENTOFXEXP(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50),
  IN STerminalIP VARCHAR(50), IN fecIni VARCHAR(30), IN fecFin VARCHAR(30), IN grupoadmin VARCHAR(50), IN ExpTipoId INT)
BEGIN
  CALL TK_ReservaInstancias(iEventoID, iRegistros, SUsuario, STerminalIP, fecIni, fecFin, grupoadmin, ExpTipoId);
END //

CREATE OR REPLACE PROCEDURE TK_RESERVAINSTANCIASXFECHAEVNT(IN iEventoID INT, IN iRegistros INT, IN SUsuario VARCHAR(50),
  IN STerminalIP VARCHAR(50), IN fecIni VARCHAR(30), IN fecFin VARCHAR(30), IN grupoadmin VARCHAR(50), IN ExpTipoId INT)
BEGIN
  CALL TK_ReservaInstancias(iEventoID, iRegistros, SUsuario, STerminalIP, fecIni, fecFin, grupoadmin, ExpTipoId);
END //

-- 17: take a case out of tracking
CREATE OR REPLACE PROCEDURE TK_Eli_ExpTracking(IN Llave BIGINT)
BEGIN
  DELETE i FROM TK_Instancia i WHERE i.Llave = Llave;
END //

-- 18: case consultation
CREATE OR REPLACE PROCEDURE CNP_GETEXPEDIENTESFROMESTADOS(IN EstadoID INT, IN GrupoCreadorID INT, IN UserID INT)
BEGIN
  SELECT i.Llave AS DocID, i.InstanciaID, i.ExpID, i.EstadoID, e.Descripcion AS Estado, i.UsrID, i.GrupoID, i.FechaAlta, i.FechaEstado
    FROM TK_Instancia i JOIN TK_Estado e ON e.EstadoID = i.EstadoID
   WHERE i.EstadoID = EstadoID AND i.Tipo = 0
     AND (GrupoCreadorID IS NULL OR i.GrupoID = CAST(GrupoCreadorID AS CHAR))
     AND (UserID IS NULL OR i.UsrID = CAST(UserID AS CHAR))
   ORDER BY i.FechaAlta, i.InstanciaID;
END //

-- The states of the cases a user created between two dates (yyyyMMdd).
CREATE OR REPLACE PROCEDURE CNP_GETESTADOSDEEXPEDIENTES(IN UserID INT, IN FechaInicial VARCHAR(30), IN FechaFinal VARCHAR(30))
BEGIN
  SELECT i.Llave AS DocID, i.ExpID, i.EstadoID, e.Descripcion AS Estado, i.FechaAlta, i.FechaEstado
    FROM TK_Instancia i JOIN TK_Estado e ON e.EstadoID = i.EstadoID
   WHERE i.UsrID = CAST(UserID AS CHAR) AND i.Tipo = 0
     AND DATE(i.FechaAlta) BETWEEN CAST(FechaInicial AS DATE) AND CAST(FechaFinal AS DATE)
   ORDER BY i.FechaAlta, i.InstanciaID;
END //

CREATE OR REPLACE PROCEDURE CNP_GET_INSTXLLAVEYEXTADO(IN EstadoId INT, IN Llave BIGINT)
BEGIN
  SELECT i.InstanciaID, i.FlujoID, i.EstadoID, i.Llave, i.ExpID, i.UsrID, i.UsrReserva, i.FechaAlta, i.FechaEstado
    FROM TK_Instancia i WHERE i.Llave = Llave AND i.EstadoID = EstadoId AND i.Tipo = 0;
END //

-- Documents of a type, of a user, with an error value, whose case is in one of the states (a list).
CREATE OR REPLACE PROCEDURE CNP_GET_INFOXESTADOSUSER(IN TipoDocId INT, IN UserId INT, IN Error INT, IN Estados VARCHAR(1000))
BEGIN
  SELECT d.DocID, d.TipoDocumentoID, d.ProyectoID, d.LoteID, d.ErrorID, d.UsrID, i.EstadoID, e.Descripcion AS Estado, d.FechaDigitalizacion
    FROM DigitalizaMain d JOIN TK_Instancia i ON i.Llave = d.DocID AND i.Tipo = 0 JOIN TK_Estado e ON e.EstadoID = i.EstadoID
   WHERE d.TipoDocumentoID = TipoDocId AND d.UsrID = UserId AND d.ErrorID = Error
     AND FIND_IN_SET(i.EstadoID, REPLACE(Estados, ' ', '')) > 0
   ORDER BY d.DocID;
END //

-- The value of one field of the documents of the listed types, read from each type's table.
CREATE OR REPLACE PROCEDURE CNP_GET_DOCUMENTOSXCAMPO(IN TiposDocID VARCHAR(1000), IN Campo VARCHAR(100))
BEGIN
  DECLARE vSql TEXT;
  SET SESSION group_concat_max_len = 65535;
  SELECT GROUP_CONCAT(CONCAT('SELECT t.DocID, ', t.TipoDocumentoID, ' AS TipoDocumentoID, t.`', c.COLUMN_NAME,
                             '` AS Valor FROM `', t.Tabla, '` t') SEPARATOR ' UNION ALL ')
    INTO vSql
    FROM CFG_TipoDocumento t
    JOIN information_schema.COLUMNS c ON c.TABLE_SCHEMA = DATABASE() AND c.TABLE_NAME = t.Tabla AND c.COLUMN_NAME = Campo
   WHERE FIND_IN_SET(t.TipoDocumentoID, REPLACE(TiposDocID, ' ', '')) > 0;
  SET @cnpCampo = COALESCE(CONCAT(vSql, ' ORDER BY DocID'),
                           'SELECT NULL AS DocID, NULL AS TipoDocumentoID, NULL AS Valor FROM DUAL WHERE FALSE');
  PREPARE s FROM @cnpCampo;
  EXECUTE s;
  DEALLOCATE PREPARE s;
END //

-- 19: export, one line a case: DocID|ExpID|EstadoID|Estado|created yyyyMMdd|in the state since yyyyMMdd
CREATE OR REPLACE PROCEDURE GET_VALIJAXESTADO(IN EstadoID INT, IN Fecha_ini VARCHAR(30), IN Fecha_fin VARCHAR(30))
BEGIN
  SELECT CONCAT(i.Llave, '|', IFNULL(i.ExpID, ''), '|', i.EstadoID, '|', e.Descripcion, '|', DATE_FORMAT(i.FechaAlta, '%Y%m%d'),
                '|', DATE_FORMAT(i.FechaEstado, '%Y%m%d'), '\r\n') AS Linea
    FROM TK_Instancia i JOIN TK_Estado e ON e.EstadoID = i.EstadoID
   WHERE i.Tipo = 0 AND (EstadoID IS NULL OR i.EstadoID = EstadoID)
     AND DATE(i.FechaAlta) BETWEEN CAST(Fecha_ini AS DATE) AND CAST(Fecha_fin AS DATE)
   ORDER BY i.FechaAlta, i.InstanciaID;
END //

CREATE OR REPLACE PROCEDURE GET_VALIJAXFECHA(IN Fecha_ini VARCHAR(30), IN Fecha_fin VARCHAR(30))
BEGIN
  CALL GET_VALIJAXESTADO(NULL, Fecha_ini, Fecha_fin);
END //

-- 21: the cases of an expediente type that reached a final state on a date, and who moved them.
CREATE OR REPLACE PROCEDURE Web_RptExpValidadosMC_AF(IN ExpID INT, IN Fecha VARCHAR(30))
BEGIN
  SELECT i.Llave AS DocID, i.ExpID, i.EstadoID, e.Descripcion AS Estado, i.UsrEstado AS Usuario, i.FechaEstado
    FROM TK_Instancia i JOIN TK_Estado e ON e.EstadoID = i.EstadoID
   WHERE i.ExpID = ExpID AND i.Tipo = 0 AND e.Final = 1 AND DATE(i.FechaEstado) = CAST(Fecha AS DATE)
   ORDER BY i.FechaEstado, i.InstanciaID;
END //

DELIMITER ;
