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
    /// <summary>
    /// Opens a new SqlConnection for each call, using the connection string captured when the
    /// repository was created.
    /// </summary>
    public class ArticuloRepository
    {
        private readonly string connectionString;

        public ArticuloRepository()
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
        /// Declared async but runs synchronously; the using block disposes the connection after
        /// Query has buffered the rows.
        /// </summary>
        public async Task<IEnumerable<Articulo>> Get(string CodigoBarra)
        {
            using (IDbConnection dbConnection = Connection)
            {

                // Prices include tax, rounded to 2 places; for example, 100 at 16% gives 116.00.
                // Dollar prices divide that figure by the newest TASA_CAMBIO rate, so 116 at a
                // rate of 4 gives 29. The discount is 1 minus the promo/retail ratio of the stored
                // prices, before tax, rounded to 2 places: 80/100 gives 20. An unknown barcode
                // returns an empty list.
                string sql = "SELECT I.Nombre,I.Existencia, ROUND(I.PrecioDetal + (PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioDetalEnDolares,ROUND(I.PrecioMayor + (PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioMayorEnDolares,ROUND(I.PrecioDetal + (PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) AS PrecioDetal, ROUND(I.PrecioMayor + (PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) AS PrecioMayor,ROUND(I.PrecioAfiliado + (PrecioAfiliado * IMP.PorcentajeImpuesto / 100), 2) AS PrecioAfiliado, ROUND(I.PrecioPromocion + (PrecioPromocion * IMP.PorcentajeImpuesto / 100), 2) AS PrecioPromocion,CASE WHEN(Promocion = 1) AND(GETDATE() BETWEEN FechaInicial AND FechaFinal) THEN 1 ELSE 0 END AS PromocionActiva, CASE WHEN(Promocion = 1) AND(GETDATE() BETWEEN FechaInicial AND FechaFinal) THEN(1 - ROUND((PrecioPromocion / PrecioDetal), 2)) * 100 ELSE 0 END AS PorcentajeDescuento , IMP.PorcentajeImpuesto AS TasaImpuesto FROM INVENTARIO I INNER JOIN IMPUESTOS IMP ON IMP.Codigo = I.TipoImpuesto  WHERE CodigoBarra = @CodigoBarra";


                dbConnection.Open();
                return dbConnection.Query<Articulo>(sql, new { CodigoBarra });

            }
        }
    }
}
