/*
 * Reads rows from the ApiBuscarTest stored procedure with Dapper over a new SqlConnection. The
 * connection string is the one Modulo held when the repository was created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using WebServicesApiNetCor;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor.Data
{
    public class SucursalesRepository
    {
        private readonly string connectionString;

        public SucursalesRepository()
        {
            this.connectionString = Modulo.connectionString;
        }

        /// <summary>
        /// Each get returns a new, unopened connection that the caller must dispose.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return new SqlConnection(connectionString);
            }
        }

        public async Task<IEnumerable<Test>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {

                // The format string has no placeholders, so the text passes through unchanged.
                string sql = String.Format(@"EXECUTE  [dbo].ApiBuscarTest");

                dbConnection.Open();
                // Dapper buffers by default, so all rows are read before the using block disposes
                // the connection.
                return dbConnection.Query<Test>(sql);

            }
        }
    }
}
