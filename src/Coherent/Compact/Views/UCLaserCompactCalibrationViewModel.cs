/*
 * Drives a calibration screen that relates a laser's output percent to the power a power meter
 * reads in watts. A DispatcherTimer tick (OnMonitoring) polls the laser and the meter. While a
 * measurement runs, the same tick advances a phase machine that steps the laser from
 * BeginPowerPerc towards EndPowerPerc and records one (percent, watt) pair per step into
 * NewCalibData and the "New" chart series. The user then picks a watt threshold (SetROI), fits one
 * or two straight lines of percent against watts (SolveModel) and writes points, settings and fit
 * into the laser's config (SaveApply), after which the stored table is reloaded as "Current". Four
 * point collections feed the chart in the fixed order Current, New, ROI, Model; PlotAxesSwitch
 * swaps X and Y in all of them, so each path that adds points first puts the axes into the
 * orientation its points use.
 */
using Aurora;
using Aurora.View;
using Aurora.Api;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using MathNet.Numerics;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using AuroraPowerMeter;

using PowerMeter = AuroraPowerMeter.PowerMeter;


namespace AuroraLaser.Coherent.Compact.Views
{
  /// <summary>
  /// UCLaserCompactCalibration Module.
  /// </summary>
  public class UCLaserCompactCalibrationViewModel
    : NotifyPropertyChangedBase
  {
    private static readonly Logger Log = new Logger("Laser Calib");

    #region Variable
    #region Property
    #region ViewModel
    private bool _isUCViewEnabled = false;
    /// <summary>Gets or sets a value indicating whether is UCView enabled.</summary>
    public bool IsUCViewEnabled
    {
      get { return _isUCViewEnabled; }
      set { SetProperty(ref _isUCViewEnabled, value); }
    }

    /// <summary>
    /// Follows the laser's activation state, as set by OnLaserDeviceActiveChanged.
    /// </summary>
    private bool _isEnabled = false;
    /// <summary>Gets or sets a value indicating whether is enabled.</summary>
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set { SetProperty(ref _isEnabled, value); }
    }

    /// <summary>Gets or sets a value indicating whether is visible.</summary>
    public bool IsVisible { get; private set; }

    private bool _isLaserDeviceSwitchEnabled;
    /// <summary>Gets or sets a value indicating whether is laser device switch enabled.</summary>
    public bool IsLaserDeviceSwitchEnabled
    {
      get { return _isLaserDeviceSwitchEnabled; }
      set { SetProperty(ref _isLaserDeviceSwitchEnabled, value); }
    }
    /// <summary>
    /// Device ids passed to the constructor; index 0 is shown while IsLaser1 is true and index 1
    /// otherwise, so selecting the second laser needs at least two ids.
    /// </summary>
    private List<string> laserIDs;
    private bool _isLaser1 = true;
    /// <summary>Gets or sets a value indicating whether is laser1.</summary>
    public bool IsLaser1
    {
      get { return _isLaser1; }
      set
      {
        // Assigning the same value does nothing; on a change the device is swapped and the screen
        // re-initialized before the new value is stored, so InitByLaserChange runs while IsLaser1
        // still reports the old selection.
        if (_isLaser1 != value)
        {
          // A running timer is stopped before the swap and started again after InitByLaserChange
          // returns, which also restarts its interval count; a stopped timer is left stopped.
          if (MonitorTimer.IsEnabled)
          {
            Log.V($"IsLaser1: {value}, MonitorTimer is enabled");
            MonitorTimer.Stop();
            // Checked selects laser 1 (laserIDs[0]), unchecked the second laser (laserIDs[1]).
            _laser = _aurora.DeviceManager.GetDevice(laserIDs[value ? 0 : 1]) as LaserDeviceCompact;
            InitByLaserChange();
            MonitorTimer.Start();
          }
          else
          {
            Log.V($"IsLaser1: {value}, MonitorTimer is disabled");
            _laser = _aurora.DeviceManager.GetDevice(laserIDs[value ? 0 : 1]) as LaserDeviceCompact;
            InitByLaserChange();
          }
          SetProperty(ref _isLaser1, value);
        }
      }
    }

    private string _powerMeterInfo;
    /// <summary>Gets or sets the power meter information.</summary>
    public string PowerMeterInfo
    {
      get { return _powerMeterInfo; }
      set { SetProperty(ref _powerMeterInfo, value); }
    }

    private double _powerMeterWatt = 0;
    /// <summary>Gets or sets the power meter watt.</summary>
    public double PowerMeterWatt
    {
      get { return _powerMeterWatt; }
      // Readings are stored rounded to four decimals, e.g. 1.234567 W becomes 1.2346; the
      // measuring loop rounds once more to three decimals before recording.
      set { SetProperty(ref _powerMeterWatt, Math.Round(value, precision4)); }
    }

    private bool _isPowerMeterZeroEnabled = false;
    /// <summary>Gets or sets a value indicating whether is power meter zero enabled.</summary>
    public bool IsPowerMeterZeroEnabled
    {
      get { return _isPowerMeterZeroEnabled; }
      set { SetProperty(ref _isPowerMeterZeroEnabled, value); }
    }

    /// <summary>The set power meter zero command</summary>
    public ICommand CMD_PowerMeterSetZero { get; }
    /// <summary>
    /// Request flag: the command only sets it, and UpdatePowerMeter calls SetZero on the next tick
    /// in which the meter is activated and has no communication error, then clears it.
    /// </summary>
    private bool _setPowerMeterZero = false;
    /// <summary>Power Meter Set Zero</summary>
    /// <param name="obj"></param>
    private void PowerMeterSetZero(object obj)
    {
      _setPowerMeterZero = true;
    }

    /// <summary>The copy current to new command</summary>
    public ICommand CMD_CopyFromCurernt2New { get; }
    /// <summary>Copy Current graph to New</summary>
    /// <param name="obj"></param>
    private void CopyFromCurrent2New(object obj)
    {
      Log.V("CopyFromCurrent2New is clicked", nameof(CopyFromCurrent2New));
      bool yesOrNo = MessageUtil.ShowYesNoMessageDialog("Test Mode: Copy (⇒ new)"
            , @"Would you like to copy Current to New?");

      if (yesOrNo)
      {
        // Deselects the ROI and Model plots (PlotList indexes 2 and 3), leaving Current and New as
        // they are, before their point sets are emptied.
        int plotIndex = 0;
        foreach (PlotCheckBox item in PlotList)
        {
          if (plotIndex > 1)
            item.IsSelected = false;
          plotIndex++;
        }

        observableValuesNew.Clear();
        observableValuesPreProcessing.Clear();
        observableValuesEstimatedModel.Clear();
        // The copied points are added as (percent, watt), so the chart is first switched back to
        // percent on X if it was in watt mode; the switch also swaps every point still in the
        // Current series.
        if (IsXAxisWatt)
          PlotAxesSwitch(null);
        // Blocks the dispatcher thread for 200 ms between clearing the series and adding the new
        // points.
        Thread.Sleep(delayMSForGraph);

        NewCalibData.Clear();
        PlotList[1].IsSelected = true;
        // Each entry of the current table becomes a New entry with its watts rounded to three
        // decimals and Use set, with one matching point in observableValuesNew.
        foreach (PowerCalibData pcd in CurrentCalibData)
        {
          double powerPerc = pcd.PowerPerc;
          double powerWatt = Math.Round(pcd.PowerWatt, precision3);
          NewCalibData.Add(new PowerCalibData()
          {
            PowerPerc = powerPerc,
            PowerWatt = powerWatt,
            Use = true
          });
          observableValuesNew.Add(new ObservablePoint(powerPerc, powerWatt));
        }

        SetControlEnable(true);
        // A copied data set has no ROI yet, so fitting stays off until SetROI re-enables it
        // through CheckTwoSegmentIsValid.
        CanEstimation = false;
      }
      else
      {
        Log.V("CopyFromCurrent2New is cancled", nameof(CopyFromCurrent2New));
      }
    }

