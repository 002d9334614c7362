using Accecia.Framework.Net.UI.Core.Model.Interfaces;
using Accecia.Framework.Net.UI.Core.Repositories.Interfaces;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Interfaces;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF;
using Accecia.Framework.Net.UI.WPF.Controls;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
	internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
	{
		#region "SelectEntity"

		/// <summary>
		/// Picks the client's address for one role of the quote (contracting, invoicing or
		/// delivery) and stores it. An address is taken without asking when the client has exactly
		/// one address, or exactly one address flagged as main for that role. Otherwise a dialog
		/// asks the user. Choosing the contracting client also resets invoicing and delivery to
		/// that client. Choosing invoicing or delivery fills the other roles only when they are
		/// empty.
		/// </summary>
		private async Task SelectEntityAddressAsync(BEntityToEdit selectedEntity, BDevisToEdit.EntityInfoType entityInfoType)
		{
			// The flag stops a second selection from starting while dialogs from the first are
			// still awaited. Without it, two runs could interleave and write different addresses
			// to the same role.
			if (_isSelectingAddress || ItemToEdit == null || selectedEntity == null)
				return;

			_isSelectingAddress = true;
			try
			{
				BAddressToEdit selectedAddress = default;
				// The client passed in may not carry its addresses, so the full record is reloaded
				// by Id. A null result or null Data leaves addresses null, and the role is then
				// saved with no address.
				var selectedEntityWithAddresses = await _service.Entity_GetForEditAsync(selectedEntity.Id);
				var addresses = selectedEntityWithAddresses?.Data?.Addresses;
				if (addresses != null && addresses.Any())
				{
					// Two main-flag checks must give exactly one hit. Zero or several flagged
					// addresses fall through to the dialog instead of picking an arbitrary one.
					if (addresses.Count() == 1)
					{
						selectedAddress = addresses.First();
					}
					else if (entityInfoType == BDevisToEdit.EntityInfoType.Contractant && addresses.Count(o => o.IsMainContractor) == 1)
					{
						selectedAddress = addresses.FirstOrDefault(o => o.IsMainContractor);
					}
					else if (entityInfoType == BDevisToEdit.EntityInfoType.Facturation && addresses.Count(o => o.IsMainInvoicing) == 1)
					{
						selectedAddress = addresses.FirstOrDefault(o => o.IsMainInvoicing);
					}
					else if (entityInfoType == BDevisToEdit.EntityInfoType.Livraison && addresses.Count(o => o.IsMainDelivery) == 1)
					{
						selectedAddress = addresses.FirstOrDefault(o => o.IsMainDelivery);
					}
					else
					{
						AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
						// A cancelled dialog returns null, so the role keeps no address
						// (selectedAddress stays default) rather than the previous one.
						BAddressToEdit returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
						if (returnValue != null)
							selectedAddress = returnValue;
					}
				}

				if (entityInfoType == BDevisToEdit.EntityInfoType.Contractant)
				{
					// The change is worked out before the fields are overwritten. -1 stands in for
					// an empty Id, so a first selection always counts as a change. Example: stored
					// entity 12 with address 40, new pick entity 12 with address 41, change is
					// true. Same entity and same address gives false, and the header and infos are
					// kept as edited.
					bool change = selectedEntity.Id != ItemToEdit.EntityId_Contractant.GetValueOrDefault(-1) || selectedAddress?.Id != ItemToEdit.AddressId_Contractant.GetValueOrDefault(-1);
					ItemToEdit.EntityId_Contractant = selectedEntity.Id;
					ItemToEdit.AddressId_Contractant = selectedAddress?.Id;
					ItemToEdit.SelectedEntity_Contractant = selectedEntity;
					if (change)
					{
						// The header is cleared before SetEntityInfos so the infos are rebuilt
						// from the new client and address.
						ItemToEdit.EntityEntete_Contractant = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Contractant, selectedEntity, selectedAddress);
					}

					// Choosing the contracting client always overwrites invoicing and delivery,
					// even when they were already set to another client. Their headers are cleared
					// without a change check.
					ItemToEdit.EntityId_Facture = selectedEntity.Id;
					ItemToEdit.SelectedEntity_Facture = selectedEntity;

					BAddressToEdit invoicingInfo = null;
					if (addresses != null)
					{
						// This repeats the automatic rule for the invoicing role. Because it runs
						// after the contracting dialog, a client with several unflagged addresses
						// can show up to three dialogs in a row.
						if (addresses.Count() == 1)
						{
							invoicingInfo = addresses.First();
						}
						else if (addresses.Count(o => o.IsMainInvoicing) == 1)
						{
							invoicingInfo = addresses.FirstOrDefault(o => o.IsMainInvoicing);
						}
						else
						{
							AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
							var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
							if (returnValue != null)
								invoicingInfo = returnValue;
						}
					}

					// A null invoicingInfo (no addresses or a cancelled dialog) stores a null
					// address Id while the entity Id is set.
					ItemToEdit.AddressId_Facture = invoicingInfo?.Id;
					ItemToEdit.EntityEntete_Facture = null;
					ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Facturation, selectedEntity, invoicingInfo);

					ItemToEdit.EntityId_Livraison = selectedEntity.Id;
					ItemToEdit.SelectedEntity_Livraison = selectedEntity;

					BAddressToEdit deliveryInfo = null;
					if (addresses != null)
					{
						if (addresses.Count() == 1)
						{
							deliveryInfo = addresses.First();
						}
						else if (addresses.Count(o => o.IsMainDelivery) == 1)
						{
							deliveryInfo = addresses.FirstOrDefault(o => o.IsMainDelivery);
						}
						else
						{
							AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
							var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
							if (returnValue != null)
								deliveryInfo = returnValue;
						}
					}

					ItemToEdit.AddressId_Livraison = deliveryInfo?.Id;
					ItemToEdit.EntityEntete_Livraison = null;
					ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Livraison, selectedEntity, deliveryInfo);

				}
				else if (entityInfoType == BDevisToEdit.EntityInfoType.Facturation)
				{
					bool change = selectedEntity.Id != ItemToEdit.EntityId_Facture.GetValueOrDefault(-1) || selectedAddress?.Id != ItemToEdit.AddressId_Facture.GetValueOrDefault(-1);
					ItemToEdit.EntityId_Facture = selectedEntity.Id;
					ItemToEdit.AddressId_Facture = selectedAddress?.Id;
					ItemToEdit.SelectedEntity_Facture = selectedEntity;
					if (change)
					{
						ItemToEdit.EntityEntete_Facture = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Facturation, selectedEntity, selectedAddress);
					}

					// Another role is filled only when both its entity and address Ids are null. A
					// role with only one of them set is left untouched.
					if (ItemToEdit.EntityId_Contractant == null && ItemToEdit.AddressId_Contractant == null)
					{
						ItemToEdit.EntityId_Contractant = selectedEntity.Id;
						ItemToEdit.SelectedEntity_Contractant = selectedEntity;

						BAddressToEdit contractorInfo = null;
						if (addresses != null)
						{
							if (addresses.Count() == 1)
							{
								contractorInfo = addresses.First();
							}
							else if (addresses.Count(o => o.IsMainContractor) == 1)
							{
								contractorInfo = addresses.FirstOrDefault(o => o.IsMainContractor);
							}
							else
							{
								AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
								var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
								if (returnValue != null)
									contractorInfo = returnValue;
							}
						}

						ItemToEdit.AddressId_Contractant = contractorInfo?.Id;
						ItemToEdit.EntityEntete_Contractant = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Contractant, selectedEntity, contractorInfo);
					}

					if (ItemToEdit.EntityId_Livraison == null && ItemToEdit.AddressId_Livraison == null)
					{
						ItemToEdit.EntityId_Livraison = selectedEntity.Id;
						ItemToEdit.SelectedEntity_Livraison = selectedEntity;

						BAddressToEdit deliveryInfo = null;
						if (addresses != null)
						{
							if (addresses.Count() == 1)
							{
								deliveryInfo = addresses.First();
							}
							else if (addresses.Count(o => o.IsMainDelivery) == 1)
							{
								deliveryInfo = addresses.FirstOrDefault(o => o.IsMainDelivery);
							}
							else
							{
								AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
								var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
								if (returnValue != null)
									deliveryInfo = returnValue;
							}
						}

						ItemToEdit.AddressId_Livraison = deliveryInfo?.Id;
						ItemToEdit.EntityEntete_Livraison = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Livraison, selectedEntity, deliveryInfo);
					}

				}
				else if (entityInfoType == BDevisToEdit.EntityInfoType.Livraison)
				{
					// This follows the same change rule as the other roles. The branch order
					// (contracting first, then invoicing) decides the order of any dialogs that
					// appear.
					bool change = selectedEntity.Id != ItemToEdit.EntityId_Livraison.GetValueOrDefault(-1) || selectedAddress?.Id != ItemToEdit.AddressId_Livraison.GetValueOrDefault(-1);
					ItemToEdit.EntityId_Livraison = selectedEntity.Id;
					ItemToEdit.AddressId_Livraison = selectedAddress?.Id;
					ItemToEdit.SelectedEntity_Livraison = selectedEntity;
					if (change)
					{
						ItemToEdit.EntityEntete_Livraison = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Livraison, selectedEntity, selectedAddress);
					}

					if (ItemToEdit.EntityId_Contractant == null && ItemToEdit.AddressId_Contractant == null)
					{
						ItemToEdit.EntityId_Contractant = selectedEntity.Id;
						ItemToEdit.SelectedEntity_Contractant = selectedEntity;

						BAddressToEdit contractorInfo = null;
						if (addresses != null)
						{
							if (addresses.Count() == 1)
							{
								contractorInfo = addresses.First();
							}
							else if (addresses.Count(o => o.IsMainContractor) == 1)
							{
								contractorInfo = addresses.FirstOrDefault(o => o.IsMainContractor);
							}
							else
							{
								AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
								var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
								if (returnValue != null)
									contractorInfo = returnValue;
							}
						}

						ItemToEdit.AddressId_Contractant = contractorInfo?.Id;
						ItemToEdit.EntityEntete_Contractant = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Contractant, selectedEntity, contractorInfo);
					}

					if (ItemToEdit.EntityId_Facture == null && ItemToEdit.AddressId_Facture == null)
					{
						ItemToEdit.EntityId_Facture = selectedEntity.Id;
						ItemToEdit.SelectedEntity_Facture = selectedEntity;

						BAddressToEdit invoicingInfo = null;
						if (addresses != null)
						{
							if (addresses.Count() == 1)
							{
								invoicingInfo = addresses.First();
							}
							else if (addresses.Count(o => o.IsMainInvoicing) == 1)
							{
								invoicingInfo = addresses.FirstOrDefault(o => o.IsMainInvoicing);
							}
							else
							{
								AdresseSelectViewModel viewModel = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new System.Object[] { addresses });
								var returnValue = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(viewModel);
								if (returnValue != null)
									invoicingInfo = returnValue;
							}
						}

						ItemToEdit.AddressId_Facture = invoicingInfo?.Id;
						ItemToEdit.EntityEntete_Facture = null;
						ItemToEdit.SetEntityInfos(BDevisToEdit.EntityInfoType.Facturation, selectedEntity, invoicingInfo);
					}

				}
				// The command states depend on the role Ids just written, so they are refreshed
				// only after every role is settled.
				RefreshCommandsState();
			}
			finally
			{
				// Reset in finally so an exception from loading or a dialog does not block every
				// later selection.
				_isSelectingAddress = false;
			}
		}

		#endregion "SelectEntity"
	}
}
