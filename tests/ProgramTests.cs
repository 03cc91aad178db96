/*
 * Tests the program end to end by running the built NorveNex.dll through dotnet in a temporary
 * directory with a generated config.xml, then checking its exit code, its standard output and the
 * mails that netDumbster SMTP servers received. Config writes two events sharing the Id alert, so
 * one run sends two mails: one mixing its own attributes with the defaults, and one whose SMTPPort
 * points at a second server. The error test uses a port nobody listens on, and also an Id that the
 * config lacks.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using netDumbster.smtp;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// Runs the built program as its own process, since Main ends in Environment.Exit.
    /// </summary>
    public class ProgramTests
    {
        static async Task<(int Exit, string Output)> Run(string config, params string[] args)
        {
            // Each run gets a fresh directory, so config.xml never clashes between tests; only the
            // dll and its runtimeconfig are copied, which dotnet needs to start the program.
            string dir = Directory.CreateTempSubdirectory("norvenex").FullName;
            foreach (string name in new[] { "NorveNex.dll", "NorveNex.runtimeconfig.json" })
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, name), Path.Combine(dir, name));
            File.WriteAllText(Path.Combine(dir, "config.xml"), config);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(dir, "NorveNex.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // Reading all output before waiting for exit keeps a full pipe buffer from blocking
            // the child while the test waits.
            string output = await process.StandardOutput.ReadToEndAsync();
            await process.WaitForExitAsync();
            return (process.ExitCode, output);
        }

        // netDumbster serves one connection at a time and Program never disposes its SmtpClient,
        // so the second event of an Id sends through a server of its own.
        static string Config(int port, int secondPort = 25) =>
            $@"<Settings>
  <DefaultEventSettings SMTPServer=""localhost"" SMTPPort=""{port}"" From=""norvenex@example.com"" To=""ops@example.com"" Subject=""Event"">default</DefaultEventSettings>
  <EventSettings>
    <EventSetting Id=""alert"" CC=""a@example.com,b@example.com"" Subject=""Alert""><![CDATA[<b>down</b>]]></EventSetting>
    <EventSetting Id=""alert"" To=""dev@example.com"" CC="""" SMTPPort=""{secondPort}"" />
    <EventSetting Id=""other"" />
  </EventSettings>
</Settings>";

        [Fact]
        public async Task SendsMailForEveryEventOfTheId()
        {
            using SimpleSmtpServer server = SimpleSmtpServer.Start(), secondServer = SimpleSmtpServer.Start();

            var (exit, output) = await Run(Config(server.Configuration.Port, secondServer.Configuration.Port), "alert");

            Assert.True(exit == 0, output);
            Assert.Equal(1, server.ReceivedEmailCount);
            Assert.Equal(1, secondServer.ReceivedEmailCount);
            SmtpMessage first = server.ReceivedEmail[0], second = secondServer.ReceivedEmail[0];
            Assert.Equal("norvenex@example.com", first.FromAddress.Address);
            Assert.Equal("ops@example.com", first.Headers["To"]);
            Assert.Equal("a@example.com, b@example.com", first.Headers["Cc"]);
            Assert.Equal("Alert", first.Subject);
            // The CDATA body goes out as HTML text rather than escaped markup.
            Assert.Contains("Content-Type: text/html", first.Data);
            Assert.Equal("<b>down</b>", first.MessageParts[0].BodyData.Trim());
            Assert.Equal("dev@example.com", second.Headers["To"]);
            // The empty CC on the second event overrides the default instead of falling back, so
            // no Cc header is sent.
            Assert.Null(second.Headers["Cc"]);
            // Subject was set only on the first alert element, so the second takes the default
            // Event.
            Assert.Equal("Event", second.Subject);
            Assert.Equal("default", second.MessageParts[0].BodyData.Trim());

            // Without DefaultEventSettings a missing attribute such as CC takes its built-in value.
            (exit, output) = await Run($@"<Settings><EventSettings><EventSetting Id=""alert"" SMTPServer=""localhost"" SMTPPort=""{server.Configuration.Port}"" From=""norvenex@example.com"" To=""ops@example.com"" /></EventSettings></Settings>", "alert");
            Assert.True(exit == 0, output);
            Assert.Equal(2, server.ReceivedEmailCount);
        }

        [Fact]
        public async Task PrintsUsageWithoutArgument()
        {
            var (exit, output) = await Run(Config(25));

            Assert.Equal(0, exit);
            Assert.StartsWith("Usage: NorveNex.exe EVENTID", output);
        }

        [Fact]
        public async Task ErrorPaths()
        {
            // Binding to port 0 gets a free port from the OS, and stopping the listener leaves it
            // closed, so the send fails with an SmtpException and exit code 1.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var (exit, output) = await Run(Config(closedPort), "alert");
            Assert.Equal(1, exit);
            Assert.Contains("SmtpException", output);

            using SimpleSmtpServer server = SimpleSmtpServer.Start();
            (exit, output) = await Run(Config(server.Configuration.Port), "unknown");
            Assert.True(exit == 0, output);
            Assert.Equal(0, server.ReceivedEmailCount);
        }
    }
}
