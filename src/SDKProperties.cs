/*
 * Holds the log4net repository that Startup creates, for Base's logger to use.
 */
using log4net;
using log4net.Repository;

namespace WebServicesApiNetCor
{
    public class SDKProperties
    {
        public static ILoggerRepository LogRepository { get; set; }
    }
}
