-- Mensajeros: registro y cambios, login y codigo de verificacion, consultas, posicion, estado,
-- negocio y rating. La direccion del mensajero va en DIRECCION
-- (DIR_MENSJ_ID); el negocio para el que trabaja es NEGOCIOS.NEGOCIO_ID (0: ninguno).

CREATE TABLE MENSAJERO_ESTADO
(
    MENSAJERO_ESTADO_ID serial PRIMARY KEY,
    MENS_ESTADO_NOMB    varchar(100) NOT NULL
);

CREATE TABLE TIPO_VEHICULO
(
    TIPO_VEHICULO_ID serial PRIMARY KEY,
    TIP_VEH_NOMBRE   varchar(100) NOT NULL,
    TIP_VEH_DESC     varchar(200)
);

CREATE TABLE MENSAJERO
(
    MENSAJERO_ID        serial PRIMARY KEY,
    MENSAJERO_NOMBRE    varchar(200),
    NUMERO_CONTRIB      varchar(50),
    NUM_CELL            varchar(50),
    MENSAJERO_FOTO      bytea,
    MENSAJERO_ESTADO_ID integer NOT NULL DEFAULT 0,
    TIPO_VEHICULO_ID    integer NOT NULL DEFAULT 0,
    MUNICIPIO_ID        integer NOT NULL DEFAULT 0,
    MENSAJERO_EMAIL     varchar(200),
    MENSAJERO_PASS      varchar(100),
    CODIGO_VALIDAR      integer,
    MENSAJERO_RATING    numeric(10, 4) NOT NULL DEFAULT 0,
    MENSAJERO_NEG_ID    integer NOT NULL DEFAULT 0,
    -- ultima posicion informada y el otro negocio al que sirve en ese momento (0: ninguno)
    MENS_POS_LAT        numeric(18, 8) NOT NULL DEFAULT 0,
    MENS_POS_LONG       numeric(18, 8) NOT NULL DEFAULT 0,
    MENS_NEG_ID_EXT     integer NOT NULL DEFAULT 0
);

INSERT INTO MENSAJERO_ESTADO (MENS_ESTADO_NOMB) VALUES ('ACTIVO'), ('INACTIVO'), ('OCUPADO');
INSERT INTO TIPO_VEHICULO (TIP_VEH_NOMBRE, TIP_VEH_DESC) VALUES
    ('BICICLETA', 'Bicicleta o triciclo'), ('MOTO', 'Motocicleta o ciclomotor'),
    ('AUTO', 'Automovil'), ('A PIE', 'Entrega caminando');

-- Lo que leen las consultas de mensajeros: sus datos, estado, vehiculo, direccion con sus lugares
-- y posicion.
CREATE VIEW V_MENSAJERO AS
SELECT m.MENSAJERO_ID, m.MENSAJERO_NOMBRE, m.NUMERO_CONTRIB, m.NUM_CELL, m.MENSAJERO_FOTO,
       m.MENSAJERO_ESTADO_ID, m.TIPO_VEHICULO_ID, m.MUNICIPIO_ID, m.MENSAJERO_EMAIL, m.MENSAJERO_PASS,
       m.CODIGO_VALIDAR, m.MENSAJERO_RATING, m.MENSAJERO_NEG_ID,
       e.MENS_ESTADO_NOMB, t.TIP_VEH_NOMBRE,
       coalesce(d.DIRECCION_ID, 0) AS DIRECCION_ID, coalesce(d.PAIS_ID, 0) AS PAIS_ID,
       coalesce(d.PROV_ID, 0) AS PROV_ID, coalesce(d.MUN_ID, 0) AS MUN_ID,
       d.CALLE, d.CALLE_1, d.CALLE_2, d.NUMERO, d.APTO_NUM,
       coalesce(d.DIR_LAT, 0)::numeric(18, 8) AS DIR_LAT, coalesce(d.DIR_LONG, 0)::numeric(18, 8) AS DIR_LONG,
       pa.PAIS_NOMBRE AS PAIS_NOMB, pr.PROV_NOMBRE, pr.PROV_NOMBRE AS PROVINCIA_NOMBR,
       mu.MUN_NOMBRE, mu.MUN_NOMBRE AS MUNICIPIO_NOMBRE,
       m.MENS_POS_LAT, m.MENS_POS_LONG, m.MENS_NEG_ID_EXT
