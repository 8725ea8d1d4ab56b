/*
 * Converts a received V3 packet list into V4 bank packets. The constructor picks out the first
 * BankFTS, V3Config, PartsPlaylist and Pattern packets and runs Upgrade at once, so PacketSequence
 * is already filled when construction returns. Upgrade does any work only when IsConvertable
 * holds. It then builds one V4 Bank per logical bank from the BankFTS and config bytes, one part
 * per matching PartsPlaylist packet, and one Bar per bar whose Pattern packet is found. Tracks
 * whose found patterns all hold the default values get no bars, and unconvertible input leaves
 * PacketSequence empty.
 */
using System;
using System.Collections.Generic;
using P3;
using P3.Pkts;
using P3.V4;

namespace P3Tools2.Classes
{
    class V3ToV4
    {
        /// <summary>
        /// These describe the physical layout: 3 physical banks of 8 tracks, with pattern numbers
        /// 0..15. A config bank mode of 6 or 12 shares each physical bank's patterns among 2 or 4
        /// logical banks, as the pattern number mapping in Upgrade shows.
        /// </summary>
        private const Int32 NUM_OF_PHYSICAL_PATTERNS = 16;
        private const Int32 NUM_OF_PHYSICAL_TRACKS = 8;
        private const Int32 NUM_OF_PHYSICAL_BANKS = 3;
        private const Int32 MAX_NUM_OF_LOGICAL_BANKS = 12;
        private const Int32 NUM_OF_PARTANDPLAYLISTSPERBANK = 8;
        private const Int32 NUM_OF_PARTANDPLAYLISTS = 96;

        /// <summary>
        /// Byte offsets into the V3Config packet's Data. TRACK_MIDI_CHANNELS holds 8 bytes per
        /// logical bank, so 7 + 12 * 8 ends exactly at PGM_MIDI_CHANNELS, which holds one byte per
        /// bank (103..114).
        /// </summary>
        private const Int32 DLOSCFG_BANK_MODE = 0;
        private const Int32 DLOSCFG_USER_CONFIG1 = 1;
        private const Int32 DLOSCFG_USER_CONFIG2 = 2;
        private const Int32 DLOSCFG_MIDI_CLOCK = 3;
        private const Int32 DLOSCFG_MIDI_THRU_CHNL = 4;
        private const Int32 DLOSCFG_RECORD_MODE_OPTIONS = 5;
        private const Int32 DLOSCFG_ARP_MODE_OPTIONS = 6;
        private const Int32 DLOSCFG_TRACK_MIDI_CHANNELS = 7;
        private const Int32 DLOSCFG_PGM_MIDI_CHANNELS = 103;
        private const Int32 DLOSCFG_SAFE_STOP_STATUS = 115;
        private const Int32 DLOSCFG_BASE_NOTE_AND_RANGE = 116;
        private const Int32 DLOSCFG_BASE_NOTE_1 = 116;
        private const Int32 DLOSCFG_NOTE_RANGE_1 = 117;
        private const Int32 DLOSCFG_BASE_NOTE_2 = 118;
        private const Int32 DLOSCFG_NOTE_RANGE_2 = 119;
        private const Int32 DLOSCFG_BASE_NOTE_3 = 120;
        private const Int32 DLOSCFG_NOTE_RANGE_3 = 121;
        private const Int32 DLOSCFG_BASE_NOTE_4 = 122;
        private const Int32 DLOSCFG_NOTE_RANGE_4 = 123;
        private const Int32 DLOSCFG_BASE_NOTE_5 = 124;
        private const Int32 DLOSCFG_NOTE_RANGE_5 = 125;
        private const Int32 DLOSCFG_BASE_NOTE_6 = 126;
        private const Int32 DLOSCFG_NOTE_RANGE_6 = 127;
        private const Int32 DLOSCFG_BASE_NOTE_7 = 128;
        private const Int32 DLOSCFG_NOTE_RANGE_7 = 129;
        private const Int32 DLOSCFG_BASE_NOTE_8 = 130;
        private const Int32 DLOSCFG_NOTE_RANGE_8 = 131;
        private const Int32 DLOSCFG_RANDOMIZER_NOTE_BASE = 132;
        private const Int32 DLOSCFG_RANDOMIZER_NOTE_RANGE = 133;
        private const Int32 DLOSCFG_RANDOMIZER_CTRL_BASE = 134;
        private const Int32 DLOSCFG_RANDOMIZER_CTRL_RANGE = 135;
        private const Int32 DLOSCFG_MIDI_RECORD_CHNL = 136;
        private const Int32 DLOSCFG_MISC1 = 137;
        private const Int32 DLOSCFG_UNUSED2 = 138;
        private const Int32 DLOSCFG_MEMORY_OS_VERSION = 139;

