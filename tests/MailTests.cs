/*
 * Runs a whole SERVER pass with a local mail server started by StartMailServer, which stores each
 * message it receives as a .eml file in the folder it returns. FailingPass sets up a pass that has
 * exactly one error to report. Each test then changes one setting, the log addresses or the SMTP
 * password, calls Run, and checks either the one message or that no message was written.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static FileInspection.Tests.Installation;
using static FileInspection.Tests.ReceiveInspectionTests;

namespace FileInspection.Tests
{
    /// <summary>The error mail of a SERVER pass through the mail server stand-in.</summary>
    public class MailTests
    {
        /// <summary>A pass with SENDMAILFLAG=YES in which D001's retailer file holds a code twice.</summary>
        static string FailingPass(Installation fi)
        {
            // The returned folder is where each mail received during the pass lands as a .eml
            // file.
            string mails = fi.StartMailServer();
            fi.AllSettings();
            fi.Xml("SENDMAILFLAG", "YES");
            Distributor(fi, 1, "D001");
            ValidSet(fi, "D001", DateTime.Today, DateTime.Today, Trans("V1", DateTime.Today, "C1", "5"));
            // This overwrites the valid set's RETAILER file with C1 written twice, the only fault
            // in the pass.
            Write(fi, "D001", "RETAILER", Line("C1", "Shop", "", "") + Line("C1", "Shop", "", ""));
            return mails;
        }

        static string Run(Installation fi, string mails)
        {
            // The pass exits with 0 even though a file fails; the failure shows only in the mail
            // and the log. Assert.Single also fails if more than one mail arrived.
            Assert.Equal(0, fi.Run());
            return File.ReadAllText(Assert.Single(Directory.GetFiles(mails, "*.eml")));
        }

        [Fact]
        public void FailedFileIsMailedToBothLogAddresses()
        {
            using (Installation fi = new Installation())
            {
                string mails = FailingPass(fi);
                // Two comma-separated addresses. The mail's X-Rcpt-To header lists both, joined by
                // ", ".
                fi.Setting("LOGFILEMAILID", "log@example.com,desk@example.com");

                string mail = Run(fi, mails);

                // The subject is the alias DEMO, "Error Log" and today's date in the current
                // culture's short format.
                Assert.Contains("Subject: DEMO Error Log " + DateTime.Today.ToShortDateString(), mail);
                Assert.Contains("X-Rcpt-To: log@example.com, desk@example.com\r\n", mail);
                Assert.Contains("From: inspection@example.com", mail);
                Assert.Contains("text/html", mail);
                Assert.Contains("Dist D001: Duplicate code C1 in DEMO_D001_RETAILER.csv", mail);
                // The log text, spelling included, is matched exactly as the program writes it.
                Assert.Contains("LOG File Mail Sent Succesufully to log@example.com,desk@example.com", fi.Log);
            }
        }

        [Fact]
        public void WithoutALogAddressTheMailGoesToTheSmtpUser()
        {
            using (Installation fi = new Installation())
            {
                string mails = FailingPass(fi);
                fi.Setting("LOGFILEMAILID", "");

                // With no log address the mail goes to the SMTP user, and that recipient header is
                // the very first line of the .eml file.
                Assert.StartsWith("X-Rcpt-To: inspection@example.com\r\n", Run(fi, mails));
            }
        }

        [Fact]
        public void WithoutThePasswordNoMailIsSent()
        {
            using (Installation fi = new Installation())
            {
                string mails = FailingPass(fi);
                // Without a password the pass still ends with 0 and writes "Credentials Missing"
                // to the log, and the mail folder stays empty.
                fi.Xml("SMTPPASSWORD", "");

                Assert.Equal(0, fi.Run());

                Assert.Contains("Credentials Missing", fi.Log);
                Assert.Empty(Directory.GetFiles(mails));
            }
        }
    }
}
