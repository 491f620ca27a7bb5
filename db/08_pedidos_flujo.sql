-- Flujo del pedido con el mensajero, reportes de pedidos, ventas y conciliacion de negocios y
-- productos mas vendidos. Lee las tablas de 02 (NEGOCIOS), 04 (CLIENTES), 05 (MENSAJERO,
-- V_MENSAJERO), 06 (PRODUCTOS) y 07 (PEDIDOS, PEDIDOS_DETALLES, PEDIDO_ESTADO: 1 Solicitado,
-- 2 Aceptado, 3 Entregando, 4 Entregado, 5 Cancelado). La direccion de un negocio es la de DIRECCION
-- con DIR_NEG_ID; su pais y provincia son la region de sus pedidos y productos.

-- Pedidos que esperan mensajero (Solicitados y sin mensajero) de los negocios de una provincia y
-- pais, dados por id o por nombre (0 o '': cualquiera), los mas antiguos primero. REGION_NOMBRE es
-- el municipio del negocio; DIR_LAT y DIR_LONG, su posicion (donde se recoge).
CREATE FUNCTION sp_con_PEDIDOS_MENSAJERO(prov_id integer DEFAULT 0, pais_id integer DEFAULT 0,
    prov_nombre varchar DEFAULT '', pais_nomb varchar DEFAULT '')
RETURNS TABLE (PEDIDOS_ID integer, REGION_NOMBRE varchar, PEDIDO_IMPORTE_EXTRA numeric, DIR_LAT numeric,
    DIR_LONG numeric)
LANGUAGE sql AS $$
    SELECT p.PEDIDOS_ID, coalesce(n.MUNICIPIO_NOMBRE, ''), p.PEDIDO_IMPORTE_EXTRA,
        CASE WHEN n.DIRECCION_ID IS NULL THEN n.NEG_POSITION_LAT ELSE n.DIR_LAT END,
        CASE WHEN n.DIRECCION_ID IS NULL THEN n.NEG_POSITION_LONG ELSE n.DIR_LONG END
    FROM PEDIDOS p
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE p.PEDIDO_ESTADO_ID = 1 AND p.MENSAJERO_ID IS NULL AND fn_negocio_en_region(n, $2, $1, $4, $3)
    ORDER BY p.FECHA_SOLICITADO, p.PEDIDOS_ID
$$;

-- El mensajero acepta un pedido que espera mensajero: pasa a Aceptado y es suyo. ACEPTADO 1 si el
-- pedido es de este mensajero (tambien si ya lo habia aceptado), 0 si es de otro o ya no espera.
-- Con MI_MENSAJERO el negocio se lo da a su propio mensajero, que aun no lo ha visto
-- (VISTO_MENSAJERO 0); si lo acepta el mismo mensajero, ya lo vio (1).
CREATE FUNCTION sp_udp_MENSAJERO_ACEPTA_PEDIDO(pedidos_id integer, mensajero_id integer,
    mi_mensajero boolean DEFAULT false)
RETURNS TABLE (ACEPTADO integer, DIR_ENT_LAT numeric, DIR_ENT_LONG numeric)
LANGUAGE sql AS $$
    UPDATE PEDIDOS p SET MENSAJERO_ID = $2, PEDIDO_ESTADO_ID = 2,
        VISTO_MENSAJERO = CASE WHEN coalesce($3, false) THEN 0 ELSE 1 END
    WHERE p.PEDIDOS_ID = $1 AND p.PEDIDO_ESTADO_ID = 1 AND p.MENSAJERO_ID IS NULL AND $2 <> 0;
    SELECT CASE WHEN p.MENSAJERO_ID = $2 THEN 1 ELSE 0 END, p.DIR_ENT_LAT, p.DIR_ENT_LONG
    FROM PEDIDOS p WHERE p.PEDIDOS_ID = $1
$$;

-- Pedidos de un mensajero en un estado (0: cualquiera), el mas antiguo primero, con la posicion
-- del negocio donde se recogen.
CREATE FUNCTION sp_con_PEDIDOS_MENSAJERO_ESTADO(pedido_estado_id integer, mensajero_id integer)
RETURNS TABLE (PEDIDOS_ID integer, PEDIDO_ESTADO_ID integer, DIR_LAT numeric, DIR_LONG numeric)
LANGUAGE sql AS $$
    SELECT p.PEDIDOS_ID, p.PEDIDO_ESTADO_ID, coalesce(d.DIR_LAT, n.NEG_POSITION_LAT),
        coalesce(d.DIR_LONG, n.NEG_POSITION_LONG)
    FROM PEDIDOS p
    JOIN NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    LEFT JOIN DIRECCION d ON d.DIR_NEG_ID = n.NEGOCIO_ID
    WHERE p.MENSAJERO_ID = $2 AND (coalesce($1, 0) = 0 OR p.PEDIDO_ESTADO_ID = $1)
    ORDER BY p.FECHA_SOLICITADO, p.PEDIDOS_ID
