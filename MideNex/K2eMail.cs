/*
 * Builds and sends email through one of two client libraries, chosen by useaim: the
 * AegisImplicitMail MimeMailer path or the System.Net.Mail SmtpClient path. Attachments are added
 * ahead of time into one of two private arrays, picked by useaim at the moment of adding. Send
 * checks useaim again when it runs, so the flag should be set before attachments are added. Each
 * send combines the configured recipient lists with the string and object lists passed in the
 * call. The message and client are disposed after sending, but the attachments are kept until
 * ClearAttachments. The Merge methods and copy constructors layer configuration by copying only
 * values that are set in the source.
 */
using AegisImplicitMail;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Text;
using System.Net.Mime;
using System.Linq;

namespace MideNex
{
    public class K2eMail
    {
        /// <summary>
        /// True selects the MimeMailer path, while null or false selects SmtpClient. An attachment
        /// added while this has one value goes into an array that a send with the other value does
        /// not read.
        /// </summary>
        public bool? useaim { get; set; } = null;

        public K2eMailAddress from { get; set; } = null;

        public IEnumerable<K2eMailAddress> to { get; set; } = null;

        public IEnumerable<K2eMailAddress> cc { get; set; } = null;

        public IEnumerable<K2eMailAddress> bcc { get; set; } = null;

        public K2eMailServer smtp { get; set; } = null;

        /// <summary>
        /// Attachments for the SmtpClient path. Each add grows the array by one, and it keeps its
        /// entries across sends until ClearAttachments.
        /// </summary>
        private System.Net.Mail.Attachment[] m_SMTPAttachments = null;
        /// <summary>
        /// The MimeMailer counterpart of m_SMTPAttachments, with the same growth and lifetime.
        /// </summary>
        private MimeAttachment[] m_AIMAttachments = null;
        /// <summary>
        /// Disposes every held attachment of both kinds and resets both arrays to null. Call it
        /// when no further send needs them, because neither send path disposes them.
        /// </summary>
        public void ClearAttachments()
        {
            if (m_SMTPAttachments is not null)
                foreach (var attachment in m_SMTPAttachments)
                    attachment.Dispose();
            m_SMTPAttachments = null;
            if (m_AIMAttachments is not null)
                foreach (var attachment in m_AIMAttachments)
                    attachment.Dispose();
            m_AIMAttachments = null;
        }
        /// <summary>
        /// Adds a text/plain attachment built from a string. A name without an extension gets
        /// ".txt", so "report" becomes "report.txt", while "report.csv" keeps its name but is still
        /// labelled text/plain.
        /// </summary>
        public void AddAttachment(string Content, string Name)
        {
            System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType();
            ct.MediaType = System.Net.Mime.MediaTypeNames.Text.Plain;
            ct.Name = Name;
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(Name)))
                ct.Name += ".txt";

