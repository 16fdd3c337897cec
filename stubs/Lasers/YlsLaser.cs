// Stand-in for the laser hardware: IPG YLS over TCP. A request is an 8-byte header (command,
// reserve, data size) and its data; the reply is an 8-byte header (answer code, execution code,
// data size), the data and a 16-bit sum of the header and data bytes.
using System;
using System.IO;

namespace StandIn
{
    public class YlsLaser : TcpStandIn
    {
        public YlsLaser(int port) : base(port) { }

        public bool Emission { get; private set; }
        public bool GuideLaser { get; private set; }
        /// <summary>Alarm and warning registers (a fault); ResetAlarms clears the alarms.</summary>
        public uint Alarm1 { get; set; }
        public uint Alarm2 { get; set; }
        public uint Warning1 { get; set; }
        public ushort CenterCurrent { get; private set; }
        public ushort RingCurrent { get; private set; }

        protected override byte[] OnReceive(byte[] received)
        {
            if (received.Length < 8) return null;
            ushort cmd = BitConverter.ToUInt16(received, 0);
            ushort value = received.Length >= 10 ? BitConverter.ToUInt16(received, 8) : (ushort)0;
            byte[] data = new byte[0];
            ushort execution = 0;
            switch (cmd)
            {
                case 1: data = LaserData(); break;
                case 2: Emission = Alarm1 == 0 && Alarm2 == 0; break;
                case 3: Emission = false; break;
                case 4: GuideLaser = true; break;
                case 5: GuideLaser = false; break;
                case 6: Alarm1 = Alarm2 = 0; break;
                case 7: CenterCurrent = value; break;
                case 8: RingCurrent = value; break;
                default: execution = 1; break;
            }
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            w.Write(cmd);
            w.Write(execution);
            w.Write((uint)data.Length);
            w.Write(data);
            ushort sum = 0;
            foreach (var b in reply.ToArray()) sum += b;
            w.Write(sum);
            return reply.ToArray();
        }

        /// <summary>STRUCT_LASER_DATA (196 bytes, packed): Status1 bit 0 emission, bit 1 guide laser.</summary>
        private byte[] LaserData()
        {
            var data = new byte[196];
            BitConverter.GetBytes((Emission ? 1u : 0u) | (GuideLaser ? 2u : 0u)).CopyTo(data, 22);
            BitConverter.GetBytes(Alarm1).CopyTo(data, 30);
            BitConverter.GetBytes(Alarm2).CopyTo(data, 34);
            BitConverter.GetBytes(Warning1).CopyTo(data, 38);
            BitConverter.GetBytes(CenterCurrent).CopyTo(data, 186);
            BitConverter.GetBytes(RingCurrent).CopyTo(data, 188);
            return data;
        }
    }
}
