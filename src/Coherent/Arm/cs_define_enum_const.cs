/*
 * Defines integer IDs for the values read from the laser and for the controls written to it, plus
 * a result enum for laser calls. Each ID list runs from 0 upward and ends with MAX, its count.
 */
namespace AuroraLaser.Coherent.Arm
{
    public class csReadCOH
    {
        //IO 정보를 읽어들일 연산 레퍼런스 ID 
        public const int INIT_COMMUNICATION = 0;
        public const int EMS_STATUS = 1;
        public const int MAINS_STATUS = 2;
        public const int WARNING_STATUS = 3;
        public const int ERROR_STATUS = 4;
        public const int PILOT_LASER_STATE = 5;
        public const int CONTROL_MODE = 6;
        public const int ERROR_MESSAGE = 7;
        public const int LASER_POWER_CENTER = 8;
        public const int LASER_POWER_RING = 9;
        public const int SYSTEM_CONTROL_STATUS = 10;
        public const int DC_VOLTAGE = 11;
        public const int WARNING_MESSAGE = 12;
        public const int LASER_START = 13;
        /// <summary>
        /// MAX is 14, one past the last ID, which suits sizing an array indexed by these IDs.
        /// </summary>
        public const int MAX = 14;
    }

    public class csWriteCOH
    {
        // 장비제어용 Bit 연산 Value 정의
        public const int SYSTEM_START = 0;
        public const int LASER_START = 1;
        public const int PILOT_LASER = 2;
        public const int LASER_RESET = 3;
        public const int CONTROL_MODE = 4;
        public const int CLEAR_FAULT = 5;
        public const int POWER_LEVEL = 6;
        public const int POWER_CENTER = 7;
        public const int POWER_RING = 8;
        /// <summary>
        /// MAX is 9, the count of the write IDs above.
        /// </summary>
        public const int MAX = 9;
    }

    public enum eLaserRet
    {
        Success = 0,
        /// <summary>
        /// The members after Success take the implicit values 1 and 2.
        /// </summary>
        ErrorNoExisted,
        ErrorCommunication,
    }
}
