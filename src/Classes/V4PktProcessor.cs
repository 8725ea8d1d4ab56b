/*
 * Assembles a V4 P3 from packets. Config packets replace the config, a Bank packet opens a bank,
 * Bar and Part packets go into the open bank, and BankConfig stores the open bank at its BankNum
 * and closes it. _Result and _Bank persist across calls, so several lists can be fed into one
 * result in turn.
 */
using System.Collections.Generic;
using P3;
using P3.Pkts;
using P3.V4;

namespace P3Tools2.Classes
{
    internal class V4PktProcessor
    {
        private P3.V4.P3 _Result;
        private Bank _Bank;

        public P3.V4.P3 Process(List<Pkt> pktList, P3.V4.P3 p3)
        {
            _Result = p3;
            return Process(pktList);
        }
        public P3.V4.P3 Process(List<Pkt> pktList)
        {
            if (_Result == null)
            {
                _Result = new P3.V4.P3();
            }

            foreach (Pkt pkt in pktList)
            {
                switch (pkt.PacketType)
                {
                    case PacketType.Config:
                        _Result.Config = new Config(pkt);
                        break;
                    case P3.Pkts.PacketType.BankConfig:
                        // complete the current bank and add, if necessary
                        if (_Bank != null)
                        {
                            // A bank not yet followed by BankConfig is not in the result; it stays
                            // pending in _Bank.
                            _Result[_Bank.BankNum] = _Bank;
                            _Bank = null;
                        }
                        break;
                    case P3.Pkts.PacketType.Bank:
                        // A second Bank packet while one is open is ignored; Bar and Part packets
                        // with no open bank are dropped.
                        if (_Bank == null)
                        {
                            _Bank = new Bank(pkt);
                        }
                        break;
                    case P3.Pkts.PacketType.Bar:
                        if (_Bank != null)
                        {
                            _Bank.StoreBarInPattern(new Bar(pkt));
                        }
                        break;
                    case P3.Pkts.PacketType.Part:
                        if (_Bank != null)
                        {
                            Part part = new Part(pkt);
                            _Bank[part.PartNum] = part;
                        }
                        break;
                }
            }

            return _Result;
        }
    }
}
