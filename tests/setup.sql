CREATE DATABASE IF NOT EXISTS alnedexdns CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'alnedexdns'@'localhost' IDENTIFIED BY 'alnedexdns';
CREATE USER IF NOT EXISTS 'alnedexdns'@'127.0.0.1' IDENTIFIED BY 'alnedexdns';
GRANT ALL PRIVILEGES ON `alnedexdns%`.* TO 'alnedexdns'@'localhost';
GRANT ALL PRIVILEGES ON `alnedexdns%`.* TO 'alnedexdns'@'127.0.0.1';
FLUSH PRIVILEGES;
