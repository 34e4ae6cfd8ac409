-- SQL Server stand-in: run in every PostgreSQL database that stands for a SQL Server database (on creation and
-- once per stand-in start). It gives T-SQL's dbo schema, the functions/operators the translated T-SQL calls,
-- and the sys.* / INFORMATION_SCHEMA catalog views, all read from PostgreSQL's own catalog.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE EXTENSION IF NOT EXISTS citext SCHEMA sys;
CREATE EXTENSION IF NOT EXISTS postgres_fdw SCHEMA sys; -- 3-part names [db].[schema].[table] reach other databases through it
SET search_path = dbo, sys, public;
CREATE SCHEMA IF NOT EXISTS tsql_information_schema;
-- T-SQL treats bit as a number: 1/0 go into bit (boolean) columns and compare with them.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
CREATE OR REPLACE FUNCTION sys.bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1::int = $2 $$;
CREATE OR REPLACE FUNCTION sys.int_eq_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1 = $2::int $$;
CREATE OR REPLACE FUNCTION sys.bool_ne_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1::int <> $2 $$;
CREATE OR REPLACE FUNCTION sys.int_ne_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1 <> $2::int $$;
-- ISNULL(a, b): the type of a, as in T-SQL (bit with an int default included).
CREATE OR REPLACE FUNCTION sys.isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;
CREATE OR REPLACE FUNCTION sys.isnull(timestamp, text) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, CASE WHEN trim($2) = '' THEN '1900-01-01'::timestamp ELSE $2::timestamp END) $$;
-- ISNULL(bit, 0|1) is written sys.isnull_b (the translator picks it when the default is 0 or 1).
CREATE OR REPLACE FUNCTION sys.isnull_b(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;
CREATE OR REPLACE FUNCTION sys.isnull_b(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2::boolean) $$;
DROP FUNCTION IF EXISTS sys.isnull(boolean, integer);
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'bool'::regtype AND casttarget = 'int4'::regtype;
-- Names are stored lower-case (case-insensitive as in SQL Server); this keeps the case they were created with.
CREATE TABLE IF NOT EXISTS sys.names(lname text PRIMARY KEY, name text NOT NULL);
INSERT INTO sys.names VALUES ('table_catalog','TABLE_CATALOG'),('table_schema','TABLE_SCHEMA'),('table_name','TABLE_NAME'),
 ('table_type','TABLE_TYPE'),('column_name','COLUMN_NAME'),('data_type','DATA_TYPE'),('ordinal_position','ORDINAL_POSITION'),
 ('is_nullable','IS_NULLABLE'),('character_maximum_length','CHARACTER_MAXIMUM_LENGTH'),('numeric_precision','NUMERIC_PRECISION'),
 ('numeric_scale','NUMERIC_SCALE'),('column_default','COLUMN_DEFAULT'),('dbo','dbo') ON CONFLICT DO NOTHING;
CREATE OR REPLACE FUNCTION sys.oname(text) RETURNS citext LANGUAGE sql STABLE AS
$$ SELECT coalesce((SELECT name FROM sys.names WHERE lname = $1), $1)::citext $$;

CREATE OR REPLACE FUNCTION sys.getdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$ SELECT clock_timestamp()::timestamp(3) $$;
CREATE OR REPLACE FUNCTION sys.dt_add_days(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 + $2 * interval '1 day' $$;
CREATE OR REPLACE FUNCTION sys.dt_sub_days(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 - $2 * interval '1 day' $$;
DO $$ BEGIN CREATE OPERATOR sys.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = sys.bool_eq_int); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = sys.int_eq_bool); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = sys.bool_ne_int); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = sys.int_ne_bool); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.+ (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = sys.dt_add_days); EXCEPTION WHEN duplicate_function THEN NULL; END $$;
DO $$ BEGIN CREATE OPERATOR sys.- (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = sys.dt_sub_days); EXCEPTION WHEN duplicate_function THEN NULL; END $$;

