// Stand-in for the hotel server (see README.md): listens on 127.0.0.1 at the client's port, takes
// one client, sends it each line of standard input as it is, and prints each line that the client
// sends; after standard input ends it goes on printing until the client leaves.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using braronix;

namespace server
{
    static class Program
    {
        static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Common.SERVER_PORT_TORDENEX));
            listener.Start();
            Console.Error.WriteLine("listening on 127.0.0.1:" + Common.SERVER_PORT_TORDENEX);
            TcpClient client = listener.AcceptTcpClient();
            listener.Stop();
            NetworkStream stream = client.GetStream();

            Thread printer = new Thread(delegate()
            {
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                try
                {
                    string reply;
                    while ((reply = reader.ReadLine()) != null)
                    {
                        Console.WriteLine(reply);
                    }
                }
                catch (IOException) { } //the client left
            });
            printer.Start();

            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.AutoFlush = true;
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                writer.WriteLine(line);
            }
            printer.Join();
            client.Close();
        }
    }
}
