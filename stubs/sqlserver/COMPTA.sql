-- COMPTA: a database of another owner, which the login can open.
CREATE TABLE T_PSC (RaisonSocial TEXT);
