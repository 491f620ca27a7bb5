-- Negocios (tiendas): registro, acceso, consultas, regiones y categorias.
-- La direccion de un negocio va en DIRECCION (DIR_NEG_ID), una por negocio.

-- Estados de un negocio: abierto o cerrado (sp_upd_ABRE_CIERRA_NEGOCIO los cambia por horario;
-- ConsultaProductosMenu busca por omision los negocios de estado 1).
CREATE TABLE NEGOCIO_ESTADO
(
    NEG_ESTADO_ID integer PRIMARY KEY,
    ESTADO_NOMBRE varchar(50) NOT NULL
);

-- Categorias de negocio; TIPO_CAT_SERVICIO marca las de servicios (filtro SOLO_SERVICIOS).
CREATE TABLE TIPO_CATEGORIA
(
    TIPO_CAT_ID       integer PRIMARY KEY,
    TIPO_CAT_NOMBRE   varchar(100) NOT NULL,
    TIPO_CAT_DESC     varchar(300) NOT NULL DEFAULT '',
    TIPO_CAT_SERVICIO boolean NOT NULL DEFAULT false
);

CREATE TABLE NEGOCIOS
(
    NEGOCIO_ID                     serial PRIMARY KEY,
    NEG_NOMBRE                     varchar(200) NOT NULL,
    NEG_LOGO                       bytea,
    NEG_POSITION_LONG              numeric(18, 8) NOT NULL DEFAULT 0,
    NEG_POSITION_LAT               numeric(18, 8) NOT NULL DEFAULT 0,
    NEG_DESCRIPCION                varchar(1000) NOT NULL DEFAULT '',
    TIPO_CAT_ID                    integer NOT NULL DEFAULT 0,         -- TIPO_CATEGORIA (0: sin categoria)
    NEG_RATING                     numeric(18, 2) NOT NULL DEFAULT 0,
    NEG_TELEFONO                   varchar(50) NOT NULL DEFAULT '',
    NEG_EMAIL                      varchar(200) NOT NULL DEFAULT '',
    NEG_FB_WAPP                    varchar(200) NOT NULL DEFAULT '',
    NEG_PASSWORD                   varchar(200) NOT NULL DEFAULT '',
    NEG_VER_CODE                   integer NOT NULL DEFAULT 0,
    NEG_ESTADO_ID                  integer NOT NULL DEFAULT 1 REFERENCES NEGOCIO_ESTADO,
    NEG_IMPORTE_ASOCIADO_VANTA     numeric(18, 2) NOT NULL DEFAULT 0,  -- importe asociado a la venta
    NEG_IMPORTE_INICIO_ENVIO       numeric(18, 2) NOT NULL DEFAULT 0,  -- importe inicial del envio
    NEG_IMPORT_INI_KM_SINCOSTO_EXT numeric(18, 2) NOT NULL DEFAULT 0,  -- km iniciales sin costo extra
    TOKEN                          varchar(500) NOT NULL DEFAULT '',
    NEG_FECHA_ALTA                 timestamp NOT NULL DEFAULT now()
);

INSERT INTO NEGOCIO_ESTADO (NEG_ESTADO_ID, ESTADO_NOMBRE) VALUES (1, 'Abierto'), (2, 'Cerrado');

INSERT INTO TIPO_CATEGORIA (TIPO_CAT_ID, TIPO_CAT_NOMBRE, TIPO_CAT_DESC, TIPO_CAT_SERVICIO) VALUES
    (1, 'Restaurante', 'Comidas elaboradas', false),
    (2, 'Cafeteria', 'Cafe, bebidas y meriendas', false),
    (3, 'Dulceria', 'Dulces, panes y reposteria', false),
    (4, 'Mercado', 'Viveres y productos del hogar', false),
    (5, 'Servicios', 'Servicios a domicilio (mensajeria, reparaciones)', true);

