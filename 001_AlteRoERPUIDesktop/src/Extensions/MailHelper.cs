/*
 * Builds an unsent email draft as a temporary .eml file and hands it to the shell, which opens it
 * with the application registered for .eml files. OpenEmailClient writes the MIME text by hand.
 * OpenCleanEml produces the same kind of draft through MimeKit. Both methods skip attachment paths
 * that do not exist, name the file with a fresh GUID in the temp folder, and leave the file in
 * place after launching it.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace AlteRo.ERP.UI.Desktop.Extensions
{
    public static class MailHelper
    {
        public static void OpenEmailClient(
        string to,
        string subject,
        string body,
        List<string> attachments)
        {
            var eml = new StringBuilder();

            eml.AppendLine($"To: {to}");
            eml.AppendLine($"Subject: {subject}");
            // The X-Unsent header marks the message as an unsent draft, so a mail client that
            // honours it opens the message for editing instead of as received mail.
            eml.AppendLine("X-Unsent: 1");
            // The declared boundary is "--boundary", so each part starts with "--" plus the
            // boundary, giving "----boundary", and the closing delimiter adds a trailing "--".
            eml.AppendLine("Content-Type: multipart/mixed; boundary=\"--boundary\"");
            eml.AppendLine();

            eml.AppendLine("----boundary");
            eml.AppendLine("Content-Type: text/plain; charset=utf-8");
            eml.AppendLine();
            eml.AppendLine(body);
            foreach (var file in attachments)
            {
                // Missing files are skipped without any error, so the draft may carry fewer
                // attachments than were requested.
                if (!File.Exists(file))
                    continue;

                var fileName = Path.GetFileName(file);
                // Each file is read whole into memory and base64-encoded on a single line in its
                // own part.
                var bytes = File.ReadAllBytes(file);
                var base64 = Convert.ToBase64String(bytes);

                eml.AppendLine();
                eml.AppendLine("----boundary");
                eml.AppendLine($"Content-Type: application/pdf; name=\"{fileName}\"");
                eml.AppendLine("Content-Transfer-Encoding: base64");
                eml.AppendLine($"Content-Disposition: attachment; filename=\"{fileName}\"");
                eml.AppendLine();
                eml.AppendLine(base64);
            }

            eml.AppendLine();
            eml.AppendLine("----boundary--");

            var tempFile = Path.Combine(
                Path.GetTempPath(),
                $"{Guid.NewGuid()}.eml");

            File.WriteAllText(tempFile, eml.ToString(), Encoding.UTF8);

            // UseShellExecute is required to open a document path rather than an executable; the
            // associated application decides what happens next.
            Process.Start(new ProcessStartInfo(tempFile)
            {
                UseShellExecute = true
            });
        }


        /// <summary>
        /// Same draft as above, built with MimeKit, which handles encoding, content types and
        /// boundaries; several recipients are separated by ';', and an empty recipient and a null
        /// attachment list are both accepted.
        /// </summary>
        public static void OpenCleanEml(
        string to,
        string subject,
        string body,
        List<string> attachments)
        {
            var message = new MimeKit.MimeMessage();

            // A blank or null recipient leaves To empty instead of failing the parse.
            if (!string.IsNullOrWhiteSpace(to))
                message.To.AddRange(to.Split(';').Select(MimeKit.MailboxAddress.Parse));

            message.Subject = subject;
            message.Headers.Add("X-Unsent", "1");

            var bodyBuilder = new MimeKit.BodyBuilder
            {
                TextBody = body
            };

            // MimeKit's Attachments.Add(path) reads the file and picks a content type from its
            // name.
            if (attachments != null)
            {
                foreach (var file in attachments)
                {
                    if (!File.Exists(file))
                        continue;

                    bodyBuilder.Attachments.Add(file);
                }
            }

            message.Body = bodyBuilder.ToMessageBody();

            var tempFile = Path.Combine(
                Path.GetTempPath(),
                $"{Guid.NewGuid()}.eml");

            // WriteTo serializes the full MIME message, boundaries included, to the temp path.
            message.WriteTo(tempFile);

            Process.Start(new ProcessStartInfo(tempFile)
            {
                UseShellExecute = true
            });
        }




    }
}
