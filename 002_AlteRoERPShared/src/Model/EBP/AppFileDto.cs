namespace AlteRo.ERP.Shared.Model.EBP;

/// <summary>
/// Représente une pièce jointe au format standard EBP.
/// </summary>
public class AppFileDto
{
	public int Id { get; set; }
	public int? StorageDirectoryId { get; set; }
	public long? Size { get; set; }
	public string Checksum { get; set; }
	public DateTime? CreatedDate { get; set; }
	public string Extension { get; set; }
	public string Name { get; set; }
	public string StorageName { get; set; }
	public string Comment { get; set; }

	// --- Champs de contrôle EBP ---
	public Guid? EbpId { get; set; }
	/// <summary>
	/// IsInEbp is worked out from EbpId alone, so having Content or EbpRaw does not mark the file
	/// as synchronised.
	/// </summary>
	public byte[] Content { get; set; } // Contenu binaire du fichier (pour l'export EBP)

	// Raw JSON complet du fichier retourné par l'API EBP (FileObject avec ContentFile base64, DownloadUri, etc.)
	public string EbpRaw { get; set; }

	// Indique si le fichier a déjà été synchronisé (Uploadé) vers EBP
	public bool IsInEbp => EbpId.HasValue;
}
