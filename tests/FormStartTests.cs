/*
 * Checks what the window shows on opening: with all four settings files it fills each field from
 * them without any message box, and without data/ it creates that folder and leaves the fields
 * empty.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PelvaRix.Tests
{
    [Collection("stand-ins")]
    public class FormStartTests
    {
        [Fact]
        public void ShowsTheVersionAndFillsTheFieldsFromData()
        {
            // Write chains, each call adding one settings file under data/.
            using (var folder = new WorkFolder()
                .Write("databdd.xml", "serverbdd", "127.0.0.1,1", "loginbdd", "", "passwordbdd", "")
                .Write("dataapi.xml", "urlapi", "http://127.0.0.1:1/", "keyapi", "cle")
                .Write("dataimport.xml", "pathimport", "/srv/import", "pathpaie", "/srv/paie")
                .Write("datalistbdd.xml", "base", "PAIE_NORD"))
            using (var form = Ui.Open(out var shown))
            {
                // Opening must show no box even though these settings point at nothing the tests
                // started.
                Assert.Empty(shown);
                // The label shows the assembly version with its prefix.
                Assert.Equal("Version : 1.0.0.0", Ui.Field<Label>(form, "versionlabel").Text);
                Assert.Equal("127.0.0.1,1", Ui.Field<TextBox>(form, "ServeurSQL").Text);
                Assert.Equal("http://127.0.0.1:1/", Ui.Field<TextBox>(form, "UrlApiField").Text);
                Assert.Equal("cle", Ui.Field<TextBox>(form, "ApiKeyField").Text);
                Assert.Equal("/srv/import", Ui.Field<Label>(form, "pathconnectimport").Text);
                Assert.Equal("/srv/paie", Ui.Field<Label>(form, "labelpathpaie").Text);
                Assert.Equal("Installer le service d'update automatique", Ui.Field<Button>(form, "buttonservice").Text);
            }
        }

        [Fact]
        public void WithoutDataCreatesTheFolderAndLeavesTheFieldsEmpty()
        {
            // Only the working folder is created here, so data/ can exist afterwards only if the
            // form made it.
            using (var folder = new WorkFolder(withData: false))
            using (var form = Ui.Open(out var shown))
            {
                Assert.True(Directory.Exists(folder.Data));
                Assert.Equal("", Ui.Field<TextBox>(form, "ServeurSQL").Text);
                Assert.Equal("", Ui.Field<TextBox>(form, "UrlApiField").Text);
                Assert.Equal("", Ui.Field<Label>(form, "pathconnectimport").Text);
            }
        }
    }
}
