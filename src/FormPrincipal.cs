/*
 * Provides the Windows Forms settings screen for the PelvaRix interface. It holds SQL Server
 * credentials, the databases to process, the API URL and key, and two folder paths, each saved as
 * a small XML file under the relative data/ folder. On load, LoadBaseSageSQL reads those files
 * back into the controls and, when the credentials are complete, queries the server to fill the
 * checked database list. Each save button rewrites one file through an fnWriteXML helper, whose
 * element names must match what LoadBaseSageSQL reads. The sync, import and update buttons hand
 * off to WithoutFOrm, and one more button installs or uninstalls the update service through the
 * .NET installer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace PelvaRix
{
    /// <summary>
    /// Apart from the designer container, the form's fields are all controls created and wired in
    /// InitializeComponent. Every setting it uses is therefore read from a control or an XML file
    /// when it is needed, and no copy is cached between clicks.
    /// </summary>
    public class FormPrincipal : Form
    {
        /// <summary>
        /// Container handed to Dispose; InitializeComponent never assigns it, so it stays null
        /// unless something else sets it.
        /// </summary>
        private IContainer components;
        private Panel panel1;
        private Button ConnexionTestButton;
        private Button SaveSQLConfigButton;
        private TextBox PasswordSQL;
        private TextBox LoginSQL;
        private TextBox ServeurSQL;
        private Label PasswordSQLLabel;
        private Label LoginSQLLabel;
        private Label ServerSQLLabel;
        private Panel panel2;
        private Label label1;
        private CheckedListBox ListeBaseSage;
        private Button SaveBaseSageButton;
        private Button SynchroManuel;
        private ProgressBar progressBarSynchro;
        private Label Labelurlapi;
        private Panel panel3;
        private TextBox UrlApiField;
        private Button buttonSaveURL;
        private Button buttonTestURL;
        private TextBox ApiKeyField;
        private Label label2;
        private Panel panel4;
        private Label label3;
        private Label label4;
        private Button savepath;
        private Label pathconnectimport;
        private Button parcourir;
        private Button startimport;
        private FolderBrowserDialog folderBrowserDialog1;
        private Button checkMAJ;
        private Label versionlabel;
        private Label label5;
        private Button pathpaie;
        private Label labelpathpaie;
        private Button buttonservice;

        public FormPrincipal()
        {
            InitializeComponent();
            // The bar stays hidden until a manual sync starts, so it does not show an empty bar on
            // a fresh form.
            progressBarSynchro.Hide();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Relative path, resolved against the process's current directory. Every XML read and
            // write in this class uses the same folder, so it must exist before any save button is
            // pressed.
            string path = "data/";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string productVersion = Application.ProductVersion;
            versionlabel.Text = "Version : " + productVersion;
            // Settings are loaded after the folder exists; on the first run no files are present
            // and every field is left empty.
            LoadBaseSageSQL();
            // The button label reflects whether the service is installed now, so a later click
            // picks the matching install or uninstall branch.
            if (CheckService("UpdateinterfacePelvaRix"))
            {
                buttonservice.Text = "Désinstaller le service d'update automatique";
            }
            else
            {
                buttonservice.Text = "Installer le service d'update automatique";
            }
        }

        private void TestSQLConnexion_Click(object sender, EventArgs e)
        {
            // Connects to master in "Test" mode, so ConnecteSQL shows a success or failure message
            // itself. This handler only has to close a connection that opened.
            SqlConnection sqlConnection = ConnecteSQL(ServeurSQL.Text, LoginSQL.Text, PasswordSQL.Text, "master", "Test");
            if (sqlConnection != null)
            {
                CloseConnexionSQL(sqlConnection);
            }
        }

        private void SaveSQLConfiguration_Click(object sender, EventArgs e)
        {
            // Writes the typed values first, then reloads from disk. The database list is thus
            // rebuilt from the new server using the credentials just saved.
            fnWriteXMLbdd(ServeurSQL.Text, LoginSQL.Text, PasswordSQL.Text);
            LoadBaseSageSQL();
            MessageBox.Show("Configuration SQL sauvegardé");
        }

        /// <summary>
        /// Reads the four XML files into the controls, then lists the server's databases in
        /// ListeBaseSage. A missing file leaves its fields as empty strings. Each reader keeps the
        /// last value it sees for a repeated element, except "base", where every occurrence is
        /// collected. It is called on load and after the SQL settings are saved.
        /// </summary>
        private void LoadBaseSageSQL()
        {
            string server = "";
            string login = "";
            string password = "";
            string pathImport = "";
            string pathPaie = "";
            string urlApi = "";
            string keyApi = "";
            string fileBdd = "data/databdd.xml";
            if (File.Exists(fileBdd))
            {
                // IsStartElement followed by ReadString takes the text content of each named
                // element. The names here must match those written by fnWriteXMLbdd.
                XmlReader xmlReaderBdd = XmlReader.Create(fileBdd);
                while (xmlReaderBdd.Read())
                {
                    if (xmlReaderBdd.IsStartElement("serverbdd"))
                    {
                        server = xmlReaderBdd.ReadString();
                    }
                    if (xmlReaderBdd.IsStartElement("loginbdd"))
                    {
                        login = xmlReaderBdd.ReadString();
                    }
                    if (xmlReaderBdd.IsStartElement("passwordbdd"))
                    {
                        password = xmlReaderBdd.ReadString();
                    }
                }
                xmlReaderBdd.Close();
            }
            string fileApi = "data/dataapi.xml";
            if (File.Exists(fileApi))
            {
                XmlReader xmlReaderApi = XmlReader.Create(fileApi);
                while (xmlReaderApi.Read())
                {
                    if (xmlReaderApi.IsStartElement("urlapi"))
                    {
                        urlApi = xmlReaderApi.ReadString();
                    }
                    if (xmlReaderApi.IsStartElement("keyapi"))
                    {
                        keyApi = xmlReaderApi.ReadString();
                    }
                }
                xmlReaderApi.Close();
            }
            string fileImport = "data/dataimport.xml";
            if (File.Exists(fileImport))
            {
                XmlReader xmlReaderImport = XmlReader.Create(fileImport);
                while (xmlReaderImport.Read())
                {
                    if (xmlReaderImport.IsStartElement("pathimport"))
                    {
                        pathImport = xmlReaderImport.ReadString();
                    }
                    if (xmlReaderImport.IsStartElement("pathpaie"))
                    {
                        pathPaie = xmlReaderImport.ReadString();
                    }
                }
                xmlReaderImport.Close();
            }
            string fileListBdd = "data/datalistbdd.xml";
            // Names saved by fnWriteXMLlistbdd. They decide only which list entries start checked,
            // not which entries appear.
            List<string> list = new List<string>();
            if (File.Exists(fileListBdd))
            {
                XmlReader xmlReaderListBdd = XmlReader.Create(fileListBdd);
                while (xmlReaderListBdd.Read())
                {
                    if (xmlReaderListBdd.IsStartElement("base"))
                    {
                        list.Add(xmlReaderListBdd.ReadString());
                    }
                }
                xmlReaderListBdd.Close();
            }
            ServeurSQL.Text = server;
            LoginSQL.Text = login;
            PasswordSQL.Text = password;
            ApiKeyField.Text = keyApi;
            UrlApiField.Text = urlApi;
            pathconnectimport.Text = pathImport;
            labelpathpaie.Text = pathPaie;
            // Without complete credentials the method stops before touching ListeBaseSage, so any
            // items from an earlier load stay in the list unchanged.
            if (server == "" || login == "" || password == "")
            {
                return;
            }
            using SqlConnection sqlConnection = ConnecteSQL(server, login, password, "master", "Exec");
            // ConnecteSQL returns null after a failed open, having already shown its error
            // message, so the list is left as it was.
            if (sqlConnection != null)
            {
                ListeBaseSage.Items.Clear();
                // Selects user databases (excluding master, tempdb, model and msdb) whose owner
                // login is sa. Column 1 is the name, and column 2 is has_dbaccess for the current
                // login.
                SqlCommand sqlCommand = new SqlCommand("select  d1.database_id,name, has_dbaccess(db_name(database_id)) from sys.databases as d1 where     name NOT IN ('master', 'tempdb', 'model', 'msdb') and  d1.database_id in (select   d.database_id from   sys.databases d join   sys.server_principals p   on p.sid = d.owner_sid where   p.name= 'sa')", sqlConnection);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                bool isChecked = false;
                while (sqlDataReader.Read())
                {
                    // Reset for each row. For example, with a saved list of {"A","B"}, a row named
                    // "B" is added checked and a row named "C" unchecked.
                    isChecked = false;
                    foreach (string item in list)
                    {
                        if (item == sqlDataReader.GetString(1))
                        {
                            isChecked = true;
                        }
                    }
                    // Only databases the connected login can access are listed; rows where
                    // has_dbaccess is not 1 are dropped even if they appear in the saved list.
                    if (sqlDataReader.GetValue(2).ToString() == "1")
                    {
                        ListeBaseSage.Items.Add(sqlDataReader.GetString(1), isChecked);
                    }
                }
                CloseConnexionSQL(sqlConnection);
            }
        }

        private void SaveBaseSage_Click(object sender, EventArgs e)
        {
            // With nothing checked, no file is written, so the previously saved list stays in
            // effect; the selection cannot be saved as empty from here.
            if (ListeBaseSage.CheckedItems.Count != 0)
            {
                List<string> list = new List<string>();
                for (int i = 0; i < ListeBaseSage.CheckedItems.Count; i++)
                {
                    list.Add(ListeBaseSage.CheckedItems[i].ToString());
                }
                fnWriteXMLlistbdd(list);
                MessageBox.Show("Sauvegarde effectuée.");
            }
        }

        /// <summary>
        /// Opens a connection with SQL authentication to the given catalog. It returns the open
        /// connection, or null when Open throws SqlException. Mode "Test" reports success and
        /// failure; any other mode reports failures only. Only SqlException is caught, so any other
        /// exception from Open reaches the caller.
        /// </summary>
        private SqlConnection ConnecteSQL(string SQLServer, string LoginSQL, string PasswordSQL, string CatalogDataBase, string Mode)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = SQLServer;
            builder.InitialCatalog = CatalogDataBase;
            builder.UserID = LoginSQL;
            builder.Password = PasswordSQL;
            SqlConnection sqlConnection = new SqlConnection(builder.ConnectionString);
            try
            {
                sqlConnection.Open();
                if (Mode == "Test")
                {
                    MessageBox.Show("Connextion Reussi");
                }
            }
            catch (SqlException)
            {
                if (Mode == "Test")
                {
                    MessageBox.Show("Connextion Echoué");
                }
                else
                {
                    MessageBox.Show("Erreur de connexion SQL vérifier les paramétres");
                }
                // The failed connection is disposed here because the caller receives null and has
                // nothing to close.
                sqlConnection.Dispose();
                sqlConnection = null;
            }
            return sqlConnection;
        }

        private void CloseConnexionSQL(SqlConnection cnn)
        {
            cnn.Close();
        }

        private void SynchroManuel_Click(object sender, EventArgs e)
        {
            // A new WithoutFOrm is created per click, and the bar is reset to 0 before it is
            // passed in, so each run starts from an empty bar.
            WithoutFOrm withoutFOrm = new WithoutFOrm();
            progressBarSynchro.Show();
            progressBarSynchro.Value = 0;
            withoutFOrm.synchroData(true, progressBarSynchro);
        }

        /// <summary>
        /// Sends GET to "test/" relative to the client's BaseAddress. A non-success status does not
        /// throw here; its numeric code is returned for the caller to interpret.
        /// </summary>
        private static async Task<int> GetTestApi(HttpClient client)
        {
            using HttpResponseMessage response = await client.GetAsync("test/");
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Builds a client from the current text fields rather than the saved file, so unsaved
        /// edits can be tested. An invalid URL shows the URL error message.
        /// </summary>
        private async Task TestApi()
        {
            using HttpClient client = new HttpClient();
            try
            {
                client.BaseAddress = new Uri(UrlApiField.Text);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Add("key", ApiKeyField.Text);
                client.DefaultRequestHeaders.Add("version", Application.ProductVersion);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                int statusCode = await GetTestApi(client);
                string status = statusCode.ToString();
                // Codes are compared as strings. 200 means authenticated, 300 a bad key and 301 an
                // outdated version; any other code, such as 404, falls through to the URL message.
                if (status == "200")
                {
                    MessageBox.Show("Authentification réussi");
                }
                else if (status == "300")
                {
                    MessageBox.Show("Revérifier votre API KEy");
                }
                else if (status == "301")
                {
                    MessageBox.Show("Mettez à jour votre version");
                }
                else
                {
                    MessageBox.Show("Revérifier votre URL ");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Erreur d'URL ou d'identification ");
            }
        }

        private void TestURLApi_Click(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once and the result
            // message appears when the request completes.
            TestApi();
        }

        private void SaveURLApi_Click(object sender, EventArgs e)
        {
            // Saves the field contents as they are, with no prior test; TestApi can be run before
            // or after.
            fnWriteXMLapi(UrlApiField.Text, ApiKeyField.Text);
            MessageBox.Show("Configuration API sauvegardé");
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Both folders are required; if either label is empty, nothing is written and the
            // existing dataimport.xml is kept.
            if (pathconnectimport.Text == "" || labelpathpaie.Text == "")
            {
                MessageBox.Show("Chemin vide veuillez en selectionner un.");
                return;
            }
            fnWriteXMLimport(pathconnectimport.Text, labelpathpaie.Text);
            MessageBox.Show("Configuration Sauvergadé");
        }

        private void label4_Click(object sender, EventArgs e)
        {
        }

        private void parcourir_Click(object sender, EventArgs e)
        {
            // A fresh dialog replaces the field on each click, so the last chosen folder is not
            // preselected. Cancelling leaves the label unchanged.
            folderBrowserDialog1 = new FolderBrowserDialog();
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                pathconnectimport.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void folderBrowserDialog1_HelpRequest(object sender, EventArgs e)
        {
        }

        private void startimport_Click(object sender, EventArgs e)
        {
            WithoutFOrm withoutFOrm = new WithoutFOrm();
            // Passes true to GenerateExport on a new WithoutFOrm; this form does not read any
            // result back.
            withoutFOrm.GenerateExport(true);
        }

        /// <summary>
        /// Replaces databdd.xml with a single item root holding serverbdd, loginbdd and
        /// passwordbdd. Those are the exact names LoadBaseSageSQL looks for, and the values are
        /// stored as plain element text.
        /// </summary>
        private void fnWriteXMLbdd(string serveurbdd, string loginbdd, string passwordbdd)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<item></item>");
            XmlElement serverElement = xmlDocument.CreateElement("serverbdd");
            serverElement.InnerText = serveurbdd;
            xmlDocument.DocumentElement.AppendChild(serverElement);
            XmlElement loginElement = xmlDocument.CreateElement("loginbdd");
            loginElement.InnerText = loginbdd;
            xmlDocument.DocumentElement.AppendChild(loginElement);
            XmlElement passwordElement = xmlDocument.CreateElement("passwordbdd");
            passwordElement.InnerText = passwordbdd;
            xmlDocument.DocumentElement.AppendChild(passwordElement);
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            XmlWriter xmlWriter = XmlWriter.Create("data/databdd.xml", settings);
            xmlDocument.Save(xmlWriter);
            // Closing the writer flushes and releases the file, so the reload that follows in
            // SaveSQLConfiguration_Click reads the complete document.
            xmlWriter.Close();
        }

        /// <summary>
        /// Writes urlapi and keyapi under an item root, replacing any previous dataapi.xml.
        /// </summary>
        private void fnWriteXMLapi(string urlapi, string keyapi)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<item></item>");
            XmlElement urlElement = xmlDocument.CreateElement("urlapi");
            urlElement.InnerText = urlapi;
            xmlDocument.DocumentElement.AppendChild(urlElement);
            XmlElement keyElement = xmlDocument.CreateElement("keyapi");
            keyElement.InnerText = keyapi;
            xmlDocument.DocumentElement.AppendChild(keyElement);
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            XmlWriter xmlWriter = XmlWriter.Create("data/dataapi.xml", settings);
            xmlDocument.Save(xmlWriter);
            xmlWriter.Close();
        }

        private void fnWriteXMLimport(string pathimport, string pathpaie)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<item></item>");
            // A path equal to the button caption "Parcourir" is stored as empty, so that caption
            // is never saved as a folder.
            if (pathimport == "Parcourir")
            {
                pathimport = "";
            }
            XmlElement importElement = xmlDocument.CreateElement("pathimport");
            importElement.InnerText = pathimport;
            xmlDocument.DocumentElement.AppendChild(importElement);
            if (pathpaie == "Parcourir")
            {
                pathpaie = "";
            }
            XmlElement paieElement = xmlDocument.CreateElement("pathpaie");
            paieElement.InnerText = pathpaie;
            xmlDocument.DocumentElement.AppendChild(paieElement);
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            XmlWriter xmlWriter = XmlWriter.Create("data/dataimport.xml", settings);
            xmlDocument.Save(xmlWriter);
            xmlWriter.Close();
        }

        /// <summary>
        /// Writes one base element per name, in the list's order. Duplicates are written as given,
        /// and LoadBaseSageSQL only uses the names for checking entries, so they do no harm.
        /// </summary>
        private void fnWriteXMLlistbdd(List<string> bddlist)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<item></item>");
            foreach (string bdd in bddlist)
            {
                XmlElement xmlElement = xmlDocument.CreateElement("base");
                xmlElement.InnerText = bdd;
                xmlDocument.DocumentElement.AppendChild(xmlElement);
            }
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            XmlWriter xmlWriter = XmlWriter.Create("data/datalistbdd.xml", settings);
            xmlDocument.Save(xmlWriter);
            xmlWriter.Close();
        }

        private void ButtonCheckMAJ(object sender, EventArgs e)
        {
            WithoutFOrm withoutFOrm = new WithoutFOrm();
            // Starts the update check on a new WithoutFOrm, passing true.
            withoutFOrm.AutoMAJ(true);
        }

        private void pathpaie_Click(object sender, EventArgs e)
        {
            // Same pattern as parcourir_Click, but the chosen folder goes to the payroll path
            // label.
            folderBrowserDialog1 = new FolderBrowserDialog();
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                labelpathpaie.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Returns true if any installed service has exactly this name. The comparison is
        /// case-sensitive, and found only changes from false to true, so later matches have no
        /// effect.
        /// </summary>
        private static bool CheckService(string ServiceName)
        {
            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch (NotImplementedException)
            {
                // No Windows service manager here (Mono): no such service.
                return false;
            }
            bool found = false;
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == ServiceName && !found)
                {
                    found = true;
                }
            }
            return found;
        }

        private void buttonservice_Click(object sender, EventArgs e)
        {
            // An installed service means this click uninstalls it; otherwise the else path
            // installs it. The same name is checked on load to set the caption.
            if (CheckService("UpdateinterfacePelvaRix"))
            {
                try
                {
                    // "/u" with the assembly path asks the installer to uninstall the installers
                    // in this executable.
                    ManagedInstallerClass.InstallHelper(new string[]
                    {
                        "/u",
                        Assembly.GetExecutingAssembly().Location
                    });
                    // The caption flips only after the installer returns without throwing; on
                    // failure it keeps its old text and matches the actual service state.
                    buttonservice.Text = "Installer le service d'update automatique";
                }
                catch
                {
                    MessageBox.Show("Cela necessite de lancer l'application en tant qu'administrateur, si le soucis persiste faite l'oparation manuellement en vous aidant de la documentation.");
                }
                return;
            }
            try
            {
                // Installs the installers in this executable, passing "/service" as an extra
                // argument after the assembly path.
                ManagedInstallerClass.InstallHelper(new string[]
                {
                    Assembly.GetExecutingAssembly().Location,
                    "/service"
                });
                // Same caption as in Form1_Load, except for a double space between "service" and
                // "d'update".
                buttonservice.Text = "Désinstaller le service  d'update automatique";
            }
            catch (Exception)
            {
                MessageBox.Show("Cela necessite de lancer l'application en tant qu'administrateur, si le soucis persiste faite l'oparation manuellement en vous aidant de la documentation.");
            }
        }

        /// <summary>
        /// Disposes the designer container when disposing; the controls themselves are released
        /// through the base Form's disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, places them on four panels and the form, and attaches the click
        /// handlers. Layout is suspended while controls are added and resumed at the end, so
        /// positions are computed once. Fields used by the handlers, such as progressBarSynchro,
        /// exist only after this runs; the constructor therefore calls it first.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormPrincipal));
            panel1 = new Panel();
            PasswordSQLLabel = new Label();
            LoginSQLLabel = new Label();
            ServerSQLLabel = new Label();
            ConnexionTestButton = new Button();
            SaveSQLConfigButton = new Button();
            PasswordSQL = new TextBox();
            LoginSQL = new TextBox();
            ServeurSQL = new TextBox();
            panel2 = new Panel();
            SaveBaseSageButton = new Button();
            label1 = new Label();
            ListeBaseSage = new CheckedListBox();
            SynchroManuel = new Button();
            progressBarSynchro = new ProgressBar();
            Labelurlapi = new Label();
            panel3 = new Panel();
            ApiKeyField = new TextBox();
            label2 = new Label();
            buttonSaveURL = new Button();
            buttonTestURL = new Button();
            UrlApiField = new TextBox();
            panel4 = new Panel();
            labelpathpaie = new Label();
            pathpaie = new Button();
            label5 = new Label();
            startimport = new Button();
            savepath = new Button();
            pathconnectimport = new Label();
            parcourir = new Button();
            label4 = new Label();
            label3 = new Label();
            folderBrowserDialog1 = new FolderBrowserDialog();
            checkMAJ = new Button();
            versionlabel = new Label();
            buttonservice = new Button();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            panel4.SuspendLayout();
            SuspendLayout();
            panel1.Controls.Add(PasswordSQLLabel);
            panel1.Controls.Add(LoginSQLLabel);
            panel1.Controls.Add(ServerSQLLabel);
            panel1.Controls.Add(ConnexionTestButton);
            panel1.Controls.Add(SaveSQLConfigButton);
            panel1.Controls.Add(PasswordSQL);
            panel1.Controls.Add(LoginSQL);
            panel1.Controls.Add(ServeurSQL);
            panel1.Location = new Point(31, 82);
            panel1.Name = "panel1";
            panel1.Size = new Size(356, 206);
            panel1.TabIndex = 0;
            PasswordSQLLabel.AutoSize = true;
            PasswordSQLLabel.Location = new Point(29, 97);
            PasswordSQLLabel.Name = "PasswordSQLLabel";
            PasswordSQLLabel.Size = new Size(71, 13);
            PasswordSQLLabel.TabIndex = 7;
            PasswordSQLLabel.Text = "Mot de passe";
            LoginSQLLabel.AutoSize = true;
            LoginSQLLabel.Location = new Point(26, 63);
            LoginSQLLabel.Name = "LoginSQLLabel";
            LoginSQLLabel.Size = new Size(33, 13);
            LoginSQLLabel.TabIndex = 6;
            LoginSQLLabel.Text = "Login";
            ServerSQLLabel.AutoSize = true;
            ServerSQLLabel.Location = new Point(23, 23);
            ServerSQLLabel.Name = "ServerSQLLabel";
            ServerSQLLabel.Size = new Size(68, 13);
            ServerSQLLabel.TabIndex = 5;
            ServerSQLLabel.Text = "Serveur SQL";
            ConnexionTestButton.Location = new Point(26, 162);
            ConnexionTestButton.Name = "ConnexionTestButton";
            ConnexionTestButton.Size = new Size(117, 23);
            ConnexionTestButton.TabIndex = 4;
            ConnexionTestButton.Text = "Tester la connexion";
            ConnexionTestButton.UseVisualStyleBackColor = true;
            ConnexionTestButton.Click += TestSQLConnexion_Click;
            SaveSQLConfigButton.Location = new Point(241, 162);
            SaveSQLConfigButton.Name = "SaveSQLConfigButton";
            SaveSQLConfigButton.Size = new Size(85, 23);
            SaveSQLConfigButton.TabIndex = 3;
            SaveSQLConfigButton.Text = "Sauvegarder";
            SaveSQLConfigButton.UseVisualStyleBackColor = true;
            SaveSQLConfigButton.Click += SaveSQLConfiguration_Click;
            PasswordSQL.Location = new Point(108, 97);
            PasswordSQL.Name = "PasswordSQL";
            PasswordSQL.Size = new Size(201, 20);
            PasswordSQL.TabIndex = 2;
            LoginSQL.Location = new Point(108, 57);
            LoginSQL.Name = "LoginSQL";
            LoginSQL.Size = new Size(201, 20);
            LoginSQL.TabIndex = 1;
            ServeurSQL.Location = new Point(108, 17);
            ServeurSQL.Name = "ServeurSQL";
            ServeurSQL.Size = new Size(201, 20);
            ServeurSQL.TabIndex = 0;
            panel2.Controls.Add(SaveBaseSageButton);
            panel2.Controls.Add(label1);
            panel2.Controls.Add(ListeBaseSage);
            panel2.Location = new Point(31, 294);
            panel2.Name = "panel2";
            panel2.Size = new Size(356, 195);
            panel2.TabIndex = 1;
            SaveBaseSageButton.Location = new Point(99, 157);
            SaveBaseSageButton.Name = "SaveBaseSageButton";
            SaveBaseSageButton.Size = new Size(121, 23);
            SaveBaseSageButton.TabIndex = 2;
            SaveBaseSageButton.Text = "Sauvegarder ";
            SaveBaseSageButton.UseVisualStyleBackColor = true;
            SaveBaseSageButton.Click += SaveBaseSage_Click;
            label1.AutoSize = true;
            label1.Location = new Point(113, 13);
            label1.Name = "label1";
            label1.Size = new Size(106, 13);
            label1.TabIndex = 1;
            label1.Text = "Liste des bases sage";
            ListeBaseSage.FormattingEnabled = true;
            ListeBaseSage.Location = new Point(40, 45);
            ListeBaseSage.Name = "ListeBaseSage";
            ListeBaseSage.Size = new Size(277, 94);
            ListeBaseSage.TabIndex = 0;
            SynchroManuel.Location = new Point(507, 216);
            SynchroManuel.Name = "SynchroManuel";
            SynchroManuel.Size = new Size(194, 31);
            SynchroManuel.TabIndex = 2;
            SynchroManuel.Text = "Lancer une synchro";
            SynchroManuel.UseVisualStyleBackColor = true;
            SynchroManuel.Click += SynchroManuel_Click;
            progressBarSynchro.Location = new Point(457, 255);
            progressBarSynchro.Name = "progressBarSynchro";
            progressBarSynchro.Size = new Size(316, 23);
            progressBarSynchro.TabIndex = 3;
            Labelurlapi.AutoSize = true;
            Labelurlapi.Location = new Point(121, 6);
            Labelurlapi.Name = "Labelurlapi";
            Labelurlapi.Size = new Size(49, 13);
            Labelurlapi.TabIndex = 4;
            Labelurlapi.Text = "URL API";
            panel3.Controls.Add(ApiKeyField);
            panel3.Controls.Add(label2);
            panel3.Controls.Add(buttonSaveURL);
            panel3.Controls.Add(buttonTestURL);
            panel3.Controls.Add(UrlApiField);
            panel3.Controls.Add(Labelurlapi);
            panel3.Location = new Point(457, 49);
            panel3.Name = "panel3";
            panel3.Size = new Size(316, 154);
            panel3.TabIndex = 5;
            ApiKeyField.Location = new Point(15, 74);
            ApiKeyField.Name = "ApiKeyField";
            ApiKeyField.Size = new Size(280, 20);
            ApiKeyField.TabIndex = 9;
            label2.AutoSize = true;
            label2.Location = new Point(124, 49);
            label2.Name = "label2";
            label2.Size = new Size(48, 13);
            label2.TabIndex = 8;
            label2.Text = "API KEY";
            buttonSaveURL.Location = new Point(220, 119);
            buttonSaveURL.Name = "buttonSaveURL";
            buttonSaveURL.Size = new Size(75, 23);
            buttonSaveURL.TabIndex = 7;
            buttonSaveURL.Text = "Sauvegarder";
            buttonSaveURL.UseVisualStyleBackColor = true;
            buttonSaveURL.Click += SaveURLApi_Click;
            buttonTestURL.Location = new Point(15, 119);
            buttonTestURL.Name = "buttonTestURL";
            buttonTestURL.Size = new Size(75, 23);
            buttonTestURL.TabIndex = 6;
            buttonTestURL.Text = "Tester";
            buttonTestURL.UseVisualStyleBackColor = true;
            buttonTestURL.Click += TestURLApi_Click;
            UrlApiField.Location = new Point(14, 22);
            UrlApiField.Name = "UrlApiField";
            UrlApiField.Size = new Size(280, 20);
            UrlApiField.TabIndex = 5;
            panel4.Controls.Add(labelpathpaie);
            panel4.Controls.Add(pathpaie);
            panel4.Controls.Add(label5);
            panel4.Controls.Add(startimport);
            panel4.Controls.Add(savepath);
            panel4.Controls.Add(pathconnectimport);
            panel4.Controls.Add(parcourir);
            panel4.Controls.Add(label4);
            panel4.Controls.Add(label3);
            panel4.Location = new Point(460, 294);
            panel4.Name = "panel4";
            panel4.Size = new Size(316, 195);
            panel4.TabIndex = 6;
            labelpathpaie.AutoSize = true;
            labelpathpaie.Location = new Point(108, 126);
            labelpathpaie.Name = "labelpathpaie";
            labelpathpaie.Size = new Size(0, 13);
            labelpathpaie.TabIndex = 8;
            pathpaie.Location = new Point(11, 120);
            pathpaie.Name = "pathpaie";
            pathpaie.Size = new Size(75, 23);
            pathpaie.TabIndex = 7;
            pathpaie.Text = "Parcourir";
            pathpaie.UseVisualStyleBackColor = true;
            pathpaie.Click += pathpaie_Click;
            label5.AutoSize = true;
            label5.Location = new Point(12, 104);
            label5.Name = "label5";
            label5.Size = new Size(295, 13);
            label5.TabIndex = 6;
            label5.Text = "Selectionner le repertoire de la paie(Pour la remonté des logs)";
            startimport.Location = new Point(180, 156);
            startimport.Name = "startimport";
            startimport.Size = new Size(111, 24);
            startimport.TabIndex = 5;
            startimport.Text = "Lancer import ";
            startimport.UseVisualStyleBackColor = true;
            startimport.Click += startimport_Click;
            savepath.ForeColor = SystemColors.ControlText;
            savepath.Location = new Point(14, 156);
            savepath.Name = "savepath";
            savepath.Size = new Size(110, 24);
            savepath.TabIndex = 4;
            savepath.Text = "Sauvegarder";
            savepath.UseVisualStyleBackColor = true;
            savepath.Click += button1_Click;
            pathconnectimport.AutoSize = true;
            pathconnectimport.Location = new Point(108, 82);
            pathconnectimport.Name = "pathconnectimport";
            pathconnectimport.Size = new Size(0, 13);
            pathconnectimport.TabIndex = 3;
            parcourir.Location = new Point(11, 74);
            parcourir.Name = "parcourir";
            parcourir.Size = new Size(75, 23);
            parcourir.TabIndex = 2;
            parcourir.Text = "Parcourir";
            parcourir.UseVisualStyleBackColor = true;
            parcourir.Click += parcourir_Click;
            label4.AutoSize = true;
            label4.Location = new Point(11, 32);
            label4.Name = "label4";
            label4.Size = new Size(303, 39);
            label4.TabIndex = 1;
            label4.Text = "Spécifier le repertoire du connectImport \r\n(Attention le nom des prh et des repertoires doit porter le meme \r\nnom que la base de donnée)";
            label4.Click += label4_Click;
            label3.AutoSize = true;
            label3.Location = new Point(108, 6);
            label3.Name = "label3";
            label3.Size = new Size(64, 13);
            label3.TabIndex = 0;
            label3.Text = "Import Sage";
            label3.Click += label3_Click;
            folderBrowserDialog1.HelpRequest += folderBrowserDialog1_HelpRequest;
            checkMAJ.Location = new Point(31, 13);
            checkMAJ.Name = "checkMAJ";
            checkMAJ.Size = new Size(356, 23);
            checkMAJ.TabIndex = 7;
            checkMAJ.Text = "Vérifier nouvelle version";
            checkMAJ.UseVisualStyleBackColor = true;
            checkMAJ.Click += new EventHandler(ButtonCheckMAJ);
            versionlabel.AutoSize = true;
            versionlabel.Location = new Point(457, 13);
            versionlabel.Name = "versionlabel";
            versionlabel.Size = new Size(84, 13);
            versionlabel.TabIndex = 8;
            versionlabel.Text = "Version : 0.0.0.0";
            buttonservice.Location = new Point(31, 44);
            buttonservice.Name = "buttonservice";
            buttonservice.Size = new Size(356, 23);
            buttonservice.TabIndex = 9;
            buttonservice.Text = "Installer service de mise à jour automatique";
            buttonservice.UseVisualStyleBackColor = true;
            buttonservice.Click += buttonservice_Click;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(843, 524);
            Controls.Add(buttonservice);
            Controls.Add(versionlabel);
            Controls.Add(checkMAJ);
            Controls.Add(panel4);
            Controls.Add(panel3);
            Controls.Add(progressBarSynchro);
            Controls.Add(SynchroManuel);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            Name = "FormPrincipal";
            Text = "Interface PelvaRix";
            Load += Form1_Load;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
