// Stand-in for Unity.Services.Authentication (Unity can't be had here): anonymous sign-in with a local player id,
// new for each run (the game picks a random profile per run anyway). Leaderboards and sessions read the signed-in player.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        internal string PlayerId { get; private set; }
        internal string PlayerName { get; private set; }

        public bool IsSignedIn => PlayerId != null;

        public Task SignInAnonymouslyAsync()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                return Task.FromException(new InvalidOperationException("Unity Services are not initialized."));
            if (PlayerId == null)
            {
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                var id = new char[28];
                for (int i = 0; i < id.Length; i++) id[i] = chars[Random.Shared.Next(chars.Length)];
                PlayerId = new string(id);
                PlayerName = "Player#" + Random.Shared.Next(1000, 10000);
            }
            return Task.CompletedTask;
        }

        // The signed-in player, for the other service stand-ins.
        internal string RequirePlayer() => PlayerId ?? throw new InvalidOperationException("The player is not signed in.");
    }

    public static class AuthenticationExtensions
    {
        public static InitializationOptions SetProfile(this InitializationOptions options, string profile)
        {
            options.Profile = profile;
            return options;
        }
    }
}
