/*
 * Builds a looping sequence that polls one laser device's parameters while it is activated.
 * Builder stores the device id in a static field, and the Init step resolves it to a device
 * object, also static, which every later step uses. Each pass waits in CheckActive for activation
 * or for the sequence to stop, then reads the state. Fault code and message are read only when the
 * state is error or not initialised, followed by a fixed chain of reads from pump level to shot
 * count that returns to CheckActive. Steps pass nothing between them; each read only updates the
 * device's own cached values.
 */
using Aurora.Api;
using System.Collections.Generic;
using System.Threading;

namespace AuroraLaser.Ekspla.NL202
{
    public class LaserNL202Monitoring
    {
        /// <summary>
        /// Polling interval of the wait loop in CheckActive only; the builder gets its own sleep
        /// time separately.
        /// </summary>
        private const int        SLEEP_TIME_MS                  = 50;
                                                               
        /// <summary>
        /// Step ids: each one registers a step, the flows address steps by it, and the decision
        /// methods return it to choose the next step.
        /// </summary>
        private const string     INIT                           = "Init";
        private const string     CHECK_ACTIVE                   = "Check Activated";
        private const string     CHECK_LASER_STATUS             = "Check Stutus";
        private const string     CHECK_LASER_FAULT_CODE         = "Check Fault Code";
        private const string     CHECK_LASER_PUMP_LEVEL         = "Check Pump Level";
        private const string     CHECK_LASER_FAULT_MSG          = "Check Fault Msg";
        private const string     CHECK_LASER_WAVELENGTH         = "Check WaveLength";
        private const string     CHECK_LASER_ENERGYLEVEL        = "Check EnergyLevel";
        private const string     CHECK_LASER_TTEC1              = "Check TTEC1";
        private const string     CHECK_LASER_BURSTMODE          = "Check BurstMode";
        private const string     CHECK_LASER_QSWADJ_DELAY       = "Check QSWADJ Delay";
        private const string     CHECK_LASER_BURSTLENTH         = "Check BurstLength";
        private const string     CHECK_LASER_SYNCMODE           = "Check SyncMode";
        private const string     CHECK_LASER_SH1TEMP            = "Check SH1 Temp";
        private const string     CHECK_LASER_ATTNTRANS          = "Check AttnTrans";
        private const string     CHECK_LASER_REPRATE            = "Check Repetition Rate";
        private const string     CHECK_LASER_SHOTCNT            = "Check Shot Count";

        private static readonly  Logger Log                     = new Logger("LaserNL202Monitoring");
        /// <summary>
        /// Both fields are static, so they are shared by every sequence built here. A second
        /// Builder call replaces DeviceId. Two sequences end up polling whichever device Init
        /// resolved last.
        /// </summary>
        private static string DeviceId;
        private static LaserDeviceNL202 _laser;  
        
