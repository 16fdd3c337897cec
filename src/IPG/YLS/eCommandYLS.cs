namespace AuroraLaser.IPG.YLS
{
    /// <summary>
    /// Command codes sent in STRUCT_COMMAND_REQUEST_HEADER.nCommandCode and answered in
    /// STRUCT_COMMAND_RESPONSE_HEADER.nAnswerCode. SetCenterPower and SetRingPower carry a UInt16
    /// value; the others carry no data.
    /// </summary>
    public enum eCommandYLS : ushort
    {
        None = 0,
        ReadLaserData = 1,
        EmissionOn = 2,
        EmissionOff = 3,
        GuideLaserOn = 4,
        GuideLaserOff = 5,
        ResetAlarms = 6,
        SetCenterPower = 7,
        SetRingPower = 8,
    }
}
