-- Stand-in database of the back-end data service (Service_PrireVexWse.asmx): the tables and columns that
-- the pages' SQL names. Text that the pages compare compares case-insensitively, as on SQL Server.

CREATE TABLE programsetup (parm TEXT COLLATE NOCASE PRIMARY KEY, value TEXT);

CREATE TABLE web_settings (
    module_code TEXT COLLATE NOCASE,
    settings_code TEXT COLLATE NOCASE,
    settings_name TEXT,
    settings_value TEXT,
    PRIMARY KEY (module_code, settings_code));

CREATE TABLE increment (table_name TEXT COLLATE NOCASE PRIMARY KEY, last_used INTEGER NOT NULL);

CREATE TABLE app_modules (app_module TEXT COLLATE NOCASE PRIMARY KEY, app_key TEXT);

CREATE TABLE drainage_company (
    code TEXT PRIMARY KEY,
    name TEXT,
    active INTEGER NOT NULL DEFAULT 1,
    user_id TEXT COLLATE NOCASE,
    password TEXT COLLATE NOCASE);

CREATE TABLE geo_ext_appl_version_expired (appl_id TEXT COLLATE NOCASE, version_number TEXT COLLATE NOCASE);

CREATE TABLE geo_ext_appl_version_current (appl_id TEXT COLLATE NOCASE PRIMARY KEY, version_number TEXT, registered TEXT);

-- The procedure caltetix.up_geo_ext_appl_version_current: one row per application with its current version.
CREATE VIEW up_geo_ext_appl_version_current AS SELECT appl_id, version_number, registered FROM geo_ext_appl_version_current;
CREATE TRIGGER up_geo_ext_appl_version_current INSTEAD OF INSERT ON up_geo_ext_appl_version_current
BEGIN
    INSERT OR REPLACE INTO geo_ext_appl_version_current (appl_id, version_number, registered)
    VALUES (NEW.appl_id, NEW.version_number, NEW.registered);
END;

CREATE TABLE tank_oilsep_picture (
    pic_seq_no INTEGER PRIMARY KEY,
    sep_seq_no INTEGER NOT NULL,
    path_name TEXT,
    extension TEXT,
    picture BLOB,
    width INTEGER,
    height INTEGER,
    pic_date DATE,
    comments TEXT,
    created DATE,
    created_by TEXT);

INSERT INTO programsetup (parm, value) VALUES ('databasever', '8.4.1'), ('tank_google_maps', 'off');

INSERT INTO web_settings (module_code, settings_code, settings_name, settings_value) VALUES
    ('UDSKILLER', '01', 'Forsyningens navn', 'Forsyningen'),
    ('UDSKILLER', '02', 'Adresse', 'Vejen 1'),
    ('UDSKILLER', '03', 'Postnummer og by', '8000 Aarhus C'),
    ('UDSKILLER', '04', 'Telefon', '12345678'),
    ('UDSKILLER', '05', 'E-mail', 'post@forsyningen.example'),
    ('UDSKILLER', '06', 'Hjemmeside', 'http://forsyningen.example'),
    ('UDSKILLER', '07', 'Google Maps nøgle', NULL);

INSERT INTO increment (table_name, last_used) VALUES ('source', 17), ('tank_oilsep_picture', 0);

-- The module is not registered: it has no key.
INSERT INTO app_modules (app_module, app_key) VALUES ('weboilsep', NULL);
