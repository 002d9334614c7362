/*
 * Editable settings record whose private fields become generated observable properties.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BRelanceParametresToEdit : BObjectWithId
{
    /// <summary>
    /// A new instance starts with Niveau 1 until it is set otherwise.
    /// </summary>
    [ObservableProperty] private int niveau = 1;
    [ObservableProperty] private string titre;
    [ObservableProperty] private int delaiJours;
    [ObservableProperty] private string? texte1;
    [ObservableProperty] private string? texte2;
}
