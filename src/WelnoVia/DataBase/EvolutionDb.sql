-- Schema of the Evolution database as the ODBC classes use it (DBRConnector, Schedule,
-- ScheduleCondition, Document, ContactoDoc, Common.GetFreeId), in PostgreSQL: only the tables,
-- columns and routines that the code names.
CREATE TABLE tbRouteStrategy (idStrategy bigint PRIMARY KEY, DN varchar(50));
CREATE TABLE tbDBRConnector (idDBRConnector bigint PRIMARY KEY, sName varchar(100), state int NOT NULL,
    idStrategy bigint, sURL varchar(1000), sErrorMsg varchar(2000), Classes varchar(255));
CREATE TABLE tbDBRConnectorProperties (idDBRConnector bigint NOT NULL, sKey varchar(255) NOT NULL, sValue varchar(255),
    PRIMARY KEY (idDBRConnector, sKey));
CREATE TABLE tbSchedule (idSchedule bigint PRIMARY KEY, Name varchar(100), Description varchar(255));
CREATE TABLE tbScheduleConditions (idScheduleCondition bigint PRIMARY KEY, idSchedule bigint NOT NULL, Type int,
    DateStart timestamp, DateFinish timestamp, TimeStart timestamp, TimeFinish timestamp,
    Month int, MonthStart int, MonthFinish int,
    MonthDay int, MonthDayStart int, MonthDayFinish int,
    WeekDay int, WeekDayStart int, WeekDayFinish int);
CREATE TABLE CAMPANYA (IDCAMPANYA bigint PRIMARY KEY, IdSchedule bigint);
CREATE TABLE document (document_id bigint PRIMARY KEY, createdon timestamp, modifiedon timestamp,
    mimetype varchar(50), subject varchar(255));
CREATE TABLE document_content (document_id bigint PRIMARY KEY, content_len bigint, content bytea);
CREATE TABLE document_property (document_id bigint NOT NULL, name varchar(100) NOT NULL, value varchar(255),
    PRIMARY KEY (document_id, name));
CREATE TABLE tbContactos (idContacto numeric PRIMARY KEY, nCanal numeric, idTransaccion numeric, idSesionAgente numeric,
    idServicio numeric, idCampanya numeric, idSegmento numeric, idSujeto numeric, idAgente numeric,
    idAgenteInterlocutor numeric, sIdContactoExterno varchar(50), nTipo numeric, nSentido numeric, sOrigen varchar(128),
    sDestino varchar(128), sContenido text, sLocalizadorUsado varchar(128), idDocument numeric, sSubject varchar(255),
    tInicio timestamp, tEstablecimiento timestamp, tFinal timestamp);

-- Free ids for new rows, shared by every table.
CREATE SEQUENCE free_ids START 1000;
CREATE FUNCTION getFreeId(tabla numeric) RETURNS numeric AS $$ SELECT nextval('free_ids')::numeric $$ LANGUAGE sql;
CREATE FUNCTION get_free_id(tabla numeric) RETURNS numeric AS $$ SELECT nextval('free_ids')::numeric $$ LANGUAGE sql;
CREATE FUNCTION GETDATE() RETURNS timestamp AS $$ SELECT localtimestamp $$ LANGUAGE sql;

-- Adds a contact and gives its id back in idContacto; the return value 0 means done.
CREATE FUNCTION sp_AltaContactoDoc(OUT retval int, pnCanal numeric, pidTransaccion numeric, pidSesionAgente numeric,
    pidServicio numeric, pidCampanya numeric, pidSegmento numeric, pidSujeto numeric, pidAgente numeric,
    pidAgenteInterlocutor numeric, psIdContactoExterno varchar, pnTipo numeric, pnSentido numeric, psOrigen varchar,
    psDestino varchar, psContenido text, psLocalizadorUsado varchar, pidDocument numeric, psSubject varchar,
    ptEstablecimiento varchar, INOUT idContacto numeric) AS $$
BEGIN
    idContacto := nextval('free_ids');
    INSERT INTO tbContactos (idContacto, nCanal, idTransaccion, idSesionAgente, idServicio, idCampanya, idSegmento, idSujeto,
        idAgente, idAgenteInterlocutor, sIdContactoExterno, nTipo, nSentido, sOrigen, sDestino, sContenido,
        sLocalizadorUsado, idDocument, sSubject, tEstablecimiento)
    VALUES (idContacto, pnCanal, pidTransaccion, pidSesionAgente, pidServicio, pidCampanya, pidSegmento, pidSujeto,
        pidAgente, pidAgenteInterlocutor, psIdContactoExterno, pnTipo, pnSentido, psOrigen, psDestino, psContenido,
        psLocalizadorUsado, pidDocument, psSubject, to_timestamp(ptEstablecimiento, 'YYYYMMDD HH24:MI:SS.MS'));
    retval := 0;
END $$ LANGUAGE plpgsql;
