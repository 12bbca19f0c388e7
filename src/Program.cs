/*
 * Entry point that turns the command-line switches into one run: a test mail, a console listing,
 * or mail alerts. It parses the arguments and shows help for any value with a leading or trailing
 * space. It then builds a string of the letters of the switches that have exactly one value,
 * always in the order m, s, r, d, c, f, whatever the command-line order. That string must equal
 * one of seven sets; each set picks a run mode and a CertSearch constructor. Any other string
 * shows help, which ends the process.
 */
using System;

namespace Certificate_Expiration_Alerter
{
    class Program
    {

        [STAThread]
        static void Main(string[] args)
        {
            ArgumentParser parser = new ArgumentParser(args);
            
            foreach(ArgumentParser.ArgumentSwitch sw in parser.Switch)
            {
                foreach(string value in sw.Values)
                {
                    // Help exits the process, so the first padded value found ends the run.
                    if (value.StartsWith(" ") || value.EndsWith(" "))
                    {
                        Help.HelpMessage();
                    }
                }
            }

            ArgumentParser.ArgumentSwitch SendMSwitch = parser.Switch["m"];
            ArgumentParser.ArgumentSwitch SendSSwitch = parser.Switch["s"];
            ArgumentParser.ArgumentSwitch SendRSwitch = parser.Switch["r"];
            ArgumentParser.ArgumentSwitch daysSw = parser.Switch["d"];
            ArgumentParser.ArgumentSwitch caSw = parser.Switch["c"];
            ArgumentParser.ArgumentSwitch filterSw = parser.Switch["f"];

            // Example: "-c X -d 15" gives "dc" and the OutputExpireOnly mode. "-d 15 -d 20 -c X"
            // leaves d with two values, so the string is "c" and the full listing runs.
            string OptionsSelected = "";
            string RunMode = "";
            
            // A switch with zero values or several values adds no letter, as if it were absent.
            // Unknown switches and plain arguments are never checked.
            if (SendMSwitch != null && SendMSwitch.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "m";
            }

            if (SendSSwitch != null && SendSSwitch.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "s";
            }

            if (SendRSwitch != null && SendRSwitch.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "r";
            }

            if (daysSw != null && daysSw.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "d";
            }

            if (caSw != null && caSw.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "c";
            }

            if (filterSw != null && filterSw.Values.Count == 1)
            {
                OptionsSelected = OptionsSelected + "f";
            }

            if (OptionsSelected == "msrdc")
            {

                RunMode = "Normal";

                // These lookups cannot return null here, because the letter string shows that each
                // switch exists with one value.
                string server = parser.Switch["m"].Values[0];
                string sender = parser.Switch["s"].Values[0];
                string recipient = parser.Switch["r"].Values[0];
                // Convert.ToInt32 throws FormatException on non-numeric text; that exception is
                // not caught here.
                int days = Convert.ToInt32(parser.Switch["d"].Values[0]);
                string ca = parser.Switch["c"].Values[0];

                CertSearch cert = new CertSearch(server, sender, recipient, days, ca, RunMode);
                cert.Search();

                return;
            }

            if (OptionsSelected == "msrdcf") {

                RunMode = "NormalwithFilter";

                string server = parser.Switch["m"].Values[0];
                string sender = parser.Switch["s"].Values[0];
                string recipient = parser.Switch["r"].Values[0];
                int days = Convert.ToInt32(parser.Switch["d"].Values[0]);
                string ca = parser.Switch["c"].Values[0];
                string filter = parser.Switch["f"].Values[0];

                CertSearch cert = new CertSearch(server, sender, recipient, days, ca, RunMode, filter);
                cert.Search();

                return;
            }

            if (OptionsSelected =="msr")
            {
                RunMode = "TestMail";

                string server = parser.Switch["m"].Values[0];
                string sender = parser.Switch["s"].Values[0];
                string recipient = parser.Switch["r"].Values[0];

                string TestSubject = "Test - Certificate Expiration Alerter";

                // Calls the mailer directly with no CA connection.
                SendEMail.SendMessage(TestSubject, "This is a test email ...", sender, recipient, server);

                return;
            }

            if (OptionsSelected == "c")
            {

                RunMode = "OutputAll";

                string ca = parser.Switch["c"].Values[0];

                CertSearch cert = new CertSearch(ca, RunMode);
                cert.Search();

                return;
            }

            if (OptionsSelected == "cf")
            {
                RunMode = "OutputAllwithFilter";

                string ca = parser.Switch["c"].Values[0];
                string filter = parser.Switch["f"].Values[0];

                CertSearch cert = new CertSearch(ca, RunMode, filter);
                cert.Search();

                return;
            }

            if (OptionsSelected == "dc")
            {
                RunMode = "OutputExpireOnly";

                string ca = parser.Switch["c"].Values[0];
                int days = Convert.ToInt32(parser.Switch["d"].Values[0]);

                CertSearch cert = new CertSearch(days, ca, RunMode);
                cert.Search();

                return;
            }

            if (OptionsSelected == "dcf")
            {

                RunMode = "OutputExpireOnlywithFilter";

                string ca = parser.Switch["c"].Values[0];
                int days = Convert.ToInt32(parser.Switch["d"].Values[0]);
                string filter = parser.Switch["f"].Values[0];

                CertSearch cert = new CertSearch(days, ca, RunMode, filter);
                cert.Search();

                return;
                
            }

            // Reached when the letter string matches no set, including when no arguments are given
            // at all.
            Help.HelpMessage();
     }

    }
}
