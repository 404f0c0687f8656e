-- TalriLioSource: one container for all opted-in members (no site) and one per site.
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerMailTalriLioSiteSource (
    intSiteID integer UNIQUE,
    unqID uuid NOT NULL DEFAULT gen_random_uuid(),
    strSubscriptionAttributeName text
);

INSERT INTO tblEPiServerMailTalriLioSiteSource (intSiteID)
SELECT NULL WHERE NOT EXISTS (SELECT 1 FROM tblEPiServerMailTalriLioSiteSource WHERE intSiteID IS NULL);

-- Columns: 0 site ID (null for all members), 1 container ID.
CREATE OR REPLACE FUNCTION spEPiServerMailGetTalriLioSites()
RETURNS TABLE (intSiteID integer, unqID uuid)
LANGUAGE sql STABLE AS $$
    SELECT intSiteID, unqID FROM tblEPiServerMailTalriLioSiteSource ORDER BY intSiteID NULLS FIRST
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailAddTalriLioSiteSource(siteID integer, attributeName text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerMailTalriLioSiteSource (intSiteID, strSubscriptionAttributeName) VALUES (siteID, attributeName)
    ON CONFLICT (intSiteID) DO NOTHING
$$;

CREATE OR REPLACE FUNCTION spEPiServerMailRemoveTalriLioSiteSource(siteID integer, attributeName text)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblEPiServerMailTalriLioSiteSource WHERE intSiteID = siteID
$$;

-- Gives every member with a value for the subscription attribute a mail Guid (attribute
-- EPiServerMailUserGuid) when it has none.
CREATE OR REPLACE FUNCTION spEPiServerMailUpdateTalriLioUserGuids(attributeName text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblEPiServerCommonUserAttributeValue (intUserID, strName, strValue)
    SELECT s.intUserID, 'EPiServerMailUserGuid', gen_random_uuid()::text
    FROM tblEPiServerCommonUserAttributeValue s
    WHERE s.strName = attributeName
    ON CONFLICT (intUserID, strName) DO NOTHING
$$;