-- Un negocio con su estado, categoria y direccion (lugares por id y por nombre), como lo leen
-- las consultas; su tipo de fila es el resultado de las que devuelven el negocio completo.
CREATE VIEW V_NEGOCIOS AS
SELECT n.NEGOCIO_ID, n.NEG_NOMBRE, n.NEG_LOGO, n.NEG_POSITION_LONG, n.NEG_POSITION_LAT, n.NEG_DESCRIPCION,
       n.TIPO_CAT_ID, coalesce(c.TIPO_CAT_NOMBRE, '') AS TIPO_CAT_NOMBRE,
       coalesce(c.TIPO_CAT_SERVICIO, false) AS TIPO_CAT_SERVICIO,
       n.NEG_RATING, n.NEG_TELEFONO, n.NEG_EMAIL, n.NEG_FB_WAPP, n.NEG_PASSWORD, n.NEG_VER_CODE,
       n.NEG_ESTADO_ID, e.ESTADO_NOMBRE,
       n.NEG_IMPORTE_ASOCIADO_VANTA, n.NEG_IMPORTE_INICIO_ENVIO, n.NEG_IMPORT_INI_KM_SINCOSTO_EXT,
       n.TOKEN, n.NEG_FECHA_ALTA,
       d.DIRECCION_ID, d.CALLE, d.CALLE_1, d.CALLE_2, d.NUMERO, d.APTO_NUM,
       coalesce(d.DIR_LAT, 0) AS DIR_LAT, coalesce(d.DIR_LONG, 0) AS DIR_LONG,
       d.PAIS_ID, p.PAIS_NOMBRE AS PAIS_NOMBR, d.PROV_ID, v.PROV_NOMBRE AS PROVINCIA_NOMBR,
       d.MUN_ID, m.MUN_NOMBRE AS MUNICIPIO_NOMBRE
FROM NEGOCIOS n
JOIN NEGOCIO_ESTADO e ON e.NEG_ESTADO_ID = n.NEG_ESTADO_ID
LEFT JOIN TIPO_CATEGORIA c ON c.TIPO_CAT_ID = n.TIPO_CAT_ID
LEFT JOIN DIRECCION d ON d.DIR_NEG_ID = n.NEGOCIO_ID
LEFT JOIN PAIS p ON p.PAIS_ID = d.PAIS_ID
LEFT JOIN PROVINCIAS v ON v.PROV_ID = d.PROV_ID
LEFT JOIN MUNICIPIOS m ON m.MUN_ID = d.MUN_ID;

-- Si el negocio esta en el pais y la provincia dados por id o por nombre (0 o '': cualquiera).
CREATE FUNCTION fn_negocio_en_region(n V_NEGOCIOS, p_pais integer, p_prov integer, p_pais_nomb varchar,
    p_prov_nomb varchar)
RETURNS boolean LANGUAGE sql AS $$
    SELECT (coalesce(p_pais, 0) = 0 OR n.PAIS_ID = p_pais) AND (coalesce(p_prov, 0) = 0 OR n.PROV_ID = p_prov)
       AND (coalesce(p_pais_nomb, '') = '' OR lower(n.PAIS_NOMBR) = lower(p_pais_nomb))
       AND (coalesce(p_prov_nomb, '') = '' OR lower(n.PROVINCIA_NOMBR) = lower(p_prov_nomb))
$$;

