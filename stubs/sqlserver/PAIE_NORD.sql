-- schema: _paie_schema.sql
-- PAIE_NORD: Alice (pro e-mail, CDI) and Bruno (personal e-mail, CDD still running) are synchronised;
-- Claire's contract has ended and Denis has no e-mail, so the users query leaves both out. Félix,
-- just hired, has no social security or family row yet.
INSERT INTO T_PSC VALUES ('12 rue des Lilas', 'Bâtiment B', 'SAS', 'Nord Industrie', '59000', 'Lille', '0320000000');
INSERT INTO T_CATEGORIE VALUES ('CAD ', 'Cadre'), ('EMP', 'Employé');
INSERT INTO T_NATUREDECONTRAT VALUES ('CDI', 'Contrat à durée indéterminée'), ('CDD', 'Contrat à durée déterminée');
INSERT INTO T_DEPARTEMENT VALUES ('59', 'Nord ');
INSERT INTO T_FONCTIONENTREPRISE VALUES ('COMPTA', 'Comptable');
INSERT INTO T_SERVICE VALUES ('ADM', 'Administration'), ('', 'Sans code');
INSERT INTO T_EMPLOIINSEE VALUES ('543A', 'Employés administratifs');
INSERT INTO T_ETA VALUES ('ETA1', 'Siège Lille', '12 rue des Lilas', NULL, '59000', 'Lille', NULL, 'Mécanique');
INSERT INTO T_GHRCAL_SOCIETE VALUES (date('now', 'start of year'), date('now', 'start of year', '+1 year', '-1 day')),
  (date('now', 'start of year', '-30 years'), date('now', 'start of year', '-29 years', '-1 day'));
INSERT INTO T_SAL VALUES
  (1, 'M001', 'alice.martin@nord.test', '', 2, 'MARTIN', 'DURAND', 'Alice', '3 rue Solférino', '', '59000', 'Lille',
   '0601020304', '543A', 'Paul Martin', NULL, '1985-04-12', 1, 10.5, 2, 15, 20),
  (2, 'M002', '', 'bruno.petit@perso.test', 1, 'PETIT', NULL, 'Bruno', '8 quai du Wault', NULL, '59000', 'Lille',
   NULL, '543A', NULL, 'COMPTA', NULL, 1, NULL, NULL, NULL, NULL),
  (3, 'M003', 'claire.roux@nord.test', '', 2, 'ROUX', NULL, 'Claire', '', '', '59800', 'Lille',
   '', '543A', '', 'COMPTA', '', 1, 3, 0, 1, 1),
  (4, 'M004', '', '', 1, 'DUBOIS', NULL, 'Denis', '', '', '59800', 'Lille', '', '543A', '', 'COMPTA', '', 1, 3, 0, 1, 1),
  (5, 'M005', 'felix.noel@nord.test', '', 1, 'NOEL', NULL, 'Félix', '', '', '59000', 'Lille', '', '543A', '', 'COMPTA', '', 1, 0, 0, 0, 0);
INSERT INTO T_HST_CONTRAT VALUES (1, 'CDI', '2019-03-01', NULL), (2, 'CDD', date('now', '-3 months'), date('now', '+6 months')),
  (3, 'CDI', '2015-01-05', date('now', '-2 months')), (4, 'CDI', '2020-09-01', NULL), (5, 'CDI', date('now', '-7 days'), NULL);
INSERT INTO T_ENF VALUES (1, 'Léa'), (1, 'Hugo');
INSERT INTO T_INFOBANQUE VALUES (1, 1, 'FR7630006000011234567890189', NULL, NULL, NULL, 'Compte courant'),
  (2, 1, NULL, '30002', '00550', '0000157841Z', 'Compte joint');
INSERT INTO T_HST_AFFECTATION VALUES (1, 'Responsable paie', '59', 'CAD ', 'ADM', 1), (2, '', '59', 'EMP', 'ADM', 1);
INSERT INTO T_HAFF VALUES (1, 'ETA1', '2019-03-01'), (2, 'ETA1', date('now', '-3 months'));
INSERT INTO T_HST_SECU VALUES (1, '285045912345678'), (2, '190127512345612');
INSERT INTO T_HST_FAMILLE VALUES (1, '1985-04-12', 2), (2, '1990-12-03', 1);
INSERT INTO T_GHR VALUES ('CP', 'Congés payés', 'CP', '', 0.25, 1, 0), ('MAL', 'Maladie', 'MAL', 'Arrêt maladie', NULL, 1, NULL),
  ('RTT', 'Réduction du temps de travail', 'RTT', '', NULL, 1, 1);
INSERT INTO T_CST VALUES ('CPACQ', 'CUM_CP', '6'), ('HSUPM', 'CUM_HS', '6'), ('COPRIANN', 'CUM_CPP', '6');
INSERT INTO T_HCUM VALUES (1, 'CUM_CP', date('now', 'start of year'), 2.5), (1, 'CUM_CP', date('now', 'start of year', '+1 month'), 2.25),
  (2, 'CUM_CP', date('now', 'start of year'), 2.08), (1, 'CUM_HS', date('now', 'start of month', '-1 day'), 7.5),
  (2, 'CUM_CPP', '2024-05-31', 12.5), (2, 'CUM_HS', date('now', 'start of month', '-1 month'), 4.5);
INSERT INTO T_RUB VALUES ('R4100', 'Heures travaillées');
INSERT INTO T_HBNS VALUES (1, 'R4100', date('now', '-2 months'), 140), (1, 'R4100', date('now', '-1 months'), 151.5);
