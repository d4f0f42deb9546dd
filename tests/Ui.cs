using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PelvaRix.Tests
{
    /// <summary>Drives the window as a user would, under Mono's WinForms.</summary>
    static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the action, then pumps messages until the texts shown so far satisfy until (or 60 s
        /// pass). Each message box is read and closed as it shows; its texts are returned.
        /// </summary>
        public static List<string> Run(Action action, Func<List<string>, bool> until = null, string folder = null)
        {
            var shown = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    var text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        shown.Add((string)text.GetValue(box));
                        box.Close();
                    }
                    // A folder chooser answers with the folder given.
                    if (box.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) is FolderBrowserDialog chooser)
                    {
                        chooser.SelectedPath = folder;
                        box.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
            action();
            var end = DateTime.Now.AddSeconds(60);
            while (until != null && !until(shown) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            timer.Stop();
            return shown;
        }

        public static List<string> Click(Form form, string button, Func<List<string>, bool> until = null, string folder = null)
        {
            return Run(() => Field<Button>(form, button).PerformClick(), until, folder);
        }

        /// <summary>The window, shown in the current working folder.</summary>
        public static FormPrincipal Open(out List<string> shown)
        {
            var form = new FormPrincipal();
            shown = Run(form.Show);
            return form;
        }
    }

    /// <summary>A fresh working folder, made current, with data/ holding the settings files given.</summary>
    sealed class WorkFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelvarix-" + Guid.NewGuid().ToString("N"));
        private readonly string previous = Environment.CurrentDirectory;

        public WorkFolder(bool withData = true)
        {
            Directory.CreateDirectory(withData ? Data : Path);
            Environment.CurrentDirectory = Path;
        }

        public string Data => System.IO.Path.Combine(Path, "data");

        public WorkFolder Write(string file, params string[] elements)
        {
            var xml = "<item>";
            for (int i = 0; i + 1 < elements.Length; i += 2)
            {
                xml += "<" + elements[i] + ">" + elements[i + 1] + "</" + elements[i] + ">";
            }
            File.WriteAllText(System.IO.Path.Combine(Data, file), xml + "</item>");
            return this;
        }

        public string Read(string file) => File.ReadAllText(System.IO.Path.Combine(Data, file));

        /// <summary>Settings for the SQL Server and API stand-ins, with the bases chosen.</summary>
        public WorkFolder WithStandIns(string key, params string[] bases)
        {
            Write("databdd.xml", "serverbdd", StandIns.Sql, "loginbdd", StandIns.Login, "passwordbdd", StandIns.Password);
            Write("dataapi.xml", "urlapi", StandIns.Api, "keyapi", key);
            return Write("datalistbdd.xml", bases.SelectMany(b => new[] { "base", b }).ToArray());
        }

        /// <summary>Runs PelvaRix.exe with the argument in this folder, as README starts it, and waits for its end.</summary>
        public void Start(string argument)
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(FormPrincipal).Assembly.Location + "\" " + argument)
            {
                UseShellExecute = false,
                WorkingDirectory = Path,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                var exited = process.WaitForExit(120000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited && process.ExitCode == 0, process.StandardError.ReadToEnd());
            }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Path, true);
        }
    }
}