-- Registra un negocio y su direccion; los lugares llegan por id o, con ids 0, por nombre.
CREATE FUNCTION sp_add_NEGOCIOS(
    NEG_NOMBRE varchar DEFAULT '', NEG_LOGO bytea DEFAULT NULL,
    NEG_POSITION_LONG numeric DEFAULT 0, NEG_POSITION_LAT numeric DEFAULT 0,
    NEG_DESCRIPCION varchar DEFAULT '', TIPO_CAT_ID integer DEFAULT 0, NEG_RATING numeric DEFAULT 0,
    NEG_TELEFONO varchar DEFAULT '', NEG_EMAIL varchar DEFAULT '', NEG_FB_WAPP varchar DEFAULT '',
    NEG_PASSWORD varchar DEFAULT '', NEG_ESTADO_ID integer DEFAULT 0,
    NEG_IMPORTE_ASOCIADO_VANTA numeric DEFAULT 0, NEG_IMPORTE_INICIO_ENVIO numeric DEFAULT 0,
    NEG_IMPORT_INI_KM_SINCOSTO_EXT numeric DEFAULT 0,
    PAIS_ID_EX integer DEFAULT 0, MUN_ID_EX integer DEFAULT 0, PROV_ID_EX integer DEFAULT 0,
    CALLE_EX varchar DEFAULT '', CALLE_1_EX varchar DEFAULT '', CALLE_2_EX varchar DEFAULT '',
    NUMERO_EX varchar DEFAULT '', APTO_NUM_EX varchar DEFAULT '',
    DIR_LAT_EX numeric DEFAULT 0, DIR_LONG_EX numeric DEFAULT 0,
    PAIS_NOMB_EX varchar DEFAULT '', MUN_NOMBRE_EX varchar DEFAULT '', PROV_NOMBRE_EX varchar DEFAULT '',
    OUT NEGOCIO_ID integer, OUT ERR integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO NEGOCIOS (NEG_NOMBRE, NEG_LOGO, NEG_POSITION_LONG, NEG_POSITION_LAT, NEG_DESCRIPCION,
        TIPO_CAT_ID, NEG_RATING, NEG_TELEFONO, NEG_EMAIL, NEG_FB_WAPP, NEG_PASSWORD, NEG_ESTADO_ID,
        NEG_IMPORTE_ASOCIADO_VANTA, NEG_IMPORTE_INICIO_ENVIO, NEG_IMPORT_INI_KM_SINCOSTO_EXT)
    VALUES (neg_nombre, neg_logo, neg_position_long, neg_position_lat, neg_descripcion,
        tipo_cat_id, neg_rating, neg_telefono, neg_email, neg_fb_wapp, neg_password,
        coalesce(nullif(neg_estado_id, 0), 1),
        neg_importe_asociado_vanta, neg_importe_inicio_envio, neg_import_ini_km_sincosto_ext)
    RETURNING NEGOCIOS.NEGOCIO_ID INTO negocio_id;
    PERFORM fn_agrega_direccion(NULL, NULL, negocio_id, pais_id_ex, prov_id_ex, mun_id_ex, pais_nomb_ex,
        prov_nombre_ex, mun_nombre_ex, calle_ex, calle_1_ex, calle_2_ex, numero_ex, apto_num_ex, dir_lat_ex, dir_long_ex);
    err := 0;
END $$;

-- Actualiza un negocio y su direccion; lo que llega nulo (o no llega) se queda como estaba.
-- ERR_EX 1 si no existe el negocio.
CREATE FUNCTION sp_upd_NEGOCIOS(
    NEGOCIO_ID integer DEFAULT 0,
    NEG_NOMBRE varchar DEFAULT NULL, NEG_LOGO bytea DEFAULT NULL,
    NEG_POSITION_LONG numeric DEFAULT NULL, NEG_POSITION_LAT numeric DEFAULT NULL,
    NEG_DESCRIPCION varchar DEFAULT NULL, TIPO_CAT_ID integer DEFAULT NULL, NEG_RATING numeric DEFAULT NULL,
    NEG_TELEFONO varchar DEFAULT NULL, NEG_EMAIL varchar DEFAULT NULL, NEG_FB_WAPP varchar DEFAULT NULL,
    NEG_PASSWORD varchar DEFAULT NULL,
    NEG_IMPORTE_ASOCIADO_VANTA numeric DEFAULT NULL, NEG_IMPORTE_INICIO_ENVIO numeric DEFAULT NULL,
    NEG_IMPORT_INI_KM_SINCOSTO_EXT numeric DEFAULT NULL,
    PAIS_ID_EX integer DEFAULT 0, MUN_ID_EX integer DEFAULT 0, PROV_ID_EX integer DEFAULT 0,
    CALLE_EX varchar DEFAULT NULL, CALLE_1_EX varchar DEFAULT NULL, CALLE_2_EX varchar DEFAULT NULL,
    NUMERO_EX varchar DEFAULT NULL, APTO_NUM_EX varchar DEFAULT NULL,
    DIR_LAT_EX numeric DEFAULT NULL, DIR_LONG_EX numeric DEFAULT NULL,
    PAIS_NOMB_EX varchar DEFAULT '', MUN_NOMBRE_EX varchar DEFAULT '', PROV_NOMBRE_EX varchar DEFAULT '',
    OUT ERR_EX integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE NEGOCIOS n SET
        NEG_NOMBRE = coalesce(neg_nombre, n.NEG_NOMBRE), NEG_LOGO = coalesce(neg_logo, n.NEG_LOGO),
        NEG_POSITION_LONG = coalesce(neg_position_long, n.NEG_POSITION_LONG),
        NEG_POSITION_LAT = coalesce(neg_position_lat, n.NEG_POSITION_LAT),
        NEG_DESCRIPCION = coalesce(neg_descripcion, n.NEG_DESCRIPCION),
        TIPO_CAT_ID = coalesce(tipo_cat_id, n.TIPO_CAT_ID), NEG_RATING = coalesce(neg_rating, n.NEG_RATING),
        NEG_TELEFONO = coalesce(neg_telefono, n.NEG_TELEFONO), NEG_EMAIL = coalesce(neg_email, n.NEG_EMAIL),
        NEG_FB_WAPP = coalesce(neg_fb_wapp, n.NEG_FB_WAPP), NEG_PASSWORD = coalesce(neg_password, n.NEG_PASSWORD),
        NEG_IMPORTE_ASOCIADO_VANTA = coalesce(neg_importe_asociado_vanta, n.NEG_IMPORTE_ASOCIADO_VANTA),
        NEG_IMPORTE_INICIO_ENVIO = coalesce(neg_importe_inicio_envio, n.NEG_IMPORTE_INICIO_ENVIO),
        NEG_IMPORT_INI_KM_SINCOSTO_EXT = coalesce(neg_import_ini_km_sincosto_ext, n.NEG_IMPORT_INI_KM_SINCOSTO_EXT)
    WHERE n.NEGOCIO_ID = negocio_id;
    IF NOT FOUND THEN
        err_ex := 1;
        RETURN;
    END IF;
    PERFORM fn_cambia_direccion(d.DIRECCION_ID, pais_id_ex, prov_id_ex, mun_id_ex, pais_nomb_ex, prov_nombre_ex,
        mun_nombre_ex, calle_ex, calle_1_ex, calle_2_ex, numero_ex, apto_num_ex, dir_lat_ex, dir_long_ex)
    FROM DIRECCION d WHERE d.DIR_NEG_ID = negocio_id;
    err_ex := 0;
END $$;

-- Acceso: el negocio de ese correo y esa clave; nada si no coinciden.
CREATE FUNCTION sp_con_LOGIN_NEGOCIOS(NEG_PASSWORD varchar DEFAULT '', NEG_EMAIL varchar DEFAULT '')
RETURNS SETOF V_NEGOCIOS LANGUAGE sql AS $$
    SELECT * FROM V_NEGOCIOS v
    WHERE lower(v.NEG_EMAIL) = lower(sp_con_LOGIN_NEGOCIOS.neg_email) AND v.NEG_PASSWORD = sp_con_LOGIN_NEGOCIOS.neg_password
    ORDER BY v.NEGOCIO_ID LIMIT 1;
$$;

CREATE FUNCTION sp_udp_NEGOCIOS_COD_VER(NEGOCIO_ID integer DEFAULT 0, NEG_VER_CODE integer DEFAULT 0, OUT ERR integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE NEGOCIOS n SET NEG_VER_CODE = neg_ver_code WHERE n.NEGOCIO_ID = negocio_id;
    err := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

CREATE FUNCTION sp_con_NEGOCIOS_COD_VER(NEGOCIO_ID integer DEFAULT 0)
RETURNS TABLE (NEG_VER_CODE integer) LANGUAGE sql AS $$
    SELECT n.NEG_VER_CODE FROM NEGOCIOS n WHERE n.NEGOCIO_ID = sp_con_NEGOCIOS_COD_VER.negocio_id;
$$;

-- Recuperar la clave: el negocio de ese correo.
CREATE FUNCTION sp_con_NEGOCIOS_PASS(NEG_EMAIL varchar DEFAULT '')
RETURNS TABLE (NEG_PASSWORD varchar, NEG_NOMBRE varchar) LANGUAGE sql AS $$
    SELECT n.NEG_PASSWORD, n.NEG_NOMBRE FROM NEGOCIOS n
    WHERE lower(n.NEG_EMAIL) = lower(sp_con_NEGOCIOS_PASS.neg_email) ORDER BY n.NEGOCIO_ID LIMIT 1;
$$;

-- Todos los negocios, o por nombre (lo contiene), por municipio o por id; 0 y '' son cualquiera.
CREATE FUNCTION sp_con_NEGOCIOS(NEG_NOMBRE varchar DEFAULT '', NEG_MUNICIPIO integer DEFAULT 0,
    NEGOCIO_ID integer DEFAULT 0)
RETURNS SETOF V_NEGOCIOS LANGUAGE sql AS $$
    SELECT * FROM V_NEGOCIOS v
    WHERE (sp_con_NEGOCIOS.negocio_id = 0 OR v.NEGOCIO_ID = sp_con_NEGOCIOS.negocio_id)
      AND (sp_con_NEGOCIOS.neg_municipio = 0 OR v.MUN_ID = sp_con_NEGOCIOS.neg_municipio)
      AND strpos(lower(v.NEG_NOMBRE), lower(sp_con_NEGOCIOS.neg_nombre)) > 0
    ORDER BY v.NEGOCIO_ID;
$$;

CREATE FUNCTION sp_con_NEGOCIOS_LITE(NEGOCIO_ID integer DEFAULT 0)
RETURNS TABLE (NEG_NOMBRE varchar, NEG_TELEFONO varchar, DIR_LAT numeric, DIR_LONG numeric) LANGUAGE sql AS $$
    SELECT v.NEG_NOMBRE, v.NEG_TELEFONO, v.DIR_LAT, v.DIR_LONG FROM V_NEGOCIOS v
    WHERE v.NEGOCIO_ID = sp_con_NEGOCIOS_LITE.negocio_id;
$$;

-- El estado actual de un negocio.
CREATE FUNCTION sp_con_NEGOCIOS_PALAPINGA(NEGOCIO_ID integer DEFAULT 0)
RETURNS TABLE (NEG_ESTADO_ID integer, ESTADO_NOMBRE varchar) LANGUAGE sql AS $$
    SELECT n.NEG_ESTADO_ID, e.ESTADO_NOMBRE FROM NEGOCIOS n JOIN NEGOCIO_ESTADO e ON e.NEG_ESTADO_ID = n.NEG_ESTADO_ID
    WHERE n.NEGOCIO_ID = sp_con_NEGOCIOS_PALAPINGA.negocio_id;
$$;

-- Negocios de un pais y provincia (por id o por nombre), por nombre del negocio, y solo los de
-- categorias de servicios si SOLO_SERVICIOS; 0 y '' son cualquiera.
CREATE FUNCTION sp_con_NEGOCIOS_PROV_PAIS(PAIS_ID integer DEFAULT 0, PROV_ID integer DEFAULT 0,
    PAIS_NOMB varchar DEFAULT '', PROV_NOMBRE varchar DEFAULT '', NEG_NOMBRE varchar DEFAULT '',
    SOLO_SERVICIOS boolean DEFAULT false)
RETURNS SETOF V_NEGOCIOS LANGUAGE sql AS $$
    SELECT * FROM V_NEGOCIOS v
    WHERE fn_negocio_en_region(v, sp_con_NEGOCIOS_PROV_PAIS.pais_id, sp_con_NEGOCIOS_PROV_PAIS.prov_id,
          sp_con_NEGOCIOS_PROV_PAIS.pais_nomb, sp_con_NEGOCIOS_PROV_PAIS.prov_nombre)
      AND strpos(lower(v.NEG_NOMBRE), lower(sp_con_NEGOCIOS_PROV_PAIS.neg_nombre)) > 0
      AND (NOT sp_con_NEGOCIOS_PROV_PAIS.solo_servicios OR v.TIPO_CAT_SERVICIO)
    ORDER BY v.NEGOCIO_ID;
$$;

-- Lo mismo sin el logo, por provincia (nombre), id o nombre del negocio.
CREATE TYPE T_NEGOCIOS_PROVINCIAS AS (NEGOCIO_ID integer, NEG_NOMBRE varchar, NEG_ESTADO_ID integer,
    ESTADO_NOMBRE varchar, NEG_TELEFONO varchar, PROV_NOMBRE varchar, PAIS_NOMB varchar,
    DIR_LAT numeric, DIR_LONG numeric, NEG_IMPORTE_ASOCIADO_VANTA numeric,
    NEG_IMPORT_INI_KM_SINCOSTO_EXT numeric, NEG_IMPORTE_INICIO_ENVIO numeric, TOKEN varchar);

CREATE FUNCTION sp_con_NEGOCIOS_PROVINCIAS(NEGOCIO_ID integer DEFAULT 0, PROV_NOMBRE varchar DEFAULT '',
    NEGOCIO_NOMBRE varchar DEFAULT '', SOLO_SERVICIOS boolean DEFAULT false)
RETURNS SETOF T_NEGOCIOS_PROVINCIAS LANGUAGE sql AS $$
    SELECT v.NEGOCIO_ID, v.NEG_NOMBRE, v.NEG_ESTADO_ID, v.ESTADO_NOMBRE, v.NEG_TELEFONO, v.PROVINCIA_NOMBR,
           v.PAIS_NOMBR, v.DIR_LAT, v.DIR_LONG, v.NEG_IMPORTE_ASOCIADO_VANTA, v.NEG_IMPORT_INI_KM_SINCOSTO_EXT,
           v.NEG_IMPORTE_INICIO_ENVIO, v.TOKEN
    FROM V_NEGOCIOS v
    WHERE (sp_con_NEGOCIOS_PROVINCIAS.negocio_id = 0 OR v.NEGOCIO_ID = sp_con_NEGOCIOS_PROVINCIAS.negocio_id)
      AND fn_negocio_en_region(v, 0, 0, '', sp_con_NEGOCIOS_PROVINCIAS.prov_nombre)
      AND strpos(lower(v.NEG_NOMBRE), lower(sp_con_NEGOCIOS_PROVINCIAS.negocio_nombre)) > 0
      AND (NOT sp_con_NEGOCIOS_PROVINCIAS.solo_servicios OR v.TIPO_CAT_SERVICIO)
    ORDER BY v.NEGOCIO_ID;
$$;

-- Negocios nuevos (dados de alta en los ultimos 30 dias), los mas recientes primero, de un
-- municipio por nombre ('' cualquiera).
CREATE FUNCTION sp_con_NEGOCIOS_NUEVOS(NEG_MUNICIPIO varchar DEFAULT '')
RETURNS TABLE (NEGOCIO_ID integer, NEG_NOMBRE varchar, NEG_RATING numeric, NEG_TELEFONO varchar,
    NEG_EMAIL varchar, MUNICIPIO_NOMBRE varchar, PROVINCIA_NOMBR varchar, NEG_IMPORTE_ASOCIADO_VANTA numeric,
    ESTADO_NOMBRE varchar) LANGUAGE sql AS $$
    SELECT v.NEGOCIO_ID, v.NEG_NOMBRE, v.NEG_RATING, v.NEG_TELEFONO, v.NEG_EMAIL, v.MUNICIPIO_NOMBRE,
           v.PROVINCIA_NOMBR, v.NEG_IMPORTE_ASOCIADO_VANTA, v.ESTADO_NOMBRE
    FROM V_NEGOCIOS v
    WHERE v.NEG_FECHA_ALTA >= now() - interval '30 days'
      AND (sp_con_NEGOCIOS_NUEVOS.neg_municipio = '' OR lower(v.MUNICIPIO_NOMBRE) = lower(sp_con_NEGOCIOS_NUEVOS.neg_municipio))
    ORDER BY v.NEG_FECHA_ALTA DESC, v.NEGOCIO_ID DESC;
$$;

-- Categorias de negocio: todas, o la de ese id.
CREATE FUNCTION sp_con_TIPO_CATEGORIA(TIPO_CAT_ID integer DEFAULT 0)
RETURNS SETOF TIPO_CATEGORIA LANGUAGE sql AS $$
    SELECT * FROM TIPO_CATEGORIA c
    WHERE sp_con_TIPO_CATEGORIA.tipo_cat_id = 0 OR c.TIPO_CAT_ID = sp_con_TIPO_CATEGORIA.tipo_cat_id
    ORDER BY c.TIPO_CAT_ID;
$$;
