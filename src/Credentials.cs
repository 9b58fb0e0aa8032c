/*
 * Keeps the signed-in user's credentials and session state in static members, talks to the
 * server's login and register endpoints, and stores the name, email and encrypted password under
 * the current user's registry hive. Login and Register post the username and password with a
 * device ID built from processor and baseboard data read through WMI, and record the outcome in
 * loggedIn and Response. CheckRegistry creates the SOFTWARE\PELLEVEL key if it is missing and
 * reports whether a username is stored there, while ReadFromRegistry and WriteToRegistry only open
 * that key. Passwords pass through EncryptString on the way in and DecryptString on the way out.
 */
namespace pellevel
{
    using System;
    using System.Management;
    using System.Text;
    using Microsoft.Win32;
    using System.Windows;
    using System.Windows.Controls;
    using System.Net;
    using System.Collections.Specialized;
    using System.Security.Cryptography;

    public static class Credentials
    {
        
        /// <summary>
        /// Set by Login and Register; true only after a Login reply longer than 12 characters or a
        /// Register reply of exactly "Success".
        /// </summary>
        public static bool loggedIn;
        public static string username { get; set; }
        public static string password { get; set; }
        public static string email { get; set; }
        public static string ssid { get; set; }
        public static string phone { get; set; }
        public static bool mail;

        /// <summary>
        /// Written only by Login on success, as the whole raw reply; User.GetUser sends it back as
        /// the "token" field.
        /// </summary>
        public static string _token;
        public static bool CheckInputs;
        public static string Response;

        /// <summary>
        /// Returns 1 on success, -1 when the reply is "First Login!\n" or "ssid", and 0 for every
        /// other reply.
        /// </summary>
        public static int Login()
        {
            var client = new WebClient();
            var url = Misc.host + "/non-wordpress/App/credentials/Login.php";
            // The fields go in the form body alone, so the password stays out of the URL.
            var values = new NameValueCollection();
            values.Add("loginUser", username);
            values.Add("loginPass", password);
            values.Add("ssid", DeviceID());
            values.Add("version", "2");
            if (mail == true)
            {
                values.Add("mail", "1");
            }
            else
            {
                values.Add("mail", "0");
            }
            var data = client.UploadValues(url, "POST", values);
            Response = Encoding.UTF8.GetString(data);

            // Matches exact strings, with and without one trailing newline; a reply with other
            // whitespace falls through to the length test below.
            if (Response == "First Login Failed" || Response == "Login Failed" || Response == "First Login Failed\n" || Response == "Login Failed\n")
            {
                loggedIn = false;
                return 0;
            }
            if (Response == "First Login!\n")
            {
                loggedIn = false;
                return -1;
            }
            if (Response == "Version!")
            {
                loggedIn = false;
                return 0;
            }
            if (Response == "ssid")
            {
                loggedIn = false;
                return -1;
            }
            if (Response == "" || Response == null)
            {
                loggedIn = false;
                return 0;
            }
            // Any reply not matched above that is longer than 12 characters is taken as the token,
            // so a 32-character string sets _token and returns 1, while "OK" returns 0.
            if (Response.Length > 12)
            {
                _token = Response;
                loggedIn = true;
                return 1;
            }
            else
            {
                loggedIn = false;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 and sets loggedIn only when the reply is exactly "Success"; any other text,
        /// "Success\n" included, gives 0 and leaves loggedIn as it was. No token is stored here.
        /// </summary>
        public static int Register()
        {
            var client = new WebClient();
            var url = Misc.host + "/non-wordpress/App/credentials/Register2.php";
            var values = new NameValueCollection();
            values.Add("loginUser", username);
            values.Add("loginPass", password);
            values.Add("loginEmail", email);
            values.Add("ssid", DeviceID());
            var data = client.UploadValues(url, "POST", values);
            Response = Encoding.UTF8.GetString(data);
            if(Response == "Success")
            {
                loggedIn = true;
                return 1;
            }
            return 0;
        }

        public static void WriteToRegistry()
        {

            // OpenSubKey does not create the key, so it has to exist already, as it does after
            // CheckRegistry, which calls CreateSubKey.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELLEVEL",true);
            key.SetValue("USERNAME", username);
            if(email != null)
            {
                key.SetValue("EMAIL", email);
            }
            else
            {
                key.SetValue("EMAIL", "");
            }
            // Encrypted for this Windows user and reversed by DecryptString.
            key.SetValue("PASSWORD", EncryptString(password));
        }

        public static void ReadFromRegistry()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELLEVEL");
            username = (string)key.GetValue("USERNAME");
            email = (string)key.GetValue("EMAIL");
            password = DecryptString((string)key.GetValue("PASSWORD"));
        }

        public static bool CheckRegistry()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PELLEVEL",true);
            if (key.GetValue("USERNAME") == null) { return false; }
            return true;
        }


        /// <summary>
        /// Concatenates the processor ID with the baseboard serial; with several processors or
        /// boards only the last one enumerated counts, and a null serial adds nothing to the
        /// result.
        /// </summary>
        public static string DeviceID()
        {
            ManagementObjectSearcher mbs = new ManagementObjectSearcher("Select * From Win32_processor");
            ManagementObjectCollection moc = mbs.Get();
            string id = "";
            foreach (ManagementObject mo in moc)
            {
                id = mo["ProcessorID"].ToString();
            }
             ManagementObjectSearcher mmos = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection m = mmos.Get();
            String serial = "";
            foreach (ManagementObject mo in m)
            {
                serial = (String)mo["SerialNumber"];
            }

            return id  + System.Convert.ToString(serial);
        }

        /// <summary>
        /// Malformed Base64 yields "" instead of an exception. A null input is not caught. A value
        /// that was stored as plain Base64 of ASCII bytes, as earlier versions did, is read as such.
        /// </summary>
        private static string DecryptString(string encrString)
        {
            try
            {
                byte[] b = System.Convert.FromBase64String(encrString);
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(b, null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return "";
            }
            catch (CryptographicException)
            {
                return System.Text.ASCIIEncoding.ASCII.GetString(System.Convert.FromBase64String(encrString));
            }
        } //end function DecryptString

        private static string EncryptString(string plainText)
        {
            // No extra entropy is passed, so DecryptString needs none either; Base64 turns the
            // protected bytes into text for a registry string value. A null plainText makes
            // GetBytes throw.
            byte[] b = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return System.Convert.ToBase64String(b);
        } //end function EncryptString
    }
}
