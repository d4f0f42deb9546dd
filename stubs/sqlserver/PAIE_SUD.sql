-- schema: _paie_schema.sql
-- PAIE_SUD: one employee, Emma, with a running contract.
INSERT INTO T_PSC VALUES ('4 cours Mirabeau', NULL, 'SARL', 'Sud Services', '13100', 'Aix-en-Provence', NULL);
INSERT INTO T_CATEGORIE VALUES ('EMP', 'Employé');
INSERT INTO T_NATUREDECONTRAT VALUES ('CDI', 'Contrat à durée indéterminée');
INSERT INTO T_DEPARTEMENT VALUES ('13', 'Bouches-du-Rhône');
INSERT INTO T_FONCTIONENTREPRISE VALUES ('ACC', 'Accueil');
INSERT INTO T_SERVICE VALUES ('ACC', 'Accueil');
INSERT INTO T_EMPLOIINSEE VALUES ('546A', 'Agents d''accueil');
INSERT INTO T_ETA VALUES ('AIX', 'Agence Aix', '4 cours Mirabeau', '', '13100', 'Aix-en-Provence', '0442000000', 'Services');
INSERT INTO T_GHRCAL_SOCIETE VALUES (date('now', 'start of year'), date('now', 'start of year', '+1 year', '-1 day'));
INSERT INTO T_SAL VALUES (1, 'S001', 'emma.blanc@sud.test', '', 2, 'BLANC', NULL, 'Emma', '', '', '13100', 'Aix-en-Provence',
  '', '546A', '', 'ACC', '', 1, 4, 1, 6, 8);
INSERT INTO T_HST_CONTRAT VALUES (1, 'CDI', '2021-06-01', NULL);
INSERT INTO T_INFOBANQUE VALUES (1, 1, 'FR7611111000011234567890111', NULL, NULL, NULL, 'Compte');
INSERT INTO T_HST_AFFECTATION VALUES (1, 'Hôtesse', '13', 'EMP', 'ACC', 1);
INSERT INTO T_HAFF VALUES (1, 'AIX', '2021-06-01');
INSERT INTO T_HST_SECU VALUES (1, '292061312345633');
INSERT INTO T_HST_FAMILLE VALUES (1, '1992-06-21', 1);
INSERT INTO T_GHR VALUES ('CP', 'Congés payés', 'CP', '', 0.5, 1, 0);
INSERT INTO T_CST VALUES ('CPACQ', 'CUM_CP', '6'), ('HSUPM', 'CUM_HS', '6');
INSERT INTO T_HCUM VALUES (1, 'CUM_CP', date('now', 'start of year'), 2.08), (1, 'CUM_HS', date('now', 'start of month', '-1 day'), 3);
INSERT INTO T_RUB VALUES ('R4100', 'Heures travaillées');
INSERT INTO T_HBNS VALUES (1, 'R4100', date('now', '-1 months'), 120);
