/*
 * Serves GET api/Sucursales by running the repository's stored procedure and returning its rows as
 * Test objects, each carrying only a name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using WebServicesApiNetCor;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Data;

namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SucursalesController : ControllerBase
    {
        private readonly SucursalesRepository sucursalesRepository;
        /// <summary>
        /// The repository copies Modulo's connection string when it is built, so each request uses
        /// the value set at startup.
        /// </summary>
        public SucursalesController()
        {
            this.sucursalesRepository = new SucursalesRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<Test>> Get() 
        {
            var ListaTest = await sucursalesRepository.Get();
            return ListaTest;
        }
    }
}
