/*
 * Carries one name for each row the Sucursales stored procedure returns.
 */
namespace WebServicesApiNetCor.Models
{
    public class Test
    {
        public string Nombre { get; set; }
    }
}
