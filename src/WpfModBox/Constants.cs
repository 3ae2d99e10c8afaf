/*
 * Shared settings keys, metadata and list file names, the mod folder names, the game executable
 * name and a starting ID value, kept as constants so every use sees the same literal.
 */
namespace WpfModBox
{
    public class Constants
    {
        public const string KEY_GAME_PATH = "gamepath";
        public const string KEY_SAVE_PATH = "savepath";
        public const string KEY_ONLINE_URL = "onlineurl";
        public const string META_FILE = "meta.ini";
        public const string MOD_DIR = "nativePC";
        public const string MOD_DATA = "files";
        public const string GAME_EXE = "MonsterHunterWorld.exe";
        public const int ID_START = 80000;
        public const string FILE_LIST = "files.txt";
    }
}
