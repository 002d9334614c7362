/*
 * Holds file metadata: stored file id, name, extension, size and MIME type, with no file content.
 */
using System.Text.Json.Serialization;

namespace AlteRo.ERP.Shared.Model
{
	public class AppFileInfoToList
	{
		public int AppFileId { get; set; }

		public string? Name { get; set; }
		public string? Extension { get; set; }
		public long? Size { get; set; }
		public string? MimeType { get; set; }
	}
}
