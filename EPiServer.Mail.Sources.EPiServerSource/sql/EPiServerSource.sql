-- EPiServerSource: the CMS users as recipients, and which of them have unsubscribed.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerMailEPiServerRecipientUnsubscribed (
    unqUserID uuid PRIMARY KEY
);

-- Columns: 0 unsubscribed, 1 user ID, 2 e-mail, 3 first name, 4 last name.
CREATE OR REPLACE FUNCTION spEPiServerMailGetEPiServerAllRecipients()
RETURNS TABLE (blnUnsubscribed boolean, unqID uuid, strEmail text, strFirstName text, strLastName text)
LANGUAGE sql STABLE AS $$
    SELECT u.unqID IN (SELECT unqUserID FROM tblEPiServerMailEPiServerRecipientUnsubscribed),
           u.unqID, u.strEmail, u.strFirstName, u.strLastName
    FROM tblCMSUser u
    ORDER BY u.strUserName
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailGetEPiServerRecipient(id uuid)
RETURNS TABLE (blnUnsubscribed boolean, unqID uuid, strEmail text, strFirstName text, strLastName text)
LANGUAGE sql STABLE AS $$
    SELECT * FROM spEPiServerMailGetEPiServerAllRecipients() r WHERE r.unqID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailGetEPiServerAllRecipientsCount()
RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM tblCMSUser
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSetEPiServerRecipientUnsubscribed(id uuid, unsubscribed boolean)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailEPiServerRecipientUnsubscribed WHERE unqUserID = id;
    INSERT INTO tblEPiServerMailEPiServerRecipientUnsubscribed (unqUserID) SELECT id WHERE unsubscribed;
$$;
