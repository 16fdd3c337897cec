// Stand-in for the laser hardware: a Modbus TCP server (MBAP framing, function codes 1-6) holding
// coils, discrete inputs, holding registers and input registers, as the Satsuma driver polls them.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public class SatsumaLaser : TcpStandIn
    {
        public readonly bool[] Coils = new bool[32];
        /// <summary>Input 0 is "oscillator ready"; the stand-in starts ready.</summary>
        public readonly bool[] DiscreteInputs = new bool[32];
        public readonly ushort[] HoldingRegisters = new ushort[32];
        public readonly ushort[] InputRegisters = new ushort[32];

        public SatsumaLaser(int port) : base(port)
        {
            DiscreteInputs[0] = true;
        }

        protected override byte[] OnReceive(byte[] received)
        {
            var reply = new List<byte>();
            // One chunk may hold several requests; each is 6 header bytes plus the MBAP length.
            for (int at = 0; at + 12 <= received.Length; at += 6 + (received[at + 4] << 8 | received[at + 5]))
            {
                byte function = received[at + 7];
                int address = received[at + 8] << 8 | received[at + 9];
                int value = received[at + 10] << 8 | received[at + 11];
                var pdu = Answer(function, address, value);
                reply.AddRange(new byte[] { received[at], received[at + 1], 0, 0, (byte)((pdu.Length + 1) >> 8), (byte)(pdu.Length + 1), received[at + 6] });
                reply.AddRange(pdu);
            }
            return reply.ToArray();
        }

        /// <summary>Reads take (start, count), writes take (address, value); the reply PDU or an exception PDU.</summary>
        private byte[] Answer(byte function, int address, int value)
        {
            lock (Coils)
            {
                switch (function)
                {
                    case 1:
                    case 2:
                        var bits = function == 1 ? Coils : DiscreteInputs;
                        if (address + value > bits.Length) break;
                        var bytes = new byte[2 + (value + 7) / 8];
                        bytes[0] = function;
                        bytes[1] = (byte)(bytes.Length - 2);
                        for (int i = 0; i < value; i++)
                            if (bits[address + i]) bytes[2 + i / 8] |= (byte)(1 << (i % 8));
                        return bytes;
                    case 3:
                    case 4:
                        var words = function == 3 ? HoldingRegisters : InputRegisters;
                        if (address + value > words.Length) break;
                        var data = new byte[2 + 2 * value];
                        data[0] = function;
                        data[1] = (byte)(2 * value);
                        for (int i = 0; i < value; i++)
                        {
                            data[2 + 2 * i] = (byte)(words[address + i] >> 8);
                            data[3 + 2 * i] = (byte)words[address + i];
                        }
                        return data;
                    case 5:
                        if (address >= Coils.Length || (value != 0xFF00 && value != 0)) break;
                        Coils[address] = value == 0xFF00;
                        return new[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
                    case 6:
                        if (address >= HoldingRegisters.Length) break;
                        HoldingRegisters[address] = (ushort)value;
                        return new[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
                }
                // Exception 2 (illegal data address) for anything out of range, 1 for an unknown function.
                return new[] { (byte)(function | 0x80), (byte)(function >= 1 && function <= 6 ? 2 : 1) };
            }
        }
    }
}
