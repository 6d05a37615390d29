// Stands in for Plugin.Messaging (Xam.Plugins.Messaging): the e-mail task and message builder the
// error report uses; sending opens the device's mail composer, which the device shows on its screen.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Plugin.Messaging
{
    public interface IEmailMessage
    {
        List<string> Recipients { get; }
        string Subject { get; }
        string Message { get; }
        bool IsHtml { get; }
    }

    public interface IEmailTask
    {
        /// <summary>
        /// The plugin's email task also offers CanSendEmail and SendEmail overloads that take
        /// address, subject and body strings; this stub has only the message form and never reports
        /// whether mail can be sent.
        /// </summary>
        void SendEmail(IEmailMessage email);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public class EmailMessage : IEmailMessage
    {
        public List<string> Recipients { get; } = new List<string>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsHtml { get; set; }
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            if (!string.IsNullOrWhiteSpace(to)) email.Recipients.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject) { email.Subject = subject; return this; }

        public EmailMessageBuilder BodyAsHtml(string htmlBody) { email.Message = htmlBody; email.IsHtml = true; return this; }

        public IEmailMessage Build() => email;
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new MessagingImplementation();

        class MessagingImplementation : IMessaging
        {
            public IEmailTask EmailMessenger { get; } = new EmailTask();
        }

        class EmailTask : IEmailTask
        {
            /// <summary>Opens the composer with the message; an HTML body is shown as its text.</summary>
            public void SendEmail(IEmailMessage email)
            {
                string body = email.Message ?? "";
                if (email.IsHtml)
                    body = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<[^>]*>", " "), @"\s+", " ")).Trim();
                Android.StandIn.Device.Current.Show("mail", $"to: {string.Join(", ", email.Recipients)} | subject: {email.Subject} | {body}");
            }
        }
    }
}
