-- Stand-in for the CMS's page store: pages (a tree), their HTML, and their versions.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblCMSPage (
    intID serial PRIMARY KEY,
    intParentID integer REFERENCES tblCMSPage (intID) ON DELETE CASCADE,
    strName text NOT NULL,
    strHtml text,
    blnPendingPublish boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS tblCMSPageVersion (
    intWorkID serial PRIMARY KEY,
    intPageID integer NOT NULL REFERENCES tblCMSPage (intID) ON DELETE CASCADE,
    blnPublished boolean NOT NULL DEFAULT false
);

-- Columns: 0 ID, 1 name, 2 pending publish. Page 0 is the root above the top pages.
CREATE OR REPLACE FUNCTION spCMSGetPage(id integer)
RETURNS TABLE (intID integer, strName text, blnPendingPublish boolean)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName, blnPendingPublish FROM tblCMSPage WHERE intID = id
$$;

CREATE OR REPLACE FUNCTION spCMSGetChildren(id integer)
RETURNS TABLE (intID integer, strName text, blnPendingPublish boolean)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName, blnPendingPublish FROM tblCMSPage WHERE intParentID IS NOT DISTINCT FROM nullif(id, 0) ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spCMSGetPageHtml(id integer)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT strHtml FROM tblCMSPage WHERE intID = id
$$;

-- The work ID of the page's published version, or null.
CREATE OR REPLACE FUNCTION spCMSGetPublishedVersion(id integer)
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT max(intWorkID) FROM tblCMSPageVersion WHERE intPageID = id AND blnPublished
$$;
