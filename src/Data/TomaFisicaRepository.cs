/*
 * Reads and writes TomaFisicaMae data through three stored procedures, each call on its own
 * SqlConnection from the string Modulo held when the repository was built. Get returns the rows of
 * ApiBuscarTomaFisicaMae, and GetPost filters by page number and barcode. Create runs
 * ApiProcesarToma with three fields of a record and returns the affected-row count.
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
    public class TomaFisicaRepository
    {
        private readonly string connectionString;

        public TomaFisicaRepository()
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

        /// <summary>
        /// Busca el listado de las tomas fisicas
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<TomaFisicaMae>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {

                string sql = String.Format(@"EXECUTE  [dbo].[ApiBuscarTomaFisicaMae] ");

                dbConnection.Open();
                return dbConnection.Query<TomaFisicaMae>(sql);

            }
        }


        public async Task<IEnumerable<TomaFisicaMae>> GetPost(int numeroPagina, string codigoBarra)
        {
            using (IDbConnection dbConnection = Connection)
            {

                // The page number is formatted into the text, while the barcode stays a Dapper
                // parameter; for page 3 the command reads EXECUTE [dbo].ApiBuscarTomaFisicaPost 3,
                // @codigoBarra.
                string sql = String.Format(@"EXECUTE  [dbo].ApiBuscarTomaFisicaPost {0}, @codigoBarra",numeroPagina);

                dbConnection.Open();
                // The anonymous object's property name must match @codigoBarra for Dapper to bind
                // it.
                return dbConnection.Query<TomaFisicaMae>(sql, new { codigoBarra });

            }
        }

        public int Create(TomaFisicaMae data)
        {
            using IDbConnection dbConnection = Connection;
            // The using declaration disposes the connection when Create returns, including when
            // Execute throws.
            dbConnection.Open();
            // Only these three values reach the procedure, and Dapper sends a null string as a
            // database NULL.
            DynamicParameters p = new DynamicParameters();
            p.Add("@CodigoBarra", data.CodigoBarra);
            p.Add("@NumeroPagina", data.NumeroPagina);
            p.Add("@Observacion", data.Observacion);

            // CommandType.StoredProcedure makes the bracketed name a procedure call rather than
            // SQL text.
            int execute = dbConnection.Execute("[dbo].[ApiProcesarToma]", p, commandType: CommandType.StoredProcedure);
            return execute;

        }
    }
}
