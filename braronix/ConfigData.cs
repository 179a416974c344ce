/*
 * Defines the settings that Common persists as transformed JSON: the UI language, a machine
 * identifier and the stored user accounts. Init fills the language and identifier from the current
 * machine. Verify reads the identifier again and compares it with the saved one, so a mismatch
 * shows that the config came from different hardware.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace braronix
{
    [Serializable]
    public struct UserAccount
    {
        public string Area;
        public string UserName;
        public string Password;
        public string Token;
        public bool RememberPassword;
        public bool AutoSignIn;
        public UserAccount(string area, string username, string password, string token, bool rememberpassword, bool autosignin)
        {
            Area = area;
            UserName = username;
            Password = password;
            Token = token;
            RememberPassword = rememberpassword;
            AutoSignIn = autosignin;
        }
    }

    [Serializable]
    public class Config
    {
        public string Language = "";
        public string ComputerFinger = "";
        public List<UserAccount> Users = new List<UserAccount>();

        public void Init()
        {
            // Uses the installed OS UI culture, not the thread's culture, and yields names such as
            // zh-CN that Lang.SetLang can map.
            this.Language = CultureInfo.InstalledUICulture.Name;
            this.ComputerFinger = Common.GetComputerFinger();
        }

        /// <summary>
        /// Queries WMI on every call and logs both values. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        public Boolean Verify()
        {
            string cf = Common.GetComputerFinger();
            Common.LogWrite("verify finger:"+ ComputerFinger + ":" + cf, true);
            if (cf == ComputerFinger)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
