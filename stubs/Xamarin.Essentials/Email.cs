// Stand-in for Xamarin.Essentials.Email (the served 1.8.1 throws on net10.0): "composing" writes the
// message, and copies its attachments, into a new folder of the outbox under the local
// application data folder, where a person (or a test) reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        static string OutboxPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Outbox");

        public static Task ComposeAsync(EmailMessage message)
        {
            var folder = Path.Combine(OutboxPath, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "message.txt"),
                "To: " + string.Join(", ", message.To ?? new List<string>()) + "\nSubject: " + message.Subject + "\n\n" + message.Body + "\n");
            foreach (var attachment in message.Attachments)
                File.Copy(attachment.FullPath, Path.Combine(folder, Path.GetFileName(attachment.FullPath)), true);
            return Task.CompletedTask;
        }
    }
}
