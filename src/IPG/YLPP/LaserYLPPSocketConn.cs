namespace AuroraLaser.IPG.YLPP
{
    using Aurora.Api.Devices;
    using System.Text;

    /// <summary>
    /// TCP link to the laser. Every command goes out as "$&lt;command number&gt;;&lt;value&gt;\r"
    /// and is answered by one line "&lt;command number&gt;;&lt;value&gt;\r".
    /// </summary>
    public class LaserYLPPSocketConn : SocketConn
    {
        private const int TimeOut = 2000;
        bool _IsSimul = false;

        public LaserYLPPSocketConn(string deviceId, bool isSimul) : base(deviceId, isSimul, SocketProtocol.Tcp)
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
        /// Return codes shared by the setters: 0 means done, or simulation mode. -17000 is returned
        /// when the link is down, and -2000 when the command is not answered. Switching on enables
        /// emission first and then starts it; switching off only stops it.
        /// </summary>
        public int SetEmission(bool isOn)
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            if (isOn && !SendCommand(eCommandYLPP.EnableEmission))
                return -2000;
            if (!SendCommand(isOn ? eCommandYLPP.StartEmission : eCommandYLPP.StopEmission))
                return -2000;

            return 0;
        }
        public int ResetErrors()
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            if (!SendCommand(eCommandYLPP.ResetErrors))
                return -2000;

            return 0;
        }

        /// <summary>
        /// Sends the command with an integer value, for example SetCurrentSetPoint (11) with 50 as
        /// "$11;50\r".
        /// </summary>
        public bool SendCommand(eCommandYLPP cmd, int value)
        {
            return SendCommand(cmd, value.ToString());
        }

        /// <summary>
        /// The state getters read one value each; a failed read counts as false. A non-zero device
        /// status counts as ready, no bit of it is named in this code.
        /// </summary>
        public bool GetEmissionStatus() { return ReadValue(eCommandYLPP.ReadEmissionStatus) != 0; }
        public bool GetLaserError() { return ReadValue(eCommandYLPP.ReadErrorFlags) != 0; }
        public bool GetLaserReady() { return ReadValue(eCommandYLPP.ReadDevicesStatus) != 0; }

        /// <summary>
        /// Returns the integer value of the reply, or 0 when the read fails or the value does not
        /// parse.
        /// </summary>
        private int ReadValue(eCommandYLPP cmd)
        {
            string strResult;
            int value;
            if (!SendNReceive(cmd, "", out strResult) || !int.TryParse(strResult, out value))
                return 0;
            return value;
        }

        private bool SendCommand(eCommandYLPP cmd, string value = "")
        {
            string strResult;
            return SendNReceive(cmd, value, out strResult);
        }

        /// <summary>
        /// Sends one command and reads its reply line. Nothing in time, or a reply that
        /// ParseCommand rejects, returns false.
        /// </summary>
        private bool SendNReceive(eCommandYLPP cmd, string value, out string returnStr)
        {
            returnStr = null;

            byte[] rxBytes;
            if (SendAndRecieve($"${(int)cmd};{value}\r", out rxBytes, TimeOut) != 0)
                return false;

            return ParseCommand(Encoding.ASCII.GetString(rxBytes).TrimEnd('\r', '\n'), out returnStr, cmd);
        }

        /// <summary>
        /// Checks a reply against the command it answers. The reply must start with the decimal
        /// command number, followed by ';' and the value, so "17;1" to ReadEmissionStatus yields
        /// "1". A reply with a non-numeric or different leading number is rejected, so a line
        /// answering some other command is not taken as this one's value.
        /// </summary>
        private bool ParseCommand(string receive, out string returnStr, eCommandYLPP cmdCode)
        {
            returnStr = null;
            if (string.IsNullOrEmpty(receive))
                return false;

            var items = receive.Split(';');

            int compareCode = -1;
            if (!int.TryParse(items[0], out compareCode))
                return false;

            if (compareCode != (int)cmdCode)
                return false;

            // A reply made of the number alone counts as success but leaves returnStr null.
            if (items.Length < 2)
                return true;
            returnStr = items[1];
            return true;
        }
    }
}