    /// <summary>The save as CSV command</summary>
    public ICommand CMD_SaveAsCSV { get; }
    /// <summary>
    /// File name suffix; it starts at 0 for each view model instance and grows by one per save, so
    /// repeated saves in one session go to new files, while a later session writes the same names
    /// again.
    /// </summary>
    private int _fileIndex = 0;
    /// <summary>Save as CSV to External folder.</summary>
    /// <param name="obj"></param>
    private void SaveAsCSV(object obj)
    {
      string dataPath = ConfigurationManager.AppSettings["DATA_PATH"];
      // The path is DATA_PATH from the application settings, then External\Laser, then the laser's
      // DeviceId and the index, e.g. LaserCalData_<id>_0.csv for the first save.
      string dataSource = $"{dataPath}\\External\\Laser\\LaserCalData_{_laser.DeviceId}_{_fileIndex++}.csv";
      // Deleting first makes the AppendAllText below write a fresh file instead of extending an
      // older one.
      if (System.IO.File.Exists(dataSource))
        System.IO.File.Delete(dataSource);

      // One header line, then one line per NewCalibData point with percent at one decimal and
      // watts at three, e.g. 12.5 and 0.8 give "12.5,0.800"; the text is built in memory and
      // written in a single call.
      string tempLine = "Laser Power[%], Power Meter[W]\r\n";
      string[] items = new string[2];
      for (int i = 0; i < NewCalibData.Count; i++)
      {
        items[0] = NewCalibData[i].PowerPerc.ToString("F1");
        items[1] = NewCalibData[i].PowerWatt.ToString("F3");
        tempLine += $"{items[0]},{items[1]}\r\n";
      }
      System.IO.File.AppendAllText(dataSource, tempLine);

      MessageUtil.ShowSaveSuccessDialog();
      Log.V("Save as CSV is success", nameof(SaveAsCSV));
    }

    /// <summary>The save apply command</summary>
    public ICommand CMD_SaveApply { get; }
    /// <summary>Save & Apply to Config file</summary>
    /// <param name="obj"></param>
    private void SaveApply(object obj)
    {
      stPowerModelEnable enable;
      // The three flags handed to the type dialog depend on the fit state: the first is always
      // true, the second is set only for a solved one-segment model and the third only for a
      // solved two-segment model.
      if (IsModelSolved)
      {
        if (IsTwoSegment)
          enable = new stPowerModelEnable(true, false, true);
        else
          enable = new stPowerModelEnable(true, true, false);
      }
      else
      {
        enable = new stPowerModelEnable(true, false, false);
      }
      bool saveApply = MessageUtilLaserCompact.ShowYesNoMessageDialogWireLaserCalib("Save & Apply", @"Please select the Power Calib. type."
        , enable);
      // Cancelling returns before anything is stopped or changed.
      if (!saveApply) return;

      Stopwatch sw = new Stopwatch();
      string sEt = "";
      try
      {
        sw.Restart();
        IsSaveApplyEnabled = false;
        // With fewer than 50 points nothing is written, but since this return sits inside the try,
        // the finally block still reloads the laser's table, redraws Current and restarts the
        // timer.
        if (NewCalibData.Count < 50)
        {
          return;
        }
        // The timer stays stopped until the finally block, a span that also covers the success or
        // failure dialog.
        MonitorTimer.Stop();
        _laser.Config.StartDelay = StartDelay;
        _laser.Config.MeasureDelay = MeasurementDelay;
        _laser.Config.StartPower = Math.Round(BeginPowerPerc, precision1);
        _laser.Config.EndPower = Math.Round(EndPowerPerc, precision1);
        _laser.Config.StepPerc = Math.Round(MeasurementStepPerc, precision1);

        // ModelType is whatever the dialog returned, and both parameter pairs are stored rounded
        // to three decimals for any type; an unsolved model stores the initial zeros, and a
        // one-segment solve leaves index 1 with the values of any earlier two-segment solve.
        _laser.Config.ModelType = (int)MessageUtilLaserCompact.ResultCalibType;
        _laser.Config.ModelParamA0 = Math.Round(_estModelParamA[0], precision3);
        _laser.Config.ModelParamB0 = Math.Round(_estModelParamB[0], precision3);
        _laser.Config.ModelParamA1 = Math.Round(_estModelParamA[1], precision3);
        _laser.Config.ModelParamB1 = Math.Round(_estModelParamB[1], precision3);

        // sEt gathers elapsed milliseconds at three points (config fields set, config saved,
        // cleanup done) for the final log line.
        sEt = sw.ElapsedMilliseconds.ToString();
        string[] items = new string[2];
        // The stored table is rebuilt from scratch, keyed by the percent formatted with one
        // decimal (12.5 becomes "12.5"), with the measured watts as value.
        _laser.Config.PowerValue.Clear();
        foreach (PowerCalibData pcd in NewCalibData)
        {
          _laser.Config.PowerValue.Add(pcd.PowerPerc.ToString("F1"), pcd.PowerWatt);
        }

        _aurora.DeviceManager.SaveDeviceConfig(_laser.DeviceId);
        Log.I($"[{_laser.DeviceId}] [LASER{_laser.Index}] Calibration Data Saved", nameof(SaveApply));
        sEt += "," + sw.ElapsedMilliseconds.ToString();

        MessageUtil.ShowSaveSuccessDialog();
      }
      catch (Exception ex)
      {
        Log.E("Exception: " + ex.Message, nameof(SaveApply));
        MessageUtil.ShowSaveFailedDialog();
      }
      finally
      {
        // Reload and redraw run after success, failure and the early return alike;
        // RefreshCalibrationData also leaves the chart with watts on X.
        _laser.LoadLaserCalibrationData();
        RefreshCalibrationData();
        IsSaveApplyEnabled = true;
        sEt += "," + sw.ElapsedMilliseconds.ToString();

        MonitorTimer.Start();

        Log.V("Save elasped time: " + sEt + " [ms]", nameof(SaveApply));
      }
    }

    /// <summary>
    /// Sets CanEstimation from the ROI points; with no ROI points it only logs and leaves the flag
    /// as it is.
    /// </summary>
    private void CheckTwoSegmentIsValid()
    {
      if (observableValuesPreProcessing == null || observableValuesPreProcessing.Count == 0)
      {
        Log.W("No Train data", nameof(CheckTwoSegmentIsValid));
        return;
      }

      if (IsTwoSegment)
      {
        // ROI points are (watt, percent), so Y is a percent, and the first point is the lowest
        // percent when NewCalibData is ascending, as the measuring loop records it. For two
        // segments an ROI starting above 25 % turns fitting off; a 30 % start would leave the
        // lower line only the points from 30 % to just below 50 %.
        double? yRoiMin = observableValuesPreProcessing[0].Y;
        if (yRoiMin > _warningPercFor2ndSegmentMethod)
        {
          Log.W("ROI for 2nd Segment method is too small", nameof(CheckTwoSegmentIsValid));
          CanEstimation = false;
          return;
        }
        CanEstimation = true;
      }
      else
      {
        // In one-segment mode fitting is enabled once an ROI exists; this branch never turns it
        // off.
        if (IsROIConfigured)
        {
          CanEstimation = true;
        }
      }

    }
    /// <summary>
    /// Split point of the two-segment model: ROI points below 50 % feed the first line, points at
    /// or above it the second, and the drawn model changes lines at the same percent.
    /// </summary>
    const double _beginPercFor2ndSegmentMethod = 50;
    /// <summary>
    /// Highest starting percent of the ROI accepted for the two-segment method.
    /// </summary>
    const double _warningPercFor2ndSegmentMethod = 25;
    private bool _isTwoSegment = false;
    /// <summary>Gets or sets a value indicating whether is two segment.</summary>
    public bool IsTwoSegment
    {
      get { return _isTwoSegment; }
      set
      {
        // Every assignment, even of the same value, marks the model unsolved, which changes the
        // type options SaveApply offers; only a real change re-checks whether fitting is allowed.
        IsModelSolved = false;
        if (_isTwoSegment != value)
        {
          SetProperty(ref _isTwoSegment, value);
          CheckTwoSegmentIsValid();
        }
      }
    }

