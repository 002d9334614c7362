/*
 * Backs a WPF form for editing a quote (devis). The quote comes from an archived document, from
 * its saved record, or is a new one with default dates and seller, and the view model prepares it
 * for duplication or restoration. Lines and attachments are mirrored into observable collections,
 * and changes to lines recalculate the totals and the line numbers. Changes to the contractant,
 * billing or delivery party clear the dependent fields or start an address selection. The
 * _isLoading and _isSelectingAddress flags stop those reactions while the code itself assigns the
 * parties. SetDuplicateMode only takes effect if it is called before loading.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
	internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
	{
		#region Constructors

		public DevisEditViewModel(IAppLogger appLogger, IDesktopUIService uiService, IERPService service, ERPAccountStore accountStore, BDevisToEdit instance)
			: base(appLogger, uiService, service, accountStore, instance)
		{
		}

		#endregion Constructors

		#region Observables properties

		[ObservableProperty]
		private IAsyncSuggestionProvider customersProvider;

		[ObservableProperty]
		private IAsyncSuggestionProvider itemsProvider;

		[ObservableProperty]
		private IAsyncSuggestionProvider dealsProvider;

		[ObservableProperty]
		private IEnumerable<AppUserToList> sellers;

		[ObservableProperty]
		private string selectedEntityContractantName;

		[ObservableProperty]
		private string selectedEntityFactureName;

		[ObservableProperty]
		private string selectedEntityLivraisonName;

		/// <summary>
		/// Changing IsReadOnly also makes GenerateCommand re-check whether it can run.
		/// </summary>
		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
		private bool isReadOnly;

		/// <summary>
		/// Read only by LoadEntityCoreAsync, so SetDuplicateMode must run before loading to have
		/// any effect.
		/// </summary>
		private bool _isDuplicate;
		/// <summary>
		/// True throughout LoadEntityCoreAsync, including while LoadSelectedEntityAsync assigns the
		/// parties. Without it, those assignments would be taken as user choices that start address
		/// selection.
		/// </summary>
		private bool _isLoading;

		[ObservableProperty]
		private BDevisLigneToEdit selectedLigne;

		[ObservableProperty]
		private AppFileInfoToList selectedAttachment;

		/// <summary>
		/// While true, OnItemToEditPropertyChanged stops before its party-selection branches.
		/// </summary>
		private bool _isSelectingAddress;

		#endregion Observables properties

		#region Properties

		/// <summary>
		/// A new quote has a null Id, so the lifted comparison null &gt; 0 is false and the title
		/// is "Nouveau devis".
		/// </summary>
		public override string Title => ItemToEdit?.Id > 0 ? $"Devis : {ItemToEdit?.NumeroDevis}" : "Nouveau devis";
		public override string IconKey => "Pencil";
		public override string Subtitle => ItemToEdit?.Id > 0 ? $"Client : {SelectedEntityContractantName} — {ItemToEdit.Statut.StatutDevis_GetLabel()}" : "Saisir les informations du nouveau devis";
		/// <summary>
		/// Built once per instance; each status value is cast to short so the list binds to the
		/// quote's short status.
		/// </summary>
		public List<Tuple<short, string>> StatutsDevis { get; } = StatutDevis_GetAll().Select(t => new Tuple<short, string>((short)t.Item1, t.Item2)).ToList();
		public List<Tuple<int, string>> ModesReglement { get; } = PaymentMethod_GetAll().Select(t => new Tuple<int, string>((int)t.Item1, t.Item2)).ToList();

		/// <summary>
		/// Holds the same line objects as the loaded quote's Lignes, so edits made through the grid
		/// change the quote itself.
		/// </summary>
		public ObservableCollection<BDevisLigneToEdit> Lignes { get; } = new ObservableCollection<BDevisLigneToEdit>();

		/// <summary>
		/// The label each line was last given automatically, so a line still showing it is
		/// renumbered after a move, not kept as typed.
		/// </summary>
		private readonly System.Runtime.CompilerServices.ConditionalWeakTable<BDevisLigneToEdit, string> autoLevelTexts = new();
		public ObservableCollection<BDevisTvaRecapToEdit> TableTva { get; } = new ObservableCollection<BDevisTvaRecapToEdit>();
		public ObservableCollection<AppFileInfoToList> Attachments { get; } = new ObservableCollection<AppFileInfoToList>();

		#endregion Properties

		#region Public methods

		/// <summary>
		/// Only matters for a quote loaded by Id without a SourceSaleDocumentId; an archive restore
		/// takes the other branch.
		/// </summary>
		public void SetDuplicateMode()
		{
			_isDuplicate = true;
		}

		#endregion Public methods

		#region Initialization

		protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnItemToEditPropertyChanged(e);

			// Title and Subtitle are computed properties, so they must be re-announced when the
			// values they read change.
			if (e.PropertyName is nameof(BDevisToEdit.NumeroDevis) or nameof(BDevisToEdit.EntityId_Contractant) or nameof(BDevisToEdit.Statut))
			{
				OnPropertyChanged(nameof(Title));
				OnPropertyChanged(nameof(Subtitle));
			}

			if (e.PropertyName == nameof(BDevisToEdit.EntityId_Contractant))
			{
				UpdateSelectedEntityName();
			}

			// The checks above still run during loading so that the title and client name stay
			// current. Only the cascading reactions below are suppressed.
			if (_isLoading || _isSelectingAddress || ItemToEdit == null)
				return;

			if (e.PropertyName == nameof(BDevisToEdit.SelectedEntity_Contractant))
			{
				// Removing the contractant also clears the billing and delivery parties, so a
				// quote never keeps parties chosen for a previous client.
				if (ItemToEdit.SelectedEntity_Contractant == null)
				{
					ItemToEdit.EntityId_Contractant = null;
					ItemToEdit.AddressId_Contractant = null;
					ItemToEdit.EntityEntete_Contractant = null;
					ItemToEdit.EntityId_Facture = null;
					ItemToEdit.SelectedEntity_Facture = null;
					ItemToEdit.AddressId_Facture = null;
					ItemToEdit.EntityEntete_Facture = null;
					ItemToEdit.EntityId_Livraison = null;
					ItemToEdit.SelectedEntity_Livraison = null;
					ItemToEdit.AddressId_Livraison = null;
					ItemToEdit.EntityEntete_Livraison = null;
				}
				else
				{
					// The task is discarded so the property-change handler returns without waiting
					// for the address selection.
					_ = SelectAddressForEntityAsync(BDevisToEdit.EntityInfoType.Contractant, ItemToEdit.SelectedEntity_Contractant);
				}
			}
			else if (e.PropertyName == nameof(BDevisToEdit.SelectedEntity_Facture))
			{
				if (ItemToEdit.SelectedEntity_Facture == null)
				{
					ItemToEdit.EntityId_Facture = null;
					ItemToEdit.AddressId_Facture = null;
					ItemToEdit.EntityEntete_Facture = null;
				}
				else
				{
					_ = SelectAddressForEntityAsync(BDevisToEdit.EntityInfoType.Facture, ItemToEdit.SelectedEntity_Facture);
				}
			}
			else if (e.PropertyName == nameof(BDevisToEdit.SelectedEntity_Livraison))
			{
				if (ItemToEdit.SelectedEntity_Livraison == null)
				{
					ItemToEdit.EntityId_Livraison = null;
					ItemToEdit.AddressId_Livraison = null;
					ItemToEdit.EntityEntete_Livraison = null;
				}
				else
				{
					_ = SelectAddressForEntityAsync(BDevisToEdit.EntityInfoType.Livraison, ItemToEdit.SelectedEntity_Livraison);
				}
			}
		}

		/// <summary>
		/// Providers are created before base initialisation so that bound AutoComplete controls
		/// have them. Sellers are loaded before the quote, so the seller list exists when
		/// SellerUserId is shown.
		/// </summary>
		protected override async Task InitializeAsync()
		{
			InitializeProviders();
			await base.InitializeAsync();
			await LoadSellersAsync();
			await LoadEntityAsync();
		}

		private async Task LoadSellersAsync()
		{
			UserSearchRequest request = new()
			{
				CompanyId = _accountStore.CurrentCompanyId,
				SortMember = nameof(AppUserToList.LastName),
				IsAscending = true
			};
			ApiResult<UserSearchResponse> result = await _service.Users_Search(request);
			// On failure Sellers keeps its previous value, which is null on the first load.
			if (result.IsSuccess && result.Data != null)
			{
				Sellers = result.Data.Items;
			}
		}

		private void InitializeProviders()
		{
			CustomersProvider = new AsyncSuggestionProvider(SearchEntityAsync);
			ItemsProvider = new AsyncSuggestionProvider(SearchArticleAsync);
			DealsProvider = new AsyncSuggestionProvider(SearchDealAsync);
		}

		/// <summary>
		/// Permet au contrôle AutoComplete de rechercher dynamiquement les entités (clients
		/// uniquement, au plus 20 par saisie).
		/// </summary>
		private async Task<IEnumerable> SearchEntityAsync(string filter)
		{
			// CompanyId falls back to 0 when there is no quote. Only customers are searched, and
			// at most 20 results are returned per keystroke.
			var response = await _service.Entity_SearchAsync(new EntitySearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, EbpTypeId = EntityType.Customer, SearchTerm = filter, PageSize = 20 });
			return response?.Data?.Items ?? Enumerable.Empty<EntityToList>();
		}

		/// <summary>
		/// Permet au contrôle AutoComplete de rechercher dynamiquement les articles.
		/// </summary>
		private async Task<IEnumerable> SearchArticleAsync(string filter)
		{
			var response = await _service.Article_SearchAsync(new ArticleSearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, SearchTerm = filter, PageSize = 20 });
			return response?.Data?.Items ?? Enumerable.Empty<ArticleToList>();
		}

		/// <summary>
		/// Permet de rechercher dynamiquement les affaires (deals) filtrées par l'entreprise du devis.
		/// </summary>
		private async Task<IEnumerable> SearchDealAsync(string filter)
		{
			var response = await _service.Deal_SearchAsync(new DealSearchRequest() { CompanyId = ItemToEdit?.CompanyId ?? 0, SearchTerm = filter, PageSize = 20 });
			return response?.Data?.Items ?? Enumerable.Empty<DealToList>();
		}

		protected override async Task<BDevisToEdit?> LoadEntityCoreAsync()
		{
			_isLoading = true;
			try
			{
				// An archive source takes precedence over an Id when both are present.
				if (ItemToEdit?.Id != null || ItemToEdit?.SourceSaleDocumentId != null)
				{
					ApiResult<BDevisToEdit>? apir = null;

					// RESTAURATION : Si on clique sur une ligne d'historique (un ancien devis)
					if (ItemToEdit.SourceSaleDocumentId.HasValue)
					{
						apir = await _service.Devis_GetFromArchiveAsync(ItemToEdit.SourceSaleDocumentId.Value);
					}
					// SÉCURITÉ : Si c'est un devis brouillon déjà sauvegardé en base
					else if (ItemToEdit.Id.HasValue)
					{
						apir = await _service.Devis_GetForEditAsync(ItemToEdit.Id.Value);
					}

					// If the call fails or returns no data, execution falls through to the default
					// path below, which reuses the current ItemToEdit.
					if (apir != null && HandleApiResult(apir) && apir.Data != null)
					{
						var data = apir.Data;

						// 1. Recalcul des totaux
						data.RefreshCalculs();

						// 2. GESTION DU CLONAGE OU DU MODE DUPLICATION
						if (ItemToEdit.SourceSaleDocumentId != null)
						{
							// A restored quote keeps its number, status and dates but has no Id.
							// Its lines lose their Ids too, so saving creates new rows while
							// SourceSaleDocumentId still links back to the archive.
							data.Id = null;
							data.SourceSaleDocumentId = ItemToEdit.SourceSaleDocumentId;
							foreach (var ligne in data.Lignes) ligne.Id = null;
						}
						// Sinon : en mode duplication,
						// nous remettons à zéro les champs critiques
						else if (_isDuplicate)
						{
							data.Id = null;
							data.NumeroDevis = null;
							// A duplicate restarts as a draft without a number, so it is editable
							// and will be numbered again.
							data.Statut = StatutDevis.Brouillon;
							data.DateDevis = DateTime.Today;
							// A duplicate gets 30 days of validity, while a new quote gets one
							// calendar month, so the two can differ by a few days.
							data.DateValidite = DateTime.Today.AddDays(30);
							foreach (var ligne in data.Lignes) ligne.Id = null;
						}

						// 3. Synchronisation des collections internes
						RefreshSubLists(data);

						// 4. Initialisations auxiliaires
						await LoadSelectedEntityAsync(data);
						// Only drafts are editable. This is set only on this path, so a new quote
						// keeps the default false.
						IsReadOnly = (data.Statut != StatutDevis.Brouillon);

						return data;
					}
				}

				// Used for new quotes and after a failed load. Only unset fields are filled, so
				// values already present on ItemToEdit are kept.
				var local = ItemToEdit ?? new BDevisToEdit();
				// default(DateTime) is treated as "no date entered".
				if (local.DateDevis == default) local.DateDevis = DateTime.Today;
				if (!local.DateValidite.HasValue) local.DateValidite = DateTime.Today.AddMonths(1);

				// Auto-assignation du commercial si vierge
				if (!local.SellerUserId.HasValue)
				{
					local.SellerUserId = _accountStore.CurrentUser?.Id;
				}
				RefreshSubLists(local);
				return local;
			}
			finally
			{
				_isLoading = false;
			}
		}

		/// <summary>
		/// Each set id triggers one search that filters on that single id, and the calls run one
		/// after another. If nothing is found, FirstOrDefault leaves the selection null while the
		/// id itself is kept.
		/// </summary>
		private async Task LoadSelectedEntityAsync(BDevisToEdit data)
		{
			if (data.EntityId_Contractant.HasValue)
			{
				var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
				{
					CompanyId = data.CompanyId,
					EntityIdsToSearch = [data.EntityId_Contractant.Value]
				});
				data.SelectedEntity_Contractant = searchResult?.Data?.Items?.FirstOrDefault();
			}

			if (data.EntityId_Facture.HasValue)
			{
				var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
				{
					CompanyId = data.CompanyId,
					EntityIdsToSearch = [data.EntityId_Facture.Value]
				});
				data.SelectedEntity_Facture = searchResult?.Data?.Items?.FirstOrDefault();
			}

			if (data.EntityId_Livraison.HasValue)
			{
				var searchResult = await _service.Entity_SearchAsync(new EntitySearchRequest
				{
					CompanyId = data.CompanyId,
					EntityIdsToSearch = [data.EntityId_Livraison.Value]
				});
				data.SelectedEntity_Livraison = searchResult?.Data?.Items?.FirstOrDefault();
			}

			if (data.DealId.HasValue)
			{
				var searchResult = await _service.Deal_SearchAsync(new DealSearchRequest
				{
					CompanyId = data.CompanyId,
					DealIdsToSearch = [data.DealId.Value]
				});
				data.SelectedDeal = searchResult?.Data?.Items?.FirstOrDefault();
			}
		}

		private void RefreshSubLists(BDevisToEdit devis)
		{
			// A reload first detaches the previous lines and the collection handler.
			Lignes.CollectionChanged -= OnLignesCollectionChanged;
			// Clear raises a Reset event that carries no OldItems, so OnLignesCollectionChanged
			// could not detach these handlers. They are removed by hand instead.
			foreach (var ancienne in Lignes)
			{
				ancienne.PropertyChanged -= OnLignePropertyChanged;
			}
			Lignes.Clear();
			foreach (var ligne in devis.Lignes)
			{
				Lignes.Add(ligne);
				ligne.PropertyChanged += OnLignePropertyChanged;
			}
			Attachments.Clear();
			foreach (var file in devis.Attachments)
			{
				Attachments.Add(file);
			}
			// The handler is attached after the initial lines are added, so loading does not
			// renumber or recalculate once per line, and detached above, so a reload keeps one.
			Lignes.CollectionChanged += OnLignesCollectionChanged;
		}

		/// <summary>
		/// Totals and the client name are computed once the loaded quote is ItemToEdit.
		/// </summary>
		protected override Task OnDataLoadedAsync(BDevisToEdit data)
		{
			RecalculateTotals();
			UpdateSelectedEntityName();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Numbers positions from 1; for example, after removing the second of three lines, the
		/// remaining two get 1 and 2.
		/// </summary>
		private void ReorderIndex()
		{
			for (int i = 0; i < Lignes.Count; i++)
			{
				Lignes[i].LineIndex = i + 1;
			}
		}

		/// <summary>
		/// Runs for additions, removals and moves made after loading. On a Move, the item appears
		/// in both NewItems and OldItems, so it is attached once and detached once and keeps its
		/// single handler.
		/// </summary>
		private void OnLignesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (BDevisLigneToEdit ligne in e.NewItems)
				{
					ligne.PropertyChanged += OnLignePropertyChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (BDevisLigneToEdit ligne in e.OldItems)
				{
					ligne.PropertyChanged -= OnLignePropertyChanged;
				}
			}

			ReorderIndex();
			RecalculateTotals();
		}

		/// <summary>
		/// Only properties that affect amounts, optional status or numbering trigger a
		/// recalculation; other edits such as descriptions do not.
		/// </summary>
		private void OnLignePropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName is nameof(BDevisLigneToEdit.MontantHT)
				or nameof(BDevisLigneToEdit.TauxTva)
				or nameof(BDevisLigneToEdit.RemiseMontant)
				or nameof(BDevisLigneToEdit.LineLevelText)
				or nameof(BDevisLigneToEdit.PrixUnitaireHT)
				or nameof(BDevisLigneToEdit.Quantite)
				or nameof(BDevisLigneToEdit.IsOptional)
				or nameof(BDevisLigneToEdit.IsOptionalSelected))
			{
				RecalculateTotals();
			}
		}

		/// <summary>
		/// Levels 0, 1, 1, 0 give "1", "1.1", "1.2", "2". Each line resets the counters of all
		/// deeper levels, so a new parent restarts its children at 1. Levels outside 0–9 are
		/// clamped into that range.
		/// </summary>
		private void RefreshLevelsTexts()
		{
			if (Lignes == null) return;

			// Suivre les valeurs actuelles de chaque niveau (1 à 10)
			string[] levelValues = new string[10];
			int[] automaticCounters = new int[10];

			for (int i = 0; i < Lignes.Count; i++)
			{
				var ligne = Lignes[i];
				ligne.LineIndex = i + 1;

				int level = ligne.LineLevel;
				if (level < 0) level = 0;
				if (level >= 10) level = 9;

				// Réinitialiser tous les sous-niveaux
				for (int j = level + 1; j < 10; j++)
				{
					automaticCounters[j] = 0;
				}

				string prefix = "";
				// Construire le préfixe à partir du parent (s'il y a un parent valide)
				if (level > 0)
				{
					string parentValue = levelValues[level - 1];
					prefix = parentValue + ".";
				}

				// Calculer la valeur automatique pour ce niveau
				int autoValue = automaticCounters[level] + 1;
				string autoExpectedText = prefix + autoValue.ToString();

				// The text last computed for the line also counts as automatic, so a move renumbers it.
				if (string.IsNullOrEmpty(ligne.LineLevelText) || ligne.LineLevelText == autoExpectedText
					|| (autoLevelTexts.TryGetValue(ligne, out var lastAutoText) && ligne.LineLevelText == lastAutoText))
				{
					ligne.IsLineLevelTextOverridden = false;
				}
				else
				{
					ligne.IsLineLevelTextOverridden = true;
				}

				// A manual label does not advance the counter. For three top-level lines with the
				// second typed as "X", the result is "1", "X", "2", and a child of "X" becomes
				// "X.1".
				if (ligne.IsLineLevelTextOverridden)
				{
					// Numérotation manuelle. On respecte le texte saisi par l'utilisateur.
					// Il reste dans levelValues[level] pour les enfants dont la propriété était auto-calculée.
					levelValues[level] = ligne.LineLevelText ?? autoExpectedText;
				}
				else
				{
					// Numérotation automatique.
					// On force le texte à correspondre à autoExpectedText qui suit la hiérarchie.
					autoLevelTexts.AddOrUpdate(ligne, autoExpectedText);
					// The text is recorded before it is assigned, so the next pass still sees it
					// as automatic. LineLevelText is also in the list watched by
					// OnLignePropertyChanged, so any change notification from this assignment
					// recalculates the totals.
					ligne.LineLevelText = autoExpectedText;
					levelValues[level] = autoExpectedText;
					automaticCounters[level] = autoValue;
				}
			}
		}

		#endregion Initialization
	}
}
