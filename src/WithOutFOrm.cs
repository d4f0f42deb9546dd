/*
 * Synchronises a set of payroll SQL Server bases with a remote HTTP API, writes export files that
 * API returns, and installs updates. synchroData reads connection, API and base-list settings from
 * XML files under data/, fetches counter definitions from the API, queries every listed base into
 * lists of JSON objects, then sends each list with a PUT and finally uploads error lines from the
 * newest import log; problems are gathered in one string shown at the end. GenerateExport sends
 * the base names to two export endpoints and writes each returned group of lines to a text file
 * per folder. AutoMAJ compares the running version with an XML update feed, downloads and unpacks
 * an archive, and runs the MSI it contains. Every query opens its connection through
 * connexionserversql, and each run builds one HttpClient carrying key and version headers.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelvaRix
{
    /// <summary>
    /// Holds no fields: each public method re-reads its settings from the XML files on every call,
    /// so edits to those files apply on the next run without a restart.
    /// </summary>
    public class WithoutFOrm
    {
        /// <summary>
        /// Opens a connection to one named base using SQL login credentials joined into the
        /// connection string. A SqlException from Open is caught, a message box appears only when
        /// isForm is true, and the connection is returned anyway. Callers must therefore check
        /// State before using it, as synchroData does for the first query of each base.
        /// </summary>
        public SqlConnection connexionserversql(string SQLServer, string nameBase, string SQLLogin, string SQLPassword, bool isForm)
        {
            var myConnexion = new SqlConnection(
                "Data Source= " + SQLServer + ";Initial Catalog=" + nameBase + ";user Id=" + SQLLogin + ";Password=" +
                SQLPassword);


            try
            {
                myConnexion.Open();
            }
            catch (SqlException)
            {
                // With isForm false the failure is silent and shows only through the closed State
                // of the returned connection.
                if (isForm == true)
                {
                    MessageBox.Show("Erreur de connexion SQL vérifier les paramétres");
                }
            }


            return myConnexion;
        }
        /// <summary>
        /// Runs one full synchronisation. When isForm is true, progressBarSynchro must be non-null,
        /// because its Value is set at each stage (5, 10, 40, then 50 to 100 as each upload
        /// succeeds); when false it may be omitted and no dialog appears. Stages run in a fixed
        /// order: read settings, fetch counter definitions, query every base, upload seven lists,
        /// upload log errors, report.
        /// </summary>
        public async Task synchroData(bool isForm,ProgressBar progressBarSynchro=null )
      {
         
          if (isForm== true)
          {
              progressBarSynchro.Value = 5;
          }
          
            // Settings start empty; a missing XML file leaves its values empty instead of failing
            // at this point.
            string databasename = "";
            string SQLServerBDD = "";
            string SQLLoginBDD = "";
            string SQLPasswordBDD = "";
            string UrlApi = "";
            string keyApi = "";
            // Paths are relative, so they resolve against the process's current directory, which
            // is not necessarily the executable's folder.
            string ConfigurationFiledBDD = @"data/databdd.xml";
            if (System.IO.File.Exists(ConfigurationFiledBDD))
            {
                XmlReader xmlreaderbdd = XmlReader.Create(ConfigurationFiledBDD);
                // The reader visits every node; IsStartElement moves to content and tests the
                // element name, and ReadString takes its text. If an element appears more than
                // once, the last one wins.
                while (xmlreaderbdd.Read())
                {
                    if (xmlreaderbdd.IsStartElement("serverbdd"))
                    {
                        SQLServerBDD = xmlreaderbdd.ReadString();
                    }

                    if (xmlreaderbdd.IsStartElement("loginbdd"))
                    {
                        SQLLoginBDD = xmlreaderbdd.ReadString();
                    }

                    if (xmlreaderbdd.IsStartElement("passwordbdd"))
                    {
                        SQLPasswordBDD = xmlreaderbdd.ReadString();
                    }
                }

                xmlreaderbdd.Close();
            }
            string DataApiFile = @"data/dataapi.xml";
            
            // Supplies the base address and the key sent with every request of this run.
            if (System.IO.File.Exists(DataApiFile))
            {
                XmlReader xmlreaderdataapi = XmlReader.Create(DataApiFile);
                while (xmlreaderdataapi.Read())
                {
                    if (xmlreaderdataapi.IsStartElement("urlapi"))
                    {
                        UrlApi = xmlreaderdataapi.ReadString();
                    }

                    if (xmlreaderdataapi.IsStartElement("keyapi"))
                    {
                        keyApi = xmlreaderdataapi.ReadString();
                    }
                }

                xmlreaderdataapi.Close();
            }
            
            string ConfigurationFileListBase = @"data/datalistbdd.xml";
            List<string> ListBase = new List<string>();
            if (System.IO.File.Exists(ConfigurationFileListBase))
            {
                // Each base element adds one entry in file order; duplicates are kept, so a base
                // listed twice is queried and sent twice.
                XmlReader xmlreaderlistbdd = XmlReader.Create(ConfigurationFileListBase);
                while (xmlreaderlistbdd.Read())
                {
                   
                    if (xmlreaderlistbdd.IsStartElement("base"))
                    {
                        ListBase.Add(xmlreaderlistbdd.ReadString());
                    }
                }

                xmlreaderlistbdd.Close();
            }
            
            string DataPlanningFile = @"data/dataimport.xml";
           
            string pathFileImport="";
            // Only pathpaie is used by this method: it names the folder scanned for import logs at
            // the end; GenerateExport reads pathimport from the same file.
            if (System.IO.File.Exists(DataPlanningFile))
            {
                
                XmlReader xmlreader = XmlReader.Create(DataPlanningFile);
                while (xmlreader.Read())
                {
                    
                    if (xmlreader.IsStartElement("pathpaie"))
                    {
                        pathFileImport = xmlreader.ReadString();
                    }
                  
                }

                xmlreader.Close();
            }
            if (isForm== true)
          {
              progressBarSynchro.Value = 5;
          }
            
            // Accumulators shared across all bases. Every object carries namebase, so entries from
            // different bases stay distinguishable after being merged into one list per kind.
            var list_societe = new List<JObject>();
            var list_generique = new List<JObject>();
            var list_etab = new List<JObject>();
            var list_holyday = new List<JObject>();
            var list_user = new List<JObject>();
            var list_evennement = new List<JObject>();
            var list_compteur = new List<JObject>();
            var listcompteurglobal = new List<JObject>();
            if (isForm== true)
            {
                progressBarSynchro.Value = 10;
            }
            // One client serves every request in this run. The key header carries the API key and
            // version carries Application.ProductVersion; a 301 reply is reported to the user as a
            // request to update.
            var client = new HttpClient();
            // An empty or malformed urlapi makes this constructor throw outside any try block, so
            // the method ends with that exception before any query runs.
            client.BaseAddress = new Uri(UrlApi);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Add("key", keyApi);
            client.DefaultRequestHeaders.Add("version", Application.ProductVersion);
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            string errorstring = "";
          
            client.DefaultRequestHeaders.Accept.Add(
               new MediaTypeWithQualityHeaderValue("application/json"));
            // Counter definitions are fetched once and reused for every base. Any exception here
            // (bad URL, refused connection, a body that is not a JSON array) only adds a message;
            // listcompteurglobal then stays empty and no counter queries run later.
            try
            {
                var results =await GetCompteurApi(client);
                // An empty body counts as a failure; a non-empty one must parse as an array of
                // objects, otherwise the parse or the cast throws into the catch.
                if (results != "")
                {
                    foreach (var item in JArray.Parse(results))
                    {
                        var compteurglobal = (JObject)item;
                        dynamic objcop = new JObject();
                        // Copies only id, code and type, as strings, and ignores any other keys; a
                        // definition lacking one of them just gets no such property.
                        foreach (var prop in compteurglobal)
                        {
                            if (prop.Key == "id")
                            {
                                objcop.id = prop.Value.ToString();
                            }

                            if (prop.Key == "code")
                            {
                                objcop.code = prop.Value.ToString();
                            }

                            if (prop.Key == "type")
                            {
                                objcop.type = prop.Value.ToString();
                            }
                        }

                        listcompteurglobal.Add(objcop);
                    }
                }
                else
                {
                    errorstring += "Erreur compteur ou accés api";
                }
            }
            catch (Exception)
            {
              
                errorstring += "Erreur d'URL ou d'identification ";
            }
            
            // Each listed base runs the same sequence of queries, each on a fresh connection
            // closed after reading. Closing the connection also ends its open reader, which is
            // what lets the next query start.
            foreach (string Base in ListBase)
            {
                databasename = Base;
                
                var connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                // Only this first connection of each base is checked. If it fails to open, the
                // whole method returns here: nothing is uploaded, no log is sent, no final message
                // appears, and data already read from earlier bases is dropped.
                if (connectionsql.State != System.Data.ConnectionState.Open)
                {
                    return;
                }
                // ISNULL turns every NULL column into '' so GetString never meets DBNull. Each row
                // of T_PSC becomes one societe entry.
                var command =
                    new SqlCommand(
                        "select ISNULL(Rue1,'') ,ISNULL(Rue2,'') ,ISNULL(FormeJuridique,''),ISNULL(RaisonSocial,''),ISNULL(CodePostal,'') ,ISNULL(Commune,'') ,ISNULL(Telephone1,'') from T_PSC",
                        connectionsql);
                var sqlData = command.ExecuteReader();
                
                string rue1 = "";
                string rue2 = "";
                string formeJur = "";
                string raisonSoc = "";
                string codeposte = "";
                string commune = "";
                string telephone = "";
                
                // The locals are overwritten per row and copied into a new JObject each time, so
                // every entry keeps its own values.
                while (sqlData.Read())
                { 
                    rue1=sqlData.GetString(0);
                    rue2=sqlData.GetString(1);
                    formeJur=sqlData.GetString(2);
                    raisonSoc=sqlData.GetString(3);
                    codeposte=sqlData.GetString(4);
                    commune=sqlData.GetString(5);
                    telephone=sqlData.GetString(6);
                    
                    // These property names (raisonsocial, formjur, codepost and so on) are the
                    // keys the societesynchro endpoint receives; renaming them changes the
                    // payload.
                    dynamic objcop = new JObject();
                    objcop.namebase = databasename;
                    objcop.rue1 = rue1;
                    objcop.rue2 = rue2;
                    objcop.raisonsocial = raisonSoc;
                    objcop.formjur = formeJur;
                    objcop.codepost = codeposte;
                    objcop.commune = commune;
                    objcop.telephone = telephone;
                    list_societe.Add(objcop);
                }
                
                connectionsql.Close();


                // The next six queries feed list_generique with code, name and a type tag
                // (categorie, contrat, departement, fonction, service, qualite), so a single
                // upload carries all six kinds.
                string code = "";
                string intitule = "";

                
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 // Code is trimmed in SQL; Intitule here is only NULL-defaulted, so trailing
                 // spaces in names are kept for categories, contracts, services and qualite but
                 // trimmed for departments and functions.
                 command =
                    new SqlCommand(
                        "select trim(Code),ISNULL(Intitule,'') from T_CATEGORIE",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                // Unlike the fonction, service and qualite loops, rows here are not filtered on an
                // empty code.
                while (sqlData.Read()) {

                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                 
                    dynamic objcop = new JObject();
                    objcop.namebase = databasename;
                    objcop.code = code;
                    objcop.name = intitule;
                    objcop.type = "categorie";
                    list_generique.Add(objcop);
          
                }
                
                connectionsql.Close();
                
                
                code = "";
                intitule = "";

                
                // Contract natures, tagged contrat; the same Code also appears, joined with its
                // label, in each user's naturecontrat.
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 command =
                    new SqlCommand(
                        "select trim(Code),ISNULL(Intitule,'') from T_NATUREDECONTRAT",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                while (sqlData.Read()) {
                  
                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                 
                    dynamic objcop = new JObject();
                    objcop.namebase = databasename;
                    objcop.code = code;
                    objcop.name = intitule;
                    objcop.type = "contrat";
                    list_generique.Add(objcop);
                }
                
                connectionsql.Close();
                
                code = "";
                intitule = "";

                
                // Departments, tagged departement; users point to them through codedepartement.
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 command =
                    new SqlCommand(
                        "select trim(Code),trim(ISNULL(Intitule,'')) from T_DEPARTEMENT",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                while (sqlData.Read()) {
                 
                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                 
                    dynamic objcop = new JObject();
                    objcop.namebase = databasename;
                    objcop.code = code;
                    objcop.name = intitule;
                    objcop.type = "departement";
                    list_generique.Add(objcop);
                }
                
                connectionsql.Close();
                
                code = "";
                intitule = "";

                
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 // UNION merges the defined functions with the distinct non-empty EmploiOccupe
                 // values of T_HST_AFFECTATION, using that text as both code and name, and drops
                 // duplicate (code, name) pairs; a value X becomes code X with name X.
                 command =
                    new SqlCommand(
                        "select trim(Code),trim(ISNULL(Intitule,'')) from T_FONCTIONENTREPRISE UNION select distinct EmploiOccupe, EmploiOccupe  from T_HST_AFFECTATION where EmploiOccupe != ''",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                // HasRows only guards the loop; an empty result gives no entries either way.
                if (sqlData.HasRows)
                {
                    while (sqlData.Read()) {
                        
                        code = sqlData.GetString(0);
                        intitule = sqlData.GetString(1);
                        
                        // Rows with an empty code are dropped; databasename is empty only if the
                        // base list held an empty base element.
                        if (code != "" && databasename != "")
                        {
                            dynamic objcop = new JObject();
                            objcop.namebase = databasename;
                            objcop.code = code;
                            objcop.name = intitule;
                            objcop.type = "fonction";
                            list_generique.Add(objcop);
                        }
                    }
                } 
                
                
           
                connectionsql.Close();
                
                code = "";
                intitule = "";

                
                // Services, tagged service; users point to them through codeservice.
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 command =
                    new SqlCommand(
                        "select trim(Code),ISNULL(Intitule,'') from T_SERVICE",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                while (sqlData.Read()) {
                    
                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                    if (code != "" && databasename != "")
                    {
                        dynamic objcop = new JObject();
                        objcop.namebase = databasename;
                        objcop.code = code;
                        objcop.name = intitule;
                        objcop.type = "service";
                        list_generique.Add(objcop);
                    }
                    
                   
                }
                
                connectionsql.Close();
                
                code = "";
                intitule = "";

                
                // Rows of T_EMPLOIINSEE are tagged qualite, and users reference them through
                // codequalite, which is read from CodeEmploiINSEE.
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 command =
                    new SqlCommand(
                        "select trim(Code),ISNULL(Intitule,'') from T_EMPLOIINSEE",
                        connectionsql);
                 sqlData = command.ExecuteReader();
                
                while (sqlData.Read()) {
                    
                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                    
                    if (code != "" && databasename != "")
                    {
                        dynamic objcop = new JObject();
                        objcop.namebase = databasename;
                        objcop.code = code;
                        objcop.name = intitule;
                        objcop.type = "qualite";
                        list_generique.Add(objcop);
                    }
                   
                }
                
              
                connectionsql.Close();
                
                // Shared locals are reset so the establishment rows below start from empty values.
                code = "";
                intitule = "";
                rue1 = "";
                rue2 = "";
                codeposte = "";
                commune = "";
                telephone = "";
            
            string activite="";

                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 // Establishments: CodeEtab, Intitule, Rue1, CodePostal and Commune have no
                 // ISNULL, so these columns must be non-NULL because GetString throws on DBNull.
                 command =
                    new SqlCommand(
                        "select CodeEtab,Intitule,Rue1,ISNULL(Rue2,''),CodePostal,Commune,ISNULL(Telephone1,''),ISNULL(Activite,'') from T_ETA",
                        connectionsql);
                 sqlData = command.ExecuteReader();

                 while (sqlData.Read())

                {
                    
                    
                    code = sqlData.GetString(0);
                    intitule = sqlData.GetString(1);
                    rue1=sqlData.GetString(2);
                    rue2=sqlData.GetString(3);
                    codeposte=sqlData.GetString(4);
                    commune=sqlData.GetString(5);
                    telephone=sqlData.GetString(6);
                    activite=sqlData.GetString(7);
                    
                    // Establishments with an empty code are skipped; the rest carry the address,
                    // phone and activity fields.
                    if (code != "" && databasename != "")
                    {
                        dynamic objcop = new JObject();
                        objcop.namebase = databasename;
                        objcop.code = code;
                        objcop.name = intitule;
                        objcop.rue1 = rue1;
                        objcop.rue2 = rue2;
                        objcop.codepost = codeposte;
                        objcop.commune = commune;
                        objcop.telephone = telephone;
                        objcop.activite = activite;
                        list_etab.Add(objcop);
                    }
                    
                }
                 
                 connectionsql.Close();
                
                string annee_debut = "";
                
                connectionsql=connexionserversql(SQLServerBDD,databasename,SQLLoginBDD,SQLPasswordBDD,isForm);
                 // Company calendar periods whose start year is in the listed set; style 23
                 // renders each date as yyyy-mm-dd text before the NVARCHAR cast.
                 command =
                    new SqlCommand(
                        "select CAST(CONVERT(NVARCHAR, PeriodeDebut, 23) AS NVARCHAR),CAST(CONVERT(NVARCHAR, Periodefin, 23) AS NVARCHAR) from T_GHRCAL_SOCIETE where PeriodeDebut IS NOT NULL AND  DATEPART(YEAR,[PeriodeDebut]) IN (2022,2023,2024,2025,2026,2027,2028)",
                        connectionsql);
                 sqlData = command.ExecuteReader();

                 while (sqlData.Read())

                {
                    
                    annee_debut = sqlData.GetString(0);
                    string annee_fin = sqlData.GetString(1);
                    
                    // A row is kept only with a non-empty start; the end text is copied as read.
                    if (annee_debut != "" && databasename != "" )
                    {
                        dynamic objcop = new JObject();
                        objcop.namebase = databasename;
                        objcop.datedebut = annee_debut;
                        objcop.datefin = annee_fin;
                        
                        list_holyday.Add(objcop);
                    }
                    
                }
                 
                 connectionsql.Close();
                 
                 // Per-employee fields, reset for each base; their order mirrors the columns of
                 // the query below.
                 string email = "";
                 string matricule = "";
                 string matriculeNumber = "";
                 string natureContrat = "";
                 string date_embauche = "";
                 string nb_enfant = "";
                 string date_naissance = "";
                 string situation_famille = "";

                 string nom = "";
                 string nomjeunefille = "";
                 string prenom = "";
                 rue1 = "";
                 rue2 = "";
                 codeposte = "";
                 commune = "";
                 string civilite = "";
                 string iban = "";
                 string libellecomtpe = "";
                 string codedepartement = "";
                 string codecategorie = "";
                 string codeservice = "";
                 string codeetab = "";
                 string numsecu = "";
                 string codequalite = "";
                 string infodatenaissance = "";
                 string aprevenir = "";
                 telephone = "";
                 string codefonction = "";

                 string resteaprendre = "";
                 string aquisencour = "";
                 string acquisprecedent = "";
                 connectionsql = connexionserversql(SQLServerBDD, databasename, SQLLoginBDD, SQLPasswordBDD,
                     isForm);
                 // One row per T_SAL employee having a professional or personal email and a live
                 // contract: kept when a contract with a nature code has no end date (NULLs sort
                 // first in the ascending subquery) or when the latest end date is after
                 // getdate(). Email prefers the professional address. Subqueries add the
                 // earliest-ending contract as 'code-label' and its start, the child count, the
                 // active account (CodeBanque, else the three CFONB parts joined), current
                 // assignment codes, earliest establishment and family data. Column order fixes
                 // the indexes read below.
                 command = new SqlCommand(
                     "select  CASE\tWHEN AdresseMelProfessionnelle <> '' THEN AdresseMelProfessionnelle   ELSE [dbo].[T_SAL].EMail  END\t,CAST(MatriculeSalarie AS NVARCHAR),CAST(SA_CompteurNumero AS NVARCHAR),( select top 1 TRIM (ISNULL(Code,''))+'-'+ISNULL(Intitule,'') from [dbo].[T_HST_CONTRAT]\t  left join [dbo].[T_NATUREDECONTRAT] ON CodeNatureDeContrat=Code\t  where NumSalarie=SA_CompteurNumero  order by DateFinContrat asc),\t  ( select top 1 CAST(CONVERT(NVARCHAR, DateDebutContrat, 23) AS NVARCHAR) from [dbo].[T_HST_CONTRAT]\t   where NumSalarie=SA_CompteurNumero order by DateFinContrat asc),\t  (select CAST(count(NumSalarie) AS NVARCHAR) from [dbo].[T_ENF] where NumSalarie=SA_CompteurNumero),\t  ISNULL((select ISNULL(CAse when CodeBanque IS NULL then ISNULL(CFONB_CodeBanque,'')+''+ISNULL(CFONB_CodeGuichet,'')+''+ISNULL(CFONB_NumeroDeCompte,'') ELSE ISNULL(CodeBanque,'') END,'')  from [dbo].[T_INFOBANQUE] where NumSalarie=SA_CompteurNumero  AND Numero=BanqueActive),'') ,\t ISNULL((select top 1 LibelleCompte from [dbo].[T_INFOBANQUE] where NumSalarie=SA_CompteurNumero  AND Numero=BanqueActive),'') ,\tISNULL( (select Departement from T_HST_AFFECTATION where NumSalarie=SA_CompteurNumero AND InfoEnCours=1),'') ,  ISNULL((select Categorie from T_HST_AFFECTATION where NumSalarie=SA_CompteurNumero AND InfoEnCours=1) ,''),\tISNULL( (select Service from T_HST_AFFECTATION where NumSalarie=SA_CompteurNumero AND InfoEnCours=1),'') ,\tISNULL((SELECT top 1  CodeEtab  FROM [T_HAFF]  where NumSalarie=SA_CompteurNumero order by DateHist asc),'') ,\t (select top 1  NoSecu from [dbo].[T_HST_SECU] where NumSalarie=SA_CompteurNumero),\t  (select top 1 CAST(CONVERT(NVARCHAR, DateNaissance, 23) AS NVARCHAR) from  [dbo].[T_HST_FAMILLE]  where NumSalarie=SA_CompteurNumero order by DateNaissance desc),\t(select top 1 ISNULL(CAST(SituationFamille AS NVARCHAR),'') from [dbo].[T_HST_FAMILLE] where NumSalarie=SA_CompteurNumero),\t nom,ISNULL(NomJeuneFille,''),Prenom,ISNULL(rue1,''),ISNULL(rue2,''),ISNULL(CodePostal,''),ISNULL(Commune,''),CAST(Civilite AS NVARCHAR),ISNULL(CodeEmploiINSEE,''),ISNULL(APrevenirPersonne01,''),ISNULL(Telephone,''),ISNULL(CAST(CodeFonctionEntreprise AS NVARCHAR(300)) ,(select EmploiOccupe from T_HST_AFFECTATION where  InfoEnCours=1 AND NumSalarie=SA_CompteurNumero)) ,CAST(ISNULL(InfoDateDeNaissance,'') AS NVARCHAR),case  when ResteAPrendre IS NULL then CAST(0-ISNULL((SELECT TOP 1 CAST(CAST(SUM(ISNULL(ValeurCumul,0)) as float) AS NVARCHAR(200)) FROM T_HCUM inner JOIN T_CST ON T_CST.CodeOperande1 = T_HCUM.Entite  WHERE T_CST.TypeConstante = '6' AND T_HCUM.NumSalarie=T_SAL.SA_CompteurNumero   AND CodeConstante='COPRIANN' group by T_HCUM.NumSalarie ),0) AS nvarchar(10)) else  CAST(ResteAPrendre+ISNULL(ResteAPrendrePrecedent,0) AS NVARCHAR) end,case  when AcquisEnCours IS NULL then '0' else  CAST(AcquisEnCours AS NVARCHAR) end,case  when AcquisPrecedent IS NULL then '0' else  CAST(AcquisPrecedent+ISNULL(ResteAPrendrePrecedent,0) AS NVARCHAR) end     from [dbo].[T_SAL]\t where (( select top 1 DateFinContrat from [dbo].[T_HST_CONTRAT]\t  where NumSalarie=SA_CompteurNumero  AND CodeNatureDeContrat IS NOT NULL  order by DateFinContrat asc ) IS NULL or ( select top 1 DateFinContrat from [dbo].[T_HST_CONTRAT]\t  where NumSalarie=SA_CompteurNumero  AND CodeNatureDeContrat IS NOT NULL order by DateFinContrat desc )> getdate()) AND  ([T_SAL].AdresseMelProfessionnelle <> '' OR  [dbo].[T_SAL].EMail  <> '')  ",
                     connectionsql);
                 sqlData = command.ExecuteReader();

                 while (sqlData.Read())

                 {
                     // Indexes 0 to 30 must match the SELECT order exactly; inserting a column in
                     // the SQL shifts every index after it.
                     email = sqlData.GetString(0);
                     matricule = sqlData.GetString(1);
                     matriculeNumber = sqlData.GetString(2);
                     natureContrat = sqlData.GetString(3);
                     date_embauche = sqlData.GetString(4);
                     nb_enfant = sqlData.GetString(5);
                     iban = sqlData.GetString(6);
                     libellecomtpe = sqlData.GetString(7);
                     codedepartement = sqlData.GetString(8);
                     codecategorie = sqlData.GetString(9);
                     codeservice = sqlData.GetString(10);
                     codeetab = sqlData.GetString(11);
                     // Columns 12 to 14 come from subqueries with no ISNULL, so
                     // GetValue().ToString() is used, which turns DBNull into an empty string; the
                     // other columns are read with GetString and must be non-NULL.
                     numsecu = sqlData.GetValue(12).ToString();
                     date_naissance = sqlData.GetValue(13).ToString();
                     situation_famille = sqlData.GetValue(14).ToString();
                     nom = sqlData.GetString(15);
                     nomjeunefille = sqlData.GetString(16);
                     prenom = sqlData.GetString(17);
                     rue1 = sqlData.GetString(18);
                     rue2 = sqlData.GetString(19);
                     codeposte = sqlData.GetString(20);
                     commune = sqlData.GetString(21);
                     civilite = sqlData.GetString(22);
                     codequalite = sqlData.GetString(23);
                     aprevenir = sqlData.GetString(24);
                     telephone = sqlData.GetString(25);
                     codefonction = sqlData.GetString(26);
                     infodatenaissance = sqlData.GetString(27);
                     // When ResteAPrendre is NULL the SQL derives the value from the COPRIANN
                     // cumulative of type-6 constants in T_HCUM, otherwise it adds
                     // ResteAPrendrePrecedent; acquisprecedent likewise adds
                     // ResteAPrendrePrecedent, and NULL acquired values come back as '0'.
                     resteaprendre = sqlData.GetString(28);
                     aquisencour = sqlData.GetString(29);
                     acquisprecedent = sqlData.GetString(30);
                     // Employees with an empty employee number are skipped; matricule and
                     // numsalarie are sent as two separate keys.
                     if (matriculeNumber != "" && databasename != "")
                     {
                         // These keys are the payload of usersynchro; codes such as codecategorie
                         // and codeetab refer to entries sent in the generic and establishment
                         // lists.
                         dynamic objcop = new JObject();
                         objcop.namebase = databasename;
                         objcop.email = email;
                         objcop.matricule = matricule;
                         objcop.numsalarie = matriculeNumber;
                         objcop.naturecontrat = natureContrat;
                         objcop.date_embauche = date_embauche;
                         objcop.nb_enfant = nb_enfant;
                         objcop.iban = iban;
                         objcop.libellecomtpe = libellecomtpe;
                         objcop.codedepartement = codedepartement;
                         objcop.codecategorie = codecategorie;
                         objcop.codeservice = codeservice;
                         objcop.codeetab = codeetab;
                         objcop.numsecu = numsecu;
                         objcop.date_naissance = date_naissance;
                         objcop.situation_famille = situation_famille;
                         objcop.nom = nom;
                         objcop.nomjeunefille = nomjeunefille;
                         objcop.prenom = prenom;
                         objcop.rue1 = rue1;
                         objcop.rue2 = rue2;
                         objcop.codepost = codeposte;
                         objcop.commune = commune;
                         objcop.civilite = civilite;
                         objcop.codequalite = codequalite;
                         objcop.aprevenir = aprevenir;
                         objcop.telephone = telephone;
                         objcop.codefonction = codefonction;
                         objcop.infodatenaissance = infodatenaissance;
                         objcop.resteaprendre = resteaprendre;
                         objcop.aquisencour = aquisencour;
                         objcop.acquisprecedent = acquisprecedent;
                         list_user.Add(objcop);
                     }
                 }

                 connectionsql.Close();
                 
                 string nameconst = "";
                 string namecourt = "";
                 string motif = "";
                 code = "";
                 intitule = "";
                 connectionsql = connexionserversql(SQLServerBDD, databasename, SQLLoginBDD, SQLPasswordBDD,
                     isForm);
                 // Events from T_GHR marked ValorisationIntranet=1 and hidden from planning
                 // (LibelleVisiblePlanning 0 or NULL). Const drops the first two characters of
                 // NombreDefaut's text: SUBSTRING from position 3 with length LEN-1 reaches the
                 // end, so 'ab123' gives '123'.
                 command = new SqlCommand(
                     "select ISNULL(SUBSTRING(cast(NombreDefaut as varchar(30)),3,LEN(cast(NombreDefaut as varchar(30)))-1),'') as [Const],[CodeNE],[Intitule],ISNULL([IntituleCourt],''),ISNULL([MotifArret],'') from [T_GHR] where [ValorisationIntranet]=1 AND ([LibelleVisiblePlanning]=0 OR [LibelleVisiblePlanning] IS NULL)  ",
                     connectionsql);
                 sqlData = command.ExecuteReader();

                 while (sqlData.Read())

                 {
                     // Read order differs from column order: index 1 is the code, index 0 the
                     // constant.
                     code = sqlData.GetString(1);
                     intitule = sqlData.GetString(2);
                     nameconst = sqlData.GetString(0);
                     namecourt = sqlData.GetString(3);
                     motif = sqlData.GetString(4);

                     if (code != "" && databasename != "")
                     {
                         dynamic objcop = new JObject();
                         objcop.namebase = databasename;
                         objcop.code = code;
                         objcop.name = intitule;
                         // soustype is sent empty for every event built here.
                         objcop.soustype = "";
                         objcop.namecour = namecourt;
                         objcop.constsage = nameconst;
                         objcop.motif = motif;
                         list_evennement.Add(objcop);
                     }
                 }

                 connectionsql.Close();

                 // Each counter definition fetched at the start runs one query per base; a type
                 // other than CONSTANTES, RUBRIQUES or CONSTANTES_LAST leaves the SQL empty and
                 // the definition is skipped.
                 foreach (JObject compteurglobal in listcompteurglobal)
                 {
                     var idcomtpeur = "";
                     var categoriecomteur = "";
                     var code_rubrique = "";
                     foreach (var prop in compteurglobal)
                     {
                         if (prop.Key == "id")
                         {
                             idcomtpeur = prop.Value.ToString();
                         }

                         if (prop.Key == "code")
                         {
                             code_rubrique = prop.Value.ToString();
                         }

                         if (prop.Key == "type")
                         {
                             categoriecomteur = prop.Value.ToString();
                         }
                     }

                     string commandsqlcompteur = "";
                     if (categoriecomteur == "CONSTANTES")
                     {
                         // Sums ValeurCumul of type-6 constants with the given code over the
                         // calendar year of getdate(), from its first to its last day, giving one
                         // row per email pair.
                         commandsqlcompteur =
                             "SELECT  CASE WHEN AdresseMelProfessionnelle <> '' THEN AdresseMelProfessionnelle   ELSE [dbo].[T_SAL].EMail END,CAST(CAST(SUM(ISNULL(ValeurCumul,0)) as float) AS NVARCHAR(200)) FROM T_HCUM inner JOIN T_CST ON T_CST.CodeOperande1 = T_HCUM.Entite  inner join t_sal on t_sal.SA_CompteurNumero=T_HCUM.NumSalarie WHERE T_CST.TypeConstante = '6'  AND DateHist<= CAST(CAST(DATEPART(YEAR,getdate()) AS NVArchar(20))+'-12-31'  AS datetime) AND   DateHist>= CAST(CAST(DATEPART(YEAR,getdate()) AS NVArchar(20))+'-01-01'  AS datetime)AND  (AdresseMelProfessionnelle<>'' OR EMail<>'') AND CodeConstante=@coderubrique group by AdresseMelProfessionnelle,EMail order by  AdresseMelProfessionnelle,EMail";
                     }

                     if (categoriecomteur == "RUBRIQUES")
                     {
                         // For every employee with an email, the most recent ValeurNombre recorded
                         // for that item in T_HBNS, or 0 when none exists, so each such employee
                         // gets a row.
                         commandsqlcompteur =
                             "select CASE WHEN AdresseMelProfessionnelle <> '' THEN AdresseMelProfessionnelle ELSE [dbo].[T_SAL].EMail  END,CAST(ISNULL((SELECT top 1\tValeurNombre\tFROM T_HBNS\tINNER JOIN [T_RUB] ON T_RUB.CodeRubrique = T_HBNS.CodeRubrique\twhere T_RUB.CodeRubrique=@coderubrique AND T_HBNS.NumSalarie=SA_CompteurNumero order by T_HBNS.DateHist desc),0) AS NVARCHAR(200))  from t_sal    where   (AdresseMelProfessionnelle<>'' OR EMail<>'') ";
                     }

                     if (categoriecomteur == "CONSTANTES_LAST")
                     {
                         // Keeps entries dated after the end of the month two months back and up
                         // to the end of last month, that is the previous calendar month: run in
                         // March, that means February. There is no grouping, so an employee can
                         // appear in several rows.
                         commandsqlcompteur =
                             "SELECT  CASE WHEN AdresseMelProfessionnelle <> '' THEN AdresseMelProfessionnelle   ELSE [dbo].[T_SAL].EMail END,CAST(CAST(ISNULL(ValeurCumul,0) as float) AS NVARCHAR(200)) FROM T_HCUM inner JOIN T_CST ON T_CST.CodeOperande1 = T_HCUM.Entite  inner join t_sal on t_sal.SA_CompteurNumero=T_HCUM.NumSalarie WHERE T_CST.TypeConstante = '6'AND  DateHist> EOMONTH (DATEADD(month,-2,getdate())) AND DateHist<=EOMONTH (DATEADD(month,-1,getdate())) AND  (AdresseMelProfessionnelle<>'' OR EMail<>'') AND CodeConstante=@coderubrique  order by DateHist desc";
                     }

                     if (commandsqlcompteur != "")
                     {
                         connectionsql = connexionserversql(SQLServerBDD, databasename, SQLLoginBDD, SQLPasswordBDD,
                             isForm);
                         command = new SqlCommand(commandsqlcompteur, connectionsql);
                         // The code from the definition is bound as a parameter, so it is never
                         // spliced into the SQL text.
                         command.Parameters.AddWithValue("@coderubrique", code_rubrique);
                         sqlData = command.ExecuteReader();

                         while (sqlData.Read())

                         {
                             // Column 1 is the value, column 0 the email; each entry links back to
                             // its definition through idcomtpeur.
                             resteaprendre = sqlData.GetString(1);
                             email = sqlData.GetString(0);
                             dynamic objcop = new JObject();
                             objcop.namebase = databasename;
                             objcop.valeur = resteaprendre;
                             objcop.idcomtpeur = idcomtpeur;
                             objcop.email = email;
                             list_compteur.Add(objcop);
                         }

                         connectionsql.Close();
                     }
                 }
          
            }
            
            // Every base has been read at this point; the uploads below move the bar further only
            // when they succeed.
            if (isForm== true)
            {
                progressBarSynchro.Value = 40;
            }
 
            

            // Uploads are independent: a failure only appends to errorstring and the next list is
            // still sent. Status 200 advances the bar; 300 is reported as an API key problem; 301
            // asks the user to update; any other status, or an exception, is a generic failure for
            // that list.
            try
            {
                
                var societeclient = JsonConvert.SerializeObject(list_societe);

                var resultssociete =await PostSocieteApi(client, societeclient);
                if (resultssociete.ToString() == "200")
                {
                    
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 50;
                    }
                }
                else if (resultssociete.ToString() == "300")
                { 
                   
                    errorstring += "Echec Synchro Societe key api";
                }
                else if (resultssociete.ToString() == "301")
                {
                  
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec SYnchro Societe";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro SYnchro Societe";
            }

            
            // Same handling for the generic references; success sets the bar to 60.
            try
            {
                 
                var generiqueclient = JsonConvert.SerializeObject(list_generique);

                var resultsgenerique =await PostGenericRefApi(client, generiqueclient);
                if (resultsgenerique.ToString() == "200")
                {
                    
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 60;
                    }
                }
                else if (resultsgenerique.ToString() == "300")
                {
                
                    errorstring += "Echec Synchro Generic reference key api";
                }
                else if (resultsgenerique.ToString() == "301")
                {
                   
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro Generic reference";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro Generic reference";
            }
            
            // Same handling for establishments; success sets the bar to 70.
            try
            {
               
                var etabclient = JsonConvert.SerializeObject(list_etab);

                var resultsetab =await PostEtabApi(client, etabclient);
                if (resultsetab.ToString() == "200")
                {
                    
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 70;
                    }
                }
                else if (resultsetab.ToString() == "300")
                {
                   
                    errorstring += "Echec Synchro etablissement key api";
                }
                else if (resultsetab.ToString() == "301")
                {
                   
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro etablissement";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro etablissement";
            }
            
            // Same handling for the calendar periods; success sets the bar to 80.
            try
            {
               
                var holydayclient = JsonConvert.SerializeObject(list_holyday);
                

                
                
                var resultsholyday =await PostHolydApi(client, holydayclient);
                if (resultsholyday.ToString() == "200")
                {
                  
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 80;
                    }
                }
                else if (resultsholyday.ToString() == "300")
                {
                   
                    errorstring += "Echec Synchro jours ferier key api";
                }
                else if (resultsholyday.ToString() == "301")
                {
                
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro jours ferier ";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro jours ferier ";
            }
            
            // Same handling for employees; success sets the bar to 90.
            try
            {
               
                var userclient = JsonConvert.SerializeObject(list_user);
                

                
                
                var resultssuser =await PostUserdApi(client, userclient);
                if (resultssuser.ToString() == "200")
                {
                   
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 90;
                    }
                }
                else if (resultssuser.ToString() == "300")
                {
                   
                    errorstring += "Echec Synchro user key api";
                }
                else if (resultssuser.ToString() == "301")
                {
                   
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro user ";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro user ";
            }
            
            // Same handling for events; success sets the bar to 95.
            try
            {
               
                var eventclient = JsonConvert.SerializeObject(list_evennement);


                var resultsevent =await PostEvennementdApi(client, eventclient);
                if (resultsevent.ToString() == "200")
                {
                   
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 95;
                    }
                }
                else if (resultsevent.ToString() == "300")
                {
                  
                    errorstring += "Echec Synchro evennement key api";
                }
                else if (resultsevent.ToString() == "301")
                {
                   
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro evennement ";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro evennement ";
            }
            // The counter values go last; the bar reaches 100 only when this one succeeds, and any
            // earlier failure leaves it at the last value set.
            try
            {
               
                var compteurclient = JsonConvert.SerializeObject(list_compteur);
                

                
                
                var resultscompteur =await PostCompteurdApi(client, compteurclient);
                if (resultscompteur.ToString() == "200")
                {
                   
                    if (isForm== true)
                    {
                        progressBarSynchro.Value = 100;
                    }
                }
                else if (resultscompteur.ToString() == "300")
                {
                    
                    errorstring += "Echec Synchro compteur key api";
                }
                else if (resultscompteur.ToString() == "301")
                {
                   
                    errorstring += "Mettez à jour votre version";
                }
                else
                {
                    errorstring += "Echec Synchro compteur ";
                }
            }
            catch (Exception e)
            {
                // Unable to connect to API.
                errorstring += "Echec Synchro compteur ";
            }

           
            // Skipped when pathpaie is unset. Directory.GetFiles throws if the folder does not
            // exist, and that exception is not caught in this method.
            if (pathFileImport != "")
            {
                
                var filePathPaie = "";
                var filesImport = Directory.GetFiles(pathFileImport, "import*.log");
                // Sorts by full path with the default string comparer and keeps the last one, the
                // name that sorts highest: import_01.log and import_02.log give import_02.log.
                foreach (var file in filesImport.OrderBy(x => x).ToArray())
                {
                    
                    filePathPaie = file;
                }

                if (filePathPaie != "")
                {
                    // The path to the log file
                    string logFile = filePathPaie;
                    // This is to create the reader
                    using (StreamReader logFileReader = new StreamReader(logFile))
                    {
                        string logCurrentLine = null;
                        string readSecondLine = "";
                        // The first element is the log path, so a Count above 1 means at least one
                        // matching line was found.
                        List<string> textFileError=new List<string>();
                        textFileError.Add(logFile);
                        Regex regex =
                            new Regex("^Ligne.*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        Regex regexfichier =
                            new Regex("^.*fichier.*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        // Each line starting with "Ligne" is collected, preceded by the last
                        // non-"Ligne" line when that contains "fichier". readSecondLine is not
                        // reset, so lines "Erreur fichier A", "Ligne 3", "Ligne 4" give path,
                        // "Erreur fichier A", "Ligne 3", "Erreur fichier A", "Ligne 4".
                        while ((logCurrentLine = logFileReader.ReadLine()) != null)
                        {
                            
                            

                            if (regex.Matches(logCurrentLine).Count == 1)
                            {
                                if (regexfichier.Matches(readSecondLine).Count == 1)
                                {
                                    textFileError.Add(readSecondLine);
                                }
                                textFileError.Add(logCurrentLine);
                            }
                            else
                            {
                                readSecondLine = logCurrentLine;
                            }
                            
                            
                           
                           

                        }

                        if (textFileError.Count>1)
                        {
                            var errorlogclient = JsonConvert.SerializeObject(textFileError);
                
                
                            // Only a status other than 200 adds a message; the status is also
                            // written to the console.
                            var resultserrorlog =await PostErreurLog(client, errorlogclient);
                            if (resultserrorlog.ToString() != "200")
                            {
                                if (resultserrorlog.ToString() == "300")
                                {
                                    errorstring += "Echec Synchro erreur key api";
                                }
                                else if (resultserrorlog.ToString() == "301")
                                {
                                
                                    errorstring += "Mettez à jour votre version";
                                }
                                else
                                {
                                    errorstring += "Echec envoie erreur ";
                                }
                                
                            }
                            Console.WriteLine(resultserrorlog);
                        }
                    }
                    
                    

                }

            }
            
            // With isForm true exactly one dialog appears: every collected message in one string,
            // or the success text.
            if (isForm==true && errorstring !="")
            {
                MessageBox.Show(errorstring);
            }
            if (isForm==true && errorstring =="")
            {
                MessageBox.Show("Synchro fini et réussi." );
            }
        }
        /// <summary>
        /// Each Put helper returns only the numeric HTTP status and ignores the body. The argument
        /// is already JSON text, and PutAsJsonAsync serializes that string again, so the request
        /// body is a JSON string wrapping the array; the helpers below share this behaviour.
        /// </summary>
        private static async Task<int>  PostSocieteApi(HttpClient client,String listsociete)
        {
            // ConfigureAwait(false) lets the helper finish off the caller's context; synchroData's
            // own awaits still resume on its context, so the progress bar is updated there.
            var response = await client.PutAsJsonAsync("societesynchro/", listsociete).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        private static async Task<int>  PostGenericRefApi(HttpClient client,String listgeneric)
        {
            var response = await client.PutAsJsonAsync("genericsynchro/", listgeneric).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        private static async Task<int>  PostEtabApi(HttpClient client,String listetab)
        {
            var response = await client.PutAsJsonAsync("etabsynchro/", listetab).ConfigureAwait(false);
            return (int)response.StatusCode;
        }
        private static async Task<int>  PostHolydApi(HttpClient client,String listeholida)
        {
            var response = await client.PutAsJsonAsync("holysynchro/", listeholida).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        private static async Task<int>  PostUserdApi(HttpClient client,String listeuser)
        {
            var response = await client.PutAsJsonAsync("usersynchro/", listeuser).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        private static async Task<int>  PostEvennementdApi(HttpClient client,String listeevent)
        {
            var response = await client.PutAsJsonAsync("eventsynchro/", listeevent).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        /// <summary>
        /// Returns the body text whatever the status code; synchroData treats an empty body as
        /// failure and lets parse errors fall into its catch.
        /// </summary>
        private static async Task<String>  GetCompteurApi(HttpClient client)
        {
            var response = await client.GetAsync("compteurliste/").ConfigureAwait(false);
            return response.Content.ReadAsStringAsync().Result;
            
        }
        private static async Task<int>  PostCompteurdApi(HttpClient client,String listecompteur)
        {
            var response = await client.PutAsJsonAsync("compteursynchro/", listecompteur).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        private static async Task<int>  PostErreurLog(HttpClient client,String listerreurlog)
        {
            var response = await client.PutAsJsonAsync("erreurlog/", listerreurlog).ConfigureAwait(false);
            return (int)response.StatusCode;

        }
        /// <summary>
        /// Unlike the status helpers, this returns the response body, which GenerateExport parses
        /// as the absence export.
        /// </summary>
        private static async Task<String> PostExport(HttpClient client, String listsociete)
        {
            var response = await client.PutAsJsonAsync("exportabsence/", listsociete).ConfigureAwait(false);
            return response.Content.ReadAsStringAsync().Result;
        }
        /// <summary>
        /// Same as PostExport for the exportmaladie endpoint, whose body feeds the rate files.
        /// </summary>
        private static async Task<String> PostExportMaladie(HttpClient client, String listsociete)
        {
            var response = await client.PutAsJsonAsync("exportmaladie/", listsociete).ConfigureAwait(false);
            return response.Content.ReadAsStringAsync().Result;
        }
        
        
        /// <summary>
        /// Asks the API for absence lines and for accident or illness rate lines for every listed
        /// base and writes them as text files under pathimport. Without pathimport it only warns,
        /// and only when isForm is true. The two requests run in separate try blocks, so a failure
        /// in the first is shown and the second still runs.
        /// </summary>
        public async Task GenerateExport(bool isForm)
        {
           
            string databasename = string.Empty;
            string SQLServerBDD = string.Empty;
            string SQLLoginBDD = string.Empty;
            string SQLPasswordBDD = string.Empty;
            string UrlApi = string.Empty;
            string keyApi = string.Empty;
            string ConfigurationFiledBDD = @"data/databdd.xml";
            if (System.IO.File.Exists(ConfigurationFiledBDD))
            {
                XmlReader xmlreaderbdd = XmlReader.Create(ConfigurationFiledBDD);
                while (xmlreaderbdd.Read())
                {
                    if (xmlreaderbdd.IsStartElement("serverbdd"))
                    {
                        SQLServerBDD = xmlreaderbdd.ReadString();
                    }

                    if (xmlreaderbdd.IsStartElement("loginbdd"))
                    {
                        SQLLoginBDD = xmlreaderbdd.ReadString();
                    }

                    if (xmlreaderbdd.IsStartElement("passwordbdd"))
                    {
                        SQLPasswordBDD = xmlreaderbdd.ReadString();
                    }
                }

                xmlreaderbdd.Close();
            }
            string DataApiFile = @"data/dataapi.xml";

            if (System.IO.File.Exists(DataApiFile))
            {
                XmlReader xmlreaderdataapi = XmlReader.Create(DataApiFile);
                while (xmlreaderdataapi.Read())
                {
                    if (xmlreaderdataapi.IsStartElement("urlapi"))
                    {
                        UrlApi = xmlreaderdataapi.ReadString();
                    }

                    if (xmlreaderdataapi.IsStartElement("keyapi"))
                    {
                        keyApi = xmlreaderdataapi.ReadString();
                    }
                }

                xmlreaderdataapi.Close();
            }
            
            
            string DataPlanningFile = @"data/dataimport.xml";
            string pathFilePlanninng=string.Empty;
            if (System.IO.File.Exists(DataPlanningFile))
            {
                XmlReader xmlreader = XmlReader.Create(DataPlanningFile);
                while (xmlreader.Read())
                {
                    if (xmlreader.IsStartElement("pathimport"))
                    {
                        pathFilePlanninng = xmlreader.ReadString();
                    }
                    // pathpaie is read and discarded here; only pathimport matters for exports.
                    if (xmlreader.IsStartElement("pathpaie"))
                    {
                        xmlreader.ReadString();
                    }
                }
                xmlreader.Close();
            }
            string ConfigurationFileListBase = @"data/datalistbdd.xml";
            List<string> ListBase = new List<string>();
            if (System.IO.File.Exists(ConfigurationFileListBase))
            {
                XmlReader xmlreaderlistbdd = XmlReader.Create(ConfigurationFileListBase);
                while (xmlreaderlistbdd.Read())
                {
               
                    if (xmlreaderlistbdd.IsStartElement("base"))
                    {
                        ListBase.Add(xmlreaderlistbdd.ReadString());
                    }
                }

                xmlreaderlistbdd.Close();
            }
            
            // An empty pathimport, including a missing dataimport.xml, stops here before any
            // request is made.
            if (pathFilePlanninng=="")
            {
                if (isForm== true)
                {
                    MessageBox.Show("Veuillez selectionner un repertoire et le sauvegarder.");
                    
                }
            }
            else
            {
                
                // The request body holds just one object per listed base, with namebase as its
                // only property.
                var list_export = new List<JObject>();
                foreach (string Base in ListBase)
                {
                    dynamic objcop = new JObject();
                    objcop.namebase = Base;
                    list_export.Add(objcop);
                }

                var client = new HttpClient();
                client.BaseAddress = new Uri(UrlApi);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Add("key", keyApi);
                client.DefaultRequestHeaders.Add("version", Application.ProductVersion);
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                string errorstring = "";

                // The same client and body are reused for both export requests.
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));
                var exportclient = JsonConvert.SerializeObject(list_export);
                
                try
                {
                    var results =await PostExport(client, exportclient);
                    // An empty body means nothing to write; a non-empty one must be a JSON object,
                    // or Parse throws into the catch and the exception text is shown.
                    if (results != "")
                    {
                        using var document = System.Text.Json.JsonDocument.Parse(results);

                        var root = document.RootElement;

                        // Each top-level property name is a folder name; its value is an object
                        // whose property values are arrays, each array written as one line of that
                        // folder's file.
                        foreach (var item in root.EnumerateObject())
                        {
                            string numfolder = item.Name;
                            var valuejson = item.Value;
                            
                            string path = pathFilePlanninng + "\\" + numfolder + "\\";
     
                            // A path ending in a backslash has that folder as its Directory, so
                            // this creates the per-folder directory: pathimport P and name 12 give
                            // the folder P\12\ and the file P\12\12_avgo_include_absences.txt.
                            FileInfo finfo = new FileInfo(path);
                            if (!finfo.Directory.Exists)
                                System.IO.Directory.CreateDirectory(finfo.DirectoryName);
                            // CreateText overwrites any existing file, so each run replaces the
                            // previous export for that folder.
                            var file = System.IO.File.CreateText(path + numfolder + "_avgo_include_absences.txt");
                            using var filestream = new System.IO.StreamWriter(file.BaseStream);
                            foreach (var objitem in  valuejson.EnumerateObject())
                            {
                                var valueinobjvjon = objitem.Value;
                                // The array's JSON text is stripped of brackets, split on commas,
                                // and each piece loses quotes and backslashes before being joined
                                // with no separator: ["A;1","B;2"] becomes A;1B;2, and commas
                                // inside an element vanish the same way.
                                string[] leavestr = valueinobjvjon.ToString().TrimStart('[').TrimEnd(']').Split(',');
                                string leaveval = "";
                                for (int i = 0; i < leavestr.Count(); i++)
                                {
                                    string stringleave = leavestr[i];
                                    stringleave = stringleave.Replace("\"", "");
                                    stringleave = stringleave.Replace("\\", "");
                                    leaveval += stringleave;
                                   
                                }

                                filestream.WriteLine(leaveval);
                            }

                            filestream.Close();
                        }
                    }
                    else
                    {
                        errorstring += "Pas d'absence à importer";
                    }
                }
                catch (Exception ex)
                {
                    if (isForm == true)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                
                try
                {
                    // Same request body sent to the illness export; the output file name ends in
                    // _avgo_include_rateaccidentillness.txt instead.
                    var resultsmaladie =await PostExportMaladie(client, exportclient);
                    if (resultsmaladie != "")
                    {
                        using var document = System.Text.Json.JsonDocument.Parse(resultsmaladie);

                        var root = document.RootElement;

                        foreach (var item in root.EnumerateObject())
                        {
                            string numfolder = item.Name;
                            var valuejson = item.Value;

                            string path = pathFilePlanninng + "\\" + numfolder + "\\";

                            FileInfo finfo = new FileInfo(path);
                            if (!finfo.Directory.Exists)
                                System.IO.Directory.CreateDirectory(finfo.DirectoryName);
                            var file = System.IO.File.CreateText(path + numfolder + "_avgo_include_rateaccidentillness.txt");
                            using var filestream = new System.IO.StreamWriter(file.BaseStream);
                            foreach (var objitem in  valuejson.EnumerateObject())
                            {
                                var valueinobjvjon = objitem.Value;
                                // Same flattening as for absences: brackets trimmed, split on
                                // commas, quotes and backslashes removed, pieces joined directly.
                                var valeurarrray = valueinobjvjon.ToString().TrimStart('[').TrimEnd(']').Split(',');
                                string leaveval = "";
                                for (int i = 0; i < valeurarrray.Count(); i++)
                                {
                                    string stringleave = valeurarrray[i];
                                    stringleave = stringleave.Replace("\"", "");
                                    stringleave = stringleave.Replace("\\", "");
                                    leaveval += stringleave;

                                }
                                filestream.WriteLine(leaveval);
                            }

                            filestream.Close();
                        }
                    }
                    else
                    {
                        errorstring += "Pas d'absence à importer";
                    }
                }
                catch (Exception ex)
                {
                    if (isForm == true)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }

            }

        }

        //on télécharge la dernière version disponible et on l'installe
        public async void AutoMAJ(bool isForm)
        {
            // async void with no await inside: callers cannot wait for or observe the result;
            // every exception is caught below and reported only when isForm is true.
            try
            {
                string NewVersion = "";
                string dlLocation="";
                string elementName = "";
                string appVersion = Application.ProductVersion;
                using XmlTextReader xmlReader = new XmlTextReader(Properties.Settings.Default.UpdateUrl);
                // Reads the update feed at Properties.Settings.Default.UpdateUrl, remembering the
                // last element name so each text node is assigned to Version or BaseUri; later
                // occurrences overwrite earlier ones.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            elementName = xmlReader.Name;

                            break;
                        case XmlNodeType.Text:
                            if (elementName == "Version")
                            {
                                NewVersion = xmlReader.Value;
                            }

                            if (elementName == "BaseUri")
                            {
                                dlLocation = xmlReader.Value;
                            }

                            break;
                    }
                }

                // A plain string comparison: any difference triggers an install, including a feed
                // version lower than the running one, or an empty one when the feed had no Version
                // element.
                if (appVersion!=NewVersion)
                {
                   
                    var dirtemp = "work";
                    // The work folder sits next to the running assembly, not under the current
                    // directory used by the data/ files.
                    var docPath =
                            System.IO.Path.GetDirectoryName(
                                System.Reflection.Assembly.GetExecutingAssembly().Location)
                        ;
                    // pathfile is relative and is joined to docPath only when msiexec starts, so
                    // the archive must hold InstallattionPelvaRix.msi at its root.
                    var pathfile = System.IO.Path.Combine(dirtemp,
                        "InstallattionPelvaRix.msi");
                    // The previous work folder is removed first; on an IOException the run
                    // continues after the message, and CreateDirectory accepts a folder that
                    // already exists.
                    if (System.IO.Directory.Exists(docPath + "\\work"))
                    {
                        try
                        {
                            System.IO.Directory.Delete(docPath + "\\work", true);
                        }
                        catch (System.IO.IOException iox)
                        {
                            
                            if (isForm== true)
                            {
                                MessageBox.Show("Problème de suppression de répertoire : " + iox.Message);
                            }
                        }
                    }
                    System.IO.Directory.CreateDirectory(docPath + "\\work");
                  
                    
                   
                   
                    var sourceZipDownload = docPath + "\\work\\interfacetimerh.zip";
                    
                    using (WebClient webClient = new WebClient())
                    {
                        // Downloads BaseUri into work\interfacetimerh.zip; a failed download
                        // throws into the outer catch, which shows the generic update message.
                        webClient.DownloadFile(dlLocation, sourceZipDownload);
                    }

                    
                    if (System.IO.File.Exists(sourceZipDownload))
                    {
                        
                        if (System.Text.RegularExpressions.Regex.IsMatch(sourceZipDownload, @"\.zip"))
                        {
                            try
                            {
                                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(sourceZipDownload))
                                {
                                    // ExtractExistingFileAction.Throw makes extraction fail if a
                                    // file already exists, which can happen when the earlier
                                    // delete failed; that failure shows the unzip message and ends
                                    // the update.
                                    zip.ExtractAll(docPath + "\\work", Ionic.Zip.ExtractExistingFileAction.Throw);
                                }
                                System.IO.File.Delete(sourceZipDownload);
                            }
                            catch(Exception e)
                            {
                               
                                if (isForm== true)
                                {
                                    MessageBox.Show("Erreur durant le dezippage.");
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (isForm== true)
                        {
                            MessageBox.Show("Problème lors du téléchargement du fichier, vérifier l'accibilité  a internet.");
                        }
                        return;
                    }

                    

                    using Process process = new Process();
    
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // /i installs the package; the MSI path is quoted because docPath may contain
                    // spaces.
                    startInfo.Arguments = "/i  \"" + docPath + "\\" + pathfile + "\"";
                    startInfo.FileName = "msiexec";

                    process.StartInfo = startInfo;
                    process.Start();
                    // Blocks until msiexec exits, so this method returns only after the installer
                    // closes.
                    process.WaitForExit();
                    
                }
                else
                {
                    
                    if (isForm== true)
                    {
                        MessageBox.Show("Votre logiciel est déja  à jour.");
                    }
                }
            }
            catch (Exception ex)
            {
              
                // Any failure not handled above, including feed or download errors, ends here with
                // one generic message.
                if (isForm== true)
                {
                    MessageBox.Show("Un soucis durant la mise à jour, contactez votre revendeur.");
                }
            }
        }
    }
}
