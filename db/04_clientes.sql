-- Clientes: registro (e intentos de registro), acceso y verificacion, consultas, perfil,
-- direcciones y filtro de region. Las direcciones de un cliente (varias) van en
-- DIRECCION (DIR_CLNT_ID); CLIENTES.DIRECCION_ID es la principal, la del registro.

CREATE TABLE CLIENTES
(
    CLIENTE_ID      serial PRIMARY KEY,
    NOMBRE_CLNT     varchar(200) NOT NULL DEFAULT '',
    TELEFONO_FIJO   varchar(50)  NOT NULL DEFAULT '',
    TELEFONO_MOV    varchar(50)  NOT NULL DEFAULT '',
    EMAIL           varchar(200) NOT NULL DEFAULT '',
    WHATSAPP        varchar(50)  NOT NULL DEFAULT '',
    CLNT_VALIDADO   boolean NOT NULL DEFAULT false,
    CLNT_VERIFICADO boolean NOT NULL DEFAULT false,
    CLNT_IMAGE      bytea,
    CLNT_PASS       varchar(200) NOT NULL DEFAULT '',
    CODIGO_VALIDAR  integer,                             -- codigo de verificacion enviado al cliente
    DIRECCION_ID    integer REFERENCES DIRECCION         -- direccion principal
);

-- Intentos de registro por numero movil.
CREATE TABLE INTENTOS_REGISTRO
(
    INT_REG_ID        serial PRIMARY KEY,
    INT_REG_NUM_MOVIL varchar(50) NOT NULL UNIQUE,
    INT_REG_CANT      integer NOT NULL DEFAULT 0
);

-- Tipos del filtro de region con que el cliente ve negocios y productos.
CREATE TABLE TIPO_FILTRO_REGION
(
    TIPO_FLITRO_ID     integer PRIMARY KEY,
    TIPO_FLITRO_NOMBRE varchar(50) NOT NULL
);

INSERT INTO TIPO_FILTRO_REGION VALUES (1, 'Pais'), (2, 'Provincia');

-- El filtro de region de cada cliente (uno por cliente).
CREATE TABLE CLIENTE_FILTRO_REGION
(
    CLNT_ID        integer PRIMARY KEY REFERENCES CLIENTES,
    TIPO_FLITRO_ID integer NOT NULL REFERENCES TIPO_FILTRO_REGION,
    PAIS_ID        integer NOT NULL DEFAULT 0,
    PROV_ID        integer NOT NULL DEFAULT 0
);

