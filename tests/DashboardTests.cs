/*
 * Tests the dashboard. One test seeds six quotes and checks every figure derived from them. The
 * other runs the update check three times against a local HTTP listener: with a newer version,
 * with the installed version, and with a body that is not JSON. VerificarContra starts the
 * listener and sets the version address before constructing the view model. This order matters
 * because the check begins in the constructor.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using CotizadorApp.ViewModels;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CotizadorApp.Tests
{
    public class DashboardTests : PruebaConBaseDeDatos
    {
        [Fact]
        public void ElDashboardResumeLasCotizacionesGuardadas()
        {
            // Midnight on the first of the current month. Offsets of a few hours keep five quotes
            // inside this month, and the first quote falls a year earlier.
            var mes = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            using (var db = new AppDbContext())
            {
                db.CatalogoConceptos.AddRange(new CatalogoConcepto { Clave = "CON-0001" }, new CatalogoConcepto { Clave = "CON-0002" });
                // Worked figures: 1000 + 200 + 300 + 400 + 500 + 600 = 3000 in total. This month
                // alone is 2000. Five quotes have a non-empty PdfPath, and Ana appears four times
                // against Beto's two.
                db.Cotizaciones.AddRange(
                    Cotizacion("OM-00001", "Ana", mes.AddYears(-1), 1000m, "a.pdf"),
                    Cotizacion("OM-00002", "Beto", mes.AddHours(1), 200m, ""),
                    Cotizacion("OM-00003", "Ana", mes.AddHours(2), 300m, "c.pdf"),
                    Cotizacion("OM-00004", "Ana", mes.AddHours(3), 400m, "d.pdf"),
                    Cotizacion("OM-00005", "Beto", mes.AddHours(4), 500m, "e.pdf"),
                    Cotizacion("OM-00006", "Ana", mes.AddHours(5), 600m, "f.pdf"));
                db.SaveChanges();
            }

            var vm = new MainViewModel();

            Assert.Equal(6, vm.CotizacionesTotal);
            Assert.Equal(2, vm.ConceptosTotal);
            Assert.Equal(5, vm.TotalPdfGenerados);
            Assert.Equal(3000m, vm.VentasTotal);
            Assert.Equal(2000m, vm.EsteMesTotal);
            // The average ticket is 3000 / 6 = 500.
            Assert.Equal(500m, vm.TicketPromedio);
            Assert.Equal("Ana", vm.ClienteMasFrecuente);
            // The newest five by Fecha, newest first. This leaves out the year-old OM-00001.
            Assert.Equal(
                new[] { "OM-00006", "OM-00005", "OM-00004", "OM-00003", "OM-00002" },
                vm.UltimasCotizaciones.Select(x => x.Folio));
        }

        [Fact]
        public async Task LaVerificacionDeActualizacionesLeeLaVersionDelServidor()
        {
            var nueva = await VerificarContra("{\"version\": \"2.2.0\", \"downloadUrl\": \"http://127.0.0.1/setup.exe\"}");
            Assert.True(nueva.HayActualizacion);
            Assert.Equal("2.2.0", nueva.VersionDisponible);
            Assert.Equal("http://127.0.0.1/setup.exe", nueva.UrlDescarga);
            Assert.Equal("Nueva actualización disponible", nueva.EstadoActualizacion);

            // The version matches the installed 2.1.2, so no update is expected.
            var igual = await VerificarContra("{\"version\": \"2.1.2\", \"downloadUrl\": \"\"}");
            Assert.False(igual.HayActualizacion);
            Assert.Equal("Sistema actualizado", igual.EstadoActualizacion);

            // An HTML body is expected to produce "No se pudo verificar", not "Error al
            // verificar".
            var rota = await VerificarContra("<html>no es JSON</html>");
            Assert.False(rota.HayActualizacion);
            Assert.Equal("No se pudo verificar", rota.EstadoActualizacion);
        }

        private static Cotizacion Cotizacion(string folio, string cliente, DateTime fecha, decimal total, string pdf) =>
            new() { Folio = folio, Cliente = cliente, Fecha = fecha, Total = total, PdfPath = pdf };

        /// <summary>
        /// Serves one answer from a listener on 127.0.0.1, points COTIZADOR_URL_VERSION at it and
        /// waits until a new dashboard has finished its check.
        /// </summary>
        private static async Task<MainViewModel> VerificarContra(string respuesta)
        {
            // The variable is process-wide. It is set before the view model exists because the
            // check starts in its constructor.
            var puerto = PuertoLibre();
            using var servidor = new HttpListener();
            servidor.Prefixes.Add($"http://127.0.0.1:{puerto}/");
            servidor.Start();
            Environment.SetEnvironmentVariable("COTIZADOR_URL_VERSION", $"http://127.0.0.1:{puerto}/version.json");

            // Answers exactly one request in the background and then closes the response.
            var atencion = Task.Run(async () =>
            {
                var contexto = await servidor.GetContextAsync();
                var cuerpo = Encoding.UTF8.GetBytes(respuesta);
                await contexto.Response.OutputStream.WriteAsync(cuerpo);
                contexto.Response.Close();
            });

            var vm = new MainViewModel();

            // Polls at most 100 times, 100 ms apart, which is about 10 seconds. It stops as soon
            // as the status leaves its initial text.
            for (int i = 0; i < 100 && vm.EstadoActualizacion == "Buscando actualizaciones..."; i++)
            {
                await Task.Delay(100);
            }

            // Confirms the listener really served the request. WaitAsync throws a TimeoutException
            // if nothing arrived within 10 seconds.
            await atencion.WaitAsync(TimeSpan.FromSeconds(10));
            return vm;
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system choose a free port. The port is read and then released for
            // HttpListener to bind, so another process could take it in between.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }
    }
}
