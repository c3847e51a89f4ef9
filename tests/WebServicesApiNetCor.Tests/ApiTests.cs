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
    }
}
