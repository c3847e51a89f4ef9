using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor.Tests
{
    /// <summary>
    /// Runs the real Startup and controllers through Program.CreateWebHostBuilder. Main is not run
    /// here, so the connection string is set from appsettings.json as Main does.
    /// </summary>
    public class ApiFixture : WebApplicationFactory<Program>
    {
        public ApiFixture()
        {
            Modulo.connectionString = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .Build()["DefaultConnection:ConnectionString"];
        }

        /// <summary>Puts test data into the database through a SqlConnection, with parameters.</summary>
        public void Execute(string sql, object param)
        {
            using var connection = new SqlConnection(Modulo.connectionString);
            connection.Execute(sql, param);
        }

        public async Task<JsonElement[]> GetRows(string url)
        {
            using var response = await CreateClient().GetAsync(url);
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray().ToArray();
        }
    }
}
