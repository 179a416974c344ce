// Stand-in for the COM class of the USB QRM1 door-card encoder (see README.md): the card on it
// is the file QRM1.card in the working directory.
using stubs;

namespace IEQRM1
{
    public class IEQRM1CLSClass
    {
        private const string CARD = "QRM1.card";

        public int OpenUSBQRM1
        {
            get { return 0; }
        }

        public int CloseUSBQRM1
        {
            get { return 0; }
        }

        public string ReadCardQRM1
        {
            get { return CardFile.Read(CARD); }
        }

        public int EraseCardQRM1
        {
            get { return CardFile.Erase(CARD); }
        }

        public int get_WriteCardQRM1(string cardData)
        {
            return CardFile.Write(CARD, cardData);
        }

        public int get_BuzzerQRM1(int time)
        {
            return 0;
        }
    }
}
