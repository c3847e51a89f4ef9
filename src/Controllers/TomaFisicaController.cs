/*
 * Exposes TomaFisicaMae records under api/TomaFisica as a full list and as a list filtered by page
 * number and barcode, and adds a POST that passes one record to the repository's stored procedure
 * and returns the affected-row count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using WebServicesApiNetCor;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;

namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TomaFisicaController : ControllerBase
    {
        private readonly TomaFisicaRepository tomaFisicaRepository;
        public TomaFisicaController()
        {
            this.tomaFisicaRepository = new TomaFisicaRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<TomaFisicaMae>> Get()
        {
            var ListaTomaFisica = await tomaFisicaRepository.Get();
            return ListaTomaFisica;
        }


        /// <summary>
        /// Reached as api/TomaFisica/byParameters with numeroPagina and codigoBarra in the query
        /// string; a missing numeroPagina binds as 0.
        /// </summary>
        [HttpGet("byParameters")]
        public async Task<IEnumerable<TomaFisicaMae>> Get(int numeroPagina, string codigoBarra)
        {
            var ListaTomaFisica = await tomaFisicaRepository.GetPost(numeroPagina, codigoBarra);
            return ListaTomaFisica;
        }

        /// <summary>
        /// [ApiController] binds the JSON body into data; Create reads only its CodigoBarra,
        /// NumeroPagina and Observacion.
        /// </summary>
        [HttpPost]
        public int Post(TomaFisicaMae data) {
            // The result is the rows-affected count the database reports for the procedure.
            int registros = this.tomaFisicaRepository.Create(data);
            return registros;
        }

    }
}
