/*
 * Splits a byte array into one Pkt per complete F0..F7 SysEx message, copying each message's bytes
 * into a new array.
 */
using System;
using System.Collections.Generic;
using P3.Pkts;

namespace MidiUtilities.Classes
{
    public sealed class SysExUtils
    {
        /// <summary>
        /// One packet per F0..F7 run; bytes outside such runs are skipped.
        /// </summary>
        public static List<Pkt> SplitBytesIntoPkts(byte[] bytes)
        {
            List<Pkt> result = new List<Pkt>();
            int start = -1;
            for (int i = 0; i < bytes.Length; i++)
            {
                // A new F0 restarts the run, so an unterminated message is dropped: F0 01 F0 02 F7
                // yields only F0 02 F7.
                if (bytes[i] == 0xF0)
                {
                    start = i;
                }
                else if (bytes[i] == 0xF7 && start >= 0)
                {
                    // Both ends are included: F0 at 3 and F7 at 7 give 5 bytes.
                    byte[] msg = new byte[i - start + 1];
                    Array.Copy(bytes, start, msg, 0, msg.Length);
                    result.Add(new Pkt(msg));
                    // Reset so that an F7 with no F0 before it is skipped. Empty input gives an
                    // empty list.
                    start = -1;
                }
            }
            return result;
        }
    }
}
