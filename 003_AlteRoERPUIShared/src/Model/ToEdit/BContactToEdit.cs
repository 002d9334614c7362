/*
 * Holds a contact being edited; the private fields are turned into observable properties for bound
 * UI, while the identifier properties above them are plain and raise no change notifications.
 */
using System;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BContactToEdit : BObjectWithId
{
    public int? EntityId { get; set; }
    public int CompanyId { get; set; }
    public Guid? EbpUniqueContactId { get; set; }

    /// <summary>
    /// The toolkit's generator turns each such field into a public property named with a capital
    /// first letter, so the class must stay partial.
    /// </summary>
    [ObservableProperty]
    private string name;

    [ObservableProperty]
    private string firstName;

    [ObservableProperty]
    private string email;

    [ObservableProperty]
    private string phone;

    [ObservableProperty]
    private string cellPhone;

    [ObservableProperty]
    private string function;

    [ObservableProperty]
    private bool isMainInvoicing;

    [ObservableProperty]
    private bool isMainDelivery;
}
