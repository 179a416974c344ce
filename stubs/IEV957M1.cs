// Stand-in for the COM class of the USB T57M1 door-card encoder (see README.md): the card on it
// is the file T57M1.card in the working directory.
using stubs;

namespace IEV957M1
{
    public class IEV957M1CLSClass
    {
        private const string CARD = "T57M1.card";

        public int OpenUSB57M1
        {
            get { return 0; }
        }

        public int CloseUSB57M1
        {
            get { return 0; }
        }

        public string ReadCard57M1
        {
            get { return CardFile.Read(CARD); }
        }

        public int EraseCard57M1
        {
            get { return CardFile.Erase(CARD); }
        }

        public int get_WriteCard57M1(string cardData)
        {
            return CardFile.Write(CARD, cardData);
        }

        public int get_Buzzer57M1(int time)
        {
            return 0;
        }
    }
}
