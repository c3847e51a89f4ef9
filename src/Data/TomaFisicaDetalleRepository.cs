/*
 * Fetches the detail rows for one page number from ApiBuscarTomaFisicaDetalle with Dapper. Each
 * call opens its own SqlConnection from the string that Modulo held when the repository was built.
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
    public class TomaFisicaDetalleRepository
    {
        private readonly string connectionString;

        public TomaFisicaDetalleRepository()
        {
            this.connectionString = Modulo.connectionString;
        }

        public IDbConnection Connection
        {
            get
            {
                return new SqlConnection(connectionString);
            }
        }

        public async Task<IEnumerable<TomaFisicaDet>> Get(int numeroPagina)
        {
            using (IDbConnection dbConnection = Connection)
            {

                // The page number is written into the command text inside quotes; for example, 5
                // gives EXECUTE [dbo].[ApiBuscarTomaFisicaDetalle] '5'.
                string sql = String.Format(@"EXECUTE  [dbo].[ApiBuscarTomaFisicaDetalle] '"+numeroPagina+"'");

                dbConnection.Open();
                // Dapper buffers the rows before the connection is disposed.
                return dbConnection.Query<TomaFisicaDet>(sql);
            }
        }
    }
}
