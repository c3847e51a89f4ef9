/*
 * Serves GET api/Articulo/{codigoBarra}: the barcode goes to ArticuloRepository, and the matching
 * articles come back with their taxed, dollar and discount prices.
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
    public class ArticuloController : ControllerBase
    {
        private readonly ArticuloRepository articuloRepository;
        /// <summary>
        /// ASP.NET Core creates a new controller for each request, so each request also gets a new
        /// repository.
        /// </summary>
        public ArticuloController()
        {
            this.articuloRepository = new ArticuloRepository();
        }

        /// <summary>
        /// The route value binds to CodigoBarra because model binding ignores case.
        /// </summary>
        [HttpGet("{codigoBarra}")]
        public async Task<IEnumerable<Articulo>> Get(string CodigoBarra)
        {
            var ListaArticulo = await articuloRepository.Get(CodigoBarra);
            return ListaArticulo;
        }
    }
}
