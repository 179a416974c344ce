/*
 * Keeps the one TCP connection to the server. Connect opens it and wraps the stream twice: once in
 * a shared writer, guarded by _write_lock, that Report uses, and once in a reader handed to a
 * background thread. That thread takes one JSON command a line, saving and then processing each
 * through MessageProcess. When the stream ends the thread nulls the writer, so later reports are
 * dropped.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using braronix;

/** 与酒店服务器的连接 */

namespace client_tordenex
{
    class SocketHelp
    {
        private static SocketHelp _instance;
        private StreamWriter _writer;
        private readonly object _write_lock = new object();

        public static SocketHelp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SocketHelp();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Connects to the server named by TORDENEX_SERVER_IP, else Common.SERVER_IP_TORDENEX, and
        /// starts reading its commands, one JSON object a line, on a background thread.
        /// </summary>
        public bool Connect()
        {
            string ip = Environment.GetEnvironmentVariable("TORDENEX_SERVER_IP");
            if (string.IsNullOrEmpty(ip))
            {
                ip = Common.SERVER_IP_TORDENEX;
            }
            TcpClient client;
            try
            {
                // Only SocketException gives false; a port string that doesn't parse throws
                // FormatException to the caller.
                client = new TcpClient(ip, int.Parse(Common.SERVER_PORT_TORDENEX));
            }
            catch (SocketException)
            {
                return false;
            }
            NetworkStream stream = client.GetStream();
            lock (_write_lock)
            {
                // UTF8Encoding(false) writes no byte-order mark, which would otherwise prefix the
                // first JSON line; AutoFlush sends each line at once.
                _writer = new StreamWriter(stream, new UTF8Encoding(false));
                _writer.AutoFlush = true;
            }
            Thread hThread = new Thread(receive);
            hThread.IsBackground = true;
            hThread.Start(new StreamReader(stream, new UTF8Encoding(false)));
            return true;
        }

        //逐行接收指令：先记录，再处理
        private void receive(object data)
        {
            StreamReader reader = (StreamReader)data;
            try
            {
                string line;
                // ReadLine gives null when the server closes the connection, which ends the loop
                // as an IOException does.
                while ((line = reader.ReadLine()) != null)
                {
                    JObject msg = JObject.Parse(line);
                    // Save runs before Process, so the row is logged, and per MessageTests the
                    // window raised, before the job starts; jobs run on this thread, so a long one
                    // holds up later lines.
                    MessageProcess.Instance.Save(msg);
                    MessageProcess.Instance.Process(msg);
                }
            }
            catch (IOException) { }
            lock (_write_lock)
            {
                _writer = null; //连接已断开，不再发送
            }
        }

        /// <summary>
        /// Sends data as one JSON line; while not connected nothing is sent.
        /// </summary>
        public void Report(JObject data)
        {
            // The lock keeps lines from different threads from interleaving and keeps the null
            // check in step with receive clearing the writer.
            lock (_write_lock)
            {
                if (_writer == null)
                {
                    return;
                }
                _writer.WriteLine(data.ToString(Formatting.None));
            }
        }
    }
}
