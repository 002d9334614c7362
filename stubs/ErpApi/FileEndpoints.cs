// Stand-in for the ERP API server: file upload, save and download.
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.Api;

public static class FileEndpoints
{
    public record LinkRequest(int AppFileId);

    public static void Map(WebApplication app)
    {
        app.MapPost("/filecontroller/upload", async (HttpRequest request, Store store) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            if (file == null) return ErpApiServer.BadRequest("Aucun fichier reçu.");
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            string guid = Guid.NewGuid().ToString("N");
            store.TempFiles[guid] = buffer.ToArray();
            return Results.Ok(new FileUploadResponse { FileGUID = guid, FileHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(buffer.ToArray())) });
        }).DisableAntiforgery();

        app.MapPost("/" + Routes.Combine(ERPRoutes.FileController, ERPRoutes.AppFile_Save), (AppFile_SaveRequest request, Store store) =>
        {
            if (request.TempFileGUID == null || !store.TempFiles.TryRemove(request.TempFileGUID, out var data))
                return ErpApiServer.BadRequest("Fichier temporaire introuvable.");
            var file = store.AddFile(request.OriginalFileName ?? request.TempFileGUID, data);
            if (request.FileHash != null && !string.Equals(request.FileHash, file.Hash, StringComparison.OrdinalIgnoreCase))
                return ErpApiServer.BadRequest("Empreinte du fichier invalide.");
            return Results.Ok(new AppFile_SaveResponse { AppFileId = file.Id });
        });

        app.MapGet("/" + Routes.Combine(ERPRoutes.FileController, ERPRoutes.AppFile_Download), (int appFileId, Store store) =>
        {
            var file = store.Files.Get(appFileId);
            return file == null ? ErpApiServer.NotFound("Fichier introuvable.") : Results.File(file.Data, "application/octet-stream", file.Name);
        });
    }

    /// <summary>Adds (or with link false removes) the stored file's entry in the attachments list; false when the file does not exist.</summary>
    public static bool Link(Store store, List<AppFileInfoToList> attachments, int appFileId, bool link)
    {
        var file = store.Files.Get(appFileId);
        if (file == null) return false;
        attachments.RemoveAll(a => a.AppFileId == appFileId);
        if (link) attachments.Add(store.FileInfo(file));
        return true;
    }
}
