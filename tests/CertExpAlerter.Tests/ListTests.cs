/*
 * Tests of the list modes, where the program gets -c and optionally -d and -f and prints one entry
 * per certificate. Each test writes its own database, runs the program once or twice and compares
 * the whole output with Entry strings in request order. Expiry times are set half a day off whole
 * days, so the few moments the program takes to start do not change the rounded-up day count.
 */
using System;
using Xunit;

namespace CertExpAlerter.Tests
{
    public class ListTests
    {
        private const string CA = "CAServer\\Root CA";

        [Fact]
        public void HelpShowsUsageAndExits1() {
            string database = Alerter.Database();
            // No arguments, mail options with a filter but no -c, -r given twice, and a CA config
            // with a leading space are each expected to be refused with the usage text.
            string[][] cases = {
                new string[0],
                new[] { "-m", "127.0.0.1", "-s", "sender@company.example", "-r", "admin@company.example", "-f", "^PC" },
                new[] { "-m", "127.0.0.1", "-s", "sender@company.example", "-r", "a@company.example", "-r", "b@company.example" },
                new[] { "-c", " " + CA },
            };
            foreach (string[] args in cases) {
                var (code, output) = Alerter.Run(database, args);
                Assert.Equal(1, code);
                Assert.Contains(" Use one of the following scenarios:", output);
            }
        }

        [Fact]
        public void ListAllPrintsIssuedCertificatesOnly() {
            DateTime now = DateTime.UtcNow;
            string database = Alerter.Database(
                Alerter.Row(1, "Issued", now.AddDays(14.5), "PC001.corp.example"),
                Alerter.Row(2, "Revoked", now.AddDays(30.5), "PC002.corp.example"),
                Alerter.Row(3, "Issued", now.AddDays(-3.5), "old.corp.example"),
                Alerter.Row(4, "Issued", now.AddDays(400.5), "web.corp.example"));

            // Row 2 is revoked and row 3 expired 3.5 days ago, so only rows 1 and 4 are expected,
            // at 14.5 and 400.5 days giving 15 and 401.
            var (code, output) = Alerter.Run(database, "-c", CA);

            Assert.Equal(0, code);
            Assert.Equal(Alerter.Entry(1, "PC001.corp.example", now.AddDays(14.5), 15) +
                Alerter.Entry(4, "web.corp.example", now.AddDays(400.5), 401), output);
        }

        [Fact]
        public void ListExpiringPrintsOnlyThoseDueInNDays() {
            DateTime now = DateTime.UtcNow;
            string database = Alerter.Database(
                Alerter.Row(1, "Issued", now.AddDays(13.5), "a.corp.example"),
                Alerter.Row(2, "Issued", now.AddDays(14.5), "b.corp.example"),
                Alerter.Row(3, "Issued", now.AddDays(15.5), "c.corp.example"),
                Alerter.Row(4, "Revoked", now.AddDays(14.5), "d.corp.example"));

            // After rounding up, 13.5, 14.5 and 15.5 days left become 14, 15 and 16, so only row 2
            // is exactly 15, and row 4 shares that date but is revoked.
            var (code, output) = Alerter.Run(database, "-c", CA, "-d", "15");

            Assert.Equal(0, code);
            Assert.Equal(Alerter.Entry(2, "b.corp.example", now.AddDays(14.5), 15), output);
        }

        [Fact]
        public void EachRowShowsOnlyItsOwnValuesAndTheDaysLeftRoundedUp() {
            DateTime now = DateTime.UtcNow;
            string database = Alerter.Database(
                Alerter.Row(6, "Issued", now.AddDays(400.5), "PC003.corp.example"),
                Alerter.Row(7, "Issued", now.AddDays(20.5), ""),
                Alerter.Row(8, "Issued", now.AddDays(14).AddHours(23.5), "late.corp.example"),
                Alerter.Row(9, "Issued", now.AddHours(-12), "justgone.corp.example"));

            var (code, output) = Alerter.Run(database, "-c", CA);

            Assert.Equal(0, code);
            Assert.Equal(Alerter.Entry(6, "PC003.corp.example", now.AddDays(400.5), 401) +
                Alerter.Entry(7, "", now.AddDays(20.5), 21) +
                Alerter.Entry(8, "late.corp.example", now.AddDays(14).AddHours(23.5), 15) +
                Alerter.Entry(9, "justgone.corp.example", now.AddHours(-12), 0), output);
        }

        [Fact]
        public void FilterMatchesCommonNameIgnoringCase() {
            DateTime now = DateTime.UtcNow;
            string database = Alerter.Database(
                Alerter.Row(1, "Issued", now.AddDays(14.5), "PC001.corp.example"),
                Alerter.Row(2, "Issued", now.AddDays(14.5), "web.corp.example"),
                Alerter.Row(3, "Issued", now.AddDays(20.5), "pc003.corp.example"));

            // "^PC" should match PC001 and pc003 but not web, showing the match ignores case.
            var (code, output) = Alerter.Run(database, "-c", CA, "-f", "^PC");
            Assert.Equal(0, code);
            Assert.Equal(Alerter.Entry(1, "PC001.corp.example", now.AddDays(14.5), 15) +
                Alerter.Entry(3, "pc003.corp.example", now.AddDays(20.5), 21), output);

            (code, output) = Alerter.Run(database, "-c", CA, "-d", "15", "-f", "^PC");
            Assert.Equal(0, code);
            Assert.Equal(Alerter.Entry(1, "PC001.corp.example", now.AddDays(14.5), 15), output);
        }
    }
}
