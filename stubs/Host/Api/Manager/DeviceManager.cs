// Replacement for the host application's device manager (Aurora.Api.Manager): holds the devices
// with their configs and keeps each config as a JSON file in its folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Aurora.Api.Manager
{
    public interface IDeviceManager
    {
        Device this[string id] { get; }
        Device GetDevice(string id);
        IDeviceConfig GetDeviceConfig(string id);
        bool SaveDeviceConfig(string id);
        bool LoadDeviceConfig(string id);
    }

    public class DeviceManager : IDeviceManager, IDeviceEntry
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ObjectCreationHandling = ObjectCreationHandling.Replace };
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly string _configFolder;

        public DeviceManager(string configFolder)
        {
            _configFolder = configFolder;
        }

        public void Register(Device device, IDeviceConfig config)
        {
            device.DeviceConfig = config;
            _devices[device.DeviceId] = device;
        }

        public Device this[string id] => GetDevice(id);

        public Device GetDevice(string id) => _devices.TryGetValue(id, out var device) ? device : null;

        public IDeviceConfig GetDeviceConfig(string id) => GetDevice(id)?.DeviceConfig;

        private string ConfigPath(string id) => Path.Combine(_configFolder, id + ".json");

        public bool SaveDeviceConfig(string id)
        {
            var config = GetDeviceConfig(id);
            if (config == null) return false;
            Directory.CreateDirectory(_configFolder);
            File.WriteAllText(ConfigPath(id), JsonConvert.SerializeObject(config, typeof(IDeviceConfig), Formatting.Indented, Settings));
            return true;
        }

        /// <summary>Reads the device's config file back into the config object the device holds.</summary>
        public bool LoadDeviceConfig(string id)
        {
            var config = GetDeviceConfig(id);
            if (config == null || !File.Exists(ConfigPath(id))) return false;
            JsonConvert.PopulateObject(File.ReadAllText(ConfigPath(id)), config, Settings);
            return true;
        }
    }
}
