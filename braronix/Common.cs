/*
 * Holds shared constants and static helpers for the client. A Config object is serialized to JSON,
 * passed through a single-byte XOR and written to a file; loading reverses those steps and returns
 * null when the file is missing or unreadable. A machine identifier is read through WMI, and
 * diagnostic lines go to a log file that uses the same byte transform. Other helpers fetch a JSON
 * object with an HTTP GET and show a localized message through Lang, which needs its resource
 * manager set before it returns text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Management;
using System.Windows.Forms;

namespace braronix
{
    public class Common
    {
        /// <summary>
        /// These file names are relative, so they resolve against the process's current working
        /// directory, not the executable's folder.
        /// </summary>
        public const string FILE_CONFIG = "config.dat";

        public const string FILE_SQLLITE = "message.sqlite";
        public const string FILE_LOG = "log.dat";
        public const string FILE_LOG_TXT = "log.txt";

        public const string VERSION_QRMASTER = "1.0.2.5";
        public const string VERSION_TORDENEX = "1.0.1.6";
        public const string VERSION_AGENT = "1.0.1.4";

        public const string SERVER_PORT_QRMASTER = "9900";
        public const string SERVER_PORT_TORDENEX = "9911";
        public const string SERVER_PORT_AGENT = "9922";

        public const string SERVER_IP_QRMASTER = "203.0.113.10";
        public const string SERVER_IP_TORDENEX = "203.0.113.20";
        public const string SERVER_IP_AGENT = "203.0.113.10";

        public const string HOST_QRMASTER = "http://qrmaster-host.example/";
        public const string HOST_TORDENEX = "http://www.partner-cloud.example/";
        public const string HOST_AGENT = "http://qrmaster-host.example/";

        /// <summary>
        /// Returns null both when the file is missing and when reading, transforming or parsing
        /// throws, so callers cannot tell these cases apart and must handle null.
        /// </summary>
        public static Config LoadConfig()
        {
            if (!File.Exists(FILE_CONFIG))
            {
                return null;
            }
            Config config = null;
            try
            {
                byte[] binary = File.ReadAllBytes(FILE_CONFIG);
                // This must run before parsing, because the file holds the transformed bytes that
                // SaveConfig wrote, not readable JSON.
                binary = DecryptBytes(binary);
                config = JsonConvert.DeserializeObject<Config>(Encoding.UTF8.GetString(binary));
            }
            catch { }
            return config;
        }

        public static void SaveConfig(Config conf)
        {
            byte[] v_bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(conf));
            //对保存的数据进行加密
            v_bytes = EncryptBytes(v_bytes);
            // FileMode.Create truncates an existing file, so each save fully replaces the previous
            // config. Unlike LoadConfig, nothing here catches exceptions, so an I/O failure
            // reaches the caller.
            System.IO.FileStream v_fs = new System.IO.FileStream(FILE_CONFIG,
                System.IO.FileMode.Create);
            v_fs.Write(v_bytes, 0, v_bytes.Length);
            v_fs.Close();
        }

        //加密方法
        public static byte[] EncryptBytes(byte[] encrypt_bytes)
        {

            // XOR with a fixed byte is its own inverse, so DecryptBytes restores the input
            // exactly. For example, 65 ^ 74 = 11, and 11 ^ 74 = 65. The output always has the
            // input's length, and an empty array gives an empty array.
            int keycode = 74;
            byte[] en_bytes = new byte[encrypt_bytes.Length];
            for (int i = 0; i < encrypt_bytes.Length; i++)
            {
                en_bytes[i] = (byte)(encrypt_bytes[i] ^ keycode);
            }
            return en_bytes;
        }

        //解密方法
        public static byte[] DecryptBytes(byte[] decrypt_bytes)
        {
            // This value must match the one in EncryptBytes, or saved configs and logs will no
            // longer read back.
            int keycode = 74;
            byte[] de_bytes = new byte[decrypt_bytes.Length];
            for (int i = 0; i < decrypt_bytes.Length; i++)
            {
                de_bytes[i] = (byte)(decrypt_bytes[i] ^ keycode);
            }
            return de_bytes;
        }

        /// <summary>
        /// Only the first processor that WMI returns is used. If the query fails or the property is
        /// null, the id becomes an empty string. The returned value is built from the processor id
        /// alone, and the disk signature read afterwards only goes to the log.
        /// </summary>
        public static string GetComputerFinger()
        {
            string result = null;
            string cpuInfo = null;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            catch
            {
                cpuInfo = "";
            }
            // Appending to a null string yields the id itself, or an empty string after a failure,
            // so the method never returns null.
            result += cpuInfo;
            LogWrite("CpuId:" + cpuInfo, true);

            String HardDiskInfo = null;
            try
            {
                var searcher = new ManagementObjectSearcher();
                searcher.Query = new SelectQuery("Win32_DiskDrive", "", new[] { "PNPDeviceID", "Signature" });
                ManagementObjectCollection queryCollection = searcher.Get();
                var disks = queryCollection.GetEnumerator();
                // If the disk query or the property read throws for any reason, the catch below
                // records an empty signature instead.
                disks.MoveNext();
                var disk = disks.Current;
                HardDiskInfo = disk.Properties["signature"].Value.ToString().Trim();
            }
            catch
            {
                HardDiskInfo = "";
            }
            LogWrite("HardDiskId:"+ HardDiskInfo, true);

            return result;
        }

        /// <summary>
        /// The box shows an empty message when Lang has no resource manager yet, because GetString
        /// then returns an empty string.
        /// </summary>
        public static void Alert(string info_key)
        {
            MessageBox.Show(Lang.GetString(info_key));
        }

        /// <summary>
        /// Returns null on any failure, including a network error, a non-success status
        /// (GetResponse throws WebException for these) or a body that is not a JSON object. Setting
        /// Proxy to null skips the system proxy, and setting KeepAlive to false closes the
        /// connection after each call.
        /// </summary>
        public static JObject GetJson(string url)
        {
            HttpWebResponse resp = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Proxy = null;
                req.KeepAlive = false;
                req.Method = "GET";
                req.ContentType = "application/json; charset=UTF-8";
                req.AutomaticDecompression = DecompressionMethods.GZip;
                req.UserAgent = "BraronixClient";
                resp = (HttpWebResponse)req.GetResponse();
                Stream resp_stream = resp.GetResponseStream();
                StreamReader resp_stream_reader = new StreamReader(resp_stream, Encoding.UTF8);
                string result = resp_stream_reader.ReadToEnd();
                resp_stream_reader.Close();
                resp_stream.Close();
                if (resp != null)
                {
                    resp.Close();
                }
                if (req != null)
                {
                    req.Abort();
                }
                // The streams are already closed at this point. If the body is a JSON array or
                // scalar, the cast throws and the catch returns null.
                return (JObject)JsonConvert.DeserializeObject(result);
            }
            catch
            {
                if (resp != null)
                {
                    resp.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Prepends a timestamp line and appends CRLF. The entry goes to the transformed log, or to
        /// the plain text log when encrypt is false. Errors are swallowed, so logging never throws
        /// to its caller.
        /// </summary>
        public static void LogWrite(string info, bool encrypt = true)
        {
            FileStream foutput = null;
            try
            {
                info = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + info + "\r\n";
                byte[] data = Encoding.UTF8.GetBytes(info);
                if (encrypt)
                {
                    data = EncryptBytes(data);
                    foutput = new FileStream(FILE_LOG, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    foutput = new FileStream(FILE_LOG_TXT, FileMode.Append, FileAccess.Write);
                }
                // Entries are appended without length headers. Because the transform works byte by
                // byte, the whole log file can be restored in one pass with DecryptBytes.
                foutput.Write(data, 0, data.Length);
            }
            catch { }
            finally
            {
                if (foutput != null)
                {
                    foutput.Close();
                }
            }
        }
    }
}
