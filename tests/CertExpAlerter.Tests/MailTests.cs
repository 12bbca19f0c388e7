using System;
using System.Linq;
using System.Net;
using netDumbster.smtp;
using Xunit;

namespace CertExpAlerter.Tests
{
    /// <summary>
    /// Every test that uses SMTP port 25 on this machine, so that none runs beside another.
    /// </summary>
    [Collection("SMTP port 25")]
    public class MailTests
    {
        private const string CA = "CAServer\\Root CA";

        private static SimpleSmtpServer StartSink() {
            // Each test disposes the sink in a using block, so port 25 is free for the next test.
            return Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(25).Build();
        }

        [Fact]
        public void TestMailReachesEachRecipient() {
            using (SimpleSmtpServer sink = StartSink()) {
                // The database is empty; a -r list split by a semicolon should give one mail with
                // both addresses as recipients.
                var (code, _) = Alerter.Run(Alerter.Database(),
                    "-m", "127.0.0.1", "-s", "sender@company.example", "-r", "a@company.example;b@company.example");

                Assert.Equal(0, code);
                SmtpMessage mail = Assert.Single(sink.ReceivedEmail);
                Assert.Equal("Test - Certificate Expiration Alerter", mail.Subject);
                Assert.Equal(new[] { "a@company.example", "b@company.example" },
                    mail.ToAddresses.Select(address => address.Address));
                Assert.Contains("This is a test email ...", mail.MessageParts[0].BodyData);
            }
        }

        [Fact]
        public void NotificationMailsEachCertificateDueInNDays() {
            DateTime now = DateTime.UtcNow;
            string database = Alerter.Database(
                Alerter.Row(1, "Issued", now.AddDays(14.5), "PC001.corp.example"),
                Alerter.Row(2, "Issued", now.AddDays(14.5), "web.corp.example"),
                Alerter.Row(3, "Issued", now.AddDays(20.5), "PC003.corp.example"),
                Alerter.Row(4, "Revoked", now.AddDays(14.5), "PC004.corp.example"));
            string[] args = { "-m", "127.0.0.1", "-s", "sender@company.example", "-r", "admin@company.example", "-d", "15", "-c", CA };

            using (SimpleSmtpServer sink = StartSink()) {
                var (code, _) = Alerter.Run(database, args);

                Assert.Equal(0, code);
                // Subjects are sorted before comparing, so the order the mails arrive in does not
                // matter; row 3 at 21 days and revoked row 4 are left out.
                Assert.Equal(new[] { "Certificate PC001.corp.example will expire in 15 days", "Certificate web.corp.example will expire in 15 days" },
                    sink.ReceivedEmail.Select(mail => mail.Subject).OrderBy(subject => subject));
                Assert.All(sink.ReceivedEmail, mail => {
                    Assert.Contains("CA Name: Root CA", mail.MessageParts[0].BodyData);
                    Assert.Contains("CA Server: CAServer", mail.MessageParts[0].BodyData);
                });

                // Clearing the sink makes the second run's mails counted alone; the lowercase
                // filter "^pc" should still match PC001 but not web.
                sink.ClearReceivedEmail();
                (code, _) = Alerter.Run(database, args.Append("-f").Append("^pc").ToArray());

                Assert.Equal(0, code);
                Assert.Equal("Certificate PC001.corp.example will expire in 15 days", Assert.Single(sink.ReceivedEmail).Subject);
            }
        }

        [Theory]
        [InlineData("Can't connect to the CA. Please verify server name and CA name!", new[] { "-c", "Nowhere\\Root CA" })]
        [InlineData("Regular Expression filter is not valid!", new[] { "-c", CA, "-f", "(" })]
        [InlineData("Can't connect to the mail server. Please verify mail server name and relay settings", new[] { "-m", "127.0.0.1", "-s", "sender@company.example", "-r", "admin@company.example" })]
        public void ErrorPathsPrintTheirMessageAndExit1(string message, string[] args) {
            var (code, output) = Alerter.Run(Alerter.Database(), args);

            Assert.Equal(1, code);
            // The message must be the only thing printed, followed by one line break.
            Assert.Equal(message + Environment.NewLine, output);
        }
    }
}
