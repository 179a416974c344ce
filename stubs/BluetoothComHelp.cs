// Stand-in for the Bluetooth link to a door-card encoder (see README.md): the encoder is named by
// its MAC, and the card on it is the file of that MAC without ':' followed by .card in the
// working directory. The status 1 is "Timeout or exception", given when there is no card.
using stubs;

namespace client_tordenex
{
    public class BluetoothComHelp
    {
        private static BluetoothComHelp _instance;
        private string _card;

        public static BluetoothComHelp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BluetoothComHelp();
                }
                return _instance;
            }
        }

        public bool Connect(string mac)
        {
            _card = mac.Replace(":", "") + ".card";
            return true;
        }

        /// <summary>Puts the card's text in data: 0, or 1 when there is no card.</summary>
        public int GetCardString(string command, ref string data)
        {
            data = CardFile.Read(_card);
            return data == "" ? 1 : 0;
        }

        /// <summary>Writes command onto the card and puts its new text in data: 0, or 1 when there is no card.</summary>
        public int SendCardString(string command, ref string data)
        {
            int status = CardFile.Write(_card, command);
            data = CardFile.Read(_card);
            return status;
        }
    }
}
