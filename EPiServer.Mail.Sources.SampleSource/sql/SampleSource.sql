-- SampleSource: the sample mailing lists, their subscribers and subscriptions.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerMailSampleRecipientSourceMailingLists (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strName text NOT NULL,
    datCreateDate timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE IF NOT EXISTS tblEPiServerMailSampleRecipientSourceSubscribers (
    intID serial PRIMARY KEY,
    strGivenName text,
    strSurname text,
    strEmail text NOT NULL
);

CREATE TABLE IF NOT EXISTS tblEPiServerMailSampleRecipientSourceSubscriptions (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    unqMailingListID uuid NOT NULL REFERENCES tblEPiServerMailSampleRecipientSourceMailingLists (unqID) ON DELETE CASCADE,
    intSubscriberID integer NOT NULL REFERENCES tblEPiServerMailSampleRecipientSourceSubscribers (intID) ON DELETE CASCADE,
    blnSubscribed boolean NOT NULL DEFAULT true
);

-- Columns: 0 ID, 1 name, 2 recipient count, 3 create date, 4 total number of lists. The sort
-- text is SQL Server's ORDER BY text built by SampleSource; page numbers start at 1, and a page
-- or page size below 1 gives all lists.
CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetMailingLists(page integer, pageSize integer, sort text)
RETURNS TABLE (unqID uuid, strName text, intRecipients integer, datCreateDate timestamp, intTotal integer)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT tblEPiServerMailSampleRecipientSourceMailingLists.unqID, tblEPiServerMailSampleRecipientSourceMailingLists.strName,
                (SELECT count(*) FROM tblEPiServerMailSampleRecipientSourceSubscriptions
                 WHERE tblEPiServerMailSampleRecipientSourceSubscriptions.unqMailingListID = tblEPiServerMailSampleRecipientSourceMailingLists.unqID)::integer,
                tblEPiServerMailSampleRecipientSourceMailingLists.datCreateDate, (count(*) OVER ())::integer
         FROM tblEPiServerMailSampleRecipientSourceMailingLists
         ORDER BY ' || coalesce(nullif(trim(sort), ''), 'tblEPiServerMailSampleRecipientSourceMailingLists.strName') || '
         LIMIT $1 OFFSET $2'
    USING CASE WHEN page < 1 OR pageSize < 1 THEN NULL ELSE pageSize END,
          CASE WHEN page < 1 OR pageSize < 1 THEN 0 ELSE (page - 1)::bigint * pageSize END;
END
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetMailingListByID(id uuid)
RETURNS TABLE (unqID uuid, strName text, intRecipients integer, datCreateDate timestamp)
LANGUAGE sql STABLE AS $$
    SELECT l.unqID, l.strName,
           (SELECT count(*) FROM tblEPiServerMailSampleRecipientSourceSubscriptions s WHERE s.unqMailingListID = l.unqID)::integer,
           l.datCreateDate
    FROM tblEPiServerMailSampleRecipientSourceMailingLists l
    WHERE l.unqID = id
$$;

-- Columns: 0 subscriber ID, 1 given name, 2 surname, 3 e-mail, 4 unsubscribed, 5 subscription
-- ID (the recipient's ID), 6 mailing list ID.
CREATE OR REPLACE VIEW vwEPiServerMailSampleRecipientSourceRecipients AS
    SELECT r.intID AS intSubscriberID, r.strGivenName, r.strSurname, r.strEmail, NOT s.blnSubscribed AS blnUnsubscribed, s.unqID, s.unqMailingListID
    FROM tblEPiServerMailSampleRecipientSourceSubscriptions s
    JOIN tblEPiServerMailSampleRecipientSourceSubscribers r ON r.intID = s.intSubscriberID;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetRecipientsByMailingList(id uuid)
RETURNS SETOF vwEPiServerMailSampleRecipientSourceRecipients
LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailSampleRecipientSourceRecipients WHERE unqMailingListID = id ORDER BY strEmail
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetRecipientBySubscriptionID(id uuid)
RETURNS SETOF vwEPiServerMailSampleRecipientSourceRecipients
LANGUAGE sql STABLE AS $$
    SELECT * FROM vwEPiServerMailSampleRecipientSourceRecipients WHERE unqID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceUpdateSubscribed(id uuid, subscribed boolean)
RETURNS void LANGUAGE sql AS $$
    UPDATE tblEPiServerMailSampleRecipientSourceSubscriptions SET blnSubscribed = subscribed WHERE unqID = id
$$;