    private bool _isSegmentToggleSwitchEnabled = false;
    /// <summary>Gets or sets a value indicating whether is segment toggle switch enabled.</summary>
    public bool IsSegmentToggleSwitchEnabled
    {
      get { return _isSegmentToggleSwitchEnabled; }
      set { SetProperty(ref _isSegmentToggleSwitchEnabled, value); }
    }

    private bool _canEstimation = false;
    /// <summary>Gets or sets a value indicating whether is model solving enabled.</summary>
    public bool CanEstimation
    {
      get { return _canEstimation; }
      set { SetProperty(ref _canEstimation, value); }
    }

    /// <summary>Gets a value indicating whether is roi configured.</summary>
    public bool IsROIConfigured { get; private set; }
    private string _model1Result;
    /// <summary>Gets or sets the model1 result.</summary>
    public string Model1Result
    {
      get { return _model1Result; }
      set { SetProperty(ref _model1Result, value); }
    }

    private string _model2Result;
    /// <summary>Gets or sets the model2 result.</summary>
    public string Model2Result
    {
      get { return _model2Result; }
      set { SetProperty(ref _model2Result, value); }
    }

    /// <summary>
    /// Fitted slopes (A) and intercepts (B) of percent as a function of watts; index 0 holds the
    /// single line or the lower segment, index 1 the upper segment, and SaveApply writes both
    /// indexes.
    /// </summary>
    private double[] _estModelParamA = new double[2];
    private double[] _estModelParamB = new double[2];

    /// <summary>The set r o i command</summary>
    public ICommand CMD_SetROI { get; }
    /// <summary>Set ROI button event.</summary>
    /// <param name="obj"></param>
    private void SetROI(object obj)
    {
      // The ROI is taken from NewCalibData, so without measured or copied points nothing changes.
      if (NewCalibData == null || NewCalibData.Count == 0)
      {
        Log.W("No New Calibration data", nameof(SetROI));
        return;
      }
      // ROI points are built as (watt, percent), so the chart moves to watts on X first; that
      // switch also swaps the New points already shown.
      if (!IsXAxisWatt)
        PlotAxesSwitch(null);

      PlotList[2].IsSelected = true;

      observableValuesPreProcessing.Clear();
      // Only points strictly above Threshold watts are kept, in NewCalibData order; with Threshold
      // 0.5, readings of 0.5 W and 0.51 W give one ROI point, at 0.51 W.
      foreach (var newItem in NewCalibData.Where(_ => _.PowerWatt > Threshold).Select(_ => (_.PowerWatt, _.PowerPerc)))
      {
        observableValuesPreProcessing.Add(new ObservablePoint(newItem.PowerWatt, newItem.PowerPerc));
      }
      // CheckTwoSegmentIsValid needs this flag in one-segment mode, so it is set before the check.
      IsROIConfigured = true;

      CheckTwoSegmentIsValid();
    }

    private bool _isCopyFromCurrent2NewEnabled = false;
    /// <summary>Gets or sets a value indicating whether copy from current2 new is enabled.</summary>
    public bool IsCopyFromCurrent2NewEnabled
    {
      get { return _isCopyFromCurrent2NewEnabled; }
      set { SetProperty(ref _isCopyFromCurrent2NewEnabled, value); }
    }

    private double _laserActualPower = 0;
    /// <summary>Gets or sets the laser actual power.</summary>
    public double LaserActualPower
    {
      get { return _laserActualPower; }
      set { SetProperty(ref _laserActualPower, value); }
    }

    private int _startDelay = 0;
    /// <summary>Gets or sets the start delay.</summary>
    public int StartDelay
    {
      get { return _startDelay; }
      set { SetProperty(ref _startDelay, value); }
    }

    private int _measurementDelay = 0;
    /// <summary>Gets or sets the measurement delay.</summary>
    public int MeasurementDelay
    {
      get { return _measurementDelay; }
      set
      {
        // While a measurement runs, a changed delay reaches the timer at once, since each tick is
        // one measurement step; otherwise the value is only stored and LaserPowerMeasureStart
        // applies it.
        if (IsLaserPowerMeasuring)
        {
          if (_measurementDelay != value)
          {
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(value);
          }
        }
        SetProperty(ref _measurementDelay, value);
      }
    }

    private double _beginPowerPerc = 0;
    /// <summary>Gets or sets the begin power perc.</summary>
    public double BeginPowerPerc
    {
      get { return _beginPowerPerc; }
      set { SetProperty(ref _beginPowerPerc, value); }
    }

    private double _endPowerPerc = 0;
    /// <summary>Gets or sets the end power perc.</summary>
    public double EndPowerPerc
    {
      get { return _endPowerPerc; }
      set { SetProperty(ref _endPowerPerc, value); }
    }

    private double _measurementStepPerc = 0;
    /// <summary>Gets or sets the measurement step perc.</summary>
    public double MeasurementStepPerc
    {
      get { return _measurementStepPerc; }
      set { SetProperty(ref _measurementStepPerc, value); }
    }

    private double _laserTargetPowerWatt = 0;
    /// <summary>Gets or sets the laser target power watt.</summary>
    public double LaserTargetPowerWatt
    {
      get { return _laserTargetPowerWatt; }
      set { SetProperty(ref _laserTargetPowerWatt, value); }
    }

    private bool _isLaserTargetPowerWattSetEnabled = false;
    /// <summary>Gets or sets a value indicating whether is laser target power watt set enabled.</summary>
    public bool IsLaserTargetPowerWattSetEnabled
    {
      get { return _isLaserTargetPowerWattSetEnabled; }
      set { SetProperty(ref _isLaserTargetPowerWattSetEnabled, value); }
    }

    private double _laserTargetPower = 0;
    /// <summary>Gets or sets the laser target power.</summary>
    public double LaserTargetPower
    {
      get { return _laserTargetPower; }
      set { SetProperty(ref _laserTargetPower, value); }
    }

    private bool _isLaserTargetPowerSetEnabled = false;
    /// <summary>Gets or sets a value indicating whether is laser target power set enabled.</summary>
    public bool IsLaserTargetPowerSetEnabled
    {
      get { return _isLaserTargetPowerSetEnabled; }
      set { SetProperty(ref _isLaserTargetPowerSetEnabled, value); }
    }

    /// <summary>The laser target power watt set command</summary>
    public ICommand CMD_LaserTargetPowerWattSet { get; }
    /// <summary>Power Watt Set</summary>
    /// <param name="obj"></param>
    private void LaserTargetPowerWattSet(object obj)
    {
      // The watt target goes through the laser's Watt2Power conversion, and the resulting percent
      // is both shown in LaserTargetPower and sent to the laser.
      LaserTargetPower = _laser.Watt2Power(LaserTargetPowerWatt);
      _laser.SetOutputPower(LaserTargetPower);
      Log.I($"[{_laser.DeviceId}] : [{LaserTargetPowerWatt:f1} [W] ({LaserTargetPower:f1} [%])]", nameof(LaserTargetPowerWattSet));
    }

    /// <summary>The laser target power set command</summary>
    public ICommand CMD_LaserTargetPowerSet { get; }
    /// <summary>Power Set</summary>
    /// <param name="obj"></param>
    private void LaserTargetPowerSet(object obj)
    {
      _laser.SetOutputPower(LaserTargetPower);
      Log.I($"[{_laser.DeviceId}] : [{LaserTargetPower:f1}]", nameof(LaserTargetPowerSet));
    }

