/*
 * Integer codes naming a node's value type; the connection code tests only BOOL and STRING, which
 * decide whether a reply is stored as a 0/1 flag or as text.
 */
using Aurora.Api.Devices;

namespace AuroraLaser.Coherent.Arm
{
    // Laser Communication Node Type.
    public class csNodeType
    {
        public const int INT = 0;
        public const int DOUBLE = 1;
        public const int STRING = 2;
        public const int UINT16 = 3;
        public const int UINT32 = 4;
        public const int UINT64 = 5;
        public const int BYTE = 6;
        public const int BOOL = 7;
    }
}