FROM MENSAJERO m
LEFT JOIN MENSAJERO_ESTADO e ON e.MENSAJERO_ESTADO_ID = m.MENSAJERO_ESTADO_ID
LEFT JOIN TIPO_VEHICULO t ON t.TIPO_VEHICULO_ID = m.TIPO_VEHICULO_ID
LEFT JOIN DIRECCION d ON d.DIR_MENSJ_ID = m.MENSAJERO_ID
LEFT JOIN PAIS pa ON pa.PAIS_ID = d.PAIS_ID
LEFT JOIN PROVINCIAS pr ON pr.PROV_ID = d.PROV_ID
LEFT JOIN MUNICIPIOS mu ON mu.MUN_ID = d.MUN_ID;

-- Registra un mensajero y su direccion; ERR 1 si el email ya es de otro mensajero. El DIRECCION_ID
-- que llega no se usa aqui ni en sp_udp_MENSAJERO: la del mensajero es la de DIR_MENSJ_ID.
CREATE FUNCTION sp_add_MENSAJERO(mensajero_nombre varchar DEFAULT NULL, numero_contrib varchar DEFAULT NULL,
    num_cell varchar DEFAULT NULL, mensajero_foto bytea DEFAULT NULL, mensajero_estado_id integer DEFAULT 0,
    tipo_vehiculo_id integer DEFAULT 0, direccion_id integer DEFAULT 0, municipio_id integer DEFAULT 0,
    email varchar DEFAULT NULL, mensajero_pass varchar DEFAULT NULL,
    pais_id_ex integer DEFAULT 0, mun_id_ex integer DEFAULT 0, prov_id_ex integer DEFAULT 0,
    calle_ex varchar DEFAULT NULL, calle_1_ex varchar DEFAULT NULL, calle_2_ex varchar DEFAULT NULL,
    numero_ex varchar DEFAULT NULL, apto_num_ex varchar DEFAULT NULL,
    dir_lat_ext numeric DEFAULT 0, dir_long_ex numeric DEFAULT 0,
    pais_nomb_ex varchar DEFAULT NULL, prov_nombre_ex varchar DEFAULT NULL, mun_nombre_ex varchar DEFAULT NULL,
    OUT mensajero_id integer, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM MENSAJERO m WHERE lower(m.MENSAJERO_EMAIL) = lower(sp_add_MENSAJERO.email)) THEN
        mensajero_id := 0;
        err := 1;
        RETURN;
    END IF;
    INSERT INTO MENSAJERO AS m (MENSAJERO_NOMBRE, NUMERO_CONTRIB, NUM_CELL, MENSAJERO_FOTO, MENSAJERO_ESTADO_ID,
        TIPO_VEHICULO_ID, MUNICIPIO_ID, MENSAJERO_EMAIL, MENSAJERO_PASS)
    VALUES (sp_add_MENSAJERO.mensajero_nombre, sp_add_MENSAJERO.numero_contrib, sp_add_MENSAJERO.num_cell,
        sp_add_MENSAJERO.mensajero_foto, coalesce(sp_add_MENSAJERO.mensajero_estado_id, 0),
        coalesce(sp_add_MENSAJERO.tipo_vehiculo_id, 0), coalesce(sp_add_MENSAJERO.municipio_id, 0),
        sp_add_MENSAJERO.email, sp_add_MENSAJERO.mensajero_pass)
    RETURNING m.MENSAJERO_ID INTO mensajero_id;
    PERFORM fn_agrega_direccion(NULL, mensajero_id, NULL, pais_id_ex, prov_id_ex, mun_id_ex, pais_nomb_ex,
        prov_nombre_ex, mun_nombre_ex, calle_ex, calle_1_ex, calle_2_ex, numero_ex, apto_num_ex, dir_lat_ext, dir_long_ex);
    err := 0;
END $$;