        /// <summary>
        /// Output V4 packets, appended bank after bank by Upgrade.
        /// </summary>
        private List<Pkt> _PacketSequence = new List<Pkt>();

        /// <summary>
        /// First packet of each V3 type in the input, or null if there is none; IsV3 and
        /// IsConvertable are computed from these.
        /// </summary>
        private Pkt _V3BankFTS;
        private Pkt _V3Config;
        private Pkt _V3PartsPlaylist;
        private Pkt _V3Pattern;

        private List<Pkt> _V3PacketSequence;

        public V3ToV4(List<Pkt> v3PacketSequence)
        {
            _V3PacketSequence = v3PacketSequence;
            // List.Find returns the first match, or null when no packet of that type exists.
            _V3BankFTS = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.BankFTS; });
            _V3Config = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.V3Config; });
            _V3PartsPlaylist = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.PartsPlaylist; });
            _V3Pattern = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.Pattern; });
            Upgrade();
        }

        ~V3ToV4()
        {
            // The lists are the caller's too, so they are let go, not emptied.
            _V3PacketSequence = null;

            _PacketSequence = null;

            _V3Config = null;
            _V3BankFTS = null;
            _V3PartsPlaylist = null;
            _V3Pattern = null;
        }

        public List<Pkt> PacketSequence
        {
            get { return _PacketSequence; }
        }
        public Boolean IsV3
        {
            // True if any of the four V3 packet types was found, even when the set cannot be
            // converted.
            get { return _V3BankFTS != null || _V3Config != null || _V3PartsPlaylist != null || _V3Pattern != null; }
        }
        public Boolean IsConvertable
        {
            get
            {
                Boolean isConvertable = false;
                try
                {
                    // Both BankFTS and config must be present and validated, and the memory OS
                    // version byte must be 1, 2 or 3.
                    if (_V3BankFTS != null &&
                        _V3Config != null &&
                        _V3BankFTS.ValidationState == ValidationState.OK &&
                        _V3Config.ValidationState == ValidationState.OK)
                    {
                        Byte os = _V3Config.Data[DLOSCFG_MEMORY_OS_VERSION];
                        isConvertable = os >= 1 && os < 4;
                    }
                }
                catch
                {
                    // A config Data too short to hold offset 139 throws here; that is reported as
                    // not convertible instead of escaping the getter.
                    isConvertable = false;
                }

                return isConvertable;
            }
        }

        private void Upgrade()
        {
            if (IsConvertable)
            {
                #region PARTN_DLO_LOOPS_PER_PART_MAPPER
                // Lookup indexed by the high nibble of pattern byte 128 (0..15) that gives V4 bar
                // byte 5; with 16 entries, every nibble is in range.
                Int32[] PARTN_DLO_LOOPS_PER_PART_MAPPER = new Int32[] {
                    4,
                    5, 
                    10, 
                    9, 
                    8, 
                    7, 
                    0, 
                    1, 
                    2, 
                    3, 
                    4,
                    4, 
                    4, 
                    6, 
                    12, 
                    11 
                };
                #endregion

                #region "Bank, Config"
                // Number of logical banks, taken from the config. The values 6 and 12 change
                // pattern numbering below; any other value uses the stored pattern number as is.
                Int32 bankCount = _V3Config.Data[DLOSCFG_BANK_MODE];
                for (Int32 bank = 0; bank < bankCount; bank++)
                {
                    Bank bankv4 = new Bank();
                    // Byte 8 of the bank packet carries the bank number.
                    bankv4.Bytes[8] = (Byte)bank;
                    bankv4.Data[0] = 4;
                    bankv4.Data[1] = _V3BankFTS.Data[bank]; // Tempo
                    bankv4.Data[2] = 0;
                    bankv4.Data[3] = _V3BankFTS.Data[MAX_NUM_OF_LOGICAL_BANKS + bank]; // Bank Status
                    for (Int32 playlist = 0; playlist < NUM_OF_PARTANDPLAYLISTSPERBANK; playlist++)
                    {
                        // V4 interleaves length and scale per playlist: playlist 0 goes to bytes
                        // 13 and 14, playlist 7 to bytes 27 and 28.
                        bankv4.Data[13 + playlist * 2] = _V3BankFTS.Data[24 + playlist];  // Playlist Length
                        bankv4.Data[14 + playlist * 2] = _V3BankFTS.Data[33 + playlist];  // Playlist Scale
                    }
                    for (Int32 partPgmMidiChnl = 0; partPgmMidiChnl < 8; partPgmMidiChnl++)
                    {
                        // Eight channel bytes per bank, e.g. bank 2 reads config offsets 23 to 30
                        // into bank bytes 4 to 11.
                        bankv4.Data[4 + partPgmMidiChnl] = _V3Config.Data[DLOSCFG_TRACK_MIDI_CHANNELS + bank * 8 + partPgmMidiChnl];
                    }
                    bankv4.Data[12] = _V3Config.Data[DLOSCFG_PGM_MIDI_CHANNELS + bank];  // Program Num transmit

                    // Selecting the parts/playlist packets that match the bank
                    List<Pkt> partsPlaylists = _V3PacketSequence.FindAll(delegate(Pkt p) { return p.PacketType == PacketType.PartsPlaylist && p.Bytes[8] >> 3 == bank; });
                    // The filter above compares Bytes[8] >> 3 with the bank (>> binds tighter than
                    // ==), so 0x13 belongs to bank 2. Matching packets keep their list order and
                    // are numbered 0, 1, 2 as parts, whatever the low bits of Bytes[8] hold.
                    Int32 part = 0;
                    foreach (Pkt pkt in partsPlaylists)
                    {
                        // Part fields are reordered: V4 bytes 0, 1, 3, 4, 5 and 6 come from V3
                        // bytes 2, 0, 1, 141, 4 and 3; V4 byte 2 is not written here.
                        bankv4[part].Data[0] = pkt.Data[2];
                        bankv4[part].Data[1] = pkt.Data[0];
                        bankv4[part].Data[3] = pkt.Data[1];
                        bankv4[part].Data[4] = pkt.Data[141];
                        bankv4[part].Data[5] = pkt.Data[4];
                        bankv4[part].Data[6] = pkt.Data[3];
                        Byte lastBar = 0;
                        // Each track takes 17 bytes of the PartsPlaylist data from offset 5: a
                        // header byte whose low 3 bits give the last bar (0..7, so 1 to 8 bars),
                        // then two bytes per bar. Track 7 spans 124 to 140, just below byte 141.
                        for (Int32 track = 0; track < NUM_OF_PHYSICAL_TRACKS; track++)
                        {
                            // number of the last bar on the track
                            lastBar = (Byte)(pkt.Data[5 + track * 17] & 7);

                            // test for converted pattern with a bar with no info i.e. "free pattern"
                            Boolean isfree = true;
                            // The track is free only if every bar whose pattern packet is found
                            // matches the defaults; one differing bar makes the whole track
                            // convert. If no bar's pattern packet is found, the track stays free
                            // and gets no bars.
                            for (Int32 i = 0; i <= lastBar; i++)
                            {
                                // The physical bank (0..2) sits above the 3 track bits, e.g.
                                // logical bank 4, track 5 gives (1 << 3) + 5 = 13.
                                Int32 v3PbankTrack = ((bank % NUM_OF_PHYSICAL_BANKS) << 3) + track;
                                Int32 v3PatternNum = pkt.Data[6 + track * 17 + i * 2] & 15;
                                // With 6 banks, banks 3..5 use patterns 8..15 of physical banks
                                // 0..2, e.g. bank 4 with stored 0x0B keeps low bits 3 and gives (1
                                // << 3 & 8) | 3 = 11.
                                if (bankCount == NUM_OF_PHYSICAL_BANKS * 2)
                                {
                                    // Add last 3 bits of the pattNum (remove the bank part, and replace with the pattern part)
                                    v3PatternNum = (((bank / NUM_OF_PHYSICAL_BANKS) << 3) & 8) | (v3PatternNum & 7);
                                }
                                // With 12 banks, each physical bank's 16 patterns split into four
                                // groups of 4, e.g. bank 7 (7 / 3 = 2) with stored 6 gives (2 << 2
                                // & 12) | 2 = 10.
                                if (bankCount == MAX_NUM_OF_LOGICAL_BANKS)
                                {
                                    // Add last 2 bits of the pattNum (remove the bank part, and replace with the pattern part)
                                    v3PatternNum = (((bank / NUM_OF_PHYSICAL_BANKS) << 2) & 12) | (v3PatternNum & 3);
                                }
                                // Find returns null when no matching pattern packet exists; such
                                // a bar holds no info, as a free one.
                                Pkt v3Pattern = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.Pattern && p.Bytes[8] == v3PbankTrack && p.Bytes[9] == v3PatternNum; });
                                if (v3Pattern == null) continue;
                                // Besides the block values noted below, a default pattern has byte
                                // 128 exactly 0x0F, byte 133 zero and no top bit set in bytes
                                // 64..127.
                                if ((v3Pattern.Data[128] >> 4) != 0) isfree = false;
                                if ((v3Pattern.Data[128] & 0xf) != 15) isfree = false;
                                if (v3Pattern.Data[133] != 0) isfree = false;
                                for (Int32 j = 0; j < 16; j++)
                                {
                                    if (v3Pattern.Data[j] != 60) isfree = false;                            // all note values are 60
                                }
                                for (Int32 j = 16; j < 32; j++)
                                {
                                    if (v3Pattern.Data[j] != 127) isfree = false;                           // all controller values are 127
                                }
                                for (Int32 j = 32; j < 48; j++)
                                {
                                    if ((v3Pattern.Data[j] & 0x0f) != 6) isfree = false;                    // all rates are 6
                                }
                                for (Int32 j = 48; j < 64; j++)
                                {
                                    if (v3Pattern.Data[j] != 0) isfree = false;                             // all steps are 0
                                }
                                for (Int32 j = 64; j < 128; j++)
                                {
                                    if ((v3Pattern.Data[j] & 0x80) != 0) isfree = false;
                                }
                            }
                            if (!isfree)
                            {
                                // This is the same pattern lookup as in the test above; bars whose
                                // pattern packet is missing are skipped, so a V4 track can hold
                                // fewer than lastBar + 1 bars.
                                for (Int32 i = 0; i <= lastBar; i++)
                                {
                                    Byte subpatternandtrack = pkt.Data[6 + track * 17 + i * 2];
                                    Byte rateandmaxnum = pkt.Data[7 + track * 17 + i * 2];

                                    Int32 v3PbankTrack = ((bank % NUM_OF_PHYSICAL_BANKS) << 3) + track;
                                    Int32 v3PatternNum = subpatternandtrack & 0xf;
                                    if (bankCount == NUM_OF_PHYSICAL_BANKS * 2)
                                    {
                                        // Add last 3 bits of the pattNum (remove the bank part, and replace with the pattern part)
                                        v3PatternNum = (((bank / NUM_OF_PHYSICAL_BANKS) << 3) & 8) | (v3PatternNum & 7);
                                    }
                                    if (bankCount == MAX_NUM_OF_LOGICAL_BANKS)
                                    {
                                        // Add last 2 bits of the pattNum (remove the bank part, and replace with the pattern part)
                                        v3PatternNum = (((bank / NUM_OF_PHYSICAL_BANKS) << 2) & 12) | (v3PatternNum & 3);
                                    }
                                    Pkt v3Pattern = _V3PacketSequence.Find(delegate(Pkt p) { return p.PacketType == PacketType.Pattern && p.Bytes[8] == v3PbankTrack && p.Bytes[9] == v3PatternNum; });
                                    if (v3Pattern == null) continue;
                                    Bar barv4 = new Bar();
                                    // For example, 0xB5 has bit 7 set, which becomes 0, and bits
                                    // 4..6 equal 3, giving 0x03; 0x35 gives 0x83.
                                    barv4.Data[3] = (Byte)(((subpatternandtrack & 0x80) ^ 0x80) | ((subpatternandtrack >> 4) & 7));  // Move b4-6 to b0-2 and store inverted b7
                                    barv4.Data[4] = rateandmaxnum;
                                    // The high nibble of byte 128 picks the mapper entry, and the
                                    // low nibble goes to byte 6 unchanged.
                                    barv4.Data[5] = (Byte)PARTN_DLO_LOOPS_PER_PART_MAPPER[v3Pattern.Data[128] >> 4];
                                    barv4.Data[6] = (Byte)(v3Pattern.Data[128] & 0xf);
                                    barv4.Data[7] = v3Pattern.Data[133];
                                    // Pattern bytes 0..127 land at bar bytes 19..146; bytes
                                    // 32..47, the rates checked above, keep only their low nibble.
                                    for (Int32 note = 0; note < 128; note++)
                                    {
                                        if (note > 31 && note < 48)
                                        {
                                            barv4.Data[19 + note] = (Byte)(v3Pattern.Data[note] & 0xf);
                                        }
                                        else
                                        {
                                            barv4.Data[19 + note] = v3Pattern.Data[note];
                                        }
                                    }
                                    // Pattern bytes 129..132 go to bar bytes 11..14 and bytes
                                    // 134..137 to 15..18; byte 133 already went to byte 7.
                                    for (Int32 j = 0; j < 4; j++)
                                    {
                                        barv4.Data[11 + j] = v3Pattern.Data[129 + j];
                                    }
                                    for (Int32 j = 0; j < 4; j++)
                                    {
                                        barv4.Data[15 + j] = v3Pattern.Data[134 + j];
                                    }
                                    // Patterns is indexed part * 8 + track, so part 1, track 2 is
                                    // slot 10; bars are appended in bar order.
                                    bankv4.Patterns[part * NUM_OF_PHYSICAL_TRACKS + track].Add(barv4);
                                }
                            }
                        }
                        part++;
                    }
                    // The bank's packets are taken only after all its parts are filled, so the
                    // output runs bank by bank.
                    foreach (Pkt pkt in bankv4.PacketSequence)
                    {
                        _PacketSequence.Add(pkt);
                    }
                }
                #endregion
            }
        }
    }
}
