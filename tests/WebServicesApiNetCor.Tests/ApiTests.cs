/*
 * The four tests share one ApiFixture and its in-process web host through xUnit's class fixture.
 * Each test first writes its own rows straight into the database with SQL, then calls the HTTP API
 * and checks the JSON it returns. Each test uses its own keys (branch codes 101 and 102, barcodes
 * A-… and T-…, page 9001). Checks on lists use Contains or Single with a filter, so rows written
 * by other tests do not make them fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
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
            // Each operation becomes "method path", for example "get /api/Sucursales"; Swagger
            // writes methods in lower case.
            var operations = paths.EnumerateObject().SelectMany(p => p.Value.EnumerateObject().Select(o => o.Name + " " + p.Name));
            // The ordinal sort compares character by character, so every "get …" comes before
            // "post …", and the expected array is written in that order.
            Assert.Equal(new[] { "get /api/Articulo/{codigoBarra}", "get /api/Sucursales", "get /api/TomaFisica", "get /api/TomaFisica/byParameters",
                "get /api/TomaFisicaDet/{numeroPagina}", "post /api/TomaFisica" }, operations.OrderBy(o => o, System.StringComparer.Ordinal));
            // "abc" is not a page number, so the request must end in 400 and not reach the
            // database.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/TomaFisicaDet/abc")).StatusCode);
        }

        [Fact]
        public async Task SucursalesAnswersTheBranchesInTheDatabase()
        {
            // Dapper runs the INSERT once for each element of the array, so two branches are
            // added.
            factory.Execute("INSERT INTO SUCURSALES (Codigo, Nombre) VALUES (@Codigo, @Nombre)",
                new[] { new { Codigo = 101, Nombre = "Sucursal Centro" }, new { Codigo = 102, Nombre = "Sucursal Norte" } });
            // The JSON property names are camel case ("nombre"), not the column names.
            var names = (await factory.GetRows("/api/Sucursales")).Select(b => b.GetProperty("nombre").GetString());
            Assert.Contains("Sucursal Centro", names);
            Assert.Contains("Sucursal Norte", names);
        }

        [Fact]
        public async Task ArticuloPricesWithTaxInDollarsAndTheActivePromotion()
        {
            factory.Execute("INSERT INTO IMPUESTOS (Codigo, PorcentajeImpuesto) VALUES (@Codigo, @Porcentaje)", new { Codigo = 16, Porcentaje = 16.00m });
            // There are two rates: 3 dated yesterday and 4 dated now.
            factory.Execute("INSERT INTO TASA_CAMBIO (Fecha, Valor) VALUES (@Fecha, @Valor)",
                new[] { new { Fecha = DateTime.Now.AddDays(-1), Valor = 3m }, new { Fecha = DateTime.Now, Valor = 4m } });
            factory.Execute("INSERT INTO INVENTARIO (CodigoBarra, Nombre, Existencia, PrecioDetal, PrecioMayor, PrecioAfiliado, PrecioPromocion, TipoImpuesto, Promocion, FechaInicial, FechaFinal) "
                + "VALUES (@CodigoBarra, @Nombre, 5, 100.00, 90.00, 95.00, 80.00, 16, 1, @FechaInicial, @FechaFinal)",
                new[] { new { CodigoBarra = "A-0001", Nombre = "Arroz", FechaInicial = DateTime.Now.AddDays(-2), FechaFinal = DateTime.Now.AddDays(2) },
                    new { CodigoBarra = "A-0002", Nombre = "Cafe", FechaInicial = DateTime.Now.AddDays(-9), FechaFinal = DateTime.Now.AddDays(-1) } });

            // The expected values follow from the inserted numbers: 100.00 plus the 16 % tax is
            // 116.00; the promotion price 80.00 with tax is 92.80; 116.00 at the newer rate of 4
            // is 29; and 80 against 100 is 20 % off.
            var articulo = Assert.Single(await factory.GetRows("/api/Articulo/A-0001"));
            Assert.Equal(116.00m, articulo.GetProperty("precioDetal").GetDecimal());
            Assert.Equal(92.80m, articulo.GetProperty("precioPromocion").GetDecimal());
            Assert.Equal(29m, articulo.GetProperty("precioDetalEnDolares").GetDecimal());
            Assert.Equal(1, articulo.GetProperty("promocionActiva").GetInt32());
            Assert.Equal(20m, articulo.GetProperty("porcentajeDescuento").GetDecimal());
            Assert.Equal(16m, articulo.GetProperty("tasaImpuesto").GetDecimal());
            // The promotion on A-0002 ended yesterday, so it counts as inactive and gives no
            // discount.
            var ended = Assert.Single(await factory.GetRows("/api/Articulo/A-0002"));
            Assert.Equal(0, ended.GetProperty("promocionActiva").GetInt32());
            Assert.Equal(0m, ended.GetProperty("porcentajeDescuento").GetDecimal());
            // An unknown barcode gives an empty array with a success status, not an error.
            Assert.Empty(await factory.GetRows("/api/Articulo/A-9999"));
        }

        [Fact]
        public async Task ScansAreRecordedListedAndSearchedOnTheirPage()
        {
            // Only the barcode and name are given; the other inventory columns are left out.
            factory.Execute("INSERT INTO INVENTARIO (CodigoBarra, Nombre) VALUES (@CodigoBarra, @Nombre)",
                new[] { new { CodigoBarra = "T-0001", Nombre = "Harina" }, new { CodigoBarra = "T-0002", Nombre = "Azucar" } });
            var client = factory.CreateClient();
            var answers = new int[3];
            int i = 0;
            foreach (var codigoBarra in new[] { "T-0001", "T-0001", "T-0002" })
            {
                // All three scans go to the same page 9001, two of them with the same barcode.
                var response = await client.PostAsJsonAsync("/api/TomaFisica", new { codigoBarra, numeroPagina = 9001, observacion = "Pasillo 1" });
                answers[i++] = await response.Content.ReadFromJsonAsync<int>();
            }
            // The answers are compared in the order the scans were posted.
            Assert.Equal(new[] { 2, 1, 1 }, answers);

            var lines = await factory.GetRows("/api/TomaFisicaDet/9001");
            // The two scans of T-0001 appear as one line with quantity 2.
            Assert.Equal(new[] { "T-0001 Harina 2", "T-0002 Azucar 1" },
                lines.Select(l => l.GetProperty("codigoBarra").GetString() + " " + l.GetProperty("nombre").GetString() + " " + l.GetProperty("cantidad").GetInt32()));
            // The filter picks out page 9001 from pages that other tests may have added; its total
            // is the three scans.
            var page = Assert.Single(await factory.GetRows("/api/TomaFisica"), p => p.GetProperty("numeroPagina").GetInt32() == 9001);
            Assert.Equal(3, page.GetProperty("cantidad").GetInt32());
            var found = Assert.Single(await factory.GetRows("/api/TomaFisica/byParameters?numeroPagina=9001&codigoBarra=T-0001"));
            Assert.Equal(2, found.GetProperty("cantidad").GetInt32());
            // T-0003 was never scanned, so the search finds nothing.
            Assert.Empty(await factory.GetRows("/api/TomaFisica/byParameters?numeroPagina=9001&codigoBarra=T-0003"));
        }
    }
}
