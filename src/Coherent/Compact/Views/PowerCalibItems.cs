/*
 * Defines bindable items for the calibration view: a power calibration row with an inclusion flag,
 * a checkbox wrapper that shows or hides a chart series, a radio item that passes its selection to
 * a shared laser device, and a struct of three power-model enable flags. The classes raise change
 * notification through their base class's SetProperty or NotifyPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Aurora.View;

namespace AuroraLaser.Coherent.Compact.Views
{
    public class PowerCalibData : NotifyPropertyChangedBase
    {
        public double PowerPerc { get; set; } = 0;
        public double PowerWatt { get; set; } = 0;
        /// <summary>
        /// Use starts true and is the only property of this class that raises change notification;
        /// PowerPerc and PowerWatt do not.
        /// </summary>
        private bool _use = true;   
        public bool Use
        {
            get
            {
                return _use;
            }
            set
            {
                SetProperty(ref _use, value);
            }
        }

    }
    public class PlotCheckBox : NotifyPropertyChangedBase
    {
        private LiveChartsCore.ISeries _plotItem;
        private bool _isSelected = true;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    // The series' visibility is changed before notifying, so listeners already see
                    // the chart matching the checkbox.
                    _plotItem.IsVisible = value;
                    SetProperty(ref _isSelected, value);
                }
            }
        }
        public string PlotName { get; set; }
        public int Index{ get; set; }
        public PlotCheckBox(int index, string name, LiveChartsCore.ISeries plotItem)
        {
            Index = index;
            PlotName = name;
            _plotItem = plotItem;
            // _isSelected already starts true, so this assignment skips the setter's branch and
            // leaves the series' IsVisible as it was passed in.
            IsSelected = true;
        }
    }
    public class CalibRadioButton : NotifyPropertyChangedBase
    {
        private bool _isEnabledRadio;
        private bool _isSelected;
        /// <summary>
        /// Static, so one device is shared by every CalibRadioButton; while it is null, selecting
        /// only changes the flag.
        /// </summary>
        public static LaserDeviceCompact _laser;

        public string Id { get; set; }
        public bool IsEnabledRadio
        {
            get
            {
                return _isEnabledRadio;
            }
            set
            {
                if (_isEnabledRadio != value)
                {
                    _isEnabledRadio = value;
                    NotifyPropertyChanged("IsEnabledRadio");
                }
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Only a change from false to true sends this button's Id to the device;
                    // deselecting sends nothing.
                    if (_isSelected == true)
                    {
                        _laser?.SetLaserPowerCalibMethod(Id);
                    }   
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        public CalibRadioButton(string id)
        {
            Id = id;
            IsEnabledRadio = true;
            // _isSelected already starts false, so constructing a button never calls the laser.
            IsSelected = false;
        }
    }
    public struct stPowerModelEnable
    {
        public bool IsLUTEnable { get; set; }
        public bool IsLin1SegEnable { get; set; }
        public bool IsLin2SegEnable { get; set; }

        public stPowerModelEnable(bool isLUTEnable, bool isLinSegEnalbe, bool isLin2SegEanble)
        {
            IsLUTEnable = isLUTEnable;
            IsLin1SegEnable = isLinSegEnalbe;
            IsLin2SegEnable = isLin2SegEanble;
        }
    }
}
