-- The invoicing system's tables, with the columns that navonline reads or writes.
CREATE TABLE partner (
    code int NOT NULL PRIMARY KEY,
    vatstatus int NOT NULL DEFAULT 0
);

CREATE TABLE bizfej (
    code int NOT NULL PRIMARY KEY,
    biztip nvarchar(10) NOT NULL,
    bizszam nvarchar(30) NOT NULL,
    kelt datetime NULL,
    teljdatum datetime NULL,
    partner int NOT NULL REFERENCES partner(code),
    partnernev nvarchar(100) NULL,
    irsz nvarchar(10) NULL,
    varos nvarchar(50) NULL,
    utca nvarchar(100) NULL,
    adoszam nvarchar(20) NULL,
    total decimal(14,2) NOT NULL DEFAULT 0,
    devarfolyam decimal(12,4) NOT NULL DEFAULT 0,
    sprev int NULL,
    modprevbiz int NULL,
    nullasafa nvarchar(200) NULL,
    tonav bit NOT NULL DEFAULT 0,
    navtranid nvarchar(30) NULL,
    navresponse nvarchar(20) NULL
);

CREATE TABLE biztet (
    code int NOT NULL PRIMARY KEY,
    bizfej int NOT NULL REFERENCES bizfej(code),
    megnevezes nvarchar(100) NOT NULL,
    mennyiseg decimal(14,3) NULL,
    megyseg nvarchar(10) NULL,
    egysegar decimal(14,2) NULL,
    eladar decimal(14,2) NOT NULL DEFAULT 0,
    afa decimal(5,2) NULL,
    atorlokod nvarchar(20) NULL
);

CREATE TABLE systemprefs (
    code nvarchar(30) NOT NULL PRIMARY KEY,
    ertek nvarchar(200) NULL
);
