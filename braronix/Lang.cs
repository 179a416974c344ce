/*
 * Sets the UI culture of the current thread and looks up localized resources through a shared
 * ResourceManager. That manager must be supplied with SetResource before any lookup returns
 * content.
 */
using System.Text;
using System.Resources;
using System.Globalization;
using System.Threading;

namespace braronix
{
    public class Lang
    {
        private static ResourceManager _resource_manager;

        /// <summary>
        /// Folds several Chinese culture names into the two forms used here. For example, zh-HK
        /// becomes zh-TW, and any unlisted name, such as ja or fr-FR, falls back to en-US. Only the
        /// calling thread's UI culture changes.
        /// </summary>
        public static void SetLang(string lang)
        {
            switch (lang)
            {
                case "zh-CN":
                case "zh-CHS":
                    lang = "zh-CHS";
                    break;
                case "zh-HK":
                case "zh-TW":
                case "zh-CHT":
                    lang = "zh-TW";
                    break;
                case "ja-JP":
                    lang = "ja-JP";
                    break;
                default:
                    lang = "en-US";
                    break;
            }

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
        }

        public static void SetResource(ResourceManager rm)
        {
            _resource_manager = rm;
        }

        /// <summary>
        /// ResourceManager.GetString uses the current thread's UI culture, so calling SetLang on
        /// that thread decides which language is returned.
        /// </summary>
        public static string GetString(string key)
        {
            if (_resource_manager == null)
            {
                return string.Empty;
            }
            return _resource_manager.GetString(key);
        }

        public static object GetObject(string key)
        {
            if (_resource_manager == null)
            {
                // Returns an empty string rather than null when no manager is set, so callers
                // receive a string object here and must check its type.
                return string.Empty;
            }
            return _resource_manager.GetObject(key);
        }
    }
}
