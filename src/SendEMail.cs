using System;
using System.Net.Mail;

    namespace Certificate_Expiration_Alerter
    {
        /// <summary>
        /// Wraps one plain SMTP send; any failure ends the whole process with exit code 1 instead
        /// of throwing.
        /// </summary>
        static class SendEMail
        {
            public static void SendMessage(string subject, string messageBody, string fromAddress, string toAddress, string SMTPHost)
            {

                // Both are disposed when the method returns; disposing the client ends the session
                // (QUIT), so the run's next mail isn't left waiting on a server that takes one
                // connection at a time.
                using MailMessage msg = new MailMessage();
                using SmtpClient SmtpMail = new SmtpClient();

                msg.From = new MailAddress(fromAddress);
                // A blank recipient string adds no To address; empty ';'-separated parts are
                // skipped, and each other part must be a valid address or MailAddress throws before
                // any send.
                if (toAddress.Trim().Length > 0)
                {
                    foreach (string email in toAddress.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        msg.To.Add(new MailAddress(email));
                    }
                }

                msg.Subject = subject;
                msg.Body = messageBody;
                SmtpMail.Host = SMTPHost;
                SmtpMail.Port = 25;
                SmtpMail.EnableSsl = false;

                // Only Send is guarded; bad From or To addresses throw earlier, outside this
                // catch.
                try
                {
                    SmtpMail.Send(msg);
                }
                catch
                {
                    Console.WriteLine("Can't connect to the mail server. Please verify mail server name and relay settings");
                    Environment.Exit(1);
                }
            }

        }
    }
