// Replacement for the host application's device API (Aurora.Api): the device base class, its
// configuration contracts, result codes and the event bus the devices publish on.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Aurora.Api
{
    public interface IConnConfig { }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    public interface IDeviceEntry
    {
        Device this[string id] { get; }
    }

    public enum CommunicationType { None, NOCOMM, Serial, CommType_Serial, Socket, SOCKET, MODBUS }

    public enum DeviceType { None, Laser, DEVICE_TYPE_ARM }

    public enum LogLevel { VERBOSE, DEBUG, INFO, WARNING, ERROR }

    public static class ErrorCode
    {
        public const int NORMAL = 0;
    }

    public class EventMessage
    {
        public string Sender { get; }
        public string Id { get; }
        public object Param { get; }

        public EventMessage(string sender, string id, object param = null)
        {
            Sender = sender;
            Id = id;
            Param = param;
        }
    }

    /// <summary>One bus for the process: devices publish on it, the environment observes it.</summary>
    public class EventBus
    {
        public static readonly EventBus Default = new EventBus();
        private readonly Subject<EventMessage> _subject = new Subject<EventMessage>();

        public void Publish(EventMessage message) => _subject.OnNext(message);

        public IObservable<EventMessage> AsObservable(string id) => _subject.Where(m => m.Id == id);
    }

    public abstract class Device
    {
        public const string AURORA_SYS_DEVICE_ACTIVATED = "AURORA_SYS_DEVICE_ACTIVATED";
        public const string AURORA_SYS_DEVICE_DEACTIVATED = "AURORA_SYS_DEVICE_DEACTIVATED";

        private readonly List<int> _alarms = new List<int>();

        public string DeviceId { get; set; }
        public CommunicationType CommType { get; set; }
        public DeviceType Type { get; set; }
        public bool IsSimul { get; set; }
        public bool IsActivated { get; private set; }
        public bool IsCommError { get; set; }

        /// <summary>The config the device manager holds for this device; Activate() hands it on.</summary>
        internal IDeviceConfig DeviceConfig { get; set; }

        protected EventBus EventPublisher => EventBus.Default;

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();

        public int Activate()
        {
            int res = DoActivate(DeviceConfig);
            if (res == 0)
            {
                IsActivated = true;
                EventPublisher.Publish(new EventMessage(DeviceId, AURORA_SYS_DEVICE_ACTIVATED, DeviceId));
            }
            return res;
        }

        public int Deactivate()
        {
            int res = DoDeactivate();
            if (res == 0)
            {
                IsActivated = false;
                EventPublisher.Publish(new EventMessage(DeviceId, AURORA_SYS_DEVICE_DEACTIVATED, DeviceId));
            }
            return res;
        }

        protected void AddAlarm(int code, bool isError)
        {
            lock (_alarms)
                if (!_alarms.Contains(code)) _alarms.Add(code);
        }

        protected void ClearAlarm(int code)
        {
            lock (_alarms) _alarms.Remove(code);
        }

        protected void ClearAlarm(int[] codes)
        {
            foreach (var code in codes) ClearAlarm(code);
        }

        public List<int> GetAlarmList()
        {
            lock (_alarms) return new List<int>(_alarms);
        }

        public virtual void ClearAlarms()
        {
            lock (_alarms) _alarms.Clear();
        }
    }
}
