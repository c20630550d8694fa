using System;

namespace CLImport
{
    /// <summary>
    /// The mail import test of the mailer that sends the mails queued in Pending.xml.
    /// MainForm.AddEntryInPendingXMLFile creates one before it queues a mail and uses nothing
    /// of it, so it has no members.
    /// </summary>
    public class TestMailImport
    {
    }
}
