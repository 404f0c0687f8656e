-- Stand-in for the common framework's database: what PostgreSQL needs to run the SQL Server
-- sort text that modules hand to their procedures.

-- NEWID(): a new value on every call, for a random sort order.
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';

-- Members, their attributes and attribute values, and their module access rights.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerCommonUser (
    intID serial PRIMARY KEY,
    strUserName text NOT NULL UNIQUE,
    strGivenName text,
    strSurName text,
    strAlias text,
    strEMail text
);

CREATE TABLE IF NOT EXISTS tblEPiServerCommonAttribute (
    intID serial PRIMARY KEY,
    strName text NOT NULL,
    strOwnerType text NOT NULL,
    strValueType text NOT NULL,
    blnHidden boolean NOT NULL DEFAULT false,
    UNIQUE (strName, strOwnerType)
);

-- Member attribute values, kept as text; a value is found by its attribute's name.
CREATE TABLE IF NOT EXISTS tblEPiServerCommonUserAttributeValue (
    intUserID integer NOT NULL REFERENCES tblEPiServerCommonUser (intID) ON DELETE CASCADE,
    strName text NOT NULL,
    strValue text,
    PRIMARY KEY (intUserID, strName)
);

CREATE TABLE IF NOT EXISTS tblEPiServerCommonModuleAccess (
    intUserID integer NOT NULL REFERENCES tblEPiServerCommonUser (intID) ON DELETE CASCADE,
    strModule text NOT NULL,
    blnRead boolean NOT NULL DEFAULT false,
    blnCreate boolean NOT NULL DEFAULT false,
    blnChange boolean NOT NULL DEFAULT false,
    blnAdministrate boolean NOT NULL DEFAULT false,
    PRIMARY KEY (intUserID, strModule)
);

-- The members whose attribute names[i] holds vals[i], for every i.
CREATE OR REPLACE FUNCTION spEPiServerCommonUserQuery(names text[], vals text[])
RETURNS TABLE (intID integer, strUserName text, strGivenName text, strSurName text, strAlias text, strEMail text)
LANGUAGE sql STABLE AS $$
    SELECT u.intID, u.strUserName, u.strGivenName, u.strSurName, u.strAlias, u.strEMail
    FROM tblEPiServerCommonUser u
    WHERE NOT EXISTS (
        SELECT 1 FROM unnest(names, vals) c (n, v)
        WHERE NOT EXISTS (SELECT 1 FROM tblEPiServerCommonUserAttributeValue a WHERE a.intUserID = u.intID AND a.strName = c.n AND a.strValue = c.v))
    ORDER BY u.intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonGetUserByName(name text)
RETURNS TABLE (intID integer, strUserName text, strGivenName text, strSurName text, strAlias text, strEMail text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strUserName, strGivenName, strSurName, strAlias, strEMail FROM tblEPiServerCommonUser WHERE strUserName = name
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonGetUserAttributeValues(id integer)
RETURNS TABLE (strName text, strValue text)
LANGUAGE sql STABLE AS $$
    SELECT strName, strValue FROM tblEPiServerCommonUserAttributeValue WHERE intUserID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonSetUserAttributeValue(id integer, name text, val text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerCommonUserAttributeValue (intUserID, strName, strValue) VALUES (id, name, val)
    ON CONFLICT (intUserID, strName) DO UPDATE SET strValue = excluded.strValue
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonUpdateUser(id integer, givenName text, surName text, alias text, email text)
RETURNS void LANGUAGE sql AS $$
    UPDATE tblEPiServerCommonUser SET strGivenName = givenName, strSurName = surName, strAlias = alias, strEMail = email WHERE intID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonGetAttributes(ownerType text)
RETURNS TABLE (strName text, strValueType text, blnHidden boolean)
LANGUAGE sql STABLE AS $$
    SELECT strName, strValueType, blnHidden FROM tblEPiServerCommonAttribute WHERE strOwnerType = ownerType ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonAddAttribute(name text, ownerType text, valueType text, hidden boolean)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerCommonAttribute (strName, strOwnerType, strValueType, blnHidden) VALUES (name, ownerType, valueType, hidden)
$$;

-- Columns: read, create, change, administrate.
CREATE OR REPLACE FUNCTION spEPiServerCommonGetModuleAccessRights(id integer, module text)
RETURNS TABLE (blnRead boolean, blnCreate boolean, blnChange boolean, blnAdministrate boolean)
LANGUAGE sql STABLE AS $$
    SELECT blnRead, blnCreate, blnChange, blnAdministrate FROM tblEPiServerCommonModuleAccess WHERE intUserID = id AND strModule = module
$$;

-- Categories: a tree of names.
CREATE TABLE IF NOT EXISTS tblEPiServerCommonCategory (
    intID serial PRIMARY KEY,
    strName text NOT NULL,
    intParentID integer REFERENCES tblEPiServerCommonCategory (intID) ON DELETE CASCADE
);

-- Columns: 0 ID, 1 name.
CREATE OR REPLACE FUNCTION spEPiServerCommonGetCategory(id integer)
RETURNS TABLE (intID integer, strName text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName FROM tblEPiServerCommonCategory WHERE intID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonGetChildCategories(id integer)
RETURNS TABLE (intID integer, strName text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName FROM tblEPiServerCommonCategory WHERE intParentID = id ORDER BY strName
$$;

-- The category whose names from the root, joined by '/', are the path.
CREATE OR REPLACE FUNCTION spEPiServerCommonGetCategoryByPath(path text)
RETURNS TABLE (intID integer, strName text)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE tree (intID, strName, strPath) AS (
        SELECT intID, strName, strName FROM tblEPiServerCommonCategory WHERE intParentID IS NULL
        UNION ALL
        SELECT c.intID, c.strName, t.strPath || '/' || c.strName FROM tblEPiServerCommonCategory c JOIN tree t ON c.intParentID = t.intID
    )
    SELECT intID, strName FROM tree WHERE strPath = path ORDER BY intID LIMIT 1
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommonAddCategory(name text, parentID integer)
RETURNS integer LANGUAGE sql AS $$
    INSERT INTO tblEPiServerCommonCategory (strName, intParentID) VALUES (name, parentID) RETURNING intID
$$;
