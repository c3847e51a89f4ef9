/*
 * Starts the service. It builds configuration from an optional appsettings.json plus the
 * command-line arguments, stores the database connection string in Modulo for the repositories,
 * and runs a Kestrel host with Startup on the configured HTTP URL. Command-line values are added
 * last, so they override the JSON file.
 */
using System;
using System.IO;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using WebServicesApiNetCor.Util;

namespace WebServicesApiNetCor
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // reloadOnChange refreshes config, but the connection string is copied only once,
                // so later file edits never reach Modulo.
                var config = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddCommandLine(args)
                .Build();

                // This must run before any request, since each repository copies
                // Modulo.connectionString in its constructor; a missing key leaves the string
                // null.
                Modulo.connectionString = config["DefaultConnection:ConnectionString"];
                string host_url = config["Kestrel:EndPoints:Http:Url"];

                // An empty or missing Kestrel URL falls back to a fixed default address.
                if (String.IsNullOrEmpty(host_url)) host_url = "http://192.168.80.33:8000";
                new WebHostBuilder()
               .UseKestrel()
               .UseUrls(host_url)
               .UseContentRoot(Directory.GetCurrentDirectory())
               .UseIISIntegration()
               .UseStartup<Startup>()
               .UseConfiguration(config)
               .Build()
               .Run();
            }
            catch (Exception ex)
            {
                // Any startup failure is written to the console, and the process exits with code 1.
                Console.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>();
    }
}
