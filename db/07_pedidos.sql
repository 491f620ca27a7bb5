-- Pedidos: ordenes de pago, pedidos con sus lineas de detalle, estados de pedido,
-- y las funciones de los procedimientos que los agregan y los consultan.
-- Las tablas de aqui las leen tambien las funciones de 08_pedidos_flujo.sql.

-- Estados de un pedido. DatosMensajero.ConsultaMensajeroNegocio toma el 3 como 'entregando'.
CREATE TABLE PEDIDO_ESTADO
(
    PEDIDO_ESTADO_ID integer PRIMARY KEY,
    ESTADO_NOMBRE    varchar(100) NOT NULL
);

INSERT INTO PEDIDO_ESTADO (PEDIDO_ESTADO_ID, ESTADO_NOMBRE) VALUES
    (1, 'Solicitado'), (2, 'Aceptado'), (3, 'Entregando'), (4, 'Entregado'), (5, 'Cancelado');

-- Orden de pago: se crea antes del pedido (AgregaOrden) y el pedido la enlaza por ORDEN_ID.
CREATE TABLE ORDEN
(
    ORDEN_ID   serial PRIMARY KEY,
    CLIENTE_ID integer NOT NULL,
    NEGOCIO_ID integer NOT NULL,
    ESTADO_ID  integer NOT NULL DEFAULT 0,
    MONTO      numeric(18, 2) NOT NULL DEFAULT 0,
    FECHA      timestamp NOT NULL DEFAULT now()
);

-- Pedido. MENSAJERO_ID es NULL mientras ningun mensajero lo tiene (el alta guarda 0 como NULL).
CREATE TABLE PEDIDOS
(
    PEDIDOS_ID             serial PRIMARY KEY,
    CLIENTE_ID             integer NOT NULL,
    NEGOCIO_ID             integer NOT NULL,
    MENSAJERO_ID           integer,
    PEDIDO_ESTADO_ID       integer NOT NULL DEFAULT 1 REFERENCES PEDIDO_ESTADO,
    ORDEN_ID               integer,
    FECHA_SOLICITADO       timestamp NOT NULL DEFAULT now(),
    FECHA_ENTREGADO        timestamp,
    FECHA_ENTREGA_PREVISTA timestamp,
    IMPORTE                numeric(18, 2) NOT NULL DEFAULT 0,  -- importe de los productos
    PEDIDO_IMPORTE_TRSPORT numeric(18, 2) NOT NULL DEFAULT 0,  -- importe del transporte
    PEDIDO_IMPORTE_EXTRA   numeric(18, 2) NOT NULL DEFAULT 0,  -- importe extra (sp_udp_PEDIDOS_IMPORTE_EXTRA)
    PCT_ASOCIADO_VENT      numeric(18, 2) NOT NULL DEFAULT 0,  -- parte de la plataforma
    DIRECC_ENTREGA         varchar(500),
    DIR_ENT_LAT            numeric(18, 8) NOT NULL DEFAULT 0,
    DIR_ENT_LONG           numeric(18, 8) NOT NULL DEFAULT 0,
    DIRECC_RECOG           varchar(500),
    DIR_RECOG_LAT          numeric(18, 8) NOT NULL DEFAULT 0,
    DIR_RECOG_LONG         numeric(18, 8) NOT NULL DEFAULT 0,
    DISTANCIA              numeric(18, 2) NOT NULL DEFAULT 0,
    ENTRGA_DIR_CLNT        boolean NOT NULL DEFAULT false,     -- se entrega en la direccion del cliente
    TIPO_ENTREGA_ID        integer NOT NULL DEFAULT 1,         -- 1 Inmediata, 2 Programada
    MUN_ENTREGA_ID         integer NOT NULL DEFAULT 0,
    MUN_ENTREGA_NOMBRE     varchar(100),
    VISTO_MENSAJERO        integer NOT NULL DEFAULT 0          -- visto por el mensajero (sp_con/upd_PEDIDOS_VISTO_MENSAJERO)
);