-- Cambia los datos y la direccion del mensajero; lo que no llega (NULL) queda como estaba.
-- ERR_EX 1 si no existe.
CREATE FUNCTION sp_udp_MENSAJERO(mensajero_id integer, mensajero_nombre varchar DEFAULT NULL,
    numero_contrib varchar DEFAULT NULL, num_cell varchar DEFAULT NULL, mensajero_foto bytea DEFAULT NULL,
    tipo_vehiculo_id integer DEFAULT NULL, direccion_id integer DEFAULT 0, municipio_id integer DEFAULT NULL,
    mensajero_pass varchar DEFAULT NULL,
    pais_id_ex integer DEFAULT 0, mun_id_ex integer DEFAULT 0, prov_id_ex integer DEFAULT 0,
    calle_ex varchar DEFAULT NULL, calle_1_ex varchar DEFAULT NULL, calle_2_ex varchar DEFAULT NULL,
    numero_ex varchar DEFAULT NULL, apto_num_ex varchar DEFAULT NULL,
    dir_lat_ext numeric DEFAULT NULL, dir_long_ex numeric DEFAULT NULL,
    pais_nomb_ex varchar DEFAULT NULL, prov_nombre_ex varchar DEFAULT NULL, mun_nombre_ex varchar DEFAULT NULL,
    OUT err_ex integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE MENSAJERO m SET
        MENSAJERO_NOMBRE = coalesce(sp_udp_MENSAJERO.mensajero_nombre, m.MENSAJERO_NOMBRE),
        NUMERO_CONTRIB = coalesce(sp_udp_MENSAJERO.numero_contrib, m.NUMERO_CONTRIB),
        NUM_CELL = coalesce(sp_udp_MENSAJERO.num_cell, m.NUM_CELL),
        MENSAJERO_FOTO = coalesce(sp_udp_MENSAJERO.mensajero_foto, m.MENSAJERO_FOTO),
        TIPO_VEHICULO_ID = coalesce(sp_udp_MENSAJERO.tipo_vehiculo_id, m.TIPO_VEHICULO_ID),
        MUNICIPIO_ID = coalesce(sp_udp_MENSAJERO.municipio_id, m.MUNICIPIO_ID),
        MENSAJERO_PASS = coalesce(sp_udp_MENSAJERO.mensajero_pass, m.MENSAJERO_PASS)
    WHERE m.MENSAJERO_ID = sp_udp_MENSAJERO.mensajero_id;
    IF NOT FOUND THEN
        err_ex := 1;
        RETURN;
    END IF;
    PERFORM fn_cambia_direccion(d.DIRECCION_ID, pais_id_ex, prov_id_ex, mun_id_ex, pais_nomb_ex, prov_nombre_ex,
        mun_nombre_ex, calle_ex, calle_1_ex, calle_2_ex, numero_ex, apto_num_ex, dir_lat_ext, dir_long_ex)
    FROM DIRECCION d WHERE d.DIR_MENSJ_ID = sp_udp_MENSAJERO.mensajero_id;
    err_ex := 0;
END $$;

-- Login: el mensajero con ese email (sin distinguir mayusculas) y esa contrasena; nada si no.
CREATE FUNCTION sp_con_MENSAJERO_LOGIN(mensajero_email varchar, mensajero_pass varchar)
RETURNS SETOF V_MENSAJERO LANGUAGE sql AS $$
    SELECT v.* FROM V_MENSAJERO v
    WHERE lower(v.MENSAJERO_EMAIL) = lower($1) AND v.MENSAJERO_PASS = $2
$$;

-- Guarda el codigo de verificacion que el login devuelve.
CREATE FUNCTION sp_udp_MENSAJERO_COD_VER(mensajero_id integer, codigo_validar integer, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE MENSAJERO m SET CODIGO_VALIDAR = $2 WHERE m.MENSAJERO_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- El mensajero de un email, para recordarle la contrasena.
CREATE FUNCTION sp_con_MENSSAJEROS_PASS(mensajero_email varchar)
RETURNS SETOF V_MENSAJERO LANGUAGE sql AS $$
    SELECT v.* FROM V_MENSAJERO v WHERE lower(v.MENSAJERO_EMAIL) = lower($1)
$$;

-- Mensajeros por id, por un texto (nombre, email, celular o numero de contribuyente) o por el
-- negocio para el que trabajan; 0 o '' es cualquiera.
CREATE FUNCTION sp_con_MENSAJERO(mensajero_id integer DEFAULT 0, busq varchar DEFAULT '', negocio_id integer DEFAULT 0)
RETURNS SETOF V_MENSAJERO LANGUAGE sql AS $$
    SELECT v.* FROM V_MENSAJERO v
    WHERE ($1 = 0 OR v.MENSAJERO_ID = $1) AND ($3 = 0 OR v.MENSAJERO_NEG_ID = $3)
      AND ($2 = '' OR concat_ws(' ', v.MENSAJERO_NOMBRE, v.MENSAJERO_EMAIL, v.NUM_CELL, v.NUMERO_CONTRIB)
          ILIKE '%' || $2 || '%')
    ORDER BY v.MENSAJERO_ID
$$;

-- Mensajeros en un estado (0: todos).
CREATE FUNCTION sp_con_MENSAJERO_ESTADO(mensajero_estado_id integer DEFAULT 0)
RETURNS SETOF V_MENSAJERO LANGUAGE sql AS $$
    SELECT v.* FROM V_MENSAJERO v WHERE $1 = 0 OR v.MENSAJERO_ESTADO_ID = $1 ORDER BY v.MENSAJERO_ID
$$;

-- Guarda la ultima posicion del mensajero y el otro negocio al que sirve; MENS_NEG_ID (su negocio)
-- no se toca aqui, lo cambia sp_udp_MENSAJERO_NEG_ID. ERR 1 si no existe.
CREATE FUNCTION sp_udp_MENSAJERO_POSITION(mens_id integer, mens_neg_id integer DEFAULT 0,
    mens_neg_id_ext integer DEFAULT 0, mens_pos_lat numeric DEFAULT 0, mens_pos_long numeric DEFAULT 0,
    OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE MENSAJERO m SET MENS_POS_LAT = coalesce($4, 0), MENS_POS_LONG = coalesce($5, 0),
        MENS_NEG_ID_EXT = coalesce($3, 0) WHERE m.MENSAJERO_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Posiciones de los mensajeros de un negocio (el suyo o al que sirven) o de uno (0: todos).
CREATE FUNCTION sp_con_MENSAJERO_POSITION(mensajero_neg_id integer DEFAULT 0, mens_id integer DEFAULT 0)
RETURNS TABLE (MENSAJERO_NOMBRE varchar, NUM_CELL varchar, MENS_POS_LAT numeric, MENS_POS_LONG numeric,
    NEGOCIO_ID integer, NEG_NOMBRE varchar)
LANGUAGE sql AS $$
    SELECT m.MENSAJERO_NOMBRE, m.NUM_CELL, m.MENS_POS_LAT, m.MENS_POS_LONG, m.MENSAJERO_NEG_ID, n.NEG_NOMBRE::varchar
    FROM MENSAJERO m
    LEFT JOIN NEGOCIOS n ON n.NEGOCIO_ID = m.MENSAJERO_NEG_ID
    WHERE ($1 = 0 OR $1 IN (m.MENSAJERO_NEG_ID, m.MENS_NEG_ID_EXT)) AND ($2 = 0 OR m.MENSAJERO_ID = $2)
    ORDER BY m.MENSAJERO_ID
$$;

-- Cambia el estado del mensajero; ERR 1 si no existe.
CREATE FUNCTION sp_upd_MENSAJERO_ESTADO(mensajero_id integer, mensajero_estado_id integer, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE MENSAJERO m SET MENSAJERO_ESTADO_ID = $2 WHERE m.MENSAJERO_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Cambia el negocio para el que trabaja el mensajero; ERR 1 si no existe.
CREATE FUNCTION sp_udp_MENSAJERO_NEG_ID(mensajero_id integer, mensajero_neg_id integer, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE MENSAJERO m SET MENSAJERO_NEG_ID = $2 WHERE m.MENSAJERO_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Cambia el rating del mensajero; ERR 1 si no existe.
CREATE FUNCTION sp_upd_MENSAJERO_RATING(mensajero_id integer, mensajero_rating numeric, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE MENSAJERO m SET MENSAJERO_RATING = $2 WHERE m.MENSAJERO_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Agrega un estado de mensajero y devuelve su id.
CREATE FUNCTION sp_add_MENSAJERO_ESTADO(mens_estado_nomb varchar, OUT mensajero_estado_id integer, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO MENSAJERO_ESTADO (MENS_ESTADO_NOMB) VALUES ($1) RETURNING MENSAJERO_ESTADO_ID, 0
$$;

-- Tipos de vehiculo (0: todos).
CREATE FUNCTION sp_con_TIPO_VEHICULO(tipo_vehiculo_id integer DEFAULT 0)
RETURNS TABLE (TIPO_VEHICULO_ID integer, TIP_VEH_NOMBRE varchar, TIP_VEH_DESC varchar)
LANGUAGE sql AS $$
    SELECT t.TIPO_VEHICULO_ID, t.TIP_VEH_NOMBRE, t.TIP_VEH_DESC FROM TIPO_VEHICULO t
    WHERE $1 = 0 OR t.TIPO_VEHICULO_ID = $1 ORDER BY t.TIPO_VEHICULO_ID
$$;
