/*
 * Stand-in for the one part of QuestPDF that App calls, its licence setting. QuestPDF itself is
 * not used here; the PDFs are drawn with PdfSharpCore.
 */
namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }
}

namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType License { get; set; }
    }
}
