/*
 * Backs the WPF form that edits an invoice or a credit note. It loads the document through the ERP
 * service, copies its lines, VAT recap and attachments into observable collections, and writes
 * those collections back onto ItemToEdit before saving, previewing or generating. Mode flags set
 * before initialization (duplicate, credit note from invoice) and a source sale document id make
 * loading strip ids and reset status and dates, so the result becomes a new unsaved document.
 * Changes to the line collection and to a line's pricing properties run RecalculateTotals, which
 * renumbers the outline labels and recomputes totals and the VAT table. When a fetched document's
 * status is not EnAttente, IsReadOnly is set, and the CanExecute predicates of the editing
 * commands check it.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.Shared.Providers;
using AlteRo.ERP.Shared.Tools;
using AlteRo.ERP.UI.Desktop.Extensions;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class FactureEditViewModel : ERPFormViewModelBase<BFactureToEdit>
{
	/// <summary>
	/// Uses "Avoir" when DocumentType is 3 and "Facture" otherwise. A document with a null or
	/// non-positive Id reads as, for example, "Nouvel avoir"; a saved one reads "Facture : "
	/// followed by its number.
	/// </summary>
	public override string Title
	{
		get
		{
			string text = ((base.ItemToEdit?.DocumentType == 3) ? "Avoir" : "Facture");
			string text2 = ((base.ItemToEdit?.DocumentType == 3) ? "Nouvel" : "Nouvelle");
			int? id = base.ItemToEdit?.Id;
			if (!id.HasValue || id.GetValueOrDefault() <= 0)
			{
				return text2 + " " + text.ToLower();
			}
			return text + " : " + base.ItemToEdit?.NumeroDocument;
		}
	}

	public override string? IconKey => "Pencil";

	/// <summary>
	/// An unsaved document gets an input prompt. A saved one shows the client name and the status
	/// label, which StatutFacture_GetLabel resolves with the document type passed along.
	/// </summary>
	public override string Subtitle
	{
		get
		{
			int? id = base.ItemToEdit?.Id;
			if (!id.HasValue || id.GetValueOrDefault() <= 0)
			{
				return "Saisir les informations du document";
			}
			return "Client : " + SelectedEntityName + " — " + StatutFacture_GetLabel(base.ItemToEdit?.Statut, (DocumentType?)base.ItemToEdit?.DocumentType);
		}
	}

	public List<Tuple<string, string>> ModesReglement => AlteRo.ERP.Shared.Providers.ModesReglement.Values;

	/// <summary>
	/// Must be set before the document loads, because LoadEntityCoreAsync reads the flag to turn
	/// the fetched invoice into an unsaved copy. SaveCoreAsync clears it after the first successful
	/// save.
	/// </summary>
	public void SetDuplicateMode()
	{
		_isDuplicate = true;
	}

	/// <summary>
	/// LoadEntityCoreAsync reads this flag only when no source sale document id is present and
	/// duplicate mode is off. Title is raised at once, but its text changes only after the loaded
	/// copy has been given DocumentType 3.
	/// </summary>
	public void SetCreditNoteMode()
	{
		_isCreditNoteFromInvoice = true;
		OnPropertyChanged("Title");
	}

	/// <summary>
	/// Suggestion sources for the lookup fields. InitializeProviders creates them before the base
	/// initialization runs.
	/// </summary>
	[ObservableProperty]
	private IAsyncSuggestionProvider? customersProvider;

	[ObservableProperty]
	private IAsyncSuggestionProvider? contractsProvider;

	[ObservableProperty]
	private IAsyncSuggestionProvider? dealsProvider;

	[ObservableProperty]
	private IAsyncSuggestionProvider? itemsProvider;

	/// <summary>
	/// Display names copied by UpdateSelectedEntityName from the document's resolved entity,
	/// contract and deal objects.
	/// </summary>
	[ObservableProperty]
	private string? selectedEntityName;

	[ObservableProperty]
	private string? selectedContractName;

	[ObservableProperty]
	private string? selectedDealName;

	/// <summary>
	/// Company bank accounts filled by LoadRibsAsync. Selecting one copies its bank details onto
	/// the document.
	/// </summary>
	public ObservableCollection<AppCompanyRIBToList> Ribs { get; } = [];

	/// <summary>
	/// The label each line was last given automatically, so a line still showing it is renumbered
	/// after a move, not kept as typed.
	/// </summary>
	private readonly System.Runtime.CompilerServices.ConditionalWeakTable<BFactureLigneToEdit, string> autoLevelTexts = new();


	/// <summary>
	/// Set from the fetched document's status. The attribute re-queries only GenerateCommand; the
	/// other commands are re-queried through RefreshCommandsState and the selection handlers.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
	private bool isReadOnly;

	/// <summary>
	/// Copies the IBAN, BIC and bank name onto the document. Clearing the selection (null) leaves
	/// the stored bank details unchanged.
	/// </summary>
	partial void OnSelectedRibChanged(AppCompanyRIBToList? value)
	{
		if (value != null && base.ItemToEdit != null)
		{
			base.ItemToEdit.Iban = value.IBAN;
			base.ItemToEdit.Bic = value.BicSwift;
			base.ItemToEdit.NomBanque = value.Banque;
		}
	}
	[ObservableProperty]
	private AppCompanyRIBToList? selectedRib;

	/// <summary>
	/// Status values converted to short for binding, in the order that StatutFacture_GetAll returns
	/// them.
	/// </summary>
	public List<Tuple<short, string>> StatutsFacture { get; } = [.. StatutFacture_GetAll().Select((Tuple<StatutFacture, string> t) => new Tuple<short, string>((short)t.Item1, t.Item2))];

	public List<Tuple<string, string>> TypesFacture { get; } = [new("380", "Facture commerciale"), new("389", "Auto-facturation")];

	/// <summary>
	/// Working copy of the document lines. RefreshSubLists fills it, and SaveCoreAsync and
	/// PrintPreviewAsync copy it back onto ItemToEdit.Lignes.
	/// </summary>
	public ObservableCollection<BFactureLigneToEdit> Lignes { get; } = [];

	[ObservableProperty]
	private BFactureLigneToEdit? selectedLigne;

	/// <summary>
	/// Re-queries each command that depends on the selected line, including the move commands,
	/// whose state depends on the line's position.
	/// </summary>
	partial void OnSelectedLigneChanged(BFactureLigneToEdit? value)
	{
		DeleteLigneCommand.NotifyCanExecuteChanged();
		PromoteLineCommand.NotifyCanExecuteChanged();
		DemoteLineCommand.NotifyCanExecuteChanged();
		ToggleSubTotalCommand.NotifyCanExecuteChanged();
		TransformToTitleLineCommand.NotifyCanExecuteChanged();
		NotifyMoveCommandsState();
	}

	/// <summary>
	/// MiseAJourTableauTVA rebuilds this on every recalculation, so recap entries loaded from the
	/// server are replaced by the first RecalculateTotals.
	/// </summary>
	public ObservableCollection<BFactureTvaRecapToEdit> TableTva { get; } = [];

	public ObservableCollection<AppFileInfoToList> Attachments { get; } = [];

	[ObservableProperty]
	private AppFileInfoToList? selectedAttachment;

	/// <summary>
	/// Unlinking also depends on the document having a positive Id; see CanUnlinkFile.
	/// </summary>
	partial void OnSelectedAttachmentChanged(AppFileInfoToList? value)
	{
		DownloadFileCommand.NotifyCanExecuteChanged();
		UnlinkFileCommand.NotifyCanExecuteChanged();
	}

	private bool _isDuplicate;

	private bool _isCreditNoteFromInvoice;

	public FactureEditViewModel(IAppLogger appLogger, IDesktopUIService uiService, IERPService service, ERPAccountStore accountStore, BFactureToEdit instance)
		: base(appLogger, uiService, service, accountStore, instance)
	{
	}

	/// <summary>
	/// Providers are built first. The RIBs load last so that the IBAN match in LoadRibsAsync runs
	/// after the document load has been awaited.
	/// </summary>
	protected override async Task InitializeAsync()
	{
		InitializeProviders();
		await base.InitializeAsync();
		await LoadEntityAsync();
		await LoadRibsAsync();
	}

	/// <summary>
	/// MontantDejaPaye triggers a recalculation because RecalculateTotals passes it to
	/// GetDocumentCalculs together with the lines. Contract and deal id changes re-query their
	/// edit, refresh and clear commands.
	/// </summary>
	protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
	{
		base.OnItemToEditPropertyChanged(e);
		if (e.PropertyName is "NumeroDocument" or nameof(BFactureToEdit.EntityId) or nameof(BFactureToEdit.Statut))
		{
			OnPropertyChanged("Title");
			OnPropertyChanged("Subtitle");
		}

		if (e.PropertyName == nameof(BFactureToEdit.EntityId))
		{
			UpdateSelectedEntityName();
		}

		if (e.PropertyName == nameof(BFactureToEdit.MontantDejaPaye))
		{
			RecalculateTotals();
		}

		if (e.PropertyName == nameof(BFactureToEdit.ContractId))
		{
			EditContractCommand.NotifyCanExecuteChanged();
			RefreshContractCommand.NotifyCanExecuteChanged();
			ClearContractCommand.NotifyCanExecuteChanged();
		}

		if (e.PropertyName == nameof(BFactureToEdit.DealId))
		{
			EditDealCommand.NotifyCanExecuteChanged();
			RefreshDealCommand.NotifyCanExecuteChanged();
			ClearDealCommand.NotifyCanExecuteChanged();
		}
	}

	/// <summary>
	/// On a failed or empty response, the list and the current selection are left as they were. A
	/// document with an IBAN selects the RIB with the same IBAN, or null if none matches. Otherwise
	/// the default RIB is selected, and OnSelectedRibChanged writes its bank details onto the
	/// document.
	/// </summary>
	private async Task LoadRibsAsync()
	{
		if (base.ItemToEdit == null)
		{
			return;
		}
		var result = await _service.Rib_SearchAsync(base.ItemToEdit.CompanyId);
		if (result?.IsSuccess != true || result.Data == null)
		{
			return;
		}
		Ribs.Clear();
		foreach (var item in result.Data)
		{
			Ribs.Add(item);
		}
		if (!string.IsNullOrEmpty(base.ItemToEdit.Iban))
		{
			SelectedRib = Ribs.FirstOrDefault(r => r.IBAN == base.ItemToEdit.Iban);
		}
		else
		{
			SelectedRib = Ribs.FirstOrDefault(r => r.IsDefault);
		}
	}

	/// <summary>
	/// Each lambda reads ItemToEdit when a search runs, not when the provider is built, so the
	/// company filter follows the current document. With no document, CompanyId falls back to 0,
	/// and a failed call yields an empty sequence.
	/// </summary>
	private void InitializeProviders()
	{
		CustomersProvider = new AsyncSuggestionProvider(
			async filter =>
			{
				var result = await _service.Entity_SearchAsync(new EntitySearchRequest
				{
					CompanyId = ItemToEdit?.CompanyId ?? 0,
					SearchTerm = filter
				});

				return result?.Data?.Items ?? System.Linq.Enumerable.Empty<AlteRo.ERP.Shared.Model.EntityToList>();
			});

		// Contract suggestions are narrowed to the entity currently on the document. A null
		// EntityId is passed through as it is.
		ContractsProvider = new AsyncSuggestionProvider(
			async filter =>
			{
				var result = await _service.Contract_SearchAsync(new AlteRo.ERP.Shared.Model.Service.ContractSearchRequest
				{
					CompanyId = ItemToEdit?.CompanyId ?? 0,
					SearchTerm = filter,
					EntityId = ItemToEdit?.EntityId
				});
				return result?.Data?.Items ?? System.Linq.Enumerable.Empty<AlteRo.ERP.Shared.Model.ContractToList>();
			});

		DealsProvider = new AsyncSuggestionProvider(
			async filter =>
			{
				var result = await _service.Deal_SearchAsync(new AlteRo.ERP.Shared.Model.Service.DealSearchRequest
				{
					CompanyId = ItemToEdit?.CompanyId ?? 0,
					SearchTerm = filter
				});
				return result?.Data?.Items ?? System.Linq.Enumerable.Empty<AlteRo.ERP.Shared.Model.DealToList>();
			});

		ItemsProvider = new AsyncSuggestionProvider(
			async filter =>
			{
				var result = await _service.Article_SearchAsync(new AlteRo.ERP.Shared.Model.Service.ArticleSearchRequest
				{
					CompanyId = ItemToEdit?.CompanyId ?? 0,
					SearchTerm = filter
				});

				return result?.Data?.Items ?? System.Linq.Enumerable.Empty<AlteRo.ERP.Shared.Model.ArticleToList>();
			});
	}

	/// <summary>
	/// Fetches from the server when the incoming ItemToEdit has an Id or a SourceSaleDocumentId. A
	/// positive source id is read through the archive call; otherwise the Id is read for edit. If
	/// the fetch fails or returns no data, execution falls through to the new-document defaults,
	/// which are applied to the incoming ItemToEdit.
	/// </summary>
	protected override async Task<BFactureToEdit?> LoadEntityCoreAsync()
	{
		BFactureToEdit data;
		if (base.ItemToEdit?.Id.HasValue == true || base.ItemToEdit!.SourceSaleDocumentId.HasValue)
		{
			var result = (base.ItemToEdit.SourceSaleDocumentId.HasValue && base.ItemToEdit.SourceSaleDocumentId > 0) ? await _service.Facture_GetForArchiveAsync(base.ItemToEdit.SourceSaleDocumentId.Value) : await _service.Facture_GetForEditAsync(base.ItemToEdit.Id!.Value);
			if (result != null && HandleApiResult(result) && result.Data != null)
			{
				data = result.Data;
				// Recomputes the fetched document's calculated values before the mode-specific
				// resets below.
				data.RefreshCalculs();
				// A source document takes priority over duplicate and credit-note modes. The copy
				// keeps its number but loses its Id and line Ids, so it is no longer tied to the
				// fetched record, and its status returns to EnAttente.
				if (base.ItemToEdit.SourceSaleDocumentId.HasValue)
				{
					data.SourceSaleDocumentId = base.ItemToEdit.SourceSaleDocumentId;
					data.Id = null;
					data.Statut = StatutFacture.EnAttente;
					foreach (BFactureLigneToEdit l in data.Lignes)
					{
						l.Id = null;
					}
				}
				else if (_isDuplicate)
				{
					data.Id = null;
					data.NumeroDocument = null;
					data.Statut = StatutFacture.EnAttente;
					data.DateDocument = DateTime.Today;
					data.DateEcheance = DateTime.Today.AddDays(30.0);
					foreach (BFactureLigneToEdit l2 in data.Lignes)
					{
						l2.Id = null;
					}
					data.Attachments?.Clear();
				}
				else if (_isCreditNoteFromInvoice)
				{
					data.Id = null;
					data.NumeroDocument = null;
					data.DocumentType = 3;
					data.DateDocument = DateTime.Today;
					data.DateEcheance = DateTime.Today;
					data.Statut = StatutFacture.EnAttente;
					data.MontantDejaPaye = decimal.Zero;
					foreach (BFactureLigneToEdit l3 in data.Lignes)
					{
						l3.Id = null;
					}
				}
				// The collections are refilled before the names are resolved. A copy made in any
				// mode opens editable because its status is EnAttente; a fetched document with any
				// other status opens read-only.
				RefreshSubLists(data);
				await LoadSelectedEntityAsync(data);
				IsReadOnly = data.Statut != StatutFacture.EnAttente;
				return data;
			}
		}
		// Reached for a new document or after a failed fetch. Empty legal texts and payment
		// conditions get default French wording, missing dates become today and today plus 30
		// days, and values already present are kept.
		BFactureToEdit target = base.ItemToEdit ?? new BFactureToEdit();
		if (string.IsNullOrEmpty(target.PenalitesRetard))
		{
			target.PenalitesRetard = "En cas de retard de paiement, des pénalités de retard au taux de 3 fois le taux d'intérêt légal seront appliquées (Art. L441-10 C. com.).";
		}
		if (string.IsNullOrEmpty(target.IndemniteRecouvrement))
		{
			target.IndemniteRecouvrement = "Indemnité forfaitaire de recouvrement : 40 € (Art. L441-10 C. com.).";
		}
		if (string.IsNullOrEmpty(target.EscompteSiPaiementAnticipe))
		{
			target.EscompteSiPaiementAnticipe = "Pas d'escompte pour paiement anticipé.";
		}
		if (string.IsNullOrEmpty(target.ConditionsReglement))
		{
			target.ConditionsReglement = "30 jours date de facture";
		}
		if (!target.DateDocument.HasValue)
		{
			target.DateDocument = DateTime.Today;
		}
		if (!target.DateEcheance.HasValue)
		{
			target.DateEcheance = DateTime.Today.AddDays(30.0);
		}
		// When ItemToEdit is null, a blank document is returned and the collections are not
		// synced.
		if (base.ItemToEdit != null)
		{
			RefreshSubLists(base.ItemToEdit);
		}
		return target;
	}

	/// <summary>
	/// Resolves each positive id to its list item by searching with a one-element id list and
	/// taking the first hit. A failed or empty search sets that selection to null. A null or
	/// non-positive id leaves the current selection untouched.
	/// </summary>
	private async Task LoadSelectedEntityAsync(BFactureToEdit data)
	{
		if (data.EntityId.HasValue && data.EntityId > 0)
		{
			EntitySearchResponse? entityResult = (await _service.Entity_SearchAsync(new EntitySearchRequest
			{
				CompanyId = data.CompanyId,
				EntityIdsToSearch = new List<int> { data.EntityId.Value }
			}))?.Data;
			data.SelectedEntity = entityResult?.Items?.FirstOrDefault();
		}
		if (data.ContractId.HasValue && data.ContractId > 0)
		{
			AlteRo.ERP.Shared.Model.Service.ContractSearchResponse? contractResult = (await _service.Contract_SearchAsync(new AlteRo.ERP.Shared.Model.Service.ContractSearchRequest
			{
				CompanyId = data.CompanyId,
				ContractIdsToSearch = new List<int> { data.ContractId.Value }
			}))?.Data;
			data.SelectedContract = contractResult?.Items?.FirstOrDefault();
		}
		if (data.DealId.HasValue && data.DealId > 0)
		{
			AlteRo.ERP.Shared.Model.Service.DealSearchResponse? dealResult = (await _service.Deal_SearchAsync(new AlteRo.ERP.Shared.Model.Service.DealSearchRequest
			{
				CompanyId = data.CompanyId,
				DealIdsToSearch = new List<int> { data.DealId.Value }
			}))?.Data;
			data.SelectedDeal = dealResult?.Items?.FirstOrDefault();
		}
	}

	private void RefreshSubLists(BFactureToEdit facture)
	{
		// A reload first detaches the previous lines and the collection handler.
		Lignes.CollectionChanged -= OnLignesCollectionChanged;
		foreach (BFactureLigneToEdit ancienne in Lignes)
		{
			ancienne.PropertyChanged -= OnLignePropertyChanged;
		}
		// Clear raises a Reset event without OldItems. That is why the per-line handlers are
		// removed in the loop above rather than through OnLignesCollectionChanged.
		Lignes.Clear();
		// Lines are added while the collection handler is detached, so the fill does not renumber
		// and recalculate once for each line.
		foreach (BFactureLigneToEdit ligne in facture.Lignes)
		{
			Lignes.Add(ligne);
			ligne.PropertyChanged += OnLignePropertyChanged;
		}
		TableTva.Clear();
		foreach (BFactureTvaRecapToEdit t in facture.TableTva)
		{
			TableTva.Add(t);
		}
		Attachments.Clear();
		foreach (AppFileInfoToList a in facture.Attachments)
		{
			Attachments.Add(a);
		}
		// Attached after the lines are added, and detached above, so a reload keeps one
		// subscription.
		Lignes.CollectionChanged += OnLignesCollectionChanged;
	}

	/// <summary>
	/// Totals and the names shown are computed once the loaded document is ItemToEdit.
	/// </summary>
	protected override Task OnDataLoadedAsync(BFactureToEdit data)
	{
		// RecalculateTotals runs before the names are updated, and it also rebuilds TableTva from
		// the lines.
		RecalculateTotals();
		UpdateSelectedEntityName();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Keeps the per-line subscriptions in step with the collection, then renumbers and
	/// recalculates after any change. On a Move, the same line appears in both NewItems and
	/// OldItems, so it is subscribed and then unsubscribed, and its subscription count is
	/// unchanged.
	/// </summary>
	private void OnLignesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		if (e.NewItems != null)
		{
			foreach (object item in e.NewItems)
			{
				((BFactureLigneToEdit)item).PropertyChanged += OnLignePropertyChanged;
			}
		}
		if (e.OldItems != null)
		{
			foreach (object item2 in e.OldItems)
			{
				((BFactureLigneToEdit)item2).PropertyChanged -= OnLignePropertyChanged;
			}
		}
		ReorderLignes();
		RecalculateTotals();
	}

	/// <summary>
	/// This is an async event handler. Picking an article fetches it and copies its descriptions
	/// onto the line. Pricing, quantity, VAT rate, discount and level-label changes recalculate; a
	/// level-label edit recalculates so the label is reclassified as manual or automatic.
	/// </summary>
	private async void OnLignePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (sender is BFactureLigneToEdit ligne && e.PropertyName == "SelectedArticle" && ligne.SelectedArticle != null)
		{
			ApiResult<BArticleToEdit> result = await _service.Article_GetForEditAsync(ligne.SelectedArticle.Id);
			if (result?.IsSuccess == true && result.Data != null)
			{
				ligne.Descom = result.Data.Descom;
				ligne.DescomClear = result.Data.DescomClear;
			}
		}
		if (e.PropertyName is "MontantHT" or "TauxTva" or "RemiseMontant" or "PrixUnitaireHT" or "Quantite" or "LineLevelText")
		{
			RecalculateTotals();
		}
	}

	/// <summary>
	/// Opens the entity editor in a separate window. The callback passed to OpenWindow runs
	/// RefreshEntityAsync, which reloads the address and the names.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanEditEntity))]
	private async Task EditEntityAsync()
	{
		if (!ItemToEdit?.EntityId.HasValue ?? true)
		{
			return;
		}
		EntityEditViewModel viewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, new BEntityToEdit { Id = ItemToEdit.EntityId });

		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.EntityEditView, BEntityToEdit>(viewModel, null, false, async () => await RefreshEntityAsync(), null);
	}
	/// <summary>
	/// Numbers the lines as an outline and rewrites LineIndex and NumeroLigne as position + 1. Each
	/// line's level is clamped to 0–9 and takes the next counter at that level, prefixed by the
	/// label of the nearest earlier line one level up. Example: levels 0, 1, 1, 0, 1 give 1, 1.1,
	/// 1.2, 2, 2.1.
	/// </summary>
	private void RefreshLevelsTexts()
	{
		if (Lignes == null) return;

		// parentNumbers keeps the last label seen at each level, and currentCounts keeps the last
		// automatic number used at each level.
		string[] parentNumbers = new string[10];
		int[] currentCounts = new int[10];

		for (int i = 0; i < Lignes.Count; i++)
		{
			var ligne = Lignes[i];
			ligne.LineIndex = i + 1;
			ligne.NumeroLigne = i + 1;
			int level = ligne.LineLevel;
			if (level < 0) level = 0;
			if (level >= 10) level = 9;

			// Resets the deeper counters, so a new parent restarts its children at 1.
			for (int j = level + 1; j < 10; j++)
			{
				currentCounts[j] = 0;
			}

			string parentPrefix = "";
			// A line above level 0 with no earlier parent finds null in parentNumbers, and null +
			// "." gives ".", so its label becomes, for example, ".1".
			if (level > 0)
			{
				parentPrefix = parentNumbers[level - 1] + ".";
			}

			int nextCount = currentCounts[level] + 1;
			string calculatedLevelText = parentPrefix + nextCount.ToString();

			// A stored label equal to the computed one or to the one last computed for the line, or
			// empty, counts as automatic; any other text is kept as a manual override.
			if (string.IsNullOrEmpty(ligne.LineLevelText) || ligne.LineLevelText == calculatedLevelText
				|| (autoLevelTexts.TryGetValue(ligne, out var lastAutoText) && ligne.LineLevelText == lastAutoText))
			{
				ligne.IsLineLevelTextOverridden = false;
			}
			else
			{
				ligne.IsLineLevelTextOverridden = true;
			}

			// An overridden label still becomes the prefix for the line's children, but it does
			// not advance the counter. Example at level 0: an automatic "1", then a manual "A",
			// then an automatic line labelled "2".
			if (ligne.IsLineLevelTextOverridden)
			{
				parentNumbers[level] = ligne.LineLevelText ?? calculatedLevelText;
			}
			else
			{
				// The weak table keeps no strong reference to the line, so deleted lines are not
				// kept alive by it.
				autoLevelTexts.AddOrUpdate(ligne, calculatedLevelText);
				ligne.LineLevelText = calculatedLevelText;
				parentNumbers[level] = calculatedLevelText;
				currentCounts[level] = nextCount;
			}
		}
	}

	/// <summary>
	/// Renumbers the labels first, then passes to DocumentsCalculs only priced lines: not title or
	/// comment lines, and with price, quantity and VAT rate all set. The second line argument is
	/// passed as null. MontantDejaPaye is passed with the lines, and the results overwrite the
	/// document totals and the VAT table. Does nothing when there is no document.
	/// </summary>
	private void RecalculateTotals()
	{
		if (ItemToEdit == null)
		{
			return;
		}

		RefreshLevelsTexts();
		var calculs = DocumentsCalculs.GetDocumentCalculs(
			Lignes
				.Where(l => !l.IsTitle && !l.IsComment && l.PrixUnitaireHT != null && l.Quantite != null && l.TauxTva != null)
				.Select(l => DocumentsCalculs.GetDocumentLineCalculs(
					 l.PrixUnitaireHT, null, l.Quantite, l.RemiseMontant, l.TauxTva))
				.ToList(),
			ItemToEdit.MontantDejaPaye);

		ItemToEdit.TotalHTAvantRemise = calculs.TotalHTAvantRemise;
		ItemToEdit.RemiseGlobaleMontant = calculs.RemiseGlobaleMontant;
		ItemToEdit.RemiseGlobalePrct = calculs.RemiseGlobalePrct;
		ItemToEdit.TotalHT = calculs.TotalHT;
		ItemToEdit.TotalTVA = calculs.TotalTVA;
		ItemToEdit.TotalTTC = calculs.TotalTTC;
		ItemToEdit.NetAPayer = calculs.NetAPayer;
		MiseAJourTableauTVA(calculs.TableauTva);
	}

	/// <summary>
	/// Replaces the recap with one entry per returned DocumentTVARecap, each with category code
	/// "S".
	/// </summary>
	private void MiseAJourTableauTVA(IEnumerable<DocumentTVARecap> data)
	{
		TableTva.Clear();
		foreach (DocumentTVARecap entry in data)
		{
			TableTva.Add(new BFactureTvaRecapToEdit
			{
				Taux = entry.Taux,
				BaseHT = entry.BaseHT,
				MontantTva = entry.MontantTVA,
				CodeCategorie = "S"
			});
		}
	}

	/// <summary>
	/// Reads the resolved Selected... objects, not the ids. The edit and refresh commands are
	/// re-queried because their predicates read the same document.
	/// </summary>
	private void UpdateSelectedEntityName()
	{
		SelectedEntityName = base.ItemToEdit?.SelectedEntity?.Name;
		SelectedContractName = base.ItemToEdit?.SelectedContract?.Caption;
		SelectedDealName = base.ItemToEdit?.SelectedDeal?.Caption;
		EditEntityCommand.NotifyCanExecuteChanged();
		RefreshEntityCommand.NotifyCanExecuteChanged();
		EditContractCommand.NotifyCanExecuteChanged();
		RefreshContractCommand.NotifyCanExecuteChanged();
		EditDealCommand.NotifyCanExecuteChanged();
		RefreshDealCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Copies the observable collections back onto the document before sending it. When an id comes
	/// back, the document takes it, the copy flags and source id are cleared so a later reload
	/// fetches it by Id, and other views are notified through the messenger. Returns null on
	/// failure or when no id is returned; GenerateAsync then skips generation.
	/// </summary>
	protected override async Task<object?> SaveCoreAsync()
	{
		if (ItemToEdit == null)
		{
			return null;
		}
		ItemToEdit.Lignes = Lignes.ToList();
		ItemToEdit.TableTva = TableTva.ToList();
		ItemToEdit.Attachments = Attachments.ToList();
		ApiResult<int?> result = await _service.Facture_EditAsync(ItemToEdit);
		if (result != null && HandleApiResult(result))
		{
			if (result.Data.HasValue)
			{
				ItemToEdit.Id = result.Data.Value;
				_isDuplicate = false;
				_isCreditNoteFromInvoice = false;
				if (ItemToEdit.SourceSaleDocumentId.HasValue)
				{
					ItemToEdit.SourceSaleDocumentId = null;
				}
				WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>(ItemToEdit));
				return result.Data.Value;
			}
		}
		return null;
	}

	protected override void RefreshCommandsState()
	{
		base.RefreshCommandsState();
		AddLigneCommand.NotifyCanExecuteChanged();
		DeleteLigneCommand.NotifyCanExecuteChanged();
		TransformToTitleLineCommand.NotifyCanExecuteChanged();
		GenerateCommand.NotifyCanExecuteChanged();
		PrintPreviewCommand.NotifyCanExecuteChanged();
		SelectEntityCommand.NotifyCanExecuteChanged();
		CreateEntityCommand.NotifyCanExecuteChanged();
		EditEntityCommand.NotifyCanExecuteChanged();
		RefreshEntityCommand.NotifyCanExecuteChanged();
		SelectContractCommand.NotifyCanExecuteChanged();
		CreateContractCommand.NotifyCanExecuteChanged();
		EditContractCommand.NotifyCanExecuteChanged();
		RefreshContractCommand.NotifyCanExecuteChanged();
		ClearContractCommand.NotifyCanExecuteChanged();
		SelectDealCommand.NotifyCanExecuteChanged();
		CreateDealCommand.NotifyCanExecuteChanged();
		EditDealCommand.NotifyCanExecuteChanged();
		RefreshDealCommand.NotifyCanExecuteChanged();
		ClearDealCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Adds the read-only check to the base save rule.
	/// </summary>
	protected override bool CanSave()
	{
		return base.CanSave() && !IsReadOnly;
	}

	private bool CanModify()
	{
		return !IsReadOnly;
	}

	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task SelectEntityAsync()
	{
		var viewModel = ActivatorUtilities.CreateInstance<EntitySelectViewModel>(App.CurrentApp.Services);

		var result = await UI.ShowDialogAsync<AlteRo.ERP.UI.Desktop.Views.EntitySelectView, AlteRo.ERP.Shared.Model.EntityToList>(viewModel);
		if (result != null && ItemToEdit != null)
		{
			ItemToEdit.EntityId = result.Id;
			await RefreshEntityAsync();
		}
	}

	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task CreateEntityAsync()
	{
		BEntityToEdit data = new()
		{
			CompanyId = _accountStore?.CurrentCompanyId ?? 0,
			Name = "<Nouveau tiers>",
			EbpTypeId = AlteRo.ERP.Shared.Model.Enums.EntityType.Customer
		};

		EntityEditViewModel viewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, data);
		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.EntityEditView, BEntityToEdit>(viewModel);
	}

	/// <summary>
	/// Requires a positive EntityId and an editable document. The non-short-circuit &amp; still
	/// returns false for a null id, because HasValue is false.
	/// </summary>
	private bool CanEditEntity()
	{
		int? entityId = ItemToEdit?.EntityId;
		int num = 0;
		return ((entityId.GetValueOrDefault() > num) & entityId.HasValue) && !IsReadOnly;
	}

	/// <summary>
	/// Reloads the entity and rebuilds the document's header address. With one address it is taken
	/// directly; with several, a chooser opens, and cancelling leaves EntityEntete unchanged. The
	/// second AdresseSelectViewModel, built with an empty list, is only used to format the address.
	/// The selected objects are then re-resolved, and IsBusy is reset in finally even when a call
	/// throws.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanRefreshEntity))]
	private async Task RefreshEntityAsync()
	{
		if (ItemToEdit?.EntityId != null)
		{
			IsBusy = true;
			try
			{
				ApiResult<BEntityToEdit> result = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId.Value);
				if (result?.IsSuccess == true && result.Data != null)
				{
					BEntityToEdit entity = result.Data;
					if (entity.Addresses?.Any() == true)
					{
						BAddressToEdit? selectedAddress = null;
						if (entity.Addresses.Count == 1)
						{
							selectedAddress = entity.Addresses.First();
						}
						else
						{
							AdresseSelectViewModel adresseSelect = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, entity.Addresses);
							selectedAddress = await UI.ShowDialogAsync<AlteRo.ERP.UI.Desktop.Views.AdresseSelectView, BAddressToEdit>(adresseSelect);
						}
						if (selectedAddress != null)
						{
							AdresseSelectViewModel formatter = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new List<BAddressToEdit>());
							ItemToEdit.EntityEntete = formatter.GetFormattedAddress(selectedAddress);
						}
					}
					await LoadSelectedEntityAsync(ItemToEdit);
					UpdateSelectedEntityName();
				}
			}
			finally
			{
				IsBusy = false;
			}
		}
	}

	private bool CanRefreshEntity()
	{
		return ItemToEdit?.EntityId != null && !IsReadOnly;
	}

	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task SelectContractAsync()
	{
	}

	/// <summary>
	/// Opens an editor for a new contract in the current company. No callback is passed, so nothing
	/// on this document changes when it closes.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task CreateContractAsync()
	{
		BContractToEdit data = new()
		{
			CompanyId = _accountStore.CurrentCompany?.Id ?? 0
		};

		ContractEditViewModel viewModel = ActivatorUtilities.CreateInstance<ContractEditViewModel>(App.CurrentApp.Services, data);
		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.ContractEditView, BContractToEdit>(viewModel);
	}
	/// <summary>
	/// Same rule as CanEditEntity, applied to ContractId.
	/// </summary>
	private bool CanEditContract()
	{
		int? contractId = ItemToEdit?.ContractId;
		int num = 0;
		return ((contractId.GetValueOrDefault() > num) & contractId.HasValue) && !IsReadOnly;
	}

	[RelayCommand(CanExecute = nameof(CanEditContract))]
	private async Task EditContractAsync()
	{
		if (ItemToEdit?.ContractId == null)
		{
			return;
		}
		ContractEditViewModel viewModel = ActivatorUtilities.CreateInstance<ContractEditViewModel>(App.CurrentApp.Services, new BContractToEdit { Id = ItemToEdit.ContractId });

		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.ContractEditView, BContractToEdit>(viewModel, null, false, async () => await RefreshContractAsync(), null);
	}
	private bool CanRefreshContract()
	{
		int? contractId = ItemToEdit?.ContractId;
		int num = 0;
		return ((contractId.GetValueOrDefault() > num) & contractId.HasValue) && !IsReadOnly;
	}

	/// <summary>
	/// The fetched contract only serves as a success check. The displayed contract comes from
	/// LoadSelectedEntityAsync searching again by ContractId.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanRefreshContract))]
	private async Task RefreshContractAsync()
	{
		if (ItemToEdit?.ContractId != null)
		{
			IsBusy = true;
			try
			{
				ApiResult<BContractToEdit> result = await _service.Contract_GetForEditAsync(ItemToEdit.ContractId.Value);
				if (result?.IsSuccess == true && result.Data != null)
				{
					await LoadSelectedEntityAsync(ItemToEdit);
					UpdateSelectedEntityName();
				}
			}
			finally
			{
				IsBusy = false;
			}
		}
	}

	private bool CanClearContract()
	{
		int? contractId = ItemToEdit?.ContractId;
		int num = 0;
		return ((contractId.GetValueOrDefault() > num) & contractId.HasValue) && !IsReadOnly;
	}

	/// <summary>
	/// Clears the reference text together with the id and the selected object. The ContractId
	/// change then re-queries the contract commands through OnItemToEditPropertyChanged.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanClearContract))]
	private void ClearContract()
	{
		if (ItemToEdit != null)
		{
			ItemToEdit.SelectedContract = null;
			ItemToEdit.ContractId = null;
			ItemToEdit.ReferenceContrat = null;
		}
	}

	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task SelectDealAsync()
	{
	}

	/// <summary>
	/// Opens an editor for a new deal in the current company, with no callback onto this document.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanModify))]
	private async Task CreateDealAsync()
	{
		BDealToEdit data = new()
		{
			CompanyId = _accountStore.CurrentCompany?.Id ?? 0
		};

		DealEditViewModel viewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, data);
		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.DealEditView, BDealToEdit>(viewModel);
	}
	private bool CanEditDeal()
	{
		int? dealId = ItemToEdit?.DealId;
		int num = 0;
		return ((dealId.GetValueOrDefault() > num) & dealId.HasValue) && !IsReadOnly;
	}

	[RelayCommand(CanExecute = nameof(CanEditDeal))]
	private async Task EditDealAsync()
	{
		if (ItemToEdit?.DealId == null)
		{
			return;
		}
		DealEditViewModel viewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, new BDealToEdit { Id = ItemToEdit.DealId });

		UI.OpenWindow<AlteRo.ERP.UI.Desktop.Views.DealEditView, BDealToEdit>(viewModel, null, false, async () => await RefreshDealAsync(), null);
	}
	private bool CanRefreshDeal()
	{
		int? dealId = ItemToEdit?.DealId;
		int num = 0;
		return ((dealId.GetValueOrDefault() > num) & dealId.HasValue) && !IsReadOnly;
	}

	/// <summary>
	/// As with contracts, the fetched deal only confirms success before the selected objects are
	/// re-resolved.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanRefreshDeal))]
	private async Task RefreshDealAsync()
	{
		if (ItemToEdit?.DealId != null)
		{
			IsBusy = true;
			try
			{
				ApiResult<BDealToEdit> result = await _service.Deal_GetForEditAsync(ItemToEdit.DealId.Value);
				if (result?.IsSuccess == true && result.Data != null)
				{
					await LoadSelectedEntityAsync(ItemToEdit);
					UpdateSelectedEntityName();
				}
			}
			finally
			{
				IsBusy = false;
			}
		}
	}

	private bool CanClearDeal()
	{
		int? dealId = ItemToEdit?.DealId;
		int num = 0;
		return ((dealId.GetValueOrDefault() > num) & dealId.HasValue) && !IsReadOnly;
	}

	/// <summary>
	/// Also clears ReferenceProjet. The DealId change then re-queries the deal commands.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanClearDeal))]
	private void ClearDeal()
	{
		if (ItemToEdit != null)
		{
			ItemToEdit.SelectedDeal = null;
			ItemToEdit.DealId = null;
			ItemToEdit.ReferenceProjet = null;
		}
	}

	/// <summary>
	/// Has no CanExecute, so it stays available on read-only documents. Sends the current unsaved
	/// collections to the service and opens the returned PDF, named after the document number or
	/// "Facture" when there is none.
	/// </summary>
	[RelayCommand]
	private async Task PrintPreviewAsync()
	{
		if (base.ItemToEdit == null)
		{
			return;
		}
		base.IsBusy = true;
		try
		{
			base.ItemToEdit.Lignes = Lignes.ToList();
			base.ItemToEdit.TableTva = TableTva.ToList();
			base.ItemToEdit.Attachments = Attachments.ToList();
			var response = await _service.Facture_PrintPreviewAsync(base.ItemToEdit);
			if (response?.Data?.ReportData != null)
			{
				_service.OpenByteArrayAsPdf((base.ItemToEdit.NumeroDocument ?? "Facture") + "_Preview.pdf", response.Data.ReportData);
			}
		}
		finally
		{
			base.IsBusy = false;
		}
	}

	private bool CanGenerate()
	{
		return ItemToEdit != null && !IsReadOnly;
	}

	/// <summary>
	/// Asks for confirmation, saves, then generates; nothing is generated if the save returns null.
	/// On success, the document takes the returned Id and final number and other views are
	/// notified. A credit note then opens its PDF, while an invoice opens a prepared email only
	/// when openEmail is true.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanGenerate))]
	private async Task GenerateAsync(bool openEmail = false)
	{
		if (ItemToEdit == null)
		{
			return;
		}
		// Type 3 is read as a credit note, as in Title.
		bool isAvoir = ItemToEdit.DocumentType == 3;
		string docLabel = (isAvoir ? "l'avoir définitif" : "la facture définitive");

		if (!await UI.ConfirmAsync<AlteRo.ERP.UI.Desktop.Views.ValidationDialogView>($"Générer {docLabel} ?\nCela attribuera un numéro final et verrouillera le document.", delegate (DesktopValidationViewModelBase<object> vm)
		{
			vm.IconValidationKey = "ProgressQuestion";
			vm.LabelForValidation = "Générer !";
		}))
		{
			return;
		}
		IsBusy = true;
		try
		{
			if (await SaveCoreAsync() != null)
			{
				ApiResult<FactureGenerateResponse> result = await _service.Facture_GenerateAsync(ItemToEdit);
				if (result?.IsSuccess == true && result.Data != null)
				{
					string successMsg = (isAvoir ? "Avoir généré avec succès !" : "Facture générée avec succès !");
					NotifySuccess(successMsg);
					ItemToEdit.Id = result.Data.SavedItemId;
					ItemToEdit.NumeroDocument = result.Data.NewFactureNumber;
					WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>(ItemToEdit));
					if (isAvoir)
					{
						if (result.Data.OriginalReportData != null)
						{
							_service.OpenByteArrayAsPdf((ItemToEdit.NumeroDocument ?? "Avoir") + ".pdf", result.Data.OriginalReportData);
						}
					}
					else if (openEmail)
					{
						await PrepareInvoiceEmailAsync(result.Data);
					}
					// The reload picks up the server-side state after generation, including the
					// status that sets IsReadOnly.
					await LoadEntityCommand.ExecuteAsync(null);
				}
			}
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Builds a mail draft whose subject and body come from the company report settings, with
	/// fallbacks, and with [NUM_DOC] replaced by the document number. The recipient is looked up as
	/// the first entity contact with a non-empty email, or null. The PDF is written to the temp
	/// folder under the document number. Nothing happens when the settings call returns no data.
	/// </summary>
	private async Task PrepareInvoiceEmailAsync(FactureGenerateResponse data)
	{
		if (ItemToEdit == null || data.OriginalReportData == null)
		{
			return;
		}
		var settingsResult = await _service.CompanyReport_GetForEditAsync(ItemToEdit.CompanyId, 2);
		if (settingsResult?.Data != null)
		{
			var settings = settingsResult.Data;
			string subject = (settings.EmailSubject ?? "Votre facture [NUM_DOC]").Replace("[NUM_DOC]", ItemToEdit.NumeroDocument ?? "");
			string body = (settings.EmailBody ?? "Bonjour,\n\nVeuillez trouver ci-joint votre facture [NUM_DOC].\n\nCordialement,").Replace("[NUM_DOC]", ItemToEdit.NumeroDocument ?? "");
			string? recipient = string.Empty;
			if (string.IsNullOrEmpty(recipient))
			{
				var entityResult = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId ?? 0);
				recipient = entityResult?.Data?.Contacts?.FirstOrDefault((BContactToEdit c) => !string.IsNullOrEmpty(c.Email))?.Email;
			}
			string tempPdfPath = Path.Combine(Path.GetTempPath(), ItemToEdit.NumeroDocument + ".pdf");
			await File.WriteAllBytesAsync(tempPdfPath, data.OriginalReportData);
			try
			{
				// Errors while opening the mail client are shown as an error notification.
				MailHelper.OpenCleanEml(recipient, subject, body, new List<string> { tempPdfPath });
			}
			catch (Exception ex)
			{
				NotifyError("Erreur lors de l'ouverture du client mail : " + ex.Message);
			}
		}
	}

	private bool CanAddLigne()
	{
		return ItemToEdit != null && !IsReadOnly;
	}

	/// <summary>
	/// After an article is picked, builds a line with quantity 1, the article's unit or "U", its
	/// sale price or 0, and TauxTva 0.2. The line goes just below the selected line, or at the end,
	/// and becomes the selection. The insertion triggers OnLignesCollectionChanged, which replaces
	/// the provisional NumeroLigne.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanAddLigne))]
	private async Task AddLigneAsync()
	{
		int defaultQuantite = 1;
		ArticleSelectViewModel viewModel = ActivatorUtilities.CreateInstance<ArticleSelectViewModel>(App.CurrentApp.Services);

		var result = await UI.ShowDialogAsync<AlteRo.ERP.UI.Desktop.Views.ArticleSelectView, AlteRo.ERP.Shared.Model.ArticleToList>(viewModel);
		if (result != null)
		{
			BFactureLigneToEdit ligne = new()
			{
				ArticleId = result.Id,
				FactureId = ItemToEdit?.Id,
				NumeroLigne = Lignes.Count + 1,
				LineIndex = Lignes.Count + 1,
				DescomClear = result.Caption,
				Quantite = defaultQuantite,
				Unite = (result.UnitId ?? "U"),
				PrixUnitaireHT = result.SalePriceHt.GetValueOrDefault(),
				TauxTva = 0.2m
			};
			ligne.PropertyChanged += OnLignePropertyChanged;
			if (SelectedLigne != null)
			{
				int index = Lignes.IndexOf(SelectedLigne);
				Lignes.Insert(index + 1, ligne);
			}
			else
			{
				Lignes.Add(ligne);
			}
			SelectedLigne = ligne;
		}
	}

	private bool CanDeleteLigne()
	{
		return SelectedLigne != null && !IsReadOnly;
	}

	/// <summary>
	/// The handler is detached here, and again by OnLignesCollectionChanged from OldItems. Removing
	/// a handler that is no longer attached does nothing.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanDeleteLigne))]
	private void DeleteLigne()
	{
		if (SelectedLigne != null)
		{
			SelectedLigne.PropertyChanged -= OnLignePropertyChanged;
			Lignes.Remove(SelectedLigne);
		}
	}

	/// <summary>
	/// Renumbers by position. RefreshLevelsTexts, run next through RecalculateTotals, writes the
	/// same numbers again.
	/// </summary>
	private void ReorderLignes()
	{
		for (int i = 0; i < Lignes.Count; i++)
		{
			Lignes[i].NumeroLigne = i + 1;
			Lignes[i].LineIndex = i + 1;
		}
	}

	/// <summary>
	/// A title line has no quantity, price or VAT rate, so RecalculateTotals leaves it out. It
	/// takes the selected line's level, or 0, and is inserted below that line.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanAddLigne))]
	private void AddTitleLine()
	{
		BFactureLigneToEdit ligne = new()
		{
			FactureId = ItemToEdit?.Id,
			NumeroLigne = Lignes.Count + 1,
			LineIndex = Lignes.Count + 1,
			DescomClear = "Nouveau Titre de Section",
			Descom = "Nouveau Titre de Section",
			Quantite = null,
			PrixUnitaireHT = null,
			Unite = "",
			TauxTva = null,
			LineLevel = SelectedLigne?.LineLevel ?? 0,
			IsTitle = true
		};

		ligne.PropertyChanged += OnLignePropertyChanged;
		if (SelectedLigne != null)
		{
			int index = Lignes.IndexOf(SelectedLigne);
			Lignes.Insert(index + 1, ligne);
		}
		else
		{
			Lignes.Add(ligne);
		}
		SelectedLigne = ligne;
	}

	private bool CanTransformToTitleLine()
	{
		return SelectedLigne != null && !IsReadOnly;
	}

	/// <summary>
	/// Clears every pricing field and marks the line as a title, so totals exclude it from then on.
	/// Its descriptions are kept.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanTransformToTitleLine))]
	private void TransformToTitleLine()
	{
		if (SelectedLigne != null)
		{
			SelectedLigne.Quantite = null;
			SelectedLigne.PrixUnitaireHT = null;
			SelectedLigne.Unite = "";
			SelectedLigne.TauxTva = null;
			SelectedLigne.TauxRemise = null;
			SelectedLigne.RemiseMontant = null;
			SelectedLigne.IsTitle = true;
			RecalculateTotals();
		}
	}

	/// <summary>
	/// Promotion stops at level 0 and demotion at level 5, both within the 0–9 range that
	/// RefreshLevelsTexts clamps to.
	/// </summary>
	private bool CanPromoteLine()
	{
		return SelectedLigne != null && !IsReadOnly && SelectedLigne.LineLevel > 0;
	}

	/// <summary>
	/// The recalculation renumbers the outline labels. The hierarchy commands are re-queried
	/// because the level bounds may have changed.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanPromoteLine))]
	private void PromoteLine()
	{
		if (SelectedLigne != null && SelectedLigne.LineLevel > 0)
		{
			SelectedLigne.LineLevel--;
			RecalculateTotals();
			NotifyHierarchyCommandsState();
		}
	}

	private bool CanDemoteLine()
	{
		return SelectedLigne != null && !IsReadOnly && SelectedLigne.LineLevel < 5;
	}

	[RelayCommand(CanExecute = nameof(CanDemoteLine))]
	private void DemoteLine()
	{
		if (SelectedLigne != null && SelectedLigne.LineLevel < 5)
		{
			SelectedLigne.LineLevel++;
			RecalculateTotals();
			NotifyHierarchyCommandsState();
		}
	}

	private bool CanToggleSubTotal()
	{
		return SelectedLigne != null && !IsReadOnly;
	}

	/// <summary>
	/// Flips HasSubTotal, then recalculates.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanToggleSubTotal))]
	private void ToggleSubTotal()
	{
		if (SelectedLigne != null)
		{
			SelectedLigne.HasSubTotal = !SelectedLigne.HasSubTotal;
			RecalculateTotals();
		}
	}

	private void NotifyHierarchyCommandsState()
	{
		PromoteLineCommand.NotifyCanExecuteChanged();
		DemoteLineCommand.NotifyCanExecuteChanged();
		TransformToTitleLineCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Up and top share this predicate (not the first line); down and bottom share CanMoveLineDown
	/// (not the last line).
	/// </summary>
	private bool CanMoveLineUp()
	{
		return SelectedLigne != null && !IsReadOnly && Lignes.IndexOf(SelectedLigne) > 0;
	}

	private bool CanMoveLineDown()
	{
		return SelectedLigne != null && !IsReadOnly && Lignes.IndexOf(SelectedLigne) < Lignes.Count - 1;
	}

	/// <summary>
	/// Move raises CollectionChanged, so labels and totals follow. Through autoLevelTexts, a label
	/// computed earlier for the moved line is still recognised as automatic and renumbered.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanMoveLineUp))]
	private void MoveLineUp()
	{
		if (SelectedLigne != null)
		{
			int i = Lignes.IndexOf(SelectedLigne);
			if (i > 0)
			{
				Lignes.Move(i, i - 1);
				NotifyMoveCommandsState();
			}
		}
	}

	[RelayCommand(CanExecute = nameof(CanMoveLineDown))]
	private void MoveLineDown()
	{
		if (SelectedLigne != null)
		{
			int i = Lignes.IndexOf(SelectedLigne);
			if (i < Lignes.Count - 1)
			{
				Lignes.Move(i, i + 1);
				NotifyMoveCommandsState();
			}
		}
	}

	[RelayCommand(CanExecute = nameof(CanMoveLineUp))]
	private void MoveLineToTop()
	{
		if (SelectedLigne != null)
		{
			int i = Lignes.IndexOf(SelectedLigne);
			if (i > 0)
			{
				Lignes.Move(i, 0);
				NotifyMoveCommandsState();
			}
		}
	}

	[RelayCommand(CanExecute = nameof(CanMoveLineDown))]
	private void MoveLineToBottom()
	{
		if (SelectedLigne != null)
		{
			int i = Lignes.IndexOf(SelectedLigne);
			if (i < Lignes.Count - 1)
			{
				Lignes.Move(i, Lignes.Count - 1);
				NotifyMoveCommandsState();
			}
		}
	}

	private void NotifyMoveCommandsState()
	{
		MoveLineUpCommand.NotifyCanExecuteChanged();
		MoveLineDownCommand.NotifyCanExecuteChanged();
		MoveLineToTopCommand.NotifyCanExecuteChanged();
		MoveLineToBottomCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Downloading needs only a selection, so it stays available on read-only documents.
	/// </summary>
	private bool CanDownloadFile()
	{
		return SelectedAttachment != null;
	}

	/// <summary>
	/// Falls back to an empty name and a ".pdf" extension. Any exception becomes an error
	/// notification, and IsBusy is reset in finally.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanDownloadFile))]
	private async Task DownloadFileAsync()
	{
		if (SelectedAttachment == null)
		{
			return;
		}
		base.IsBusy = true;
		try
		{
			await _service.DownloadAndOpenFileAsync(SelectedAttachment.AppFileId, SelectedAttachment.Name ?? string.Empty, SelectedAttachment.Extension ?? ".pdf");
		}
		catch (Exception ex)
		{
			NotifyError("Erreur lors du téléchargement : " + ex.Message);
		}
		finally
		{
			base.IsBusy = false;
		}
	}

	/// <summary>
	/// Requires a saved document (positive Id), a selected attachment and an editable document.
	/// </summary>
	private bool CanUnlinkFile()
	{
		int? id = base.ItemToEdit?.Id;
		if (id.HasValue && id > 0 && SelectedAttachment != null)
		{
			return !IsReadOnly;
		}
		return false;
	}

	/// <summary>
	/// The attachment leaves the list only after the server confirms the unlink; a failed call
	/// leaves it shown.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanUnlinkFile))]
	private async Task UnlinkFileAsync()
	{
		if (SelectedAttachment != null && base.ItemToEdit?.Id > 0)
		{
			ApiResult<bool> apiResult = await _service.Facture_UnlinkFileAsync(base.ItemToEdit.Id!.Value, SelectedAttachment.AppFileId);
			if (apiResult?.IsSuccess == true)
			{
				Attachments.Remove(SelectedAttachment);
			}
		}
	}
}
