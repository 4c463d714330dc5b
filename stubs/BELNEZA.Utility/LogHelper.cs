// Stand-in for the maker's utility library BELNEZA.Utility, which can't be had: its logger, handing on to log4net.
using log4net;
using log4net.Config;

namespace BELNEZA.Utility
{
    /// <summary>
    /// 日志帮助类，写到控制台
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog Instance = CreateLogger();

        private static ILog CreateLogger()
        {
            BasicConfigurator.Configure();
            return LogManager.GetLogger(typeof(LogHelper));
        }
    }
}
