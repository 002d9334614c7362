using System.ComponentModel;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

/// <summary>
/// Form that edits several quote status changes at once and saves each valid row through its own
/// API call.
/// </summary>
internal partial class DevisChangeStatutViewModel : ERPFormViewModelBase<BDevisChangementsStatutsToEdit>
{
    #region Public

    /// <inheritdoc />
    public override string Title => "Changer le statut des devis";

    /// <inheritdoc />
    public override string IconKey => "Pencil";

    #endregion Public

    #region Constructeur

    /// <summary>
    /// Constructeur du ViewModel de changement de statut des devis.
    /// </summary>
    /// <param name="appLogger">Le service de logging.</param>
    /// <param name="uiService">Le service d'affichage.</param>
    /// <param name="service">Le service d'API.</param>
    /// <param name="accountStore">Le store d'account.</param>
    /// <param name="item">L'élément à éditer / à créer.</param>
    public DevisChangeStatutViewModel(
        IAppLogger appLogger,
        IDesktopUIService uiService,
        IERPService service,
        ERPAccountStore accountStore,
        BDevisChangementsStatutsToEdit? item)
        : base(
            appLogger,
            uiService,
            service,
            accountStore,
            item)
    {
    }

    #endregion Constructeur

    #region Event

    /// <inheritdoc />
    protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
    {
        // Validity depends on every row, so any change to the edited item re-evaluates whether
        // Save is allowed.
        SaveCommand.NotifyCanExecuteChanged();
        
        base.OnItemToEditPropertyChanged(e);
    }

    #endregion Event

    #region Commandes

    /// <summary>
    /// Répond à la commande <see cref="CopyNewStatutCommand" />.
    /// </summary>
    /// <param name="devisChangementStatut">l'item source</param> 
    [RelayCommand(CanExecute = nameof(CanCopyNewStatut))]
    private void CopyNewStatut(BDevisChangementStatut devisChangementStatut)
    {
        if(ItemToEdit?.Items is not null)
        {
            // Only rows after the source row are touched. If the source is not in the list,
            // IndexOf gives -1 and the loop starts at row 0.
            for (int i = ItemToEdit.Items.IndexOf(devisChangementStatut) + 1; i < ItemToEdit.Items.Count; i++)
            {
                var devisStatutTarget = ItemToEdit.Items.ElementAtOrDefault(i);

                if (devisStatutTarget is not null)
                {
                    // A status the user already chose is never overwritten; the -1 value counts as
                    // none. A status is only copied when the target row offers it among its
                    // available statuses.
                    if(!devisStatutTarget.NewStatut.HasValue || devisStatutTarget.NewStatut == ((StatutDevis)(-1)))
                    {
                        if(devisChangementStatut.NewStatut.HasValue)
                        {
                            if(devisStatutTarget.AvailableStatuts?.Select(o=>o.Key).ToList().Contains(devisChangementStatut.NewStatut.Value) == true)
                            {
                                devisStatutTarget.NewStatut = devisChangementStatut.NewStatut;
                            }
                        }
                    }

                    // The date is copied to every following row, even those whose status was kept.
                    devisStatutTarget.NewStatutDate = devisChangementStatut.NewStatutDate;
                }
            }
            
        }
    }

    /// <summary>
    /// Indique si le statut à enregistrer peut être copié sur les statuts suivants.
    /// </summary>
    /// <param name="devisChangementStatut">L'item source.</param>
    /// <returns><c>true</c> si la copie est possible, sinon <c>false</c>.</returns>
    private bool CanCopyNewStatut(BDevisChangementStatut devisChangementStatut)
    {
        if(ItemToEdit?.Items is not null)
        {
            var index = ItemToEdit.Items.IndexOf(devisChangementStatut);

            // The last row has no following rows, so there is nothing to copy onto.
            if(index == ItemToEdit.Items.Count - 1)
            {
                return false;
            }

            // Copy is only offered while a later row has no status yet, either null or the -1
            // value used as "none".
            return ItemToEdit.Items.Where(o => ItemToEdit.Items.IndexOf(o) > index).Any(o => o.NewStatut == null || o.NewStatut == ((StatutDevis)(-1)));
        }
        
        return false;
    }

    #endregion Commandes
        
    #region Override SaveAsyncCore / EntityToSave

    /// <inheritdoc />
    protected override bool CanSave()
    {
        return ItemToEdit is not null && ItemToEdit.AllItemsValid;
    }

    /// <inheritdoc />
    protected override async Task<object?> SaveCoreAsync()
    {
        object? lastResult = null;
        bool anyFailed = false;

        if(ItemToEdit?.Items is not null)
        {
            // Rows with no status, or with the -1 "none" value, are skipped. Rows without an Id or
            // a date are skipped further down.
            foreach(var changeStatut in ItemToEdit.Items.Where(o=>o.NewStatut.HasValue && o.NewStatut.Value != ((StatutDevis)(-1))))
            {
                if(changeStatut.Id.HasValue)
                {
                    if(changeStatut.NewStatut.HasValue)
                    {
                        if(changeStatut.NewStatutDate.HasValue)
                        {
                            // Calls run one after another. A failed call is reported and does not
                            // stop the loop, but the save is then not shown as done.
                            var result = await _service.Devis_SetStatutAsync(changeStatut.Id.Value, changeStatut.NewStatut.Value, changeStatut.NewStatutDate.Value);
                            if (!HandleApiResult(result))
                                anyFailed = true;
                            // Only the data of the last call is returned to the base class.
                            // Earlier results are discarded.
                            lastResult = result.Data;
                        }
                    }
                }
            }
        }

        return anyFailed ? null : lastResult;
    }
        
    /// <inheritdoc />
    protected override async Task<BDevisChangementsStatutsToEdit?> LoadEntityCoreAsync()
    {
        // Nothing is loaded from the API; the item given to the constructor is the one edited.
        await Task.Yield();
        return null;
    }

    #endregion Override SaveAsyncCore / EntityToSave
}
