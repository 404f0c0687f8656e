-- CMSContentSourceHandler: the page (and its version) each mailing was sent from.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerMailCMSContentSource (
    unqMessageID uuid PRIMARY KEY REFERENCES tblEPiServerMailMessage (unqID) ON DELETE CASCADE,
    intPageID integer NOT NULL,
    intWorkID integer NOT NULL
);

-- Returns the message ID once recorded.
CREATE OR REPLACE FUNCTION spEPiServerMailCMSContentSourceAddMessage(messageID uuid, pageID integer, workID integer)
RETURNS uuid LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailCMSContentSource (unqMessageID, intPageID, intWorkID) VALUES (messageID, pageID, workID)
    ON CONFLICT (unqMessageID) DO UPDATE SET intPageID = excluded.intPageID, intWorkID = excluded.intWorkID
    RETURNING unqMessageID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailCMSContentSourceGetPageByMessageID(messageID uuid)
RETURNS TABLE (intPageID integer) LANGUAGE sql STABLE AS $$
    SELECT intPageID FROM tblEPiServerMailCMSContentSource WHERE unqMessageID = messageID
$$;

-- The messages of the pages in the list of IDs, each followed by a comma ("12,45,"), oldest first,
-- in the columns EPiServerMailFactory.ConstructMessage reads.
CREATE OR REPLACE FUNCTION spEPiServerMailCMSContentSourceGetMessagesByPageID(pageIDs text)
RETURNS SETOF vwEPiServerMailMessage LANGUAGE sql STABLE AS $$
    SELECT m.* FROM vwEPiServerMailMessage m
    JOIN tblEPiServerMailCMSContentSource s ON s.unqMessageID = m.unqID
    WHERE s.intPageID = ANY (string_to_array(trim(trailing ',' from pageIDs), ',')::integer[])
    ORDER BY m.datCreateDate, m.unqID
$$;
