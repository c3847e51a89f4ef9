using System;
using System.IO;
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
    }
}
