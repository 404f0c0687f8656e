-- Stand-in for the mail core's database: the sites, and the members' rights on them.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerMailSite (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE IF NOT EXISTS tblEPiServerMailSiteAccess (
    intSiteID integer NOT NULL REFERENCES tblEPiServerMailSite (intID) ON DELETE CASCADE,
    intUserID integer NOT NULL REFERENCES tblEPiServerCommonUser (intID) ON DELETE CASCADE,
    blnRead boolean NOT NULL DEFAULT false,
    blnCreate boolean NOT NULL DEFAULT false,
    blnChange boolean NOT NULL DEFAULT false,
    blnAdministrate boolean NOT NULL DEFAULT false,
    PRIMARY KEY (intSiteID, intUserID)
);

CREATE OR REPLACE FUNCTION spEPiServerMailGetSites()
RETURNS TABLE (intID integer, strName text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName FROM tblEPiServerMailSite ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailAddSite(name text)
RETURNS integer LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailSite (strName) VALUES (name) RETURNING intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailRemoveSite(id integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailSite WHERE intID = id
$$;

-- Columns: read, create, change, administrate.
CREATE OR REPLACE FUNCTION spEPiServerMailGetSiteAccessRights(siteID integer, userID integer)
RETURNS TABLE (blnRead boolean, blnCreate boolean, blnChange boolean, blnAdministrate boolean)
LANGUAGE sql STABLE AS $$
    SELECT blnRead, blnCreate, blnChange, blnAdministrate FROM tblEPiServerMailSiteAccess WHERE intSiteID = siteID AND intUserID = userID
$$;