    private bool _isLaserPowerMeasureStartEnabled = false;
    /// <summary>Gets or sets a value indicating whether is laser power measure start enabled.</summary>
    public bool IsLaserPowerMeasureStartEnabled
    {
      get { return _isLaserPowerMeasureStartEnabled; }
      set { SetProperty(ref _isLaserPowerMeasureStartEnabled, value); }
    }

    private bool _isLaserPowerMeasureStopEnabled = false;
    /// <summary>Gets or sets a value indicating whether is laser power measure stop enabled.</summary>
    public bool IsLaserPowerMeasureStopEnabled
    {
      get { return _isLaserPowerMeasureStopEnabled; }
      set { SetProperty(ref _isLaserPowerMeasureStopEnabled, value); }
    }

    /// <summary>Gets a value indicating whether is model solved.</summary>
    public bool IsModelSolved
    {
      get; set;
    }

    private double _threshold = 0;
    /// <summary>Gets or sets the threshold.</summary>
    public double Threshold
    {
      get { return _threshold; }
      set { SetProperty(ref _threshold, value); }
    }

    private bool _isThresholdSetEnabled = false;
    /// <summary>Gets or sets a value indicating whether is threshold set enabled.</summary>
    public bool IsThresholdSetEnabled
    {
      get { return _isThresholdSetEnabled; }
      set { SetProperty(ref _isThresholdSetEnabled, value); }
    }
    private bool _isSaveApplyEnabled = false;
    /// <summary>Gets or sets a value indicating whether is save apply enabled.</summary>
    public bool IsSaveApplyEnabled
    {
      get { return _isSaveApplyEnabled; }
      set { SetProperty(ref _isSaveApplyEnabled, value); }
    }

    private bool _isSaveAsCSVEnabled = false;
    /// <summary>Gets or sets a value indicating whether is save as csv enabled.</summary>
    public bool IsSaveAsCSVEnabled
    {
      get { return _isSaveAsCSVEnabled; }
      set { SetProperty(ref _isSaveAsCSVEnabled, value); }
    }
    /// <summary>Gets a value indicating whether is laser power measuring.</summary>
    public bool IsLaserPowerMeasuring
    {
      get;
      set;
    }
    /// <summary>
    /// Only ever incremented in this class, once per collected point.
    /// </summary>
    public int _newSelectedIndex = 0;
    /// <summary>Gets or sets the new selected index.</summary>
    public int NewSelectedIndex
    {
      get { return _newSelectedIndex; }
      set { SetProperty(ref _newSelectedIndex, value); }
    }

    private bool _isXAxisWatt = false;
    /// <summary>Gets or sets a value indicating whether is x axis watt.</summary>
    public bool IsXAxisWatt
    {
      get { return _isXAxisWatt; }
      set { SetProperty(ref _isXAxisWatt, value); }
    }

    private bool _isAxesSwitchEnabled = false;
    /// <summary>Gets or sets a value indicating whether is axes switch enabled.</summary>
    public bool IsAxesSwitchEnabled
    {
      get { return _isAxesSwitchEnabled; }
      set { SetProperty(ref _isAxesSwitchEnabled, value); }
    }

    public ObservableCollection<PowerCalibData> CurrentCalibData { get; set; }
    public ObservableCollection<PowerCalibData> NewCalibData { get; set; }

    /// <summary>Gets or sets the series.</summary>
    public ObservableCollection<ISeries> Series { get; set; }
    /// <summary>Gets or sets the axes.</summary>
    public Axis[] XAxes { get; set; }
    /// <summary>Gets or sets the axes.</summary>
    public Axis[] YAxes { get; set; }
    /// <summary>Gets or sets the text paint.</summary>
    public SolidColorPaint LegendTextPaint { get; set; }
    /// <summary>The axes switch command</summary>
    public ICommand CMD_AxesSwitch { get; }
    /// <summary>The plot zoom reset command</summary>
    public ICommand CMD_PlotZoomReset { get; }
    /// <summary>
    /// Tolerance added before the end-of-range test, so a rounded target equal to EndPowerPerc
    /// counts as reached.
    /// </summary>
    const double EPS5 = 1e-5;
    const int precision1 = 1;
    const int precision3 = 3;
    const int precision4 = 4;
    /// <summary>
    /// Milliseconds waited after chart series are cleared, through Thread.Sleep or Task.Delay.
    /// </summary>
    const int delayMSForGraph = 200;
    /// <summary>
    /// Point sets for the Current, New, ROI and Model series; their X/Y order follows IsXAxisWatt,
    /// and PlotAxesSwitch swaps all of them together.
    /// </summary>
    private ObservableCollection<ObservablePoint> observableValuesCurrent;
    private ObservableCollection<ObservablePoint> observableValuesNew;
    private ObservableCollection<ObservablePoint> observableValuesPreProcessing;
    private ObservableCollection<ObservablePoint> observableValuesEstimatedModel;
    const string AxisXLabel = "Power [%]";
    const string AxisYLabel = "Power [W]";
    /// <summary>AxesSwitch</summary>
    /// <param name="obj"></param>
    private void PlotAxesSwitch(object obj)
    {
      // Swaps X and Y of every point in every series, so percent and watts trade axes, then
      // toggles IsXAxisWatt and renames the axes to match; two calls restore the original layout.
      foreach (var item in Series)
      {
        if (item != null && item.Values != null)
        {
          foreach (ObservablePoint point in item.Values)
          {
            var temp = point.X;
            point.X = point.Y;
            point.Y = temp;
          }
        }
      }
      IsXAxisWatt = !IsXAxisWatt;
      if (IsXAxisWatt)
      {
        XAxes[0].Name = AxisYLabel;
        YAxes[0].Name = AxisXLabel;
      }
      else
      {
        XAxes[0].Name = AxisXLabel;
        YAxes[0].Name = AxisYLabel;
      }
    }
    /// <summary>Plot zoom reset event.</summary>
    /// <param name="obj"></param>
    private void PlotZoomReset(object obj)
    {
      // Null limits let the chart fit each axis to its data again.
      XAxes[0].MaxLimit = null;
      XAxes[0].MinLimit = null;
      YAxes[0].MaxLimit = null;
      YAxes[0].MinLimit = null;
    }
    /// <summary>Gets or sets the radio list.</summary>
    public List<PlotCheckBox> PlotList { get; set; }
    /// <summary>Gets or sets the calib models.</summary>
    public List<CalibRadioButton> CalibModelList { get; set; }

