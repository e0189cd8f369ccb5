/*
 * The version descriptor that AutoUpdateService reads: {"version": ..., "downloadUrl": ...}.
 */
namespace CotizadorApp.Models
{
    public class UpdateInfo
    {
        public string Version { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
    }
}
