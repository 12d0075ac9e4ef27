using System;
using Newtonsoft.Json;
namespace OPCExpert
{
    /// <summary>
    /// Builds the URIs used to submit and query activation forms on the activation web API.
    /// </summary>
    public class ActivationAPIOld 
    {
        /// <summary>
        /// This function creates the hex equivalent of an ASCII string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string StringToHex(string str)
        {
            string hex = "";
            string hello = str;
            foreach (char ch in hello)
            {
                int tmp = Convert.ToInt32(ch);
                // No zero padding, so characters below 0x10 produce a single digit. Code points
                // above 0xFF produce more than two digits. Digit characters always map to two
                // digits, 30 to 39.
                hex += String.Format("{0:X}", tmp);
            }
            return hex;
        }

        #region Submission APIs

        /// <summary>
        /// Creates the URI that submits an activation form.
        /// </summary>
        /// <param name="eaf"></param>
        /// <returns></returns>
        public static string CreateEafSubmissionUri(string eaf)
        {
            string eaf_ = eaf;
            // The check code is the hex of the length's decimal digits, not of the length itself.
            // A 12-character form gives "12", which becomes "3132". A null eaf throws here on
            // Length.
            string code = ActivationAPIOld.StringToHex(eaf.Length.ToString());
            // The eaf is inserted as given, with no URL encoding. Any '&' or '=' in it would
            // change the query.
            string uri = string.Format("https://activation.example/activate/?eaf={0}&code={1}", eaf_, code);
            return uri;
        }

        /// <summary>
        /// Creates the URI that submits an activation form together with an activation code.
        /// </summary>
        /// <param name="eaf"></param>
        /// <param name="activation_code"></param>
        /// <param name="exists"></param>
        /// <param name="overwrite"></param>
        /// <param name="jsonOnly"></param>
        /// <returns></returns>
        public static string CreateActivationCodeSubmissionUri(string eaf, string activation_code, bool exists = false, bool overwrite = false, bool jsonOnly = true)
        {
            // This check runs before the eaf is used, so an empty code fails even when the eaf is
            // valid.
            if (string.IsNullOrEmpty(activation_code))
                throw new Exception("Activation code cannot be empty.");

            string uri;
            uri = CreateEafSubmissionUri(eaf);
            uri = string.Format("{0}&activationcode={1}", uri, activation_code);
            // Flags are appended only when true. bool.ToString writes them as "True", so a false
            // flag is never sent as "False".
            if (exists)
            {
                uri += string.Format("&exists={0}", exists.ToString());
            }
            if (overwrite)
            {
                uri += string.Format("&overwrite={0}", overwrite.ToString());
            }
            // jsonOnly defaults to true, so callers get "&jsonOnly=True" unless they pass false
            // explicitly.
            if (jsonOnly)
            {
                uri += string.Format("&jsonOnly={0}", jsonOnly.ToString());
            }
            return uri;
        }

        /// <summary>
        /// Creates the URI that fetches an activation form by its index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string CreateGetEafByIndexUri(int index = 0)
        {
            return string.Format("https://activation.example/activate/?index={0}", index);
        }

        #endregion Submission APIs


        #region Query APIs

        /// <summary>
        /// Creates the URI that fetches all non-activated forms.
        /// </summary>
        /// <returns></returns>
        public static string CreateGetNonActivatedEafUri()
        {
            // Produces "activated=False", since bool.ToString capitalises the value.
            return CreateGetActivatedEafUri(false);
        }

        /// <summary>
        /// Default is true (Active)
        /// </summary>
        /// <param name="activated"></param>
        /// <returns></returns>
        public static string CreateGetActivatedEafUri(bool activated = true)
        {
            return string.Format("https://activation.example/activate/?activated={0}", activated.ToString());
        }
        #endregion Query APIs

    }
}
