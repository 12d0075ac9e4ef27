/*
 * Carries the sender credentials, recipients, SMTP client and message text for one email;
 * recipient lists and client are left out when it is serialized.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace CommonInterfaces
{
    [Serializable]
    public struct Email
    {
        public ServerCredentials From; //email address (user)
        [NonSerialized]
        public List<MailAddress> To; //email address
        [NonSerialized]
        public List<MailAddress> CC;
        [NonSerialized]
        public SmtpClient Client;
        public string subject;
        public string Body;
        public bool SSL;
        public bool Authentication;
    }
}
