/*
 * Holds the connection string that Program reads from configuration, shared by every repository.
 */
using System.Data.SqlClient;

namespace WebServicesApiNetCor.Util
{
    public static class Modulo
    {
        public static string connectionString = "";
    }
}
