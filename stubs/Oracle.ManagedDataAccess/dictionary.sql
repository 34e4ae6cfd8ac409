-- Setup for the Oracle stand-in (stubs/Oracle.ManagedDataAccess): run once, as the database's owner, in the
-- PostgreSQL database that plays the Oracle service (its name is the source's SERVICE_NAME):
--   psql -h HOST -p PORT -U USER -d SERVICE_NAME -f dictionary.sql
-- It creates, in schema sys, the Oracle dictionary views EvveRo's Oracle reader selects from (only the columns
-- it reads), over information_schema/pg_catalog, with PostgreSQL types named as Oracle names them, and puts sys
-- last on the database's search_path, as Oracle's public synonyms are. Owners are the PostgreSQL schemas.
CREATE SCHEMA IF NOT EXISTS sys;

CREATE OR REPLACE VIEW sys.all_tables AS
SELECT t.table_schema::varchar AS owner, t.table_name::varchar AS table_name
FROM information_schema.tables t
WHERE t.table_type = 'BASE TABLE' AND t.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');

CREATE OR REPLACE VIEW sys.all_views AS
SELECT t.table_schema::varchar AS owner, t.table_name::varchar AS view_name
FROM information_schema.tables t
WHERE t.table_type = 'VIEW' AND t.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');

CREATE OR REPLACE VIEW sys.all_tab_cols AS
SELECT c.table_schema::varchar AS owner, c.table_name::varchar AS table_name, c.column_name::varchar AS column_name,
       (CASE c.data_type
            WHEN 'character varying' THEN 'VARCHAR2' WHEN 'character' THEN 'CHAR' WHEN 'text' THEN 'CLOB'
            WHEN 'smallint' THEN 'NUMBER' WHEN 'integer' THEN 'NUMBER' WHEN 'bigint' THEN 'NUMBER' WHEN 'numeric' THEN 'NUMBER'
            WHEN 'real' THEN 'FLOAT' WHEN 'double precision' THEN 'FLOAT' WHEN 'boolean' THEN 'BOOLEAN'
            WHEN 'date' THEN 'DATE' WHEN 'timestamp without time zone' THEN 'TIMESTAMP'
            WHEN 'timestamp with time zone' THEN 'TIMESTAMP WITH TIME ZONE' WHEN 'bytea' THEN 'BLOB'
            ELSE upper(c.data_type) END)::varchar AS data_type,
       (CASE WHEN c.character_maximum_length IS NOT NULL THEN c.character_maximum_length
             WHEN c.data_type IN ('smallint', 'integer', 'bigint', 'numeric', 'real', 'double precision') THEN 22
             WHEN c.data_type = 'date' THEN 7 WHEN c.data_type LIKE 'timestamp%' THEN 11 WHEN c.data_type = 'boolean' THEN 1
             ELSE 4000 END)::integer AS data_length,
       (CASE c.data_type WHEN 'smallint' THEN 5 WHEN 'integer' THEN 10 WHEN 'bigint' THEN 19
             WHEN 'numeric' THEN c.numeric_precision END)::integer AS data_precision,
       (CASE WHEN c.data_type IN ('smallint', 'integer', 'bigint') THEN 0
             WHEN c.data_type = 'numeric' THEN c.numeric_scale END)::integer AS data_scale,
       (CASE c.is_nullable WHEN 'YES' THEN 'Y' ELSE 'N' END)::varchar AS nullable,
       'NO'::varchar AS hidden_column
FROM information_schema.columns c
WHERE c.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');

-- Constraints of the tables the connected user can read, as in Oracle. Names are
-- schema-qualified so that all_cons_columns, joined on the name alone, cannot match another schema's.
CREATE OR REPLACE VIEW sys.all_constraints AS
SELECT n.nspname::varchar AS owner, r.relname::varchar AS table_name,
       (n.nspname || '.' || k.conname)::varchar AS constraint_name,
       (CASE k.contype WHEN 'f' THEN 'R' ELSE upper(k.contype::text) END)::varchar AS constraint_type
FROM pg_constraint k JOIN pg_class r ON r.oid = k.conrelid JOIN pg_namespace n ON n.oid = r.relnamespace
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'sys') AND has_table_privilege(r.oid, 'SELECT');

CREATE OR REPLACE VIEW sys.all_cons_columns AS
SELECT (n.nspname || '.' || k.conname)::varchar AS constraint_name, a.attname::varchar AS column_name,
       c.ord::integer AS position
FROM pg_constraint k JOIN pg_class r ON r.oid = k.conrelid JOIN pg_namespace n ON n.oid = r.relnamespace
CROSS JOIN LATERAL unnest(k.conkey) WITH ORDINALITY AS c(attnum, ord)
JOIN pg_attribute a ON a.attrelid = k.conrelid AND a.attnum = c.attnum
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'sys') AND has_table_privilege(r.oid, 'SELECT');

GRANT USAGE ON SCHEMA sys TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET search_path = "$user", public, sys', current_database()); END $$;
