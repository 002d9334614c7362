/*
 * Editable record whose private fields become generated observable properties, each raising change
 * notification when set.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BReglementToEdit : BObjectWithId
{
    [ObservableProperty] private int companyId;
    /// <summary>
    /// FactureId and AvoirId are both nullable and independent, so nothing here requires either one
    /// to be set.
    /// </summary>
    [ObservableProperty] private int? factureId;
    [ObservableProperty] private int? avoirId;
    [ObservableProperty] private int? ribId;
    /// <summary>
    /// Defaults to today's date at midnight, taken when the instance is created.
    /// </summary>
    [ObservableProperty] private DateTime dateReglement = DateTime.Today;
    [ObservableProperty] private decimal montant;
    [ObservableProperty] private bool estAutomatique;
    [ObservableProperty] private string? reference;
    [ObservableProperty] private string? commentaire;
}
