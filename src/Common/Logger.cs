namespace Common
{
    public class Logger
    {
        private static string logfile = Common.PathEx.GetFullPath("./log.txt");

        public static void debug(string msg)
        {
        }

        public static void info(string msg)
        {
        }

        public static void error(string msg)
        {
        }

        public static void warning(string msg)
        {
        }
    }
}
