/*
 * Provides one shared log4net logger and a method that writes one test message per level.
 */
using log4net;

namespace WebServicesApiNetCor
{
    public class Base
    {
        /// <summary>
        /// SDKProperties.LogRepository must be set before Base is first used, because its Name is
        /// read here.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(SDKProperties.LogRepository.Name, typeof(Base));

        public static void LogTest()
        {
            log.Info("Info test");
            log.Warn("Warn test");
            log.Error("Error test");
        }
    }
}