-- Lineas de un pedido, una por elemento <id> del XML de Complementos.GeneraXmlPedidoDetalle.
CREATE TABLE PEDIDOS_DETALLES
(
    PEDIDO_DETALLE_ID              serial PRIMARY KEY,
    PEDIDO_ID                      integer NOT NULL REFERENCES PEDIDOS ON DELETE CASCADE,
    PRODUCTO_ID                    integer NOT NULL,
    PRODUCTO_CANT                  numeric(18, 3) NOT NULL DEFAULT 0,
    PRODUCTO_PRECIO                numeric(18, 2) NOT NULL DEFAULT 0,
    PRODUCTO_NOMBRE_PEDIDO_DETALLE varchar(200)
);

-- Orden de pago nueva: responde su id.
CREATE FUNCTION sp_add_ORDEN(cliente_id integer, estado_id integer, negocio_id integer, monto numeric,
    OUT orden_id integer, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO ORDEN (CLIENTE_ID, ESTADO_ID, NEGOCIO_ID, MONTO)
    VALUES ($1, coalesce($2, 0), $3, coalesce($4, 0))
    RETURNING ORDEN_ID, 0;
$$;

-- Cambia una orden: un llamador manda todos los campos, el otro solo el id y el estado; ERR 1 si no existe.
CREATE FUNCTION sp_UPD_ORDEN(orden_id integer, estado_id integer, cliente_id integer DEFAULT NULL,
    negocio_id integer DEFAULT NULL, monto numeric DEFAULT NULL, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE ORDEN o SET ESTADO_ID = $2, CLIENTE_ID = coalesce($3, o.CLIENTE_ID),
        NEGOCIO_ID = coalesce($4, o.NEGOCIO_ID), MONTO = coalesce($5, o.MONTO)
        WHERE o.ORDEN_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Ordenes por id, cliente o negocio (0: cualquiera).
CREATE FUNCTION sp_CON_ORDEN(negocio_id integer DEFAULT 0, cliente_id integer DEFAULT 0, orden_id integer DEFAULT 0)
RETURNS TABLE (ORDEN_ID integer, CLIENTE_ID integer, NEGOCIO_ID integer, ESTADO_ID integer, MONTO numeric, FECHA timestamp)
LANGUAGE sql AS $$
    SELECT o.ORDEN_ID, o.CLIENTE_ID, o.NEGOCIO_ID, o.ESTADO_ID, o.MONTO, o.FECHA
    FROM ORDEN o
    WHERE ($1 = 0 OR o.NEGOCIO_ID = $1) AND ($2 = 0 OR o.CLIENTE_ID = $2) AND ($3 = 0 OR o.ORDEN_ID = $3)
    ORDER BY o.ORDEN_ID;
$$;

-- Lineas del XML de Complementos.GeneraXmlPedidoDetalle, una por elemento <id>.
CREATE FUNCTION fn_pedido_lineas(xml_detalle xml)
RETURNS TABLE (PRODUCTO_ID integer, PRODUCTO_CANT numeric, PRODUCTO_PRECIO numeric, PRODUCTO_NOMBRE_PEDIDO_DETALLE varchar)
LANGUAGE sql AS $$
    SELECT x.PRODUCTO_ID, x.PRODUCTO_CANT, x.PRODUCTO_PRECIO, x.PRODUCTO_NOMBRE_PEDIDO_DETALLE
    FROM XMLTABLE('/PedidoDetalle/id' PASSING $1 COLUMNS
        PRODUCTO_ID integer PATH 'ProductoId',
        PRODUCTO_CANT numeric PATH 'ProductoCatidad',
        PRODUCTO_PRECIO numeric PATH 'ProductoPrecio',
        PRODUCTO_NOMBRE_PEDIDO_DETALLE varchar PATH 'ProductoNombrePedDet') x;
$$;

-- Pedido nuevo con sus lineas: responde su id. Sin mensajero (0) queda NULL; sin estado (0), Solicitado.
CREATE FUNCTION sp_add_PEDIDOS(mensajero_id integer, negocio_id integer, cliente_id integer, pedido_estado_id integer,
    fecha_solicitado timestamp, fecha_entregado timestamp, importe numeric, direcc_entrega varchar,
    dir_ent_long numeric, dir_ent_lat numeric, direcc_recog varchar, dir_recog_long numeric, dir_recog_lat numeric,
    distancia numeric, entrga_dir_clnt boolean, tipo_entrega_id integer, fecha_entrega_prevista timestamp DEFAULT NULL,
    mun_entrega_id integer DEFAULT 0, mun_entrega_nombre varchar DEFAULT NULL, pedido_importe_trsport numeric DEFAULT 0,
    orden_id integer DEFAULT 0, pedidos_detalles_xml xml DEFAULT NULL, OUT pedidos_id integer, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO PEDIDOS (MENSAJERO_ID, NEGOCIO_ID, CLIENTE_ID, PEDIDO_ESTADO_ID, FECHA_SOLICITADO, FECHA_ENTREGADO,
        IMPORTE, DIRECC_ENTREGA, DIR_ENT_LONG, DIR_ENT_LAT, DIRECC_RECOG, DIR_RECOG_LONG, DIR_RECOG_LAT, DISTANCIA,
        ENTRGA_DIR_CLNT, TIPO_ENTREGA_ID, FECHA_ENTREGA_PREVISTA, MUN_ENTREGA_ID, MUN_ENTREGA_NOMBRE,
        PEDIDO_IMPORTE_TRSPORT, ORDEN_ID)
    VALUES (nullif($1, 0), $2, $3, coalesce(nullif($4, 0), 1), coalesce($5, now()), $6,
        coalesce($7, 0), $8, coalesce($9, 0), coalesce($10, 0), $11, coalesce($12, 0), coalesce($13, 0), coalesce($14, 0),
        coalesce($15, false), coalesce($16, 1), $17, coalesce($18, 0), $19,
        coalesce($20, 0), nullif($21, 0))
    RETURNING PEDIDOS.PEDIDOS_ID INTO pedidos_id;
    INSERT INTO PEDIDOS_DETALLES (PEDIDO_ID, PRODUCTO_ID, PRODUCTO_CANT, PRODUCTO_PRECIO, PRODUCTO_NOMBRE_PEDIDO_DETALLE)
    SELECT sp_add_PEDIDOS.pedidos_id, l.PRODUCTO_ID, l.PRODUCTO_CANT, l.PRODUCTO_PRECIO, l.PRODUCTO_NOMBRE_PEDIDO_DETALLE
    FROM fn_pedido_lineas($22) l;
    err := 0;
END $$;

-- Cotizacion: las lineas del XML reemplazan las del pedido y su importe pasa a ser el de ellas.
CREATE FUNCTION sp_udp_PEDIDO_PEDIDO(pedidos_detalles_xml xml, pedido_id integer, OUT err integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PEDIDOS p WHERE p.PEDIDOS_ID = $2) THEN
        err := 1;
        RETURN;
    END IF;
    DELETE FROM PEDIDOS_DETALLES d WHERE d.PEDIDO_ID = $2;
    INSERT INTO PEDIDOS_DETALLES (PEDIDO_ID, PRODUCTO_ID, PRODUCTO_CANT, PRODUCTO_PRECIO, PRODUCTO_NOMBRE_PEDIDO_DETALLE)
    SELECT $2, l.PRODUCTO_ID, l.PRODUCTO_CANT, l.PRODUCTO_PRECIO, l.PRODUCTO_NOMBRE_PEDIDO_DETALLE
    FROM fn_pedido_lineas($1) l;
    UPDATE PEDIDOS p SET IMPORTE = (SELECT coalesce(sum(d.PRODUCTO_CANT * d.PRODUCTO_PRECIO), 0)
        FROM PEDIDOS_DETALLES d WHERE d.PEDIDO_ID = $2)
    WHERE p.PEDIDOS_ID = $2;
    err := 0;
END $$;

-- Lineas de un pedido; NEGOCIO_ID (0: cualquiera) exige que el pedido sea de ese negocio.
CREATE FUNCTION sp_con_PEDIDO_DETALLE(pedido_id integer, negocio_id integer DEFAULT 0)
RETURNS TABLE (PEDIDO_DETALLE_ID integer, PEDIDO_ID integer, PRODUCTO_ID integer, PRODUCTO_CANT numeric,
    PRODUCTO_PRECIO numeric, PRODUCTO_NOMBRE_PEDIDO_DETALLE varchar)
LANGUAGE sql AS $$
    SELECT d.PEDIDO_DETALLE_ID, d.PEDIDO_ID, d.PRODUCTO_ID, d.PRODUCTO_CANT, d.PRODUCTO_PRECIO,
        d.PRODUCTO_NOMBRE_PEDIDO_DETALLE
    FROM PEDIDOS_DETALLES d JOIN PEDIDOS p ON p.PEDIDOS_ID = d.PEDIDO_ID
    WHERE d.PEDIDO_ID = $1 AND ($2 = 0 OR p.NEGOCIO_ID = $2)
    ORDER BY d.PEDIDO_DETALLE_ID;
$$;

-- Un pedido con los datos de su cliente, negocio (y su direccion) y mensajero: lo que leen
-- sp_con_PEDIDOS, sp_con_PEDIDOS_CLIENTE y sp_con_PEDIDO_ESTADO_PEDIDO.
CREATE TYPE T_PEDIDO AS
(
    PEDIDOS_ID integer, MENSAJERO_ID integer, NEGOCIO_ID integer, CLIENTE_ID integer, PEDIDO_ESTADO_ID integer,
    ESTADO_NOMBRE varchar, FECHA_SOLICITADO timestamp, FECHA_ENTREGADO timestamp, FECHA_ENTREGA_PREVISTA timestamp,
    IMPORTE numeric, PEDIDO_IMPORTE_TRSPORT numeric, PEDIDO_IMPORTE_EXTRA numeric, PCT_ASOCIADO_VENT numeric,
    DIRECC_ENTREGA varchar, DIR_ENT_LAT numeric, DIR_ENT_LONG numeric, DIRECC_RECOG varchar, DIR_RECOG_LAT numeric,
    DIR_RECOG_LONG numeric, DISTANCIA numeric, ENTRGA_DIR_CLNT boolean, TIPO_ENTREGA_ID integer, MUN_ENTREGA_ID integer,
    MUN_ENTREGA_NOMBRE varchar, MUNICIPIO_NOMBRE varchar, ORDEN_ID integer,
    NOMBRE_CLNT varchar, CLNT_IMAGE bytea, CLNT_VERIFICADO boolean,
    NEG_NOMBRE varchar, NEG_TELEFONO varchar, NEG_RATING numeric, NEG_LOGO bytea, DIR_LAT numeric, DIR_LONG numeric,
    MENSAJERO_NOMBRE varchar, MENSAJERO_FOTO bytea, NUM_CELL varchar, MENSAJERO_RATING numeric,
    MENSA_POS_LAT numeric, MENSA_POS_LONG numeric
);

CREATE FUNCTION fn_pedidos_datos() RETURNS SETOF T_PEDIDO
LANGUAGE sql STABLE AS $$
    SELECT p.PEDIDOS_ID, coalesce(p.MENSAJERO_ID, 0), p.NEGOCIO_ID, p.CLIENTE_ID, p.PEDIDO_ESTADO_ID,
        e.ESTADO_NOMBRE, p.FECHA_SOLICITADO, p.FECHA_ENTREGADO, p.FECHA_ENTREGA_PREVISTA,
        p.IMPORTE, p.PEDIDO_IMPORTE_TRSPORT, p.PEDIDO_IMPORTE_EXTRA, p.PCT_ASOCIADO_VENT,
        p.DIRECC_ENTREGA, p.DIR_ENT_LAT, p.DIR_ENT_LONG, p.DIRECC_RECOG, p.DIR_RECOG_LAT,
        p.DIR_RECOG_LONG, p.DISTANCIA, p.ENTRGA_DIR_CLNT, p.TIPO_ENTREGA_ID, p.MUN_ENTREGA_ID,
        coalesce(nullif(p.MUN_ENTREGA_NOMBRE, ''), m.MUN_NOMBRE, ''), coalesce(m.MUN_NOMBRE, p.MUN_ENTREGA_NOMBRE, ''),
        coalesce(p.ORDEN_ID, 0),
        c.NOMBRE_CLNT, c.CLNT_IMAGE, c.CLNT_VERIFICADO,
        n.NEG_NOMBRE, n.NEG_TELEFONO, n.NEG_RATING, n.NEG_LOGO,
        coalesce(dn.DIR_LAT, n.NEG_POSITION_LAT, 0), coalesce(dn.DIR_LONG, n.NEG_POSITION_LONG, 0),
        coalesce(ms.MENSAJERO_NOMBRE, ''), ms.MENSAJERO_FOTO, coalesce(ms.NUM_CELL, ''),
        coalesce(ms.MENSAJERO_RATING, 0), coalesce(ms.MENS_POS_LAT, 0), coalesce(ms.MENS_POS_LONG, 0)
    FROM PEDIDOS p
    JOIN PEDIDO_ESTADO e ON e.PEDIDO_ESTADO_ID = p.PEDIDO_ESTADO_ID
    LEFT JOIN MUNICIPIOS m ON m.MUN_ID = p.MUN_ENTREGA_ID
    JOIN CLIENTES c ON c.CLIENTE_ID = p.CLIENTE_ID
    JOIN NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    LEFT JOIN LATERAL (SELECT d.DIR_LAT, d.DIR_LONG FROM DIRECCION d WHERE d.DIR_NEG_ID = p.NEGOCIO_ID
        ORDER BY d.DIRECCION_ID LIMIT 1) dn ON true
    LEFT JOIN MENSAJERO ms ON ms.MENSAJERO_ID = p.MENSAJERO_ID;
$$;

-- Pedidos por estado, cliente, negocio o id (0: cualquiera), los mas recientes primero.
CREATE FUNCTION sp_con_PEDIDOS(pedido_estado_id integer DEFAULT 0, pedidos_id integer DEFAULT 0,
    negocio_id integer DEFAULT 0, cliente_id integer DEFAULT 0)
RETURNS SETOF T_PEDIDO
LANGUAGE sql AS $$
    SELECT * FROM fn_pedidos_datos() v
    WHERE ($1 = 0 OR v.PEDIDO_ESTADO_ID = $1) AND ($2 = 0 OR v.PEDIDOS_ID = $2)
        AND ($3 = 0 OR v.NEGOCIO_ID = $3) AND ($4 = 0 OR v.CLIENTE_ID = $4)
    ORDER BY v.FECHA_SOLICITADO DESC, v.PEDIDOS_ID DESC;
$$;

-- Pedidos de un cliente, solicitados entre las fechas que se den (NULL: sin limite).
CREATE FUNCTION sp_con_PEDIDOS_CLIENTE(cliente_id integer, fecha_inicio timestamp DEFAULT NULL,
    fecha_final timestamp DEFAULT NULL)
RETURNS SETOF T_PEDIDO
LANGUAGE sql AS $$
    SELECT * FROM fn_pedidos_datos() v
    WHERE v.CLIENTE_ID = $1 AND ($2 IS NULL OR v.FECHA_SOLICITADO >= $2) AND ($3 IS NULL OR v.FECHA_SOLICITADO <= $3)
    ORDER BY v.FECHA_SOLICITADO DESC, v.PEDIDOS_ID DESC;
$$;

-- Estado de un pedido con nombres y fotos de cliente, negocio y mensajero.
CREATE FUNCTION sp_con_PEDIDO_ESTADO_PEDIDO(pedidos_id integer DEFAULT 0)
RETURNS SETOF T_PEDIDO
LANGUAGE sql AS $$
    SELECT * FROM fn_pedidos_datos() v WHERE $1 = 0 OR v.PEDIDOS_ID = $1
    ORDER BY v.FECHA_SOLICITADO DESC, v.PEDIDOS_ID DESC;
$$;

CREATE FUNCTION sp_con_PEDIDO_ESTADO()
RETURNS TABLE (PEDIDO_ESTADO_ID integer, ESTADO_NOMBRE varchar)
LANGUAGE sql AS $$
    SELECT e.PEDIDO_ESTADO_ID, e.ESTADO_NOMBRE FROM PEDIDO_ESTADO e ORDER BY e.PEDIDO_ESTADO_ID;
$$;

-- Direcciones de entrega de los pedidos de los clientes cuyo nombre o telefono contiene el dato.
CREATE FUNCTION sp_con_CLIENTES_BUSQUEDA_GESTOR(cliente_telefono varchar DEFAULT '')
RETURNS TABLE (DIRECC_ENTREGA varchar, DIR_ENT_LAT numeric, DIR_ENT_LONG numeric)
LANGUAGE sql AS $$
    SELECT DISTINCT p.DIRECC_ENTREGA, p.DIR_ENT_LAT, p.DIR_ENT_LONG
    FROM PEDIDOS p JOIN CLIENTES c ON c.CLIENTE_ID = p.CLIENTE_ID
    WHERE c.NOMBRE_CLNT ILIKE '%' || coalesce($1, '') || '%' OR c.TELEFONO_MOV ILIKE '%' || coalesce($1, '') || '%'
        OR c.TELEFONO_FIJO ILIKE '%' || coalesce($1, '') || '%'
    ORDER BY 1;
$$;
