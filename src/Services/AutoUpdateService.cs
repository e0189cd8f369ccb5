/*
 * Downloads the version descriptor as JSON, from the address in the environment variable
 * COTIZADOR_URL_VERSION when it is set, else from UrlVersion, and reads it into UpdateInfo with
 * case-insensitive property names. Any failure, whether network or parsing, returns null, and so
 * does a JSON null.
 */
using CotizadorApp.Models;

using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace CotizadorApp.Services
{
    public static class AutoUpdateService
    {
        private const string UrlVersion =
            "https://updates.example/cotizador/version.json";

        public static async Task<UpdateInfo?> ObtenerVersion()
        {
            try
            {
                using var client = new HttpClient();

                var json =
                    await client.GetStringAsync(
                        Environment.GetEnvironmentVariable("COTIZADOR_URL_VERSION")
                            ?? UrlVersion);

                return JsonSerializer.Deserialize<UpdateInfo>(
                    json,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
            }
            catch
            {
                return null;
            }
        }
    }
}
