/*
 * Appends mails one at a time to an XML queue file in a given folder. insertXmlNodePendingMail
 * loads the existing file or starts a new document with a declaration and a PendingMails root. It
 * then builds one PendingMail element whose children AddChild adds in a fixed order, appends that
 * element under the root and saves over the file. The file on disk is the only state kept between
 * calls, and each call reads and rewrites it whole.
 */
using System;
using System.IO;
using System.Xml;

namespace CLImport
{
    /// <summary>
    /// Queues mails for the mailer: each mail is one PendingMail element of Pending.xml in the
    /// mailer's folder, with one child element per PendingMailXML member.
    /// </summary>
    public class ImportXmlData
    {
        public const string PendingMailFileName = "Pending.xml";

        /// <summary>
        /// Every field is a plain string that is written as it stands. insertXmlNodePendingMail
        /// names each element itself, so a new field here also needs its own AddChild call there.
        /// </summary>
        public class PendingMailXML
        {
            public string ID;
            public string ScheduledDateTime;
            public string MailFrom;
            public string MailTo;
            public string MailCC;
            public string MailBCC;
            public string MailImportance;
            public string MailSubjet;
            public string MailBody;
            public string MailAs;
            public string MailBodyFormat;
            public string MailAttachmentsPath;
            public string SentOn;
            public string ZipAttachement;
        }

        /// <summary>
        /// Adds the mail to Pending.xml in the folder, creating the file with its PendingMails
        /// root when it does not exist.
        /// </summary>
        public void insertXmlNodePendingMail(string folderPath, PendingMailXML pendingMail)
        {
            string filePath = Path.Combine(folderPath, PendingMailFileName);
            XmlDocument doc = new XmlDocument();

            // An existing file must be well-formed XML with a root element, or Load throws and
            // nothing is saved.
            if (File.Exists(filePath))
            {
                doc.Load(filePath);
            }
            else
            {
                // The declaration goes in before the root, so a new file starts with the XML
                // header and has PendingMails as its document element.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement("PendingMails"));
            }

            XmlElement mail = doc.CreateElement("PendingMail");
            AddChild(doc, mail, "ID", pendingMail.ID);
            AddChild(doc, mail, "ScheduledDateTime", pendingMail.ScheduledDateTime);
            AddChild(doc, mail, "MailFrom", pendingMail.MailFrom);
            AddChild(doc, mail, "MailTo", pendingMail.MailTo);
            AddChild(doc, mail, "MailCC", pendingMail.MailCC);
            AddChild(doc, mail, "MailBCC", pendingMail.MailBCC);
            AddChild(doc, mail, "MailImportance", pendingMail.MailImportance);
            AddChild(doc, mail, "MailSubjet", pendingMail.MailSubjet);
            AddChild(doc, mail, "MailBody", pendingMail.MailBody);
            AddChild(doc, mail, "MailAs", pendingMail.MailAs);
            AddChild(doc, mail, "MailBodyFormat", pendingMail.MailBodyFormat);
            AddChild(doc, mail, "MailAttachmentsPath", pendingMail.MailAttachmentsPath);
            AddChild(doc, mail, "SentOn", pendingMail.SentOn);
            AddChild(doc, mail, "ZipAttachement", pendingMail.ZipAttachement);
            // DocumentElement is either the loaded root or the new PendingMails element. Each mail
            // goes after the existing ones, so file order is call order.
            doc.DocumentElement.AppendChild(mail);

            // Save replaces the whole file with the document held in memory.
            doc.Save(filePath);
        }

        private void AddChild(XmlDocument doc, XmlElement parent, string name, string value)
        {
            XmlElement child = doc.CreateElement(name);
            // A null or empty value still gives an empty element, so every PendingMail has all
            // fourteen children, and a reader can't tell null from empty. InnerText escapes XML
            // special characters when it writes the text.
            if (!string.IsNullOrEmpty(value))
            {
                child.InnerText = value;
            }
            parent.AppendChild(child);
        }
    }
}
