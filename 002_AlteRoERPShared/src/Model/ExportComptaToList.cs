/*
 * Accounting export record with its date and content, plus a file name derived from the date.
 */
using System;
using System.Text.Json.Serialization;

namespace AlteRo.ERP.Shared.Model
{
	public class ExportComptaToList
	{
		public int Id { get; set; }
		public int CompanyId { get; set; }
		public DateTime DateExport { get; set; }
		public string? Contenu { get; set; }

		/// <summary>
		/// Seconds are dropped, so exports made within the same minute get the same name.
		/// </summary>
		public string ExportFileName => $"Export_{DateExport:yyyyMMddHHmm}.csv";
	}
}
