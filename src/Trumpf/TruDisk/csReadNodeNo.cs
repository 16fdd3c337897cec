namespace AuroraLaser.Trumpf.TruDisk
{
    /// <summary>
    /// Signal numbers for data read from the disk laser, starting at 0; the comments give German
    /// descriptions of each signal's meaning.
    /// </summary>
    public class csReadNodeNo
    {
        /// <summary>
        /// True=Laser aktiviert oder deaktiviert;
        /// False=Laser Funktion abgelehnt von externer Steuerung.
        /// </summary>
        public const int EXT_ACTIVATION_ACTIVE = 0x00;

        /// <summary>
        /// True=Signal zur Absicherung des Arbeitsraums eingeschaltet 
        /// </summary>
        public const int LASER_WARNING_LAMP_IS_ON = 0x01;

        /// <summary>
        /// True=Laser kann eingeschaltet werden.
        /// </summary>
        public const int LASER_READY = 0x02;

        /// <summary>
        /// True=Laser eingeschaltet. Nicht bei PG1, PG2
        /// </summary>
        public const int LASER_IS_ON = 0x03;

        /// <summary>
        /// True=Dies ist der aktuell zugewiesene Laser
        /// </summary>
        public const int LASER_ASSIGNED = 0x04;

        /// <summary>
        /// True=Pilotstrahl eingeschaltet
        /// </summary>
        public const int PILOT_LASER_IS_ON = 0x05;

        /// <summary>
        /// True=Bit der Gerätesteuerung PG 1, wenn ein Programm oder ein Einzelsatz beendet wird.
        /// </summary>
        public const int PROG_COMPLETED = 0x06;

        /// <summary>
        /// True=Es liegt irgendeine Fehlermeldung vor.
        /// </summary>
        public const int FAULT_LASER = 0x07;

        /// <summary>
        /// True=Bit der Gerätesteuerung PG3, wenn ein Programm oder ein Einzelsatz gestartet ist. Es ist True, solange der Anlauf des Programms aktiv ist. Wenn die Programmabarbeitung aktiv ist oder pausiert, ist dieses Bit False.
        /// </summary>
        public const int PROG_ACTIVE = 0x08;

        /// <summary>
        /// True=Bit der Geräteauswahl PG2 wird bei Programmabbruch gesetzt.
        /// </summary>
        public const int PROG_CANCELLED = 0x09;

        /// <summary>
        /// Programm-/Einzelsatzauswahl (Wort).
        /// </summary>
        public const int PROGRAM_NO = 0x0a;

        /// <summary>
        /// Restsatzinformation (Wort).
        /// </summary>
        public const int PROGRAM_LINE_NO = 0x0b;

        /// <summary>
        /// True=Befehl Puls-Laser ein
        /// </summary>
        public const int LASER_ON_PHASE = 0x0c;

        /// <summary>
        /// True=Strahlengang versperrt durch Tür oder Abdeckung im Arbeitsraum
        /// </summary>
        public const int LIGHTPATH_BLOCKED = 0x0d;

        /// <summary>
        /// Status Tür/Zugang Laser Lightkit
        /// </summary>
        public const int LLK_OPEN = 0x0e;

        /// <summary>
        /// True=PRE-Pulse ist ausgeschaltet
        /// </summary>
        public const int LLR_OFF = 0x0f;

        /// <summary>
        /// True=Wenn betriebsstundenabhängige Wartungshinweise angezeigt werden.
        /// </summary>
        public const int MAINTENANCE = 0x10;

        /// <summary>
        /// True=wird die kontinuierliche Leistungsregelung nicht eingehalten.
        /// </summary>
        public const int MONITORING = 0x11;

        /// <summary>
        /// True=Bei der Parametrierung des Lasers wird die maximal zulässige Leistung überschritten oder eine Grenzbedingung für die Schnittstelle erreicht oder überschritten.
        /// </summary>
        public const int POWER_LIMIT = 0x12;

        /// <summary>
        /// True=Aufheizung des Lasers ist aktiv
        /// </summary>
        public const int AUXILIARYHEATING_ACTIVE = 0x13;

        /// <summary>
        /// True=Firmware-Update ist aktiv
        /// </summary>
        public const int FIRMWAREUPDATE_ACTIVE = 0x14;

        /// <summary>
        /// True=Sicherheitsschalter ist offen.
        /// </summary>
        public const int SIK_OPEN = 0x15;

        /// <summary>
        /// True=lokaler Sicherheitszustand Monitor aktiv Nur bei TCO V2 Steuerung
        /// </summary>
        public const int SLEEPMODE_ACTIVE = 0x16;

        /// <summary>
        /// True=Synchronregelung Strahlquelle nicht bereit oder Ringlichtkabel nicht gesteckt, nur bei Umrichterlasern
        /// </summary>
        public const int SYNC_OPEN = 0x17;

        /// <summary>
        /// True=Laser ist betriebsbereit
        /// </summary>
        public const int SYS_READY = 0x18;

        /// <summary>
        /// True=System ist nach SYS-Fehler zurückgesetzt worden
        /// </summary>
        public const int SYS_RESETTED = 0x19;

        /// <summary>
        /// Pulsleistung des Lasers in Watt.
        /// </summary>
        public const int PULSE_POWER = 0x1a;

        /// <summary>
        /// Nominale Pulsleistung in Watt (nicht zulässig auf TruFiber-Laser)
        /// </summary>
        public const int PULSE_POWER_NOMINAL = 0x1b;

        /// <summary>
        /// Durchschnittsleistung des Lasers in Watt (nicht zulässig auf TruFiber-Laser)
        /// </summary>
        public const int CW_POWER = 0x1c;

        /// <summary>
        /// Ausgangsleistung oder Pulsleistung des Lasers in Watt (nur auf Default-Controller zul.)
        /// </summary>
        public const int POWER = 0x1d;

        /// <summary>
        /// Pulsenergie des Lasers in Millijoule (nicht zulässig auf TruFiber Laser).
        /// </summary>
        public const int ENERGEY = 0x1e;

        /// <summary>
        /// Wiederholungsrate oder Pulsfrequenz des Lasers in Kilohertz.
        /// </summary>
        public const int FREQUENCY = 0x1f;

        /// <summary>
        /// Nominale Wiederholungsrate in Kilohertz.
        /// </summary>
        public const int FREQUENCY_NOMINAL = 0x20;

        /// <summary>
        /// Pulsimpulsdauer des Lasers in Mikrosekunden.
        /// </summary>
        public const int PULSE_DURATION = 0x21;

        /// <summary>
        /// Nominale Pulsdauer in Mikrosekunden (nicht zulässig auf TruFiber-Laser).
        /// </summary>
        public const int PULSE_DURATION_NOMINAL = 0x22;

        /// <summary>
        /// Pulsanzahl
        /// </summary>
        public const int PULSE_NUMBER = 0x23;

        /// <summary>
        /// Nominale Pulsanzahl
        /// </summary>
        public const int PULSE_NUMBER_NOMINAL = 0x24;

        /// <summary>
        /// Kühler: Differenzdruck am Laserausgang (Vorlaufanschluss - Rücklaufanschluss)
        /// </summary>
        public const int COOLING_DI_PRESSURE_DIFF = 0x25;

        /// <summary>
        /// Kühler: Rücklaufanschluss: Rücklaufdruck am Lasereingang // nur Disk
        /// </summary>
        public const int COOLING_DI_RETURN_PRESSURE = 0x26;

        /// <summary>
        /// Kühler: Vorlaufdruck am Laserausgang
        /// </summary>
        public const int COOLING_PRESSURE_OUT_EXT = 0x27;

        /// <summary>
        /// Kühler: Rücklaufdruck am Lasereingang
        /// </summary>
        public const int COOLING_PRESSURE_IN_EXT = 0x28;

        /// <summary>
        /// Kühler: Durchschnittliche Vorlauftemperatur am Laserausgang
        /// </summary>
        public const int COOLING_TEMP_WATER_IN_EXT = 0x29;

        /// <summary>
        /// Kühler: Pumpensteuerung (fixe PWM oder externe konstante)
        /// </summary>
        public const int COOLING_PWM_X30_MV = 0x2a;

        /// <summary>
        /// Kühler: Profibus-, TCP/IP-, SoftIO- oder internen PID-Sollwert
        /// </summary>
        public const int COOLING_TEMP_TANK_SET_TRACKING = 0x2b;

        /// <summary>
        /// Kühler: Durchschnittliche Temperatur Kühlwasser 
        /// </summary>
        public const int COOLING_TEMP_COOLING_WATER = 0x2c;

        /// <summary>
        /// Kühler: Pumpendruck
        /// </summary>
        public const int COOLING_PRESSURE_PUMP = 0x2d;

        /// <summary>
        /// Kühler: Maximale Pumpenfrequenz (Ist-Wert)
        /// </summary>
        public const int COOLING_FC_MAX_FREQUENCY = 0x2e;

        /// <summary>
        /// Kühler: Aktuelle Pumpenfrequenz
        /// </summary>
        public const int COOLING_FC_FREQUENCY_PUMP = 0x2f;

        /// <summary>
        /// Kühler: Pumpseite, max. Temperatur Wasser Pumpe/Eingang (Umrichter)
        /// </summary>
        public const int COLLING_TEMP_X80 = 0x30;

        /// <summary>
        /// Kühler: Pumpseite, höchster Druck Wasser im Hochdruck-Pumpenkreislauf (Umrichter)
        /// </summary>
        public const int COLLING_PRES_X90 = 0x31;

        /// <summary>
        /// Kühler: Lüfterdrehzahlen (Umrichter)
        /// </summary>
        public const int COLLING_SPEED_FAN = 0x32;
    }
}
