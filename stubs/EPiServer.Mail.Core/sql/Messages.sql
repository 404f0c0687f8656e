-- Stand-in for the mail core's database: mailings and their statistics.
CREATE TABLE IF NOT EXISTS tblEPiServerMailMessage (
    unqID uuid PRIMARY KEY,
    strSubject text NOT NULL,
    strText text,
    strHtml text,
    unqContainerID uuid,
    strFromAddress text,
    strFromName text,
    datCreateDate timestamp NOT NULL DEFAULT localtimestamp,
    datScheduledTime timestamp,
    intCategoryID integer,
    intSiteID integer,
    intRecipients integer NOT NULL DEFAULT 0,
    intOpened integer NOT NULL DEFAULT 0,
    intUniqueOpened integer NOT NULL DEFAULT 0,
    intClicks integer NOT NULL DEFAULT 0,
    intBounced integer NOT NULL DEFAULT 0
);

-- The columns EPiServerMailFactory.ConstructMessage reads.
CREATE OR REPLACE VIEW vwEPiServerMailMessage AS
    SELECT unqID, strSubject, datCreateDate, datScheduledTime, intRecipients, intOpened, intUniqueOpened, intClicks, intBounced
    FROM tblEPiServerMailMessage;

-- The mail core's own settings, such as the account activation status.
CREATE TABLE IF NOT EXISTS tblEPiServerMailSetting (
    strName text PRIMARY KEY,
    strValue text
);

CREATE OR REPLACE FUNCTION spEPiServerMailGetSetting(name text)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT strValue FROM tblEPiServerMailSetting WHERE strName = name
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSetSetting(name text, val text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailSetting (strName, strValue) VALUES (name, val)
    ON CONFLICT (strName) DO UPDATE SET strValue = excluded.strValue
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailAddMessage(id uuid, subject text, body text, html text, containerID uuid, fromAddress text, fromName text,
    scheduledTime timestamp, categoryID integer, siteID integer, recipients integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailMessage (unqID, strSubject, strText, strHtml, unqContainerID, strFromAddress, strFromName, datScheduledTime, intCategoryID, intSiteID, intRecipients)
    VALUES (id, subject, body, html, containerID, fromAddress, fromName, scheduledTime, categoryID, siteID, recipients)
$$;
