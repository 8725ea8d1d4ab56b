/*
 * Saves a packet list to a user-chosen .syx file and loads packet lists back from either a text
 * file with one packet per line or a raw SysEx byte file. Both loaders keep only packets whose
 * validation state is OK and whose type is in an accepted set. The text loader accepts four types;
 * the byte loader accepts those four plus five preset types. Saving asks for a path and records
 * the chosen folder in the shared configuration. It then writes each packet's bytes in list order,
 * and the wait cursor is set and restored through the passed cursor manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Utilities;
using P3.Pkts;
using MidiUtilities.Classes;

namespace P3Tools2.Classes
{
    public sealed class PktSeqFileUtils
    {
        public static void SavePktSeqToFile(List<Pkt> pkts, CursorManager cm)
        {
            // An empty list opens no dialog and writes nothing.
            if (pkts.Count > 0)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = Singleton<BasicConfigInst>.Instance.BasicConfig.SyxFolder;
                dlg.Filter = "syx files (*.syx)|*.syx|All files (*.*)|*.*";
                DialogResult result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    int cursorId = cm.SetCursor(Cursors.WaitCursor);
                    try
                    {
                        // Each packet is appended rather than written, so an existing file is
                        // deleted first; without this the new bytes would follow the old contents.
                        if (File.Exists(dlg.FileName))
                        {
                            File.Delete(dlg.FileName);
                        }

                        // The folder is saved to the configuration before any packet is written,
                        // so the next dialog starts there even if a later append throws.
                        Singleton<BasicConfigInst>.Instance.BasicConfig.SyxFolder = Path.GetDirectoryName(dlg.FileName);
                        ConfigUtils.WriteBasicConfig();

                        // Bytes go out back to back in list order; for example, packets of 10 and
                        // 20 bytes give a 30-byte file.
                        foreach (P3.Pkts.Pkt pkt in pkts)
                        {
                            FileAccessUtils.AppendByteArrayToFile(dlg.FileName, pkt.Bytes);
                        }
                    }
                    finally
                    {
                        // The wait cursor is restored even when the delete or a write throws.
                        cm.RestoreCursor(cursorId);
                    }
                }
            }
        }

        public static List<Pkt> LoadSP3File(String filePath)
        {
            List<Pkt> result = new List<Pkt>();

            using (StreamReader sr = new StreamReader(filePath))
            {
                String line;
                // Each text line is converted to bytes on its own and treated as one whole packet.
                while ((line = sr.ReadLine()) != null)
                {
                    Byte[] data = ArrayFuncs.StringAsBytes(line);
                    // A line that converts to fewer bytes than the packet header is skipped
                    // without building a Pkt.
                    if (data.Length >= Pkt.PktHdr.Length)
                    {
                        Pkt pkt = new Pkt(data);
                        if (pkt.ValidationState == ValidationState.OK)
                        {
                            // Valid packets of any type not listed here are dropped without
                            // notice.
                            switch (pkt.PacketType)
                            {
                                case PacketType.ConfigArrayPkt:
                                case PacketType.ContinousControllersPkt:
                                case PacketType.PerformanceDataPkt:
                                case PacketType.PerformanceNamesPkt:
                                    result.Add(pkt);
                                    break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public static List<Pkt> LoadSyxFile(String filePath)
        {
            List<Pkt> result = new List<Pkt>();
            Byte[] contents = FileAccessUtils.GetFileAsByteArray(filePath);
            // An empty file returns an empty list without calling the splitter.
            if (contents.Length > 0)
            {
                // The whole file is split into packets at once, so one file can hold many packets
                // of mixed types.
                List<Pkt> pkts = MidiUtilities.Classes.SysExUtils.SplitBytesIntoPkts(contents);
                foreach (Pkt pkt in pkts)
                {
                    if (pkt.ValidationState == ValidationState.OK)
                    {
                        switch (pkt.PacketType)
                        {
                            case PacketType.ConfigArrayPkt:
                            case PacketType.ContinousControllersPkt:
                            case PacketType.PerformanceDataPkt:
                            case PacketType.PerformanceNamesPkt:
                            // These five preset types are accepted here but not by the text
                            // loader.
                            case PacketType.PresetMapPkt:
                            case PacketType.PresetMessage1Pkt:
                            case PacketType.PresetMessage2Pkt:
                            case PacketType.PresetNamesPkt:
                            case PacketType.SinglePresetPkt:
                                result.Add(pkt);
                                break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
