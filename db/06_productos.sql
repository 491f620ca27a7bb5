-- Productos de los negocios: categorias de cada negocio, alta, cambios, estado, borrado, edicion
-- en bloque por XML y consultas. Los productos mas vendidos leen los pedidos (08).

-- Estados de un producto; ConsultaProductosMenu lista por omision los de estado 1.
CREATE TABLE PRODUCTO_ESTADO
(
    PRODUCTO_ESTADO_ID     integer PRIMARY KEY,
    PRODUCTO_ESTADO_NOMBRE varchar(50) NOT NULL
);

INSERT INTO PRODUCTO_ESTADO (PRODUCTO_ESTADO_ID, PRODUCTO_ESTADO_NOMBRE) VALUES (1, 'Disponible'), (2, 'No disponible');

-- Categorias de productos de un negocio (el nombre llega en mayusculas).
CREATE TABLE PRODUCTOS_CATEGORIA
(
    CATEGORIA_ID     serial PRIMARY KEY,
    CATEGORIA_NOMBRE varchar(100) NOT NULL,
    CATEGORIA_NEG_ID integer NOT NULL REFERENCES NEGOCIOS
);

CREATE TABLE PRODUCTOS
(
    PRODUCTO_ID         serial PRIMARY KEY,
    NEGOCIO_ID          integer NOT NULL REFERENCES NEGOCIOS,
    PRODUC_CAT_ID       integer NOT NULL REFERENCES PRODUCTOS_CATEGORIA,
    PRODUCTO_ESTADO_ID  integer NOT NULL REFERENCES PRODUCTO_ESTADO,
    PRODUCTO_NOMBRE     varchar(200) NOT NULL,
    PRODUCTO_IMAG       bytea,
    PRODUCTO_DESC       varchar(1000),
    PVP1                numeric(18, 2) NOT NULL DEFAULT 0,
    PVP2                numeric(18, 2) NOT NULL DEFAULT 0,
    PVP3                numeric(18, 2) NOT NULL DEFAULT 0,
    PVP4                numeric(18, 2) NOT NULL DEFAULT 0,
    PVP5                numeric(18, 2) NOT NULL DEFAULT 0,
    PRODUCTO_FECHA_ALTA timestamp NOT NULL DEFAULT clock_timestamp()   -- orden de sp_con_PRODUCTOS_NUEVOS
);

