/*
 * Serves both as the row shape Dapper fills from the TomaFisica list procedures and as the JSON
 * body that the POST endpoint binds.
 */
using System;

namespace WebServicesApiNetCor.Models
{
    public class TomaFisicaMae
    {
        /// <summary>
        /// Of these fields, TomaFisicaRepository.Create sends only NumeroPagina, CodigoBarra and
        /// Observacion.
        /// </summary>
        public int NumeroPagina { get; set; }
        public DateTime Fecha { get; set; }
        public string Observacion { get; set; }
        public string Referencia { get; set; }
        public int Cantidad { get; set; }
        public string Usuario { get; set; }
        public int Status { get; set; }
        public string CodigoBarra { get; set; }
        public string Prenda { get; set; }
        public string Id { get; set; }
        public string Text { get; set; }
        public string Nombre { get; set; }
    }
}
