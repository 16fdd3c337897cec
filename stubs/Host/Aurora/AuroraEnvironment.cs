// Replacement for the host application's environment (Aurora.IAuroraEnvironment, ApplicationExt,
// recipe and sequence contracts): what the host hands its panels.
using System.Windows;
using Aurora.Api;
using Aurora.Api.Manager;

namespace Aurora.Api.Manager
{
    public interface IRecipeItem { }

    public interface IRecipeManager
    {
        IRecipeItem this[string id] { get; }
    }

    public interface ISequence { }
}

namespace Aurora
{
    public interface IAuroraEnvironment
    {
        IDeviceManager DeviceManager { get; }
        IRecipeManager RecipeManager { get; }
        EventBus EventObservable { get; }
        EventBus EventPublisher { get; }
    }

    public static class ApplicationExt
    {
        /// <summary>The host attaches its environment to its Application once at start.</summary>
        public static void AttachAuroraEnv(Application app, IAuroraEnvironment env) => app.Properties[typeof(IAuroraEnvironment)] = env;

        public static IAuroraEnvironment AuroraEnv(Application app) => app.Properties[typeof(IAuroraEnvironment)] as IAuroraEnvironment;

        /// <summary>The application's string resource of that key, else the key itself.</summary>
        public static string FindStrToken(Application app, string key) => app?.TryFindResource(key) as string ?? key;
    }
}
