// Stand-in for the AegisImplicitMail package (not served): the members MideNex K2eMail calls, sending for real through MailKit.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Mail;
using System.Text;
using MailKit.Security;
using MimeKit;

namespace AegisImplicitMail
{
    public enum SslMode { None = -1, Ssl, Tls, AUTOMATIC };
    public enum AuthenticationType { AUTOMATIC };
    public enum AttachmentLocation { Attachment };

    public class MimeAttachment : IDisposable
    {
        public Stream ContentStream { get; }
        public string Name { get; }

        public MimeAttachment(Stream contentStream, string name, AttachmentLocation location)
        {
            ContentStream = contentStream;
            Name = name;
        }
        public void Dispose()
        {
            ContentStream?.Dispose();
        }
    }

    public class MimeMailMessage : IDisposable
    {
        public MailAddress From { get; set; }
        public MailAddressCollection To { get; } = new MailAddressCollection();
        public MailAddressCollection CC { get; } = new MailAddressCollection();
        public MailAddressCollection Bcc { get; } = new MailAddressCollection();
        public string Subject { get; set; }
        public Encoding SubjectEncoding { get; set; } = Encoding.UTF8;
        public string Body { get; set; }
        public Encoding BodyEncoding { get; set; } = Encoding.UTF8;
        public Collection<MimeAttachment> Attachments { get; } = new Collection<MimeAttachment>();

        internal MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage();
            message.From.Add(Mailbox(From));
            foreach (MailAddress a in To) message.To.Add(Mailbox(a));
            foreach (MailAddress a in CC) message.Cc.Add(Mailbox(a));
            foreach (MailAddress a in Bcc) message.Bcc.Add(Mailbox(a));
            message.Subject = Subject ?? string.Empty;

            var text = new TextPart("plain");
            text.SetText(BodyEncoding ?? Encoding.UTF8, Body ?? string.Empty);
            if (Attachments.Count == 0)
            {
                message.Body = text;
                return message;
            }
            var mixed = new Multipart("mixed") { text };
            foreach (MimeAttachment attachment in Attachments)
            {
                mixed.Add(new MimePart(MimeTypes.GetMimeType(attachment.Name))
                {
                    Content = new MimeContent(attachment.ContentStream),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = attachment.Name
                });
            }
            message.Body = mixed;
            return message;
        }
        private static MailboxAddress Mailbox(MailAddress a)
        {
            return new MailboxAddress(a.DisplayName ?? string.Empty, a.Address);
        }
        public void Dispose()
        {
            foreach (MimeAttachment attachment in Attachments) attachment.Dispose();
        }
    }

    public class MimeMailer : IDisposable
    {
        private readonly string m_Host;
        private readonly int m_Port;

        public string User { get; set; }
        public string Password { get; set; }
        public SslMode SslType { get; set; } = SslMode.AUTOMATIC;
        public AuthenticationType AuthenticationMode { get; set; } = AuthenticationType.AUTOMATIC;
        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public MimeMailer(string host, int port)
        {
            m_Host = host;
            m_Port = port;
        }

        public void Send(MimeMailMessage message, SendCompletedEventHandler onSendCompleted)
        {
            Exception error = null;
            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                client.Timeout = Timeout;
                try
                {
                    client.Connect(m_Host, m_Port, SslType switch
                    {
                        SslMode.None => SecureSocketOptions.None,
                        SslMode.Ssl => SecureSocketOptions.SslOnConnect,
                        SslMode.Tls => SecureSocketOptions.StartTls,
                        _ => SecureSocketOptions.Auto
                    });
                    if (!string.IsNullOrEmpty(User) && client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
                        client.Authenticate(User, Password ?? string.Empty);
                    client.Send(message.ToMimeMessage());
                    client.Disconnect(true);
                }
                catch (Exception ex) when (onSendCompleted != null)
                {
                    error = ex;
                }
            }
            onSendCompleted?.Invoke(this, new System.ComponentModel.AsyncCompletedEventArgs(error, false, null));
        }

        public void Dispose()
        {
        }
    }
}
