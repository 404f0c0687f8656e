-- The subscribe page's procedures over SampleSource's tables.
SET check_function_bodies = false;

-- Columns: 0 subscriber ID, 1 given name, 2 surname, 3 e-mail.
CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetSubscribersByEmail(email text)
RETURNS TABLE (intID integer, strGivenName text, strSurname text, strEmail text)
LANGUAGE sql STABLE AS $$
    SELECT intID, coalesce(strGivenName, ''), coalesce(strSurname, ''), strEmail
    FROM tblEPiServerMailSampleRecipientSourceSubscribers WHERE strEmail = email ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceGetSubscriptionsBySubscriberID(id integer)
RETURNS TABLE (unqMailingListID uuid)
LANGUAGE sql STABLE AS $$
    SELECT unqMailingListID FROM tblEPiServerMailSampleRecipientSourceSubscriptions WHERE intSubscriberID = id
$$;

-- Removes the subscriber with all its subscriptions.
CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceRemoveSubscriber(id integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailSampleRecipientSourceSubscribers WHERE intID = id
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceAddSubscriber(givenName text, surname text, email text)
RETURNS integer LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailSampleRecipientSourceSubscribers (strGivenName, strSurname, strEmail)
    VALUES (givenName, surname, email) RETURNING intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailSampleRecipientSourceAddSubscription(subscriberID integer, mailingListID uuid)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailSampleRecipientSourceSubscriptions (intSubscriberID, unqMailingListID)
    VALUES (subscriberID, mailingListID)
$$;
