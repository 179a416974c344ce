/*
 * Drives the card-encoder commands through ServerFixture.Run, which gives the info keys raised and
 * the job's result, and reads each report the client sends with NextReport. The card on each
 * encoder is a file named after it, whose first line every write and clear keeps. The tests check
 * success, a missing card file and, for issuing, badly formed card data. Being in the server
 * collection, the class shares that fixture and never runs in parallel with the other classes in
 * it.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    /// <summary>The door-card jobs, run through Process, with each report read back from the server's side.</summary>
    [Collection("server")]
    public class EncoderTests
    {
        private const string MAC = "AA:BB:CC:DD:EE:01";
        /// <summary>
        /// The Bluetooth card file is named after MAC with its colons removed.
        /// </summary>
        private const string BT_CARD = "AABBCCDDEE01.card";
        private readonly ServerFixture _server;

        public EncoderTests(ServerFixture server)
        {
            _server = server;
        }

        private static void put_card(string file)
        {
            // Every write and clear below keeps the first line, 0001; the rest, old, is what
            // reports give back as the old card data.
            File.WriteAllText(file, "0001\nold");
        }

        [Theory]
        [InlineData("issue_rfcard_t57m1", "T57M1.card")]
        [InlineData("issue_rfcard_qrm1", "QRM1.card")]
        public void issue_on_usb_encoder(string cmd, string card)
        {
            JObject args = new JObject { { "cardData", "|T15|room101" }, { "serialNum", "S1" }, { "hotelId", 7 }, { "userRoomId", 12 } };
            bool result;

            put_card(card);
            // Contains, not Equal: a USB issue may raise other info lines besides the success key,
            // unlike the Bluetooth case.
            Assert.Contains("issue_write_success", _server.Run(cmd, args, out result));
            Assert.True(result);
            JObject report = _server.NextReport();
            Assert.Equal("report_issue_rf", (string)report["type"]);
            Assert.Equal("S1", (string)report["serialNum"]);
            Assert.Equal(7, (int)report["hotelId"]);
            Assert.Equal("0001\nold", (string)report["oldCardData"]);
            // The new content is the old first line followed by cardData, which replaces
            // everything after it.
            Assert.Equal("0001\n|T15|room101", (string)report["cardData"]);

            File.Delete(card);
            Assert.Equal(new[] { "issue_error_unknown_card" }, _server.Run(cmd, args, out result));
            Assert.False(result);

            put_card(card);
            // Card data without the leading | is refused even with a card present.
            args["cardData"] = "room101";
            Assert.Equal(new[] { "issue_write_error" }, _server.Run(cmd, args, out result));
            Assert.False(result);
        }

        [Theory]
        [InlineData("t57m1", "T57M1.card")]
        [InlineData("qrm1", "QRM1.card")]
        public void read_and_clear_on_usb_encoder(string encoder, string card)
        {
            JObject args = new JObject { { "webId", "w1" }, { "isCancel", false } };
            bool result;

            put_card(card);
            // A successful read raises no info line; its outcome comes only through the report.
            Assert.Empty(_server.Run("read_rfcard_" + encoder, args, out result));
            Assert.True(result);
            JObject report = _server.NextReport();
            Assert.Equal("report_read_card", (string)report["type"]);
            Assert.Equal("w1", (string)report["webId"]);
            Assert.Equal("0001\nold", (string)report["cardData"]);
            Assert.False((bool)report["error"]);

            Assert.Equal(new[] { "clear_card_success" }, _server.Run("clear_rfcard_" + encoder, new JObject(), out result));
            Assert.True(result);
            // Clearing leaves only the first line, without a trailing newline.
            Assert.Equal("0001", File.ReadAllText(card));

            File.Delete(card);
            Assert.Equal(new[] { "issue_error_unknown_card" }, _server.Run("read_rfcard_" + encoder, args, out result));
            Assert.False(result);
            report = _server.NextReport();
            Assert.True((bool)report["error"]);
            // A failed read still sends a report, flagged as an error with empty card data.
            Assert.Equal("", (string)report["cardData"]);

            Assert.Equal(new[] { "issue_error_unknown_card" }, _server.Run("clear_rfcard_" + encoder, new JObject(), out result));
            Assert.False(result);
        }

        [Fact]
        public void issue_on_bluetooth_encoder()
        {
            JObject args = new JObject { { "mac", MAC }, { "readCommand", "R" }, { "cardData", "|T15|room102" }, { "verifyWriteCmd", "V" },
                { "serialNum", "S2" }, { "hotelId", 7 }, { "userRoomId", 13 } };
            bool result;

            put_card(BT_CARD);
            Assert.Equal(new[] { "issue_write_success" }, _server.Run("issue_bluetooth_card", args, out result));
            Assert.True(result);
            JObject report = _server.NextReport();
            Assert.Equal("report_issue_bluetooth", (string)report["type"]);
            Assert.Equal(MAC, (string)report["mac"]);
            Assert.Equal("0001\nold", (string)report["oldCardData"]);
            Assert.Equal("0001\nV", (string)report["verifyData"]);
            // Both values are the first line followed by V, the verifyWriteCmd, not the
            // |T15|room102 card data.
            Assert.Equal("0001\nV", (string)report["cardData"]);

            File.Delete(BT_CARD);
            // A missing Bluetooth card gives sender_read_error where the USB encoders give
            // issue_error_unknown_card.
            Assert.Equal(new[] { "sender_read_error" }, _server.Run("issue_bluetooth_card", args, out result));
            Assert.False(result);
        }

        [Fact]
        public void read_and_clear_on_bluetooth_encoder()
        {
            JObject args = new JObject { { "webId", "w2" }, { "isCancel", true }, { "mac", MAC }, { "deviceCommand", "R" }, { "verifyReadCmd", "V" } };
            bool result;

            put_card(BT_CARD);
            Assert.Empty(_server.Run("read_btcard", args, out result));
            Assert.True(result);
            JObject report = _server.NextReport();
            Assert.Equal("report_read_card", (string)report["type"]);
            Assert.Equal("0001\nold", (string)report["cardData"]);
            // Here verifyData is the first line followed by verifyReadCmd.
            Assert.Equal("0001\nV", (string)report["verifyData"]);
            Assert.False((bool)report["error"]);

            Assert.Equal(new[] { "clear_card_success" }, _server.Run("clear_btcard", args, out result));
            Assert.True(result);

            File.Delete(BT_CARD);
            Assert.Equal(new[] { "sender_read_error" }, _server.Run("read_btcard", args, out result));
            Assert.False(result);
            report = _server.NextReport();
            Assert.True((bool)report["error"]);
            // On a failed Bluetooth read the report carries no verifyData key at all.
            Assert.Null(report["verifyData"]);

            // Clearing a missing Bluetooth card gives clear_card_error, another key than the USB
            // encoders' issue_error_unknown_card.
            Assert.Equal(new[] { "clear_card_error" }, _server.Run("clear_btcard", args, out result));
            Assert.False(result);
        }
    }
}
