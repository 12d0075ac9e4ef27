using System;
namespace Licensing
{
    /// <summary>
    /// The URIs of the activation website. Its address is the "ActivationWebsite" application
    /// setting.
    /// </summary>
    public static class ActivationAPI
    {
        public static string BaseUri { get; set; } = System.Configuration.ConfigurationManager.AppSettings["ActivationWebsite"] ?? "https://activation.example/activate/";

        /// <summary>
        /// The URI that submits an activation request; code is the hex of the digits of its length.
        /// </summary>
        public static string CreateEafSubmissionUri(string eaf)
        {
            string code = "";
            foreach (char c in eaf.Length.ToString())
                code += String.Format("{0:X}", Convert.ToInt32(c));
            return string.Format("{0}?eaf={1}&code={2}", BaseUri, eaf, code);
        }

        public static string CreateGetActivatedEafUri(bool activated = true)
        {
            return string.Format("{0}?activated={1}", BaseUri, activated.ToString());
        }
    }
}