$$;

-- Si el mensajero del pedido lo ha visto (VISTO_MENSAJERO); sin fila si el pedido no es de ese
-- mensajero (0: cualquiera).
CREATE FUNCTION sp_con_PEDIDOS_VISTO_MENSAJERO(pedidos_id integer, mensajero_id integer DEFAULT 0)
RETURNS TABLE (ESTADO integer)
LANGUAGE sql AS $$
    SELECT p.VISTO_MENSAJERO FROM PEDIDOS p
    WHERE p.PEDIDOS_ID = $1 AND (coalesce($2, 0) = 0 OR p.MENSAJERO_ID = $2)
$$;

-- Marca el pedido como visto o no visto por su mensajero. ERR 1 si no hay tal pedido de ese
-- mensajero (0: cualquiera).
CREATE FUNCTION sp_upd_PEDIDOS_VISTO_MENSAJERO(pedidos_id integer, estado integer, mensajero_id integer DEFAULT 0,
    OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE PEDIDOS p SET VISTO_MENSAJERO = coalesce($2, 0)
        WHERE p.PEDIDOS_ID = $1 AND (coalesce($3, 0) = 0 OR p.MENSAJERO_ID = $3) RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Cambia el estado del pedido; al pasar a Entregado guarda la hora de entrega. ERR 1 si no existe.
-- MENSAJERO_ID no se usa: los llamadores que no lo saben mandan 1.
CREATE FUNCTION sp_udp_PEDIDOS_PEDIDO_ESTADO(pedidos_id integer, pedido_estado_id integer,
    mensajero_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE PEDIDOS p SET PEDIDO_ESTADO_ID = $2,
            FECHA_ENTREGADO = CASE WHEN $2 = 4 THEN localtimestamp ELSE p.FECHA_ENTREGADO END
        WHERE p.PEDIDOS_ID = $1 RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Guarda la parte de la plataforma y el importe extra del pedido; con MENSAJERO_ID (0: cualquiera)
-- solo si el pedido es de ese mensajero. ERR 1 si no se cambio.
CREATE FUNCTION sp_udp_PEDIDOS_IMPORTE_EXTRA(pedidos_id integer, pct_asociado_vent numeric,
    pedido_importe_extra numeric, mensajero_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE PEDIDOS p SET PCT_ASOCIADO_VENT = coalesce($2, 0), PEDIDO_IMPORTE_EXTRA = coalesce($3, 0)
        WHERE p.PEDIDOS_ID = $1 AND (coalesce($4, 0) = 0 OR p.MENSAJERO_ID = $4) RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$;

-- Mensajeros con pedidos de un negocio en un estado (0: cualquiera), p. ej. 3 los que le entregan.
CREATE FUNCTION sp_con_MENSAJERO_ENTREGANDO(negocio_id integer DEFAULT 0, pedido_estado_id integer DEFAULT 0)
RETURNS SETOF V_MENSAJERO
LANGUAGE sql AS $$
    SELECT v.* FROM V_MENSAJERO v
    WHERE EXISTS (SELECT 1 FROM PEDIDOS p WHERE p.MENSAJERO_ID = v.MENSAJERO_ID
        AND (coalesce($1, 0) = 0 OR p.NEGOCIO_ID = $1) AND (coalesce($2, 0) = 0 OR p.PEDIDO_ESTADO_ID = $2))
    ORDER BY v.MENSAJERO_ID
$$;

-- Pedidos no cancelados de los mensajeros (0: cualquiera), solicitados entre dos fechas.
CREATE FUNCTION sp_con_PEDIDOS_MENSAJEROS_CONCILIA(mensajero_id integer DEFAULT 0, fecha_desde timestamp DEFAULT NULL,
    fecha_hasta timestamp DEFAULT NULL)
RETURNS TABLE (PEDIDOS_ID integer, MENSAJERO_ID integer, MENSAJERO_NOMBRE varchar, NEGOCIO_ID integer,
    NEG_NOMBRE varchar, IMPORTE numeric, FECHA_SOLICITADO timestamp, PEDIDO_IMPORTE_TRSPORT numeric,
    DIRECC_ENTREGA varchar, DISTANCIA numeric)
LANGUAGE sql AS $$
    SELECT p.PEDIDOS_ID, m.MENSAJERO_ID, coalesce(m.MENSAJERO_NOMBRE, ''), n.NEGOCIO_ID, n.NEG_NOMBRE, p.IMPORTE,
        p.FECHA_SOLICITADO, p.PEDIDO_IMPORTE_TRSPORT, p.DIRECC_ENTREGA, p.DISTANCIA
    FROM PEDIDOS p
    JOIN MENSAJERO m ON m.MENSAJERO_ID = p.MENSAJERO_ID
    JOIN NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE p.PEDIDO_ESTADO_ID <> 5 AND (coalesce($1, 0) = 0 OR p.MENSAJERO_ID = $1)
      AND ($2 IS NULL OR p.FECHA_SOLICITADO >= $2) AND ($3 IS NULL OR p.FECHA_SOLICITADO <= $3)
    ORDER BY p.FECHA_SOLICITADO, p.PEDIDOS_ID
$$;

-- Una fila de los reportes de pedidos entre dos fechas.
CREATE TYPE T_PEDIDO_REPORTE AS
(
    PEDIDOS_ID integer, FECHA_SOLICITADO timestamp, IMPORTE numeric, DISTANCIA numeric,
    PEDIDO_IMPORTE_TRSPORT numeric, PCT_ASOCIADO_VENT numeric, NOMBRE_CLNT varchar, ESTADO_NOMBRE varchar,
    MENSAJERO_NOMBRE varchar, NEG_NOMBRE varchar
);

-- Pedidos solicitados entre dos fechas (en cualquier estado), con cliente, negocio y mensajero;
-- con SOLO_PLATAFORMA, solo los que llevan parte de la plataforma (PCT_ASOCIADO_VENT > 0).
CREATE FUNCTION fn_pedidos_reporte(fecha_desde timestamp, fecha_hasta timestamp, solo_plataforma boolean)
RETURNS SETOF T_PEDIDO_REPORTE
LANGUAGE sql STABLE AS $$
    SELECT p.PEDIDOS_ID, p.FECHA_SOLICITADO, p.IMPORTE, p.DISTANCIA, p.PEDIDO_IMPORTE_TRSPORT, p.PCT_ASOCIADO_VENT,
        c.NOMBRE_CLNT, e.ESTADO_NOMBRE, coalesce(m.MENSAJERO_NOMBRE, ''), n.NEG_NOMBRE
    FROM PEDIDOS p
    JOIN PEDIDO_ESTADO e ON e.PEDIDO_ESTADO_ID = p.PEDIDO_ESTADO_ID
    JOIN NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    LEFT JOIN CLIENTES c ON c.CLIENTE_ID = p.CLIENTE_ID
    LEFT JOIN MENSAJERO m ON m.MENSAJERO_ID = p.MENSAJERO_ID
    WHERE ($1 IS NULL OR p.FECHA_SOLICITADO >= $1) AND ($2 IS NULL OR p.FECHA_SOLICITADO <= $2)
      AND (NOT $3 OR p.PCT_ASOCIADO_VENT > 0)
    ORDER BY p.FECHA_SOLICITADO, p.PEDIDOS_ID
$$;

CREATE FUNCTION sp_con_PEDIDOS_REPORTE_FECHA(fecha_desde timestamp DEFAULT NULL, fecha_hasta timestamp DEFAULT NULL)
RETURNS SETOF T_PEDIDO_REPORTE
LANGUAGE sql AS $$ SELECT * FROM fn_pedidos_reporte($1, $2, false) $$;

CREATE FUNCTION sp_con_PEDIDOS_REPORTE_FECHA_IMPORTE_EVER(fecha_desde timestamp DEFAULT NULL,
    fecha_hasta timestamp DEFAULT NULL)
RETURNS SETOF T_PEDIDO_REPORTE
LANGUAGE sql AS $$ SELECT * FROM fn_pedidos_reporte($1, $2, true) $$;

-- Ventas (importe de los pedidos no cancelados) de un negocio: con ES_DIARIA las de hoy por hora
-- del dia (FECHA 0-23); si no, las del mes en curso por dia del mes (FECHA 1-31).
CREATE FUNCTION sp_con_PEDIDOS_VENTAS_DIARIOS_MENSUALES(negocio_id integer, es_diaria boolean DEFAULT false)
RETURNS TABLE (FECHA integer, IMPORTE numeric)
LANGUAGE sql AS $$
    SELECT CAST(date_part(CASE WHEN $2 THEN 'hour' ELSE 'day' END, p.FECHA_SOLICITADO) AS integer) AS f,
        sum(p.IMPORTE)
    FROM PEDIDOS p
    WHERE p.NEGOCIO_ID = $1 AND p.PEDIDO_ESTADO_ID <> 5
      AND p.FECHA_SOLICITADO >= date_trunc(CASE WHEN $2 THEN 'day' ELSE 'month' END, localtimestamp)
      AND p.FECHA_SOLICITADO < date_trunc(CASE WHEN $2 THEN 'day' ELSE 'month' END, localtimestamp)
          + CASE WHEN $2 THEN interval '1 day' ELSE interval '1 month' END
    GROUP BY 1
    ORDER BY 1
$$;

-- Pedidos no cancelados de un negocio (0: cualquiera) solicitados entre dos fechas, con los datos
-- y la direccion del negocio.
CREATE FUNCTION sp_con_PEDIDOS_NEGOCIOS_CONCILIA(negocio_id integer DEFAULT 0, fecha_desde timestamp DEFAULT NULL,
    fecha_hasta timestamp DEFAULT NULL)
RETURNS TABLE (PEDIDOS_ID integer, NEGOCIO_ID integer, NEG_NOMBRE varchar, NEG_TELEFONO varchar, NEG_EMAIL varchar,
    IMPORTE numeric, FECHA_SOLICITADO timestamp, PEDIDO_IMPORTE_TRSPORT numeric, DIRECC_ENTREGA varchar,
    DISTANCIA numeric, PAIS_NOMB varchar, PROV_NOMBRE varchar, MUN_NOMBRE varchar, CALLE varchar, CALLE_1 varchar,
    CALLE_2 varchar, NUMERO varchar)
LANGUAGE sql AS $$
    SELECT p.PEDIDOS_ID, n.NEGOCIO_ID, n.NEG_NOMBRE, n.NEG_TELEFONO, n.NEG_EMAIL, p.IMPORTE, p.FECHA_SOLICITADO,
        p.PEDIDO_IMPORTE_TRSPORT, p.DIRECC_ENTREGA, p.DISTANCIA, n.PAIS_NOMBR, n.PROVINCIA_NOMBR, n.MUNICIPIO_NOMBRE,
        n.CALLE, n.CALLE_1, n.CALLE_2, n.NUMERO
    FROM PEDIDOS p
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = p.NEGOCIO_ID
    WHERE p.PEDIDO_ESTADO_ID <> 5 AND (coalesce($1, 0) = 0 OR p.NEGOCIO_ID = $1)
      AND ($2 IS NULL OR p.FECHA_SOLICITADO >= $2) AND ($3 IS NULL OR p.FECHA_SOLICITADO <= $3)
    ORDER BY n.NEGOCIO_ID, p.FECHA_SOLICITADO, p.PEDIDOS_ID
$$;

-- Los diez productos mas vendidos (cantidad en pedidos no cancelados) de los negocios de un pais y
-- provincia, dados por id o por nombre (0 o '': cualquiera).
CREATE FUNCTION sp_con_PRODUCTO_MAS_VENDIDOS(pais_id integer DEFAULT 0, prov_id integer DEFAULT 0,
    pais_nomb varchar DEFAULT '', prov_nombre varchar DEFAULT '')
RETURNS TABLE (PRODUCTO_ID integer, NEGOCIO_ID integer, PRODUCTO_CANT numeric, NEG_NOMBRE varchar,
    PRODUCTO_NOMBRE varchar, PRODUCTO_ESTADO_ID integer, PRODUCTO_ESTADO_NOMBRE varchar, PRODUCTO_IMAG bytea,
    PVP1 numeric)
LANGUAGE sql AS $$
    SELECT r.PRODUCTO_ID, r.NEGOCIO_ID, sum(dt.PRODUCTO_CANT), n.NEG_NOMBRE, r.PRODUCTO_NOMBRE,
        r.PRODUCTO_ESTADO_ID, e.PRODUCTO_ESTADO_NOMBRE, r.PRODUCTO_IMAG, r.PVP1
    FROM PEDIDOS_DETALLES dt
    JOIN PEDIDOS p ON p.PEDIDOS_ID = dt.PEDIDO_ID
    JOIN PRODUCTOS r ON r.PRODUCTO_ID = dt.PRODUCTO_ID
    JOIN PRODUCTO_ESTADO e ON e.PRODUCTO_ESTADO_ID = r.PRODUCTO_ESTADO_ID
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = r.NEGOCIO_ID
    WHERE p.PEDIDO_ESTADO_ID <> 5 AND fn_negocio_en_region(n, $1, $2, $3, $4)
    GROUP BY r.PRODUCTO_ID, n.NEGOCIO_ID, n.NEG_NOMBRE, e.PRODUCTO_ESTADO_ID
    ORDER BY sum(dt.PRODUCTO_CANT) DESC, r.PRODUCTO_ID
    LIMIT 10
$$;
