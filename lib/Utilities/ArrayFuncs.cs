using System;
using System.Collections.Generic;

namespace Utilities
{
    public sealed class ArrayFuncs
    {
        /// <summary>
        /// One line of a text dump: two-digit hex bytes apart by spaces. Words that are not hex
        /// bytes are skipped.
        /// </summary>
        public static byte[] StringAsBytes(string line)
        {
            List<byte> result = new List<byte>();
            foreach (string word in line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                byte b;
                if (word.Length == 2 && byte.TryParse(word, System.Globalization.NumberStyles.HexNumber, null, out b))
                {
                    result.Add(b);
                }
            }
            return result.ToArray();
        }
    }
}
