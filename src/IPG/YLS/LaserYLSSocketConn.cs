namespace AuroraLaser.IPG.YLS
{
    using Aurora.Api.Devices;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TCP link to the laser, little-endian throughout. A request is STRUCT_COMMAND_REQUEST_HEADER
    /// followed by its data; a reply is STRUCT_COMMAND_RESPONSE_HEADER, nDataSize data bytes and a
    /// UInt16 checksum (STRUCT_COMMAND_RESPONSE_NODATA when there is no data).
    /// </summary>
    public class LaserYLSSocketConn : SocketConn
    {
        private const int TimeOut = 2000;
        private const int HeaderSize = 8;
        bool _IsSimul = false;

        public LaserYLSSocketConn(string deviceId, bool isSimul) : base(deviceId, isSimul, SocketProtocol.Tcp)
        {
            _IsSimul = isSimul;
        }

        public int Open(SocketConnConfig config)
        {
            if (_IsSimul)
                return 0;
            return Connect(config);
        }
        /// <summary>
        /// In simulation no socket is opened, so there is nothing to close.
        /// </summary>
        public void DisConnect()
        {
            if (_IsSimul)
                return;
            Close();
        }

        internal bool IsCommError => !IsConnected();

        /// <summary>
        /// Return codes: 0 means done, or simulation mode. -17000 is returned when the link is
        /// down, and -2000 when the command is not answered or the reply is rejected.
        /// </summary>
        public int SendCommand(eCommandYLS cmd)
        {
            return SendCommand(cmd, new byte[0]);
        }
        public int SendCommand(eCommandYLS cmd, UInt16 value)
        {
            return SendCommand(cmd, BitConverter.GetBytes(value));
        }
        private int SendCommand(eCommandYLS cmd, byte[] data)
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            byte[] replyData;
            if (!SendNReceive(cmd, data, out replyData))
                return -2000;

            return 0;
        }

        /// <summary>
        /// Reads the laser state. False, with all fields 0, when the link is down, the reply is
        /// rejected or it is shorter than STRUCT_LASER_DATA.
        /// </summary>
        public bool ReadLaserData(out STRUCT_LASER_DATA data)
        {
            data = new STRUCT_LASER_DATA();
            if (_IsSimul || IsCommError)
                return false;

            byte[] replyData;
            if (!SendNReceive(eCommandYLS.ReadLaserData, new byte[0], out replyData))
                return false;
            if (replyData.Length < Marshal.SizeOf(typeof(STRUCT_LASER_DATA)))
                return false;

            var r = new BinaryReader(new MemoryStream(replyData));
            // Field by field in declaration order; the initializer reads them in the order written.
            data = new STRUCT_LASER_DATA
            {
                Version = r.ReadUInt16(), SetILD = r.ReadUInt16(), SetPower = r.ReadUInt32(), OutputPower = r.ReadUInt32(),
                TemperatureMean = r.ReadUInt16(), TemperatureMin = r.ReadUInt16(), TemperatureMax = r.ReadUInt16(),
                nModuleMinTemp = r.ReadByte(), nModuleMaxTemp = r.ReadByte(), WaterFlow = r.ReadUInt16(),
                Status1 = r.ReadUInt32(), Status2 = r.ReadUInt32(),
                Alarm1 = r.ReadUInt32(), Alarm2 = r.ReadUInt32(),
                Warning1 = r.ReadUInt32(), Warning2 = r.ReadUInt32(),
                ModuleUnconnected1 = r.ReadUInt32(), ModuleUnconnected2 = r.ReadUInt32(), ModuleUnconnected3 = r.ReadUInt32(), ModuleUnconnected4 = r.ReadUInt32(),
                ModuleDisabled1 = r.ReadUInt32(), ModuleDisabled2 = r.ReadUInt32(), ModuleDisabled3 = r.ReadUInt32(), ModuleDisabled4 = r.ReadUInt32(),
                ModuleReserved1 = r.ReadUInt32(), ModuleReserved2 = r.ReadUInt32(), ModuleReserved3 = r.ReadUInt32(), ModuleReserved4 = r.ReadUInt32(),
                ModuleFatalDisabled1 = r.ReadUInt32(), ModuleFatalDisabled2 = r.ReadUInt32(), ModuleFatalDisabled3 = r.ReadUInt32(), ModuleFatalDisabled4 = r.ReadUInt32(),
                ModuleErrors1 = r.ReadUInt32(), ModuleErrors2 = r.ReadUInt32(), ModuleErrors3 = r.ReadUInt32(), ModuleErrors4 = r.ReadUInt32(),
                ModuleFibersInterlocks1 = r.ReadUInt32(), ModuleFibersInterlocks2 = r.ReadUInt32(), ModuleFibersInterlocks3 = r.ReadUInt32(), ModuleFibersInterlocks4 = r.ReadUInt32(),
                HardwiringInputs = r.ReadUInt32(), HardwiringOutputs = r.ReadUInt32(),
                RiseTime = r.ReadUInt16(), FallTime = r.ReadUInt16(), ProgramNumber = r.ReadUInt16(), ProgramEndCode = r.ReadUInt16(),
                ProgramErrorLine = r.ReadUInt16(), UControl = r.ReadUInt16(),
                ePCStatus = r.ReadUInt32(), FFWaterFlow = r.ReadUInt16(),
                SideSpotLaserPower1 = r.ReadUInt16(), SideSpotLaserPower2 = r.ReadUInt16(), SetSideSpotLaserPower1 = r.ReadUInt16(), SetSideSpotLaserPower2 = r.ReadUInt16(),
                OutputPeakPower = r.ReadUInt32(), CustomerOutputPower = r.ReadUInt32(),
                OutputPowerTune = r.ReadUInt16(), SetCentralCoreCurrent = r.ReadUInt16(), SetRingCoreCurrent = r.ReadUInt16(),
                ParamsChangedCounter = r.ReadUInt16(), ExtAnalogControlVoltage1 = r.ReadUInt16(), ExtAnalogControlVoltage2 = r.ReadUInt16(),
            };
            return true;
        }

        /// <summary>
        /// Sends the request header (nReserve 0, nDataSize = data length) and the data, then
        /// checks the reply with ParseResponse.
        /// </summary>
        private bool SendNReceive(eCommandYLS cmd, byte[] data, out byte[] replyData)
        {
            replyData = null;

            var tx = new MemoryStream();
            var w = new BinaryWriter(tx);
            w.Write((UInt16)cmd);
            w.Write((UInt16)0);
            w.Write((UInt32)data.Length);
            w.Write(data);

            byte[] rxBytes;
            if (SendAndRecieve(tx.ToArray(), out rxBytes, TimeOut) != 0)
                return false;

            return ParseResponse(rxBytes, cmd, out replyData);
        }

        /// <summary>
        /// Checks a reply against the command it answers. It must be exactly the response header,
        /// nDataSize data bytes and the checksum; the checksum must be the 16-bit sum of the header
        /// and data bytes; nAnswerCode must be the command sent and nExecutionCode 0.
        /// </summary>
        private bool ParseResponse(byte[] rxBytes, eCommandYLS cmd, out byte[] replyData)
        {
            replyData = null;
            if (rxBytes.Length < HeaderSize + 2)
                return false;

            var r = new BinaryReader(new MemoryStream(rxBytes));
            var header = new STRUCT_COMMAND_RESPONSE_HEADER { nAnswerCode = r.ReadUInt16(), nExecutionCode = r.ReadUInt16(), nDataSize = r.ReadUInt32() };
            if (rxBytes.Length != HeaderSize + header.nDataSize + 2)
                return false;

            replyData = r.ReadBytes((int)header.nDataSize);
            UInt16 checkSum = r.ReadUInt16();
            UInt16 sum = 0;
            for (int i = 0; i < HeaderSize + header.nDataSize; i++)
                sum += rxBytes[i];
            if (checkSum != sum)
            {
                Logger.E($"CheckSum {checkSum} != {sum}", "ParseResponse");
                return false;
            }

            return header.nAnswerCode == (UInt16)cmd && header.nExecutionCode == 0;
        }
    }
}
