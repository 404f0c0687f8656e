-- Stand-in for the common framework's database: what PostgreSQL needs to run the SQL Server
-- sort text that modules hand to their procedures.

-- NEWID(): a new value on every call, for a random sort order.
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
