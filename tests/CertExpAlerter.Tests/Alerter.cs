/*
 * Writes a throwaway CA database and starts CertExpAlerter.dll through dotnet against it, giving
 * back the exit code and everything it printed to standard output. Database and Row build the file
 * the certificate-view stub reads for the config "CAServer\Root CA", and Entry builds the text a
 * list run is expected to print for one row, so tests compare whole outputs. Run must get the
 * directory Database returned.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace CertExpAlerter.Tests
{
    /// <summary>
    /// Runs the built program as its own process against a CA database written for the test, with
    /// the machine's time zone at UTC.
    /// </summary>
    static class Alerter
    {
        public static string Database(params string[] rows) {
            string dir = Directory.CreateTempSubdirectory("ca-database").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "CAServer"));
            // The header fixes the column order, so a field's place in each Row line decides which
            // column it lands in.
            File.WriteAllText(Path.Combine(dir, "CAServer", "Root CA.tsv"),
                "Request ID\tRequest Disposition Message\tCertificate Expiration Date\tIssued Common Name\n" +
                String.Join("\n", rows) + "\n");
            return dir;
        }

        public static string Row(int id, string message, DateTime expiry, string name) {
            // With whole seconds in this format, the stub turns the cell back into a DateTime
            // rather than leaving it as text.
            return id + "\t" + message + "\t" + expiry.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + name;
        }

        /// <summary>What the list modes print for one certificate.</summary>
        public static string Entry(int id, string name, DateTime expiry, int days) {
            return "Request ID      : " + id + "\r\n" +
                "Common Name     : " + name + "\r\n" +
                "Expiration Date : " + expiry.ToString("d", CultureInfo.InvariantCulture) + "\r\n" +
                "Expire in       : " + days + " days\r\n" + Environment.NewLine;
        }

        public static (int Code, string Output) Run(string database, params string[] args) {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CertExpAlerter.dll"));
            foreach (string arg in args) {
                start.ArgumentList.Add(arg);
            }
            // The stub reads its database from this directory, so each run sees only the rows the
            // test wrote.
            start.Environment["CA_DATABASE_DIR"] = database;
            // With local time at UTC, expiry dates written from DateTime.UtcNow mean the same
            // instant to the program.
            start.Environment["TZ"] = "UTC";
            start.Environment["DOTNET_SYSTEM_GLOBALIZATION_INVARIANT"] = "1";
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start)) {
                // Output is read to the end before waiting, because a full pipe would otherwise
                // block the child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
