/*
 * Describes a numbering setup with its format string, counter initialisation mode, fiscal start
 * month, document type, active flag and company; mode and document type are kept as nullable
 * shorts, not enums.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class AppNumbering
    {

        public int Id { get; set; }

        public string? Title { get; set; }

        public short? DocumentType { get; set; }

        public short? CounterInitialisationMode { get; set; }

        public string? NumberFormat { get; set; }

        public int? FiscalYearStartMonth { get; set; }

        public bool? IsActive { get; set; }

        public int? AppCompanyId { get; set; }

    }
}