CREATE OR REPLACE FUNCTION sys.unit(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE lower($1) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
  WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'dy' THEN 'doy' WHEN 'y' THEN 'doy'
  WHEN 'dayofyear' THEN 'doy' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week' WHEN 'dw' THEN 'weekday' WHEN 'hh' THEN 'hour'
  WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond'
  WHEN 'mcs' THEN 'microsecond' ELSE lower($1) END $$;
CREATE OR REPLACE FUNCTION sys.datediff(u text, a timestamp, b timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE sys.unit(u)
  WHEN 'year' THEN extract(year FROM b) - extract(year FROM a)
  WHEN 'quarter' THEN (extract(year FROM b) * 4 + extract(quarter FROM b)) - (extract(year FROM a) * 4 + extract(quarter FROM a))
  WHEN 'month' THEN (extract(year FROM b) * 12 + extract(month FROM b)) - (extract(year FROM a) * 12 + extract(month FROM a))
  WHEN 'week' THEN (b::date - extract(dow FROM b)::int - (a::date - extract(dow FROM a)::int)) / 7
  WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600
  WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60
  WHEN 'second' THEN extract(epoch FROM date_trunc('second', b) - date_trunc('second', a))
  WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', b) - date_trunc('milliseconds', a)) * 1000
  ELSE b::date - a::date END::int $$;
CREATE OR REPLACE FUNCTION sys.dateadd(u text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE sys.unit(u) WHEN 'quarter' THEN d + (trunc(n) * 3) * interval '1 month' WHEN 'week' THEN d + trunc(n) * interval '7 day'
  WHEN 'doy' THEN d + trunc(n) * interval '1 day' WHEN 'weekday' THEN d + trunc(n) * interval '1 day'
  ELSE d + trunc(n) * ('1 ' || sys.unit(u))::interval END $$;
CREATE OR REPLACE FUNCTION sys.datepart(u text, d timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE sys.unit(u) WHEN 'weekday' THEN extract(dow FROM d) + 1 WHEN 'millisecond' THEN extract(milliseconds FROM d)::int % 1000
  ELSE date_part(sys.unit(u), d) END::int $$;
CREATE OR REPLACE FUNCTION sys.isdate(text) RETURNS int LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN IF $1 IS NULL OR $1 !~ '\d' THEN RETURN 0; END IF; PERFORM $1::timestamp; RETURN 1; EXCEPTION WHEN others THEN RETURN 0; END $$;
CREATE OR REPLACE FUNCTION sys.isnumeric(text) RETURNS int LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN IF $1 IS NULL THEN RETURN 0; END IF; PERFORM $1::numeric; RETURN 1; EXCEPTION WHEN others THEN RETURN 0; END $$;
CREATE OR REPLACE FUNCTION sys.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1, ' ')) $$;
CREATE OR REPLACE FUNCTION sys.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE WHEN strpos(substr(lower($2), greatest($3, 1)), lower($1)) = 0 THEN 0 ELSE strpos(substr(lower($2), greatest($3, 1)), lower($1)) + greatest($3, 1) - 1 END $$;
CREATE OR REPLACE FUNCTION sys.round(double precision, int) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round($1::numeric, $2)::float8 $$;
CREATE OR REPLACE FUNCTION sys.quotename(text, text DEFAULT '[') RETURNS text LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE WHEN $2 IN ('[', ']') THEN '[' || replace($1, ']', ']]') || ']' WHEN $2 = '"' THEN '"' || replace($1, '"', '""') || '"'
  WHEN $2 = '''' THEN '''' || replace($1, '''', '''''') || '''' ELSE NULL END $$;
-- CONVERT(type, value, style): the value as text in the given style (dates), then cast by the caller.
CREATE OR REPLACE FUNCTION sys.convert_style(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE $2 WHEN 126 THEN to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS') || CASE WHEN extract(milliseconds FROM $1)::numeric % 1000 <> 0 THEN to_char($1, '.MS') ELSE '' END
  WHEN 127 THEN to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS.MS') WHEN 120 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS') WHEN 20 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS')
  WHEN 121 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 21 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 23 THEN to_char($1, 'YYYY-MM-DD')
  WHEN 112 THEN to_char($1, 'YYYYMMDD') WHEN 111 THEN to_char($1, 'YYYY/MM/DD') WHEN 101 THEN to_char($1, 'MM/DD/YYYY')
  WHEN 103 THEN to_char($1, 'DD/MM/YYYY') WHEN 104 THEN to_char($1, 'DD.MM.YYYY') WHEN 108 THEN to_char($1, 'HH24:MI:SS')
  WHEN 110 THEN to_char($1, 'MM-DD-YYYY') WHEN 102 THEN to_char($1, 'YYYY.MM.DD') WHEN 105 THEN to_char($1, 'DD-MM-YYYY')
  ELSE to_char($1, 'Mon DD YYYY HH12:MIAM') END $$;
CREATE OR REPLACE FUNCTION sys.convert_style(date, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT sys.convert_style($1::timestamp, $2) $$;
CREATE OR REPLACE FUNCTION sys.convert_style(text, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION sys.convert_style(numeric, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION sys.convert_style(double precision, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;

-- TRY_CAST / TRY_CONVERT: the value cast to the type of the second argument, or NULL when it does not convert.
CREATE OR REPLACE FUNCTION sys.try_cast(v text, t anyelement) RETURNS anyelement LANGUAGE plpgsql STABLE AS $$
DECLARE r ALIAS FOR $0;
BEGIN EXECUTE format('SELECT %L::%s', v, pg_typeof(t)) INTO r; RETURN r; EXCEPTION WHEN others THEN RETURN NULL; END $$;
-- Object names as T-SQL writes them: '[s].[t]', 's.t', 't', 'tempdb..#t', 'db.dbo.t'.
CREATE OR REPLACE FUNCTION sys.name_parts(n text) RETURNS text[] LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE parts text[] := '{}'; cur text := ''; i int := 1; c text; inb boolean := false;
BEGIN
  IF n IS NULL THEN RETURN NULL; END IF;
  WHILE i <= length(n) LOOP
    c := substr(n, i, 1);
    IF inb THEN IF c = ']' THEN IF substr(n, i + 1, 1) = ']' THEN cur := cur || ']'; i := i + 1; ELSE inb := false; END IF; ELSE cur := cur || c; END IF;
    ELSIF c = '[' THEN inb := true;
    ELSIF c = '"' THEN inb := false;
    ELSIF c = '.' THEN parts := parts || lower(trim(cur)); cur := '';
    ELSE cur := cur || c; END IF;
    i := i + 1;
  END LOOP;
  RETURN parts || lower(trim(cur));
END $$;
CREATE OR REPLACE FUNCTION sys.object_id(n text, t text DEFAULT NULL) RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE p text[] := sys.name_parts(n); nm text; sch text; k int := array_length(p, 1); r int;
BEGIN
  IF p IS NULL THEN RETURN NULL; END IF;
  nm := p[k]; sch := CASE WHEN k >= 2 THEN nullif(p[k - 1], '') END;
  SELECT c.oid::int INTO r FROM pg_class c JOIN pg_namespace s ON s.oid = c.relnamespace
   WHERE c.relname = nm AND c.relkind IN ('r', 'v', 'p', 'm', 'f')
     AND (CASE WHEN left(nm, 1) = '#' THEN s.oid = pg_my_temp_schema() ELSE s.nspname = coalesce(sch, 'dbo') END)
     AND (t IS NULL OR (upper(trim(t)) = 'U' AND c.relkind IN ('r', 'p')) OR (upper(trim(t)) = 'V' AND c.relkind = 'v'));
  RETURN r;
END $$;
CREATE OR REPLACE FUNCTION sys.object_name(int) RETURNS citext LANGUAGE sql STABLE AS $$ SELECT sys.oname(relname::text) FROM pg_class WHERE oid = $1::oid $$;
CREATE OR REPLACE FUNCTION sys.schema_name(int) RETURNS citext LANGUAGE sql STABLE AS $$ SELECT sys.oname(nspname::text) FROM pg_namespace WHERE oid = $1::oid $$;
CREATE OR REPLACE FUNCTION sys.schema_name() RETURNS citext LANGUAGE sql STABLE AS $$ SELECT 'dbo'::citext $$;
CREATE OR REPLACE FUNCTION sys.schema_id(text DEFAULT 'dbo') RETURNS int LANGUAGE sql STABLE AS $$ SELECT oid::int FROM pg_namespace WHERE nspname = lower($1) $$;
CREATE OR REPLACE FUNCTION sys.db_name() RETURNS citext LANGUAGE sql STABLE AS $$ SELECT current_database()::citext $$;
CREATE OR REPLACE FUNCTION sys.ident_current(n text) RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
DECLARE oid_ int := sys.object_id(n); seq text; v numeric; called boolean; st numeric;
BEGIN
  IF oid_ IS NULL THEN RETURN NULL; END IF;
  SELECT pg_get_serial_sequence(oid_::oid::regclass::text, a.attname) INTO seq FROM pg_attribute a
   WHERE a.attrelid = oid_::oid AND a.attnum > 0 AND NOT a.attisdropped AND (a.attidentity <> '' OR pg_get_serial_sequence(oid_::oid::regclass::text, a.attname) IS NOT NULL) LIMIT 1;
  IF seq IS NULL THEN RETURN NULL; END IF;
  EXECUTE 'SELECT last_value, is_called FROM ' || seq INTO v, called;
  IF NOT called THEN SELECT seqstart INTO st FROM pg_sequence WHERE seqrelid = seq::regclass; RETURN st; END IF;
  RETURN v;
END $$;
CREATE OR REPLACE FUNCTION sys.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
CREATE OR REPLACE FUNCTION sys.row_count(int) RETURNS bigint LANGUAGE plpgsql VOLATILE AS $$
DECLARE r bigint; BEGIN EXECUTE 'SELECT count(*) FROM ' || $1::oid::regclass INTO r; RETURN r; END $$;

-- T-SQL type of a PostgreSQL column: (user_type_id, max_length, precision, scale).
CREATE OR REPLACE FUNCTION sys.tsql_type(typ oid, tmod int, OUT type_id int, OUT max_length smallint, OUT prec smallint, OUT scale smallint)
LANGUAGE sql IMMUTABLE AS $$
 SELECT CASE t WHEN 'int4' THEN 56 WHEN 'int8' THEN 127 WHEN 'int2' THEN 52 WHEN 'bool' THEN 104 WHEN 'numeric' THEN 106 WHEN 'float8' THEN 62
   WHEN 'float4' THEN 59 WHEN 'timestamp' THEN 61 WHEN 'timestamptz' THEN 43 WHEN 'date' THEN 40 WHEN 'time' THEN 41 WHEN 'bpchar' THEN 239
   WHEN 'bytea' THEN 165 WHEN 'uuid' THEN 36 ELSE 231 END,
  (CASE t WHEN 'int4' THEN 4 WHEN 'int8' THEN 8 WHEN 'int2' THEN 2 WHEN 'bool' THEN 1 WHEN 'numeric' THEN 17 WHEN 'float8' THEN 8 WHEN 'float4' THEN 4
   WHEN 'timestamp' THEN 8 WHEN 'timestamptz' THEN 10 WHEN 'date' THEN 3 WHEN 'time' THEN 5 WHEN 'uuid' THEN 16
   WHEN 'varchar' THEN CASE WHEN tmod > 4 THEN (tmod - 4) * 2 ELSE -1 END WHEN 'bpchar' THEN CASE WHEN tmod > 4 THEN (tmod - 4) * 2 ELSE 2 END ELSE -1 END)::smallint,
  (CASE t WHEN 'int4' THEN 10 WHEN 'int8' THEN 19 WHEN 'int2' THEN 5 WHEN 'bool' THEN 1 WHEN 'numeric' THEN CASE WHEN tmod > 4 THEN ((tmod - 4) >> 16) & 65535 ELSE 38 END
   WHEN 'float8' THEN 53 WHEN 'float4' THEN 24 WHEN 'timestamp' THEN 23 WHEN 'timestamptz' THEN 34 WHEN 'date' THEN 10 WHEN 'time' THEN 16 ELSE 0 END)::smallint,
  (CASE t WHEN 'numeric' THEN CASE WHEN tmod > 4 THEN (tmod - 4) & 65535 ELSE 0 END WHEN 'timestamp' THEN 3 WHEN 'timestamptz' THEN 7 WHEN 'time' THEN 7 ELSE 0 END)::smallint
 FROM (SELECT typname::text AS t FROM pg_type WHERE oid = typ) x $$;

DROP VIEW IF EXISTS sys.objects, sys.tables, sys.views, sys.schemas, sys.columns, sys.types, sys.indexes, sys.index_columns, sys.partitions,
  sys.databases, sys.sysobjects, tsql_information_schema.tables, tsql_information_schema.columns CASCADE;
CREATE VIEW sys.schemas AS SELECT n.oid::int AS schema_id, sys.oname(n.nspname::text) AS name, 1 AS principal_id FROM pg_namespace n
 WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT LIKE 'xdb:%' AND n.nspname NOT IN ('information_schema', 'tsql_information_schema', 'public');
CREATE VIEW sys.objects AS SELECT c.oid::int AS object_id, sys.oname(c.relname::text) AS name, c.relnamespace::int AS schema_id,
  (CASE WHEN c.relkind IN ('r', 'p') THEN 'U ' ELSE 'V ' END)::char(2) AS type,
  (CASE WHEN c.relkind IN ('r', 'p') THEN 'USER_TABLE' ELSE 'VIEW' END)::citext AS type_desc, 0 AS parent_object_id, false AS is_ms_shipped,
  now()::timestamp(3) AS create_date, now()::timestamp(3) AS modify_date
 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
 WHERE c.relkind IN ('r', 'v', 'p') AND (n.oid = pg_my_temp_schema() OR (n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT LIKE 'xdb:%' AND n.nspname NOT IN ('information_schema', 'tsql_information_schema', 'sys')));
CREATE VIEW sys.sysobjects AS SELECT object_id AS id, name, trim(type)::char(2) AS xtype, trim(type)::char(2) AS type, schema_id AS uid FROM sys.objects;
CREATE VIEW sys.tables AS SELECT object_id, name, schema_id, type, type_desc, create_date, modify_date FROM sys.objects WHERE type = 'U ';
CREATE VIEW sys.views AS SELECT object_id, name, schema_id, type, type_desc, create_date, modify_date FROM sys.objects WHERE type = 'V ';
CREATE VIEW sys.columns AS SELECT a.attrelid::int AS object_id, sys.oname(a.attname::text) AS name, a.attnum::int AS column_id,
  (tt).type_id AS system_type_id, (tt).type_id AS user_type_id, (tt).max_length, (tt).prec::smallint AS precision, (tt).scale::smallint AS scale,
  NOT a.attnotnull AS is_nullable, (a.attidentity <> '' OR coalesce(pg_get_expr(d.adbin, d.adrelid), '') LIKE 'nextval(%') AS is_identity, false AS is_computed
 FROM pg_attribute a JOIN sys.objects o ON o.object_id = a.attrelid::int
  LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
  CROSS JOIN LATERAL (SELECT sys.tsql_type(a.atttypid, a.atttypmod) AS tt) x
 WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sys.types AS SELECT name::citext AS name, system_type_id, user_type_id, max_length::smallint AS max_length, precision::smallint AS precision,
  scale::smallint AS scale, true AS is_nullable, false AS is_user_defined
 FROM (VALUES ('int',56,56,4,10,0),('bigint',127,127,8,19,0),('smallint',52,52,2,5,0),('tinyint',48,48,1,3,0),('bit',104,104,1,1,0),
  ('decimal',106,106,17,38,38),('numeric',108,108,17,38,38),('money',60,60,8,19,4),('float',62,62,8,53,0),('real',59,59,4,24,0),
  ('datetime',61,61,8,23,3),('smalldatetime',58,58,4,16,0),('datetime2',42,42,8,27,7),('datetimeoffset',43,43,10,34,7),('date',40,40,3,10,0),
  ('time',41,41,5,16,7),('char',175,175,8000,0,0),('varchar',167,167,8000,0,0),('nchar',239,239,8000,0,0),('nvarchar',231,231,8000,0,0),
  ('text',35,35,16,0,0),('ntext',99,99,16,0,0),('binary',173,173,8000,0,0),('varbinary',165,165,8000,0,0),('image',34,34,16,0,0),
  ('uniqueidentifier',36,36,16,0,0),('xml',241,241,-1,0,0),('sysname',231,256,256,0,0)) v(name, system_type_id, user_type_id, max_length, precision, scale);
CREATE VIEW sys.indexes AS SELECT i.indrelid::int AS object_id, sys.oname(ic.relname::text) AS name,
  (CASE WHEN i.indisprimary THEN 1 ELSE 1 + row_number() OVER (PARTITION BY i.indrelid ORDER BY i.indexrelid) END)::int AS index_id,
  (CASE WHEN i.indisprimary THEN 1 ELSE 2 END)::smallint AS type, (CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::citext AS type_desc,
  i.indisprimary AS is_primary_key, i.indisunique AS is_unique, (i.indisunique AND NOT i.indisprimary) AS is_unique_constraint, false AS is_disabled, false AS is_hypothetical
 FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid JOIN sys.objects o ON o.object_id = i.indrelid::int;
CREATE VIEW sys.index_columns AS SELECT x.object_id, x.index_id, k.ord::int AS index_column_id, k.attnum::int AS column_id, k.ord::smallint AS key_ordinal,
  false AS is_descending_key, false AS is_included_column, 0 AS partition_ordinal
 FROM (SELECT i.indrelid::int AS object_id, i.indkey, (CASE WHEN i.indisprimary THEN 1 ELSE 1 + row_number() OVER (PARTITION BY i.indrelid ORDER BY i.indexrelid) END)::int AS index_id
       FROM pg_index i JOIN sys.objects o ON o.object_id = i.indrelid::int) x
  CROSS JOIN LATERAL unnest(x.indkey::int2[]) WITH ORDINALITY AS k(attnum, ord);
CREATE VIEW sys.partitions AS SELECT (o.object_id::bigint * 1000 + 1) AS partition_id, o.object_id,
  (CASE WHEN EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = o.object_id::oid AND i.indisprimary) THEN 1 ELSE 0 END)::int AS index_id,
  1 AS partition_number, sys.row_count(o.object_id) AS rows
 FROM sys.objects o WHERE o.type = 'U ';
CREATE VIEW sys.databases AS SELECT sys.oname(d.datname::text) AS name, d.oid::int AS database_id, now()::timestamp(3) AS create_date, 0::smallint AS state,
  'ONLINE'::citext AS state_desc, 150::smallint AS compatibility_level
 FROM pg_database d WHERE d.datallowconn AND d.datname NOT IN ('postgres', 'template0', 'template1');
CREATE VIEW tsql_information_schema.tables AS SELECT current_database()::citext AS table_catalog, sys.oname(n.nspname::text) AS table_schema,
  sys.oname(c.relname::text) AS table_name, (CASE WHEN c.relkind = 'v' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
 WHERE c.relkind IN ('r', 'v', 'p') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT LIKE 'xdb:%' AND n.nspname NOT IN ('information_schema', 'tsql_information_schema', 'sys');
CREATE VIEW tsql_information_schema.columns AS SELECT current_database()::citext AS table_catalog, sys.oname(n.nspname::text) AS table_schema,
  sys.oname(c.relname::text) AS table_name, sys.oname(a.attname::text) AS column_name, a.attnum::int AS ordinal_position,
  pg_get_expr(d.adbin, d.adrelid)::citext AS column_default, (CASE WHEN a.attnotnull THEN 'NO' ELSE 'YES' END)::citext AS is_nullable,
  (SELECT t.name FROM sys.types t WHERE t.user_type_id = (tt).type_id) AS data_type,
  (CASE WHEN (tt).type_id IN (231, 239) THEN CASE WHEN (tt).max_length < 0 THEN -1 ELSE (tt).max_length / 2 END END)::int AS character_maximum_length,
  (CASE WHEN (tt).type_id IN (231, 239) THEN CASE WHEN (tt).max_length < 0 THEN -1 ELSE (tt).max_length END END)::int AS character_octet_length,
  (CASE WHEN (tt).type_id IN (56, 127, 52, 106, 62, 59) THEN (tt).prec END)::smallint AS numeric_precision,
  (CASE WHEN (tt).type_id IN (56, 127, 52, 106) THEN (tt).scale END)::int AS numeric_scale,
  (CASE WHEN (tt).type_id IN (61, 40, 41, 43) THEN (tt).scale END)::smallint AS datetime_precision
 FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
  LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
  CROSS JOIN LATERAL (SELECT sys.tsql_type(a.atttypid, a.atttypmod) AS tt) x
 WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'v', 'p')
  AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT LIKE 'xdb:%' AND n.nspname NOT IN ('information_schema', 'tsql_information_schema', 'sys');
-- SqlBulkCopy asks for the collation of every target column.
CREATE OR REPLACE FUNCTION sys.sp_tablecollations_100(n text) RETURNS TABLE(colid int, name citext, tds_collation_100 bytea, collation_name citext)
LANGUAGE sql STABLE AS $$
 SELECT c.column_id, c.name, CASE WHEN c.user_type_id IN (231, 239) THEN '\x0904d00034'::bytea END,
  CASE WHEN c.user_type_id IN (231, 239) THEN 'SQL_Latin1_General_CP1_CI_AS'::citext END
 FROM sys.columns c WHERE c.object_id = sys.object_id(n) ORDER BY c.column_id $$;
