using Accecia.Framework.Net.UI.Core.Model;

using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BFamilleArticleToEdit : BObjectWithId
{
    #region Properties

    /// <summary>
    /// Id de societé par défaut
    /// </summary>
    public int CompanyId { get; set; }

    /// <summary>
    /// Id de la famille dans EBP - UniqueArticleFamilyId
    /// </summary>
    public Guid? EbpUniqueArticleFamilyId { get; set; }

    /// <summary>
    /// id familly dans EBP
    /// </summary>
    public string? EbpId { get; set; }

    /// <summary>
    /// Caption is the only property here that raises change notification; the EBP identifiers and
    /// CompanyId are plain properties.
    /// </summary>
    [ObservableProperty]
    private string? caption;
    #endregion
}
