/*
 * Shared fixture code for the CRSL tests. A module initializer moves the process into a fresh
 * temporary working directory before any test runs, so data written under a relative base
 * directory lands there, and it points the Drive client's base URI at a local port. Start clears
 * the data folder and the served Drive folder, then builds an in-process WebApplicationFactory.
 * UseDriveStandIn launches a Python server once and writes a service-account credential aimed at
 * it. Test parallelisation is disabled because all tests share the working directory and the
 * static AppConstants state.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using CRSL.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CRSL.Tests
{
    /// <summary>
    /// Every test runs in one scratch working directory, so AppConstants.BaseDir (relative off
    /// Windows) lies below it. The Drive stand-in of stubs/ serves the files of DriveFolder.
    /// </summary>
    internal static class TestService
    {
        /// <summary>
        /// A GUID in the name gives each test run its own directory under the system temp path.
        /// </summary>
        public static readonly string WorkDir = Path.Combine(Path.GetTempPath(), "crsl-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string DriveFolder = Path.Combine(WorkDir, "drive");
        public static readonly string RepoRoot = FindRepoRoot();
        /// <summary>
        /// Chosen once when the class initialises; the port was free at that moment but is not
        /// held.
        /// </summary>
        public static readonly int DrivePort = FreePort();
        public static string DriveUrl => $"http://127.0.0.1:{DrivePort}/";
        private static Process driveStandIn;

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(DriveFolder);
            // From here on, relative paths resolve under WorkDir, which the tests rely on for
            // AppConstants.BaseDir.
            Directory.SetCurrentDirectory(WorkDir);
            // The double underscore maps this variable to the GoogleDrive:BaseUri configuration
            // key through ASP.NET Core's environment variable provider.
            Environment.SetEnvironmentVariable("GoogleDrive__BaseUri", DriveUrl + "drive/v3/");
            // The working directory changes, so the factory is told the content root directly.
            Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_CRSL", Path.Combine(RepoRoot, "001_CRSL", "src"));
        }

        /// <summary>The service as Program.cs joins it, in-process, on an empty data folder.</summary>
        public static WebApplicationFactory<Program> Start()
        {
            // Deleting the data folder gives each test an empty store; otherwise entries written
            // by earlier tests in the same directory would remain.
            if (Directory.Exists(AppConstants.BaseDir))
                Directory.Delete(AppConstants.BaseDir, true);
            foreach (var file in Directory.GetFiles(DriveFolder))
                File.Delete(file);
            AppConstants.enablePopup = false;
            var factory = new WebApplicationFactory<Program>();
            // Creating and disposing a client forces the factory to build and start the host now,
            // so startup work runs before the caller's first request.
            factory.CreateClient().Dispose();
            return factory;
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port, which is read back and released,
            // so another process could take it before the caller binds.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the Drive stand-in once and writes a service-account file that points at it.</summary>
        public static void UseDriveStandIn()
        {
            // The Python process starts once per test run; later calls only write the credential
            // file again.
            if (driveStandIn == null)
            {
                driveStandIn = Process.Start("python3", [Path.Combine(RepoRoot, "stubs", "drive_stand_in.py"), DriveFolder, DrivePort.ToString()]);
                // Kills the Python process when the test host exits, since nothing else stops it.
                AppDomain.CurrentDomain.ProcessExit += (_, _) => driveStandIn.Kill();
                WaitForPort(DrivePort);
            }

            // A fresh 2048-bit RSA key gives the credential a well-formed PKCS#8 private key, and
            // token_uri sends token requests to the local server.
            using var rsa = RSA.Create(2048);
            var credential = new Dictionary<string, string>
            {
                ["type"] = "service_account",
                ["project_id"] = "crsl-tests",
                ["private_key_id"] = "tests",
                ["private_key"] = rsa.ExportPkcs8PrivateKeyPem(),
                ["client_email"] = "crsl-tests@localhost",
                ["client_id"] = "1",
                ["token_uri"] = DriveUrl + "token"
            };
            // The credential's directory may not exist yet in a freshly cleared data folder.
            Directory.CreateDirectory(Path.GetDirectoryName(AppConstants.CredFilePath));
            File.WriteAllText(AppConstants.CredFilePath, JsonSerializer.Serialize(credential));
        }

        public static void WaitForPort(int port)
        {
            // Tries up to 100 times with 100 ms pauses, roughly ten seconds plus connect time,
            // before throwing a TimeoutException.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connect is all that is needed, and the client is disposed at
                    // once.
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException($"Nothing listens on port {port}.");
        }

        public static CRSLMetaDataInfo Entry(string appMode, string version, bool installed = false, string exePath = "", string installerPath = "")
        {
            // Only mode, version, paths, the installed flag and visibility are set; the other
            // constructor values keep their defaults, and ReleaseDate is set explicitly to an
            // empty string.
            return new CRSLMetaDataInfo(appMode: appMode, sWVersion: version, actualEXEPath: exePath, installerPath: installerPath,
                applicationInstalled: installed, visiblity: "QA") { ReleaseDate = "" };
        }

        public static async Task<JsonNode> PostAction(HttpClient client, Actions action, string appName, string version = "1.0.0")
        {
            // The action goes out as its integer value, and the reply body is parsed as JSON
            // whatever the status code.
            var response = await client.PostAsync("appmanager-action", JsonContent(new { Action = (int)action, AppName = appName, SoftwareVersion = version }));
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        public static HttpContent JsonContent(object value) =>
            new StringContent(JsonSerializer.Serialize(value), System.Text.Encoding.UTF8, "application/json");

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it finds a directory that contains stubs,
            // and treats that directory as the repository root.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