        public static SequenceBuilder Builder(string laserDeviceId)
        {
            DeviceId = laserDeviceId;

            var builder = new SequenceBuilder(sleepTimeMS: 1000, hasLoop:true, LogLevel.VERBOSE);
            builder.AddAction   (INIT                     , new DoAction(Init                    ), false);
            builder.AddDecision (CHECK_ACTIVE             , new DoDecision(CheckActive           ), false);
            builder.AddDecision (CHECK_LASER_STATUS       , new DoDecision(CheckStatus           ), false);
            builder.AddAction   (CHECK_LASER_FAULT_CODE   , new DoAction(CheckLaserFaultCode     ), false);
            builder.AddAction   (CHECK_LASER_PUMP_LEVEL   , new DoAction(CheckLaserPumpLevel     ), false);
            builder.AddAction   (CHECK_LASER_FAULT_MSG    , new DoAction(CheckLaserFaultMsg      ), false);
            builder.AddAction   (CHECK_LASER_WAVELENGTH   , new DoAction(CheckLaserWaveLength    ), false);
            builder.AddAction   (CHECK_LASER_ENERGYLEVEL  , new DoAction(CheckLaserEnergyLevel   ), false);
            builder.AddAction   (CHECK_LASER_TTEC1        , new DoAction(CheckLaserTTEC1         ), false);
            builder.AddAction   (CHECK_LASER_BURSTMODE    , new DoAction(CheckLaserBurstMode     ), false);
            builder.AddAction   (CHECK_LASER_QSWADJ_DELAY , new DoAction(CheckLaserQSWADJDelay   ), false);
            builder.AddAction   (CHECK_LASER_BURSTLENTH   , new DoAction(CheckLaserBurstLength   ), false);
            builder.AddAction   (CHECK_LASER_SYNCMODE     , new DoAction(CheckLaserSyncMode       ), false);
            builder.AddAction   (CHECK_LASER_SH1TEMP      , new DoAction(CheckLaserSH1Temp        ), false);
            builder.AddAction   (CHECK_LASER_ATTNTRANS    , new DoAction(CheckLaserAttnTrans      ), false);
            builder.AddAction   (CHECK_LASER_REPRATE      , new DoAction(CheckLaserReprate        ), false);
            builder.AddAction   (CHECK_LASER_SHOTCNT      , new DoAction(CheckLaserShotCnt        ), false);
            // Init runs once and leads into CheckActive. CheckActive has two exits: to the status
            // check, or to Final to leave the loop.
            builder.Flows       (builder.Init > builder[INIT] > builder[CHECK_ACTIVE]         );

            builder.Flows       (builder[CHECK_ACTIVE] > builder[CHECK_LASER_STATUS]         );

            builder.Flows       (builder[CHECK_ACTIVE] > builder.Final                       );

            // The status decision has two exits: through fault code and fault message into pump
            // level, or straight to pump level.
            builder.Flows       (builder[CHECK_LASER_STATUS]  > builder[CHECK_LASER_FAULT_CODE] > builder[CHECK_LASER_FAULT_MSG] > builder[CHECK_LASER_PUMP_LEVEL]);                             
            builder.Flows       (builder[CHECK_LASER_STATUS]  > builder[CHECK_LASER_PUMP_LEVEL]);
            // Twelve reads from pump level to shot count end back at CheckActive, which closes the
            // loop. A normal pass therefore makes 13 queries, counting the state read, and an
            // error pass makes 15.
            builder.Flows       (builder[CHECK_LASER_PUMP_LEVEL] > builder[CHECK_LASER_WAVELENGTH]   
                                                                > builder[CHECK_LASER_ENERGYLEVEL] 
                                                                > builder[CHECK_LASER_TTEC1] 
                                                                > builder[CHECK_LASER_BURSTMODE] 
                                                                > builder[CHECK_LASER_QSWADJ_DELAY] 
                                                                > builder[CHECK_LASER_BURSTLENTH] 
                                                                > builder[CHECK_LASER_SYNCMODE] 
                                                                > builder[CHECK_LASER_SH1TEMP] 
                                                                > builder[CHECK_LASER_ATTNTRANS] 
                                                                > builder[CHECK_LASER_REPRATE] 
                                                                > builder[CHECK_LASER_SHOTCNT] 
                                                                > builder[CHECK_ACTIVE]);
            

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }

        private static void OnForceError(SequenceContext context, string message)
        {
        }

        private static void OnStopped(SequenceContext context)
        {
        }

        /// <summary>
        /// The "as" cast gives null when the device registered under DeviceId isn't a
        /// LaserDeviceNL202; the first _laser use in CheckActive then throws
        /// NullReferenceException.
        /// </summary>
        private static SequenceActionResult Init(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser = context.Devices[DeviceId] as LaserDeviceNL202;

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Rechecks every 50 ms until the device reports activation or the context is stopped.
        /// Stopping returns the "#FINAL#" id, taking the other outgoing flow to builder.Final.
        /// </summary>
        static string CheckActive(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            while (context.Stopped == false)
            {
                if (_laser.IsActivated == true)
                    return CHECK_LASER_STATUS;

                Thread.Sleep(SLEEP_TIME_MS);
            }

            return "#FINAL#";
        }
        /// <summary>
        /// The read's bool is not checked. If the reply did not change the state, the previously
        /// cached state decides the branch, and only error or not-initialised leads to the fault
        /// reads.
        /// </summary>
        static string CheckStatus(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_State);
            int State = _laser.GetState();

            if (State == (int)LaserNL202.State.LASER_ERROR || State == (int)LaserNL202.State.LASER_NOTINITIALIZED)
            {
                return CHECK_LASER_FAULT_CODE;
            }

            return CHECK_LASER_PUMP_LEVEL;
        }

        /// <summary>
        /// This and every read step below ignore GetLaserParam's result and return Ok, so an empty
        /// or unmatched reply does not stop the loop. Exceptions thrown while parsing a reply leave
        /// the step.
        /// </summary>
        static SequenceActionResult CheckLaserFaultCode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_FaultCode);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserPumpLevel(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_PumpLevel);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserFaultMsg(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_FaultMsg);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserWaveLength(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_Wavelenth);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserEnergyLevel(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_EnergyLevel);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserTTEC1(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_TTec1);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserBurstMode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_BurstMode);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserQSWADJDelay(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_QSWAdjDelay);
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Only refreshes the device's cached burst length.
        /// </summary>
        static SequenceActionResult CheckLaserBurstLength(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_BurstLenth);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserSyncMode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_SyncMode);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserSH1Temp(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_SH1Temp);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserAttnTrans(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_AttnTrans);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserReprate(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_RepetitionRate);
            return SequenceAction.Ok();
        }

        static SequenceActionResult CheckLaserShotCnt(SequenceContext context, string id, SequenceActionResult param)
        {
            // Last read of the pass; the flow after it returns to CheckActive.
            _laser.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_ShotCnt);
            return SequenceAction.Ok();
        }



    }
}
