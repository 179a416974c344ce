/*
 * Checks the command log in the msg table of Common.FILE_SQLLITE, counting rows straight from the
 * file by cmd and status. It also checks a command that travels the whole way: sent by the server
 * fixture, saved and run by the client, and reported back.
 */
using System.Data.SQLite;
using System.IO;
using braronix;
using client_tordenex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    /// <summary>The command log in message.sqlite, and commands that arrive on the connection.</summary>
    [Collection("server")]
    public class MessageTests
    {
        private readonly ServerFixture _server;

        public MessageTests(ServerFixture server)
        {
            _server = server;
        }

        private static long count(string cmd, int status)
        {
            // A fresh connection per call reads the file as MessageProcess left it; the parameters
            // keep cmd and status out of the SQL text.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Common.FILE_SQLLITE + ";Version=3;"))
            {
                conn.Open();
                SQLiteCommand command = new SQLiteCommand("select count(*) from msg where cmd=@cmd and status=@status", conn);
                command.Parameters.AddWithValue("@cmd", cmd);
                command.Parameters.AddWithValue("@status", status);
                return (long)command.ExecuteScalar();
            }
        }

        [Fact]
        public void save_logs_pending_rows_and_clear_closes_them()
        {
            int shakes = 0;
            // The handler counts OnShake raises and is removed in finally so it doesn't stay on
            // the shared singleton for later tests.
            ShakePrintPreview_Handler handler = delegate { shakes++; };
            MessageProcess.Instance.OnShake += handler;
            try
            {
                MessageProcess.Instance.Save(new JObject { { "cmd", "save_shown" }, { "args", new JObject() } });
                Assert.Equal(1, shakes);
                // Save raises OnShake unless args.preview is false, yet logs the row either way.
                MessageProcess.Instance.Save(new JObject { { "cmd", "save_silent" }, { "args", new JObject { { "preview", false } } } });
                Assert.Equal(1, shakes);
            }
            finally
            {
                MessageProcess.Instance.OnShake -= handler;
            }
            Assert.Equal(1, count("save_shown", 0));
            Assert.Equal(1, count("save_silent", 0));

            // Clear moves pending rows, status 0, to status 3 rather than deleting them.
            MessageProcess.Instance.Clear();
            Assert.Equal(0, count("save_shown", 0));
            Assert.Equal(1, count("save_shown", 3));
        }

        [Fact]
        public void command_from_the_server_is_saved_run_and_reported()
        {
            File.WriteAllText("T57M1.card", "0002\nguest");
            // Rows from earlier tests stay in the file, so the count is taken before and exactly
            // one new row is expected.
            long before = count("read_rfcard_t57m1", 0);

            _server.Send(new JObject { { "cmd", "read_rfcard_t57m1" }, { "args", new JObject { { "webId", "w9" }, { "isCancel", false } } } });
            JObject report = _server.NextReport();

            Assert.Equal("report_read_card", (string)report["type"]);
            Assert.Equal("w9", (string)report["webId"]);
            Assert.Equal("0002\nguest", (string)report["cardData"]);
            // Counting after the report works because receive saves the command before processing
            // it.
            Assert.Equal(before + 1, count("read_rfcard_t57m1", 0));
        }

        [Fact]
        public void unknown_command_returns_false()
        {
            bool result;
            // An unknown command raises no info line and gives false.
            Assert.Empty(_server.Run("format_disk", new JObject(), out result));
            Assert.False(result);
        }
    }
}
