-- master: the server's catalog. PAIE_NORD and PAIE_SUD are the payroll databases owned by sa;
-- COMPTA belongs to another principal; PAIE_ARCHIVE is owned by sa but has no file here, so the
-- login can't open it (has_dbaccess 0).
CREATE TABLE sys_server_principals (principal_id INTEGER, name TEXT, sid BLOB);
INSERT INTO sys_server_principals VALUES (1, 'sa', x'01'), (267, 'compta', x'0A0B');
CREATE TABLE sys_databases (database_id INTEGER, name TEXT, owner_sid BLOB);
INSERT INTO sys_databases VALUES
  (1, 'master', x'01'), (2, 'tempdb', x'01'), (3, 'model', x'01'), (4, 'msdb', x'01'),
  (5, 'PAIE_NORD', x'01'), (6, 'COMPTA', x'0A0B'), (7, 'PAIE_ARCHIVE', x'01'), (8, 'PAIE_SUD', x'01');
