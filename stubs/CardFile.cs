// Stand-in for the card on a door-card encoder (see README.md): the card is a text file in the
// working directory, and no file means no card. The first line is the card's number and never
// changes; what follows it is the data that a write replaces and an erase removes.
using System.IO;

namespace stubs
{
    static class CardFile
    {
        /// <summary>The card's whole text, or "" when there is no card.</summary>
        public static string Read(string name)
        {
            return File.Exists(name) ? File.ReadAllText(name) : "";
        }

        /// <summary>Replaces what follows the first line with data: 0, or 1 when there is no card.</summary>
        public static int Write(string name, string data)
        {
            if (!File.Exists(name))
            {
                return 1;
            }
            File.WriteAllText(name, number(name) + "\n" + data);
            return 0;
        }

        /// <summary>Removes what follows the first line: 0, or 1 when there is no card.</summary>
        public static int Erase(string name)
        {
            if (!File.Exists(name))
            {
                return 1;
            }
            File.WriteAllText(name, number(name));
            return 0;
        }

        private static string number(string name)
        {
            using (StreamReader reader = new StreamReader(name))
            {
                return reader.ReadLine() ?? "";
            }
        }
    }
}
