-- Databases and the account the library connects with (see tests/App.config and example/App.config).
CREATE DATABASE IF NOT EXISTS wsimagenes;
CREATE DATABASE IF NOT EXISTS TKF;
CREATE USER IF NOT EXISTS 'wsi'@'127.0.0.1' IDENTIFIED BY 'wsi';
CREATE USER IF NOT EXISTS 'wsi'@'localhost' IDENTIFIED BY 'wsi';
GRANT ALL PRIVILEGES ON wsimagenes.* TO 'wsi'@'127.0.0.1', 'wsi'@'localhost';
GRANT ALL PRIVILEGES ON TKF.* TO 'wsi'@'127.0.0.1', 'wsi'@'localhost';
GRANT SELECT ON mysql.proc TO 'wsi'@'127.0.0.1', 'wsi'@'localhost';