-- Registra al cliente y su direccion; los lugares llegan por nombre (ids 0) o por id.
CREATE FUNCTION sp_add_CLIENTES(nombre_clnt varchar DEFAULT '', telefono_fijo varchar DEFAULT '',
    clnt_validado boolean DEFAULT false, direccion_id integer DEFAULT 0, telefono_mov varchar DEFAULT '',
    email varchar DEFAULT '', whatsapp varchar DEFAULT '', pais_id_ex integer DEFAULT 0,
    mun_id_ex integer DEFAULT 0, prov_id_ex integer DEFAULT 0, calle_ex varchar DEFAULT NULL,
    calle_1_ex varchar DEFAULT NULL, calle_2_ex varchar DEFAULT NULL, numero_ex varchar DEFAULT NULL,
    apto_num_ex varchar DEFAULT NULL, dir_lat_ext numeric DEFAULT 0, dir_long_ex numeric DEFAULT 0,
    clnt_image bytea DEFAULT NULL, clnt_pass varchar DEFAULT '', prov_nombre_ex varchar DEFAULT '',
    mun_nombre_ex varchar DEFAULT '', pais_nomb_ex varchar DEFAULT '',
    OUT cliente_id integer, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO CLIENTES AS c (NOMBRE_CLNT, TELEFONO_FIJO, TELEFONO_MOV, EMAIL, WHATSAPP, CLNT_VALIDADO, CLNT_IMAGE, CLNT_PASS)
    VALUES (COALESCE(sp_add_CLIENTES.nombre_clnt, ''), COALESCE(sp_add_CLIENTES.telefono_fijo, ''),
            COALESCE(sp_add_CLIENTES.telefono_mov, ''), COALESCE(sp_add_CLIENTES.email, ''),
            COALESCE(sp_add_CLIENTES.whatsapp, ''), COALESCE(sp_add_CLIENTES.clnt_validado, false),
            sp_add_CLIENTES.clnt_image, COALESCE(sp_add_CLIENTES.clnt_pass, ''))
    RETURNING c.CLIENTE_ID INTO sp_add_CLIENTES.cliente_id;
    UPDATE CLIENTES c SET DIRECCION_ID = fn_agrega_direccion(sp_add_CLIENTES.cliente_id, NULL, NULL,
            sp_add_CLIENTES.pais_id_ex, sp_add_CLIENTES.prov_id_ex, sp_add_CLIENTES.mun_id_ex,
            sp_add_CLIENTES.pais_nomb_ex, sp_add_CLIENTES.prov_nombre_ex, sp_add_CLIENTES.mun_nombre_ex,
            sp_add_CLIENTES.calle_ex, sp_add_CLIENTES.calle_1_ex, sp_add_CLIENTES.calle_2_ex,
            sp_add_CLIENTES.numero_ex, sp_add_CLIENTES.apto_num_ex, sp_add_CLIENTES.dir_lat_ext, sp_add_CLIENTES.dir_long_ex)
    WHERE c.CLIENTE_ID = sp_add_CLIENTES.cliente_id;
    err := 0;
END $$;

-- Cuenta un intento de registro del numero movil.
CREATE FUNCTION sp_add_INTENTOS_REGISTRO(intentos_movil varchar, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO INTENTOS_REGISTRO AS i (INT_REG_NUM_MOVIL, INT_REG_CANT) VALUES (sp_add_INTENTOS_REGISTRO.intentos_movil, 1)
    ON CONFLICT (INT_REG_NUM_MOVIL) DO UPDATE SET INT_REG_CANT = i.INT_REG_CANT + 1;
    SELECT 0
$$;

-- El cliente de ese correo y esa clave, con el codigo de verificacion y su lugar.
CREATE FUNCTION sp_con_CLIENTES_LOGIN(email varchar, clnt_pass varchar)
RETURNS TABLE (CLIENTE_ID integer, CODIGO_VALIDAR integer, PAIS_ID integer, PROV_ID integer, CLNT_VERIFICADO boolean)
LANGUAGE sql AS $$
    SELECT c.CLIENTE_ID, c.CODIGO_VALIDAR, COALESCE(d.PAIS_ID, 0), COALESCE(d.PROV_ID, 0), c.CLNT_VERIFICADO
    FROM CLIENTES c LEFT JOIN DIRECCION d ON d.DIRECCION_ID = c.DIRECCION_ID
    WHERE sp_con_CLIENTES_LOGIN.email <> '' AND c.EMAIL = sp_con_CLIENTES_LOGIN.email
      AND c.CLNT_PASS = sp_con_CLIENTES_LOGIN.clnt_pass
$$;

CREATE FUNCTION sp_udp_CLIENTE_COD_VER(cliente_id integer, codigo_validar integer, OUT err integer)
LANGUAGE sql AS $$
    UPDATE CLIENTES c SET CODIGO_VALIDAR = sp_udp_CLIENTE_COD_VER.codigo_validar
    WHERE c.CLIENTE_ID = sp_udp_CLIENTE_COD_VER.cliente_id;
    SELECT 0
$$;

CREATE FUNCTION sp_UPD_CLIENTES_VERIFICADO(cliente_id integer, clnt_verificado boolean, OUT err integer)
LANGUAGE sql AS $$
    UPDATE CLIENTES c SET CLNT_VERIFICADO = sp_UPD_CLIENTES_VERIFICADO.clnt_verificado
    WHERE c.CLIENTE_ID = sp_UPD_CLIENTES_VERIFICADO.cliente_id;
    SELECT 0
$$;

-- El cliente de ese correo o de ese movil (para recuperar la clave).
CREATE FUNCTION sp_con_CLIENTE_PASS(email varchar DEFAULT '', telefono_mov varchar DEFAULT '')
RETURNS TABLE (CLIENTE_ID integer, CLNT_PASS varchar, EMAIL varchar, NOMBRE_CLNT varchar, TELEFONO_MOV varchar)
LANGUAGE sql AS $$
    SELECT c.CLIENTE_ID, c.CLNT_PASS, c.EMAIL, c.NOMBRE_CLNT, c.TELEFONO_MOV FROM CLIENTES c
    WHERE (sp_con_CLIENTE_PASS.email <> '' AND c.EMAIL = sp_con_CLIENTE_PASS.email)
       OR (sp_con_CLIENTE_PASS.telefono_mov <> '' AND c.TELEFONO_MOV = sp_con_CLIENTE_PASS.telefono_mov)
    ORDER BY c.CLIENTE_ID
$$;

-- Un cliente por id, correo o movil, con su direccion principal y los nombres de sus lugares.
CREATE FUNCTION sp_con_CLIENTES(cliente_id integer DEFAULT 0, email varchar DEFAULT '', telefono_mov varchar DEFAULT '')
RETURNS TABLE (CLIENTE_ID integer, NOMBRE_CLNT varchar, TELEFONO_MOV varchar, TELEFONO_FIJO varchar,
               CLNT_VALIDADO boolean, EMAIL varchar, WHATSAPP varchar, CLNT_VERIFICADO boolean, CLNT_PASS varchar,
               CLNT_IMAGE bytea, DIRECCION_ID integer, CALLE varchar, CALLE_1 varchar, CALLE_2 varchar,
               NUMERO varchar, APTO_NUM varchar, DIR_LAT numeric, DIR_LONG numeric, PAIS_ID integer,
               PAIS_NOMB varchar, PROV_ID integer, PROVINCIA_NOMBR varchar, MUN_ID integer, MUNICIPIO_NOMBRE varchar)
LANGUAGE sql AS $$
    SELECT c.CLIENTE_ID, c.NOMBRE_CLNT, c.TELEFONO_MOV, c.TELEFONO_FIJO, c.CLNT_VALIDADO, c.EMAIL, c.WHATSAPP,
           c.CLNT_VERIFICADO, c.CLNT_PASS, c.CLNT_IMAGE, COALESCE(c.DIRECCION_ID, 0), d.CALLE, d.CALLE_1, d.CALLE_2,
           d.NUMERO, d.APTO_NUM, COALESCE(d.DIR_LAT, 0), COALESCE(d.DIR_LONG, 0), COALESCE(d.PAIS_ID, 0),
           p.PAIS_NOMBRE, COALESCE(d.PROV_ID, 0), v.PROV_NOMBRE, COALESCE(d.MUN_ID, 0), m.MUN_NOMBRE
    FROM CLIENTES c
    LEFT JOIN DIRECCION d ON d.DIRECCION_ID = c.DIRECCION_ID
    LEFT JOIN PAIS p ON p.PAIS_ID = d.PAIS_ID
    LEFT JOIN PROVINCIAS v ON v.PROV_ID = d.PROV_ID
    LEFT JOIN MUNICIPIOS m ON m.MUN_ID = d.MUN_ID
    WHERE (COALESCE(sp_con_CLIENTES.cliente_id, 0) = 0 OR c.CLIENTE_ID = sp_con_CLIENTES.cliente_id)
      AND (COALESCE(sp_con_CLIENTES.email, '') = '' OR c.EMAIL = sp_con_CLIENTES.email)
      AND (COALESCE(sp_con_CLIENTES.telefono_mov, '') = '' OR c.TELEFONO_MOV = sp_con_CLIENTES.telefono_mov)
    ORDER BY c.CLIENTE_ID
$$;

-- Actualiza el perfil y la direccion principal (o la DIRECCION_ID enviada). Un valor no enviado
-- (NULL) o un id 0 deja el guardado.
CREATE FUNCTION sp_udp_CLIENTES(cliente_id integer, nombre_clnt varchar DEFAULT NULL, telefono_fijo varchar DEFAULT NULL,
    clnt_validado boolean DEFAULT NULL, direccion_id integer DEFAULT 0, telefono_mov varchar DEFAULT NULL,
    whatsapp varchar DEFAULT NULL, clnt_image bytea DEFAULT NULL, pais_id_ex integer DEFAULT 0,
    mun_id_ex integer DEFAULT 0, prov_id_ex integer DEFAULT 0, calle_ex varchar DEFAULT NULL,
    calle_1_ex varchar DEFAULT NULL, calle_2_ex varchar DEFAULT NULL, numero_ex varchar DEFAULT NULL,
    apto_num_ex varchar DEFAULT NULL, dir_lat_ex numeric DEFAULT NULL, dir_long_ex numeric DEFAULT NULL,
    clnt_pass varchar DEFAULT NULL, OUT err_ex integer)
LANGUAGE sql AS $$
    UPDATE CLIENTES c SET
        NOMBRE_CLNT = COALESCE(sp_udp_CLIENTES.nombre_clnt, c.NOMBRE_CLNT),
        TELEFONO_FIJO = COALESCE(sp_udp_CLIENTES.telefono_fijo, c.TELEFONO_FIJO),
        CLNT_VALIDADO = COALESCE(sp_udp_CLIENTES.clnt_validado, c.CLNT_VALIDADO),
        TELEFONO_MOV = COALESCE(sp_udp_CLIENTES.telefono_mov, c.TELEFONO_MOV),
        WHATSAPP = COALESCE(sp_udp_CLIENTES.whatsapp, c.WHATSAPP),
        CLNT_IMAGE = COALESCE(sp_udp_CLIENTES.clnt_image, c.CLNT_IMAGE),
        CLNT_PASS = COALESCE(sp_udp_CLIENTES.clnt_pass, c.CLNT_PASS)
    WHERE c.CLIENTE_ID = sp_udp_CLIENTES.cliente_id;
    SELECT fn_cambia_direccion(d.DIRECCION_ID, sp_udp_CLIENTES.pais_id_ex, sp_udp_CLIENTES.prov_id_ex,
        sp_udp_CLIENTES.mun_id_ex, NULL, NULL, NULL, sp_udp_CLIENTES.calle_ex, sp_udp_CLIENTES.calle_1_ex,
        sp_udp_CLIENTES.calle_2_ex, sp_udp_CLIENTES.numero_ex, sp_udp_CLIENTES.apto_num_ex,
        sp_udp_CLIENTES.dir_lat_ex, sp_udp_CLIENTES.dir_long_ex)
    FROM DIRECCION d
    WHERE d.DIR_CLNT_ID = sp_udp_CLIENTES.cliente_id
      AND d.DIRECCION_ID = COALESCE(NULLIF(sp_udp_CLIENTES.direccion_id, 0),
                                    (SELECT c.DIRECCION_ID FROM CLIENTES c WHERE c.CLIENTE_ID = sp_udp_CLIENTES.cliente_id));
    SELECT 0
$$;

-- Otra direccion del cliente; los lugares llegan por nombre (ids 0) o por id.
CREATE FUNCTION sp_add_DIRECCION(pais_id integer DEFAULT 0, prov_id integer DEFAULT 0, mun_id integer DEFAULT 0,
    calle varchar DEFAULT NULL, calle_1 varchar DEFAULT NULL, calle_2 varchar DEFAULT NULL, numero varchar DEFAULT NULL,
    apto_num varchar DEFAULT NULL, dir_lat numeric DEFAULT 0, dir_long numeric DEFAULT 0, dir_clnt_id integer DEFAULT 0,
    prov_nombre varchar DEFAULT '', mun_nombre varchar DEFAULT '', pais_nomb varchar DEFAULT '', OUT err integer)
LANGUAGE sql AS $$
    SELECT fn_agrega_direccion(sp_add_DIRECCION.dir_clnt_id, NULL, NULL, sp_add_DIRECCION.pais_id,
        sp_add_DIRECCION.prov_id, sp_add_DIRECCION.mun_id, sp_add_DIRECCION.pais_nomb, sp_add_DIRECCION.prov_nombre,
        sp_add_DIRECCION.mun_nombre, sp_add_DIRECCION.calle, sp_add_DIRECCION.calle_1, sp_add_DIRECCION.calle_2,
        sp_add_DIRECCION.numero, sp_add_DIRECCION.apto_num, sp_add_DIRECCION.dir_lat, sp_add_DIRECCION.dir_long);
    SELECT 0
$$;

-- Cambia una direccion del cliente por su DIRECCION_ID; un id de lugar 0 deja el guardado.
CREATE FUNCTION sp_udp_DIRECCION(direccion_id integer, pais_id integer DEFAULT 0, prov_id integer DEFAULT 0,
    mun_id integer DEFAULT 0, calle varchar DEFAULT NULL, calle_1 varchar DEFAULT NULL, calle_2 varchar DEFAULT NULL,
    numero varchar DEFAULT NULL, apto_num varchar DEFAULT NULL, dir_lat numeric DEFAULT NULL,
    dir_long numeric DEFAULT NULL, dir_clnt_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    SELECT fn_cambia_direccion(d.DIRECCION_ID, sp_udp_DIRECCION.pais_id, sp_udp_DIRECCION.prov_id,
        sp_udp_DIRECCION.mun_id, NULL, NULL, NULL, sp_udp_DIRECCION.calle, sp_udp_DIRECCION.calle_1,
        sp_udp_DIRECCION.calle_2, sp_udp_DIRECCION.numero, sp_udp_DIRECCION.apto_num,
        sp_udp_DIRECCION.dir_lat, sp_udp_DIRECCION.dir_long)
    FROM DIRECCION d
    WHERE d.DIRECCION_ID = sp_udp_DIRECCION.direccion_id
      AND (COALESCE(sp_udp_DIRECCION.dir_clnt_id, 0) = 0 OR d.DIR_CLNT_ID = sp_udp_DIRECCION.dir_clnt_id);
    SELECT 0
$$;

-- Las direcciones de un cliente con los nombres de sus lugares.
CREATE FUNCTION sp_con_DIRECCION(dir_clnt_id integer DEFAULT 0)
RETURNS TABLE (DIRECCION_ID integer, DIR_CLNT_ID integer, NOMBRE_CLNT varchar, TELEFONO_MOV varchar,
               TELEFONO_FIJO varchar, CALLE varchar, CALLE_1 varchar, CALLE_2 varchar, NUMERO varchar,
               APTO_NUM varchar, DIR_LAT numeric, DIR_LONG numeric, PAIS_ID integer, PAIS_NOMB varchar,
               PROV_ID integer, PROV_NOMBRE varchar, MUN_ID integer, MUNICIPIO_NOMBRE varchar)
LANGUAGE sql AS $$
    SELECT d.DIRECCION_ID, d.DIR_CLNT_ID, c.NOMBRE_CLNT, c.TELEFONO_MOV, c.TELEFONO_FIJO, d.CALLE, d.CALLE_1,
           d.CALLE_2, d.NUMERO, d.APTO_NUM, d.DIR_LAT, d.DIR_LONG, COALESCE(d.PAIS_ID, 0), p.PAIS_NOMBRE,
           COALESCE(d.PROV_ID, 0), v.PROV_NOMBRE, COALESCE(d.MUN_ID, 0), m.MUN_NOMBRE
    FROM DIRECCION d
    JOIN CLIENTES c ON c.CLIENTE_ID = d.DIR_CLNT_ID
    LEFT JOIN PAIS p ON p.PAIS_ID = d.PAIS_ID
    LEFT JOIN PROVINCIAS v ON v.PROV_ID = d.PROV_ID
    LEFT JOIN MUNICIPIOS m ON m.MUN_ID = d.MUN_ID
    WHERE COALESCE(sp_con_DIRECCION.dir_clnt_id, 0) = 0 OR d.DIR_CLNT_ID = sp_con_DIRECCION.dir_clnt_id
    ORDER BY d.DIRECCION_ID
$$;

-- Guarda (o cambia) el filtro de region del cliente.
CREATE FUNCTION sp_udp_CLIENTE_FILTRO_REGION(clnt_id integer, tipo_flitro_id integer, pais_id integer DEFAULT 0,
    prov_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO CLIENTE_FILTRO_REGION AS f (CLNT_ID, TIPO_FLITRO_ID, PAIS_ID, PROV_ID)
    VALUES (sp_udp_CLIENTE_FILTRO_REGION.clnt_id, sp_udp_CLIENTE_FILTRO_REGION.tipo_flitro_id,
            COALESCE(sp_udp_CLIENTE_FILTRO_REGION.pais_id, 0), COALESCE(sp_udp_CLIENTE_FILTRO_REGION.prov_id, 0))
    ON CONFLICT (CLNT_ID) DO UPDATE SET TIPO_FLITRO_ID = EXCLUDED.TIPO_FLITRO_ID, PAIS_ID = EXCLUDED.PAIS_ID,
                                        PROV_ID = EXCLUDED.PROV_ID;
    SELECT 0
$$;

CREATE FUNCTION sp_con_CLIENTE_FILTRO_REGION(clnt_id integer)
RETURNS TABLE (CLNT_ID integer, TIPO_FLITRO_ID integer, TIPO_FLITRO_NOMBRE varchar, PAIS_ID integer, PROV_ID integer)
LANGUAGE sql AS $$
    SELECT f.CLNT_ID, f.TIPO_FLITRO_ID, t.TIPO_FLITRO_NOMBRE, f.PAIS_ID, f.PROV_ID
    FROM CLIENTE_FILTRO_REGION f JOIN TIPO_FILTRO_REGION t ON t.TIPO_FLITRO_ID = f.TIPO_FLITRO_ID
    WHERE f.CLNT_ID = sp_con_CLIENTE_FILTRO_REGION.clnt_id
$$;
