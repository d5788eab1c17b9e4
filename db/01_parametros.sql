-- Client parameters and configuration, file extensions, valija subproducts and case folio; and
-- the document table (DigitalizaMain) that the other files share.
USE wsimagenes;

-- Parameters of a client (expediente type): one row per name.
CREATE TABLE IF NOT EXISTS CFG_CfgCliente (
  ExpID INT NOT NULL,
  Parametro VARCHAR(100) NOT NULL,
  Valor VARCHAR(500) NULL,
  PRIMARY KEY (ExpID, Parametro)
);

-- Parameters that hold for every client.
CREATE TABLE IF NOT EXISTS CFG_CatParametros (
  Parametro VARCHAR(100) NOT NULL PRIMARY KEY,
  Valor VARCHAR(500) NULL
);

CREATE TABLE IF NOT EXISTS CFG_Scanner (
  ScannerId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Descripcion VARCHAR(100) NOT NULL UNIQUE,
  ExtID SMALLINT NOT NULL,
  VsTwain_PixelType SMALLINT NOT NULL DEFAULT 0,
  VsTwain_TiffCompression SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Resolution SMALLINT NOT NULL DEFAULT 200,
  VSTwain_UnitOfMeasure SMALLINT NOT NULL DEFAULT 0,
  VSTwain_AutoBright SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Brightness SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Contrast SMALLINT NOT NULL DEFAULT 0,
  ImgCalidad SMALLINT NOT NULL DEFAULT 100,
  Activo BIT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS CFG_CatResolucion (
  ResolucionID SMALLINT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(100) NULL,
  ExtID SMALLINT NOT NULL,
  VsTwain_PixelType SMALLINT NOT NULL DEFAULT 0,
  VsTwain_TiffCompression SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Resolution SMALLINT NOT NULL DEFAULT 200,
  VSTwain_UnitOfMeasure SMALLINT NOT NULL DEFAULT 0,
  VSTwain_AutoBright SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Brightness SMALLINT NOT NULL DEFAULT 0,
  VSTwain_Contrast SMALLINT NOT NULL DEFAULT 0,
  Activo BIT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS CFG_Extension (
  ExtID INT NOT NULL PRIMARY KEY,
  Descripcion VARCHAR(20) NOT NULL,
  Manejador_asociado VARCHAR(200) NULL,
  SizeMax INT NULL,
  Activo BIT NOT NULL DEFAULT 1
);

-- Every stored document (a page or file of a case), by DocID.
CREATE TABLE IF NOT EXISTS DigitalizaMain (
  DocID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProyectoID INT NOT NULL,
  LoteID VARCHAR(50) NULL,
  Consecutivo INT NULL,
  TipoDocumentoID INT NOT NULL,
  UsrID INT NULL,
  ErrorID INT NOT NULL DEFAULT 0,
  Ruta VARCHAR(500) NULL,
  DocPID BIGINT NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  FechaDigitalizacion DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE OR REPLACE PROCEDURE CFG_GETCFGCLIENTE(IN ExpID INT)
BEGIN
  SELECT c.Parametro, c.Valor FROM CFG_CfgCliente c WHERE c.ExpID = ExpID ORDER BY c.Parametro;
END //

-- Parametros: <Reg><Param>name</Param>...</Reg>. With ExpID, the client's own value wins.
CREATE OR REPLACE PROCEDURE CFG_GETCATPARAMETROS(IN ExpID INT, IN Parametros TEXT)
BEGIN
  SELECT p.Parametro, COALESCE(c.Valor, p.Valor) AS Valor
    FROM (SELECT Parametro, Valor FROM CFG_CatParametros
          UNION SELECT Parametro, NULL FROM CFG_CfgCliente x WHERE x.ExpID = ExpID) p
    LEFT JOIN CFG_CfgCliente c ON c.Parametro = p.Parametro AND c.ExpID = ExpID
   WHERE FIND_IN_SET(p.Parametro, REPLACE(ExtractValue(Parametros, '/Reg/Param'), ' ', ',')) > 0
   GROUP BY p.Parametro;
END //

CREATE OR REPLACE PROCEDURE CFG_OBTEN_CFGSCANNER(IN DescScanner VARCHAR(100))
BEGIN
  SELECT s.VsTwain_PixelType, s.VsTwain_TiffCompression, s.VSTwain_Resolution, s.VSTwain_UnitOfMeasure,
         s.VSTwain_AutoBright, s.VSTwain_Brightness, s.VSTwain_Contrast, s.Activo, s.ImgCalidad,
         s.ScannerId, s.ExtID
    FROM CFG_Scanner s WHERE s.Descripcion = DescScanner;
END //

CREATE OR REPLACE PROCEDURE CFG_OBTEN_CATRESOLUCION(IN iResolucionID INT)
BEGIN
  SELECT r.ResolucionID, r.Descripcion, r.ExtID, r.VsTwain_PixelType, r.VsTwain_TiffCompression,
         r.VSTwain_Resolution, r.VSTwain_UnitOfMeasure, r.VSTwain_AutoBright, r.VSTwain_Brightness,
         r.VSTwain_Contrast, r.Activo
    FROM CFG_CatResolucion r
   WHERE r.Activo = 1 AND (iResolucionID IS NULL OR r.ResolucionID = iResolucionID)
   ORDER BY r.ResolucionID;
END //

-- The document that a replacement points at.
CREATE OR REPLACE PROCEDURE GET_INFODOCREEMPLAZO(IN DOCID BIGINT)
BEGIN
  SELECT d.DocID, d.ProyectoID, d.LoteID, d.Consecutivo, d.TipoDocumentoID, d.Ruta, d.DocPID, d.Status
    FROM DigitalizaMain d WHERE d.DocID = DOCID;
END //

CREATE OR REPLACE PROCEDURE CFG_GETEXTENSION()
BEGIN
  SELECT e.ExtID, e.Descripcion, e.Manejador_asociado, COALESCE(e.SizeMax, 0) AS SizeMax FROM CFG_Extension e
   WHERE e.Activo = 1 ORDER BY e.ExtID;
END //

DELIMITER ;

USE TKF;

-- Subproducts of a valija, each opened as a case of its expediente type (TipoExpediente).
CREATE TABLE IF NOT EXISTS Subproducto (
  SubproductoID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FamiliaID INT NOT NULL,
  ProductoID INT NOT NULL,
  TipoExpediente INT NOT NULL,
  DescripcionFamilia VARCHAR(200) NOT NULL,
  DescripcionProducto VARCHAR(200) NOT NULL,
  DescripcionSubproducto VARCHAR(200) NOT NULL,
  SIRHDestinoDigital INT NOT NULL,
  SIRHDestinoFisico INT NOT NULL,
  NombreSIRHDestinoFisico VARCHAR(200) NULL,
  EsDigitalizado BOOLEAN NOT NULL,
  EsLote BOOLEAN NOT NULL,
  NombreFolioLlave VARCHAR(100) NULL
);

-- Case folios handed out, one per request.
CREATE TABLE IF NOT EXISTS Folio (
  FolioID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UsrID VARCHAR(50) NULL,
  ExpID INT NOT NULL,
  Fecha VARCHAR(30) NOT NULL,
  TipoExpID INT NOT NULL,
  Folio VARCHAR(40) NULL
);

DELIMITER //

-- sTiposExp: the expediente types to list, as <ROW><EXPID>n</EXPID></ROW>... (RFlujos.ObtieneIdTipoEsp).
CREATE OR REPLACE PROCEDURE GetSubproductoParaWS(IN sTiposExp TEXT)
BEGIN
  SELECT s.FamiliaID, s.ProductoID, s.TipoExpediente, s.DescripcionFamilia, s.DescripcionProducto,
         s.DescripcionSubproducto, s.SIRHDestinoDigital, s.SIRHDestinoFisico, s.EsDigitalizado, s.EsLote,
         s.NombreFolioLlave, s.NombreSIRHDestinoFisico
    FROM Subproducto s
   WHERE FIND_IN_SET(s.TipoExpediente, REPLACE(ExtractValue(sTiposExp, '//EXPID'), ' ', ',')) > 0
   ORDER BY s.SubproductoID;
END //

-- Hands out a new case folio (first column): the expediente id and a consecutive number.
CREATE OR REPLACE PROCEDURE FolioExpediente(IN UsrID VARCHAR(50), IN ExpID INT, IN Fecha VARCHAR(30), IN TipoExpID INT)
BEGIN
  INSERT INTO Folio (UsrID, ExpID, Fecha, TipoExpID) VALUES (UsrID, ExpID, Fecha, TipoExpID);
  UPDATE Folio f SET f.Folio = CONCAT(f.ExpID, '-', LPAD(f.FolioID, 8, '0'))
   WHERE f.FolioID = LAST_INSERT_ID();
  SELECT f.Folio, f.FolioID FROM Folio f WHERE f.FolioID = LAST_INSERT_ID();
END //

DELIMITER ;

-- Settings: whether batches are split into valija cases (BusinessSeparaLotes reads it).
-- Example data: client 1 and the image extensions (the example program reads them).
USE wsimagenes;
INSERT IGNORE INTO CFG_CatParametros VALUES ('UsaValija', '0');
INSERT IGNORE INTO CFG_CfgCliente VALUES (1, 'CfgFolio', '1'), (1, 'UsaValija', '0');
INSERT IGNORE INTO CFG_Extension VALUES (1, '.tif', NULL, 10240, 1), (2, '.pdf', NULL, 20480, 1);