            if (useaim != null && useaim.Value)
            {
                // The System.Net.Mail attachment is built only so that its ContentStream and Name
                // can be reused to build the MimeAttachment.
                var attachment = System.Net.Mail.Attachment.CreateAttachmentFromString(Content, ct);
                if (attachment is not null)
                {
                    var AIMattachment = new MimeAttachment(attachment.ContentStream, attachment.Name, default(AttachmentLocation));
                    if (AIMattachment is not null)
                    {
                        // Grows the array by one slot and fills the last one. Example: with 2
                        // entries, Resize makes 3 and the new attachment goes to index 2. A null
                        // array starts at length 1.
                        if (m_AIMAttachments is null)
                            m_AIMAttachments = new MimeAttachment[1];
                        else
                            Array.Resize(ref m_AIMAttachments, m_AIMAttachments.Length + 1);
                        m_AIMAttachments[m_AIMAttachments.Length - 1] = AIMattachment;
                    }
                }
            }
            else
            {
                var SMTPattachment = System.Net.Mail.Attachment.CreateAttachmentFromString(Content, ct);
                if (SMTPattachment is not null)
                {
                    if (m_SMTPAttachments is null)
                        m_SMTPAttachments = new System.Net.Mail.Attachment[1];
                    else
                        Array.Resize(ref m_SMTPAttachments, m_SMTPAttachments.Length + 1);
                    m_SMTPAttachments[m_SMTPAttachments.Length - 1] = SMTPattachment;
                }
            }
        }
        /// <summary>
        /// Works like the string overload, but attaches the node's OuterXml, which includes the
        /// node's own tag, as text/xml and adds ".xml" when the name has no extension.
        /// </summary>
        public void AddAttachment(System.Xml.XmlNode xmlNode, string Name)
        {
            System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType();
            ct.MediaType = System.Net.Mime.MediaTypeNames.Text.Xml;
            ct.Name = Name;
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(Name)))
                ct.Name += ".xml";

            if (useaim != null && useaim.Value)
            {
                // OuterXml requires a non-null xmlNode, so a null node throws here before anything
                // is added.
                var attachment = System.Net.Mail.Attachment.CreateAttachmentFromString(xmlNode.OuterXml, ct);
                if (attachment is not null)
                {
                    var AIMattachment = new MimeAttachment(attachment.ContentStream, attachment.Name, default(AttachmentLocation));
                    if (AIMattachment is not null)
                    {
                        if (m_AIMAttachments is null)
                            m_AIMAttachments = new MimeAttachment[1];
                        else
                            Array.Resize(ref m_AIMAttachments, m_AIMAttachments.Length + 1);
                        m_AIMAttachments[m_AIMAttachments.Length - 1] = AIMattachment;
                    }
                }
            }
            else
            {
                var SMTPattachment = System.Net.Mail.Attachment.CreateAttachmentFromString(xmlNode.OuterXml, ct);
                if (SMTPattachment is not null)
                {
                    if (m_SMTPAttachments is null)
                        m_SMTPAttachments = new System.Net.Mail.Attachment[1];
                    else
                        Array.Resize(ref m_SMTPAttachments, m_SMTPAttachments.Length + 1);
                    m_SMTPAttachments[m_SMTPAttachments.Length - 1] = SMTPattachment;
                }
            }
        }
        /// <summary>
        /// Downloads the URL with an HTTP GET and blocks on Wait until the response stream is
        /// available. A failed request surfaces as an AggregateException from Wait, and nothing is
        /// added. The stream is handed to the attachment as it is rather than copied, and the
        /// caller's Name is used unchanged with no extension added.
        /// </summary>
        public void AddAttachmentFromURL(string URL, string Name)
        {
            var response = new HttpClient().GetStreamAsync(URL);
            response.ConfigureAwait(false);
            response.Wait();

            if (useaim != null && useaim.Value)
            {
                var attachment = new MimeAttachment(response.Result, Name, default(AttachmentLocation));
                if (attachment is not null)
                {
                    if (m_AIMAttachments is null)
                        m_AIMAttachments = new MimeAttachment[1];
                    else
                        Array.Resize(ref m_AIMAttachments, m_AIMAttachments.Length + 1);
                    m_AIMAttachments[m_AIMAttachments.Length - 1] = attachment;
                }
            }
            else
            {
                var SMTPattachment = new System.Net.Mail.Attachment(response.Result, Name);
                if (SMTPattachment is not null)
                {
                    if (m_SMTPAttachments is null)
                        m_SMTPAttachments = new System.Net.Mail.Attachment[1];
                    else
                        Array.Resize(ref m_SMTPAttachments, m_SMTPAttachments.Length + 1);
                    m_SMTPAttachments[m_SMTPAttachments.Length - 1] = SMTPattachment;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when from is null, or when the chosen path has no server
        /// settings or no client. Otherwise it returns the summary text built by that path.
        /// MailAddress throws for a null, empty or malformed sender address, and that exception
        /// reaches the caller.
        /// </summary>
        public async Task<string> Send(
          string[] sTo, string[] sCc, string[] sBcc,
          IEnumerable<K2eMailAddress> eTo, IEnumerable<K2eMailAddress> eCc, IEnumerable<K2eMailAddress> eBcc,
          string Subject, string Body,
          K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (from is not null)
            {
                var pFrom = new MailAddress(from.address, from.display);
                if (pFrom is not null)
                {
                    if (useaim.HasValue && useaim.Value == true)
                    {
                        return SendAIM(pFrom, sTo, sCc, sBcc, eTo, eCc, eBcc, Subject, Body, ServiceLog, Logger);
                    }
                    else
                    {
                        return await SendSMTP(pFrom, sTo, sCc, sBcc, eTo, eCc, eBcc, Subject, Body, ServiceLog, Logger).ConfigureAwait(false);
                    }
                }
            }
            return string.Empty;

        }

        /// <summary>
        /// Adds recipients in a fixed order: the configured list, then the parsed strings, then the
        /// passed objects, for To, CC and Bcc in turn. Duplicates are not filtered.
        /// </summary>
        protected string SendAIM(
            MailAddress From,
            string[] sTo, string[] sCc, string[] sBcc,
            IEnumerable<K2eMailAddress> eTo, IEnumerable<K2eMailAddress> eCc, IEnumerable<K2eMailAddress> eBcc,
            string Subject, string Body,
            K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            string LastMessage = "";
            if (smtp is not null)
            {
                var client = smtp.NewAIM(ServiceLog, Logger);
                if (client is not null)
                {
                    var message = new MimeMailMessage();
                    MailAddress pAddress = null;
                    if (to is not null)
                    {
                        foreach (var toa in to)
                        {
                            // The MailAddress constructor throws on a null or malformed address,
                            // which ends the whole send at this point.
                            pAddress = new MailAddress(toa.address, toa.display);
                            if (pAddress is not null)
                            {
                                message.To.Add(pAddress);
                            }
                        }
                    }
                    if (sTo is not null)
                    {
                        foreach (var toaddress in sTo)
                        {
                            // Blank entries are skipped. Each non-blank entry is parsed on its
                            // own, so one string can carry several addresses.
                            if (string.IsNullOrWhiteSpace(toaddress) == false)
                            {
                                MailAddressCollection smtpTo = new MailAddressCollection();
                                smtpTo.Add(toaddress);
                                if (smtpTo is not null)
                                {
                                    if (smtpTo.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpTo)
                                        {
                                            message.To.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eTo is not null)
                    {
                        foreach (var toa in eTo)
                        {
                            pAddress = new MailAddress(toa.address, toa.display);
                            if (pAddress is not null)
                            {
                                message.To.Add(pAddress);
                            }
                        }
                    }

                    if (cc is not null)
                    {
                        foreach (var cca in cc)
                        {
                            pAddress = new MailAddress(cca.address, cca.display);
                            if (pAddress is not null)
                            {
                                message.CC.Add(pAddress);
                            }
                        }
                    }

                    if (sCc is not null)
                    {
                        foreach (var ccaddress in sCc)
                        {
                            if (string.IsNullOrWhiteSpace(ccaddress) == false)
                            {
                                MailAddressCollection smtpCC = new MailAddressCollection();
                                smtpCC.Add(ccaddress);
                                if (smtpCC is not null)
                                {
                                    if (smtpCC.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpCC)
                                        {
                                            message.CC.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eCc is not null)
                    {
                        foreach (var cca in eCc)
                        {
                            pAddress = new MailAddress(cca.address, cca.display);
                            if (pAddress is not null)
                            {
                                message.CC.Add(pAddress);
                            }
                        }
                    }

                    if (bcc is not null)
                    {
                        foreach (var bcca in bcc)
                        {
                            pAddress = new MailAddress(bcca.address, bcca.display);
                            if (pAddress is not null)
                            {
                                message.Bcc.Add(pAddress);
                            }
                        }
                    }
                    if (sBcc is not null)
                    {
                        foreach (var ccaddress in sBcc)
                        {
                            if (string.IsNullOrWhiteSpace(ccaddress) == false)
                            {
                                MailAddressCollection smtpBcc = new MailAddressCollection();
                                smtpBcc.Add(ccaddress);
                                if (smtpBcc is not null)
                                {
                                    if (smtpBcc.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpBcc)
                                        {
                                            message.Bcc.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eBcc is not null)
                    {
                        foreach (var bcca in eBcc)
                        {
                            pAddress = new MailAddress(bcca.address, bcca.display);
                            if (pAddress is not null)
                            {
                                message.Bcc.Add(pAddress);
                            }
                        }
                    }

                    //Set the sender's address
                    message.From = From;

                    //Add text to the message body
                    var nBody = new StringBuilder(200);
                    // When no To recipient was collected, the mail goes back to the sender, and
                    // the translated no-receiver notice plus a blank line are put before the
                    // caller's body.
                    if (message.To.Count == 0)
                    {
                        message.To.Add(From);
                        nBody.AppendLine(K2Translate.mbNOReceiver());
                        nBody.AppendLine();
                    }
                    nBody.Append(Body);
                    message.Body = nBody.ToString();
                    message.BodyEncoding = Encoding.UTF8;

                    //Specify a subject
                    message.Subject = Subject;
                    message.SubjectEncoding = Encoding.UTF8;
                    // The held attachment objects are added, not copies, so the same ones go out
                    // with every send.
                    if (m_AIMAttachments is not null)
                    {
                        foreach (var attachment in m_AIMAttachments)
                        {
                            message.Attachments.Add(attachment);
                        }
                    }
                    client.Send(message, null);

                    // The summary is the subject, a blank line, the final body including any
                    // notice, a blank line, then "SendAIM - " and the local time in invariant
                    // format.
                    LastMessage = message.Subject + "\r\n\r\n" + message.Body + "\r\n\r\nSendAIM - " + DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    // the attachments stay with this mail, for its next send
                    message.Attachments.Clear();
                    message.Dispose();
                    client.Dispose();
                }
            }
            return LastMessage;
        }
        /// <summary>
        /// Builds the message with the same recipient order and rules as SendAIM, but uses
        /// MailMessage and SmtpClient and awaits the send. An exception from SendMailAsync reaches
        /// the caller through Send.
        /// </summary>
        private async Task<string> SendSMTP(
            MailAddress From,
            string[] sTo, string[] sCc, string[] sBcc,
            IEnumerable<K2eMailAddress> eTo, IEnumerable<K2eMailAddress> eCc, IEnumerable<K2eMailAddress> eBcc,
            string Subject, string Body,
            K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            string LastMessage = "";
            if (smtp is not null)
            {
                var client = smtp.NewSMTP(ServiceLog, Logger);
                if (client is not null)
                {
                    var message = new MailMessage();

                    MailAddress pAddress = null;
                    if (to is not null)
                    {
                        foreach (var toa in to)
                        {
                            pAddress = new MailAddress(toa.address, toa.display);
                            if (pAddress is not null)
                            {
                                message.To.Add(pAddress);
                            }
                        }
                    }
                    if (sTo is not null)
                    {
                        foreach (var toaddress in sTo)
                        {
                            if (string.IsNullOrWhiteSpace(toaddress) == false)
                            {
                                // As in SendAIM, a comma-separated string yields one recipient per
                                // address.
                                MailAddressCollection smtpTo = new MailAddressCollection();
                                smtpTo.Add(toaddress);
                                if (smtpTo is not null)
                                {
                                    if (smtpTo.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpTo)
                                        {
                                            message.To.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eTo is not null)
                    {
                        foreach (var toa in eTo)
                        {
                            pAddress = new MailAddress(toa.address, toa.display);
                            if (pAddress is not null)
                            {
                                message.To.Add(pAddress);
                            }
                        }
                    }

                    if (cc is not null)
                    {
                        foreach (var cca in cc)
                        {
                            pAddress = new MailAddress(cca.address, cca.display);
                            if (pAddress is not null)
                            {
                                message.CC.Add(pAddress);
                            }
                        }
                    }

                    if (sCc is not null)
                    {
                        foreach (var ccaddress in sCc)
                        {
                            if (string.IsNullOrWhiteSpace(ccaddress) == false)
                            {
                                MailAddressCollection smtpCC = new MailAddressCollection();
                                smtpCC.Add(ccaddress);
                                if (smtpCC is not null)
                                {
                                    if (smtpCC.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpCC)
                                        {
                                            message.CC.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eCc is not null)
                    {
                        foreach (var cca in eCc)
                        {
                            pAddress = new MailAddress(cca.address, cca.display);
                            if (pAddress is not null)
                            {
                                message.CC.Add(pAddress);
                            }
                        }
                    }

                    if (bcc is not null)
                    {
                        foreach (var bcca in bcc)
                        {
                            pAddress = new MailAddress(bcca.address, bcca.display);
                            if (pAddress is not null)
                            {
                                message.Bcc.Add(pAddress);
                            }
                        }
                    }
                    if (sBcc is not null)
                    {
                        foreach (var ccaddress in sBcc)
                        {
                            if (string.IsNullOrWhiteSpace(ccaddress) == false)
                            {
                                MailAddressCollection smtpBcc = new MailAddressCollection();
                                smtpBcc.Add(ccaddress);
                                if (smtpBcc is not null)
                                {
                                    if (smtpBcc.Count > 0)
                                    {
                                        foreach (MailAddress mTo in smtpBcc)
                                        {
                                            message.Bcc.Add(mTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eBcc is not null)
                    {
                        foreach (var bcca in eBcc)
                        {
                            pAddress = new MailAddress(bcca.address, bcca.display);
                            if (pAddress is not null)
                            {
                                message.Bcc.Add(pAddress);
                            }
                        }
                    }

                    //Set the sender's address
                    message.From = From;

                    //Add text to the message body
                    var nBody = new StringBuilder(200);
                    // Without any To recipient the mail is sent to the sender, with the translated
                    // notice placed before the body.
                    if (message.To.Count == 0)
                    {
                        message.To.Add(From);
                        nBody.AppendLine(K2Translate.mbNOReceiver());
                        nBody.AppendLine();
                    }
                    nBody.Append(Body);
                    message.Body = nBody.ToString();
                    message.BodyEncoding = Encoding.UTF8;

                    //Specify a subject
                    message.Subject = Subject;
                    message.SubjectEncoding = Encoding.UTF8;
                    if (m_SMTPAttachments is not null)
                    {
                        foreach (var attachment in m_SMTPAttachments)
                        {
                            message.Attachments.Add(attachment);
                        }
                    }
                    // ConfigureAwait(false) lets the rest of this method run on any thread, not
                    // the caller's context.
                    await client.SendMailAsync(message).ConfigureAwait(false);

                    // Same summary format as SendAIM, tagged "SendSMTP - ".
                    LastMessage = message.Subject + "\r\n\r\n" + message.Body + "\r\n\r\nSendSMTP - " + DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    // the attachments stay with this mail, for its next send
                    message.Attachments.Clear();
                    // MailMessage.Dispose also disposes the attachments it holds, so clearing them
                    // first keeps m_SMTPAttachments intact for ClearAttachments or a later send.
                    message.Dispose();
                    client.Dispose();
                }

            }
            return LastMessage;
        }
        public K2eMail() { }
        public K2eMail(K2eMail refeMail)
        {
            // Copies through Merge. Attachments are private and are never merged, so a copy starts
            // with none.
            Merge(refeMail);
        }
        /// <summary>
        /// Overlays the source onto this instance: useaim when set, and from and smtp merged into
        /// the existing objects or copied when those are null. The recipient lists merge by
        /// position. Example: to holding [a] and a source to of [b, c] overwrites a's fields with
        /// b's non-blank values and appends a copy of c.
        /// </summary>
        public void Merge(K2eMail enveMail)
        {
            if (enveMail is not null)
            {
                if (enveMail.useaim is not null)
                    useaim = enveMail.useaim.Value;
                if (enveMail.from is not null)
                {
                    if (from is null)
                        from = new K2eMailAddress(enveMail.from);
                    else
                        from.Merge(enveMail.from);
                }
                if (enveMail.to is not null)
                {
                    if (to is null)
                        to = Enumerable.Empty<K2eMailAddress>();
                    for (int t = 0; t < enveMail.to.Count(); t++)
                        if (t < to.Count())
                            to.ElementAt(t).Merge(enveMail.to.ElementAt(t));
                        else
                            to = to.Append(new K2eMailAddress(enveMail.to.ElementAt(t)));
                }
                if (enveMail.cc is not null)
                {
                    if (cc is null)
                        cc = Enumerable.Empty<K2eMailAddress>();
                    for (int t = 0; t < enveMail.cc.Count(); t++)
                        if (t < cc.Count())
                            cc.ElementAt(t).Merge(enveMail.cc.ElementAt(t));
                        else
                            cc = cc.Append(new K2eMailAddress(enveMail.cc.ElementAt(t)));
                }
                if (enveMail.bcc is not null)
                {
                    if (bcc is null)
                        bcc = Enumerable.Empty<K2eMailAddress>();
                    for (int t = 0; t < enveMail.bcc.Count(); t++)
                        if (t < bcc.Count())
                            bcc.ElementAt(t).Merge(enveMail.bcc.ElementAt(t));
                        else
                            bcc = bcc.Append(new K2eMailAddress(enveMail.bcc.ElementAt(t)));
                }
                if (enveMail.smtp is not null)
                {
                    if (smtp is null)
                        smtp = new K2eMailServer(enveMail.smtp);
                    else
                        smtp.Merge(enveMail.smtp);
                }
            }
        }
    }

    /// <summary>
    /// An email address and an optional display name, turned into a MailAddress at send time.
    /// </summary>
    public class K2eMailAddress
    {
        public string address { get; set; } = null;

        //this name will appear to the recipient
        public string display { get; set; } = null;

        public K2eMailAddress() { }
        public K2eMailAddress(K2eMailAddress refAddress)
        {
            Merge(refAddress);
        }
        /// <summary>
        /// Copies address and display only when they are non-blank in the source, and a null source
        /// changes nothing.
        /// </summary>
        public void Merge(K2eMailAddress envAdress)
        {
            if (envAdress is not null)
            {
                if (string.IsNullOrWhiteSpace(envAdress.address) == false)
                    address = envAdress.address;
                if (string.IsNullOrWhiteSpace(envAdress.display) == false)
                    display = envAdress.display;
            }
        }


    }

    /// <summary>
    /// Server settings used to build either client. NewSMTP reads ssl but not sslmode, and NewAIM
    /// reads sslmode but not ssl.
    /// </summary>
    public class K2eMailServer
    {
        public string host { get; set; } = null;
        public int? port { get; set; } = null;
        public string user { get; set; } = null;
        public string password { get; set; } = null;
        public bool? ssl { get; set; } = null;
        public SslMode? sslmode { get; set; } = null;
        public int? timeout { get; set; } = null;

        /// <summary>
        /// Returns null when host is blank. The client is returned unconnected, and the send path
        /// that asked for it disposes it.
        /// </summary>
        public SmtpClient NewSMTP( K2ServiceLog ServiceLog=null, ILogger Logger = null)
        {
            if(string.IsNullOrWhiteSpace(host) == false)
            {
                // Port defaults to 25 when it is unset.
                SmtpClient rSMTP = new SmtpClient(host, port.HasValue ? port.Value : 25);
                // Credentials are set only when user is non-blank, and the password is run through
                // K2Crypt.DecryptConfigValue at this point.
                if (string.IsNullOrWhiteSpace(user) == false)
                    rSMTP.Credentials = new NetworkCredential(user, K2Crypt.DecryptConfigValue(password, ServiceLog, Logger) );
                rSMTP.EnableSsl = ssl.HasValue ? ssl.Value : false;
                // SmtpClient.Timeout is in milliseconds, so the 100000 default is 100 seconds.
                rSMTP.Timeout = timeout.HasValue ? timeout.Value : 100000;

                return rSMTP;
            }
            return null;
        }


        /// <summary>
        /// Returns null when host is blank. User and password are always assigned, even when blank.
        /// The SSL type defaults to AUTOMATIC when sslmode is unset, and authentication is always
        /// AUTOMATIC.
        /// </summary>
        public MimeMailer NewAIM(K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (string.IsNullOrWhiteSpace(host) == false)
            {
                var rAIM = new MimeMailer(host, port.HasValue ? port.Value : 25);
                rAIM.User = user;
                rAIM.Password = K2Crypt.DecryptConfigValue(password, ServiceLog, Logger);
                rAIM.SslType = sslmode.HasValue ? sslmode.Value : SslMode.AUTOMATIC;
                rAIM.AuthenticationMode = AuthenticationType.AUTOMATIC;
                // The same 100000 default as NewSMTP is used when timeout is unset.
                rAIM.Timeout = timeout.HasValue ? timeout.Value : 100000;

                return rAIM;
            }
            return null;
        }

        public K2eMailServer() { }
        public K2eMailServer(K2eMailServer refServer)
        {
            Merge(refServer);
        }
        /// <summary>
        /// Strings are copied when they are non-blank, and the nullable values when they are set. A
        /// port or timeout of 0 therefore still overrides the current value.
        /// </summary>
        public void Merge(K2eMailServer envServer)
        {
            if (envServer is not null)
            {
                if (string.IsNullOrWhiteSpace(envServer.host) == false)
                    host = envServer.host;
                if (envServer.port is not null)
                    port = envServer.port.Value;
                if (string.IsNullOrWhiteSpace(envServer.user) == false)
                    user = envServer.user;
                if (string.IsNullOrWhiteSpace(envServer.password) == false)
                    password = envServer.password;
                if (envServer.ssl is not null)
                    ssl = envServer.ssl.Value;
                if (envServer.sslmode is not null)
                    sslmode = envServer.sslmode.Value;
                if (envServer.timeout is not null)
                    timeout = envServer.timeout.Value;
            }
        }

    }
}
