-- Datos iniciales del servidor de aplicaciones de prueba (stand-in), cargados al arrancar.
CREATE TABLE empresas (codi_empr TEXT PRIMARY KEY, nomb_bd TEXT, nomb_empr TEXT, ejercicio TEXT);
INSERT INTO empresas VALUES ('01', 'NOMINA', 'Empresa Uno', '2005/01/01'), ('02', 'NOMINA', 'Empresa Dos', '2006/01/01');

CREATE TABLE usuarios (codi_usua TEXT PRIMARY KEY, nomb_cort TEXT, codi_empr TEXT);
INSERT INTO usuarios VALUES ('ADMIN', 'Administrador', '01'), ('CONS', 'Consulta', '02');

CREATE TABLE programas (codi_prog TEXT PRIMARY KEY, path TEXT NOT NULL, archivo TEXT NOT NULL, contabiliza INTEGER, hora_salida TEXT);
INSERT INTO programas VALUES ('NM001', 'C:\Nomina', 'NmLiquida.exe', 1, NULL), ('NM002', 'C:\Nomina', 'NmReportes.exe', 1, NULL),
  ('CT001', 'C:\Contable', 'CtAsientos.exe', 1, NULL);

CREATE TABLE empleados (codi_empl TEXT PRIMARY KEY, nomb_empl TEXT, codi_empr TEXT);
INSERT INTO empleados VALUES ('E1', 'Ana Gomez', '01'), ('E2', 'Luis Perez', '01'), ('E3', 'Rosa Diaz', '02');

CREATE TABLE provisiones (codi_empr TEXT, codi_empl TEXT, ano INTEGER, mes INTEGER, valor REAL, definitiva INTEGER);
INSERT INTO provisiones VALUES ('01', 'E1', 2024, 1, 150.5, 0), ('01', 'E2', 2024, 1, 98.0, 0), ('01', 'E1', 2024, 2, 151.0, 0),
  ('02', 'E3', 2024, 1, 200.0, 0);