    /// <summary>
    /// The setter stores the value without raising a change notification.
    /// </summary>
    CalibRadioButton _selectedCalibModelItem;
    /// <summary>Gets or sets the selected calib model item.</summary>
    public CalibRadioButton SelectedCalibModelItem
    {
      get
      {
        return _selectedCalibModelItem;
      }
      set
      {
        _selectedCalibModelItem = value;
      }
    }
    #endregion
    #region Laser, PowerMeter
    private IAuroraEnvironment _aurora;
    private LaserDeviceCompact _laser;
    private PowerMeter _pm30;
    #endregion
    #region MonitorTimer
    /// <summary>
    /// Runs OnMonitoring on the dispatcher thread, every 100 ms normally and every MeasurementDelay
    /// ms during a measurement.
    /// </summary>
    private readonly DispatcherTimer MonitorTimer;
    /// <summary>
    /// Idle tick interval in milliseconds, also the polling step in LaserPowerMeasureStop.
    /// </summary>
    private int delayForTimer;
    #endregion
    #region TimerStopwatch
    /// <summary>Gets or sets the sw monitor.</summary>
    private Stopwatch _swMonitor;
    /// <summary>Gets or sets the sw test.</summary>
    private Stopwatch _swTest;
    #endregion
    #region LUKASTEST
    private bool _isLUKASTEST_TimerInterval = false;
    #endregion
    #endregion
    #endregion
    #region Constructor
    /// <summary>Shows the first laser of laserIds (IsLaser1) with the power meter powerMeterId.</summary>
    public UCLaserCompactCalibrationViewModel(IAuroraEnvironment aurora, List<string> laserIds, string powerMeterId)
    {
      _aurora = aurora;
      laserIDs = laserIds;
      // The first id is shown at start, matching IsLaser1 defaulting to true; the as casts leave a
      // field null if the device has another type.
      _laser = aurora.DeviceManager.GetDevice(laserIDs[0]) as LaserDeviceCompact;
      _pm30 = aurora.DeviceManager.GetDevice(powerMeterId) as PowerMeter;

      CMD_PowerMeterSetZero = new DelegateCommand(PowerMeterSetZero);
      CMD_CopyFromCurernt2New = new DelegateCommand(CopyFromCurrent2New);
      CMD_SaveAsCSV = new DelegateCommand(SaveAsCSV);
      CMD_SaveApply = new DelegateCommand(SaveApply);
      CMD_SetROI = new DelegateCommand(SetROI);
      CMD_LaserTargetPowerWattSet = new DelegateCommand(LaserTargetPowerWattSet);
      CMD_LaserTargetPowerSet = new DelegateCommand(LaserTargetPowerSet);
      CMD_AxesSwitch = new DelegateCommand(PlotAxesSwitch);
      CMD_PlotZoomReset = new DelegateCommand(PlotZoomReset);
      CMD_LaserPowerMeasureStart = new DelegateCommand(LaserPowerMeasureStart);
      CMD_LaserPowerMeasureStop = new DelegateCommand(LaserPowerMeasureStop);
      CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
      CMD_SolveModel = new DelegateCommand(SolveModel);

      CurrentCalibData = new ObservableCollection<PowerCalibData>();
      NewCalibData = new ObservableCollection<PowerCalibData>();
      observableValuesCurrent = new ObservableCollection<ObservablePoint>();
      observableValuesNew = new ObservableCollection<ObservablePoint>();
      observableValuesPreProcessing = new ObservableCollection<ObservablePoint>();
      observableValuesEstimatedModel = new ObservableCollection<ObservablePoint>();

      // PlotList indexes follow this order: 0 Current, 1 New, 2 ROI, 3 Model.
      Series = new ObservableCollection<ISeries>
      {
        new ScatterSeries<ObservablePoint> { Name = "Current", Values = observableValuesCurrent },
        new ScatterSeries<ObservablePoint> { Name = "New", Values = observableValuesNew },
        new ScatterSeries<ObservablePoint> { Name = "ROI", Values = observableValuesPreProcessing },
        new LineSeries<ObservablePoint> { Name = "Model", Values = observableValuesEstimatedModel },
      };
      XAxes = new[] { new Axis { Name = AxisXLabel } };
      YAxes = new[] { new Axis { Name = AxisYLabel } };
      // One check box per series with its index, so PlotList[0] to PlotList[3] are Current, New,
      // ROI and Model, the indexes used throughout this class.
      PlotList = Series.Select((series, i) => new PlotCheckBox(i, series.Name, series)).ToList();
      // UpdateCalibModelSelector addresses these entries by index, so the order LUT, Lin1Seg,
      // Lin2Seg matters.
      CalibModelList = new List<CalibRadioButton> { new CalibRadioButton("LUT"), new CalibRadioButton("Lin1Seg"), new CalibRadioButton("Lin2Seg") };

      _swMonitor = new Stopwatch();
      _swTest = new Stopwatch();
      // The timer is created but not started; VisibleChanged starts it when the view is shown.
      delayForTimer = 100;
      MonitorTimer = new DispatcherTimer();
      MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);
      MonitorTimer.Tick += OnMonitoring;

