using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace WebServicesApiNetCor.Tests
{
    public class ApiTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture factory;

        public ApiTests(ApiFixture factory)
        {
            this.factory = factory;
        }

        [Fact]
        public async Task SwaggerNamesTheSixOperationsAndANonNumericPageIsBadRequest()
        {
            var client = factory.CreateClient();
            var paths = JsonDocument.Parse(await client.GetStringAsync("/swagger/v1/swagger.json")).RootElement.GetProperty("paths");
            var operations = paths.EnumerateObject().SelectMany(p => p.Value.EnumerateObject().Select(o => o.Name + " " + p.Name));
            Assert.Equal(new[] { "get /api/Articulo/{codigoBarra}", "get /api/Sucursales", "get /api/TomaFisica", "get /api/TomaFisica/byParameters",
                "get /api/TomaFisicaDet/{numeroPagina}", "post /api/TomaFisica" }, operations.OrderBy(o => o, System.StringComparer.Ordinal));
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/TomaFisicaDet/abc")).StatusCode);
        }

        [Fact]
        public async Task SucursalesAnswersTheBranchesInTheDatabase()
        {
            factory.Execute("INSERT INTO SUCURSALES (Codigo, Nombre) VALUES (@Codigo, @Nombre)",
                new[] { new { Codigo = 101, Nombre = "Sucursal Centro" }, new { Codigo = 102, Nombre = "Sucursal Norte" } });
            var names = (await factory.GetRows("/api/Sucursales")).Select(b => b.GetProperty("nombre").GetString());
            Assert.Contains("Sucursal Centro", names);
            Assert.Contains("Sucursal Norte", names);
        }
    }
}
