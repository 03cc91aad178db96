/*
 * Sends an email for the event id given as the first command-line argument. It loads config.xml,
 * builds a defaults object from DefaultEventSettings, then wraps each EventSetting element with
 * those defaults and sends one SMTP mail for each element whose Id matches. Any exception is
 * printed and the process exits with code 1; otherwise it exits with 0.
 */
using System;
using System.Xml;
using System.IO;
using System.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Net;
using System.Net.Mail;

namespace NorveNex
{
    class Program
    {
        static void Main(string[] args)
        {
            try {
                // Running without arguments prints usage and still exits with 0.
                if (args.Length == 0) {
                    Console.WriteLine("Usage: NorveNex.exe EVENTID. Expects file config.xml that defines configuration of events.");
                    Environment.Exit(0);
                }
                string evnt = args[0];
                XmlDocument xDoc = new XmlDocument();
                // The config is looked up beside the executable, not in the current working
                // directory.
                string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = System.IO.Path.Combine(loc, "config.xml");
                xDoc.Load(file);
                // Defaults get no fallback of their own, so their missing attributes end in the
                // built-in values such as port 25; without a defaults section events fall back to
                // those values directly.
                XmlNode defaultNode = xDoc.SelectSingleNode("//Settings/DefaultEventSettings");
                EventSettings defaults = (defaultNode == null) ? null : new EventSettings(defaultNode, null);
                // Every matching element sends its own mail, so duplicate ids send several; no
                // match sends nothing and still exits with 0.
                foreach (XmlNode eventNode in xDoc.SelectNodes("//Settings/EventSettings/EventSetting")) {
                    EventSettings settings = new EventSettings(eventNode, defaults);
                    if (settings.EventId == evnt) {
                        // send out mail!
                        MailMessage mail = new MailMessage();
                        mail.From = new MailAddress(settings.From);
                        // To.Add accepts a comma-separated list of addresses; an empty To throws
                        // and ends the run with exit code 1.
                        mail.To.Add(settings.To);
                        if (!string.IsNullOrEmpty(settings.CC)) {
                            mail.CC.Add(settings.CC);
                        }
                        mail.Subject = settings.Subject;
                        mail.Body = settings.Message;
                        // The body is always sent as HTML, so plain-text line breaks in the
                        // message are not preserved when displayed.
                        mail.IsBodyHtml = true;
                        SmtpClient client = new SmtpClient(settings.SMTPServer, settings.SMTPPort);
                        // Credentials are set only when both username and password are non-empty;
                        // otherwise the client sends without them.
                        if (!string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(settings.Password)) {
                            client.Credentials = new NetworkCredential(settings.Username, settings.Password);
                        }
                        client.EnableSsl = settings.EnableSSL;
                        client.Send(mail);
                    }
                }
                Environment.Exit(0);
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }
        }

    }
}
