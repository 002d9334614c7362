using CommunityToolkit.Mvvm.Input;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Services;
using HandyControl.Tools.Extension;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

/// <summary>
/// ViewModel de partial dialog pour la sélection d'un article.
/// </summary>
internal partial class ArticleSelectViewModel : ERPListViewModelBase<ArticleToList, DesktopViewSettings>, IDialogResultable<ArticleToList>
{
    #region Private

    /// <summary>
    /// Store du compte actif.
    /// </summary>
    private readonly ERPAccountStore _accountStore;

    #endregion Private

    #region Public

    /// <inheritdoc />
    public override string Title => "Sélection d'un article";

    /// <inheritdoc />
    public override string Subtitle => "Choisir un article dans le catalogue";

    /// <inheritdoc />
    public override string IconKey => "TagOutline";

    #region IDialogResultable<ArticleToList>

    /// <summary>
    /// L'article sélectionné.
    /// </summary>
    public ArticleToList? Result { get; set; }

    /// <summary>
    /// L'action de fermeture.
    /// </summary>
    public Action CloseAction { get; set; } = () => { };

    #endregion IDialogResultable<ArticleToList>

    #endregion Public

    #region Constructeur

    /// <summary>
    /// Constructeur du ViewModel de sélection.
    /// </summary>
    /// <param name="logger">Le service de logging.</param>
    /// <param name="accountStore">Le compte actif.</param>
    /// <param name="uiService">Le service d'affichage desktop.</param>
    /// <param name="service">Le service d'API.</param>
    /// <param name="settingsService">Le service de configuration locale.</param>
    public ArticleSelectViewModel(
        IAppLogger logger,
        ERPAccountStore accountStore,
        IDesktopUIService uiService,
        IERPService service,
        ILocalConfigService<DesktopViewSettings> settingsService)
        : base(logger, uiService, settingsService, service)
    {
        _accountStore = accountStore;
    }

    #endregion Constructeur

    #region Override méthodes privées

    /// <inheritdoc />
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // The catalogue is loaded as soon as the dialog opens, so the user sees articles without
        // typing a search first. It runs after the base initialisation, which is expected to set
        // up the search state.
        await SearchCommand.ExecuteAsync(null);
    }

    /// <inheritdoc />
    protected override async Task<BaseSearchResponse<ArticleToList>?> SearchCoreAsync(CancellationToken cancelToken)
    {
        // The base request carries the shared list settings; the company filter limits results to
        // the active account's catalogue.
        var request = BuildBaseRequest<ArticleSearchRequest>();
        request.CompanyId = _accountStore.CurrentCompanyId;

        var searchResponse = await _service.Article_SearchAsync(request, cancelToken);

        // On an API failure, HandleApiResult decides what the user sees, and null is returned so
        // the list gets no data.
        if (HandleApiResult(searchResponse))
        {
            return searchResponse.Data;
        }

        return null;
    }

    #endregion Override méthodes privées

    #region Commandes

    /// <summary>
    /// Répond à la commande <see cref="SelectArticleCommand" />.
    /// </summary>
    /// <param name="article">L'article cliqué, ou null pour utiliser la sélection courante.</param>
    [RelayCommand]
    private void SelectArticle(ArticleToList? article)
    {
        // A row click passes its article; a button bound without a parameter falls back to the
        // current selection.
        var target = article ?? SelectedItem;

        // With nothing clicked and nothing selected, the dialog stays open and Result keeps its
        // previous value.
        if (target != null)
        {
            // Result is set before CloseAction so the caller reads the chosen article once the
            // dialog closes.
            Result = target;
            CloseAction();
        }
    }

    /// <summary>
    /// Répond à la commande <see cref="CancelCommand" />.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // Cancel leaves Result untouched, so the caller sees null unless an article was chosen
        // earlier.
        CloseAction();
    }

    #endregion Commandes

    #region Override OnChange/OnSelect

    /// <inheritdoc />
    public override void OnSelectionChanged()
    {
        // Pas d'action spécifique à la sélection.
    }

    #endregion Override OnChange/OnSelect
}
