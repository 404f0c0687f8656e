-- DalviNexSource: recipient lists saved from member or club searches, their recipients and
-- bounced addresses.
SET check_function_bodies = false;

-- intSiteID -1: a global list. intSearchType: 0 user, 1 club. intListType: 0 dynamic, 1 static.
-- binQuery: the serialized query, as given. intRecipients: the members stored last.
CREATE TABLE IF NOT EXISTS tblEPiServerMailDalviNexRecipientList (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strName text NOT NULL,
    intSiteID integer NOT NULL,
    intSearchType integer NOT NULL,
    intListType integer NOT NULL,
    binQuery bytea,
    intRecipients integer NOT NULL DEFAULT 0,
    datTimeStamp timestamp NOT NULL DEFAULT localtimestamp
);

-- unqGroupID: the batch of the last store, so members no longer found can be removed.
CREATE TABLE IF NOT EXISTS tblEPiServerMailDalviNexRecipient (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    unqListID uuid NOT NULL REFERENCES tblEPiServerMailDalviNexRecipientList (unqID) ON DELETE CASCADE,
    intUserID integer NOT NULL REFERENCES tblEPiServerCommonUser (intID) ON DELETE CASCADE,
    unqGroupID uuid,
    blnUnsubscribed boolean NOT NULL DEFAULT false,
    UNIQUE (unqListID, intUserID)
);

CREATE TABLE IF NOT EXISTS tblEPiServerMailDalviNexBouncedAddress (
    unqListID uuid NOT NULL REFERENCES tblEPiServerMailDalviNexRecipientList (unqID) ON DELETE CASCADE,
    strAddress text NOT NULL
);

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexAddRecipientList(name text, siteID integer, searchType integer, listType integer, query bytea)
RETURNS uuid LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailDalviNexRecipientList (strName, intSiteID, intSearchType, intListType, binQuery)
    VALUES (name, siteID, searchType, listType, query) RETURNING unqID
$$;

-- Columns: 0 ID, 1 name, 2 time stamp, 3 search type, 4 list type, 5 query, 6 recipients stored.
CREATE OR REPLACE VIEW vwEPiServerMailDalviNexRecipientList AS
    SELECT unqID, strName, datTimeStamp, intSearchType, intListType, binQuery, intRecipients
    FROM tblEPiServerMailDalviNexRecipientList;

-- As the view, with 7 the number of lists in all. A site's lists are its own and the global ones;
-- site -1 gives every list. The sort text is SQL Server's ORDER BY text built by DalviNexSource;
-- page numbers start at 1, and a page or page size below 1 gives all lists.
CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexGetRecipientLists(siteID integer, page integer, pageSize integer, sort text)
RETURNS TABLE (unqID uuid, strName text, datTimeStamp timestamp, intSearchType integer, intListType integer, binQuery bytea, intRecipients integer, intTotal integer)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT unqID, strName, datTimeStamp, intSearchType, intListType, binQuery, intRecipients, (count(*) OVER ())::integer
         FROM tblEPiServerMailDalviNexRecipientList
         WHERE $1 = -1 OR intSiteID IN ($1, -1)
         ORDER BY ' || coalesce(nullif(trim(sort), ''), 'tblEPiServerMailDalviNexRecipientList.strName') || '
         LIMIT $2 OFFSET $3'
    USING siteID,
          CASE WHEN page < 1 OR pageSize < 1 THEN NULL ELSE pageSize END,
          CASE WHEN page < 1 OR pageSize < 1 THEN 0 ELSE (page - 1)::bigint * pageSize END;
END
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexGetRecipientList(id uuid)
RETURNS SETOF vwEPiServerMailDalviNexRecipientList LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailDalviNexRecipientList WHERE unqID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexGetRecipientListByName(name text)
RETURNS SETOF vwEPiServerMailDalviNexRecipientList LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailDalviNexRecipientList WHERE strName = name
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexRemoveRecipientList(id uuid)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailDalviNexRecipientList WHERE unqID = id
$$;

-- Columns: 0 ID, 1 e-mail, 2 unsubscribed, 3 list ID, 4 given name, 5 surname, 6 alias, 7 user
-- ID, 8 user name.
CREATE OR REPLACE VIEW vwEPiServerMailDalviNexRecipient AS
    SELECT r.unqID, u.strEMail, r.blnUnsubscribed, r.unqListID, u.strGivenName, u.strSurName, u.strAlias, u.intID, u.strUserName
    FROM tblEPiServerMailDalviNexRecipient r JOIN tblEPiServerCommonUser u ON u.intID = r.intUserID;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexGetRecipient(id uuid)
RETURNS SETOF vwEPiServerMailDalviNexRecipient LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailDalviNexRecipient WHERE unqID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexGetRecipients(listID uuid)
RETURNS SETOF vwEPiServerMailDalviNexRecipient LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailDalviNexRecipient WHERE unqListID = listID ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexSetRecipientUnsubscribed(id uuid, unsubscribed boolean)
RETURNS void LANGUAGE sql AS $$
    UPDATE tblEPiServerMailDalviNexRecipient SET blnUnsubscribed = unsubscribed WHERE unqID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexAddBouncedAddress(listID uuid, address text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailDalviNexBouncedAddress (unqListID, strAddress) VALUES (listID, address)
$$;

-- Stores a member in a list as part of a batch; a member already there keeps its ID and state.
CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexAddRecipient(listID uuid, userID integer, groupID uuid)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailDalviNexRecipient (unqListID, intUserID, unqGroupID) VALUES (listID, userID, groupID)
    ON CONFLICT (unqListID, intUserID) DO UPDATE SET unqGroupID = excluded.unqGroupID
$$;

-- After a batch: the members not in it leave the list, and the list's count is stored.
CREATE OR REPLACE FUNCTION spEPiServerMailDalviNexPostAddRecipients(listID uuid, groupID uuid)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailDalviNexRecipient WHERE unqListID = listID AND unqGroupID IS DISTINCT FROM groupID;
    UPDATE tblEPiServerMailDalviNexRecipientList
    SET intRecipients = (SELECT count(*) FROM tblEPiServerMailDalviNexRecipient WHERE unqListID = listID)
    WHERE unqID = listID;
$$;
