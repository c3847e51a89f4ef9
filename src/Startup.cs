using log4net;
using log4net.Repository;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace WebServicesApiNetCor
{
    /// <summary>
    /// Creates the log4net repository in its constructor before the request pipeline is configured.
    /// </summary>
    public class Startup
    {
        public static log4net.Repository.ILoggerRepository repository { get; set; }

        public Startup(IConfiguration configuration)
        {
            try
            {
                Configuration = configuration;

                // Configure later looks this repository up by name, so it must be created here
                // first.
                repository = LogManager.CreateRepository("NETCoreRepository");
                // The path is relative, so log4net.config is read from the current working
                // directory at startup.
                log4net.Config.XmlConfigurator.Configure(repository, new System.IO.FileInfo("log4net.config"));
                SDKProperties.LogRepository = repository;
            }
            catch (Exception ex)
            {
                // A failure here is written to the console and rethrown, so the host does not start
                // without its log repository.
                Console.WriteLine("Hubo error al inicar aplicativo: {0}", ex.Message);
                throw;
            }
        }


        public IConfiguration Configuration { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(CompatibilityVersion.Version_2_1);
            services.AddSwaggerGen(c =>
            {
            c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "My API", Version = "v1" });
            });
            // Registers the same configuration object that the host passed in, as a singleton.
            services.AddSingleton<IConfiguration>(_ => Configuration);
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            ILog m_log = LogManager.GetLogger(repository.Name, typeof(Startup));

            try
            {
                m_log.Info("Ejecutado");
                // Changes the working directory after log4net has already read its relative config
                // path.
                Directory.SetCurrentDirectory(env.ContentRootPath); //Ruta en que se ejecuta la app
                if (env.IsDevelopment())
                {
                    app.UseDeveloperExceptionPage();
                    // Swagger JSON and its UI are served only in Development, and the UI is
                    // mounted at the site root.
                    app.UseSwagger();
                    app.UseSwaggerUI(c =>
                    {
                        c.SwaggerEndpoint("/swagger/v1/swagger.json", "My API V1");
                        c.RoutePrefix = string.Empty;
                    });
                }
                else
                {
                    app.UseHsts();
                }
                // Runs in every environment, so plain HTTP requests are redirected to HTTPS.
                app.UseHttpsRedirection();
                app.UseMvc();
            }
            catch(Exception ex)
            {
                // A pipeline setup error is logged and rethrown, so the host does not serve a
                // partial pipeline.
                m_log.Error("Hubo el siguiente error:" + ex.Message, ex);
                throw;
            }
          
        }
    }
}
