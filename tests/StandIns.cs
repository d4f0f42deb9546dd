/*
 * Starts the python servers under stubs once per test run as an xUnit collection fixture, exposes
 * their connection settings as constants and lets tests read what the API servers recorded. The
 * constructor starts three processes: the SQL server and two API servers that take the same key
 * but report different versions, both writing into the same Received folder. Start waits for each
 * port to accept connections before returning. Dispose kills the processes still running and
 * deletes the Received folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvaRix.Tests
{
    /// <summary>
    /// The empty class only names the collection and ties StandIns to it as the fixture shared by
    /// every class in it.
    /// </summary>
    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }

    /// <summary>Starts the stand-ins of stubs/ for the test run: SQL Server and the web API.</summary>
    public sealed class StandIns : IDisposable
    {
        public const string Sql = "127.0.0.1,14330";
        public const string Login = "sage";
        public const string Password = "secret";
        public const string Api = "http://127.0.0.1:18080/";
        public const string Key = "cle-de-test";
        public const string NewerApi = "http://127.0.0.1:18082/";

        public static readonly string Root = FindRoot();
        /// <summary>
        /// A fresh folder per fixture, given to both API servers as the place to write what they
        /// receive.
        /// </summary>
        public readonly string Received = Path.Combine(Path.GetTempPath(), "pelvarix-api-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every process started, so that Dispose can stop them.
        /// </summary>
        private readonly List<Process> started = new List<Process>();

        public StandIns()
        {
            started.Add(Start("stubs/sqlserver/server.py", 14330, Login, Password));
            started.Add(Start("stubs/api/server.py", 18080, Key, "1.0.0.0", Received));
            started.Add(Start("stubs/api/server.py", 18082, Key, "9.0.0.0", Received));
        }

        /// <summary>What the API stand-in received on that path, and forgets it.</summary>
        public JToken Take(string path)
        {
            var file = Path.Combine(Received, path + ".json");
            // No file means nothing was received on that path since the last Take.
            if (!File.Exists(file))
            {
                return null;
            }
            var json = JToken.Parse(File.ReadAllText(file));
            File.Delete(file);
            return json;
        }

        private static string FindRoot()
        {
            // Walks up from the output folder until one holds stubs; trimming the slash makes
            // GetDirectoryName drop the last folder rather than only the trailing separator.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        /// <summary>Runs a stand-in script with python3 and waits until its port takes connections.</summary>
        public static Process Start(string script, int port, params string[] args)
        {
            // The command line is the script path, then the port, then the extra arguments, all
            // separated by spaces.
            var process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Root, script) + " " + port + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Reading both redirected streams asynchronously keeps the pipes drained, so the
            // server does not block once a pipe buffer fills.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Up to 100 attempts 100 ms apart, so about ten seconds before giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    // A port that answers while this process has already exited is held by another
                    // process.
                    if (process.HasExited)
                    {
                        throw new InvalidOperationException(script + ": port " + port + " is taken");
                    }
                    return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(script + " did not start");
        }

        /// <summary>
        /// Only processes still running are killed.
        /// </summary>
        public void Dispose()
        {
            foreach (var process in started)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            if (Directory.Exists(Received))
            {
                Directory.Delete(Received, true);
            }
        }
    }
}