-- Agrega una categoria al negocio; si el negocio ya la tiene con ese nombre, devuelve su id.
CREATE FUNCTION sp_add_PRODUCTOS_CATEGORIA(categoria_nombre varchar DEFAULT NULL, categoria_neg_id integer DEFAULT 0,
    OUT categoria_id integer, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT c.CATEGORIA_ID INTO categoria_id FROM PRODUCTOS_CATEGORIA c
    WHERE c.CATEGORIA_NEG_ID = sp_add_PRODUCTOS_CATEGORIA.categoria_neg_id
      AND c.CATEGORIA_NOMBRE = sp_add_PRODUCTOS_CATEGORIA.categoria_nombre;
    IF categoria_id IS NULL THEN
        INSERT INTO PRODUCTOS_CATEGORIA AS c (CATEGORIA_NOMBRE, CATEGORIA_NEG_ID)
        VALUES (sp_add_PRODUCTOS_CATEGORIA.categoria_nombre, sp_add_PRODUCTOS_CATEGORIA.categoria_neg_id)
        RETURNING c.CATEGORIA_ID INTO categoria_id;
    END IF;
    err := 0;
END $$;

-- Categorias de un negocio, o una sola (0: todas). SOLO_MONITOR se recibe y no filtra.
CREATE FUNCTION sp_con_PRODUCTOS_CATEGORIA(categoria_neg_id integer DEFAULT 0, categoria_id integer DEFAULT 0,
    solo_monitor boolean DEFAULT false)
RETURNS TABLE(categoria_id integer, categoria_nombre varchar, categoria_neg_id integer)
LANGUAGE sql AS $$
    SELECT c.CATEGORIA_ID, c.CATEGORIA_NOMBRE, c.CATEGORIA_NEG_ID FROM PRODUCTOS_CATEGORIA c
    WHERE ($1 = 0 OR c.CATEGORIA_NEG_ID = $1) AND ($2 = 0 OR c.CATEGORIA_ID = $2)
    ORDER BY c.CATEGORIA_NOMBRE, c.CATEGORIA_ID
$$;

-- Borra una categoria (ERR 1 si no existe); la clave foranea impide borrar una con productos.
CREATE FUNCTION sp_del_PRODUCTOS_CATEGORIA(categoria_id integer DEFAULT 0, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM PRODUCTOS_CATEGORIA c WHERE c.CATEGORIA_ID = sp_del_PRODUCTOS_CATEGORIA.categoria_id;
    err := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- Alta de un producto del negocio en una categoria (PRODUCTO_ID llega y no se usa: la clave es serial).
CREATE FUNCTION sp_add_PRODUCTOS(producto_negocio_id integer DEFAULT 0, produc_cat_id integer DEFAULT 0,
    producto_id integer DEFAULT 0, producto_estado_id integer DEFAULT 1, producto_nombre varchar DEFAULT NULL,
    producto_imag bytea DEFAULT NULL, producto_desc varchar DEFAULT NULL,
    pvp1 numeric DEFAULT 0, pvp2 numeric DEFAULT 0, pvp3 numeric DEFAULT 0, pvp4 numeric DEFAULT 0, pvp5 numeric DEFAULT 0,
    OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO PRODUCTOS (NEGOCIO_ID, PRODUC_CAT_ID, PRODUCTO_ESTADO_ID, PRODUCTO_NOMBRE, PRODUCTO_IMAG, PRODUCTO_DESC,
        PVP1, PVP2, PVP3, PVP4, PVP5)
    VALUES ($1, $2, $4, $5, $6, $7, $8, $9, $10, $11, $12);
    err := 0;
END $$;

-- Reemplaza todos los campos de un producto del negocio (ERR 1 si el negocio no tiene ese producto).
CREATE FUNCTION sp_upd_PRODUCTOS(producto_negocio_id integer DEFAULT 0, produc_cat_id integer DEFAULT 0,
    producto_id integer DEFAULT 0, producto_estado_id integer DEFAULT 1, producto_nombre varchar DEFAULT NULL,
    producto_imag bytea DEFAULT NULL, producto_desc varchar DEFAULT NULL,
    pvp1 numeric DEFAULT 0, pvp2 numeric DEFAULT 0, pvp3 numeric DEFAULT 0, pvp4 numeric DEFAULT 0, pvp5 numeric DEFAULT 0,
    OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE PRODUCTOS p SET PRODUC_CAT_ID = $2, PRODUCTO_ESTADO_ID = $4, PRODUCTO_NOMBRE = $5, PRODUCTO_IMAG = $6,
        PRODUCTO_DESC = $7, PVP1 = $8, PVP2 = $9, PVP3 = $10, PVP4 = $11, PVP5 = $12
    WHERE p.PRODUCTO_ID = $3 AND p.NEGOCIO_ID = $1;
    err := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- Cambia estado, PVP1 y nombre de un producto del negocio.
CREATE FUNCTION sp_upd_PRODUCTOS_ESTADO(producto_negocio_id integer DEFAULT 0, producto_id integer DEFAULT 0,
    producto_estado_id integer DEFAULT 1, pvp1 numeric DEFAULT 0, producto_nombre varchar DEFAULT NULL, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE PRODUCTOS p SET PRODUCTO_ESTADO_ID = $3, PVP1 = $4, PRODUCTO_NOMBRE = $5
    WHERE p.PRODUCTO_ID = $2 AND p.NEGOCIO_ID = $1;
    err := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- Borra un producto del negocio.
CREATE FUNCTION sp_del_PRODUCTOS(producto_negocio_id integer DEFAULT 0, producto_id integer DEFAULT 0, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM PRODUCTOS p WHERE p.PRODUCTO_ID = $2 AND p.NEGOCIO_ID = $1;
    err := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- Edicion en bloque: cada <id> del XML de Complementos.GeneraXmlProductosEdit
-- (<prodts><id><PRODUCTO_ID/><PRODUCTO_ESTADO_ID/><PRODUCTO_NOMBRE/><PVP1/></id>...</prodts>)
-- cambia estado, nombre y PVP1 de su producto. PVP1 puede venir con coma decimal (cultura del cliente).
CREATE FUNCTION sp_upd_PRODUCTOS_XML(productos_xml xml DEFAULT NULL, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE PRODUCTOS p SET PRODUCTO_ESTADO_ID = x.estado, PRODUCTO_NOMBRE = x.nombre,
        PVP1 = replace(x.pvp1, ',', '.')::numeric
    FROM XMLTABLE('/prodts/id' PASSING productos_xml
        COLUMNS id integer PATH 'PRODUCTO_ID', estado integer PATH 'PRODUCTO_ESTADO_ID',
                nombre varchar PATH 'PRODUCTO_NOMBRE', pvp1 varchar PATH 'PVP1') x
    WHERE p.PRODUCTO_ID = x.id;
    err := 0;
END $$;

-- Productos con nombres de categoria y estado; filtros en 0 o '' valen todos, el nombre por
-- contenido sin distinguir mayusculas. SIN_IMAGEN deja la imagen fuera (NULL).
CREATE FUNCTION sp_con_PRODUCTOS(negocio_id integer DEFAULT 0, producto_id integer DEFAULT 0,
    producto_nombre varchar DEFAULT '', produc_cat_id integer DEFAULT 0, sin_imagen boolean DEFAULT true)
RETURNS TABLE(producto_id integer, produc_cat_id integer, categoria_nombre varchar, producto_estado_id integer,
    producto_estado_nombre varchar, producto_nombre varchar, producto_negocio_id integer, negocio_id integer,
    producto_imag bytea, producto_desc varchar, pvp1 numeric, pvp2 numeric, pvp3 numeric, pvp4 numeric, pvp5 numeric)
LANGUAGE sql AS $$
    SELECT p.PRODUCTO_ID, p.PRODUC_CAT_ID, c.CATEGORIA_NOMBRE, p.PRODUCTO_ESTADO_ID, e.PRODUCTO_ESTADO_NOMBRE,
        p.PRODUCTO_NOMBRE, p.NEGOCIO_ID, p.NEGOCIO_ID, CASE WHEN $5 THEN NULL ELSE p.PRODUCTO_IMAG END,
        p.PRODUCTO_DESC, p.PVP1, p.PVP2, p.PVP3, p.PVP4, p.PVP5
    FROM PRODUCTOS p
    JOIN PRODUCTOS_CATEGORIA c ON c.CATEGORIA_ID = p.PRODUC_CAT_ID
    JOIN PRODUCTO_ESTADO e ON e.PRODUCTO_ESTADO_ID = p.PRODUCTO_ESTADO_ID
    WHERE ($1 = 0 OR p.NEGOCIO_ID = $1) AND ($2 = 0 OR p.PRODUCTO_ID = $2) AND ($4 = 0 OR p.PRODUC_CAT_ID = $4)
      AND strpos(upper(p.PRODUCTO_NOMBRE), upper(coalesce($3, ''))) > 0
    ORDER BY c.CATEGORIA_NOMBRE, p.PRODUCTO_NOMBRE, p.PRODUCTO_ID
$$;

-- Menu: productos en el estado pedido de los negocios en el estado pedido (NEGOCIO_ID 0: todos).
-- POSITION se recibe y no filtra.
CREATE FUNCTION sp_con_PRODUCTOS_MENU(negocio_id integer DEFAULT 0, "position" numeric DEFAULT 0,
    producto_estado_id integer DEFAULT 1, neg_estado_id integer DEFAULT 1)
RETURNS TABLE(neg_nombre varchar, producto_nombre varchar, pvp1 numeric, producto_desc varchar)
LANGUAGE sql AS $$
    SELECT n.NEG_NOMBRE, p.PRODUCTO_NOMBRE, p.PVP1, p.PRODUCTO_DESC
    FROM PRODUCTOS p JOIN NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE ($1 = 0 OR p.NEGOCIO_ID = $1) AND p.PRODUCTO_ESTADO_ID = $3 AND n.NEG_ESTADO_ID = $4
    ORDER BY n.NEG_NOMBRE, p.PRODUCTO_NOMBRE, p.PRODUCTO_ID
$$;

-- Busca productos por nombre (contenido, sin distinguir mayusculas) en el pais y la provincia del
-- negocio (su DIRECCION), dados por id o por nombre; 0 o '' valen todos.
CREATE FUNCTION sp_con_PRODUCTOS_BUQUEDA(prov_id integer DEFAULT 0, pais_id integer DEFAULT 0,
    prov_nombre varchar DEFAULT '', pais_nomb varchar DEFAULT '', producto_nombre varchar DEFAULT '')
RETURNS TABLE(producto_id integer, produc_cat_id integer, categoria_nombre varchar, producto_estado_id integer,
    producto_estado_nombre varchar, producto_nombre varchar, producto_negocio_id integer, negocio_id integer,
    neg_nombre varchar, mun_nombre varchar, prov_nombre varchar, neg_logo bytea, producto_desc varchar, pvp1 numeric)
LANGUAGE sql AS $$
    SELECT p.PRODUCTO_ID, p.PRODUC_CAT_ID, c.CATEGORIA_NOMBRE, p.PRODUCTO_ESTADO_ID, e.PRODUCTO_ESTADO_NOMBRE,
        p.PRODUCTO_NOMBRE, p.NEGOCIO_ID, p.NEGOCIO_ID, n.NEG_NOMBRE, n.MUNICIPIO_NOMBRE, n.PROVINCIA_NOMBR, n.NEG_LOGO,
        p.PRODUCTO_DESC, p.PVP1
    FROM PRODUCTOS p
    JOIN PRODUCTOS_CATEGORIA c ON c.CATEGORIA_ID = p.PRODUC_CAT_ID
    JOIN PRODUCTO_ESTADO e ON e.PRODUCTO_ESTADO_ID = p.PRODUCTO_ESTADO_ID
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE fn_negocio_en_region(n, $2, $1, $4, $3)
      AND strpos(upper(p.PRODUCTO_NOMBRE), upper(coalesce($5, ''))) > 0
    ORDER BY p.PRODUCTO_NOMBRE, p.PRODUCTO_ID
$$;

-- Productos de una provincia y pais (por nombre; '' vale todos), los mas nuevos primero, o en
-- orden aleatorio con RANDOM.
CREATE FUNCTION sp_con_PRODUCTOS_NUEVOS("random" boolean DEFAULT false, pais_nomb varchar DEFAULT '',
    prov_nombre varchar DEFAULT '')
RETURNS TABLE(producto_id integer, produc_cat_id integer, categoria_nombre varchar, producto_estado_id integer,
    producto_estado_nombre varchar, producto_nombre varchar, producto_negocio_id integer, negocio_id integer,
    neg_nombre varchar, prov_nombre varchar, producto_desc varchar, pvp1 numeric, producto_imag bytea)
LANGUAGE sql AS $$
    SELECT p.PRODUCTO_ID, p.PRODUC_CAT_ID, c.CATEGORIA_NOMBRE, p.PRODUCTO_ESTADO_ID, e.PRODUCTO_ESTADO_NOMBRE,
        p.PRODUCTO_NOMBRE, p.NEGOCIO_ID, p.NEGOCIO_ID, n.NEG_NOMBRE, n.PROVINCIA_NOMBR, p.PRODUCTO_DESC, p.PVP1,
        p.PRODUCTO_IMAG
    FROM PRODUCTOS p
    JOIN PRODUCTOS_CATEGORIA c ON c.CATEGORIA_ID = p.PRODUC_CAT_ID
    JOIN PRODUCTO_ESTADO e ON e.PRODUCTO_ESTADO_ID = p.PRODUCTO_ESTADO_ID
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE fn_negocio_en_region(n, 0, 0, $2, $3)
    ORDER BY CASE WHEN $1 THEN random() END, p.PRODUCTO_FECHA_ALTA DESC, p.PRODUCTO_ID DESC
$$;
