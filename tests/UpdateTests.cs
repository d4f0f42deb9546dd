/*
 * Tests the update check from the window, the update service and the assembly's installer. The
 * constructor puts stubs first on PATH and names a log file in MSIEXEC_LOG; each install run is
 * then expected to leave its msiexec arguments in that file. Each update test sets the UpdateUrl
 * setting to a port of its own and, when a version is given, starts the update server there.
 * Dispose removes the log file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using Xunit;

namespace PelvaRix.Tests
{
    [Collection("stand-ins")]
    public class UpdateTests : IDisposable
    {
        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(FormPrincipal).Assembly.Location);
        /// <summary>
        /// GetTempFileName creates the file, so the constructor deletes it at once; its existence
        /// later shows that an install ran.
        /// </summary>
        private readonly string msiexecLog = Path.GetTempFileName();

        public UpdateTests()
        {
            File.Delete(msiexecLog);
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", msiexecLog);
            var path = Environment.GetEnvironmentVariable("PATH");
            var stubs = Path.Combine(StandIns.Root, "stubs");
            // The environment outlives each test instance, so stubs is put in front only once; ':'
            // is the Unix PATH separator.
            if (!path.StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
            }
        }

        public void Dispose()
        {
            File.Delete(msiexecLog);
        }

        /// <summary>
        /// The expected path joins a backslash and a forward slash, and log lines are compared to
        /// it character for character.
        /// </summary>
        private static string Msi => ProgramFolder + "\\work/InstallattionPelvaRix.msi";

        /// <summary>
        /// Points the setting UpdateUrl at the port, and starts the update stand-in there unless
        /// version is null. Mono's settings provider reads no config file under the test host (it has
        /// no entry assembly), so the setting is set here; each test takes its own port, as each
        /// run of the program has its own connections.
        /// </summary>
        private static Process UpdateServer(int port, string version)
        {
            // The Settings type is found by name, and its Default instance is written through the
            // SettingsBase indexer.
            var settings = typeof(FormPrincipal).Assembly.GetType("PelvaRix.Properties.Settings");
            ((SettingsBase)settings.GetProperty("Default").GetValue(null))["UpdateUrl"] = "http://127.0.0.1:" + port + "/update.xml";
            // With no version no server is started, so the URL points at a port nothing answers
            // on.
            return version == null ? null : StandIns.Start("stubs/update/server.py", port, version);
        }

        private static string[] CheckForUpdate(int port, string version)
        {
            var server = UpdateServer(port, version);
            try
            {
                using (new WorkFolder())
                using (var form = Ui.Open(out _))
                {
                    return Ui.Click(form, "checkMAJ").ToArray();
                }
            }
            finally
            {
                // Killing and waiting frees the port before the next test.
                server?.Kill();
                server?.WaitForExit();
            }
        }

        [Fact]
        public void ANewerVersionIsDownloadedUnzippedAndInstalled()
        {
            // A newer version shows no box, leaves the MSI unzipped in work/, removes the zip and
            // installs once.
            Assert.Empty(CheckForUpdate(18081, "1.1.0.0"));
            Assert.True(File.Exists(Path.Combine(ProgramFolder, "work", "InstallattionPelvaRix.msi")));
            Assert.False(File.Exists(Path.Combine(ProgramFolder, "work", "interfacetimerh.zip")));
            // From the window the install runs without /qn.
            Assert.Equal(new[] { "/i " + Msi }, File.ReadAllLines(msiexecLog));
        }

        [Fact]
        public void TheSameVersionOrNoUpdateServerInstallsNothing()
        {
            // The same version gives the up-to-date box; with no server the update fails with the
            // reseller message.
            Assert.Equal(new[] { "Votre logiciel est déja  à jour." }, CheckForUpdate(18083, "1.0.0.0"));
            Assert.Equal(new[] { "Un soucis durant la mise à jour, contactez votre revendeur." }, CheckForUpdate(18084, null));
            // Neither case ran an install, so the log file was never created.
            Assert.False(File.Exists(msiexecLog));
        }

        [Fact]
        public void TheServiceLogsItsStartTheSilentUpdateAndItsStop()
        {
            var events = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pelvarix-events-" + Guid.NewGuid().ToString("N"))).FullName;
            // With local: and a folder, Mono's EventLog writes its entries as files under that
            // folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + events);
            var server = UpdateServer(18085, "1.2.0.0");
            try
            {
                // The service's protected handlers are called in the order a service would see
                // them: start, one timer tick, stop.
                var service = (ServiceBase)Activator.CreateInstance(typeof(FormPrincipal).Assembly.GetType("PelvaRix.UpdatePelvaRix"));
                Call(service, "OnStart", new object[] { new string[0] });
                // The two nulls stand for the tick's sender and event arguments.
                Call(service, "OnElapsedTime", null, null);
                Call(service, "OnStop");
            }
            finally
            {
                server.Kill();
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
            var logged = string.Join("\n", Directory.GetFiles(events, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Directory.Delete(events, true);
            Assert.Contains("Demarrage du Service PelvaRix", logged);
            Assert.Contains("Démarrage du téléchargement : http://127.0.0.1:18085/PelvaRix.zip", logged);
            Assert.Contains("Dézippage fini.", logged);
            Assert.Contains("Code de fin d'installation de la mise à jour :0", logged);
            Assert.Contains("Arret du Service interacePelvaRix Update", logged);
            // The service installs silently, so /qn is added after the MSI path.
            Assert.Equal(new[] { "/i " + Msi + " /qn" }, File.ReadAllLines(msiexecLog));
        }

        private static void Call(object target, string method, params object[] arguments)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        [Fact]
        public void TheAssemblysInstallerInstallsTheUpdateServiceStartedWithService()
        {
            var assembly = typeof(FormPrincipal).Assembly;
            // Exactly one type in the assembly must carry RunInstaller(true), or Single throws.
            var installer = (Installer)Activator.CreateInstance(assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true));
            var service = (ServiceBase)Activator.CreateInstance(assembly.GetType("PelvaRix.UpdatePelvaRix"));
            // The service name the installer registers must match the one UpdatePelvaRix declares.
            Assert.Equal(service.ServiceName, installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);

            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = "/opt/PelvaRix.exe";
            // OnBeforeInstall quotes the path and appends /service, as the service's command line
            // needs.
            Call(installer, "OnBeforeInstall", new Hashtable());
            Assert.Equal("\"/opt/PelvaRix.exe\" /service", installer.Context.Parameters["assemblypath"]);

            // Under Mono there is no service manager: the button shows its administrator message.
            using (new WorkFolder())
            using (var form = Ui.Open(out _))
            {
                Assert.Equal("Installer le service d'update automatique", Ui.Field<Button>(form, "buttonservice").Text);
                // The button's click is expected to show the administrator message first.
                Assert.StartsWith("Cela necessite de lancer l'application en tant qu'administrateur", Ui.Click(form, "buttonservice").Single());
            }
        }
    }
}
