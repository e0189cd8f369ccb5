/*
 * Builds a folio from COT-, the local date as yyMMdd and a random number from 100 to 998.
 */
using System;

namespace CotizadorApp.Services
{
    public static class FolioService
    {
        public static string GenerarFolio()
        {
            var random = new Random();
            int numero = random.Next(100, 999);

            return $"COT-{DateTime.Now:yyMMdd}-{numero}";
        }
    }
}
