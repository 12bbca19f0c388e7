/*
 * Prints the usage text and then ends the process. The text lists the switch letters Program looks
 * up and gives an example command for each switch set Program accepts. Any command line that
 * matches none of those sets, or that has a value with a leading or trailing space, is sent here.
 */
using System;

namespace Certificate_Expiration_Alerter
{
    public static class Help
    {
        public static void HelpMessage()
        {

            Console.WriteLine();
            Console.WriteLine();
            // The languages listed match Search, which recognizes column names and the revoked
            // message only in English or German.
            Console.WriteLine(" Requirements");
            Console.WriteLine(" ------------");
            Console.WriteLine("  This tool runs on Windows 2003, Windows 2008 or Windows 2008 R2 Server.");
            Console.WriteLine("  The Windows version supported is English and German.");
            Console.WriteLine("  At least .NET Framework 2.0 is required to run this tool.");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" Parameters");
            Console.WriteLine(" ----------");
            // These letters are the switch names Program looks up. Lookups ignore case, and '/'
            // works in place of '-'.
            Console.WriteLine("  -m = SMTP server name or ip address to relay the notification message.");
            Console.WriteLine("  -s = sender’s email address in the format sender@company.com.");
            Console.WriteLine("  -r = recipient’s email address in the format recipient@company.com.");
            // Addresses are split on ';' and trimmed, and empty parts are skipped.
            Console.WriteLine("       To supply multiple email addresses, use the delimiter \";\".");
            // Read with Convert.ToInt32 and compared for equality with the rounded-up days left,
            // not used as an upper bound.
            Console.WriteLine("  -d = number of days to check when a certificate expires.");
            // The whole string is used for the CA connection. The part before the backslash and
            // the part after it are shown separately in alert mails.
            Console.WriteLine("  -c = CA server path in form of ");
            Console.WriteLine("       \"CAServerName\\Common Name of the CA certificate\"");
            // Compiled with IgnoreCase; an invalid pattern prints a message and ends the run with
            // exit code 1.
            Console.WriteLine("  -f = regular expression to filter based on the certificate’s Common Name.");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            // Each scenario below is one exact set of switches in Program, and each switch in it
            // must have exactly one value. Adding another of the six switches gives a set with no
            // match, and the run shows this screen instead.
            Console.WriteLine(" Use one of the following scenarios:");

            Console.WriteLine();
            Console.WriteLine(" Test Email Receipt");
            Console.WriteLine(" ------------------");
            // This is the m, s, r set, which mails directly and never contacts the CA.
            Console.WriteLine("  The following command-line sends a test email immediately.");
            Console.WriteLine("  This allows the administrator to ensure that the tool is properly");
            Console.WriteLine("  sending notifications of certification expiration.");
            Console.WriteLine();
            Console.WriteLine("  CertExpAlerter.exe -m SMTPServerName -s sender@company.com");
            Console.WriteLine("                     -r recipient@company.com");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" List all issued certificates");
            Console.WriteLine(" ----------------------------");
            Console.WriteLine("  The following command-line arguments will list all the certificates issued");
            Console.WriteLine("  by this CA with their expiration information.");
            Console.WriteLine();
            // With only c, the listing shows certificates whose rounded-up days left are zero or
            // more, which includes those that expired less than a day ago.
            Console.WriteLine("  CertExpAlerter.exe -c \"CAServer\\Root CA\"");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" List all issued certificates that will expire in x days");
            Console.WriteLine(" -------------------------------------------------------");
            // With d and c, "exactly" means the rounded-up days left equal the given number.
            Console.WriteLine("  This command lists all certificates that will expire in exactly 15 days.");
            Console.WriteLine();
            Console.WriteLine("  CertExpAlerter.exe -c \"CAServer\\Root CA\" -d 15");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" Send notification emails about certificates that will expire in x days");
            Console.WriteLine(" ----------------------------------------------------------------------");
            // Alerts fire only on an exact day count, so a daily schedule is needed: a run missed
            // on that day means that certificate's alert is not sent.
            Console.WriteLine("  The administrator must create a Scheduled Task and run the tool on a daily");
            Console.WriteLine("  basis. An email will be sent to recipient@company.com if a certificate will");
            Console.WriteLine("  expire in exactly 30 days.");
            Console.WriteLine();
            Console.WriteLine("  CertExpAlerter.exe -m SMTPServerName -s sender@company.com");
            Console.WriteLine("                     -r recipient@company.com -d 30 -c \"CAServer\\Root CA\"");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" Filter based on Certificate Common Name");
            Console.WriteLine(" ---------------------------------------");
            Console.WriteLine("  To query certificates that matches a specific regular expression in the");
            // Adding f to any CA scenario selects its filtered run mode. With m, s and r alone it
            // forms the set "msrf", which matches nothing and leads back here.
            Console.WriteLine("  Common Name, use the parameter, ‘-f’. This parameter uses regular expressions");
            Console.WriteLine("  (regex). This parameter is not case sensitive. This parameter can be used in");
            Console.WriteLine("  any of the previous listed scenarios, except in scenario \"Test Email Receipt\"");
            Console.WriteLine();
            Console.WriteLine("  This command returns all certificates with a Common Name that starts with");
            Console.WriteLine("  the string ‘PC’.");
            Console.WriteLine();
            Console.WriteLine("  CertExpAlerter.exe -c \"CAServer\\Root CA\" -f \"^PC\"");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("  This command returns all certificates with Common Name that does NOT start");
            Console.WriteLine("  with the string ‘PC’.");
            Console.WriteLine();
            // The pattern is anchored at the start and the negative lookahead fails at that
            // position for names beginning with PC, so only the other names match.
            Console.WriteLine("  CertExpAlerter.exe -c \"CAServer\\Root CA\" -f \"^(?!PC)\"");
      
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine(" ------------------------------------------------");
            Console.WriteLine(" Author: Jane Doe (jane.doe@author.example)");
            Console.WriteLine(" Certificate Expiration Alerter V 1.1");
            Console.WriteLine(" ------------------------------------------------");

            
            
            // Ends the process so code after a help call in Main does not run. The exit code stays 1
            // even when help is shown on purpose, so scripts read any help screen as failure.
            Environment.Exit(1);
        }
    }
}
