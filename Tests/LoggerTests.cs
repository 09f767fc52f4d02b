/*
 * Runs the logger in its desktop and web setups against real outputs. The desktop test logs an
 * error and a message, shuts down, then reads the log under the entry assembly's folder. The web
 * test starts a local SMTP server and points the logger's mail appender at it. That server has a
 * self-signed certificate and an authenticator that records each login. The test then checks that
 * errors are held back, sent together in one mail, and that plain messages reach the log file but
 * not the mail.
 */
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Lornetra.LoggerLib;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace BookletCreator.Tests
{
    // Both tests configure log4net's one process-wide repository, so they stay in this class and
    // run one after the other.
    public class LoggerTests
    {
        [Fact]
        public void DesktopLogWritesErrorsBesideTheEntryAssembly()
        {
            string error   = "desktop error " + Guid.NewGuid();
            string message = "desktop message " + Guid.NewGuid();
            Logger.ConfigureForDesktop();
            Logger.LogError(error);
            Logger.LogMessage(message);
            // The file is read only after shutdown, so the appenders have finished writing.
            Logger.ShutDown();

            string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, @"Logs\Application.log"));
            Assert.Contains("ERROR - " + error, log);
            // The two spaces after INFO match the expected line, where the level is padded to the
            // width of ERROR.
            Assert.Contains("INFO  - " + message, log);
        }

        [Fact]
        public void WebLogWritesTheFileAndMailsErrorsInBatchesOfTen()
        {
            using var certificateKey = RSA.Create(2048);
            var request     = new CertificateRequest("CN=localhost", certificateKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from yesterday to tomorrow, so the server can offer TLS without any installed
            // certificate.
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // SMTP server can bind that port.
            var listener    = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var store    = new ReceivedMail();
            var users    = new List<string>();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(store);
            // Accepts every login and records it as user:password, so the test can see which
            // credentials were sent.
            services.Add(new DelegatingUserAuthenticator((user, password) => { users.Add(user + ":" + password); return true; }));
            var options = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(builder => builder.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(certificate))
                .Build();
            using var stop   = new CancellationTokenSource();
            using var closed = new ManualResetEventSlim();
            var server       = new SmtpServer.SmtpServer(options, services);
            // Set when a client session ends; the test waits on it after the batch is sent.
            server.SessionCompleted += (sender, e) => closed.Set();
            _ = server.StartAsync(stop.Token);

            string root = Directory.CreateTempSubdirectory().FullName;
            Logger.ConfigureForWeb(root, "site@example.com", "admin@example.com", "mailer", "secret");
            // The mail appender is taken from the default logger so its host and port can point at
            // the local server; Single fails if there is none or more than one.
            var appender = ((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger("default").Logger)
                .Appenders.OfType<SmtpAppenderEx>().Single();
            appender.SmtpHost = "127.0.0.1";
            appender.Port     = port;
#pragma warning disable SYSLIB0014
            // Accepts any server certificate, so the self-signed one passes; the setting is
            // process-wide.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
#pragma warning restore SYSLIB0014

            // The buffer holds ten errors; the next one sends them all in one mail.
            Logger.LogMessage("web message");
            // Nine string errors plus the exception below make ten, which fill the buffer without
            // sending.
            for (int i = 1; i <= 9; i++)
            {
                Logger.LogError("web error " + i);
            }

            // Passing an exception checks that exceptions are buffered like strings.
            Logger.LogError(new InvalidOperationException("web error 10"));
            Assert.Empty(store.Messages);
            // The eleventh error triggers the send, and the range check below shows all eleven
            // arrive in one mail.
            Logger.LogError("web error 11");
            Assert.Single(store.Messages);
            // The client closes its connection once the batch is sent.
            Assert.True(closed.Wait(TimeSpan.FromSeconds(10)));
            Logger.ShutDown();
            stop.Cancel();

            // Removing quoted-printable soft breaks joins wrapped lines; =0A is the encoded
            // newline after each error.
            string mail = store.Messages[0].Replace("=\r\n", "");
            // Exactly one login, using the user and password given to ConfigureForWeb.
            Assert.Equal(new[] { "mailer:secret" }, users);
            Assert.Contains("Subject: SampleSite.example Log", mail);
            Assert.All(Enumerable.Range(1, 11), i => Assert.Contains($"web error {i}=0A", mail));
            Assert.DoesNotContain("web message", mail);
            string log = File.ReadAllText(Path.Combine(root, @"Logs\Log.txt"));
            Assert.Contains("web message", log);
            Assert.Contains("web error 10", log);
        }

        /// <summary>
        /// Keeps each received message as ASCII text, headers included, so the test can search the
        /// subject and body.
        /// </summary>
        class ReceivedMail : IMessageStore
        {
            public readonly List<string> Messages = new List<string>();

            public Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                Messages.Add(Encoding.ASCII.GetString(buffer.ToArray()));
                return Task.FromResult(SmtpResponse.Ok);
            }
        }
    }
}
