/*
 * Reads rows from a certificate authority's database view and, for each row, decides whether to
 * print the certificate to the console or mail an alert about it. Each constructor sets only the
 * fields its run modes read; the mail constructors also split the CA path at the backslash into
 * the server and name shown in the mail body. Search compiles the optional filter, connects,
 * selects every column, then walks rows and their columns, storing per-row values in fields. The
 * decision for a row is made when its Issued Common Name column is reached, using the values read
 * before it in that row.
 */
using System;
using System.Text.RegularExpressions;
using CERTADMINLib;

namespace Certificate_Expiration_Alerter
{

    public class CertSearch
    {
        /// <summary>
        /// Of these output flags, Search passes only CV_OUT_HEX and CV_OUT_BINARY to GetValue.
        /// </summary>
        public const int CV_OUT_BASE64 = 0x1;
        public const int CV_OUT_BINARY = 0x2;
        public const int CV_OUT_HEX = 0x4;
        public const int CV_OUT_HEXASCII = 0x5;

        public const int PROPTYPE_LONG = 1;
        public const int PROPTYPE_DATE = 2;
        public const int PROPTYPE_BINARY = 3;
        public const int PROPTYPE_STRING = 4;
        public const int PROPTYPE_MASK = 0xff;

        private Regex regex;
        private string[] CAInfo;
        private string CAServer;
        private string CAName;
        private string Sender;
        private string Recipient;
        private string MailServer;
        private int Days;
        private string CA;
        private string RunMode;
        /// <summary>
        /// Per-row values written as columns are read. ExpirationDate doubles as a flag: empty
        /// means the current row has no usable expiry. It is cleared once a row has been handled or
        /// found revoked.
        /// </summary>
        private string ExpirationDate = "";
        private string RequestID = "";
        private string RequestMessage = "";
        private string IssuedCNName = "";
        /// <summary>
        /// Line separator used in both the console listing and the mail body.
        /// </summary>
        public static string CrLf = "\r\n";
        public static string Tab = "\t";
        private DateTime ExpiryDate = DateTime.MinValue;
        private string Filter = "";

        public CertSearch(string mailserver, string sender, string recipient, int days, string ca, string runmode)
        {
            this.Sender = sender;
            this.Recipient = recipient;
            this.MailServer = mailserver;
            this.Days = days;
            this.CA = ca;
            this.RunMode = runmode;
            // Index 1 must exist, so a CA string without a backslash makes this constructor throw.
            // For example, "CAServer\Root CA" gives server "CAServer" and name "Root CA". Text
            // after a second backslash is not kept in CAName.
            CAInfo = CA.Split('\\');
            CAServer = CAInfo[0];
            CAName = CAInfo[1];

        }

        public CertSearch(string mailserver, string sender, string recipient, int days, string ca, string runmode, string filter) 
        {
            this.Sender = sender;
            this.Recipient = recipient;
            this.MailServer = mailserver;
            this.Days = days;
            this.CA = ca;
            this.RunMode = runmode;
            this.Filter = filter;
            CAInfo = CA.Split('\\');
            CAServer = CAInfo[0];
            CAName = CAInfo[1];

        }

        /// <summary>
        /// The output-only constructors leave the mail fields, CAServer and CAName unset. Only the
        /// mail branches in Search read them, so these constructors suit run modes that print to
        /// the console.
        /// </summary>
        public CertSearch(string ca, string runmode) {
            this.CA = ca;
            this.RunMode = runmode;
        }

        public CertSearch(string ca, string runmode, string filter) {
            this.CA = ca;
            this.RunMode = runmode;
            this.Filter = filter;
        }

        /// <summary>
        /// Days is compared with the days left, so these constructors serve the modes that print
        /// only certificates expiring on one day count.
        /// </summary>
        public CertSearch(int days, string ca, string runmode) {
            this.Days = days;
            this.CA = ca;
            this.RunMode = runmode;
        }

        public CertSearch(int days, string ca, string runmode, string filter) {
            this.Days = days;
            this.CA = ca;
            this.RunMode = runmode;
            this.Filter = filter;
        }

