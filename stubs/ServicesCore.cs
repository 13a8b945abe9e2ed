// Stand-in for Unity.Services.Core (Unity can't be had here): initialization of the in-process service stand-ins.
// Nothing is contacted; InitializeAsync just marks the services up and keeps the options (the profile name).
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initialized,
    }

    public class InitializationOptions
    {
        internal string Profile;
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        internal static string Profile { get; private set; }

        public static Task InitializeAsync(InitializationOptions options)
        {
            if (State != ServicesInitializationState.Initialized) Profile = options?.Profile;
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    // Named only by a `using` directive in the game.
    internal static class NamespacePlaceholder { }
}
