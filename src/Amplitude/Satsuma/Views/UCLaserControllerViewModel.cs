/*
 * Runs the control panel for one laser device. The constructor looks up the device and a recipe by
 * id, builds commands for laser on and off, saving the device config and opening a settings
 * window, and starts a 300 ms DispatcherTimer. Each tick of that timer copies the device's
 * discrete inputs and input registers into bindable properties. Polling is paused and resumed by
 * the visibility command or by StartMonitoring and StopMonitoring, and a tick does nothing while
 * the device is inactive. Activation state moves both ways: the IsActivated setter drives the
 * device, while activation and deactivation events for the same device id are moved to the
 * dispatcher and only refresh the bound value.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Threading;

using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using static AuroraLaser.Amplitude.Satsuma.LaserDeviceSatsumaDisplay;

namespace AuroraLaser.Amplitude.Satsuma.Views
{
    public class UCLaserControllerViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Starts as "Laser Off" whatever the device's real state is; within this class only
        /// LaserOnOff changes it, and polling never does.
        /// </summary>
        private string m_strLaserStatus = "Laser Off";
        
        /// <summary>
        /// Backing field for IsActivated. HandleActivationChange and OnActiveChanged write it
        /// directly, so setting it never calls the device a second time.
        /// </summary>
        private bool isActivated;

        private IAuroraEnvironment Aurora;
        private WinLaserSettingView m_WinLaserSettingView;

        /// <summary>
        /// Null when the id does not name a LaserDeviceSatsumaDisplay, because the constructor uses
        /// an as cast; DevConfig and the event filter allow for that.
        /// </summary>
        private readonly LaserDeviceSatsumaDisplay m_LaserDevice;
        private readonly IDeviceManager m_DeviceManager;
        private readonly IRecipeManager m_RecipeManager;
        private readonly string m_RecipeId;
        internal readonly ISequence TestSeq;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that built it, so
        /// OnMonitoring can set bound properties without marshalling.
        /// </summary>
        private DispatcherTimer MonitorTimer;

        private bool m_bInterlock;
        private bool m_bSelf_Test;
        private bool m_bModelock;
        private bool m_bFront_End_Ready;
        private bool m_bOscillator_Ready;
        private bool m_bAmplifier_Ready;
        private bool m_bKey;
        private bool m_bStatus;
        private bool m_bShutter_Status;
        private ushort m_usPulsePicker;
        private ushort m_usExternalModulator;
        private double m_dOutputPower;
        private double m_dAmplifier_Write;

        private ushort m_usOscillator_Value;
        private double m_dOscillator_Temp;
        private ushort m_usOscillator_PowerLD;
        private ushort m_usPreamp1_Value;
        private double m_dPreamp1_Temp;
        private ushort m_usPreamp1_PowerLD;
        private double m_dAmplifier_Value;
        private double m_dAmplifier_Temp;
        private double m_dAmplifier_PowerLD;

        private IRecipeItem m_LaserRecipe;

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_SaveRecipes { get; }
        public ICommand CMD_SaveConfigs { get; }
        public ICommand CMD_LaserOnOff { get; }
        public ICommand CMD_SetAmplifier { get; }
        public ICommand CMD_ShowSettingView { get; }

        public bool IsActivated
        {
            get => isActivated;
            // A change from the UI drives the device first. The backing field is then replaced
            // with what the device reports, so a failed activate or deactivate shows the real
            // state. Changes that arrive through OnActiveChanged bypass this setter.
            set
            {
                if (isActivated != value)
                {
                    isActivated = value;
                    HandleActivationChange(value);
                    NotifyPropertyChanged(nameof(IsActivated));
                }
            }
        }
        public ICommand CMD_EnterCommand { get; }

        /// <summary>
        /// Bound status label. LaserOnOff reads it back to decide which way to switch, so the
        /// displayed text is also the toggle state.
        /// </summary>
        public string LaserStatus { get => m_strLaserStatus; set => SetProperty(ref m_strLaserStatus, value, nameof(LaserStatus)); }

        public bool IsInterlock { get => m_bInterlock; set => SetProperty(ref m_bInterlock, value, nameof(IsInterlock)); }
        public bool IsSelfTest { get => m_bSelf_Test; set => SetProperty(ref m_bSelf_Test, value, nameof(IsSelfTest)); }
        public bool IsModelock { get => m_bModelock; set => SetProperty(ref m_bModelock, value, nameof(IsModelock)); }
        public bool IsFrontEndReady { get => m_bFront_End_Ready; set => SetProperty(ref m_bFront_End_Ready, value, nameof(IsFrontEndReady)); }
        public bool IsOscillatorReady { get => m_bOscillator_Ready; set => SetProperty(ref m_bOscillator_Ready, value, nameof(IsOscillatorReady)); }
        public bool IsAmplifierReady { get => m_bAmplifier_Ready; set => SetProperty(ref m_bAmplifier_Ready, value, nameof(IsAmplifierReady)); }
        public bool IsKey { get => m_bKey; set => SetProperty(ref m_bKey, value, nameof(IsKey)); }
        public bool IsStatus { get => m_bStatus; set => SetProperty(ref m_bStatus, value, nameof(IsStatus)); }
        public bool IsShutter { get => m_bShutter_Status; set => SetProperty(ref m_bShutter_Status, value, nameof(IsShutter)); }
        public ushort PulsePicker { get => m_usPulsePicker; set => SetProperty(ref m_usPulsePicker, value, nameof(PulsePicker)); }
        public ushort ExternalModulator { get => m_usExternalModulator; set => SetProperty(ref m_usExternalModulator, value, nameof(ExternalModulator)); }
        public double OutputPower { get => m_dOutputPower; set => SetProperty(ref m_dOutputPower, value, nameof(OutputPower)); }
        public double Amplifier_Write { get => m_dAmplifier_Write; set => SetProperty(ref m_dAmplifier_Write, value, nameof(Amplifier_Write)); }

        public ushort Oscillator_Value { get => m_usOscillator_Value; set => SetProperty(ref m_usOscillator_Value, value, nameof(Oscillator_Value)); }
        public double Oscillator_Temp { get => m_dOscillator_Temp; set => SetProperty(ref m_dOscillator_Temp, value, nameof(Oscillator_Temp)); }
        public ushort Oscillator_PowerLD { get => m_usOscillator_PowerLD; set => SetProperty(ref m_usOscillator_PowerLD, value, nameof(Oscillator_PowerLD)); }

        public ushort Preamp1_Value { get => m_usPreamp1_Value; set => SetProperty(ref m_usPreamp1_Value, value, nameof(Preamp1_Value)); }
        public double Preamp1_Temp { get => m_dPreamp1_Temp; set => SetProperty(ref m_dPreamp1_Temp, value, nameof(Preamp1_Temp)); }
        public ushort Preamp1_PowerLD { get => m_usPreamp1_PowerLD; set => SetProperty(ref m_usPreamp1_PowerLD, value, nameof(Preamp1_PowerLD)); }

        public double Amplifier_Value { get => m_dAmplifier_Value; set => SetProperty(ref m_dAmplifier_Value, value, nameof(Amplifier_Value)); }
        public double Amplifier_Temp { get => m_dAmplifier_Temp; set => SetProperty(ref m_dAmplifier_Temp, value, nameof(Amplifier_Temp)); }
        public double Amplifier_PowerLD { get => m_dAmplifier_PowerLD; set => SetProperty(ref m_dAmplifier_PowerLD, value, nameof(Amplifier_PowerLD)); }

        public IRecipeItem LaserRecipe { get => m_LaserRecipe; set => SetProperty(ref m_LaserRecipe, value, nameof(LaserRecipe)); }

        /// <summary>
        /// Looked up from the device manager on every read, not cached; null when no device was
        /// found.
        /// </summary>
        public IDeviceConfig DevConfig => this.m_LaserDevice == null ? null : this.m_DeviceManager.GetDeviceConfig(m_LaserDevice.DeviceId);

        /// <summary>
        /// deviceId and recipeId are resolved through the environment's managers; neither is
        /// validated here.
        /// </summary>
        public UCLaserControllerViewModel(IAuroraEnvironment aurora, string deviceId, string recipeId)
        {
            this.Aurora = aurora;

            m_DeviceManager = aurora.DeviceManager;
            m_RecipeManager = aurora.RecipeManager;
            m_LaserDevice = aurora.DeviceManager[deviceId] as LaserDeviceSatsumaDisplay;
            m_RecipeId = recipeId;
            // Read once here; LaserRecipe is not reloaded from the recipe manager afterwards.
            m_LaserRecipe = aurora.RecipeManager[recipeId];

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_SaveRecipes = new DelegateCommand(SaveRecipes);
            CMD_SaveConfigs = new DelegateCommand(SaveConfigs);
            CMD_SetAmplifier = new DelegateCommand(SetAmplifier);
            CMD_LaserOnOff = new DelegateCommand(LaserOnOff);
            CMD_ShowSettingView = new DelegateCommand(ShowSettingView);
            CMD_EnterCommand = new DelegateCommand(EnterKey);

            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            // 300 ms gives roughly three reads of the device per second while the timer runs.
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(300);

            // Ticks are queued on this thread's dispatcher, so the first one cannot run before the
            // constructor returns and the subscription below exists.
            StartMonitoring();

            // Merges both event names into one stream. Param must be the device id as a string, so
            // events carrying any other Param type fail the as cast and are dropped.
            aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED").Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                // 내 장비가 Activated되면 알려줘
                .Where(x => (x.Param as string) == m_LaserDevice?.DeviceId)
                // Device Activation이 바뀌는 쓰레드가 background이므로 UI Thread로 작업을 옮겨줘야
                .ObserveOnDispatcher()
                // Device Activation이 변경되면 View가 반영하도록
                .Subscribe(x => OnActiveChanged());
        }

        /// <param name="value">UI에서 Activated 버튼이 눌린 상태</param>
        private void HandleActivationChange(bool value)
        {
            // true calls Activate and false calls Deactivate. The call's own outcome is not
            // inspected; the device's IsActivated is read back instead.
            if (!value)
            {
                m_LaserDevice.Deactivate();
            }
            else
            {
                m_LaserDevice.Activate();
            }
            isActivated = m_LaserDevice.IsActivated;
        }

        protected void OnPropertyChanged(string propertyName)
        {
        }

        private void SaveConfigs(object obj)
        {
            // Persistence is left to the device manager, keyed by the device id; the command
            // parameter is ignored.
            m_DeviceManager.SaveDeviceConfig(m_LaserDevice.DeviceId);
        }

        private void SetAmplifier(object obj)
        {

        }

        private void EnterKey(object obj)
        {
            // Only displays the bound value, formatted with the current culture; nothing is sent
            // to the device.
            MessageBox.Show(Amplifier_Write.ToString());
        }

        private void LaserOnOff(object obj)
        {
            // Exact text match: any status other than "Laser On" switches to on. The label then
            // says what was asked of the laser.
            if (LaserStatus == "Laser On")
            {
                // The label is set after the call returns, so it changes only when LaserOff or
                // LaserOn does not throw.
                m_LaserDevice.LaserOff();
                LaserStatus = "Laser Off";
            }
            else
            {
                m_LaserDevice.LaserOn();
                LaserStatus = "Laser On";
            }
        }

        private void ShowSettingView(object obj)
        {
            // Does nothing while the device is inactive. Each call while active opens another
            // window, and the field keeps a reference only to the latest one.
            if (m_LaserDevice.IsActivated)
            {
                 m_WinLaserSettingView = new WinLaserSettingView(Aurora, m_LaserDevice.DeviceId);
                 m_WinLaserSettingView.Show();
            }

        }

        private void SaveRecipes(object obj)
        {
        }

        public void StopMonitoring()
        {
            // Leaves every monitored property at its last read value until monitoring resumes.
            MonitorTimer.Stop();
        }

        public void StartMonitoring()
        {
            MonitorTimer.Start();
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // An inactive device is not read, so the displayed values freeze at the last reading
            // instead of dropping to zero.
            if (!m_LaserDevice.IsActivated)
                return;

            // Each flag is read by casting its enum member to an int index into DiscreteInputs.
            IsInterlock = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_INTERLOCK];
            IsModelock = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_MODE_LOCK];
            IsFrontEndReady = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_FRONT_END_READY];
            IsOscillatorReady = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_OSCILLATOR_READY];
            IsKey = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_KEY];
            // Always true here, because the method returned above for an inactive device.
            IsStatus = m_LaserDevice.IsActivated;
            IsShutter = m_LaserDevice.DiscreteInputs[(int)e_DISCRETE_INPUT.e_SHUTTER];
            // Dividing by the double 1000.0 keeps the fraction: a raw 2500 becomes 2.5, where
            // integer division would give 2.
            OutputPower = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_OUTPUPT_POWER] / 1000.0;

            // The oscillator and preamp readings, including their temperatures, are copied
            // unscaled.
            Oscillator_Value = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_OSCILLATOR_LD_CURRENT];
            Oscillator_Temp = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_OSCILLATOR_LD_TEMP];
            Oscillator_PowerLD = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_OSCILLATOR_LD_POWER];
            PulsePicker = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_PULSE_PICKER_FREQUENCY];

            Preamp1_Value = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_PREAMP1_LD_CURRENT];
            Preamp1_Temp = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_PREAMP1_LD_TEMP];
            Preamp1_PowerLD = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_PREAMP1_LD_POWER];

            // Amplifier current and power are divided by 1000 like the output power, so 1234
            // becomes 1.234, while the amplifier temperature stays raw.
            Amplifier_Value = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_AMPLIFIER_LD_CURRENT] / 1000.0;
            Amplifier_Temp = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_AMPLIFIER_LD_TEMP];
            Amplifier_PowerLD = m_LaserDevice.InputRegisteres[(int)e_INPUT_REGISTER.e_AMPLIFIER_LD_POWER]  / 1000.0;
        }

        public bool SomeConditionalProperty // Example conditional property
        {
            get
            {
                return false;
            }
            set
            {
                OnPropertyChanged(nameof(SomeConditionalProperty));
                OnPropertyChanged(nameof(Background));
            }
        }

        public Brush Background => SomeConditionalProperty ? Brushes.Pink : Brushes.LightGreen;

        /// <summary>
        /// Test
        /// </summary>
        /// <param name="obj"></param>
        private void OnSeqEvent(EventMessage obj)
        {
            var eventId = (int)obj.Param;


        }

        private void VisibleChanged(object obj)
        {
            // The parameter must be a boxed bool; null or any other type makes this cast throw.
            // Polling therefore runs only while the view reports itself visible.
            if ((bool)obj)
            {
                MonitorTimer.Start();
            }
            else
            {
                MonitorTimer.Stop();
            }
        }

        private void OnActiveChanged()
        {
            // Runs on the dispatcher. Assigns the field, not the property, so the device is not
            // activated or deactivated again for the state it already has.
            isActivated = m_LaserDevice.IsActivated;
            // Called after every event for this device, whether or not the state actually changed.
            NotifyPropertyChanged(nameof(IsActivated));
        }
    }
}
