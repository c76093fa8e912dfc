// Stand-in for Microsoft SQL Server: the few SQL Server built-ins that the server's SQL calls, made as
// PostgreSQL objects in each database (sysobjects, sysdatabases, OBJECT_ID, ISNULL, LEN, GETDATE,
// GETUTCDATE, NEWID, SCOPE_IDENTITY, xml .value(), string +, integer AVG/SUM), and the column notes kept per database.
using System;
using System.Collections.Generic;
using Npgsql;

namespace SqlServerStandIn
{
    static class Helpers
    {
        const string Script = @"
CREATE OR REPLACE FUNCTION public.tds_textcat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'select $1 || $2';
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace WHERE o.oprname = '+' AND n.nspname = 'public') THEN
    CREATE OPERATOR public.+ (leftarg = text, rightarg = text, function = public.tds_textcat);
  END IF;
END $$;
CREATE OR REPLACE FUNCTION public.isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'select coalesce($1, $2)';
CREATE OR REPLACE FUNCTION public.len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'select length(rtrim($1))';
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'select localtimestamp';
CREATE OR REPLACE FUNCTION public.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS 'select (now() at time zone ''utc'')::timestamp';
CREATE OR REPLACE FUNCTION public.newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'select gen_random_uuid()';
CREATE OR REPLACE FUNCTION public.scope_identity() RETURNS bigint LANGUAGE sql VOLATILE AS 'select lastval()';
CREATE OR REPLACE FUNCTION public.tds_xml_value(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS
  'select nullif((xpath(''string('' || $2 || '')'', $1::xml))[1]::text, '''')';
CREATE OR REPLACE FUNCTION public.object_id(text) RETURNS integer LANGUAGE sql STABLE AS
  'select c.oid::int from pg_class c join pg_namespace n on n.oid = c.relnamespace
   where n.nspname = ''public'' and c.relname = lower(replace(replace(regexp_replace($1, ''^.*\.'', ''''), ''['', ''''), '']'', ''''))';
-- AVG and SUM of integers stay integers, as in SQL Server (found first: search_path is public, pg_catalog)
CREATE OR REPLACE FUNCTION public.tds_avg_acc(bigint[], bigint) RETURNS bigint[] LANGUAGE sql IMMUTABLE AS 'select case when $2 is null then $1 else array[$1[1] + 1, $1[2] + $2] end';
CREATE OR REPLACE FUNCTION public.tds_avg_acc(bigint[], integer) RETURNS bigint[] LANGUAGE sql IMMUTABLE AS 'select public.tds_avg_acc($1, $2::bigint)';
CREATE OR REPLACE FUNCTION public.tds_avg_int(bigint[]) RETURNS integer LANGUAGE sql IMMUTABLE AS 'select case when $1[1] = 0 then null else ($1[2] / $1[1])::integer end';
CREATE OR REPLACE FUNCTION public.tds_avg_big(bigint[]) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'select case when $1[1] = 0 then null else $1[2] / $1[1] end';
CREATE OR REPLACE AGGREGATE public.avg(integer) (sfunc = public.tds_avg_acc, stype = bigint[], finalfunc = public.tds_avg_int, initcond = '{0,0}');
CREATE OR REPLACE AGGREGATE public.avg(bigint) (sfunc = public.tds_avg_acc, stype = bigint[], finalfunc = public.tds_avg_big, initcond = '{0,0}');
CREATE OR REPLACE AGGREGATE public.sum(integer) (sfunc = pg_catalog.int4pl, stype = integer);
CREATE OR REPLACE VIEW public.sysobjects AS
  select c.oid::int as id, c.relname::text as name,
    (case c.relkind when 'r' then 'U' when 'v' then 'V' when 'S' then 'SO' else 'K' end)::text as type,
    (case c.relkind when 'r' then 'U' when 'v' then 'V' when 'S' then 'SO' else 'K' end)::text as xtype
  from pg_class c join pg_namespace n on n.oid = c.relnamespace where n.nspname = 'public';
CREATE OR REPLACE VIEW public.sysdatabases AS
  select datname::text as name, oid::int as dbid from pg_database where not datistemplate;
";
        static readonly HashSet<string> ready = new HashSet<string>();
        static readonly Dictionary<string, Dictionary<string, (string orig, string type)>> catalogs =
            new Dictionary<string, Dictionary<string, (string, string)>>();

        /// <summary>Makes the built-ins in a database once per run of the stand-in.</summary>
        public static void Ensure(NpgsqlConnection conn, string database)
        {
            lock (ready)
            {
                if (ready.Contains(database)) return;
                using (var cmd = new NpgsqlCommand(Script, conn)) cmd.ExecuteNonQuery();
                ready.Add(database);
            }
        }

        /// <summary>Column name (lower case) => its T-SQL spelling and type, from the notes that CREATE TABLE left.</summary>
        public static Dictionary<string, (string orig, string type)> Catalog(NpgsqlConnection conn, string database)
        {
            lock (catalogs)
            {
                if (catalogs.TryGetValue(database, out var c)) return c;
                c = new Dictionary<string, (string, string)>();
                using var cmd = new NpgsqlCommand(@"select a.attname::text, d.description from pg_description d
                    join pg_attribute a on a.attrelid = d.objoid and a.attnum = d.objsubid
                    where d.classoid = 'pg_class'::regclass and d.description like 'tds:%'", conn);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var parts = r.GetString(1).Split(':', 3);
                    if (!c.ContainsKey(r.GetString(0)) || parts[1] == "bit" || parts[1] == "tinyint") c[r.GetString(0)] = (parts[2], parts[1]);
                }
                catalogs[database] = c;
                return c;
            }
        }

        public static void Forget(string database)
        {
            lock (catalogs) catalogs.Remove(database);
        }
    }
}
