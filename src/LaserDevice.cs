/*
 * Exposes one ILaserDevice that forwards each call to a vendor driver picked at activation from
 * Config.LaserType. ActivateDevice builds the driver and gives it that type's default config, with
 * the connection settings replaced by this wrapper's socket or serial settings. On success it sets
 * the driver's IsActivated_InAllLaserDevice flag, and DeactivateDevice clears it. Every forwarding
 * method first honours IsSimul, then requires IsActivated and a driver before delegating. A
 * separate group of methods edits a JSON file of power profiles; each reads the whole file,
 * changes it in memory and writes it back in full.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Aurora.Api;

using AuroraLaser.Ekspla.NL202;
using AuroraLaser.Ekspla;

namespace AuroraLaser
{
    /// <summary>
    /// Callers never see the concrete driver; only the alarm and status string methods reach
    /// vendor-specific members, by casting.
    /// </summary>
    public class LaserDevice : Aurora.Api.Device, ILaserDevice
    {
        public LaserConfig Config { get; set; }

        /// <summary>
        /// Driver chosen by ActivateDevice; it stays null in simulation and after an unrecognised
        /// type, and DeactivateDevice leaves it in place.
        /// </summary>
        private ILaserDevice _LaserDevice;
        protected Logger Log = new Logger("Laser");
        /// <summary>
        /// Caller-supplied driver used as-is for the three *_IO laser types; ActivateDevice neither
        /// configures it nor sets its activation flag.
        /// </summary>
        private ILaserDevice _LaserDeviceWithIO;
        /// <summary>
        /// Default config of the chosen driver, carrying the connection settings taken from Config;
        /// the as casts below hand this same object to the driver's Config.
        /// </summary>
        private IDeviceConfig _LaserDeviceDefaultConfig;
        /// <summary>
        /// Relative file name, so the profile file is resolved against the process's current
        /// working directory.
        /// </summary>
        string pathPowerProfile = "PowerProfileTest.json";

        /// <summary>
        /// Null is accepted for laserDeviceWithIO, but activating one of the IO types then finds no
        /// driver and returns -3000000.
        /// </summary>
        public LaserDevice(string deviceId, ILaserDevice laserDeviceWithIO)
        {
            CommType = CommunicationType.None;
            DeviceId = deviceId;
            _LaserDeviceWithIO = laserDeviceWithIO;
        }
        /// <summary>
        /// config must be a LaserConfig: otherwise the as cast stores null, and ActivateDevice
        /// throws when it reads Config.LaserType unless it returns early.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            this.Config = config as LaserConfig;
            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        public IDeviceConfig GetConfig()
        {
            return Config;
        }

        /// <summary>
        /// An already active or simulated device returns 0 without creating a driver, which is why
        /// the forwarding methods test IsSimul before touching _LaserDevice.
        /// </summary>
        public int ActivateDevice()
        {
            if (IsActivated) return 0;
            if (IsSimul) return 0;

            // Each vendor case builds the driver with DeviceId, fetches that type's default
            // config, overwrites its ConnConfig and hands it to the driver. Arm, RapidLX, YLPP,
            // YLS, TruDisk and TruPulseNano take SocketConfig; Compact, HyperRapid, NL202 and YLPN
            // take SerialConfig.
            switch (Config.LaserType)
            {
                // Satsuma is the only vendor case that keeps the ConnConfig of its own default
                // config instead of one from this wrapper.
                case eLaserType.Amplitude_Satsuma_Laser:
                    _LaserDevice = new Amplitude.Satsuma.LaserDeviceSatsumaDisplay(DeviceId);
                    this._LaserDeviceDefaultConfig = Amplitude.Satsuma.LaserSatsumaConfig.GetDefaultConfig();
                    ((Amplitude.Satsuma.LaserDeviceSatsumaDisplay)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Amplitude.Satsuma.LaserSatsumaConfig;
                    break;
                case eLaserType.Coherent_Arm_Laser:
                    _LaserDevice = new Coherent.Arm.LaserDeviceArm(DeviceId);
                    this._LaserDeviceDefaultConfig = Coherent.Arm.LaserArmConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((Coherent.Arm.LaserDeviceArm)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Coherent.Arm.LaserArmConfig;
                    break;
                case eLaserType.Coherent_Compact_Laser:
                    _LaserDevice = new Coherent.Compact.LaserDeviceCompact(DeviceId, 0);
                    this._LaserDeviceDefaultConfig = Coherent.Compact.LaserCompactMiniConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SerialConfig;
                    ((Coherent.Compact.LaserDeviceCompact)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Coherent.Compact.LaserCompactMiniConfig;
                    break;
                case eLaserType.Coherent_HyperRapid_Laser:
                    _LaserDevice = new Coherent.HyperRapid.LaserDeviceHyperRapid(DeviceId, 1);
                    this._LaserDeviceDefaultConfig = Coherent.HyperRapid.LaserHyperRapidConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SerialConfig;
                    ((Coherent.HyperRapid.LaserDeviceHyperRapid)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Coherent.HyperRapid.LaserHyperRapidConfig;
                    break;
                case eLaserType.Coherent_RapidLX_Laser:
                    _LaserDevice = new Coherent.RapidLX.LaserDeviceRapidLX(DeviceId);
                    this._LaserDeviceDefaultConfig = Coherent.RapidLX.LaserRapidLXConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((Coherent.RapidLX.LaserDeviceRapidLX)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Coherent.RapidLX.LaserRapidLXConfig;
                    break;
                case eLaserType.Ekspla_NL202_Laser:
                    _LaserDevice = new Ekspla.NL202.LaserDeviceNL202(DeviceId);
                    // The Ekspla default config comes from the common LaserEksplaConfig, selected
                    // by passing the NL202 device type.
                    this._LaserDeviceDefaultConfig = LaserEksplaConfig.GetDefaultConfig(eLaserEksplaDeviceType.NL202);
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SerialConfig;
                    ((Ekspla.NL202.LaserDeviceNL202)_LaserDevice).Config = this._LaserDeviceDefaultConfig as LaserEksplaConfig;
                    break;
                case eLaserType.IPG_YLPN_Laser:
                    _LaserDevice = new IPG.YLPN.LaserDeviceYLPN(DeviceId);
                    this._LaserDeviceDefaultConfig = IPG.YLPN.LaserYLPNConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SerialConfig;
                    ((IPG.YLPN.LaserDeviceYLPN)_LaserDevice).Config = this._LaserDeviceDefaultConfig as IPG.YLPN.LaserYLPNConfig;
                    break;
                case eLaserType.IPG_YLPP_Laser:
                    _LaserDevice = new IPG.YLPP.LaserDeviceYLPP(DeviceId);
                    this._LaserDeviceDefaultConfig = IPG.YLPP.LaserYLPPConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((IPG.YLPP.LaserDeviceYLPP)_LaserDevice).Config = this._LaserDeviceDefaultConfig as IPG.YLPP.LaserYLPPConfig;
                    break;
                case eLaserType.IPG_YLS_Laser:
                    _LaserDevice = new IPG.YLS.LaserDeviceYLS(DeviceId);
                    this._LaserDeviceDefaultConfig = IPG.YLS.LaserYLSConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((IPG.YLS.LaserDeviceYLS)_LaserDevice).Config = this._LaserDeviceDefaultConfig as IPG.YLS.LaserYLSConfig;
                    break;
                case eLaserType.Trumpf_TruDisk_Laser:
                    _LaserDevice = new Trumpf.TruDisk.LaserDeviceTruDisk(DeviceId);
                    this._LaserDeviceDefaultConfig = Trumpf.TruDisk.LaserTruDiskConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((Trumpf.TruDisk.LaserDeviceTruDisk)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Trumpf.TruDisk.LaserTruDiskConfig;
                    break;
                case eLaserType.Trumpf_TruPulseNano_Laser:
                    _LaserDevice = new Trumpf.TruPulseNano.LaserDeviceTruPulseNano(DeviceId);
                    this._LaserDeviceDefaultConfig = Trumpf.TruPulseNano.LaserTruPulseNanoConfig.GetDefaultConfig();
                    this._LaserDeviceDefaultConfig.ConnConfig = this.Config.SocketConfig;
                    ((Trumpf.TruPulseNano.LaserDeviceTruPulseNano)_LaserDevice).Config = this._LaserDeviceDefaultConfig as Trumpf.TruPulseNano.LaserTruPulseNanoConfig;
                    break;

                // The three IO types share the injected driver; they have no case in
                // SetIsActivated_InAllLaserDevice, so no flag is set on it.
                case eLaserType.Coherent_Arm_Laser_IO:
                case eLaserType.IPG_Laser_IO:            
                case eLaserType.Trumpf_Laser_IO:
                    _LaserDevice = _LaserDeviceWithIO;
                    break;
                // An unrecognised type logs and leaves _LaserDevice null, so the check below
                // returns -3000000.
                default:
                    Log.E(string.Format("Check Laser Type Setting"), "ActivateDevice");
                    _LaserDevice = null;
                    break;
            }

            // -3000000 marks a missing driver at activation, distinct from the -1000000 the
            // forwarding methods return when not activated.
            if (_LaserDevice == null)
            {
                Log.E(string.Format("LaserDevice is Null"), "ActivateDevice");
                return -3000000;
            }
            // The driver's result is returned unchanged and only 0 counts as success. On failure
            // the new driver stays in _LaserDevice until a later ActivateDevice that passes the
            // early returns replaces it.
            var res = _LaserDevice.ActivateDevice();
            if (res == 0)
            {
                SetIsActivated_InAllLaserDevice(true);
            }
            return res;
        }
        /// <summary>
        /// Casts _LaserDevice back to the class matching Config.LaserType, so LaserType must not
        /// change between activation and deactivation; a mismatch throws InvalidCastException.
        /// </summary>
        private void SetIsActivated_InAllLaserDevice(bool isActivated_InAllLaserDevice)
        {
            switch (Config.LaserType)
            {
                case eLaserType.Amplitude_Satsuma_Laser:
                    ((Amplitude.Satsuma.LaserDeviceSatsumaDisplay)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Coherent_Arm_Laser:
                    ((Coherent.Arm.LaserDeviceArm)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Coherent_Compact_Laser:
                    ((Coherent.Compact.LaserDeviceCompact)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Coherent_HyperRapid_Laser:
                    ((Coherent.HyperRapid.LaserDeviceHyperRapid)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Coherent_RapidLX_Laser:
                    ((Coherent.RapidLX.LaserDeviceRapidLX)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Ekspla_NL202_Laser:
                    ((Ekspla.NL202.LaserDeviceNL202)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.IPG_YLPN_Laser:
                    ((IPG.YLPN.LaserDeviceYLPN)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.IPG_YLPP_Laser:
                    ((IPG.YLPP.LaserDeviceYLPP)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.IPG_YLS_Laser:
                    ((IPG.YLS.LaserDeviceYLS)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Trumpf_TruDisk_Laser:
                    ((Trumpf.TruDisk.LaserDeviceTruDisk)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                case eLaserType.Trumpf_TruPulseNano_Laser:
                    ((Trumpf.TruPulseNano.LaserDeviceTruPulseNano)_LaserDevice).IsActivated_InAllLaserDevice = isActivated_InAllLaserDevice;
                    break;
                // IO types and unrecognised types land here and set nothing.
                default:
                    break;
            }
        }
        /// <summary>
        /// A simulated or inactive device returns 0. On success the driver's flag is cleared, but
        /// the driver itself is kept.
        /// </summary>
        public int DeactivateDevice()
        {
            if (!IsActivated) return 0;
            if (IsSimul) return 0;

            if (_LaserDevice == null)
            {
                Log.E(string.Format("LaserDevice is Null"), "DeactivateDevice");
                return -3000000;
            }
            var res = _LaserDevice.DeactivateDevice();
            if (res == 0)
            {
                SetIsActivated_InAllLaserDevice(false);
            }

            return res;
        }

        /// <summary>
        /// Shared pattern for the int commands: simulation reports success 0, an inactive wrapper
        /// or missing driver gives -1000000, and otherwise the driver's own code is returned.
        /// </summary>
        public int LaserOn()
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }
            
            return _LaserDevice.LaserOn();
        }

        public int LaserOff()
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }

            return _LaserDevice.LaserOff();
        }

        public int PilotLaserOn()
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }
            
            return _LaserDevice.PilotLaserOn();
        }

        public int PilotLaserOff()
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }

            return _LaserDevice.PilotLaserOff();
        }

        /// <summary>
        /// Shared pattern for bool queries: simulation returns true, and an inactive wrapper or
        /// missing driver returns false, which callers cannot tell apart from the driver reporting
        /// false.
        /// </summary>
        public bool GetPilotLaserStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }
            
            return _LaserDevice.GetPilotLaserStatus();
        }

        public bool GetWarningStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }
            
            return _LaserDevice.GetWarningStatus();
        }

        public bool GetEStop()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }
            
            return _LaserDevice.GetEStop();
        }

        /// <summary>
        /// Unlike the other bool queries, simulation returns false here, so a simulated laser
        /// reports no error.
        /// </summary>
        public bool GetLaserError()
        {
            if (IsSimul) return false;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetLaserError();
        }

        /// <summary>
        /// Simulation and an inactive wrapper both give an empty string, so an empty mode does not
        /// say which of the two applies.
        /// </summary>
        public string GetControlMode()
        {
            if (IsSimul) return "";
            if (!IsActivated || _LaserDevice == null)
            {
                return "";
            }

            return _LaserDevice.GetControlMode();
        }

        public bool GetEmissionStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetEmissionStatus();
        }

        public bool GetStartLaserSetBitStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetStartLaserSetBitStatus();
        }

        public bool GetLaserStartSetBitStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetLaserStartSetBitStatus();
        }

        public bool GetLaserReady()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetLaserReady();
        }

        public bool GetPilotLaserSetBitStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }
            return _LaserDevice.GetPilotLaserSetBitStatus();
        }

        public bool GetLaserResetSetBitStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }
            return _LaserDevice.GetLaserResetSetBitStatus();
        }

        /// <summary>
        /// Power readings come back as the driver's strings with no parsing here; simulation or
        /// inactivity gives an empty string.
        /// </summary>
        public string GetPowerCenter()
        {
            if (IsSimul) return "";
            if (!IsActivated || _LaserDevice == null)
            {
                return "";
            }
            return _LaserDevice.GetPowerCenter();
        }
        public string GetPowerRing()
        {
            if (IsSimul) return "";
            if (!IsActivated || _LaserDevice == null)
            {
                return "";
            }
            return _LaserDevice.GetPowerRing();
        }

        public bool GetControlModeSetStatus()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetControlModeSetStatus();
        }

        public bool GetInitCommunication()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetInitCommunication();
        }

        public bool GetConnected()
        {
            if (IsSimul) return true;
            if (!IsActivated || _LaserDevice == null)
            {
                return false;
            }

            return _LaserDevice.GetConnected();
        }

        /// <summary>
        /// nTarget and value pass through unchanged; their meaning is defined by the selected
        /// driver.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }

            return _LaserDevice.SetData(nTarget, value);
        }

        public int ResetLaser()
        {
            if (IsSimul) return 0;
            if (!IsActivated || _LaserDevice == null)
            {
                return -1000000;
            }

            return _LaserDevice.ResetLaser();
        }
        
        /// <summary>
        /// Only IPG_YLS_Laser supports this. The type check runs before the cast, so other types
        /// get null instead of an InvalidCastException; null also means simulation or inactivity.
        /// </summary>
        public List<string> Alarm1String()
        {
            if (IsSimul) return null;
            if (Config.LaserType != eLaserType.IPG_YLS_Laser) return null;
            if (!IsActivated || _LaserDevice == null)
            {
                return null;
            }

            return ((IPG.YLS.LaserDeviceYLS)_LaserDevice).Alarm1String();
        }
        public List<string> Alarm2String()
        {
            if (IsSimul) return null;
            if (Config.LaserType != eLaserType.IPG_YLS_Laser) return null;
            if (!IsActivated || _LaserDevice == null)
            {
                return null;
            }

            return ((IPG.YLS.LaserDeviceYLS)_LaserDevice).Alarm2String();
        }

        /// <summary>
        /// Only Coherent_Arm_Laser qualifies, not Coherent_Arm_Laser_IO, and the list comes from
        /// the Arm driver's GetErrorMessages.
        /// </summary>
        public List<string> AlarmString()
        {
            if (IsSimul) return null;
            if (Config.LaserType != eLaserType.Coherent_Arm_Laser) return null;
            if (!IsActivated || _LaserDevice == null)
            {
                return null;
            }

            return ((Coherent.Arm.LaserDeviceArm)_LaserDevice).GetErrorMessages();
        }

        /// <summary>
        /// Same YLS-only gating as the alarm methods.
        /// </summary>
        public List<string> StatusString()
        {
            if (IsSimul) return null;
            if (Config.LaserType != eLaserType.IPG_YLS_Laser) return null;
            if (!IsActivated || _LaserDevice == null)
            {
                return null;
            }

            return ((IPG.YLS.LaserDeviceYLS)_LaserDevice).StatusString();
        }
        /// <summary>
        /// Reads Config directly, skipping the simulation and activation checks, so it works before
        /// activation but needs Config to be set.
        /// </summary>
        public eLaserType GetLaserType()
        {
            return Config.LaserType;
        }
        /// <summary>
        /// There is no existence check or try/catch here, so a missing or malformed file surfaces
        /// as an exception to the caller.
        /// </summary>
        public TopRootObject LoadPowerProfile()
        {
            return JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
        }
        /// <summary>
        /// Appends a new profile list holding one profile with one default parameter set, creating
        /// the file when absent. It assumes the PowerProfiles and PowerProfileParams collections
        /// exist right after construction, since they are added to at once.
        /// </summary>
        public void AddPowerProfile()
        {
            TopRootObject deserializerData;

            if (File.Exists(pathPowerProfile) == true)
            {
                deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
            }
            else
            {
                deserializerData = new TopRootObject();
                // A fresh root needs its list assigned before the Add below.
                deserializerData.PowerProfilesLists = new List<PowerProfilesList>();
            }
            PowerProfilesList powerProfilesList = new PowerProfilesList();
            PowerProfile powerProfile = new PowerProfile();
            PowerProfileParam powerProfileParam = new PowerProfileParam();

            powerProfile.PowerProfileParams.Add(powerProfileParam);
            powerProfilesList.PowerProfiles.Add(powerProfile);
            deserializerData.PowerProfilesLists.Add(powerProfilesList);
            // The whole document is re-serialized with indentation and overwrites the file; each
            // edit method follows this read-modify-write cycle.
            string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(pathPowerProfile, json);
        }
        /// <summary>
        /// Appends a copy of the selected list. Only the first parameter set of each source profile
        /// is copied, so a source list of three profiles yields three new profiles with one
        /// parameter set each. A profile without parameter sets or a bad index throws, since
        /// nothing is caught here.
        /// </summary>
        public void CopyPowerProfile(int profileListSelectedIndex)
        {
            TopRootObject deserializerData;

            deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
            PowerProfilesList powerProfilesList = new PowerProfilesList();

            for (int i = 0; i < deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Count; i++)
            {
                PowerProfile powerProfile = new PowerProfile();
                powerProfile.PowerProfileParams.Add(new PowerProfileParam());
                powerProfile.PowerProfileParams[0].Copy(deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0]);
                powerProfilesList.PowerProfiles.Add(powerProfile);
            }
            deserializerData.PowerProfilesLists.Add(powerProfilesList);
            string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(pathPowerProfile, json);
        }
        public void SavePowerProfile(int profileListSelectedIndex)
        {
            TopRootObject deserializerData;

            deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
        }
        /// <summary>
        /// Removing a list shifts later lists down one index. Errors such as a missing file or a
        /// bad index are logged, and an error before the write leaves the file as it was.
        /// </summary>
        public void DeleteProfiles(int profileListSelectedIndex)
        {
            try
            {
                TopRootObject deserializerData;

                deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
                deserializerData.PowerProfilesLists.RemoveAt(profileListSelectedIndex);
                string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(pathPowerProfile, json);
            }
            catch (Exception ex)
            {
                Log.E(ex.Message ?? "", "DeleteProfiles");
            }
        }
        /// <summary>
        /// Appends a profile with one default parameter set to the selected list.
        /// </summary>
        public void AddPowerProfileParam(int profileListSelectedIndex)
        {
            TopRootObject deserializerData = new TopRootObject();
            if (File.Exists(pathPowerProfile) == true)
            {
                deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
            }
            else
            {
                // Execution continues after this log on a root that was never read from a file, so
                // the indexing below throws.
                Log.E(string.Format("PowerPorfile Jason file이 존재하지 않습니다."), "AddPowerProfileParam");
            }

            PowerProfile powerProfile = new PowerProfile();
            PowerProfileParam powerProfileParam = new PowerProfileParam();

            powerProfile.PowerProfileParams.Add(powerProfileParam);
            deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Add(powerProfile);
            string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(pathPowerProfile, json);
        }
        /// <summary>
        /// Duplicates the first parameter set of one profile as a new profile at the end of the
        /// same list: with profiles [A, B] and listbox index 1, the list becomes [A, B, B'], where
        /// B' holds a copy of B's first parameter set.
        /// </summary>
        public void CopyProfileParam(int profileListSelectedIndex, int listboxProfileListSelectedIndex)
        {

            TopRootObject deserializerData;

            deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));

            PowerProfile powerProfile = new PowerProfile();
            powerProfile.PowerProfileParams.Add(new PowerProfileParam());
            powerProfile.PowerProfileParams[0].Copy(deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles[listboxProfileListSelectedIndex].PowerProfileParams[0]);
            deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Add(powerProfile);

            string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(pathPowerProfile, json);
        }
        /// <summary>
        /// Removes the whole profile at listboxProfileListSelectedIndex from the chosen list; as in
        /// DeleteProfiles, errors are logged and swallowed.
        /// </summary>
        public void DeleteProfileParam(int profileListSelectedIndex, int listboxProfileListSelectedIndex)
        {
            try
            {
                TopRootObject deserializerData;

                deserializerData = JsonConvert.DeserializeObject<TopRootObject>(File.ReadAllText(pathPowerProfile));
                deserializerData.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.RemoveAt(listboxProfileListSelectedIndex);
                string json = JsonConvert.SerializeObject(deserializerData, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(pathPowerProfile, json);
            }
            catch (Exception ex)
            {
                Log.E(ex.Message ?? "", "DeleteProfileParam");
            }
        }
       
    }
}
