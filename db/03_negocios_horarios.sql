-- Negocios: imagenes y banner, rating, importe asociado a la venta, estado, y horarios
-- de abrir y cerrar. Las tablas NEGOCIOS y NEGOCIO_ESTADO (1 Abierto, 2 Cerrado) son de 02_negocios.sql.

-- Imagenes de un negocio (varias cada uno); el banner las muestra.
CREATE TABLE NEGOCIOS_IMAGENES
(
    NEG_IMAG_ID serial PRIMARY KEY,
    NEGOCIO_ID  integer NOT NULL REFERENCES NEGOCIOS,
    IMAGEN      bytea,
    IMAGEN_DESC varchar(500) NOT NULL DEFAULT ''
);

-- Horarios de un negocio (varios cada uno). HORA_DESACTIVAR menor que HORA_ACTIVAR pasa la medianoche.
CREATE TABLE NEGOCIOS_HORARIOS
(
    NEG_HORA_ID     serial PRIMARY KEY,
    NEGOCIO_ID      integer NOT NULL REFERENCES NEGOCIOS,
    HORA_ACTIVAR    time NOT NULL,
    HORA_DESACTIVAR time NOT NULL
);

CREATE FUNCTION sp_add_NEGOCIOS_IMAGENES(imagen_desc varchar, imagen bytea, negocio_id integer,
    OUT neg_imag_id integer, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO NEGOCIOS_IMAGENES (NEGOCIO_ID, IMAGEN, IMAGEN_DESC)
    VALUES (sp_add_NEGOCIOS_IMAGENES.negocio_id, sp_add_NEGOCIOS_IMAGENES.imagen,
            coalesce(sp_add_NEGOCIOS_IMAGENES.imagen_desc, ''))
    RETURNING NEG_IMAG_ID, 0
$$;

-- Cambia la descripcion y la imagen (si se manda) de la imagen NEG_IMAG_ID; ERR 1 si no existe.
CREATE FUNCTION sp_upd_NEGOCIOS_IMAGENES(neg_imag_id integer, imagen_desc varchar DEFAULT NULL,
    imagen bytea DEFAULT NULL, negocio_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (
        UPDATE NEGOCIOS_IMAGENES i
        SET IMAGEN_DESC = coalesce(sp_upd_NEGOCIOS_IMAGENES.imagen_desc, i.IMAGEN_DESC),
            IMAGEN = coalesce(sp_upd_NEGOCIOS_IMAGENES.imagen, i.IMAGEN)
        WHERE i.NEG_IMAG_ID = sp_upd_NEGOCIOS_IMAGENES.neg_imag_id
          AND (sp_upd_NEGOCIOS_IMAGENES.negocio_id = 0 OR i.NEGOCIO_ID = sp_upd_NEGOCIOS_IMAGENES.negocio_id)
        RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM u) THEN 0 ELSE 1 END
$$;

CREATE FUNCTION sp_del_NEGOCIOS_IMAGENES(neg_imag_id integer, OUT err integer)
LANGUAGE sql AS $$
    WITH d AS (DELETE FROM NEGOCIOS_IMAGENES i WHERE i.NEG_IMAG_ID = sp_del_NEGOCIOS_IMAGENES.neg_imag_id RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM d) THEN 0 ELSE 1 END
$$;

CREATE FUNCTION sp_con_NEGOCIOS_IMAGENES(negocio_id integer DEFAULT 0)
RETURNS TABLE (NEG_IMAG_ID integer, NEGOCIO_ID integer, IMAGEN bytea, IMAGEN_DESC varchar)
LANGUAGE sql AS $$
    SELECT i.NEG_IMAG_ID, i.NEGOCIO_ID, i.IMAGEN, i.IMAGEN_DESC FROM NEGOCIOS_IMAGENES i
    WHERE sp_con_NEGOCIOS_IMAGENES.negocio_id = 0 OR i.NEGOCIO_ID = sp_con_NEGOCIOS_IMAGENES.negocio_id
    ORDER BY i.NEG_IMAG_ID
$$;

-- Los negocios con imagen de un pais y provincia (por id o por nombre, sin distinguir mayusculas;
-- 0 y '' son cualquiera): una fila por imagen, seguidas las de cada negocio (la forma que da
-- List<Negocios> toma 3 de cada uno).
CREATE FUNCTION sp_con_NEGOCIOS_BANNER(pais_id integer DEFAULT 0, prov_id integer DEFAULT 0,
    pais_nomb varchar DEFAULT '', prov_nombre varchar DEFAULT '')
RETURNS TABLE (NEGOCIO_ID integer, NEG_NOMBRE varchar, NEG_RATING numeric, ESTADO_NOMBRE varchar,
               NEG_IMAG_ID integer, IMAGEN bytea, IMAGEN_DESC varchar)
LANGUAGE sql AS $$
    SELECT n.NEGOCIO_ID, n.NEG_NOMBRE, n.NEG_RATING, n.ESTADO_NOMBRE, i.NEG_IMAG_ID, i.IMAGEN, i.IMAGEN_DESC
    FROM V_NEGOCIOS n
    JOIN NEGOCIOS_IMAGENES i ON i.NEGOCIO_ID = n.NEGOCIO_ID
    WHERE fn_negocio_en_region(n, sp_con_NEGOCIOS_BANNER.pais_id, sp_con_NEGOCIOS_BANNER.prov_id,
          sp_con_NEGOCIOS_BANNER.pais_nomb, sp_con_NEGOCIOS_BANNER.prov_nombre)
    ORDER BY n.NEGOCIO_ID, i.NEG_IMAG_ID
$$;

CREATE FUNCTION sp_upd_NEGOCIO_RATING(negocio_id integer, neg_rating numeric, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE NEGOCIOS n SET NEG_RATING = sp_upd_NEGOCIO_RATING.neg_rating
               WHERE n.NEGOCIO_ID = sp_upd_NEGOCIO_RATING.negocio_id RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM u) THEN 0 ELSE 1 END
$$;

CREATE FUNCTION sp_udp_NEGOCIO_IMPRT_ASOC_VENTA(negocio_id integer, neg_importe_asociado_vanta numeric, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE NEGOCIOS n SET NEG_IMPORTE_ASOCIADO_VANTA = sp_udp_NEGOCIO_IMPRT_ASOC_VENTA.neg_importe_asociado_vanta
               WHERE n.NEGOCIO_ID = sp_udp_NEGOCIO_IMPRT_ASOC_VENTA.negocio_id RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM u) THEN 0 ELSE 1 END
$$;

CREATE FUNCTION sp_upd_NEGOCIOS_ESTADO(negocio_id integer, neg_estado_id integer, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (UPDATE NEGOCIOS n SET NEG_ESTADO_ID = sp_upd_NEGOCIOS_ESTADO.neg_estado_id
               WHERE n.NEGOCIO_ID = sp_upd_NEGOCIOS_ESTADO.negocio_id RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM u) THEN 0 ELSE 1 END
$$;

-- AgregoHorarioAbrirCerrarNegocio manda las horas como DateTime: se guarda su hora del dia.
CREATE FUNCTION sp_add_ABRIR_CERRAR_NEGOCIOS(hora_activar timestamp, hora_desactivar timestamp, negocio_id integer,
    OUT neg_hora_id integer, OUT err integer)
LANGUAGE sql AS $$
    INSERT INTO NEGOCIOS_HORARIOS (NEGOCIO_ID, HORA_ACTIVAR, HORA_DESACTIVAR)
    VALUES (sp_add_ABRIR_CERRAR_NEGOCIOS.negocio_id, sp_add_ABRIR_CERRAR_NEGOCIOS.hora_activar::time,
            sp_add_ABRIR_CERRAR_NEGOCIOS.hora_desactivar::time)
    RETURNING NEG_HORA_ID, 0
$$;

CREATE FUNCTION sp_upd_ABRIR_CERRAR_NEGOCIOS(neg_hora_id integer, hora_activar time, hora_desactivar time,
    negocio_id integer DEFAULT 0, OUT err integer)
LANGUAGE sql AS $$
    WITH u AS (
        UPDATE NEGOCIOS_HORARIOS h
        SET HORA_ACTIVAR = sp_upd_ABRIR_CERRAR_NEGOCIOS.hora_activar,
            HORA_DESACTIVAR = sp_upd_ABRIR_CERRAR_NEGOCIOS.hora_desactivar
        WHERE h.NEG_HORA_ID = sp_upd_ABRIR_CERRAR_NEGOCIOS.neg_hora_id
          AND (sp_upd_ABRIR_CERRAR_NEGOCIOS.negocio_id = 0 OR h.NEGOCIO_ID = sp_upd_ABRIR_CERRAR_NEGOCIOS.negocio_id)
        RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM u) THEN 0 ELSE 1 END
$$;

CREATE FUNCTION sp_del_ABRIR_CERRAR_NEGOCIOS(neg_hora_id integer, OUT err integer)
LANGUAGE sql AS $$
    WITH d AS (DELETE FROM NEGOCIOS_HORARIOS h WHERE h.NEG_HORA_ID = sp_del_ABRIR_CERRAR_NEGOCIOS.neg_hora_id RETURNING 1)
    SELECT CASE WHEN EXISTS (SELECT FROM d) THEN 0 ELSE 1 END
$$;

-- Los horarios de un negocio, o de los negocios de una provincia (por nombre), con su estado actual.
CREATE FUNCTION sp_con_ABRIR_CERRAR_NEGOCIOS(negocio_id integer DEFAULT 0, prov_nombre varchar DEFAULT '')
RETURNS TABLE (NEG_HORA_ID integer, NEGOCIO_ID integer, NEG_NOMBRE varchar, HORA_ACTIVAR time, HORA_DESACTIVAR time,
               NEG_TELEFONO varchar, NEG_ESTADO_ID integer, ESTADO_NOMBRE varchar)
LANGUAGE sql AS $$
    SELECT h.NEG_HORA_ID, n.NEGOCIO_ID, n.NEG_NOMBRE, h.HORA_ACTIVAR, h.HORA_DESACTIVAR,
           n.NEG_TELEFONO, n.NEG_ESTADO_ID, n.ESTADO_NOMBRE
    FROM NEGOCIOS_HORARIOS h
    JOIN V_NEGOCIOS n ON n.NEGOCIO_ID = h.NEGOCIO_ID
    WHERE (sp_con_ABRIR_CERRAR_NEGOCIOS.negocio_id = 0 OR h.NEGOCIO_ID = sp_con_ABRIR_CERRAR_NEGOCIOS.negocio_id)
      AND fn_negocio_en_region(n, 0, 0, '', sp_con_ABRIR_CERRAR_NEGOCIOS.prov_nombre)
    ORDER BY n.NEGOCIO_ID, h.HORA_ACTIVAR, h.NEG_HORA_ID
$$;

-- Abre (estado 1) cada negocio con horarios si la hora AHORA cae en alguno de ellos, y si no lo cierra (2).
CREATE FUNCTION sp_upd_ABRE_CIERRA_NEGOCIO(ahora time, OUT err integer)
LANGUAGE sql AS $$
    UPDATE NEGOCIOS n
    SET NEG_ESTADO_ID = CASE WHEN EXISTS (
            SELECT FROM NEGOCIOS_HORARIOS h
            WHERE h.NEGOCIO_ID = n.NEGOCIO_ID
              AND CASE WHEN h.HORA_ACTIVAR <= h.HORA_DESACTIVAR
                       THEN sp_upd_ABRE_CIERRA_NEGOCIO.ahora >= h.HORA_ACTIVAR AND sp_upd_ABRE_CIERRA_NEGOCIO.ahora < h.HORA_DESACTIVAR
                       ELSE sp_upd_ABRE_CIERRA_NEGOCIO.ahora >= h.HORA_ACTIVAR OR sp_upd_ABRE_CIERRA_NEGOCIO.ahora < h.HORA_DESACTIVAR
                  END) THEN 1 ELSE 2 END
    WHERE EXISTS (SELECT FROM NEGOCIOS_HORARIOS h WHERE h.NEGOCIO_ID = n.NEGOCIO_ID);
    SELECT 0
$$;
