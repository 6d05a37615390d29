// Starts the server stand-in (stubs/Server, which starts Azurite) for the tests that need it, once per test run,
// unless one already answers on localhost:5080; stops it (and its Azurite) when the test process exits.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SafeChat.Tests.Server
{
    public static class TestServer
    {
        /// <summary>
        /// Same port that Listening probes (5080), so a change to one needs the other.
        /// </summary>
        public const string Url = "http://localhost:5080/";
        /// <summary>
        /// Lock for Ensure, so tests calling it at once start at most one server; once ready is
        /// set, later calls return without probing.
        /// </summary>
        static readonly object gate = new object();
        /// <summary>
        /// Set only when this run starts the server, so Stop does nothing to a server that was
        /// already running.
        /// </summary>
        static Process process;
        static string state;
        static bool ready;

        /// <summary>Call first in any test that talks to the server; also selects the Local settings.</summary>
        public static void Ensure()
        {
            // Set on every call and outside the lock, so each test selects Local even when the
            // server is already up.
            Environment.SetEnvironmentVariable("SAFECHAT_ENVIRONMENT", "Local");
            lock (gate)
            {
                if (ready) return;
                if (!Listening())
                {
                    // Takes the build-configuration folder name from the test output path, so the
                    // server build matches the test build.
                    var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name; // .../bin/<Configuration>/net10.0/
                    var dll = Path.Combine(Root, "stubs", "Server", "bin", configuration, "net10.0", "SafeChat.Server.dll");
                    var log = Path.Combine(Path.GetTempPath(), "safechat-test-server.log");
                    // A new GUID per run keeps concurrent test runs from sharing one state file.
                    state = Path.Combine(Path.GetTempPath(), "safechat-test-devices-" + Guid.NewGuid().ToString("N") + ".json");
                    var psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" --state \"" + state + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                    process = Process.Start(psi);
                    // Synchronized because the output and error handlers can run on different
                    // threads.
                    var writer = TextWriter.Synchronized(new StreamWriter(log) { AutoFlush = true });
                    process.OutputDataReceived += (_, e) => { if (e.Data != null) writer.WriteLine(e.Data); };
                    process.ErrorDataReceived += (_, e) => { if (e.Data != null) writer.WriteLine(e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => Stop();
                    // At most 600 tries of 100 ms, about 60 seconds.
                    for (int i = 0; i < 600 && !Listening(); i++)
                    {
                        // Stops waiting as soon as the process exits.
                        if (process.HasExited) throw new InvalidOperationException("The server stand-in stopped; see " + log);
                        Thread.Sleep(100);
                    }
                    if (!Listening()) throw new TimeoutException("The server stand-in did not start; see " + log);
                }
                ready = true;
            }
        }

        static void Stop()
        {
            // Kill(true) ends the whole process tree, including child processes.
            if (process != null && !process.HasExited) process.Kill(true);
            if (state != null) File.Delete(state);
        }

        /// <summary>The checkout (the folder of SafeChat.sln).</summary>
        public static string Root
        {
            get
            {
                var root = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "SafeChat.sln"))) root = root.Parent;
                return root.FullName;
            }
        }

        static bool Listening()
        {
            using (var tcp = new TcpClient())
            {
                // A successful TCP connect counts as listening; no HTTP request is made.
                try { tcp.Connect("localhost", 5080); return true; }
                catch (SocketException) { return false; }
            }
        }
    }
}
