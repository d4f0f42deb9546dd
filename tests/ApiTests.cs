/*
 * Runs the main window's API test, synchronisation, folder and import actions against the servers
 * that the shared StandIns fixture starts, and checks the message boxes shown, the settings files
 * written under data/ and what the API server recorded. Each test makes a fresh WorkFolder, which
 * becomes the current directory, and writes the settings XML into it. It then either opens the
 * form through Ui.Open and clicks buttons, or runs the executable with an argument through
 * WorkFolder.Start. StandIns.Take reads and deletes one recorded path, so each payload is checked
 * once and a later Take returns null unless it was sent again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelvaRix.Tests
{
    /// <summary>
    /// Joining this collection hands the class the one StandIns instance that xUnit builds for the
    /// whole collection, so the servers start once per run; the assembly attribute in StandIns.cs
    /// also keeps these tests from running at the same time.
    /// </summary>
    [Collection("stand-ins")]
    public class ApiTests
    {
        private readonly StandIns standIns;

        /// <summary>
        /// xUnit injects the collection fixture here, and it is kept for the Take calls made after
        /// the form is closed.
        /// </summary>
        public ApiTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        /// <summary>
        /// Writes both fields and clicks the test button, then keeps pumping messages for up to 60
        /// seconds until at least one box has been read; all texts shown are returned.
        /// </summary>
        private static string[] TestApi(Form form, string url, string key)
        {
            Ui.Field<TextBox>(form, "UrlApiField").Text = url;
            Ui.Field<TextBox>(form, "ApiKeyField").Text = key;
            return Ui.Click(form, "buttonTestURL", shown => shown.Count > 0).ToArray();
        }

        [Fact]
        public void ApiTestAnswersEachStatusWithItsMessageAndSaveWritesTheSettings()
        {
            using (var folder = new WorkFolder())
            using (var form = Ui.Open(out _))
            {
                Assert.Equal(new[] { "Revérifier votre API KEy" }, TestApi(form, StandIns.Api, "fausse"));
                Assert.Equal(new[] { "Mettez à jour votre version" }, TestApi(form, StandIns.NewerApi, StandIns.Key));
                // A path under Api that the server doesn't answer must give the URL message, whose
                // text ends in a space.
                Assert.Equal(new[] { "Revérifier votre URL " }, TestApi(form, StandIns.Api + "ailleurs/", StandIns.Key));
                Assert.Equal(new[] { "Authentification réussi" }, TestApi(form, StandIns.Api, StandIns.Key));
                // Save takes the fields as last typed, so the successful check just before decides
                // what dataapi.xml holds.
                Assert.Equal(new[] { "Configuration API sauvegardé" }, Ui.Click(form, "buttonSaveURL"));
                Assert.Contains("<urlapi>" + StandIns.Api + "</urlapi>", folder.Read("dataapi.xml"));
                Assert.Contains("<keyapi>" + StandIns.Key + "</keyapi>", folder.Read("dataapi.xml"));
            }
        }

        [Fact]
        public void SynchroFromTheWindowPutsTheRowsOfEachDatabaseAndTheLogErrors()
        {
            string log;
            // WithStandIns writes the SQL, API and base-list settings, with the two bases listed
            // in this order.
            using (var folder = new WorkFolder().WithStandIns(StandIns.Key, "PAIE_NORD", "PAIE_SUD"))
            {
                // Two logs in the pay folder: only the one later by name may be read, so no line
                // of the older one may reach erreurlog.
                var paie = Directory.CreateDirectory(Path.Combine(folder.Path, "paie")).FullName;
                File.WriteAllText(Path.Combine(paie, "import_2026-01.log"), "Lecture du fichier ancien.txt\nLigne 1 : déjà envoyée\n");
                log = Path.Combine(paie, "import_2026-02.log");
                File.WriteAllText(log, "Début\nLecture du fichier absences.txt\nLigne 3 : matricule inconnu\nLigne 7 : date invalide\nFin\n");
                // The import path is left empty; the pay path tells the synchronisation where the
                // logs are.
                folder.Write("dataimport.xml", "pathimport", "", "pathpaie", paie);
                using (var form = Ui.Open(out _))
                {
                    // A single success box is expected, and the progress bar must be full once it
                    // has shown.
                    Assert.Equal(new[] { "Synchro fini et réussi." }, Ui.Click(form, "SynchroManuel", shown => shown.Count > 0));
                    Assert.Equal(100, Ui.Field<ProgressBar>(form, "progressBarSynchro").Value);
                }
            }
            // The form is already closed here; each Take returns the last record of its path and
            // removes it.
            Assert.Equal(new[] { "Nord Industrie", "Sud Services" }, standIns.Take("societesynchro").Select(s => (string)s["raisonsocial"]));
            var generic = standIns.Take("genericsynchro");
            // Distinct keeps the order of first appearance, so this also checks the order in which
            // the reference types are sent.
            Assert.Equal(new[] { "categorie", "contrat", "departement", "fonction", "service", "qualite" },
                generic.Select(g => (string)g["type"]).Distinct());
            Assert.Contains(generic, g => (string)g["namebase"] == "PAIE_NORD" && (string)g["code"] == "CAD" && (string)g["type"] == "categorie");
            Assert.Equal(new[] { "ETA1", "AIX" }, standIns.Take("etabsynchro").Select(e => (string)e["code"]));
            // Only the first period is checked, and it must span the whole current calendar year.
            var period = standIns.Take("holysynchro").First();
            Assert.Equal(DateTime.Now.Year + "-01-01", (string)period["datedebut"]);
            Assert.Equal(DateTime.Now.Year + "-12-31", (string)period["datefin"]);
            // Félix has no social security or family row yet.
            var users = standIns.Take("usersynchro");
            Assert.Equal(new[] { "alice.martin@nord.test", "bruno.petit@perso.test", "felix.noel@nord.test", "emma.blanc@sud.test" },
                users.Select(u => (string)u["email"]));
            // The third user's numsecu is sent as an empty string, not left out.
            Assert.Equal("", (string)users[2]["numsecu"]);
            // Event codes across both bases, in the order sent.
            Assert.Equal(new[] { "CP", "MAL", "CP" }, standIns.Take("eventsynchro").Select(e => (string)e["code"]));
            var counters = standIns.Take("compteursynchro");
            // The counter id is read under the key idcomtpeur, spelled as the API receives it.
            Assert.Contains(counters, c => (string)c["idcomtpeur"] == "11" && (string)c["email"] == "alice.martin@nord.test" && (string)c["valeur"] == "4.75");
            // The last month's value, dated on its first day.
            Assert.Contains(counters, c => (string)c["idcomtpeur"] == "12" && (string)c["email"] == "bruno.petit@perso.test" && (string)c["valeur"] == "4.5");
            Assert.Contains(counters, c => (string)c["idcomtpeur"] == "13" && (string)c["email"] == "alice.martin@nord.test" && (string)c["valeur"] == "151.5");
            // Only the last log by name; each error line after the "fichier" line before it.
            Assert.Equal(new[] { log, "Lecture du fichier absences.txt", "Ligne 3 : matricule inconnu", "Lecture du fichier absences.txt", "Ligne 7 : date invalide" },
                standIns.Take("erreurlog").Select(l => (string)l));
        }

        [Fact]
        public void SilentSynchroPutsTheUsersOfTheChosenDatabase()
        {
            // Only PAIE_SUD is chosen, so a silent run must send its users alone.
            using (var folder = new WorkFolder().WithStandIns(StandIns.Key, "PAIE_SUD"))
            {
                // Start requires the process to exit with code 0 within two minutes.
                folder.Start("/silent");
                Assert.Equal(new[] { "emma.blanc@sud.test" }, standIns.Take("usersynchro").Select(u => (string)u["email"]));
                // No dataimport.xml was written, and nothing is expected on erreurlog.
                Assert.Null(standIns.Take("erreurlog"));

                // A database it can't open stops the synchronisation, which sends nothing.
                folder.Write("databdd.xml", "serverbdd", StandIns.Sql, "loginbdd", StandIns.Login, "passwordbdd", "mauvais");
                // Even when the connection fails, the silent run must still exit with code 0.
                folder.Start("/silent");
            }
            // The first run's users were already taken at the earlier check, so null here means
            // the second run sent none.
            Assert.Null(standIns.Take("usersynchro"));
        }

        [Fact]
        public void SynchroWithAWrongKeyOrAnOldVersionNamesEachFailedStep()
        {
            // Both the window's API check and every synchronisation step are expected to fail on
            // this key.
            using (var folder = new WorkFolder().WithStandIns("fausse", "PAIE_SUD"))
            using (var form = Ui.Open(out _))
            {
                var shown = Ui.Click(form, "SynchroManuel", s => s.Count > 0);
                // One box holds every step's message run together without separators, in this
                // order: counter access, société, generic references, établissement, jours fériés,
                // user, événement, compteur.
                Assert.Equal("Erreur compteur ou accés apiEchec Synchro Societe key apiEchec Synchro Generic reference key api"
                    + "Echec Synchro etablissement key apiEchec Synchro jours ferier key apiEchec Synchro user key api"
                    + "Echec Synchro evennement key apiEchec Synchro compteur key api", shown.Single());

                // The file is rewritten while the form stays open; the next click must read it
                // again, since the version message now appears instead.
                folder.Write("dataapi.xml", "urlapi", StandIns.NewerApi, "keyapi", StandIns.Key);
                shown = Ui.Click(form, "SynchroManuel", s => s.Count > 0);
                Assert.StartsWith("Erreur compteur ou accés apiMettez à jour votre versionMettez à jour votre version", shown.Single());
            }
            // Neither run sent any users.
            Assert.Null(standIns.Take("usersynchro"));
        }

        [Fact]
        public void FoldersAreChosenAndSavedButNeverWithOneEmpty()
        {
            using (var folder = new WorkFolder())
            using (var form = Ui.Open(out _))
            {
                // Passing folder makes Ui answer the folder chooser with that path.
                Ui.Click(form, "parcourir", folder: "/srv/import");
                Assert.Equal("/srv/import", Ui.Field<Label>(form, "pathconnectimport").Text);
                // With only the import folder chosen, saving shows the empty-path message and
                // writes no file.
                Assert.Equal(new[] { "Chemin vide veuillez en selectionner un." }, Ui.Click(form, "savepath"));
                Assert.False(File.Exists(Path.Combine(folder.Data, "dataimport.xml")));

                Ui.Click(form, "pathpaie", folder: "/srv/paie");
                Assert.Equal("/srv/paie", Ui.Field<Label>(form, "labelpathpaie").Text);
                // Once both folders are chosen, saving writes both paths into dataimport.xml.
                Assert.Equal(new[] { "Configuration Sauvergadé" }, Ui.Click(form, "savepath"));
                Assert.Contains("<pathimport>/srv/import</pathimport>", folder.Read("dataimport.xml"));
                Assert.Contains("<pathpaie>/srv/paie</pathpaie>", folder.Read("dataimport.xml"));
            }
        }

        [Fact]
        public void ImportFromTheWindowWritesTheFilesOfEachBaseThatHasData()
        {
            // PAIE_INCONNUE is listed but has no data, so it must get no folder at all.
            using (var folder = new WorkFolder().WithStandIns(StandIns.Key, "PAIE_NORD", "PAIE_SUD", "PAIE_INCONNUE"))
            {
                var import = Path.Combine(folder.Path, "import");
                folder.Write("dataimport.xml", "pathimport", import, "pathpaie", "");
                var illness = Path.Combine(import, "PAIE_NORD", "PAIE_NORD_avgo_include_rateaccidentillness.txt");
                using (var form = Ui.Open(out _))
                {
                    // The wait ends when the last file appears rather than on a box, and no box
                    // may have shown; the texts are joined into the failure message.
                    var sh = Ui.Click(form, "startimport", _ => File.Exists(illness)); Assert.True(sh.Count == 0, string.Join("\n", sh));
                }
                // Each line holds five fields separated by semicolons; the last is the count of
                // days.
                Assert.Equal(new[] { "M002;MAL;2026-11-02;2026-11-06;5" }, File.ReadAllLines(illness));
                Assert.Equal(new[] { "M001;CP;2026-12-21;2026-12-24;4", "M002;RTT;2026-12-18;2026-12-18;1" },
                    File.ReadAllLines(Path.Combine(import, "PAIE_NORD", "PAIE_NORD_avgo_include_absences.txt")));
                // PAIE_SUD gets an absences file but no illness file, so a file is written only
                // for a type that has rows.
                Assert.True(File.Exists(Path.Combine(import, "PAIE_SUD", "PAIE_SUD_avgo_include_absences.txt")));
                Assert.False(File.Exists(Path.Combine(import, "PAIE_SUD", "PAIE_SUD_avgo_include_rateaccidentillness.txt")));
                Assert.False(Directory.Exists(Path.Combine(import, "PAIE_INCONNUE")));
            }
        }

        [Fact]
        public void SilentImportWritesTheAbsenceFiles()
        {
            using (var folder = new WorkFolder().WithStandIns(StandIns.Key, "PAIE_SUD"))
            {
                var import = Path.Combine(folder.Path, "import");
                folder.Write("dataimport.xml", "pathimport", import, "pathpaie", "");
                // The silent import is the same run without the window, started as a separate
                // process.
                folder.Start("/silentimport");
                Assert.Equal(new[] { "S001;CP;2026-12-28;2026-12-31;4" },
                    File.ReadAllLines(Path.Combine(import, "PAIE_SUD", "PAIE_SUD_avgo_include_absences.txt")));
            }
        }

        [Fact]
        public void ImportWithoutASavedFolderAsksForOne()
        {
            // No dataimport.xml exists, so the import must ask for a folder first.
            using (new WorkFolder().WithStandIns(StandIns.Key, "PAIE_SUD"))
            using (var form = Ui.Open(out _))
            {
                Assert.Equal(new[] { "Veuillez selectionner un repertoire et le sauvegarder." }, Ui.Click(form, "startimport"));
            }
        }
    }
}
