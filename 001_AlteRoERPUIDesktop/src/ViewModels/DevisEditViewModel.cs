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
		/// Changing read-only mode re-evaluates whether GenerateCommand can execute.
		/// </summary>
		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
		private bool isReadOnly;

		private bool _isDuplicate;
		private bool _isLoading;

		[ObservableProperty]
		private BDevisLigneToEdit selectedLigne;

		[ObservableProperty]
		private AppFileInfoToList selectedAttachment;

		private bool _isSelectingAddress;

		#endregion Observables properties

		#region Properties

		public override string Title => ItemToEdit?.Id > 0 ? $"Devis : {ItemToEdit?.NumeroDevis}" : "Nouveau devis";
		public override string IconKey => "Pencil";
		public override string Subtitle => ItemToEdit?.Id > 0 ? $"Client : {SelectedEntityContractantName} — {StatutDevis_GetLabel(ItemToEdit.Statut)}" : "Saisir les informations du nouveau devis";
		/// <summary>
		/// The status values are narrowed to short to match the key type used by the status list.
		/// </summary>
		public List<Tuple<short, string>> StatutsDevis { get; } = StatutDevis_GetAll().Select(t => new Tuple<short, string>((short)t.Item1, t.Item2)).ToList();
		public List<Tuple<int, string>> ModesReglement { get; } = PaymentMethod_GetAll().Select(t => new Tuple<int, string>((int)t.Item1, t.Item2)).ToList();

		public ObservableCollection<BDevisLigneToEdit> Lignes { get; } = new ObservableCollection<BDevisLigneToEdit>();
		public ObservableCollection<BDevisTvaRecapToEdit> TableTva { get; } = new ObservableCollection<BDevisTvaRecapToEdit>();
		public ObservableCollection<AppFileInfoToList> Attachments { get; } = new ObservableCollection<AppFileInfoToList>();

		#endregion Properties

		#region Public methods

		public void SetDuplicateMode()
		{
			// This only sets the flag. The constructor does not read it.
			_isDuplicate = true;
		}

		#endregion Public methods

		#region Initialization

		protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnItemToEditPropertyChanged(e);

			if (e.PropertyName is nameof(BDevisToEdit.NumeroDevis) or nameof(BDevisToEdit.EntityId_Contractant) or nameof(BDevisToEdit.Statut))
			{
				OnPropertyChanged(nameof(Title));
				OnPropertyChanged(nameof(Subtitle));
			}

			if (e.PropertyName == nameof(BDevisToEdit.EntityId_Contractant))
			{
				UpdateSelectedEntityName();
			}

			// Title, Subtitle and the contractant name are refreshed before this guard, so they
			// stay current during loading and address selection. Only the cascading party logic
			// below is suppressed there.
			if (_isLoading || _isSelectingAddress || ItemToEdit == null)
				return;

			if (e.PropertyName == nameof(BDevisToEdit.SelectedEntity_Contractant))
			{
				// Clearing the client also clears the billing and delivery parties, since they are
				// not kept without a client.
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
					// The result is discarded, so the address lookup runs in the background and
					// this handler returns at once.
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

		protected override async Task InitializeAsync()
		{
			await LoadSellersAsync();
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
			// If the request fails, Sellers keeps its previous value.
			if (result.IsSuccess && result.Data != null)
			{
				Sellers = result.Data.Items;
			}
		}

		private void InitializeProviders()
		{
			// Client suggestions are limited to the current company, with at most 20 per query.
			CustomersProvider = new AsyncSuggestionProvider(async (text) =>
			{
				var response = await _service.Entities_Search_Distinct(new EntitySearchRequest()
				{
					Type = (short)EntityType.Client,
					CompanyId = _accountStore.CurrentCompanyId,
					NomEntete = text,
					MaxLines = 20
				});
				// A failed search yields no suggestions rather than an error.
				return response.IsSuccess
					? response.Data!.Items.Select(c => new EntityToList { Id = c.Id, NomEntete = c.NomEntete })
					: Enumerable.Empty<EntityToList>();
			});

			ItemsProvider = new AsyncSuggestionProvider(async (text) =>
			{
				var response = await _service.Items_Search_Distinct(new ItemSearchRequest()
				{
					NomArticle = text,
					MaxLines = 20
				});
				return response.IsSuccess
					? response.Data!.Items.Select(i => new ItemToList { Id = i.Id, NomArticle = i.NomArticle, PrixVenteHT = i.PrixVenteHT, Reference = i.Reference })
					: Enumerable.Empty<ItemToList>();
			});

			DealsProvider = new AsyncSuggestionProvider(async (text) =>
			{
				// The current contractant is read each time the user types, so the suggestions
				// follow later changes of client.
				var response = await _service.Devis_Search_Distinct(new BDevisSearchRequest()
				{
					EntityId_Contractant = ItemToEdit?.EntityId_Contractant,
					LignesText = text,
					MaxLines = 20
				});
				return response.IsSuccess
					? response.Data!.Items.Select(d => new BDevisToList { Id = d.Id, Designation = d.Designation, NumeroDevis = d.NumeroDevis, Montant_TTC = d.Montant_TTC })
					: Enumerable.Empty<BDevisToList>();
			});
		}

		protected override async Task<BDevisToEdit> LoadEntityCoreAsync()
		{
			// The parties and sub-lists are filled only when the base load returns data.
			BDevisToEdit? data = await base.LoadEntityCoreAsync();
			if (data != null)
			{
				await LoadSelectedEntityAsync(data);
				RefreshSubLists(data);
			}
			// If the base load returned null, null is passed through.
			return data!;
		}

		private async Task LoadSelectedEntityAsync(BDevisToEdit data)
		{
			var tasks = new List<Task>();

			if (data.EntityId_Contractant != null)
			{
				// The party reads run in parallel, and each one sets only its own property. A
				// failed or empty read leaves that selection null.
				tasks.Add(Task.Run(async () =>
				{
					var result = await _service.Entities_Read(data.EntityId_Contractant!.Value);
					if (result.IsSuccess && result.Data != null)
					{
						data.SelectedEntity_Contractant = new EntityToList { Id = result.Data.Id, NomEntete = result.Data.NomEntete };
					}
				}));
			}

			if (data.EntityId_Facture != null)
			{
				tasks.Add(Task.Run(async () =>
				{
					var result = await _service.Entities_Read(data.EntityId_Facture!.Value);
					if (result.IsSuccess && result.Data != null)
					{
						data.SelectedEntity_Facture = new EntityToList { Id = result.Data.Id, NomEntete = result.Data.NomEntete };
					}
				}));
			}

			if (data.EntityId_Livraison != null)
			{
				tasks.Add(Task.Run(async () =>
				{
					var result = await _service.Entities_Read(data.EntityId_Livraison!.Value);
					if (result.IsSuccess && result.Data != null)
					{
						data.SelectedEntity_Livraison = new EntityToList { Id = result.Data.Id, NomEntete = result.Data.NomEntete };
					}
				}));
			}

			if (tasks.Count > 0)
			{
				await Task.WhenAll(tasks);
			}
		}

		private void RefreshSubLists(BDevisToEdit devis)
		{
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
			// renumber or recalculate once per line.
			Lignes.CollectionChanged += OnLignesCollectionChanged;
			RecalculateTotals();
		}

		private void ReorderIndex()
		{
			for (int i = 0; i < Lignes.Count; i++)
			{
				Lignes[i].LineIndex = i + 1;
			}
		}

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
					// Removed lines are unsubscribed, so they no longer affect the totals.
					ligne.PropertyChanged -= OnLignePropertyChanged;
				}
			}

			// Any add, remove or move renumbers LineIndex from 1 in collection order, and then the
			// totals are recomputed.
			ReorderIndex();
			RecalculateTotals();
		}

		private void OnLignePropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Only these properties affect totals or the VAT summary. Any other change does not
			// trigger a recalculation.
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
		/// Builds hierarchical numbers from each line's LineLevel. Levels 0,1,1,0 give "1", "1.1",
		/// "1.2", "2". Text typed by the user that differs from the expected value is kept.
		/// </summary>
		private void RefreshLevelsTexts()
		{
			if (Lignes == null) return;

			// Suivre les valeurs actuelles de chaque niveau (1 à 10)
			string[] levelValues = new string[10];
			// One counter per level, from 0 to 9. A counter only advances for lines that are
			// numbered automatically.
			int[] automaticCounters = new int[10];

			for (int i = 0; i < Lignes.Count; i++)
			{
				var ligne = Lignes[i];
				ligne.LineIndex = i + 1;

				int level = ligne.LineLevel;
				if (level < 0) level = 0;
				// Levels are clamped to 0..9 so they always index into the two arrays.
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
					// If no line has appeared yet at level-1, this value is null and the prefix is
					// only ".".
					string parentValue = levelValues[level - 1];
					prefix = parentValue + ".";
				}

				// Calculer la valeur automatique pour ce niveau
				int autoValue = automaticCounters[level] + 1;
				string autoExpectedText = prefix + autoValue.ToString();

				if (string.IsNullOrEmpty(ligne.LineLevelText) || ligne.LineLevelText == autoExpectedText)
				{
					ligne.IsLineLevelTextOverridden = false;
				}
				else
				{
					ligne.IsLineLevelTextOverridden = true;
				}

				// An overridden line does not advance the counter. With auto "1", manual "A" and
				// then auto at the same level, the third line becomes "2", and children of "A"
				// become "A.1".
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
					ligne.LineLevelText = autoExpectedText;
					levelValues[level] = autoExpectedText;
					automaticCounters[level] = autoValue;
				}
			}
		}

		#endregion Initialization
	}
}
