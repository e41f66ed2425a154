// Stand-in for lz-string's C# port (LZStringCSharp.LZString): a working implementation of the
// LZ-based compression to UTF-16 (15 bits per char, each char offset by 32, a trailing space).
using System.Collections.Generic;
using System.Text;

namespace LZStringCSharp
{
    public static class LZString
    {
        const int BitsPerChar = 15;

        public static string CompressToUTF16(string input)
        {
            return Compress(input) + " ";
        }

        public static string DecompressFromUTF16(string compressed)
        {
            if (compressed == null) return "";
            if (compressed == "") return null;
            return Decompress(compressed);
        }

        // Bits are packed BitsPerChar to a char, each char offset by 32.
        class BitWriter
        {
            public readonly StringBuilder Output = new StringBuilder();
            int value, position;

            public void Write(int v, int bits)
            {
                for (int k = 0; k < bits; k++)
                {
                    value = (value << 1) | (v & 1);
                    if (position == BitsPerChar - 1) { position = 0; Output.Append((char)(value + 32)); value = 0; }
                    else position++;
                    v >>= 1;
                }
            }

            public void Flush()
            {
                value <<= BitsPerChar - position;
                Output.Append((char)(value + 32));
            }
        }

        static string Compress(string input)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            HashSet<string> toCreate = new HashSet<string>();
            BitWriter writer = new BitWriter();
            int dictSize = 3, numBits = 2, enlargeIn = 2;
            string w = "";

            void Emit()
            {
                if (toCreate.Contains(w))
                {
                    int code = w[0];
                    if (code < 256) { writer.Write(0, numBits); writer.Write(code, 8); }
                    else { writer.Write(1, numBits); writer.Write(code, 16); }
                    if (--enlargeIn == 0) { enlargeIn = 1 << numBits; numBits++; }
                    toCreate.Remove(w);
                }
                else writer.Write(dictionary[w], numBits);
                if (--enlargeIn == 0) { enlargeIn = 1 << numBits; numBits++; }
            }

            foreach (char ch in input)
            {
                string c = ch.ToString();
                if (!dictionary.ContainsKey(c)) { dictionary[c] = dictSize++; toCreate.Add(c); }
                string wc = w + c;
                if (dictionary.ContainsKey(wc)) w = wc;
                else
                {
                    Emit();
                    dictionary[wc] = dictSize++;
                    w = c;
                }
            }
            if (w != "") Emit();
            writer.Write(2, numBits);
            writer.Flush();
            return writer.Output.ToString();
        }

        static string Decompress(string compressed)
        {
            const int resetValue = 1 << (BitsPerChar - 1);
            int length = compressed.Length;
            int next(int idx) => idx < length ? compressed[idx] - 32 : 0;
            List<string> dictionary = new List<string> { "0", "1", "2" };
            int enlargeIn = 4, numBits = 3;
            int val = next(0), position = resetValue, index = 1;

            int Read(int bits)
            {
                int result = 0;
                for (int power = 1; power != 1 << bits; power <<= 1)
                {
                    int bit = val & position;
                    position >>= 1;
                    if (position == 0) { position = resetValue; val = next(index++); }
                    if (bit > 0) result |= power;
                }
                return result;
            }

            string c;
            switch (Read(2))
            {
                case 0: c = ((char)Read(8)).ToString(); break;
                case 1: c = ((char)Read(16)).ToString(); break;
                default: return "";
            }
            dictionary.Add(c);
            string w = c;
            StringBuilder result = new StringBuilder(c);
            while (true)
            {
                if (index > length) return "";
                int cc = Read(numBits);
                switch (cc)
                {
                    case 0:
                    case 1:
                        dictionary.Add(((char)Read(cc == 0 ? 8 : 16)).ToString());
                        cc = dictionary.Count - 1;
                        enlargeIn--;
                        break;
                    case 2:
                        return result.ToString();
                }
                if (enlargeIn == 0) { enlargeIn = 1 << numBits; numBits++; }
                string entry;
                if (cc < dictionary.Count) entry = dictionary[cc];
                else if (cc == dictionary.Count) entry = w + w[0];
                else return null;
                result.Append(entry);
                dictionary.Add(w + entry[0]);
                enlargeIn--;
                w = entry;
                if (enlargeIn == 0) { enlargeIn = 1 << numBits; numBits++; }
            }
        }
    }
}
