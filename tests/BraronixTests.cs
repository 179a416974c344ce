/*
 * Checks the shared braronix library against real files and the network. The saved config and log
 * must hide their text yet read back whole, and Verify must tie a config to this computer. SetLang
 * must map cultures with an en-US fallback, and GetJson must give null or the parsed object.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using braronix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    /// <summary>The shared library: the encoded config and log, the language mapping and the JSON fetch.</summary>
    public class BraronixTests
    {
        [Fact]
        public void config_is_saved_encoded_and_loaded_back()
        {
            Config config = new Config();
            config.Language = "ja-JP";
            config.ComputerFinger = "finger";
            config.Users.Add(new UserAccount("area", "user", "secret", "token", true, false));
            Common.SaveConfig(config);

            // The password must not appear in the saved file, yet comes back intact through
            // LoadConfig.
            Assert.DoesNotContain("secret", File.ReadAllText(Common.FILE_CONFIG));
            Config loaded = Common.LoadConfig();
            Assert.Equal("ja-JP", loaded.Language);
            Assert.Equal("finger", loaded.ComputerFinger);
            Assert.Equal("secret", loaded.Users[0].Password);
            Assert.True(loaded.Users[0].RememberPassword);

            // Unparseable content gives null rather than an exception, the case Program.Main
            // answers with a new config.
            File.WriteAllText(Common.FILE_CONFIG, "{broken");
            Assert.Null(Common.LoadConfig());
        }

        [Fact]
        public void verify_compares_the_computer_finger()
        {
            Config config = new Config();
            config.ComputerFinger = Common.GetComputerFinger();
            Assert.True(config.Verify());
            // Any finger other than this machine's fails, so a config copied from another computer
            // is replaced at startup.
            config.ComputerFinger = "another computer";
            Assert.False(config.Verify());
        }

        [Fact]
        public void log_goes_encoded_to_log_dat_and_plain_to_log_txt()
        {
            // Both files are deleted first so the assertions see only this test's lines; LogWrite
            // encodes into FILE_LOG by default and writes plain text to FILE_LOG_TXT when passed
            // false.
            File.Delete(Common.FILE_LOG);
            File.Delete(Common.FILE_LOG_TXT);
            Common.LogWrite("encoded line");
            Common.LogWrite("plain line", false);

            byte[] encoded = File.ReadAllBytes(Common.FILE_LOG);
            Assert.DoesNotContain("encoded line", Encoding.UTF8.GetString(encoded));
            Assert.Contains("encoded line", Encoding.UTF8.GetString(Common.DecryptBytes(encoded)));
            Assert.Contains("plain line", File.ReadAllText(Common.FILE_LOG_TXT));
        }

        [Theory]
        [InlineData("zh-CN", "zh-CHS")]
        [InlineData("zh-HK", "zh-TW")]
        [InlineData("ja-JP", "ja-JP")]
        [InlineData("fr-FR", "en-US")]
        [InlineData(null, "en-US")]
        public void set_lang_maps_the_culture(string lang, string expected)
        {
            Lang.SetLang(lang);
            // The expected name goes through CultureInfo so it is normalised the same way as the
            // current UI culture's.
            Assert.Equal(new System.Globalization.CultureInfo(expected).Name, Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void get_json_fetches_an_object_or_null()
        {
            // Binding port 0 lets the system choose a free port; stopping the probe leaves nothing
            // listening there, so the first GetJson meets a refused connection.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/data/";

            Assert.Null(Common.GetJson(url));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                // The thread answers exactly one request, the GetJson below, and Join waits for it
                // before the assertion.
                Thread answer = new Thread(delegate()
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("{\"room\":\"101\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                answer.Start();
                JObject json = Common.GetJson(url);
                answer.Join();
                Assert.Equal("101", (string)json["room"]);
            }
            finally
            {
                // Closing in finally frees the prefix even when an assertion fails.
                listener.Close();
            }
        }
    }
}
