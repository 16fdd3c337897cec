/*
 * Holds a pending command's target value and its command type.
 */
using System;

namespace AuroraLaser.Coherent.Arm
{
    public class PendingCommand
    {
        public Int32 TargetCmd;
        public CmdType Type;
    }
}
