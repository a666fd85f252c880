-- Stand-in for SQL Server for this project (AlviZo SRM): PostgreSQL functions and operators that give T-SQL's meaning.
-- Loaded once into the fresh cluster by the TDS server before it serves; the rewriter (Rewriter.cs) relies on them.

-- Strings in CREATE TABLE become citext: equality, ORDER BY and LIKE ignore case as SQL Server's default collation does.
CREATE EXTENSION IF NOT EXISTS citext;

-- bit columns are boolean; T-SQL assigns 1/0 to them (INSERT/UPDATE/DEFAULT) and reads them back as C# bool.
UPDATE pg_cast SET castcontext = 'a'
 WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
UPDATE pg_cast SET castcontext = 'a'
 WHERE castsource = 'boolean'::regtype AND casttarget = 'integer'::regtype;

-- IsLock=1, IsLock<>0: boolean compared with a number.
CREATE FUNCTION tsql_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION tsql_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION tsql_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION tsql_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_ne, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_ne, NEGATOR = =);

-- a.WorkPoint=1001: SQL Server converts the string to the number; a string that is no number matches nothing here.
CREATE FUNCTION tsql_num(text) RETURNS numeric LANGUAGE sql IMMUTABLE STRICT AS
$$ SELECT CASE WHEN $1 ~ '^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)\s*$' THEN trim($1)::numeric END $$;
CREATE FUNCTION tsql_eq(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_num($1) = $2';
CREATE FUNCTION tsql_ne(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_num($1) <> $2';
CREATE FUNCTION tsql_eq(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = tsql_num($2)';
CREATE FUNCTION tsql_ne(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> tsql_num($2)';
CREATE FUNCTION tsql_eq(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_num($1) = $2';
CREATE FUNCTION tsql_ne(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT tsql_num($1) <> $2';
CREATE FUNCTION tsql_eq(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = tsql_num($2)';
CREATE FUNCTION tsql_ne(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> tsql_num($2)';
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = numeric, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = text, RIGHTARG = numeric, FUNCTION = tsql_ne, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = numeric, RIGHTARG = text, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = numeric, RIGHTARG = text, FUNCTION = tsql_ne, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_ne, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_eq, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_ne, NEGATOR = =);

-- 'a' + b: string concatenation; NULL in any part gives NULL, as on SQL Server (CONCAT_NULL_YIELDS_NULL).
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);

-- GETDATE() and friends: one value per statement, as SQL Server's runtime constants.
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT date_trunc('milliseconds', statement_timestamp()::timestamp) $$;
CREATE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT statement_timestamp()::timestamp';
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp() AT TIME ZONE 'UTC' $$;
CREATE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';

-- SCOPE_IDENTITY() / @@IDENTITY: the last identity value of this session, NULL before any.
CREATE FUNCTION tsql_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
$$ BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;

-- LEN ignores trailing blanks; CHARINDEX is 1-based, 0 when absent, case-insensitive.
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1, ' ')) $$;
CREATE FUNCTION len(uuid) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT 36';
CREATE FUNCTION len(numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length($1::text)';
CREATE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos(lower($2), lower($1))';
CREATE FUNCTION charindex(text, text, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS
$$ SELECT CASE WHEN $3 <= 1 THEN strpos(lower($2), lower($1))
               WHEN strpos(lower(substr($2, $3)), lower($1)) = 0 THEN 0
               ELSE strpos(lower(substr($2, $3)), lower($1)) + $3 - 1 END $$;

-- DATEADD(day, n, d): the rewriter quotes the unit ('day', 'month', ...).
CREATE FUNCTION dateadd(text, double precision, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS
$$ SELECT $3 + CASE $1
     WHEN 'quarter' THEN make_interval(months => 3 * trunc($2)::int)
     WHEN 'week' THEN make_interval(days => 7 * trunc($2)::int)
     WHEN 'dayofyear' THEN make_interval(days => trunc($2)::int)
     WHEN 'weekday' THEN make_interval(days => trunc($2)::int)
     WHEN 'millisecond' THEN trunc($2) * interval '1 millisecond'
     ELSE trunc($2) * ('1 ' || $1)::interval END $$;
CREATE FUNCTION dateadd(text, double precision, text) RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT dateadd($1, $2, $3::timestamp)';

-- DATEDIFF(unit, a, b): boundaries crossed, as SQL Server counts them.
CREATE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS
$$ SELECT (CASE $1
     WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
     WHEN 'quarter' THEN (extract(year FROM $3) - extract(year FROM $2)) * 4 + extract(quarter FROM $3) - extract(quarter FROM $2)
     WHEN 'month' THEN (extract(year FROM $3) - extract(year FROM $2)) * 12 + extract(month FROM $3) - extract(month FROM $2)
     WHEN 'week' THEN (date_trunc('week', $3 + interval '1 day')::date - date_trunc('week', $2 + interval '1 day')::date) / 7
     WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
     WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
     WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))
     WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000
     ELSE $3::date - $2::date END)::integer $$;
CREATE FUNCTION datediff(text, text, text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT datediff($1, $2::timestamp, $3::timestamp)';
CREATE FUNCTION datediff(text, timestamp, text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT datediff($1, $2, $3::timestamp)';
CREATE FUNCTION datediff(text, text, timestamp) RETURNS integer LANGUAGE sql STABLE AS 'SELECT datediff($1, $2::timestamp, $3)';

CREATE FUNCTION datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS
$$ SELECT (CASE $1 WHEN 'weekday' THEN extract(dow FROM $2) + 1
                   WHEN 'dayofyear' THEN extract(doy FROM $2)
                   WHEN 'millisecond' THEN extract(milliseconds FROM $2)::int % 1000
                   ELSE date_part($1, $2) END)::integer $$;
CREATE FUNCTION datepart(text, text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT datepart($1, $2::timestamp)';
CREATE FUNCTION year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::integer';
CREATE FUNCTION month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::integer';
CREATE FUNCTION day(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::integer';

-- CONVERT(varchar(100), d, 23) and the other styles; a string is returned as it is, as SQL Server does.
CREATE FUNCTION tsql_style(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT to_char($1, CASE $2
     WHEN 1 THEN 'MM/DD/YY' WHEN 101 THEN 'MM/DD/YYYY'
     WHEN 2 THEN 'YY.MM.DD' WHEN 102 THEN 'YYYY.MM.DD'
     WHEN 3 THEN 'DD/MM/YY' WHEN 103 THEN 'DD/MM/YYYY'
     WHEN 4 THEN 'DD.MM.YY' WHEN 104 THEN 'DD.MM.YYYY'
     WHEN 5 THEN 'DD-MM-YY' WHEN 105 THEN 'DD-MM-YYYY'
     WHEN 8 THEN 'HH24:MI:SS' WHEN 108 THEN 'HH24:MI:SS' WHEN 24 THEN 'HH24:MI:SS'
     WHEN 10 THEN 'MM-DD-YY' WHEN 110 THEN 'MM-DD-YYYY'
     WHEN 11 THEN 'YY/MM/DD' WHEN 111 THEN 'YYYY/MM/DD'
     WHEN 12 THEN 'YYMMDD' WHEN 112 THEN 'YYYYMMDD'
     WHEN 114 THEN 'HH24:MI:SS:MS'
     WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS'
     WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 121 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
     WHEN 23 THEN 'YYYY-MM-DD'
     WHEN 126 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
     ELSE 'Mon DD YYYY FMHH12:MIAM' END) $$;
CREATE FUNCTION tsql_style(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE FUNCTION tsql_style(numeric, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
