/*
 * Links an invoice to an optional export and an optional stored file, with the document number and
 * file extension.
 */
using System.Text.Json.Serialization;

namespace AlteRo.ERP.Shared.Model
{
	public class ExportComptaDocumentToList
	{
		public int FactureId { get; set; }
		public int? ExportId { get; set; }
		public string? NumeroDocument { get; set; }

		public int? AppFileId { get; set; }
		public string? Extension { get; set; }
	}
}
