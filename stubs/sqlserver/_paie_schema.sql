-- The payroll tables and columns that the program's queries name; dates are 'YYYY-MM-DD' text.
CREATE TABLE T_PSC (Rue1 TEXT, Rue2 TEXT, FormeJuridique TEXT, RaisonSocial TEXT, CodePostal TEXT, Commune TEXT, Telephone1 TEXT);
CREATE TABLE T_CATEGORIE (Code TEXT, Intitule TEXT);
CREATE TABLE T_NATUREDECONTRAT (Code TEXT, Intitule TEXT);
CREATE TABLE T_DEPARTEMENT (Code TEXT, Intitule TEXT);
CREATE TABLE T_FONCTIONENTREPRISE (Code TEXT, Intitule TEXT);
CREATE TABLE T_SERVICE (Code TEXT, Intitule TEXT);
CREATE TABLE T_EMPLOIINSEE (Code TEXT, Intitule TEXT);
CREATE TABLE T_HST_AFFECTATION (NumSalarie INTEGER, EmploiOccupe TEXT, Departement TEXT, Categorie TEXT, Service TEXT, InfoEnCours INTEGER);
CREATE TABLE T_ETA (CodeEtab TEXT, Intitule TEXT, Rue1 TEXT, Rue2 TEXT, CodePostal TEXT, Commune TEXT, Telephone1 TEXT, Activite TEXT);
CREATE TABLE T_GHRCAL_SOCIETE (PeriodeDebut TEXT, Periodefin TEXT);
CREATE TABLE T_SAL (SA_CompteurNumero INTEGER, MatriculeSalarie TEXT, AdresseMelProfessionnelle TEXT, EMail TEXT,
  Civilite INTEGER, nom TEXT, NomJeuneFille TEXT, Prenom TEXT, rue1 TEXT, rue2 TEXT, CodePostal TEXT, Commune TEXT,
  Telephone TEXT, CodeEmploiINSEE TEXT, APrevenirPersonne01 TEXT, CodeFonctionEntreprise TEXT, InfoDateDeNaissance TEXT,
  BanqueActive INTEGER, ResteAPrendre REAL, ResteAPrendrePrecedent REAL, AcquisEnCours REAL, AcquisPrecedent REAL);
CREATE TABLE T_HST_CONTRAT (NumSalarie INTEGER, CodeNatureDeContrat TEXT, DateDebutContrat TEXT, DateFinContrat TEXT);
CREATE TABLE T_ENF (NumSalarie INTEGER, Prenom TEXT);
CREATE TABLE T_INFOBANQUE (NumSalarie INTEGER, Numero INTEGER, CodeBanque TEXT, CFONB_CodeBanque TEXT, CFONB_CodeGuichet TEXT, CFONB_NumeroDeCompte TEXT, LibelleCompte TEXT);
CREATE TABLE T_HAFF (NumSalarie INTEGER, CodeEtab TEXT, DateHist TEXT);
CREATE TABLE T_HST_SECU (NumSalarie INTEGER, NoSecu TEXT);
CREATE TABLE T_HST_FAMILLE (NumSalarie INTEGER, DateNaissance TEXT, SituationFamille INTEGER);
CREATE TABLE T_GHR (CodeNE TEXT, Intitule TEXT, IntituleCourt TEXT, MotifArret TEXT, NombreDefaut REAL, ValorisationIntranet INTEGER, LibelleVisiblePlanning INTEGER);
CREATE TABLE T_CST (CodeConstante TEXT, CodeOperande1 TEXT, TypeConstante TEXT);
CREATE TABLE T_HCUM (NumSalarie INTEGER, Entite TEXT, DateHist TEXT, ValeurCumul REAL);
CREATE TABLE T_RUB (CodeRubrique TEXT, Intitule TEXT);
CREATE TABLE T_HBNS (NumSalarie INTEGER, CodeRubrique TEXT, DateHist TEXT, ValeurNombre REAL);
