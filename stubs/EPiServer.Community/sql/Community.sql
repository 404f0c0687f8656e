-- Stand-in for the community platform's database: clubs and their memberships (members are the
-- common framework's, stubs/EPiServer.Common.Framework/sql).
SET check_function_bodies = false;

CREATE TABLE IF NOT EXISTS tblEPiServerCommunityClub (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

-- intApproval: 0 approved, 1 pending; intType: 0 member, 1 moderator.
CREATE TABLE IF NOT EXISTS tblEPiServerCommunityClubMembership (
    intClubID integer NOT NULL REFERENCES tblEPiServerCommunityClub (intID) ON DELETE CASCADE,
    intUserID integer NOT NULL REFERENCES tblEPiServerCommonUser (intID) ON DELETE CASCADE,
    intApproval integer NOT NULL DEFAULT 0,
    intType integer NOT NULL DEFAULT 0,
    PRIMARY KEY (intClubID, intUserID)
);

CREATE OR REPLACE FUNCTION spEPiServerCommunityClubQuery(name text)
RETURNS TABLE (intID integer, strName text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strName FROM tblEPiServerCommunityClub WHERE name IS NULL OR strName = name ORDER BY intID
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommunityGetClubMembers(clubID integer, approval integer)
RETURNS TABLE (intUserID integer, intType integer)
LANGUAGE sql STABLE AS $$
    SELECT intUserID, intType FROM tblEPiServerCommunityClubMembership WHERE intClubID = clubID AND intApproval = approval ORDER BY intUserID
$$;

CREATE OR REPLACE FUNCTION spEPiServerCommunityGetUser(id integer)
RETURNS TABLE (intID integer, strUserName text, strGivenName text, strSurName text, strAlias text, strEMail text)
LANGUAGE sql STABLE AS $$
    SELECT intID, strUserName, strGivenName, strSurName, strAlias, strEMail FROM tblEPiServerCommonUser WHERE intID = id
$$;
