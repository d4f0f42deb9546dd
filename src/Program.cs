using PelvaRix.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom.Compiler;
using System.Text.Json;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Configuration.Install;

namespace PelvaRix
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            if (args.Length == 0) //selon le type de démarrage ( avec des paramètres ou non)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormPrincipal());
            }
            else if (args.Length > 0 && args[0] == "/service")
            {
                // le mode service, pas d'interface graphique
                ServiceBase.Run(new UpdatePelvaRix());
            }
            else if (args.Length > 0 && args[0] == "/silentimport")
            {
                ImportSilently();
            }
            else if (args.Length > 0 && args[0] == "/silent")
            {
                WorkSilently();
            }
        }

        private static void WorkSilently()
        {
            WithoutFOrm SD = new WithoutFOrm();
            Task.Run(() => SD.synchroData(false, null)).Wait();
        }

        private static void ImportSilently()
        {
            WithoutFOrm SD = new WithoutFOrm();
            Task.Run(() => SD.GenerateExport(false)).Wait();
        }
    }
    partial class UpdatePelvaRix : ServiceBase
    {
        //Timer pour faire le travail
        private System.Timers.Timer timer = new System.Timers.Timer();

        public UpdatePelvaRix()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _writeToApplicationEventLog("Demarrage du Service PelvaRix", 200, EventLogEntryType.Information);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
            timer.Interval = 8640000;
            timer.Enabled = true;
        }

        protected override void OnStop()
        {
            _writeToApplicationEventLog("Arret du Service interacePelvaRix Update", 123, EventLogEntryType.Information);
        }

        private void OnElapsedTime(object source, System.Timers.ElapsedEventArgs e)
        { //si vous vérifier plusieurs fois par jour, il est intéressant de loguer les messages d'erreur ou la mise à jour pour avoir un historique.
            try
            {
                string version = "";
                string url = "";
                string elementName = "";
                string UpdateurVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() ;
                  using XmlTextReader reader = new XmlTextReader(Settings.Default.UpdateUrl);
                reader.DtdProcessing = DtdProcessing.Ignore;


                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            elementName = reader.Name;
                            break;

                        case XmlNodeType.Text:
                            if (elementName == "Version")
                            {
                                version = reader.Value;
                            }
                            if (elementName == "BaseUri")
                            {
                                url = reader.Value;
                            }
                            break;
                    }
                }

                //si la version présente est différente de la version en cour du servi de mise à jour alors on démarre la mise à jour.
                if (UpdateurVersion != version)
                {
                    _writeToApplicationEventLog("Démarrage du téléchargement : " + url, 200, EventLogEntryType.Information);

                    
                    string work = "work";
                    string exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string exeFile = Path.Combine(work, "InstallattionPelvaRix.msi");
                    //on clean le répertoire en cour d'update

                    if (System.IO.Directory.Exists(exePath + "\\work"))
                    {
                        try
                        {
                            System.IO.Directory.Delete(exePath + "\\work", true);
                        }
                        catch (System.IO.IOException iox)
                        {
                            _writeToApplicationEventLog("Problème de suppression de répertoire : " + iox.Message, 200, EventLogEntryType.Information);
                        }
                    }

                    System.IO.Directory.CreateDirectory(exePath + "\\work");

                    //on télécharge l'archive de l'interface offline
                    //le chemin ou sera télécharger les fichiers
                    string zipToUnpack = exePath + "\\work\\interfacetimerh.zip";

                    //on télécharge le zip
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(url, zipToUnpack);
                    }

                    //on vérifie si le fichier à bien été téléchargé puis on le dézip
                    if (File.Exists(zipToUnpack))
                    {
                        if (Regex.IsMatch(zipToUnpack, Regex.Escape(".zip")))
                        {
                            try
                            {
                                using (ZipFile zip = ZipFile.Read(zipToUnpack))
                                {
                                    zip.ExtractAll(exePath + "\\work", ExtractExistingFileAction.Throw);
                                }
                                System.IO.File.Delete(zipToUnpack);
                                _writeToApplicationEventLog("Dézippage fini. ", 200, EventLogEntryType.Information);

                            }
                            catch (Exception)
                            {
                                _writeToApplicationEventLog("Erreur de dézip. ", 200, EventLogEntryType.Information);
                                return;
                            }
                        }
                    }
                    else
                    {
                        _writeToApplicationEventLog("Problème lors du téléchargement du fichier", 200, EventLogEntryType.Information);
                        return;
                    }

                    // lance la mise à jour
                    using Process process = new Process();
                    ProcessStartInfo info = new ProcessStartInfo();
                    _writeToApplicationEventLog("URI du fichier: " + exePath + "\\" + exeFile, 200, EventLogEntryType.Information);
                    info.Arguments = "/i \"" + exePath + "\\" + exeFile + "\" /qn";
                    info.FileName = "msiexec";
                    process.StartInfo = info;
                    process.Start();
                    //en attente de la fin de l'installation pour loguer le code de retour
                    process.WaitForExit();
                    _writeToApplicationEventLog("Code de fin d'installation de la mise à jour :" + process.ExitCode.ToString(), 200, EventLogEntryType.Information);
                    

                }
            }
            catch (IOException iox)
            {
                _writeToApplicationEventLog("Erreur durant la mise à jour, vérifier votre connexion internet sinon contactez le revendeur avec les message d'erreur : " + iox.Message, 500, EventLogEntryType.Error);
            }
        }

        private static void _writeToApplicationEventLog(string logMessage, int eventID, EventLogEntryType logType)
        {
            //permet d'écrire dans le log du service , gestion des erreurs.
            // les messages peuvent être lus dans l'observateur d'événements dans le dossier "journaux des applications et service"
            using EventLog eventLog = new EventLog();
            if (!EventLog.SourceExists("UpdateinterfacePelvaRix"))
            {
                EventLog.CreateEventSource(

                        "UpdateinterfacePelvaRix", // the source name by which the application is registered on this computer
                        "interfacePelvarixLog"  // the name of the custom event log
                        );
            }
            eventLog.Source = "UpdateinterfacePelvaRix";
            

            eventLog.WriteEntry(logMessage, logType, eventID);
        }

    }
}

namespace PelvaRix.Properties
{
    [GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.1.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updates.example/update.xml")]
        public string UpdateUrl {
            get {
                return ((string)(this["UpdateUrl"]));
            }
        }
    }
}
