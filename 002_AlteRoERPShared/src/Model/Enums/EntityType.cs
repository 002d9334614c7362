/*
 * Third-party kind, where Customer is 0 and is therefore the default for unset fields.
 */
using System.ComponentModel;

namespace AlteRo.ERP.Shared.Model.Enums;

public enum EntityType
{
    /// <summary>Client</summary>
    [Description("Client")]
    Customer = 0,
    /// <summary>Fournisseur</summary>
    [Description("Fournisseur")]
    Supplier = 1,

}
