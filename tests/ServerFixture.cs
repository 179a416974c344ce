using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using braronix;
using client_tordenex;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The test's own hotel server on 127.0.0.1, which SocketHelp connects to as the program does,
    /// with the language resources loaded as Program.Main loads them.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly TcpClient _client;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public ServerFixture()
        {
            File.Delete(Common.FILE_SQLLITE);
            Lang.SetResource(new ResourceManager("client_tordenex.Lang", typeof(MessageProcess).Assembly));
            Environment.SetEnvironmentVariable("TORDENEX_SERVER_IP", "127.0.0.1");
            _listener = new TcpListener(IPAddress.Loopback, int.Parse(Common.SERVER_PORT_TORDENEX));
            _listener.Start();
            Assert.True(SocketHelp.Instance.Connect());
            _client = _listener.AcceptTcpClient();
            _client.ReceiveTimeout = 10000;
            _reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
            _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false));
            _writer.AutoFlush = true;
        }

        /// <summary>Sends one command line to the client, as the hotel server does.</summary>
        public void Send(JObject msg)
        {
            _writer.WriteLine(msg.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>The next line that the client reported.</summary>
        public JObject NextReport()
        {
            return JObject.Parse(_reader.ReadLine());
        }

        /// <summary>Runs cmd through Process and gives the OnInfo keys that it raised.</summary>
        public List<string> Run(string cmd, JObject args, out bool result)
        {
            List<string> infos = new List<string>();
            ShowInfo_Handler handler = delegate(string info, string msg) { infos.Add(info); };
            MessageProcess.Instance.OnInfo += handler;
            try
            {
                result = MessageProcess.Instance.Process(new JObject { { "cmd", cmd }, { "args", args } });
            }
            finally
            {
                MessageProcess.Instance.OnInfo -= handler;
            }
            return infos;
        }

        public void Dispose()
        {
            _client.Close();
            _listener.Stop();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
