/*
 * Shows a settings window for one laser device, with the view model behind it. The window builds
 * the view model from the environment and a device id, makes it the DataContext and disposes its
 * event subscription when it closes. When the device is active, the view model fills option lists
 * from enum values, loads current settings into backing fields and announces each change. Trigger,
 * gate and alignment selections are written to the device as soon as they are set, while the
 * numeric fields are sent only when their command runs. Activation and deactivation events for the
 * device are moved to the dispatcher and rerun the same load the constructor uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using MahApps.Metro.Controls;
using System.Windows.Threading;
using Aurora.View;

namespace AuroraLaser.Amplitude.Satsuma.Views
{
    public partial class WinLaserSettingView : Window
    {
        /// <summary>
        /// One view model per window instance; it is not shared or replaced.
        /// </summary>
        private WinLaserSettingViewModel m_ViewModel;
        public WinLaserSettingView(IAuroraEnvironment auroraEnv, string deviceId)
        {
            InitializeComponent();

            // Built after InitializeComponent, and its first load from the device has already run
            // by the time the next line binds it.
            m_ViewModel = new WinLaserSettingViewModel(auroraEnv, deviceId);
            // Setting DataContext here makes every binding in the window read from this view
            // model.
            DataContext = m_ViewModel;
            // A closed window cannot be shown again, so its view model stops listening for good.
            Closed += (s, e) => m_ViewModel.m_DeviceEventSubscription.Dispose();
        }
    }

    public class WinLaserSettingViewModel : NotifyPropertyChangedBase
    {
        private static readonly Logger LOG = new Logger(nameof(WinLaserSettingViewModel));
        /// <summary>
        /// A plain field, not a property. It holds the activation state seen at the last load and
        /// notifies nobody.
        /// </summary>
        bool IsActivated;
        IAuroraEnvironment m_AuroraEnv;
        /// <summary>
        /// Null when the id does not name a LaserDeviceSatsumaDisplay, because the constructor uses
        /// an as cast.
        /// </summary>
        private readonly LaserDeviceSatsumaDisplay m_LaserDevice;
        /// <summary>
        /// Internal so the owning window can dispose it on close; set once in the constructor.
        /// </summary>
        internal readonly IDisposable m_DeviceEventSubscription;

        /// <summary>
        /// Backing fields for the numeric inputs. The load writes them directly and then notifies,
        /// and the Set commands read them through their properties.
        /// </summary>
        short m_WritePulsePickerFrequency;
        ushort m_WriteTransmissionPercent;
        ushort m_WritePulsePickerFrequencyMin;
        short m_WriteWidth;
        short m_WriteDelay;
        short m_WriteFrequency;
        ushort m_WriteFrequencyMin;
        short m_WriteBurstMode;

        /// <summary>
        /// Exposes the resolved device, or null when the lookup failed.
        /// </summary>
        public LaserDeviceSatsumaDisplay LaserDevice => m_LaserDevice;

        /// <summary>
        /// Loaded from GetPulsePickerFrequency and sent by CMD_SetPulsePickerFrequency; editing it
        /// alone changes nothing on the device.
        /// </summary>
        public short WritePulsePickerFrequency { get => m_WritePulsePickerFrequency; set => SetProperty(ref m_WritePulsePickerFrequency, value, nameof(WritePulsePickerFrequency)); }
        public ICommand CMD_SetPulsePickerFrequency { get; }

        /// <summary>
        /// Whole percent shown to the user. The device value is divided by 100 on load and the
        /// input is multiplied by 100 on send, so 45 is sent as 4500.
        /// </summary>
        public ushort WritTransmissionPercent { get => m_WriteTransmissionPercent; set => SetProperty(ref m_WriteTransmissionPercent, value, nameof(WritTransmissionPercent)); }
        public ICommand CMD_SetTransmissionPercent { get; }

        /// <summary>
        /// Never loaded from the device; it starts at 0 and changes only through the binding.
        /// </summary>
        public ushort WritePulsePickerFrequencyMin { get => m_WritePulsePickerFrequencyMin; set => SetProperty(ref m_WritePulsePickerFrequencyMin, value, nameof(WritePulsePickerFrequencyMin)); }
        public ICommand CMD_SetPulsePickerFrequencyMin { get; }

        public short WriteWidth { get => m_WriteWidth; set => SetProperty(ref m_WriteWidth, value, nameof(WriteWidth)); }
        public ICommand CMD_SetWidth { get; }

        public short WriteDelay { get => m_WriteDelay; set => SetProperty(ref m_WriteDelay, value, nameof(WriteDelay)); }
        public ICommand CMD_SetDelay { get; }

        public short WriteFrequency { get => m_WriteFrequency; set => SetProperty(ref m_WriteFrequency, value, nameof(WriteFrequency)); }
        public ICommand CMD_SetFrequency { get; }

        public ushort WriteFrequencyMin { get => m_WriteFrequencyMin; set => SetProperty(ref m_WriteFrequencyMin, value, nameof(WriteFrequencyMin)); }
        public ICommand CMD_SetFrequencyMin { get; }

        public short WriteBurstMode { get => m_WriteBurstMode; set => SetProperty(ref m_WriteBurstMode, value, nameof(WriteBurstMode)); }
        public ICommand CMD_SetBurstMode { get; }

        //해당 함수를 확인하면 Trigger에서 가능한 옵션으 보여주는 것을 알 수 있음
        public List<eLaserTrigger> PulsePickerTriggerList { get; set; }
        /// <summary>
        /// EXTERNAL until a load from an active device replaces it.
        /// </summary>
        eLaserTrigger m_eSelectedPulsePickerTrigger = eLaserTrigger.EXTERNAL;
        public eLaserTrigger SelectedPulsePickerTrigger
        {
            get => m_eSelectedPulsePickerTrigger;
            set
            {
                m_eSelectedPulsePickerTrigger = value;
                // Writes the device on every assignment with no equality check, unlike
                // SelectedTrigger, and raises no change notification itself.
                m_LaserDevice.SetPulsePickerTrigger(value);
            }
        }

        public List<eLaserAlignment> PulsePickerAlignmentList { get; set; }
        eLaserAlignment m_eSelectedPulsePickerAlignment;
        public eLaserAlignment SelectedPulsePickerAlignment
        {
            get => m_eSelectedPulsePickerAlignment;
            set
            {
                m_eSelectedPulsePickerAlignment = value;
                m_LaserDevice.SetPulsePickerAlignment(value);
            }
        }

        public List<eLaserTrigger> TriggerList { get; set; }
        eLaserTrigger m_eSelectedTrigger = eLaserTrigger.EXTERNAL;
        public eLaserTrigger SelectedTrigger
        {
            get => m_eSelectedTrigger;
            set
            {  
                // Assigning the current value again sends nothing to the device.
                if (m_eSelectedTrigger != value)
                {
                    m_eSelectedTrigger = value;
                    m_LaserDevice.SetTrigger(value);
                }
            }
        }

        public List<eLaserGate> GateList { get; set; }
        eLaserGate m_eSelectedGate = eLaserGate.EXTERNAL;
        public eLaserGate SelectedGate
        {
            get => m_eSelectedGate;
            set
            {
                m_eSelectedGate = value;
                m_LaserDevice.SetGate(value);
            }
        }

        public List<eLaserAlignment> AlignmentList { get; set; }
        eLaserAlignment m_eSelectedAlignment;       
        public eLaserAlignment SelectedAlignment
        {
            get => m_eSelectedAlignment;
            set
            {
                m_eSelectedAlignment = value;
                m_LaserDevice.SetAlignment(value);
            }
        }

        public List<eLaserTransmission> TransmissionList { get; set; }
        eLaserTransmission m_eSelectedTransmission;
        public eLaserTransmission SelectedTransmission
        {
            get => m_eSelectedTransmission;
            set
            {
                m_eSelectedTransmission = value;
            }
        }

        public List<eLaserPowerTransmission> PowerTransmissionList { get; set; }
        eLaserPowerTransmission m_eSelectedPowerTransmission = eLaserPowerTransmission.LASER_POWER;
        public eLaserPowerTransmission SelectedPowerTransmission
        {
            get => m_eSelectedPowerTransmission;
            set
            {
                m_eSelectedPowerTransmission = value;
            }
        }

        /// <summary>
        /// Builds commands and option lists, subscribes, then loads once, so a device that is
        /// already active shows its values when the window opens.
        /// </summary>
        public WinLaserSettingViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            m_AuroraEnv = aurora;
            m_LaserDevice = aurora.DeviceManager[deviceId] as LaserDeviceSatsumaDisplay;

            CMD_SetPulsePickerFrequency = new DelegateCommand(SetPulsePickerFrequency);
            CMD_SetPulsePickerFrequencyMin = new DelegateCommand(SetPulsePickerFrequencyMin);
            CMD_SetTransmissionPercent = new DelegateCommand(SetTransmissionPercent);
            CMD_SetWidth = new DelegateCommand(SetWidth);
            CMD_SetDelay = new DelegateCommand(SetDelay);
            CMD_SetFrequency = new DelegateCommand(SetFrequency);
            CMD_SetFrequencyMin = new DelegateCommand(SetFrequencyMin);
            CMD_SetBurstMode = new DelegateCommand(SetBurstMode);

            Init_PulsePickerTriggerList();
            Init_PulsePickerAlignmentList();

            Init_TriggerList();
            Init_GateList();
            Init_AlignmentList();
            Init_TransmissionList();
            Init_PowerTransmissionList();

            // Activation and deactivation both reload. On deactivation the active check skips the
            // reads, so the fields keep their last values. The window disposes the subscription
            // when it closes.
            m_DeviceEventSubscription = Observable.Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED"), aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string)
                .Where((x) => x == m_LaserDevice?.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => OnDeviceActiveChanged());

            // With an inactive device this load reads nothing, so the fields keep their initial
            // values, such as EXTERNAL for the triggers and gate.
            OnDeviceActiveChanged();

        }

        /// <summary>
        /// Writes backing fields and raises notifications itself instead of using the setters.
        /// Values just read from the device are therefore not written back by the setters that call
        /// it.
        /// </summary>
        private void OnDeviceActiveChanged()
        {
            // Recorded before the check, so it also reflects a deactivation, when nothing else is
            // loaded.
            IsActivated = m_LaserDevice.IsActivated;

            if (m_LaserDevice.IsActivated)
            {
                // Narrowed to short by an explicit cast; a device value outside the short range
                // does not survive it.
                m_WritePulsePickerFrequency = (short)m_LaserDevice.GetPulsePickerFrequency();
                OnPropertyChanged(nameof(WritePulsePickerFrequency));

                //PulsePickerTrigger
                bool bPulsePickerTrigger = m_LaserDevice.GetPulsePickerTrigger();
                // A false flag means EXTERNAL and true means INTERNAL.
                if (bPulsePickerTrigger == false)
                {
                    m_eSelectedPulsePickerTrigger = eLaserTrigger.EXTERNAL;
                }
                else
                {
                    m_eSelectedPulsePickerTrigger = eLaserTrigger.INTERNAL;
                }
                OnPropertyChanged(nameof(SelectedPulsePickerTrigger));

                //PulsePickerAlignment
                bool bAlignment = m_LaserDevice.GetPulsePickerAlignment();
                if (bAlignment == false)
                {
                    m_eSelectedPulsePickerAlignment = eLaserAlignment.NO;
                }
                else
                {
                    m_eSelectedPulsePickerAlignment = eLaserAlignment.YES;
                }
                OnPropertyChanged(nameof(SelectedPulsePickerAlignment));


                //burstmode
                m_WriteBurstMode = (short)m_LaserDevice.GetBurstMode();
                OnPropertyChanged(nameof(WriteBurstMode));

                //width
                m_WriteWidth = (short)m_LaserDevice.GetWidth();
                OnPropertyChanged(nameof(WriteWidth));

                //delay
                m_WriteDelay = (short)m_LaserDevice.GetDelay();
                OnPropertyChanged(nameof(WriteDelay));

                //frequency
                m_WriteFrequency = (short)m_LaserDevice.GetFrequency();
                OnPropertyChanged(nameof(WriteFrequency));

                // internal or external
                bool bTrigger = m_LaserDevice.GetTrigger();
                if (bTrigger == false)
                {
                    m_eSelectedTrigger = eLaserTrigger.EXTERNAL;
                }
                else
                {
                    m_eSelectedTrigger = eLaserTrigger.INTERNAL;
                }
                OnPropertyChanged(nameof(SelectedTrigger));

                //gate
                bool bGate = m_LaserDevice.GetGate();
                // The gate flag maps the other way from the trigger flags: false means INTERNAL
                // and true means EXTERNAL.
                if (bGate == false)
                {
                    m_eSelectedGate = eLaserGate.INTERNAL;
                }
                else
                {
                    m_eSelectedGate = eLaserGate.EXTERNAL;
                }
                OnPropertyChanged(nameof(SelectedGate));

                //alignment
                if(m_LaserDevice.GetAlignment() == true)
                {
                    m_eSelectedAlignment = eLaserAlignment.YES;
                }
                else
                {
                    m_eSelectedAlignment = eLaserAlignment.NO;
                }
                OnPropertyChanged(nameof(SelectedAlignment));

                //transmission
                m_WriteTransmissionPercent = (ushort)(m_LaserDevice.GetTransmissionPercent() / 100);
                OnPropertyChanged(nameof(WritTransmissionPercent));


            }
        }

        /// <summary>
        /// Forwards the property name to NotifyPropertyChanged from the base class.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Each Set command ignores its parameter and sends the value currently bound to its
        /// property.
        /// </summary>
        private void SetWidth(object obj)
        {
            m_LaserDevice.SetWidth(WriteWidth);
        }
        private void SetDelay(object obj)
        {
            m_LaserDevice.SetDelay(WriteDelay);
        }
        private void SetFrequency(object obj)
        {
            // Sends WriteFrequency as a short; the load casts the device value to short the same
            // way.
            m_LaserDevice.SetFrequency(WriteFrequency);
        }
        private void SetPulsePickerFrequency(object obj)
        {
            m_LaserDevice.SetPulsePickerFrequency(WritePulsePickerFrequency);
        }
        private void SetTransmissionPercent(object obj)
        {
            // The product is computed as an int and then narrowed, so only inputs up to 655 reach
            // the device unchanged: 656 times 100 is 65600, past the ushort maximum of 65535.
            m_LaserDevice.SetTransmissionPercent((ushort)(WritTransmissionPercent * 100));
        }

        private void SetPulsePickerFrequencyMin(object obj)
        {
            m_LaserDevice.SetPulsePickerFrequencyMin(WritePulsePickerFrequencyMin);
        }

        private void SetFrequencyMin(object obj)
        {
            m_LaserDevice.SetPulsePickerFrequencyMin(WriteFrequencyMin);
        }

        private void SetBurstMode(object obj)
        {
            m_LaserDevice.SetBurstMode(WriteBurstMode);
        }

        /// <summary>
        /// Each list holds every member of its enum, in the order Enum.GetValues returns them,
        /// which is by underlying value.
        /// </summary>
        private void Init_PulsePickerTriggerList()
        {
            PulsePickerTriggerList = Enum.GetValues(typeof(eLaserTrigger)).Cast<eLaserTrigger>().ToList();
        }
        private void Init_PulsePickerAlignmentList()
        {
            PulsePickerAlignmentList = Enum.GetValues(typeof(eLaserAlignment)).Cast<eLaserAlignment>().ToList();
        }

        private void Init_TriggerList()
        {
            TriggerList = Enum.GetValues(typeof(eLaserTrigger)).Cast<eLaserTrigger>().ToList();
        }
        private void Init_GateList()
        {
            GateList = Enum.GetValues(typeof(eLaserGate)).Cast<eLaserGate>().ToList();
        }
        private void Init_AlignmentList()
        {
            AlignmentList = Enum.GetValues(typeof(eLaserAlignment)).Cast<eLaserAlignment>().ToList();
        }
        private void Init_TransmissionList()
        {
            TransmissionList = Enum.GetValues(typeof(eLaserTransmission)).Cast<eLaserTransmission>().ToList();
        }
        private void Init_PowerTransmissionList()
        {
            PowerTransmissionList = Enum.GetValues(typeof(eLaserPowerTransmission)).Cast<eLaserPowerTransmission>().ToList();
        }
    }
}
