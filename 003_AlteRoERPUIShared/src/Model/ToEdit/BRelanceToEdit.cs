/*
 * Editable record built directly on ObservableObject, so it carries no inherited identifier; each
 * field becomes a generated observable property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BRelanceToEdit : ObservableObject
{
    [ObservableProperty] private int factureId;
    [ObservableProperty] private int? relanceParametresId;
    /// <summary>
    /// Held alongside RelanceParametresId with no link between them, so setting one does not update
    /// the other.
    /// </summary>
    [ObservableProperty] private BRelanceParametresToEdit? relanceParametres;
    [ObservableProperty] private string? texte1;
    [ObservableProperty] private string? texte2;
    [ObservableProperty] private int? appFileId;
    [ObservableProperty] private DateTime? dateEnvoi;
}
