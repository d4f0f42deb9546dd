/*
 * Drives the SQL part of the window against the SQL server started by StandIns: the connection
 * test, saving the connection settings and listing the databases, what opening does with a bad
 * password, and saving the checked databases to datalistbdd.xml.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PelvaRix.Tests
{
    [Collection("stand-ins")]
    public class SqlTests
    {
        private static void Type(Form form, string server, string login, string password)
        {
            Ui.Field<TextBox>(form, "ServeurSQL").Text = server;
            Ui.Field<TextBox>(form, "LoginSQL").Text = login;
            Ui.Field<TextBox>(form, "PasswordSQL").Text = password;
        }

        /// <summary>
        /// Returns the list's items, or only its checked ones, as their display strings in list
        /// order.
        /// </summary>
        private static string[] Listed(Form form, bool checkedOnly = false)
        {
            var list = Ui.Field<CheckedListBox>(form, "ListeBaseSage");
            return (checkedOnly ? list.CheckedItems.Cast<object>() : list.Items.Cast<object>()).Select(i => i.ToString()).ToArray();
        }

        [Fact]
        public void ConnectionTestReportsSuccessAndFailure()
        {
            using (new WorkFolder())
            using (var form = Ui.Open(out _))
            {
                Type(form, StandIns.Sql, StandIns.Login, StandIns.Password);
                // The expected texts are kept exactly as the window shows them, spelling included.
                Assert.Equal(new[] { "Connextion Reussi" }, Ui.Click(form, "ConnexionTestButton"));
                Type(form, StandIns.Sql, StandIns.Login, "mauvais");
                Assert.Equal(new[] { "Connextion Echoué" }, Ui.Click(form, "ConnexionTestButton"));
            }
        }

        [Fact]
        public void SavingTheSettingsListsTheOpenableDatabasesOfSaWithTheSavedOnesChecked()
        {
            // The saved list has PAIE_SUD and a lowercase paie_nord; only PAIE_SUD ends up
            // checked, so names must match in case to be checked.
            using (var folder = new WorkFolder().Write("datalistbdd.xml", "base", "PAIE_SUD", "base", "paie_nord"))
            using (var form = Ui.Open(out _))
            {
                Type(form, StandIns.Sql, StandIns.Login, StandIns.Password);
                // One save writes databdd.xml and fills the list from the server.
                Assert.Equal(new[] { "Configuration SQL sauvegardé" }, Ui.Click(form, "SaveSQLConfigButton"));
                Assert.Contains("<serverbdd>" + StandIns.Sql + "</serverbdd>", folder.Read("databdd.xml"));
                Assert.Contains("<passwordbdd>" + StandIns.Password + "</passwordbdd>", folder.Read("databdd.xml"));
                // COMPTA belongs to another owner, PAIE_ARCHIVE can't be opened, the system databases are left out.
                Assert.Equal(new[] { "PAIE_NORD", "PAIE_SUD" }, Listed(form));
                Assert.Equal(new[] { "PAIE_SUD" }, Listed(form, checkedOnly: true));
            }
        }

        [Fact]
        public void StartWithAWrongPasswordShowsTheSqlErrorAndListsNothing()
        {
            using (new WorkFolder().Write("databdd.xml", "serverbdd", StandIns.Sql, "loginbdd", StandIns.Login, "passwordbdd", "mauvais"))
            using (var form = Ui.Open(out var shown))
            {
                // Opening with a bad password shows one SQL error box and leaves the list empty.
                Assert.Equal(new[] { "Erreur de connexion SQL vérifier les paramétres" }, shown);
                Assert.Empty(Listed(form));
            }
        }

        [Fact]
        public void SavingTheListWritesExactlyTheCheckedNamesAndNothingWhenNoneIs()
        {
            // There is no datalistbdd.xml, so the list is filled at opening with nothing checked.
            using (var folder = new WorkFolder().Write("databdd.xml", "serverbdd", StandIns.Sql, "loginbdd", StandIns.Login, "passwordbdd", StandIns.Password))
            using (var form = Ui.Open(out _))
            {
                var list = Ui.Field<CheckedListBox>(form, "ListeBaseSage");
                list.SetItemChecked(list.Items.IndexOf("PAIE_NORD"), true);
                // Only the checked name is saved; PAIE_SUD, listed but unchecked, must not appear.
                Assert.Equal(new[] { "Sauvegarde effectuée." }, Ui.Click(form, "SaveBaseSageButton"));
                var saved = folder.Read("datalistbdd.xml");
                Assert.Contains("<base>PAIE_NORD</base>", saved);
                Assert.DoesNotContain("PAIE_SUD", saved);

                list.SetItemChecked(list.Items.IndexOf("PAIE_NORD"), false);
                // With nothing checked, saving shows no box and leaves the file exactly as it was.
                Assert.Empty(Ui.Click(form, "SaveBaseSageButton"));
                Assert.Equal(saved, folder.Read("datalistbdd.xml"));
            }
        }
    }
}
