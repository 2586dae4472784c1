using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LANROLIA.Tests
{
    /// <summary>
    /// Test classes marked [Collection("Server")] share one running backend stand-in
    /// (stubs/Server) and get this fixture through their constructor.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Starts the built stubs/Server out of process on a free 127.0.0.1 port, waits until it
    /// answers and kills it on dispose. Its console (where the mails it would send are printed)
    /// is read, so accounts can be confirmed and password-reset links followed.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private static readonly TimeSpan s_startTimeout = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan s_mailTimeout = TimeSpan.FromSeconds(10);

        private readonly Process m_process;
        private readonly List<string> m_output = new List<string>();
        private readonly HttpClient m_client;

        public ServerFixture() : this(new string[0])
        {
        }

        /// <summary>
        /// A server started with these options too, e.g. "--MinimumClientVersion", "9.0.0".
        /// </summary>
        internal ServerFixture(params string[] options)
        {
            var serverDll = FindServerDll();
            var port = FreePort();
            BaseAddress = $"http://127.0.0.1:{port}/";

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(serverDll),
            };
            startInfo.ArgumentList.Add(serverDll);
            startInfo.ArgumentList.Add("--urls");
            startInfo.ArgumentList.Add($"http://127.0.0.1:{port}");
            foreach (var option in options)
                startInfo.ArgumentList.Add(option);

            m_process = new Process { StartInfo = startInfo };
            m_process.OutputDataReceived += (s, e) => AddOutput(e.Data);
            m_process.ErrorDataReceived += (s, e) => AddOutput(e.Data);
            m_process.Start();
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();

            m_client = new HttpClient { BaseAddress = new Uri(BaseAddress), Timeout = TimeSpan.FromSeconds(70) };
            WaitUntilAnswering();
        }

        /// <summary>
        /// The server's address, ending in "/" (what the app's ServerBaseAddress setting takes).
        /// </summary>
        public string BaseAddress { get; }

        /// <summary>
        /// The lines the server printed so far.
        /// </summary>
        public IReadOnlyList<string> Output
        {
            get
            {
                lock (m_output)
                {
                    return m_output.ToList();
                }
            }
        }

        /// <summary>
        /// Opens the confirmation link the server printed for this address (after a registration
        /// or a confirmation-mail request), as a user clicking it in the mail.
        /// </summary>
        public async Task ConfirmAccountAsync(string email)
        {
            var link = await WaitForMailLinkAsync(email, "confirm your e-mail address");
            var response = await m_client.GetAsync(link);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Opens the password-reset link the server printed for this address (after a
        /// forgot-password request) and returns the new password it sets.
        /// </summary>
        public async Task<string> FollowPasswordResetLinkAsync(string email)
        {
            var link = await WaitForMailLinkAsync(email, "reset your password");
            var response = await m_client.GetAsync(link);
            response.EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync();
            return text.Substring(text.LastIndexOf(": ", StringComparison.Ordinal) + 2).Trim();
        }

        /// <summary>
        /// Registers an account and confirms it, so it can log in.
        /// </summary>
        public async Task RegisterConfirmedUserAsync(string email, string password, string nickname, string homeCountry = "DE", string phoneNumber = null)
        {
            var body = JsonSerializer.Serialize(new
            {
                Email = email,
                Password = password,
                ConfirmPassword = password,
                Nickname = nickname,
                HomeCountryISO2Char = homeCountry,
                PhoneNumber = phoneNumber,
            });
            var response = await m_client.PostAsync("api/account/register", new StringContent(body, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"Registering {email} failed: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
            await ConfirmAccountAsync(email);
        }

        /// <summary>
        /// A client on BaseAddress, logged in as the user (bearer token set), e.g. to hand to the
        /// app's Generated proxy services.
        /// </summary>
        public async Task<HttpClient> LoginClientAsync(string email, string password)
        {
            var response = await m_client.PostAsync("Token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = email,
                ["password"] = password,
            }));
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"Login of {email} failed: {text}");

            var client = new HttpClient { BaseAddress = new Uri(BaseAddress) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
                JsonDocument.Parse(text).RootElement.GetProperty("access_token").GetString());
            return client;
        }

        /// <summary>
        /// Collects (and removes) the push data messages queued for a device's token, as the
        /// device's Firebase stand-in does. With waitSeconds, waits up to that long for one.
        /// </summary>
        public async Task<List<Dictionary<string, string>>> TakePushMessagesAsync(string token, int waitSeconds = 0)
        {
            var text = await m_client.GetStringAsync($"push/{Uri.EscapeDataString(token)}?wait={waitSeconds}");
            return JsonSerializer.Deserialize<List<Dictionary<string, string>>>(text);
        }

        public void Dispose()
        {
            m_client.Dispose();
            try
            {
                if (!m_process.HasExited)
                {
                    m_process.Kill(true);
                    m_process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            m_process.Dispose();
        }

        private void AddOutput(string line)
        {
            if (line == null)
                return;
            lock (m_output)
            {
                m_output.Add(line);
            }
        }

        /// <summary>
        /// The server prints a mail as "[mail] to {email}: {what}: {link}" before it answers the
        /// request; the line may reach us a little later.
        /// </summary>
        private async Task<string> WaitForMailLinkAsync(string email, string what)
        {
            var prefix = $"[mail] to {email}: {what}: ";
            var deadline = DateTime.UtcNow + s_mailTimeout;
            while (true)
            {
                var line = Output.LastOrDefault(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                if (line != null)
                    return line.Substring(prefix.Length).Trim();
                if (DateTime.UtcNow > deadline)
                    throw new InvalidOperationException($"The server printed no '{what}' mail for {email}");
                await Task.Delay(50);
            }
        }

        private void WaitUntilAnswering()
        {
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                if (m_process.HasExited)
                    throw new InvalidOperationException("The server stand-in stopped at start:\n" + string.Join("\n", Output));
                try
                {
                    using var response = m_client.GetAsync("").GetAwaiter().GetResult();
                    if (response.StatusCode == HttpStatusCode.OK)
                        return;
                }
                catch (HttpRequestException)
                {
                }
                if (stopwatch.Elapsed > s_startTimeout)
                {
                    Dispose();
                    throw new TimeoutException("The server stand-in did not answer:\n" + string.Join("\n", Output));
                }
                Thread.Sleep(100);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The tests project references stubs/Server (without using its assembly), so it is built
        /// beside the tests: with --artifacts-path in bin/LANROLIA.Server/&lt;pivot&gt;, next to
        /// bin/LANROLIA.Tests/&lt;pivot&gt;; otherwise in stubs/Server/bin/&lt;Config&gt;/&lt;tfm&gt;.
        /// </summary>
        private static string FindServerDll()
        {
            var testDir = new DirectoryInfo(Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location));
            var candidates = new List<string>
            {
                Path.Combine(testDir.Parent.Parent.FullName, "LANROLIA.Server", testDir.Name, "LANROLIA.Server.dll"),
            };
            var configDir = testDir.Parent;
            var repoDir = configDir?.Parent?.Parent?.Parent;
            if (repoDir != null)
                candidates.Add(Path.Combine(repoDir.FullName, "stubs", "Server", "bin", configDir.Name, testDir.Name, "LANROLIA.Server.dll"));

            var found = candidates.FirstOrDefault(File.Exists);
            if (found == null)
                throw new FileNotFoundException("The built server stand-in was not found; looked at:\n" + string.Join("\n", candidates));
            return found;
        }
    }
}
