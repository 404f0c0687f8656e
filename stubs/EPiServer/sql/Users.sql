-- Stand-in for the CMS's user store: the users the CMS keeps.
CREATE TABLE IF NOT EXISTS tblCMSUser (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strUserName text NOT NULL UNIQUE,
    strEmail text NOT NULL,
    strFirstName text,
    strLastName text
);
