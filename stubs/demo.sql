-- Data for a try with the stand-ins: the company's settings, the NAV stand-in's technical user
-- (stubs/NavApiStub/techuser.txt) and its address, partners, invoices with their lines.
INSERT INTO systemprefs (code, ertek) VALUES
    ('CEGNEV', 'Minta Kereskedő Kft.'),
    ('CEGADO', '12345678-2-41'),
    ('CEGBANK', '11111111-22222222'),
    ('CEGUTCA', 'Fő utca 1.'),
    ('CEGVAROS', 'Budapest'),
    ('CEGIRSZ', '1011'),
    ('DEVIZANEM', ''),
    ('NAV_TECHUSER', 'navtechuser1'),
    ('NAV_TECHUSERPASS', 'Teszt-Jelszo-123'),
    ('NAV_XMLKEY', 'ab12-cd34-ef56-7890-1234567890AB'),
    ('NAV_EXCHANGEKEY', '0123456789abcdef'),
    ('NAV_URL', 'http://127.0.0.1:8765');

-- vatstatus: 0 domestic, 1 other, 2 private person
INSERT INTO partner (code, vatstatus) VALUES (1, 0), (2, 2), (3, 0), (4, 1);

INSERT INTO bizfej (code, biztip, bizszam, kelt, teljdatum, partner, partnernev, irsz, varos, utca, adoszam, total, devarfolyam, sprev, modprevbiz, nullasafa, tonav, navtranid, navresponse) VALUES
    (1, 'KISZLA', 'SZ-2026-0001', '2026-11-02', '2026-11-02', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', 47288.45, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (2, 'KISZLA', 'SZ-2026-0002', '2026-11-03', '2026-11-03', 2, 'Kiss Anna', '1111', 'Budapest', 'Bartók Béla út 10.', '', 6350.00, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (3, 'KISZ2SZLA', 'SZ-2026-0003', '2026-11-04', '2026-11-04', 3, 'Alföldi Építő Zrt.', '4025', 'Debrecen', 'Piac utca 20.', '11223344-2-09', 32540.00, 0, NULL, NULL, 'Alanyi adómentes', 1, NULL, NULL),
    (4, 'KISZLA', 'SZ-2026-0004', '2026-11-05', '2026-11-05', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', -47288.45, 0, 1, NULL, NULL, 1, NULL, NULL),
    (5, 'KISZ2SZLA', 'SZ-2026-0005', '2026-11-06', '2026-11-06', 3, 'Alföldi Építő Zrt.', '4025', 'Debrecen', 'Piac utca 20.', '11223344-2-09', 2540.00, 0, NULL, 3, NULL, 1, NULL, NULL),
    (6, 'KISZLA', 'SZ-2026-0006', '2026-11-07', '2026-11-07', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '876543212-06', 1270.00, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (7, 'KISZLA', 'SZ-2017-0099', '2017-12-20', '2017-12-20', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', 1270.00, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (8, 'KISZLA', 'SZ-2026-0008', '2026-11-08', '2026-11-08', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', 1270.00, 0, NULL, NULL, NULL, 0, NULL, NULL),
    (9, 'KISZLA', 'SZ-2026-0009', '2026-10-30', '2026-10-30', 4, 'Alpine Trade GmbH', '1010', 'Wien', 'Ring 1.', '', 5000.00, 0, NULL, NULL, NULL, 1, 'A1B2C3D4E5F60708', 'DONE'),
    (10, 'KISZLA', 'SZ-2026-0010', '2026-11-09', '2026-11-09', 3, 'Alföldi Építő Zrt.', '4025', 'Debrecen', 'Piac utca 20.', '11223344-2-09', 1270.00, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (11, 'KISZLA', 'SZ-2026-0011', '2026-11-10', '2026-11-10', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', 1270.00, 0, NULL, NULL, NULL, 1, NULL, NULL),
    (12, 'BESZLA', 'BE-2026-0001', '2026-11-11', '2026-11-11', 1, 'Vevő Szolgáltató Bt.', '6720', 'Szeged', 'Kárász utca 5.', '87654321-2-06', 1270.00, 0, NULL, NULL, NULL, 1, NULL, NULL);

INSERT INTO biztet (code, bizfej, megnevezes, mennyiseg, megyseg, egysegar, eladar, afa, atorlokod) VALUES
    (1, 1, 'Csavar M8', 100, 'db', 12.35, 12.35, 27, NULL),
    (2, 1, 'Szerelés', 3, 'óra', 12000, 12000, 27, NULL),
    (3, 2, 'Festék 1 l', 2, 'db', 2500, 2500, 27, NULL),
    (4, 3, 'Tervezés', 1, 'db', 30000, 30000, 0, 'AAM'),
    (5, 3, 'Kábel', 2, 'm', 1000, 0, 27, NULL),
    (6, 4, 'Csavar M8', -100, 'db', 12.35, 12.35, 27, NULL),
    (7, 4, 'Szerelés', -3, 'óra', 12000, 12000, 27, NULL),
    (8, 5, 'Kábel', 2, 'm', 1000, 1000, 27, NULL),
    (9, 6, 'Csavar M8', 100, 'db', 10, 10, 27, NULL),
    (10, 7, 'Csavar M8', 100, 'db', 10, 10, 27, NULL),
    (11, 8, 'Csavar M8', 100, 'db', 10, 10, 27, NULL),
    (12, 9, 'Szaktanácsadás', 1, 'db', 5000, 5000, 27, NULL),
    (13, 10, 'Csavar M8', 100, 'db', 10, 10, 27, NULL),
    (14, 11, 'Csavar M8', 100, 'db', 10, 10, 27, NULL),
    (15, 12, 'Csavar M8', 100, 'db', 10, 10, 27, NULL);
