/*
 * Accepts one SMTP connection on loopback in a background task, answering DATA with 354 and then
 * 250 after the lone "." line, QUIT with 221, and every other command with 250, while recording
 * each line it receives. After the session ends, the text is made searchable: lines of 16 or more
 * base64 characters are decoded and appended when a base64 transfer encoding is declared, and
 * quoted-printable soft breaks and =XX escapes are undone. Receive waits for that result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Web.Tests
{
    /// <summary>
    /// An SMTP server on 127.0.0.1 that takes one mail and hands its envelope and text, with the
    /// body's transfer encoding undone.
    /// </summary>
    public class SmtpSink : IDisposable
    {
        readonly TcpListener listener;
        readonly System.Threading.Tasks.Task<string> session;

        public SmtpSink(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            // The listener is started before the constructor returns, so the site's connection is
            // not refused.
            listener.Start();
            session = System.Threading.Tasks.Task.Run(() => Session());
        }

        /// <summary>The mail, once the site has sent it.</summary>
        public string Receive()
        {
            // Waits up to 120 seconds and returns null on timeout; an exception in the session
            // surfaces here through Result.
            return session.Wait(120000) ? session.Result : null;
        }

        string Session()
        {
            var mail = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    mail.AppendLine(line);
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != null && line != ".") mail.AppendLine(line);
                        writer.WriteLine("250 ok");
                    }
                    else if (cmd.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
            string text = mail.ToString();
            if (Regex.IsMatch(text, "Content-Transfer-Encoding: base64", RegexOptions.IgnoreCase))
                foreach (Match m in Regex.Matches(text, @"^[A-Za-z0-9+/=]{16,}$", RegexOptions.Multiline))
                    text += Encoding.UTF8.GetString(Convert.FromBase64String(m.Value));
            // Soft line breaks "=\r\n" are dropped, then each =XX escape becomes the character
            // with that byte value, e.g. "=3D" becomes "=".
            text = Regex.Replace(text.Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            return text;
        }

        /// <summary>
        /// Stops the listener so the port is free for the next sink.
        /// </summary>
        public void Dispose() { listener.Stop(); }
    }
}
