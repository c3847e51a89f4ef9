/*
 * Serves GET api/TomaFisicaDet/{numeroPagina}, returning the TomaFisicaDet rows that the
 * repository's stored procedure gives for that page number.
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
    public class TomaFisicaDetController : ControllerBase
    {
        private readonly TomaFisicaDetalleRepository tomaFisicaDetRepository;
        public TomaFisicaDetController()
        {
            this.tomaFisicaDetRepository = new TomaFisicaDetalleRepository();
        }

        /// <summary>
        /// A segment that is not an integer fails model binding, and [ApiController] then answers
        /// 400.
        /// </summary>
        [HttpGet("{numeroPagina}")]
        public async Task<IEnumerable<TomaFisicaDet>> Get(int numeroPagina)
        {
            var ListaTomaFisica = await tomaFisicaDetRepository.Get(numeroPagina);
            return ListaTomaFisica;
        }
    }
}
