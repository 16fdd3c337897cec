namespace AuroraLaser.Trumpf.TruDisk
{
    /// <summary>
    /// Signal numbers for writes to the disk laser; they overlap the read numbers, so a number is
    /// only meaningful together with its table.
    /// </summary>
    public class csWriteNodeNo
    {
        /// <summary>
        /// True=Laser halten; False=Laser freigeben
        /// </summary>
        public const int EXT_ACTIVATION = 0x00;

        /// <summary>
        /// True=Fehler zurücksetzen
        /// </summary>
        public const int LASER_RESET = 0x01;
        /// <summary>
        /// True = Laser ein ist nur zulässig im Zyklus Programmiertest, False = Laser aus
        /// </summary>
        public const int LASER_ON = 0x02;
        /// <summary>
        /// True=Programmstopp
        /// </summary>
        public const int PROG_STOP = 0x03;
        /// <summary>
        /// True=Start des dynamischen Programms
        /// </summary>
        public const int PSTART_DYN = 0x04;
        /// <summary>
        /// True=Festhalten dynamisches Programm
        /// </summary>
        public const int REQUEST_LASER = 0x05;
        /// <summary>
        /// True=Statisches Programm Start
        /// </summary>
        public const int PSTART_STATICAL = 0x06;
        /// <summary>
        /// True=Anforderung 1
        /// </summary>
        public const int INQUIRY_1 = 0x07;
        /// <summary>
        /// True=Anforderung 2
        /// </summary>
        public const int INQUIRY_2 = 0x08;
        /// <summary>
        /// True = Pilotlaser einschalten, False = Pilotlaser ausschalten
        /// </summary>
        public const int PILOT_LASER_ON = 0x09;
        /// <summary>
        /// True=Fehler bei Stromversorgung mit Ringlicht (im Feld)
        /// </summary>
        public const int FAULT_EXT = 0x0a;
        /// <summary>
        /// True=Bedienfeld gesperrt
        /// </summary>
        public const int LOCK_OPERATING_PANEL = 0x0b;
        /// <summary>
        /// Programm-/Einzelsatzauswahl (Wort).
        /// </summary>
        public const int PROGRAM_NO = 0x0c;
        /// <summary>
        /// Max. Energie (Wort).
        /// </summary>
        public const int IW03 = 0x0d;
        /// <summary>
        /// This entry carries no description in this table.
        /// </summary>
        public const int IW04 = 0x0e;
        /// <summary>
        /// Frequenz (Wort).
        /// </summary>
        public const int IW05 = 0x0f;
        /// <summary>
        /// Puls-Leistung (Wort).
        /// </summary>
        public const int IW06 = 0x10;
        /// <summary>
        /// Puls Dauer (Wort).
        /// </summary>
        public const int IW07 = 0x11;
        /// <summary>
        /// Max. Pulsanzahl (Wort)
        /// </summary>
        public const int IW08 = 0x12;
    }
}
