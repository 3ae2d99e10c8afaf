using System.IO;
using Microsoft.Win32;

namespace WpfModBox
{
    /// <summary>
    /// Finds the game's and its saves' folders under Steam's folder.
    /// </summary>
    public class GamePath
    {
        /// <summary>
        /// The game's Steam id.
        /// </summary>
        private const string STEAM_APP_ID = "582010";

        private static string FindSteamPath()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
            {
                return key?.GetValue("SteamPath") as string;
            }
        }

        /// <summary>
        /// The game's folder in Steam's library when the game is there, else "".
        /// </summary>
        public static string FindDefaultGamePath()
        {
            string steam = FindSteamPath();
            if (string.IsNullOrEmpty(steam))
            {
                return "";
            }
            string game = Path.Combine(steam, "steamapps", "common", "Monster Hunter World");
            return File.Exists(Path.Combine(game, Constants.GAME_EXE)) ? game : "";
        }

        /// <summary>
        /// The first userdata/&lt;user&gt;/582010/remote folder; when there is none, Steam's
        /// userdata folder if browse is set, else "".
        /// </summary>
        public static string FindDefaultGameSavePath(bool browse)
        {
            string steam = FindSteamPath();
            if (string.IsNullOrEmpty(steam))
            {
                return "";
            }
            string userdata = Path.Combine(steam, "userdata");
            if (Directory.Exists(userdata))
            {
                foreach (string user in Directory.GetDirectories(userdata))
                {
                    string remote = Path.Combine(user, STEAM_APP_ID, "remote");
                    if (Directory.Exists(remote))
                    {
                        return remote;
                    }
                }
            }
            return browse ? userdata : "";
        }
    }
}