      // Activation and deactivation events are filtered by the DeviceId of the laser selected when
      // each event arrives, since the lambda reads _laser at that moment, and are handled on the
      // dispatcher thread.
      aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED").Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
        .Where(x => (x.Param as string) == _laser?.DeviceId)
        .ObserveOnDispatcher()
        .Subscribe(x => OnLaserDeviceActiveChanged());
      // Same pattern for the power meter, whose handler only updates PowerMeterInfo.
      aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED").Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
        .Where(x => (x.Param as string) == _pm30?.DeviceId)
        .ObserveOnDispatcher()
        .Subscribe(x => OnPowerMeterDeviceActiveChanged());
    }
    #endregion
    #region Function

    #region UI Interaction 관련
    /// <summary>Handles the  event.</summary>
    private void OnLaserDeviceActiveChanged()
    {
      // Activation re-enables the view and reinitializes it only while visible; on deactivation
      // the graph and both tables are cleared only while hidden, so a visible screen keeps its
      // data.
      if (_laser.IsActivated)
      {
        IsEnabled = true;
        if (IsVisible)
        {
          InitByLaserActivate();
        }
      }
      else
      {
        IsEnabled = false;
        if (!IsVisible)
        {
          InitGraph(eInitBy.LaserActivate);
          if (NewCalibData.Count != 0)
            NewCalibData.Clear();
          if (CurrentCalibData.Count != 0)
            CurrentCalibData.Clear();
        }
      }
    }

    private void OnPowerMeterDeviceActiveChanged()
    {
      if (_pm30.IsActivated)
      {
        PowerMeterInfo = "Activated";
      }
      else
      {
        PowerMeterInfo = "Not activated";
      }
    }

    private void OnMonitoring(object sender, EventArgs e)
    {
      // Without an activated laser the tick does nothing, including meter reading and measurement
      // phases. The meter is read before LaserPowerMeasuring, so a Collecting step records this
      // tick's reading, taken one interval after the previous step set the power.
      if (!_laser.IsActivated) return;
      _laser.Update();
      UpdateActualLaserPower();
      UpdatePowerMeter();

      LaserPowerMeasuring();

      if (_isLUKASTEST_TimerInterval)
      {
        _swTest.Restart();
      }
    }

    /// <summary>The laser power measure start command</summary>
    public ICommand CMD_LaserPowerMeasureStart { get; }

    /// <summary>Starts the laser power measurement, switches control phase</summary>
    /// <param name="obj"></param>
    private async void LaserPowerMeasureStart(object obj)
    {
      // Needs an activated meter and a non-empty status text before anything is changed.
      if (!_pm30.IsActivated || (PowerMeterInfo.Length < 1))
      {
        Log.E("PowerMeter Connection Error", nameof(LaserPowerMeasureStart));
        return;
      }
      
      // Disables the other controls and enables Stop.
      SetControlEnable(false);

      int plotIndex = 0;
      foreach (PlotCheckBox item in PlotList)
      {
        if (plotIndex > 1)
          item.IsSelected = false;
        plotIndex++;
      }

      observableValuesNew.Clear();
      observableValuesPreProcessing.Clear();
      observableValuesEstimatedModel.Clear();
      // New points are plotted as (percent, watt), so the chart returns to percent on X.
      if (IsXAxisWatt)
        PlotAxesSwitch(null);

      // From here each tick is one step; after the first point every point needs a set tick and a
      // collect tick, so a MeasurementDelay of 500 ms gives about one point per second.
      MonitorTimer.Interval = TimeSpan.FromMilliseconds(MeasurementDelay);
      await Task.Delay(delayMSForGraph);

      NewCalibData.Clear();
      // The laser goes to the starting percent and the method waits StartDelay ms before measuring
      // begins; the Init phase sends the same value again on the first tick.
      LaserTargetPower = BeginPowerPerc;
      _laser.SetOutputPower(LaserTargetPower);
      await Task.Delay(StartDelay);

      // Both assignments run on the dispatcher thread with no await between them, so the first
      // tick sees Init with measuring already on.
      powerCalibPhase = ePowerCalibPhase.Init;

      SetMenuEnable(false);

      IsLaserPowerMeasuring = true;
    }

    private void SetMenuEnable(bool IsEnabled)
    {
      // Publishes a request to enable or disable the main menu; a measurement disables it, and
      // Finish or Stop re-enables it.
      _aurora.EventPublisher.Publish(new EventMessage("", "AURORA_REQ_MAIN_MENU_ENABLE", IsEnabled));
    }

    /// <summary>The laser power measure stop command</summary>
    public ICommand CMD_LaserPowerMeasureStop { get; }
    /// <summary>
    /// Order of phases: Idle, Init, Collecting, then LaserPowerSet and Collecting in turn until the
    /// end percent, then Finish and back to Idle; LaserPowerMeasuring advances one phase per tick.
    /// </summary>
    private ePowerCalibPhase powerCalibPhase = ePowerCalibPhase.Idle;
    /// <summary>Stops the laser power measurement, switches control phase</summary>
    /// <param name="obj"></param>
    private async void LaserPowerMeasureStop(object obj)
    {
      IsLaserPowerMeasureStopEnabled = false;

      // Waits, polling every 100 ms, until a measurement is marked running, e.g. when Stop is
      // pressed during the delays in LaserPowerMeasureStart.
      while (!IsLaserPowerMeasuring)
      {
        await Task.Delay(delayForTimer);
      }
      if (IsLaserPowerMeasuring)
      {
        // Clearing the flag makes the next tick force the phase to Idle; the loop waits for that
        // before the laser is set to 0 % and the menu re-enabled.
        IsLaserPowerMeasuring = false;

        while (powerCalibPhase != ePowerCalibPhase.Idle)
        {
          await Task.Delay(delayForTimer);
        }

        LaserTargetPower = 0;
        _laser.SetOutputPower(LaserTargetPower);

        SetMenuEnable(true);
      }

      MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);

      IsLaserTargetPowerSetEnabled = IsLaserTargetPowerWattSetEnabled = true;
      // Together with the next assignment this leaves Start enabled and Stop disabled.
      IsLaserPowerMeasureStartEnabled = IsLaserPowerMeasureStopEnabled = true;
      IsLaserPowerMeasureStopEnabled = false;

      SetControlEnable(true);

      powerCalibPhase = ePowerCalibPhase.Idle;
    }

    double fPowerMeterValue = 0;
    /// <summary>Laser Power Measuring Integration </summary>
    private void LaserPowerMeasuring()
    {
      // Any tick without a running measurement resets the phase to Idle, which
      // LaserPowerMeasureStop waits for.
      if (!IsLaserPowerMeasuring)
      {
        powerCalibPhase = ePowerCalibPhase.Idle;
        return;
      }

      // Losing the meter mid-run jumps to Finish, which the switch below handles in the same tick;
      // fPowerMeterValue then keeps its last reading.
      if (!_pm30.IsActivated)
      {
        Log.E("PowerMeter is not activated", nameof(LaserPowerMeasuring));
        powerCalibPhase = ePowerCalibPhase.Finish;
      }
      else
      {
        fPowerMeterValue = Math.Round(PowerMeterWatt, precision3);
      }

      switch (powerCalibPhase)
      {
        default:
          break;
        case ePowerCalibPhase.Init:
          {
            // Shows the New series and applies the start percent; nothing is recorded on this
            // tick.
            PlotList[1].IsSelected = true;
            LaserTargetPower = BeginPowerPerc;
            _laser.SetOutputPower(LaserTargetPower);
            powerCalibPhase = ePowerCalibPhase.Collecting;
          }
          break;
        case ePowerCalibPhase.Collecting:
          {
            // Records the current target percent with this tick's meter reading, then tests the
            // end condition.
            NewCalibData.Add(new PowerCalibData()
            {
              PowerPerc = LaserTargetPower,
              PowerWatt = fPowerMeterValue,
              Use = true,
            });
            NewSelectedIndex++;
            observableValuesNew.Add(new ObservablePoint(LaserTargetPower, fPowerMeterValue));
            // With Begin 10, End 12 and Step 1 this records 10, 11 and 12 and finishes after 12;
            // with Step 0.3 it records 10 to 11.8 and then 12.1, since 11.8 is below 12, so the
            // last point can pass EndPowerPerc.
            if (Math.Round(LaserTargetPower, precision1) + EPS5 >= EndPowerPerc)
            {
              powerCalibPhase = ePowerCalibPhase.Finish;
            }
            else
            {
              powerCalibPhase = ePowerCalibPhase.LaserPowerSet;
            }
          }
          break;
        case ePowerCalibPhase.LaserPowerSet:
          {
            // Each step adds MeasurementStepPerc and rounds to one decimal, so repeated additions
            // do not drift, e.g. 10.3 + 0.3 is stored as 10.6.
            LaserTargetPower = Math.Round((LaserTargetPower + MeasurementStepPerc), precision1);
            _laser.SetOutputPower(LaserTargetPower);
            powerCalibPhase = ePowerCalibPhase.Collecting;
          }
          break;
        case ePowerCalibPhase.Finish:
          {
            // Turns the laser off, restores controls and the 100 ms interval and returns to Idle;
            // the menu and flag are reset here only when the run ended by itself, since Stop
            // clears the flag first and does both itself.
            _laser.SetOutputPower(0);
            SetControlEnable(true);

            powerCalibPhase = ePowerCalibPhase.Idle;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);

            if (IsLaserPowerMeasuring)
            {
              SetMenuEnable(true);
              IsLaserPowerMeasuring = false;
            }
          }
          break;
        case ePowerCalibPhase.Idle:
          {
            // nothing happens
          }
          break;
      }
    }

    private void UpdateActualLaserPower()
    {
      if (!_laser.IsNetworkError())
      {
        STRUCT_STATUS_REGISTER statusRegister = _laser.GetLaserStatusInfo();
        // The status register value is scaled by 0.1, so a raw 523 gives 52.3; on a network error
        // 0 is shown.
        LaserActualPower = statusRegister.PowerValue * 0.1;
      }
      else
      {
        LaserActualPower = 0;
      }
    }

    private void UpdatePowerMeter()
    {
      // Measures time since the last good reading or recovery attempt.
      if (!_swMonitor.IsRunning)
        _swMonitor.Restart();

      if (_pm30.IsActivated && !_pm30.IsCommError)
      {
        // Zeroing is offered only while no measurement runs.
        IsPowerMeterZeroEnabled = !IsLaserPowerMeasuring;
        if (_setPowerMeterZero)
        {
          _pm30.SetZero();
          _setPowerMeterZero = false;
        }

        {
          double fMeasureValue;
          // In simulation the meter is first fed the laser's actual percent converted to watts, so
          // the reading follows the laser.
          if (_pm30.IsSimul)
          {
            double fPowerWatt = _laser.Power2Watt(LaserActualPower);
            _pm30.SimSetActualPowerWatt(fPowerWatt);
          }
          _pm30.Measure(out fMeasureValue);
          PowerMeterWatt = fMeasureValue;
          // Restarting after every good reading keeps the 4 s recovery from firing while the meter
          // works.
          _swMonitor.Restart();
        }
      }
      else
      {
        PowerMeterWatt = 0;
        IsPowerMeterZeroEnabled = false;

        if (!_pm30.IsActivated)
        {
          PowerMeterInfo = "Not activated";
        }
        else
        {
          PowerMeterInfo = "ComPort Error";
        }

        // Recovery runs at most once per 4000 ms of failure: a deactivated meter is activated, an
        // activated one with a comm error is reconnected, and the stopwatch restarts either way;
        // at the 100 ms idle tick that is about every 40 ticks.
        if (_swMonitor.ElapsedMilliseconds >= 4000)
        {
          if (!_pm30.IsActivated)
          {
            _pm30.Activate();
            PowerMeterInfo = "Activated";
          }
          else
          {
            if (_pm30.Reconnect())
            {
              PowerMeterInfo = "Activated";
              Log.I("ResetComPortError success", nameof(UpdatePowerMeter));
            }
            else
            {
              Log.E("ResetComPortError failed", nameof(UpdatePowerMeter));
            }
          }

          _swMonitor.Restart();
        }
      } // END: PowerMeter Not Connected, Comm Error.
    }
    /// <summary>Gets the visible changed command.</summary>
    public ICommand CMD_VisibleChanged { get; }
    /// <summary>Handles the visible changed command event.</summary>
    /// <param name="obj">The object.</param>
    private void VisibleChanged(object obj)
    {
      // obj is unboxed as bool. Showing initializes the data if the laser is active and starts the
      // timer; hiding stops the timer and stopwatches and deactivates the meter, which the Init
      // methods activate again.
      IsVisible = (bool)obj;
      if (IsVisible)
      {
        Log.D("Visible: True", nameof(VisibleChanged));
        if (_laser.IsActivated)
        {
          InitByVisibleChange();
        }
        if (!_pm30.IsActivated)
        {
          PowerMeterInfo = "Not activated";
        }

        if (!MonitorTimer.IsEnabled)
        {
          MonitorTimer.Start();
        }
      }
      else
      {
        Log.D("Visible: False", nameof(VisibleChanged));
        if (MonitorTimer.IsEnabled)
        {
          MonitorTimer.Stop();
        }
        if (_swMonitor.IsRunning)
          _swMonitor.Stop();
        if (_swTest.IsRunning)
          _swTest.Stop();

        // Deactivating the meter when hidden also turns off zeroing until the next good reading
        // re-enables it.
        if (_pm30.IsActivated)
        {
          _pm30.Deactivate();
          PowerMeterInfo = "Not activated";
          IsPowerMeterZeroEnabled = false;
        }
      }
    }

    /// <summary>Sets the control enable.
    /// Doesn't include IsVisible, IsLaser1 enable
    /// </summary>
    /// <param name="IsEnable">if set to <c>true</c> [is enable].</param>
    private void SetControlEnable(bool IsEnable = true)
    {
      // Passing false leaves only Stop enabled and also clears CanEstimation; passing true leaves
      // CanEstimation alone, so fitting stays off until SetROI or CheckTwoSegmentIsValid allows
      // it.
      if (IsEnable)
      {
        IsLaserTargetPowerSetEnabled = true;
        IsLaserTargetPowerWattSetEnabled = true;
        IsLaserPowerMeasureStartEnabled = true;
        IsLaserPowerMeasureStopEnabled = false;

        IsLaserDeviceSwitchEnabled = true;

        IsSaveApplyEnabled = IsSaveAsCSVEnabled = true;

        IsThresholdSetEnabled = IsSegmentToggleSwitchEnabled = true;

        IsAxesSwitchEnabled = true;

        IsCopyFromCurrent2NewEnabled = true;
      }
      else
      {
        IsLaserTargetPowerSetEnabled = false;
        IsLaserTargetPowerWattSetEnabled = false;
        IsLaserPowerMeasureStartEnabled = false;
        IsLaserPowerMeasureStopEnabled = true;

        IsLaserDeviceSwitchEnabled = false;

        IsSaveApplyEnabled = IsSaveAsCSVEnabled = false;

        IsThresholdSetEnabled = IsSegmentToggleSwitchEnabled = false;

        IsAxesSwitchEnabled = false;

        IsCopyFromCurrent2NewEnabled = false;

        CanEstimation = false;
      }
    }
    #endregion
    
    #region Measure, Estimation
    /// <summary>The solve model command</summary>
    public ICommand CMD_SolveModel { get; }
    /// <summary>Solve ModelFitting with the train data</summary>
    /// <param name="obj"></param>
    private void SolveModel(object obj)
    {
      // Fitting needs ROI points; the SetROI call below therefore runs only when points exist but
      // IsROIConfigured is still false.
      if (observableValuesPreProcessing.Count == 0)
      {
        Log.E("No Train Data", nameof(SolveModel));
        CanEstimation = false;
        return;
      }

      if (!IsROIConfigured)
      {
        SetROI(null);
      }

      // The fit and the drawn model use (watt, percent) points, so the chart moves to watts on X.
      if (!IsXAxisWatt)
        PlotAxesSwitch(null);

      PlotList[3].IsSelected = true;

      if (!IsTwoSegment)
      {
        //================
        // Estimation, 1 Segment
        //================
        double[] xArray = observableValuesPreProcessing.Select(_ => _.X).Cast<double>().ToArray();
        double[] yArray = observableValuesPreProcessing.Select(_ => _.Y).Cast<double>().ToArray();

        // Fit.Line returns (intercept, slope) for percent = slope × watt + intercept. The model is
        // drawn by inverting it for percent 0 to 100 in 0.1 steps (1001 points), clamped at 0 W;
        // slope 2 and intercept 5 give 10 W at 25 % and 0 W below 5 %.
        var ab = Fit.Line(xArray, yArray);
        Model1Result = $"Y [%] = {ab.Item2:f3} * X + {ab.Item1:f3}";
        _estModelParamA[0] = ab.Item2;
        _estModelParamB[0] = ab.Item1;

        
        observableValuesEstimatedModel.Clear();
        int numPoints = 1000;
        for (int i = 0; i <= numPoints; i++)
        {
          var valuex = i * 0.1;
          var valuey = (valuex - ab.Item1) / ab.Item2;
          if (valuey < 0) valuey = 0;
          observableValuesEstimatedModel.Add(new ObservablePoint(Math.Round(valuey, precision3), valuex));
        }
      }
      else
      {
        //================
        // Estimation, 2 Segment
        //================
        double[] x1Array = observableValuesPreProcessing.Where(x => x.Y < _beginPercFor2ndSegmentMethod).Select(_ => _.X).Cast<double>().ToArray();
        double[] x2Array = observableValuesPreProcessing.Where(x => x.Y >= _beginPercFor2ndSegmentMethod).Select(_ => _.X).Cast<double>().ToArray();

        double[] y1Array = observableValuesPreProcessing.Where(x => x.Y < _beginPercFor2ndSegmentMethod).Select(_ => _.Y).Cast<double>().ToArray();
        double[] y2Array = observableValuesPreProcessing.Where(x => x.Y >= _beginPercFor2ndSegmentMethod).Select(_ => _.Y).Cast<double>().ToArray();

        Log.I($"Total size: {observableValuesPreProcessing.Count}, x1: {x1Array.Length}, x2: {x2Array.Length}", nameof(SolveModel));
        
        // Points are split by percent at 50 into two independent line fits; the drawn curve uses
        // the first fit below 50 % and the second from 50 % up, each inverted and clamped as in
        // the one-segment case.
        var ab1 = Fit.Line(x1Array, y1Array);
        var ab2 = Fit.Line(x2Array, y2Array);
        Model1Result = $"Y [%] = {ab1.Item2:f3} * X + {ab1.Item1:f3}";
        Model2Result = $"Y [%] = {ab2.Item2:f3} * X + {ab2.Item1:f3}";
        _estModelParamA[0] = ab1.Item2;
        _estModelParamB[0] = ab1.Item1;
        _estModelParamA[1] = ab2.Item2;
        _estModelParamB[1] = ab2.Item1;

        
        observableValuesEstimatedModel.Clear();
        int numPoints = 1000;
        double valuey = 0;
        for (int i = 0; i <= numPoints; i++)
        {
          var valuex = i * 0.1;
          if (valuex < _beginPercFor2ndSegmentMethod)
            valuey = (valuex - ab1.Item1) / ab1.Item2;
          else
            valuey = (valuex - ab2.Item1) / ab2.Item2;

          if(valuey < 0) valuey = 0;
          observableValuesEstimatedModel.Add(new ObservablePoint(Math.Round(valuey, precision3), valuex));
        }
      }

      // Makes SaveApply offer the linear type that matches IsTwoSegment.
      IsModelSolved = true;
    }


    private void DrawCalibrationData(eInitBy condition)
    {
      try
      {
        // Measurement settings come from the laser's config each time, replacing what the user
        // typed.
        StartDelay = _laser.Config.StartDelay;
        MeasurementDelay = _laser.Config.MeasureDelay;
        BeginPowerPerc = _laser.Config.StartPower;
        EndPowerPerc = _laser.Config.EndPower;
        MeasurementStepPerc = _laser.Config.StepPerc;

        UpdateCalibModelSelector();

        CurrentCalibData.Clear();
        switch (condition)
        {
          case eInitBy.LaserActivate:
            {
              // After a reactivation, New data with more than 50 points is drawn again and
              // controls enabled; InitGraph has already cleared the points and set percent on X,
              // matching the (percent, watt) points added here.
              if (NewCalibData.Count > 50)
              {
                PlotList[1].IsSelected = true;
                foreach (PowerCalibData newPCD in NewCalibData)
                {
                  observableValuesNew.Add(new ObservablePoint(newPCD.PowerPerc, newPCD.PowerWatt));
                }
                SetControlEnable(true);
              }
            }
            break;
          case eInitBy.LaserChange:
            {
              // A laser change discards New data and turns off threshold, fitting and both saves
              // until new data exists.
              NewCalibData.Clear();
              IsThresholdSetEnabled = CanEstimation = false;
              IsSaveApplyEnabled = IsSaveAsCSVEnabled = false;
            }
            break;
        }
        PlotList[0].IsSelected = true;
        // Current points are drawn as (percent, watt), percent rounded to one decimal and watts to
        // three; any exception is logged and the remaining steps are skipped.
        foreach (var pair in _laser.GetPowerCalData())
        {
          double powerPerc = Math.Round(pair.PowerPerc, precision1);
          double powerWatt = Math.Round(pair.PowerWatt, precision3);
          CurrentCalibData.Add(new PowerCalibData()
          {
            PowerPerc = powerPerc,
            PowerWatt = powerWatt,
            Use = true,
          });
          observableValuesCurrent.Add(new ObservablePoint(powerPerc, powerWatt));
        }

      }
      catch (Exception ex)
      {
        Log.E("Exception: " + ex.Message, nameof(DrawCalibrationData));
      }
    }
    /// <summary>Updates the calib model selector.</summary>
    private void UpdateCalibModelSelector()
    {
      // CalibRadioButton._laser is static, so all instances share it; it is reassigned only when
      // the device id differs.
      if (!string.Equals(CalibRadioButton._laser?.DeviceId, _laser.DeviceId))
        CalibRadioButton._laser = _laser;

      string curBehavior = _laser.GetLaserPowerCalibMethod();

      // Only the first radio whose Id equals the laser's current method is handled; if none
      // matches, the list is left unchanged.
      foreach (CalibRadioButton radio in CalibModelList)
      {
        if (string.Equals(radio.Id, curBehavior))
        {
          radio.IsEnabledRadio = true;
          radio.IsSelected = true;
          // With LUT current both linear options are disabled; with Lin1Seg, LUT is enabled and
          // Lin2Seg disabled; with Lin2Seg, LUT is enabled and Lin1Seg disabled.
          switch (radio.Id)
          {
            case "LUT":
              CalibModelList[1].IsEnabledRadio = false;
              CalibModelList[2].IsEnabledRadio = false;
              break;
            case "Lin1Seg":
              CalibModelList[0].IsEnabledRadio = true;
              CalibModelList[2].IsEnabledRadio = false;
              break;
            case "Lin2Seg":
              CalibModelList[0].IsEnabledRadio = true;
              CalibModelList[1].IsEnabledRadio = false;
              break;
            default:
              break;
          }
          break;
        }
      }
    }
    /// <summary>Refreshes the calibration data.</summary>
    private void RefreshCalibrationData()
    {
      try
      {
        StartDelay = _laser.Config.StartDelay;
        MeasurementDelay = _laser.Config.MeasureDelay;
        BeginPowerPerc = _laser.Config.StartPower;
        EndPowerPerc = _laser.Config.EndPower;
        MeasurementStepPerc = _laser.Config.StepPerc;

        UpdateCalibModelSelector();

        // Unlike DrawCalibrationData this clears the Current points itself, switches to watts on
        // X, keeps percent unrounded, adds (watt, percent) points and leaves New data untouched.
        observableValuesCurrent.Clear();
        CurrentCalibData.Clear();
        if (!IsXAxisWatt)
          PlotAxesSwitch(null);
        Thread.Sleep(delayMSForGraph);
        foreach (var pair in _laser.GetPowerCalData())
        {
          double powerPerc = pair.PowerPerc;
          double powerWatt = Math.Round(pair.PowerWatt, precision3);
          CurrentCalibData.Add(new PowerCalibData()
          {
            PowerPerc = powerPerc,
            PowerWatt = powerWatt,
            Use = true,
          });
          observableValuesCurrent.Add(new ObservablePoint(powerWatt, powerPerc));
        }
      }
      catch (Exception ex)
      {
        Log.E("Exception: " + ex.Message, nameof(RefreshCalibrationData));
      }
    }
    /// <summary>Inits the by laser active.</summary>
    private void InitByLaserActivate()
    {
      // Clears and redraws graph and tables with New data kept, and activates the meter if needed,
      // only while the laser is active.
      if (_laser.IsActivated)
      {
        InitGraph(eInitBy.LaserActivate);
        DrawCalibrationData(eInitBy.LaserActivate);

        if (!_pm30.IsActivated)
        {
          _pm30.Activate();
          PowerMeterInfo = "Activated";
        }
      }
    }

    /// <summary>Inits the by laser change.</summary>
    private void InitByLaserChange()
    {
      // Same as activation but discards New data.
      if (_laser.IsActivated)
      {
        InitGraph(eInitBy.LaserChange);
        DrawCalibrationData(eInitBy.LaserChange);

        if (!_pm30.IsActivated)
        {
          _pm30.Activate();
          PowerMeterInfo = "Activated";
        }
      }
      // Cleared even when the laser is inactive, so a fit from the previous laser is not offered
      // for saving.
      IsModelSolved = false; // reset processing flags
    }

    /// <summary>Inits the by visible change.</summary>
    private void InitByVisibleChange()
    {
      InitGraph(eInitBy.VisibleChange);

      // Redraws only when the Current table is empty, so a returning view keeps its data;
      // InitGraph with VisibleChange clears nothing.
      if (CurrentCalibData.Count == 0)
        DrawCalibrationData(eInitBy.VisibleChange);

      if (!_pm30.IsActivated)
      {
        _pm30.Activate();
        PowerMeterInfo = "Activated";
      }
    }

    /// <summary>Inits the graph.</summary>
    private void InitGraph(eInitBy condition)
    {
      switch (condition)
      {
        case eInitBy.LaserActivate:
        case eInitBy.LaserChange:
          // Deselects all four plots, empties every point set, returns to percent on X and then
          // blocks the dispatcher thread for 200 ms.
          foreach (PlotCheckBox item in PlotList)
            item.IsSelected = false;

          observableValuesCurrent.Clear();
          observableValuesNew.Clear();
          observableValuesPreProcessing.Clear();
          observableValuesEstimatedModel.Clear();

          if (IsXAxisWatt)
            PlotAxesSwitch(null);

          Log.V("Graph is cleared", nameof(InitGraph));
          Thread.Sleep(delayMSForGraph);

          break;
        case eInitBy.VisibleChange:
          break;
        default:
          break;
      }
    }
    #endregion
    #endregion
  }

}
