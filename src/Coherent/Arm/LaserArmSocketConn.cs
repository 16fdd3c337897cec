/*
 * Drives a laser controller over UDP by sending short text commands and matching each reply line
 * to the command that caused it. Send puts a pending entry on a FIFO queue and transmits under one
 * lock. ReceiveCallback dequeues one entry per reply line and stores the result in the ReadNode or
 * WriteNode slot that the getters read. A 200 ms timer calls RefreshAllLaserState_UDP, which
 * flushes a write left by SetData and starts a paced pass over the read commands. Send returns 0
 * until Initialize has stored the config and created the client, and DisConnect pauses the status
 * poll and closes the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Aurora.Api;
using Aurora.Api.DataType;
using Aurora.Api.Devices;

namespace AuroraLaser.Coherent.Arm
{
    public class LaserArmSocketConn : SocketConn
    {
        /// <summary>
        /// Set by Initialize; on each call Send reads ConnConfig from it as a SocketConnConfig to
        /// build the destination.
        /// </summary>
        private LaserArmConfig _Config;
        /// <summary>
        /// Created by Initialize and bound locally to the configured port number; this one client
        /// both sends commands and receives replies, and only DisConnect closes it.
        /// </summary>
        private UdpClient udp;
        /// <summary>
        /// In this class only DisConnect assigns it, setting it false; GetConnected reports the
        /// init-communication flag instead.
        /// </summary>
        public  bool IsConnect = false;
        private bool _IsSimul;
        /// <summary>
        /// Fires RefreshAllLaserState_UDP every 200 ms from the constructor onward; StopListening
        /// pauses it.
        /// </summary>
        private System.Timers.Timer _laserStatusTimer;
        private int nodeCount;

        /// <summary>
        /// Indexed by read command number, and that index is also the strKey and the TargetCmd that
        /// replies are stored under; slots with nExist 0 are never polled.
        /// </summary>
        public sNodeInfo[] ReadNode = new sNodeInfo[csReadCOH.MAX];
        /// <summary>
        /// Indexed by write command number; nRet or strRet hold the controller's CMD&gt; reply, and
        /// nSettingValue holds the last value requested.
        /// </summary>
        public sNodeInfo[] WriteNode = new sNodeInfo[csWriteCOH.MAX];
        /// <summary>
        /// Commands sent but not yet answered; Send enqueues and ReceiveCallback dequeues one per
        /// handled reply line, so replies must come back in send order and one per command.
        /// </summary>
        private readonly ConcurrentQueue<PendingCommand> _pendingCommandQueue = new ConcurrentQueue<PendingCommand>();


        /// <summary>
        /// ReceiveCallback holds it while parsing a datagram, and the getters that take it wait for
        /// a parse in progress to finish.
        /// </summary>
        protected readonly object readNodeLock = new object();  // shared common lock for read/write/parse
        /// <summary>
        /// Serializes Send, so pending entries are queued in the same order the datagrams go out.
        /// </summary>
        protected readonly object writeNodeLock = new object();  // shared common lock for read/write/parse
        public int nLaserType;

        private IAsyncResult ar_;
        /// <summary>
        /// Replaced as a whole, not appended to, when a bare error reply is parsed; GetErrorMessage
        /// treats an empty list as no error.
        /// </summary>
        public List<string> ErrorMessage = new List<string>();
        public List<string> WarningMessage = new List<string>();

        public List<string> Humidity = new List<string>();
        /// <summary>
        /// Paces one read command per 100 ms during a poll pass; it is non-null and enabled while a
        /// pass runs, and RefreshSendNext disposes and nulls it when the queue empties.
        /// </summary>
        System.Timers.Timer _refreshTimer;

        public int RetryCnt = 0;

        public enum eLaserStatus
        {
            STATUS_NONE = 0,             // 레이저 상태 없음
            STATUS_LASER_ON_STEP,        // 레이저 on Step 중 (5초 소요)
            STATUS_LASER_READY,          // 레이저 Target Command 준비 완료
            STATUS_LASER_OFF_STEP,       // 레이저 off Step 중 (5초 소요)
            STATUS_LASER_OFF,            // 레이저 off 상태
            STATUS_LASER_ERROR,          // 레이저 에러 상태
        }

        public enum eSeqStep
        {
            SEQ_NONE = 0,

            // Laser On Sequence
            SEQ_LASER_ON_START,
            SEQ_LASER_ON_REMOTE_ON,
            SEQ_LASER_ON_REMOTE_ON_CHK,
            SEQ_LASER_ON_MAINS,
            SEQ_LASER_ON_MAINS_CHK,
            SEQ_LASER_ON_READY_BEFORE_DELAY,
            SEQ_LASER_ON_READY,
            SEQ_LASER_ON_READY_CHK,

            // Laser Off Sequence
            SEQ_LASER_OFF_START,
            SEQ_LASER_OFF_EMISSION_OFF_CHK,

            // Laser Pilor On Sequence
            SEQ_LASER_PILOT_LASER_ON_START,
            SEQ_LASER_PILOT_LASER_ON_EMISSION_OFF_CHK,
            SEQ_LASER_PILOT_LASER_ON_LOCAL_MODE_ON_CHK,
            SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK,

            // Laser Pilot Off Start
            SEQ_LASER_PILOT_LASER_OFF_START,
            SEQ_LASER_PILOT_LASER_OFF_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK
        }

        /// <summary>
        /// This class only ever assigns STATUS_NONE to it: here, in the constructor, in ResetFault
        /// and in ResetLaserStatus.
        /// </summary>
        public eLaserStatus nLaserStatus = eLaserStatus.STATUS_NONE;
        public eSeqStep nSequence = eSeqStep.SEQ_NONE;

        public int nTargetCommand;
        public int nSettingValue;

        public int nReturnType;

        /// <summary>
        /// Key of a write node waiting to be sent by the next status poll; 0 means nothing is
        /// pending, and SetData refuses new writes until the poll clears it.
        /// </summary>
        public int nWriteCmd;
        public int TestData = 0;

        public enum eCommStatus
        {
            COMM_STATUS_NONE = 0,	 //0
            COMM_STATUS_WAIT_RECEIVE_DATA,
            COMM_STATUS_WAIT_RESET_START,
            COMM_STATUS_WAIT_RESET_FINISH,
            COMM_STATUS_TIME_OUT
        }
        /// <summary>
        /// Only DisConnect reads it, ending its wait when it is COMM_STATUS_NONE; this class
        /// assigns it only in the constructor.
        /// </summary>
        public eCommStatus nCommStatus = eCommStatus.COMM_STATUS_NONE;

        public string strSendMsg = "";
        public string strReceiveMsgTotal = "";
        public string strReceiveMsg = "";

        /// <summary>
        /// Appended to read names and to write values; replies are split on the same line endings.
        /// </summary>
        public string CRLF = "\r\n";

        /// <summary>
        /// Builds the node tables and starts the 200 ms poll at once, before Initialize has set the
        /// config or socket; until then each Send throws inside its try and returns 0.
        /// </summary>
        public LaserArmSocketConn(string deviceid, bool isSimul, SocketProtocol type) : base(deviceid, isSimul, type)
        {
            _IsSimul = isSimul;

            nLaserStatus = eLaserStatus.STATUS_NONE;
            nSequence = eSeqStep.SEQ_NONE;
            nCommStatus = eCommStatus.COMM_STATUS_NONE;
            nTargetCommand = 0;

            ErrorMessage.Clear();
            WarningMessage.Clear();
            Humidity.Clear();

            InitNodes();

            InitTimer(200);
        }

        /// <summary>
        /// AutoReset keeps the timer firing, and Elapsed runs on thread-pool threads, so polls run
        /// at the same time as callers and the receive callback.
        /// </summary>
        private void InitTimer(int intervalMs)
        {

            _laserStatusTimer = new System.Timers.Timer(intervalMs);
            _laserStatusTimer.Elapsed += (s, e) =>
            {
                RefreshAllLaserState_UDP();
            };
            _laserStatusTimer.AutoReset = true;
            _laserStatusTimer.Start();
        }

        private void PauseStatusTimer()
        {
            _laserStatusTimer?.Stop();
        }

        private void ResumeStatusTimer()
        {
            _laserStatusTimer?.Start();
        }


        /// <summary>
        /// Resets every slot, then defines read commands 0–9, 12 and 13 and write commands 0–8;
        /// read slots 10 and 11 keep nExist 0, so every poll skips them. csReadCOH.MAX must be
        /// above 13 and csWriteCOH.MAX above 8, or an index throws here.
        /// </summary>
        private void InitNodes()
        {
            for (int i = 0; i < ReadNode.Length; i++)
            {
                ReadNode[i].nExist = 0;
                ReadNode[i].IsCallBack = 0;
                ReadNode[i].nDigit = 1;
                ReadNode[i].priority = 1;
            }
            for (int i = 0; i < WriteNode.Length; i++)
            {
                WriteNode[i].nExist = 0;
                WriteNode[i].IsCallBack = 0;
                WriteNode[i].nDigit = 1;
            }

            // Read names carry their own CRLF, so they are sent unchanged.
            ReadNode[0].strNodeName = "?init" + CRLF;
            ReadNode[0].strDisplayNodeName = "INIT COMMUNICATION";
            ReadNode[0].nNodeType = csNodeType.BOOL;
            ReadNode[0].nExist = 1; ReadNode[0].strKey = 0.ToString();

            ReadNode[1].strNodeName = "?ems" + CRLF;
            ReadNode[1].strDisplayNodeName = "EMISSION ON STATE";
            ReadNode[1].nNodeType = csNodeType.BOOL;
            ReadNode[1].nExist = 1; ReadNode[1].strKey = 1.ToString();

            ReadNode[2].strNodeName = "?mains" + CRLF;
            ReadNode[2].strDisplayNodeName = "CARD MAIN SUPPLY STATE";
            ReadNode[2].nNodeType = csNodeType.BOOL;
            ReadNode[2].nExist = 1; ReadNode[2].strKey = 2.ToString();

            ReadNode[3].strNodeName = "?alert" + CRLF;
            ReadNode[3].strDisplayNodeName = "WARNING STATE";
            ReadNode[3].nNodeType = csNodeType.BOOL;
            ReadNode[3].nExist = 1; ReadNode[3].strKey = 3.ToString();

            ReadNode[4].strNodeName = "?error" + CRLF;
            ReadNode[4].strDisplayNodeName = "ERROR STATE";
            ReadNode[4].nNodeType = csNodeType.BOOL;
            ReadNode[4].nExist = 1; ReadNode[4].strKey = 4.ToString();

            ReadNode[5].strNodeName = "?abo" + CRLF;
            ReadNode[5].strDisplayNodeName = "PILOT LASER STATE";
            ReadNode[5].nNodeType = csNodeType.BOOL;
            ReadNode[5].nExist = 1; ReadNode[5].strKey = 5.ToString();

            ReadNode[6].strNodeName = "?spm" + CRLF;
            ReadNode[6].strDisplayNodeName = "CONTROL MODE";
            ReadNode[6].nNodeType = csNodeType.STRING;
            ReadNode[6].nExist = 1; ReadNode[6].strKey = 6.ToString();

            ReadNode[7].strNodeName = "?cerr" + CRLF;
            ReadNode[7].strDisplayNodeName = "ERROR MESSAGE";
            ReadNode[7].nNodeType = csNodeType.STRING;
            ReadNode[7].nExist = 1; ReadNode[7].strKey = 7.ToString();

            ReadNode[8].strNodeName = "?powc" + CRLF;
            ReadNode[8].strDisplayNodeName = "LASER POWER CENTER";
            ReadNode[8].nNodeType = csNodeType.STRING;
            ReadNode[8].nExist = 1; ReadNode[8].strKey = 8.ToString();

            ReadNode[9].strNodeName = "?powr" + CRLF;
            ReadNode[9].strDisplayNodeName = "LASER POWER RING";
            ReadNode[9].nNodeType = csNodeType.STRING;
            ReadNode[9].nExist = 1; ReadNode[9].strKey = 9.ToString();

            ReadNode[12].strNodeName = "?warn" + CRLF;
            ReadNode[12].strDisplayNodeName = "Show Warning Message";
            ReadNode[12].nNodeType = csNodeType.STRING;
            ReadNode[12].nExist = 1; ReadNode[12].strKey = 12.ToString();

            ReadNode[13].strNodeName = "?spo" + CRLF;
            ReadNode[13].strDisplayNodeName = "Laser Power Status";
            ReadNode[13].nNodeType = csNodeType.BOOL;
            ReadNode[13].nExist = 1; ReadNode[13].strKey = 13.ToString();

            WriteNode[0].strNodeName = "!start" + CRLF;
            WriteNode[0].strDisplayNodeName = "START LASER";
            WriteNode[0].nNodeType = csNodeType.BOOL;
            WriteNode[0].nExist = 1; WriteNode[0].strKey = 0.ToString();
            WriteNode[0].nKey = 0;

            // A write name ending in a space is followed by a value and CRLF when sent, so "!spo "
            // with 1 gives "!spo 1\r\n"; names ending in CRLF are sent alone.
            WriteNode[1].strNodeName = "!spo ";
            WriteNode[1].strDisplayNodeName = "EMISSION ENABLE";
            WriteNode[1].nNodeType = csNodeType.BOOL;
            WriteNode[1].nExist = 1; WriteNode[1].strKey = 1.ToString();
            WriteNode[1].nKey = 1;

            WriteNode[2].strNodeName = "!abo ";
            WriteNode[2].strDisplayNodeName = "PILOT LASER ON";
            WriteNode[2].nNodeType = csNodeType.BOOL;
            WriteNode[2].nExist = 1; WriteNode[2].strKey = 2.ToString();
            WriteNode[2].nKey = 2;

            WriteNode[3].strNodeName = "!reset" + CRLF;
            WriteNode[3].strDisplayNodeName = "RESET";
            WriteNode[3].nNodeType = csNodeType.BOOL;
            WriteNode[3].nExist = 1; WriteNode[3].strKey = 3.ToString();
            WriteNode[3].nKey = 3;

            WriteNode[4].strNodeName = "!spm ";
            WriteNode[4].strDisplayNodeName = "CONTROL MODE";
            WriteNode[4].nNodeType = csNodeType.BOOL;
            WriteNode[4].nExist = 1; WriteNode[4].strKey = 4.ToString();
            WriteNode[4].nKey = 4;

            WriteNode[5].strNodeName = "!fcerr" + CRLF;
            WriteNode[5].strDisplayNodeName = "CLEAR FAULT";
            WriteNode[5].nNodeType = csNodeType.BOOL;
            WriteNode[5].nExist = 1; WriteNode[5].strKey = 5.ToString();
            WriteNode[5].nKey = 5;

            WriteNode[6].strNodeName = "!pow ";
            WriteNode[6].strDisplayNodeName = "SET POWER MAIN";
            WriteNode[6].nNodeType = csNodeType.STRING;
            WriteNode[6].nExist = 1; WriteNode[6].strKey = 6.ToString();
            WriteNode[6].nKey = 6;

            WriteNode[7].strNodeName = "!powc ";
            WriteNode[7].strDisplayNodeName = "SET POWER CENTER";
            WriteNode[7].nNodeType = csNodeType.STRING;
            WriteNode[7].nExist = 1; WriteNode[7].strKey = 7.ToString();
            WriteNode[7].nKey = 7;

            WriteNode[8].strNodeName = "!powr ";
            WriteNode[8].strDisplayNodeName = "SET POWER RING";
            WriteNode[8].nNodeType = csNodeType.STRING;
            WriteNode[8].nExist = 1; WriteNode[8].strKey = 8.ToString();
            WriteNode[8].nKey = 8;

        }
        /// <summary>
        /// Arms one asynchronous receive, and each ReceiveCallback re-arms it in its finally,
        /// forming a chain; an exception here, such as one from a null or closed client, is
        /// swallowed and ends the chain.
        /// </summary>
        private void StartListening()
        {
            try
            {
                ar_ = udp.BeginReceive(ReceiveCallback, new object());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only pauses the status poll; the receive chain keeps running until DisConnect closes the
        /// client.
        /// </summary>
        private void StopListening()
        {
            PauseStatusTimer();
        }

        /// <summary>
        /// Holds the unfinished tail of the last datagram, so a reply split across datagrams is
        /// parsed once it is complete; it is used only under readNodeLock.
        /// </summary>
        private StringBuilder _messageBuffer = new StringBuilder();

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                lock (readNodeLock)
                {
                    var serverEp = new IPEndPoint(IPAddress.Any, 0);
                    // Completes the receive armed by StartListening; once the client is closed
                    // this throws, the catch clears the buffer, and the re-arm in finally then
                    // fails silently.
                    byte[] received = udp.EndReceive(ar, ref serverEp);
                    // Uses the same encoding that Send uses for outgoing commands.
                    string rawMessage = Encoding.Default.GetString(received);
                    _messageBuffer.Append(rawMessage);

                    // 완성된 메시지(줄바꿈 기준)만 추출
                    string accumulated = _messageBuffer.ToString();
                    // Example: the buffer "MDM>?ems> 1\r\nMDM>?mai" splits into two tokens, and
                    // because it does not end in a newline only the first is handled while
                    // "MDM>?mai" waits for the next datagram; a buffer ending in a newline leaves
                    // an empty last token, which is skipped.
                    string[] splitMessages = accumulated.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                    int totalCount = splitMessages.Length;
                    bool endsWithNewline = accumulated.EndsWith("\n") || accumulated.EndsWith("\r\n");

                    // 마지막 토큰(불완전할 수 있음)은 유지, 나머지는 처리
                    int count = endsWithNewline ? totalCount : totalCount - 1;
                    for (int i = 0; i < count; i++)
                    {
                        string message = splitMessages[i].Trim();
                        // Blank lines consume no pending entry.
                        if (string.IsNullOrEmpty(message)) continue;

                        // MDM> lines are handled as read results, with the value taken from after
                        // the second '>'.
                        if (message.StartsWith("MDM>"))
                        {

                            // Every handled line dequeues one entry even when the type check then
                            // drops the line, so one extra or missing reply moves every later
                            // match by one.
                            if (_pendingCommandQueue.TryDequeue(out var cmd))
                            {
                                if (cmd.Type != CmdType.Read) continue;

                                int targetIdx = cmd.TargetCmd;
                                string payload = ParsePayload(message);

                                if (ReadNode[targetIdx].nNodeType == csNodeType.BOOL)
                                {
                                    // Any '1' in the payload counts as true: "1" and "10" give 1,
                                    // and "0" gives 0.
                                    ReadNode[targetIdx].nRet = payload.Contains("1") ? 1 : 0;
                                    Logger.I($"Coherent Receive {ReadNode[targetIdx].strNodeName}-{payload}");
                                }
                                else if (targetIdx == csReadCOH.ERROR_MESSAGE)
                                {
                                    // Stored as "[Ennn] text" by ParseErrorMessage; the
                                    // ErrorMessage list is not updated on this path.
                                    ReadNode[targetIdx].strRet = ParseErrorMessage(payload);
                                    Logger.I($"Coherent Receive {ReadNode[targetIdx].strNodeName}-{ReadNode[targetIdx].strRet}");
                                }
                                else
                                {
                                    ReadNode[targetIdx].strRet = payload;
                                    // On a failed parse TryParse sets dRet to 0, so the power
                                    // getters read 0 after a non-numeric reply.
                                    double.TryParse(payload, NumberStyles.Float, CultureInfo.InvariantCulture, out ReadNode[targetIdx].dRet);
                                    Logger.I($"Coherent Receive {ReadNode[targetIdx].strNodeName}-{payload}");
                                }

                            }
                        }
                        else if(message.StartsWith("CMD>"))
                        {
                            // CMD> lines are handled as replies to write commands and update the
                            // write node named by the dequeued entry.
                            string payload = ParsePayload(message);

                            if (_pendingCommandQueue.TryDequeue(out var cmd))
                            {
                                if (cmd.Type != CmdType.Write) continue;

                                int targetIdx = cmd.TargetCmd;

                                if (WriteNode[targetIdx].nNodeType == csNodeType.BOOL)
                                {
                                    WriteNode[targetIdx].nRet = payload.Contains("1") ? 1 : 0;
                                    Logger.I($"Coherent Receive {WriteNode[targetIdx].strNodeName}-{payload}");
                                }
                                else
                                {
                                    WriteNode[targetIdx].strRet = payload;
                                    Logger.I($"Coherent Receive {WriteNode[targetIdx].strNodeName}-{payload}");
                                }
                            }
                        }
                        else
                        {
                            // These notice lines are skipped without consuming a pending entry;
                            // "MDM_HDR>" reaches this branch because it does not start with
                            // "MDM>".
                            if (message.StartsWith("ALARM>") || message.StartsWith("BOOT>") || message.StartsWith("MDM_HDR>"))
                            {
                                // do nothing
                            }
                            else
                            {
                                // Any other line is taken as a bare read reply and stored from its
                                // third character on, taken from the untrimmed line, so "ab12"
                                // stores "12".
                                if (_pendingCommandQueue.TryDequeue(out var cmd))
                                {
                                    if (cmd.Type != CmdType.Read) continue;

                                    int targetIdx = cmd.TargetCmd;
                                    string nodeName = ReadNode[targetIdx].strNodeName.TrimEnd('\r', '\n');
                                    string TrimResult = splitMessages[i].TrimEnd('\r', '\n');
                                    // Throws on text shorter than two characters; the catch drops
                                    // the buffer and the finally still re-arms the receive.
                                    ReadNode[targetIdx].strRet = TrimResult.Substring(2);

                                    if (ReadNode[targetIdx].nNodeType == csNodeType.BOOL)
                                    {
                                        ReadNode[targetIdx].nRet = ReadNode[targetIdx].strRet.Contains("1") ? 1 : 0;
                                    }
                                    else
                                    {
                                        // Only this branch fills ErrorMessage and WarningMessage,
                                        // and because strRet comes from one line the new list
                                        // holds zero or one message.
                                        if (targetIdx == csReadCOH.ERROR_MESSAGE)
                                        {
                                            ErrorMessage = ParseBracketMessages(ReadNode[targetIdx].strRet);
                                        }
                                        else if (targetIdx == csReadCOH.WARNING_MESSAGE)
                                        {
                                            WarningMessage = ParseBracketMessages(ReadNode[targetIdx].strRet);
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // 처리된 줄까지 버퍼에서 제거
                    _messageBuffer.Clear();
                    // Keeps the unfinished tail found above, so the next datagram is appended to
                    // it; when the buffer ended in a newline nothing is kept.
                    if (!endsWithNewline && totalCount > 0)
                    {
                        // 마지막 토큰은 불완전할 수 있으니 남겨둠
                        _messageBuffer.Append(splitMessages[totalCount - 1]);
                    }
                }
            }
            catch
            {
                // Drop what was read, so lines already handled are not handled again.
                _messageBuffer.Clear();
            }
            finally
            {
                // Re-arms the receive whether parsing succeeded or threw, which keeps the chain
                // going from one datagram to the next.
                StartListening();
            }
        }


        /// <summary>
        /// Splits the text into lines, keeps the trimmed text after the first "[digits]" marker on
        /// each line, and drops lines without one; "[1] abc\n x\n[2]  def" gives ["abc", "def"].
        /// </summary>
        public List<string> ParseBracketMessages(string raw)
        {
            var matches = new List<string>();

            foreach (var line in raw.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var m = Regex.Match(line, @"\[\d+\]\s*(.*)");
                if (m.Success)
                    matches.Add(m.Groups[1].Value.Trim());
            }
            return matches;
        }

        /// <summary>
        /// Empty or whitespace input gives "". Otherwise the first "E" plus three digits followed
        /// by a colon becomes "[E123] text", with text running to the line end, so "[1] &gt;E123:
        /// over limit" gives "[E123] over limit"; input with no such code is returned trimmed.
        /// </summary>
        private string ParseErrorMessage(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "";

            // 형식 예: ?cerr\r\n [1] >E522:...
            var match = Regex.Match(raw, @"(E\d{3}):\s*([^\r\n]+)");
            if (match.Success)
            {
                return $"[{match.Groups[1].Value}] {match.Groups[2].Value}";
            }

            return raw.Trim(); // fallback
        }

        /// <summary>
        /// Returns the trimmed text after the second '&gt;', so "MDM&gt;?ems&gt; 1" gives "1"; a
        /// message with fewer than two '&gt;' is returned unchanged.
        /// </summary>
        private string ParsePayload(string msg)
        {
            int firstGt = msg.IndexOf('>');
            if (firstGt < 0) return msg;

            int secondGt = msg.IndexOf('>', firstGt + 1);
            if (secondGt < 0) return msg;

            return msg.Substring(secondGt + 1).Trim(); // "?ems" or "?cerr"
        }
        /// <summary>
        /// An empty list gives "Not Exist" even when strRet holds text from an MDM&gt; reply;
        /// otherwise the node's stored text is returned, not the list.
        /// </summary>
        public string GetErrorMessage()
        {
            if (ErrorMessage.Count == 0)
            {
                return "Not Exist";
            }
            return ReadNode[csReadCOH.ERROR_MESSAGE].strRet;
        }

        /// <summary>
        /// Returns the current list object; the receive callback replaces the field instead of
        /// changing this list, so a reference held by a caller keeps its old contents.
        /// </summary>
        public List<string> GetErrorMessages()
        {
            return ErrorMessage;
        }


        /// <summary>
        /// Same rule as GetErrorMessage, applied to the warning node and the warning list.
        /// </summary>
        public string GetWarningMessage()
        {
            if (WarningMessage.Count == 0)
            {
                return "Not Exist";
            }
            return ReadNode[csReadCOH.WARNING_MESSAGE].strRet;
        }

        public List<string> GetWarningMessages()
        {
            return WarningMessage;
        }

        /// <summary>
        /// Blocking form of the poll: it sends each defined read command with a 500 ms pause, so 12
        /// commands hold the caller for about 6 s, and it does not flush a write left by SetData.
        /// </summary>
        public void RefreshAllLaserState()
        {
            for (int i = 0; i < ReadNode.Length; i++)
            {
                if (ReadNode[i].nExist == 1)
                {
                    if (!string.IsNullOrEmpty(ReadNode[i].strNodeName))
                    {
                        Logger.I($"Coherent send {ReadNode[i].strNodeName}");
                        Send(ReadNode[i].strNodeName, i, CmdType.Read);
                        Thread.Sleep(500);
                    }
                }
            }
        }

        /// <summary>
        /// First sends a write that SetData left pending, then queues every defined read command
        /// and sends one every 100 ms, so a full pass of 12 commands takes about 1.2 s.
        /// </summary>
        public void RefreshAllLaserState_UDP()
        {
            // Checked before the pass check below, so a pending write goes out on the next 200 ms
            // tick even while a pass is running, and its pending entry is queued ahead of that
            // tick's reads.
            if (nWriteCmd != 0)
            {
                // In the form of that node's other writes: a name ending in a space takes the
                // value and CRLF; any other name goes alone.
                string sData = WriteNode[nWriteCmd].strNodeName;
                if (sData.EndsWith(" "))
                    sData += WriteNode[nWriteCmd].nSettingValue + CRLF;
                Send(sData, nWriteCmd, CmdType.Write);
                // Clearing it lets SetData accept the next write.
                nWriteCmd = 0;
            }

            // _refreshQueue is also the lock that RefreshSendNext takes, so a pass is built and
            // drained one step at a time.
            lock (_refreshQueue)
            {
                // 큐가 비어있거나 필요시 새로 구성
                if (_refreshTimer != null && _refreshTimer.Enabled)
                {
                    // 이미 갱신 중이라면 새로 시작하지 않음
                    return;
                }

                // Rebuilt from scratch for each pass in index order; with the table from InitNodes
                // that is 0–9, then 12 and 13.
                _refreshQueue.Clear();
                for (int i = 0; i < ReadNode.Length; i++)
                {
                    if (ReadNode[i].nExist == 1 && !string.IsNullOrEmpty(ReadNode[i].strNodeName))
                    {
                        _refreshQueue.Enqueue(i);
                    }
                }

                // Each tick sends one queued read, and the tick that finds the queue empty stops
                // and disposes the timer, which lets the next status tick start a new pass.
                _refreshTimer = new System.Timers.Timer(100); // 0.1초 주기
                _refreshTimer.Elapsed += (s, e) =>
                {
                    RefreshSendNext(); // 다음 커맨드 전송
                };
                _refreshTimer.AutoReset = true;
                _refreshTimer.Start();
            }

            // 첫 번째 명령 즉시 전송
            RefreshSendNext();
        }

        /// <summary>
        /// Read indices still to send in the current pass.
        /// </summary>
        private Queue<int> _refreshQueue = new Queue<int>();
        /// <summary>
        /// Called once directly and then by each 100 ms tick; with 12 queued reads the sends happen
        /// at 0, 100, …, 1100 ms and the timer stops at 1200 ms.
        /// </summary>
        private void RefreshSendNext()
        {
            lock (_refreshQueue)
            {
                if (_refreshQueue.Count == 0)
                {
                    _refreshTimer?.Stop();
                    _refreshTimer?.Dispose();
                    _refreshTimer = null;
                    return;
                }

                int index = _refreshQueue.Dequeue();
                Send(ReadNode[index].strNodeName, index, CmdType.Read);
            
            }
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 when anything throws, including a missing config,
        /// an address string that does not parse, or a closed client.
        /// </summary>
        public int Send(string message, int nTargetCmd, CmdType cmdType)
        {
            lock (writeNodeLock)
            {
                try
                {
                    var Conn = _Config.ConnConfig as SocketConnConfig;
                    // IPAddress.Parse accepts only a literal address, so a host name throws here
                    // and Send returns 0 without queuing an entry.
                    var endPoint = new IPEndPoint(System.Net.IPAddress.Parse(Conn.Address.IpAddress), Conn.Address.PortNumber);
                    var sendBytes = Encoding.Default.GetBytes(message);

                    // Queued before sending so that even a fast reply finds its entry; both steps
                    // happen under writeNodeLock, so the queue order matches the order on the
                    // wire.
                    _pendingCommandQueue.Enqueue(new PendingCommand
                    {
                        TargetCmd = nTargetCmd,
                        Type = cmdType
                    });

                    // Recorded as the last command sent; the receive side parses each reply by
                    // its own queued entry.
                    nTargetCommand = nTargetCmd;

                    return udp.Send(sendBytes, sendBytes.Length, endPoint);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Stores the config and binds a UdpClient to the configured port number on all local
        /// interfaces; a ConnConfig that is not a SocketConnConfig, or a port already in use,
        /// throws here uncaught, and the method otherwise returns 0.
        /// </summary>
        public int Initialize(LaserArmConfig Config)
        {
            _Config = Config;
            var Conn = Config.ConnConfig as SocketConnConfig;

            udp = new UdpClient(Conn.Address.PortNumber);
            return 0;
        }


        /// <summary>
        /// Creates the client only on first use, starts receiving, then sends the remote-mode and
        /// start commands; it returns 0 whatever those sends return.
        /// </summary>
        public int Open(LaserArmConfig Config)
        {
            if (udp == null)
            {
                Initialize(Config);
            }
            StartListening();

            SetControlModeToRemote();

            SetLaserStart(true);

            return 0;
        }

        /// <summary>
        /// Sends emission off, records start as off without sending, and pauses polling, then waits
        /// up to 7 s before closing the client, which ends the receive chain; errors are swallowed,
        /// and IsConnect is cleared either way.
        /// </summary>
        public void DisConnect()
        {
            TimeSpan TimeDiff;
            DateTime StartTime = DateTime.Now;

            bool bRun = true;
            int nTimeout = 7; // sec

            try
            {
                LaserOff();
                SetLaserStart(false);
                StopListening();

                while (bRun)
                {
                    TimeDiff = DateTime.Now.Subtract(StartTime);
                    // With nCommStatus left at COMM_STATUS_NONE, as this class keeps it, the loop
                    // ends at its first check.
                    if (TimeDiff.TotalMilliseconds > nTimeout * 1000 || nCommStatus == eCommStatus.COMM_STATUS_NONE)
                    {
                        bRun = false;
                    }
                    Thread.Sleep(10);
                }
                udp.Close();
            }
            catch
            {

            }
            IsConnect = false;
        }

        /// <summary>
        /// Connected here means the last reply to the init read contained a '1'; nothing in this
        /// class clears that flag if replies stop.
        /// </summary>
        public bool GetConnected()
        {
            return GetInitCommunication();
        }

        public int SetControlModeToRemote()
        {
            // The value 2 is what this code sends for remote mode; GetControlModeSetStatus checks
            // for it.
            WriteNode[csWriteCOH.CONTROL_MODE].nSettingValue = 2;
            string sData = WriteNode[csWriteCOH.CONTROL_MODE].strNodeName + "2" + CRLF;

            return Send(sData, csWriteCOH.CONTROL_MODE, CmdType.Write);
        }

        /// <summary>
        /// Records 1 as the requested value, which GetLaserStartSetBitStatus reports, and sends the
        /// name with "1"; the CMD&gt; reply sets the nRet that GetLaserIsOn reads.
        /// </summary>
        public int LaserOn()
        {
            WriteNode[csWriteCOH.LASER_START].nSettingValue = 1;
            string sData = WriteNode[csWriteCOH.LASER_START].strNodeName + "1" + CRLF;

            return Send(sData, csWriteCOH.LASER_START, CmdType.Write);
        }

        /// <summary>
        /// Same as LaserOn but with 0; DisConnect calls it before closing.
        /// </summary>
        public int LaserOff()
        {
            WriteNode[csWriteCOH.LASER_START].nSettingValue = 0;
            string sData = WriteNode[csWriteCOH.LASER_START].strNodeName + "0" + CRLF;

            return Send(sData, csWriteCOH.LASER_START, CmdType.Write);
        }

        /// <summary>
        /// Same pattern on the pilot laser node; GetPilotLaserStatus reads the polled pilot state,
        /// not this requested value.
        /// </summary>
        public int PilotLaserOn()
        {
            WriteNode[csWriteCOH.PILOT_LASER].nSettingValue = 1;
            string sData = WriteNode[csWriteCOH.PILOT_LASER].strNodeName + "1" + CRLF;

            return Send(sData, csWriteCOH.PILOT_LASER, CmdType.Write);

        }

        public int PilotLaserOff()
        {
            WriteNode[csWriteCOH.PILOT_LASER].nSettingValue = 0;
            string sData = WriteNode[csWriteCOH.PILOT_LASER].strNodeName + "0" + CRLF;

            return Send(sData, csWriteCOH.PILOT_LASER, CmdType.Write);
        }

        public eLaserStatus GetLaserStatus()
        {
            return nLaserStatus;
        }

        /// <summary>
        /// Adds center first, then ring, both from dRet; only MDM&gt; replies set dRet, and a
        /// non-numeric reply leaves it at 0.
        /// </summary>
        public void GetLaserPower(out List<double> lsPower)
        {
            lsPower = new List<double>();
            lsPower.Add(ReadNode[csReadCOH.LASER_POWER_CENTER].dRet);
            lsPower.Add(ReadNode[csReadCOH.LASER_POWER_RING].dRet);
        }

        /// <summary>
        /// Clears only the local status and always returns true; nothing is sent to the controller,
        /// unlike ResetLaser and ClearFault.
        /// </summary>
        public bool ResetFault()
        {
            // reset시 FAULT 정보 reset
            nLaserStatus = eLaserStatus.STATUS_NONE;
            return true;
        }


        /// <summary>
        /// Only records the target and value; the next status poll sends them and clears nWriteCmd.
        /// While nWriteCmd is nonzero, a later call is refused.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            // An nTarget outside WriteNode throws here, before the try.
            if (WriteNode[nTarget].nExist != 1)
            {
                return (int)eLaserRet.ErrorNoExisted;  // Not Exist
            }

            if (nWriteCmd != 0)
            {
                return (int)eLaserRet.ErrorCommunication;
            }

            try
            {
                WriteNode[nTarget].nSettingValue = value;

                // For each write node that InitNodes defines, nKey equals the node's index.
                nWriteCmd = WriteNode[nTarget].nKey;
            }
            catch (Exception e)
            {
                Logger.E("Coherent Laser", string.Format("[Laser] Coherent Laser Communication SetData Fail;{0}", e.Message));
            }

            // Success is returned even after the catch has logged a failure.
            return (int)eLaserRet.Success;
        }

        /// <summary>
        /// Targets 0–99 read ReadNode by index, and targets from 100 up read WriteNode at nTarget −
        /// 100; for example, GetData(100 + csWriteCOH.LASER_START) returns "1" when the last
        /// emission read contained a '1'.
        /// </summary>
        public string GetData(int nTarget)
        {
            string res = "Not Exist";
            int index = 0;
            try
            {
                // An index past either array, or any negative target (−1 gives index −101),
                // throws, and the catch returns "Not Exist".
                if (nTarget >= 0 && nTarget < 100)
                {
                    index = nTarget;
                    if (ReadNode[index].nExist != 1)
                    {
                        return res;
                    }

                    switch (ReadNode[index].nNodeType)
                    {
                        case csNodeType.BOOL: res = ReadNode[index].nRet == 1 ? "1" : "0"; break;
                        case csNodeType.STRING: res = ReadNode[index].strRet; break;
                        default: res = ReadNode[index].strRet; break;
                    }
                }
                else
                {
                    index = nTarget - 100;
                    if (WriteNode[index].nExist != 1)
                    {
                        return res;
                    }

                    // These write targets report the polled state of the matching read node rather
                    // than the write's own reply; any other existing write node reports "0".
                    if (index == csWriteCOH.SYSTEM_START)
                    {
                        res = ReadNode[csReadCOH.MAINS_STATUS].nRet == 1 ? "1" : "0";
                    }
                    else if (index == csWriteCOH.LASER_START)
                    {
                        res = ReadNode[csReadCOH.EMS_STATUS].nRet == 1 ? "1" : "0";
                    }
                    else if (index == csWriteCOH.PILOT_LASER)
                    {
                        res = ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1 ? "1" : "0";
                    }
                    else
                    {
                        res = "0";
                    }
                }
            }
            catch (Exception e)
            {

            }

            return res;
        }

        public void ResetLaserStatus()
        {
            nLaserStatus = eLaserStatus.STATUS_NONE;
        }

        /// <summary>
        /// Same values as the list overload, returned without allocating a list.
        /// </summary>
        public void GetLaserPower(out double powerCenter, out double powerRing)
        {
            powerCenter = ReadNode[csReadCOH.LASER_POWER_CENTER].dRet;
            powerRing = ReadNode[csReadCOH.LASER_POWER_RING].dRet;
        }

        /// <summary>
        /// Every output is set to 0.
        /// </summary>
        public void GetLaserCoolingStatus(out double PressureDiff, out double ReturnPressure, out double CCB_PressureOut_Ext, out double CCB_PressureIn_Ext, out double CCB_TempWaterIn_Ext, out double CCB_PWM_X30_MV,
                                                   out double CCB_TempTank_Set_Tracking, out double CCB_TempCoolingWater, out double CCB_PressurePump, out double CCB_FC_MaxFrequency, out double CCB_FC_FrequencyPump, out double TEMP_X80, out double PRES_X90, out ushort SPEED_PAN)
        {
            PressureDiff = ReturnPressure = CCB_PressureOut_Ext = CCB_PressureIn_Ext = CCB_TempWaterIn_Ext = CCB_PWM_X30_MV = CCB_TempTank_Set_Tracking = CCB_TempCoolingWater = CCB_PressurePump = CCB_FC_MaxFrequency = CCB_FC_FrequencyPump = TEMP_X80 = PRES_X90 = 0;
            SPEED_PAN = 0;
        }

        /// <summary>
        /// True when the last error-state read reply contained a '1'.
        /// </summary>
        public bool GetLaserError()
        {
            return ReadNode[csReadCOH.ERROR_STATUS].nRet == 1;
        }

        public bool GetExternalActivation()
        {
            lock (readNodeLock)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the reply to the last emission write, not the polled emission state that
        /// GetLaserReady uses; taking readNodeLock makes it wait for a parse in progress to finish.
        /// </summary>
        public bool GetLaserIsOn()
        {
            lock (readNodeLock)
            {
                return WriteNode[csWriteCOH.LASER_START].nRet == 1;
            }
        }

        public bool GetLaserAssigned()
        {
            lock (readNodeLock)
            {
                return false;
            }
        }

        public bool GetLaserReady()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadCOH.EMS_STATUS].nRet == 1;
            }
        }

        public bool GetProgramActive()
        {
            return ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1;
        }

        /// <summary>
        /// GetProgramActived always returns false, so this does too.
        /// </summary>
        public bool GetProgramCompleted()
        {
            lock (readNodeLock)
            {
                return GetProgramActived();
            }
        }

        public bool GetProgramCancelled()
        {
            lock (readNodeLock)
            {
                return false;
            }
        }

        public int GetProgramNo()
        {
            lock (readNodeLock)
            {
                return -1;
            }
        }

        public int GetProgramLineNo()
        {
            lock (readNodeLock)
            {
                return -1;
            }
        }

        public int SetExternalActivation(bool bOn)
        {
            return 0;
        }

        /// <summary>
        /// Only true sends a reset; false returns 0 and sends nothing.
        /// </summary>
        public int SetLaserReset(bool bOn)
        {
            if (bOn)
                return ResetLaser();
            return 0;
        }

        /// <summary>
        /// Combines LaserOn and LaserOff: same node, same recorded value and same send.
        /// </summary>
        public int SetLaserOn(bool bOn)
        {
            WriteNode[csWriteCOH.LASER_START].nSettingValue = bOn ? 1 : 0;
            string sData = WriteNode[csWriteCOH.LASER_START].strNodeName + (bOn ? "1" : "0") + CRLF;
            return Send(sData, csWriteCOH.LASER_START, CmdType.Write);
        }

        /// <summary>
        /// false only records 0 and returns 0 without sending; true sends the node name as is, with
        /// no value appended, and GetData reports this node through the mains state.
        /// </summary>
        public int SetLaserStart(bool bOn)
        {
            WriteNode[csWriteCOH.SYSTEM_START].nSettingValue = bOn ? 1 : 0;
            if (!bOn)
                return 0;
            return Send(WriteNode[csWriteCOH.SYSTEM_START].strNodeName, csWriteCOH.SYSTEM_START, CmdType.Write);
        }

        public int SetRequestLaser(bool bOn)
        {
            return 0;
        }

        public int SetProgramStartDynamic(bool bOn)
        {
            return 0;
        }

        public int SetProgramStop(bool bOn)
        {
            return 0;
        }

        public int SetProgramNo(int no)
        {
            return 0;
        }

        public bool GetInitCommunication()
        {
            return ReadNode[csReadCOH.INIT_COMMUNICATION].nRet == 1;
        }

        public bool GetEmissionStatus()
        {
            return ReadNode[csReadCOH.EMS_STATUS].nRet == 1;
        }

        public bool GetWarningStatus()
        {
            return ReadNode[csReadCOH.WARNING_STATUS].nRet == 1;
        }

        public bool GetMainsStatus()
        {
            return ReadNode[csReadCOH.MAINS_STATUS].nRet == 1;
        }

        public bool GetPilotLaserStatus()
        {
            return ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1;
        }

        public string GetControlMode()
        {
            return "";
        }

        /// <summary>
        /// Raw reply text before numeric parsing; GetLaserPower gives the parsed value.
        /// </summary>
        public string GetPowerCenter()
        {
            return ReadNode[csReadCOH.LASER_POWER_CENTER].strRet;
        }

        public string GetPowerRing()
        {
            return ReadNode[csReadCOH.LASER_POWER_RING].strRet;
        }

        /// <summary>
        /// Sends the level in tenths, truncated toward zero: 45.67 becomes 456 and goes out as the
        /// name, "456" and CRLF.
        /// </summary>
        public int SetPowerLevel(double dPowerLevel)
        {
            int input = (int)(dPowerLevel * 10); //소수점 아래 한자리까지 허용
            return Send(WriteNode[csWriteCOH.POWER_LEVEL].strNodeName + input.ToString() + CRLF, csWriteCOH.POWER_LEVEL, CmdType.Write);
        }

        /// <summary>
        /// Sent as given, without the scaling SetPowerLevel applies, and no nSettingValue is
        /// recorded.
        /// </summary>
        public int SetPowerCenter(int nCenterPower)
        {
            return Send(WriteNode[csWriteCOH.POWER_CENTER].strNodeName + nCenterPower.ToString() + CRLF, csWriteCOH.POWER_CENTER, CmdType.Write);
        }

        public int SetPowerRing(int nRingPower)
        {
            return Send(WriteNode[csWriteCOH.POWER_RING].strNodeName + nRingPower.ToString() + CRLF, csWriteCOH.POWER_RING, CmdType.Write);
        }

        /// <summary>
        /// Sends the node name alone and records no nSettingValue, so GetLaserResetSetBitStatus
        /// does not change; ClearFault below works the same way.
        /// </summary>
        public int ResetLaser()
        {
            return Send(WriteNode[csWriteCOH.LASER_RESET].strNodeName, csWriteCOH.LASER_RESET, CmdType.Write);
        }

        public int ClearFault()
        {
            return Send(WriteNode[csWriteCOH.CLEAR_FAULT].strNodeName, csWriteCOH.CLEAR_FAULT, CmdType.Write);
        }

        public bool GetProgramInterrupted()
        {

            return false;
        }

        public bool GetProgramActived()
        {

            return false;

        }
        public bool GetEStop()
        {

            return false;

        }

        public bool GetStartLaserSetBitStatus()
        {
            // Init_Key - Status
            return false;
        }

        /// <summary>
        /// Reports the last requested emission value, set by LaserOn, LaserOff, SetLaserOn or
        /// SetData, not a state confirmed by the controller.
        /// </summary>
        public bool GetLaserStartSetBitStatus()
        {
            // Init_Comm - Command            
            return WriteNode[csWriteCOH.LASER_START].nSettingValue == 1;
        }

        public bool GetPilotLaserSetBitStatus()
        {
            // Init_Key - Status
            return ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1;

        }

        /// <summary>
        /// In this class only SetData assigns the reset node's nSettingValue, so ResetLaser alone
        /// leaves this unchanged.
        /// </summary>
        public bool GetLaserResetSetBitStatus()
        {
            return WriteNode[csWriteCOH.LASER_RESET].nSettingValue == 1;
        }

        /// <summary>
        /// True once SetControlModeToRemote, or SetData with 2, has recorded 2; it reflects the
        /// request, not a reply.
        /// </summary>
        public bool GetControlModeSetStatus()
        {
            return WriteNode[csWriteCOH.CONTROL_MODE].nSettingValue == 2;
        }

    }
}
