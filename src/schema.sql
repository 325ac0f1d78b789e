-- Tables of the company database that AutoImportSvc reads through IxvovikDAO2.DAO: each table
-- is named as its class, each column as its property.
CREATE TABLE AIPadrao (Local_Op integer, Maquina_Remota varchar(100));
CREATE TABLE AIMaquina (Maquina varchar(100), Cod_Assunto integer, Cod_Operador integer, Pasta varchar(260));
CREATE TABLE AIHorario (Cod_Assunto integer, Hora1 timestamp, Hora2 timestamp, Hora3 timestamp, Hora4 timestamp, Hora5 timestamp);
CREATE TABLE AIView (Cod_View integer, Descr_View varchar(100), Maquina_View varchar(100), Hora1 timestamp, Hora2 timestamp, Hora3 timestamp, Hora4 timestamp, Hora5 timestamp);

-- Local operation: the imports run on each computer that has folders registered.
INSERT INTO AIPadrao (Local_Op, Maquina_Remota) VALUES (1, '');
