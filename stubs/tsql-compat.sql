-- Stand-in for the T-SQL built-ins that the project's raw SQL uses, on PostgreSQL.
CREATE FUNCTION public.isnull(anyelement, anyelement) RETURNS anyelement
    AS 'SELECT coalesce($1, $2)' LANGUAGE sql IMMUTABLE;
