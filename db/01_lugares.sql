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

INSERT INTO PAIS (PAIS_NOMBRE) VALUES ('Cuba');
INSERT INTO PROVINCIAS (PAIS_ID, PROV_NOMBRE) VALUES (1, 'La Habana'), (1, 'Matanzas'), (1, 'Villa Clara');
INSERT INTO MUNICIPIOS (PROV_ID, MUN_NOMBRE) VALUES
    (1, 'Plaza de la Revolucion'), (1, 'Centro Habana'), (1, 'Playa'),
    (2, 'Matanzas'), (2, 'Cardenas'), (3, 'Santa Clara');
