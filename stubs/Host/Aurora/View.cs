// Replacement for the host application's view helpers (Aurora.View, Aurora.Api.Control,
// AuroraDeviceCommon.Views): property-change base, command, message boxes, dialogs and the device
// panel base.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Aurora.View
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public static class MessageUtil
    {
        public static bool ShowYesNoMessageDialog(string title, string message)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public static void ShowSaveSuccessDialog() => MessageBox.Show("Saved.", "Save");

        public static void ShowSaveFailedDialog() => MessageBox.Show("Save failed.", "Save", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}

namespace Aurora.Api.Control
{
    public static class DialogUtil
    {
        public static bool? ShowDlg(Window dialog, Window owner)
        {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return dialog.ShowDialog();
        }
    }
}

namespace AuroraDeviceCommon.Views
{
    using Aurora;
    using Aurora.Api;
    using Aurora.View;

    /// <summary>Base of a device panel's view model: the environment, the device and the visibility command.</summary>
    public abstract class BaseDeviceViewModel : NotifyPropertyChangedBase
    {
        protected IAuroraEnvironment _Aurora;
        protected Device _Device;

        public ICommand CMD_VisibleChanged { get; }

        protected BaseDeviceViewModel(IAuroraEnvironment aurora, Device device)
        {
            _Aurora = aurora;
            _Device = device;
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
        }

        protected virtual void VisibleChanged(object isVisible) { }
    }
}
