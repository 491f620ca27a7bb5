-- Esquema de PostgreSQL del proyecto: lugares (paises, provincias, municipios), direcciones,
-- version de la app y mensajes, con las funciones de los procedimientos que los leen.
-- arranca.sh carga db/*.sql en orden sobre una base fresca.

CREATE TABLE PAIS
(
    PAIS_ID     serial PRIMARY KEY,
    PAIS_NOMBRE varchar(100) NOT NULL UNIQUE,
    BANDERA_ICO bytea
);

CREATE TABLE PROVINCIAS
(
    PROV_ID     serial PRIMARY KEY,
    PAIS_ID     integer NOT NULL REFERENCES PAIS,
    PROV_NOMBRE varchar(100) NOT NULL,
    UNIQUE (PAIS_ID, PROV_NOMBRE)
);

CREATE TABLE MUNICIPIOS
(
    MUN_ID     serial PRIMARY KEY,
    PROV_ID    integer NOT NULL REFERENCES PROVINCIAS,
    MUN_NOMBRE varchar(100) NOT NULL,
    UNIQUE (PROV_ID, MUN_NOMBRE)
);

-- Direcciones de clientes (varias cada uno), mensajeros y negocios.
CREATE TABLE DIRECCION
(
    DIRECCION_ID serial PRIMARY KEY,
    DIR_CLNT_ID  integer,
    DIR_MENSJ_ID integer,
    DIR_NEG_ID   integer,
    PAIS_ID      integer REFERENCES PAIS,
    PROV_ID      integer REFERENCES PROVINCIAS,
    MUN_ID       integer REFERENCES MUNICIPIOS,
    CALLE        varchar(200),
    CALLE_1      varchar(200),
    CALLE_2      varchar(200),
    NUMERO       varchar(50),
    APTO_NUM     varchar(50),
    DIR_LAT      numeric(18, 8) NOT NULL DEFAULT 0,
    DIR_LONG     numeric(18, 8) NOT NULL DEFAULT 0
);

-- Busca el pais, la provincia y el municipio por nombre y agrega los que falten.
CREATE FUNCTION fn_ubica_lugar(p_pais varchar, p_prov varchar, p_mun varchar,
    OUT pais_id integer, OUT prov_id integer, OUT mun_id integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO PAIS (PAIS_NOMBRE) VALUES (p_pais) ON CONFLICT DO NOTHING;
    SELECT p.PAIS_ID INTO pais_id FROM PAIS p WHERE p.PAIS_NOMBRE = p_pais;
    INSERT INTO PROVINCIAS (PAIS_ID, PROV_NOMBRE) VALUES (pais_id, p_prov) ON CONFLICT DO NOTHING;
    SELECT v.PROV_ID INTO prov_id FROM PROVINCIAS v WHERE v.PAIS_ID = fn_ubica_lugar.pais_id AND v.PROV_NOMBRE = p_prov;
    INSERT INTO MUNICIPIOS (PROV_ID, MUN_NOMBRE) VALUES (prov_id, p_mun) ON CONFLICT DO NOTHING;
    SELECT m.MUN_ID INTO mun_id FROM MUNICIPIOS m WHERE m.PROV_ID = fn_ubica_lugar.prov_id AND m.MUN_NOMBRE = p_mun;
END $$;

-- Ids de pais, provincia y municipio de una direccion: los que llegan, o si falta alguno y
-- llegan los nombres, los que fn_ubica_lugar halla o agrega. Un id 0 queda nulo.
CREATE FUNCTION fn_lugar_direccion(p_pais integer, p_prov integer, p_mun integer,
    p_pais_nomb varchar, p_prov_nomb varchar, p_mun_nomb varchar,
    OUT pais_id integer, OUT prov_id integer, OUT mun_id integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF 0 IN (coalesce(p_pais, 0), coalesce(p_prov, 0), coalesce(p_mun, 0))
       AND coalesce(p_pais_nomb, '') <> '' AND coalesce(p_prov_nomb, '') <> '' AND coalesce(p_mun_nomb, '') <> '' THEN
        SELECT l.pais_id, l.prov_id, l.mun_id INTO pais_id, prov_id, mun_id
        FROM fn_ubica_lugar(p_pais_nomb, p_prov_nomb, p_mun_nomb) l;
    ELSE
        pais_id := nullif(p_pais, 0);
        prov_id := nullif(p_prov, 0);
        mun_id := nullif(p_mun, 0);
    END IF;
END $$;

-- Agrega la direccion de un cliente, un mensajero o un negocio (el dueno que llega) y da su id.
CREATE FUNCTION fn_agrega_direccion(p_clnt integer, p_mensj integer, p_neg integer,
    p_pais integer, p_prov integer, p_mun integer, p_pais_nomb varchar, p_prov_nomb varchar, p_mun_nomb varchar,
    p_calle varchar, p_calle_1 varchar, p_calle_2 varchar, p_numero varchar, p_apto_num varchar,
    p_lat numeric, p_long numeric)
RETURNS integer LANGUAGE sql AS $$
    INSERT INTO DIRECCION (DIR_CLNT_ID, DIR_MENSJ_ID, DIR_NEG_ID, PAIS_ID, PROV_ID, MUN_ID, CALLE, CALLE_1, CALLE_2,
        NUMERO, APTO_NUM, DIR_LAT, DIR_LONG)
    SELECT p_clnt, p_mensj, p_neg, l.pais_id, l.prov_id, l.mun_id, p_calle, p_calle_1, p_calle_2,
        p_numero, p_apto_num, coalesce(p_lat, 0), coalesce(p_long, 0)
    FROM fn_lugar_direccion(p_pais, p_prov, p_mun, p_pais_nomb, p_prov_nomb, p_mun_nomb) l
    RETURNING DIRECCION_ID
$$;

-- Cambia una direccion por su id; lo que llega nulo (o un id de lugar 0) queda como estaba.
CREATE FUNCTION fn_cambia_direccion(p_direccion_id integer,
    p_pais integer, p_prov integer, p_mun integer, p_pais_nomb varchar, p_prov_nomb varchar, p_mun_nomb varchar,
    p_calle varchar, p_calle_1 varchar, p_calle_2 varchar, p_numero varchar, p_apto_num varchar,
    p_lat numeric, p_long numeric)
RETURNS void LANGUAGE sql AS $$
    UPDATE DIRECCION d SET PAIS_ID = coalesce(l.pais_id, d.PAIS_ID), PROV_ID = coalesce(l.prov_id, d.PROV_ID),
        MUN_ID = coalesce(l.mun_id, d.MUN_ID), CALLE = coalesce(p_calle, d.CALLE),
        CALLE_1 = coalesce(p_calle_1, d.CALLE_1), CALLE_2 = coalesce(p_calle_2, d.CALLE_2),
        NUMERO = coalesce(p_numero, d.NUMERO), APTO_NUM = coalesce(p_apto_num, d.APTO_NUM),
        DIR_LAT = coalesce(p_lat, d.DIR_LAT), DIR_LONG = coalesce(p_long, d.DIR_LONG)
    FROM fn_lugar_direccion(p_pais, p_prov, p_mun, p_pais_nomb, p_prov_nomb, p_mun_nomb) l
    WHERE d.DIRECCION_ID = p_direccion_id
$$;

INSERT INTO PAIS (PAIS_NOMBRE) VALUES ('Cuba');
INSERT INTO PROVINCIAS (PAIS_ID, PROV_NOMBRE) VALUES (1, 'La Habana'), (1, 'Matanzas'), (1, 'Villa Clara');
INSERT INTO MUNICIPIOS (PROV_ID, MUN_NOMBRE) VALUES
    (1, 'Plaza de la Revolucion'), (1, 'Centro Habana'), (1, 'Playa'),
    (2, 'Matanzas'), (2, 'Cardenas'), (3, 'Santa Clara');

-- Localidades que las apps registran por nombre desde el GPS.
CREATE TABLE LOCALIDAD_GPS
(
    REG_GPS_ID serial PRIMARY KEY,
    MUNICIPIO  varchar(100) NOT NULL,
    PROVINCIA  varchar(100) NOT NULL,
    PAIS       varchar(100) NOT NULL,
    UNIQUE (MUNICIPIO, PROVINCIA, PAIS)
);

CREATE TABLE VERSIONAMIENTO
(
    EVER_ID      serial PRIMARY KEY,
    EVER_TIPO    integer NOT NULL,
    EVER_VERSION varchar(20) NOT NULL,
    EVER_NOMBRE  varchar(100) NOT NULL,
    EVER_URL     varchar(300) NOT NULL,
    EVER_FECHA   timestamp NOT NULL
);

-- Mensajes de las apps: USR_NEG_CLN_MNS_ID 0 es para todos los usuarios de ese tipo de app.
CREATE TABLE MENSAJES
(
    MENSAJE_ID         serial PRIMARY KEY,
    MENSAJE_TEXT       varchar(1000) NOT NULL,
    EVER_TIPO          integer NOT NULL,
    USR_NEG_CLN_MNS_ID integer NOT NULL DEFAULT 0,
    MENSAJE_VISIBLE    boolean NOT NULL DEFAULT true,
    MENSAJE_IMAGEN     bytea,
    FECHA_INICIO       timestamp NOT NULL DEFAULT '2020-01-01',
    FECHA_FINAL        timestamp NOT NULL DEFAULT '2100-01-01'
);

INSERT INTO VERSIONAMIENTO (EVER_TIPO, EVER_VERSION, EVER_NOMBRE, EVER_URL, EVER_FECHA) VALUES
    (1, '1.0.0', 'Clientes', 'descargas/clientes-1.0.0.apk', '2024-03-01'),
    (1, '1.1.0', 'Clientes', 'descargas/clientes-1.1.0.apk', '2024-09-15'),
    (2, '2.0.0', 'Mensajeros', 'descargas/mensajeros-2.0.0.apk', '2024-06-10');

INSERT INTO MENSAJES (MENSAJE_TEXT, EVER_TIPO, USR_NEG_CLN_MNS_ID, MENSAJE_IMAGEN) VALUES
    ('Bienvenido a la app de clientes', 1, 0, NULL),
    ('Recuerde activar el GPS durante las entregas', 2, 0, '\x89504e47'::bytea);

CREATE FUNCTION sp_con_PAIS(pais_id integer DEFAULT 0)
RETURNS TABLE (PAIS_ID integer, PAIS_NOMBRE varchar, BANDERA_ICO bytea)
LANGUAGE sql AS $$
    SELECT p.PAIS_ID, p.PAIS_NOMBRE, p.BANDERA_ICO FROM PAIS p
    WHERE sp_con_PAIS.pais_id = 0 OR p.PAIS_ID = sp_con_PAIS.pais_id
    ORDER BY p.PAIS_ID
$$;

CREATE FUNCTION sp_con_PROVINCIAS(pais_id integer)
RETURNS TABLE (PAIS_ID integer, PROVINCIA_ID integer, PROVINCIA_NOMBR varchar)
LANGUAGE sql AS $$
    SELECT v.PAIS_ID, v.PROV_ID, v.PROV_NOMBRE FROM PROVINCIAS v
    WHERE v.PAIS_ID = sp_con_PROVINCIAS.pais_id
    ORDER BY v.PROV_ID
$$;

-- Un municipio por su id, o el lugar donde vive un mensajero o un cliente.
CREATE FUNCTION sp_con_MUNICIPO(municipio_id integer DEFAULT 0, dir_mensj_id integer DEFAULT 0, dir_clnt_id integer DEFAULT 0)
RETURNS TABLE (MUNICIPIO_ID integer, MUNICIPIO_NOMBRE varchar, MUN_NOMBRE varchar, PROV_NOMBRE varchar, PAIS_NOMB varchar)
LANGUAGE sql AS $$
    SELECT m.MUN_ID, m.MUN_NOMBRE, m.MUN_NOMBRE, v.PROV_NOMBRE, p.PAIS_NOMBRE
    FROM MUNICIPIOS m
    JOIN PROVINCIAS v ON v.PROV_ID = m.PROV_ID
    JOIN PAIS p ON p.PAIS_ID = v.PAIS_ID
    WHERE m.MUN_ID = sp_con_MUNICIPO.municipio_id
       OR m.MUN_ID IN (SELECT d.MUN_ID FROM DIRECCION d
                       WHERE (sp_con_MUNICIPO.dir_mensj_id <> 0 AND d.DIR_MENSJ_ID = sp_con_MUNICIPO.dir_mensj_id)
                          OR (sp_con_MUNICIPO.dir_clnt_id <> 0 AND d.DIR_CLNT_ID = sp_con_MUNICIPO.dir_clnt_id))
    ORDER BY m.MUN_ID
$$;

-- Registra la localidad por nombre (una vez) y la devuelve.
CREATE FUNCTION sp_con_LOCALIDA_GPS(municipio varchar, provincia varchar, pais varchar)
RETURNS TABLE (REG_GPS_ID integer, MUNICIPIO varchar, PROVINCIA varchar, PAIS varchar)
LANGUAGE sql AS $$
    INSERT INTO LOCALIDAD_GPS (MUNICIPIO, PROVINCIA, PAIS)
    VALUES (sp_con_LOCALIDA_GPS.municipio, sp_con_LOCALIDA_GPS.provincia, sp_con_LOCALIDA_GPS.pais)
    ON CONFLICT DO NOTHING;
    SELECT g.REG_GPS_ID, g.MUNICIPIO, g.PROVINCIA, g.PAIS FROM LOCALIDAD_GPS g
    WHERE g.MUNICIPIO = sp_con_LOCALIDA_GPS.municipio AND g.PROVINCIA = sp_con_LOCALIDA_GPS.provincia
      AND g.PAIS = sp_con_LOCALIDA_GPS.pais
$$;

CREATE FUNCTION sp_con_LOCALIDA_GPS_MUNICIPIO_PROVMUNPAIS(municipio varchar, provincia varchar, pais varchar)
RETURNS TABLE (REG_GPS_ID integer, MUNICIPIO varchar, PROVINCIA varchar, PAIS varchar)
LANGUAGE sql AS $$
    SELECT g.REG_GPS_ID, g.MUNICIPIO, g.PROVINCIA, g.PAIS FROM LOCALIDAD_GPS g
    WHERE g.MUNICIPIO = sp_con_LOCALIDA_GPS_MUNICIPIO_PROVMUNPAIS.municipio
      AND g.PROVINCIA = sp_con_LOCALIDA_GPS_MUNICIPIO_PROVMUNPAIS.provincia
      AND g.PAIS = sp_con_LOCALIDA_GPS_MUNICIPIO_PROVMUNPAIS.pais
$$;

-- La version pedida de un tipo de app, o la mas reciente cuando no se pide ninguna.
CREATE FUNCTION sp_con_VERSIONAMIENTO(ever_tipo integer, ever_version varchar DEFAULT '')
RETURNS TABLE (EVER_TIPO integer, EVER_VERSION varchar, EVER_NOMBRE varchar, EVER_URL varchar, EVER_FECHA timestamp)
LANGUAGE sql AS $$
    SELECT e.EVER_TIPO, e.EVER_VERSION, e.EVER_NOMBRE, e.EVER_URL, e.EVER_FECHA FROM VERSIONAMIENTO e
    WHERE e.EVER_TIPO = sp_con_VERSIONAMIENTO.ever_tipo
      AND (sp_con_VERSIONAMIENTO.ever_version = '' OR e.EVER_VERSION = sp_con_VERSIONAMIENTO.ever_version)
    ORDER BY e.EVER_FECHA DESC
$$;

-- El mensaje vigente de un tipo de app para un usuario: el suyo antes que el de todos.
CREATE FUNCTION sp_con_MENSAJE_VISTO(usr_neg_cln_mns_id integer, ever_tipo integer)
RETURNS TABLE (MENSAJE_ID integer, MENSAJE_TEXT varchar, EVER_TIPO integer, USR_NEG_CLN_MNS_ID integer,
               MENSAJE_VISIBLE boolean, MENSAJE_IMAGEN bytea)
LANGUAGE sql AS $$
    SELECT m.MENSAJE_ID, m.MENSAJE_TEXT, m.EVER_TIPO, m.USR_NEG_CLN_MNS_ID, m.MENSAJE_VISIBLE, m.MENSAJE_IMAGEN
    FROM MENSAJES m
    WHERE m.EVER_TIPO = sp_con_MENSAJE_VISTO.ever_tipo
      AND m.USR_NEG_CLN_MNS_ID IN (0, sp_con_MENSAJE_VISTO.usr_neg_cln_mns_id)
      AND localtimestamp BETWEEN m.FECHA_INICIO AND m.FECHA_FINAL
    ORDER BY m.USR_NEG_CLN_MNS_ID DESC, m.MENSAJE_ID DESC
$$;