        public void Search()
        {

            // An empty filter leaves regex null. The filter run modes call regex.Match, so they
            // need a non-empty filter.
            if( Filter != "" ) {
                try {
                    regex = new Regex(Filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                catch {
                        // An invalid pattern ends the process with exit code 1 before any
                        // connection to the CA is made.
                        System.Console.WriteLine("Regular Expression filter is not valid!");
                        Environment.Exit(1);
                }
            }

            CCertView CertServer = new CCertView();

            try {
                // The full "server\name" string is passed here, not the split parts.
                CertServer.OpenConnection(this.CA);
            }
            catch {
                System.Console.WriteLine("Can't connect to the CA. Please verify server name and CA name!");
                Environment.Exit(1);
            }

            // Asks for as many result columns as the view reports, then selects each index, so
            // every column is returned for each row.
            int ColumnNumber = CertServer.GetColumnCount(0);
            CertServer.SetResultColumnCount(ColumnNumber);

            object pvarValue = 0;
            CertServer.SetRestriction(0, 16, 1, ref pvarValue);

            for (int i = 0; i < ColumnNumber; i++) {
                CertServer.SetResultColumn(i);
            }

            IEnumCERTVIEWROW myIEnumCERTVIEWROW = CertServer.OpenView();

            // Positions the enumerator before the first row. Next returns -1 after the last row,
            // which ends the loop below.
            myIEnumCERTVIEWROW.Reset();

            while (myIEnumCERTVIEWROW.Next() != -1) {
                
                // A value that can't be read stays empty rather than the previous row's.
                RequestID = "";
                RequestMessage = "";
                IssuedCNName = "";
                // Each row gets its own column enumerator; its Next likewise returns -1 after the
                // last column.
                IEnumCERTVIEWCOLUMN myIEnumCERTVIEWCOLUMN = myIEnumCERTVIEWROW.EnumCertViewColumn();

                while (myIEnumCERTVIEWCOLUMN.Next() != -1) {
                    // Columns are matched by display name in English or German, so the same code
                    // reads a CA in either language. Columns with any other name fall to the
                    // default case and are ignored.
                    switch (myIEnumCERTVIEWCOLUMN.GetDisplayName()) {
                        case "Request ID":
                        case "Anforderungs-ID":
                            // A failed read leaves RequestID empty for this row because of the
                            // reset above.
                            try {
                                RequestID = (myIEnumCERTVIEWCOLUMN.GetValue(CV_OUT_HEX)).ToString();
                            }
                            catch {
                            }
                            break;
                        case "Request Disposition Message":
                        case "Anforderung: Dispositionsmeldung":
                            try {
                                // Kept only to detect revocation in the Issued Common Name case,
                                // so it must be read earlier in the row than that column.
                                RequestMessage = (myIEnumCERTVIEWCOLUMN.GetValue(CV_OUT_HEX)).ToString();
                            }
                            catch {
                            }
                            break;
                        case "Certificate Expiration Date":
                        case "Ablaufdatum des Zertifikats":
                            try {
                                // Binary output is turned into text and then parsed by
                                // Convert.ToDateTime. If either step throws, ExpirationDate keeps
                                // its current value and ExpiryDate keeps the last date that
                                // parsed.
                                string ExpiryDateText = (myIEnumCERTVIEWCOLUMN.GetValue(CV_OUT_BINARY)).ToString();   

                                // ToLocalTime applies the date's own offset, in or outside daylight saving.
                                ExpiryDate = TimeZone.CurrentTimeZone.ToLocalTime(Convert.ToDateTime(ExpiryDateText));
                                // Formatted with the current culture's short date pattern, used
                                // only for display; the day count below uses ExpiryDate itself.
                                ExpirationDate = ExpiryDate.ToString("d");

                            }
                            catch {
                            }
                            break;
                        case "Issued Common Name":
                        case "Ausgestellt: Allgemeiner Name":
                            try {
                                IssuedCNName = (myIEnumCERTVIEWCOLUMN.GetValue(CV_OUT_HEX)).ToString();
                            }
                            catch {
                            }
                            finally {
                                // The finally runs whether or not the name read succeeded. A row
                                // with an expiry date is therefore still handled, with an empty
                                // name if the read failed. Rows that reach this point without an
                                // expiry date are skipped.
                                if (ExpirationDate != "") {
                                    // A substring check on the disposition message, in English or
                                    // German. Revoked certificates are never printed or mailed,
                                    // and their date is cleared so the flag does not carry into
                                    // the next row.
                                    if (RequestMessage.Contains("Revoked")) {
                                        ExpirationDate = "";
                                    }
                                    else if (RequestMessage.Contains("Gesperrt")) {
                                        ExpirationDate = "";
                                    }
                                    else {
                                        DateTime CurrentDateTime = DateTime.Now;
                                        TimeSpan TimeLeft = ExpiryDate - CurrentDateTime;
                                        // The days left rounded up: 29.4 days left gives 30; 0.5
                                        // days past gives 0 and still shows.
                                        int ExpireDays = (int)Math.Ceiling(TimeLeft.TotalDays);

                                        // Lists certificates whose rounded-up days left are zero
                                        // or more. With 0 days left, a certificate that expired
                                        // less than a day ago still shows; one at -1 does not.
                                        if ((RunMode == "OutputAll") && (ExpireDays >= 0) ) {
                                            System.Console.WriteLine(
                                            "Request ID      : " + RequestID + CrLf +
                                            "Common Name     : " + IssuedCNName + CrLf +
                                            "Expiration Date : " + ExpirationDate + CrLf +
                                            "Expire in       : " + ExpireDays + " days" + CrLf
                                            );
                                        }

                                        // The filter modes apply the case-insensitive pattern to
                                        // the common name. Match succeeds on a match anywhere in
                                        // the name unless the pattern anchors it, so "PC" also
                                        // matches "WEBPC01".
                                        if ((RunMode == "OutputAllwithFilter")) {

                                            Match m = regex.Match(IssuedCNName);

                                            if (m.Success && ExpireDays >=0 ) {
                                                System.Console.WriteLine(
                                                "Request ID      : " + RequestID + CrLf +
                                                "Common Name     : " + IssuedCNName + CrLf +
                                                "Expiration Date : " + ExpirationDate + CrLf +
                                                "Expire in       : " + ExpireDays + " days" + CrLf
                                                );
                                            }
                                        }

                                        // Mails only on an exact match, so a daily run alerts once
                                        // for each certificate. With Days 30, a certificate is
                                        // mailed on the run where 30 rounded-up days remain, and
                                        // not when 31 or 29 remain.
                                        if ((RunMode == "Normal") && (Days == ExpireDays) ) {

                                            string MailSubject = "Certificate " + IssuedCNName + " will expire in " + Days + " days";

                                            // A failed send ends the process, so rows after this
                                            // one are not checked in that run.
                                            SendEMail.SendMessage(MailSubject,
                                                        "CA Name: " + CAName + CrLf +
                                                        "CA Server: " + CAServer + CrLf +
                                                        "Request ID: " + RequestID + CrLf +
                                                        "Common Name: " + IssuedCNName + CrLf +
                                                        "Expiration Date: " + ExpirationDate + CrLf +
                                                        "Expire in: " + ExpireDays + " days"
                                                        , Sender, Recipient, MailServer);
                                        }

                                        // Same exact-day rule as Normal, applied only to names the
                                        // filter matches.
                                        if ((RunMode == "NormalwithFilter"))
                                        {
                                            Match m = regex.Match(IssuedCNName);

                                            if (m.Success && Days == ExpireDays){

                                                string MailSubject = "Certificate " + IssuedCNName + " will expire in " + Days + " days";

                                                SendEMail.SendMessage(MailSubject,
                                                            "CA Name: " + CAName + CrLf +
                                                            "CA Server: " + CAServer + CrLf +
                                                            "Request ID: " + RequestID + CrLf +
                                                            "Common Name: " + IssuedCNName + CrLf +
                                                            "Expiration Date: " + ExpirationDate + CrLf +
                                                            "Expire in: " + ExpireDays + " days"
                                                            , Sender, Recipient, MailServer);
                                            }  
                                        }

                                        // Prints instead of mailing, with the same exact-day test
                                        // as Normal.
                                        if ((RunMode == "OutputExpireOnly") && (Days == ExpireDays) ) {
                                            System.Console.WriteLine(
                                            "Request ID      : " + RequestID + CrLf +
                                            "Common Name     : " + IssuedCNName + CrLf +
                                            "Expiration Date : " + ExpirationDate + CrLf +
                                            "Expire in       : " + ExpireDays + " days" + CrLf
                                            );
                                        }

                                        if ((RunMode == "OutputExpireOnlywithFilter")) {

                                            Match m = regex.Match(IssuedCNName);

                                            if (m.Success && Days == ExpireDays) {
                                                System.Console.WriteLine(
                                                "Request ID      : " + RequestID + CrLf +
                                                "Common Name     : " + IssuedCNName + CrLf +
                                                "Expiration Date : " + ExpirationDate + CrLf +
                                                "Expire in       : " + ExpireDays + " days" + CrLf
                                                );
                                            }
                                        }

                                        // Clearing here means the next row is handled only if its
                                        // own expiry column is read successfully.
                                        ExpirationDate = "";
                                    }
                                }

                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            

        }
    }
}
