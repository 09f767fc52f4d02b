/*
 * Replaces the sending step of log4net's mail appender so buffered events go out over an
 * authenticated, encrypted connection. The base class collects events and hands each batch to
 * SendBuffer, which renders them between the layout's header and footer into one message body.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.IO;
using System.Globalization;
using log4net.Core;
using System.Net;

namespace Lornetra.LoggerLib
{
    public class SmtpAppenderEx : log4net.Appender.SmtpAppender
    {

        protected override void SendBuffer(LoggingEvent[] events)
        {
            try
            {
                var strWriter = new StringWriter(CultureInfo.InvariantCulture);

                string layoutText = Layout.Header;
                if (layoutText != null) strWriter.Write(layoutText);

                for (int i = 0; i < events.Length; i++)
                {
                    // Render the event and append the text to the buffer	
                    RenderLoggingEvent(strWriter, events[i]);
                }

                layoutText = Layout.Footer;
                if (layoutText != null) strWriter.Write(layoutText);

                // Host, port and credentials come from the properties set by the configuring code.
                // EnableSsl turns on TLS for the connection.
                using var smtpClient = new SmtpClient(this.SmtpHost, this.Port);
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = new NetworkCredential(this.Username, this.Password);

                string messageBody = strWriter.ToString();

                using MailMessage mailMessage = new MailMessage(this.From, this.To, this.Subject, messageBody);

                smtpClient.Send(mailMessage);

            }
            catch (Exception e)
            {
                // A failed send is reported through log4net's internal error handler, so it never
                // throws back into the code that logged.
                ErrorHandler.Error(
                    "Error occurred while sending e-mail notification from SmtpAppenderEx.",
                    e);
            }
        }

    }
}
