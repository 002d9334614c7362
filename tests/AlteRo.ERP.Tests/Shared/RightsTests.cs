/*
 * Checks the AccessRights bit flags and their conversion to and from stored long values. It also
 * checks their conversion to category lists with check boxes, and the French display labels of
 * several status enums. NamedRights holds every AccessRights value except None and drives the
 * checks that must hold for each right, so a new enum member falls under them at once.
 */
using System.ComponentModel;
using System.Reflection;
using AlteRo.ERP.Shared;
using static AlteRo.ERP.Shared.Enums;

namespace AlteRo.ERP.Tests.Shared;

public class RightsTests
{
    private static readonly AccessRights[] NamedRights =
        Enum.GetValues<AccessRights>().Where(r => r != AccessRights.None).ToArray();

    [Fact]
    public void AccessRightsFromLong_NullIsNone_AndUnnamedBitsTravelThrough()
    {
        Assert.Equal(AccessRights.None, AccessRightsFromLong(null));
        // Bit 1 in 1025 belongs to no named right, yet the round trip through the enum must keep
        // it.
        Assert.Equal(1025L, AccessRightsToLong(AccessRightsFromLong(1025L)));
    }

    [Fact]
    public void AccessRightsCombine_OrsRights_EmptyIsNone()
    {
        Assert.Equal(AccessRights.None, AccessRightsCombine());
        // Devis_Read is passed twice but counts once, since the rights are OR-ed together.
        Assert.Equal(AccessRights.Devis_Read | AccessRights.Devis_Write,
            AccessRightsCombine(AccessRights.Devis_Read, AccessRights.Devis_Write, AccessRights.Devis_Read));
    }

    [Fact]
    public void EveryNamedRight_IsFlag_ListedOnceInAllRightsAndInCategories()
    {
        var inCategories = Enums.RightCategoriesFromLong(null).SelectMany(c => c.Rights).Select(r => r.RightValue).ToList();

        // A PopCount of 1 means each right is exactly one bit, so rights can be OR-ed and tested
        // without overlapping.
        Assert.All(NamedRights, r => Assert.Equal(1, System.Numerics.BitOperations.PopCount((ulong)r)));
        // These compare sorted sequences rather than sets, so a right listed twice in either
        // source also fails.
        Assert.Equal(NamedRights.OrderBy(r => r), GetAllAccessRights().OrderBy(r => r));
        Assert.Equal(NamedRights.OrderBy(r => r), inCategories.OrderBy(r => r));
    }

    [Fact]
    public void RightCategoriesFromLong_ChecksExactlyTheSetBits()
    {
        // Flattens the categories into (category name, right) pairs, keeping only the boxes that
        // are checked.
        static IEnumerable<(string, AccessRights)> Checked(long? value) => Enums.RightCategoriesFromLong(value)
            .SelectMany(c => c.Rights.Where(r => r.IsChecked).Select(r => (c.CategoryName, r.RightValue)));

        // A value holding one right must check that right's box and no other.
        Assert.All(NamedRights, right => Assert.Equal(right, Assert.Single(Checked((long)right)).Item2));
        // 3072 checks both Devis rights, and they must come back in this order.
        Assert.Equal(new[] { ("Devis", AccessRights.Devis_Read), ("Devis", AccessRights.Devis_Write) }, Checked(3072));
        Assert.Empty(Checked(null));
    }

    [Fact]
    public void RightCategoriesToLong_KeepsOnlyCheckedListedRights()
    {
        var all = NamedRights.Aggregate(AccessRights.None, (a, r) => a | r);
        Assert.Equal((long)all, Enums.RightCategoriesToLong(Enums.RightCategoriesFromLong((long)all)));

        // Bit 1 is not a listed right, so it is lost on the way back. Unchecking Facturation_Write
        // then removes 512, leaving only 256.
        var categories = Enums.RightCategoriesFromLong(1L | 256L | 512L);
        categories.Single(c => c.CategoryName == "Facturation").Rights
            .Single(r => r.RightValue == AccessRights.Facturation_Write).IsChecked = false;
        Assert.Equal(256L, Enums.RightCategoriesToLong(categories));
    }

    [Fact]
    public void RightCategoriesToLong_NullListIsNull_EmptyListIsNoRights()
    {
        // A null list gives null, while an empty list gives 0.
        Assert.Null(Enums.RightCategoriesToLong(null!));
        Assert.Equal(0L, Enums.RightCategoriesToLong(new()));
    }

    [Theory]
    [InlineData(StatutFacture.Payee, DocumentType.Facture, "Payée")]
    [InlineData(StatutFacture.Payee, null, "Payée")]
    [InlineData(StatutFacture.Payee, DocumentType.Avoir, "Soldé / Utilisé")]
    [InlineData(StatutFacture.EnRetard, DocumentType.Avoir, "EnRetard")]
    [InlineData((StatutFacture)99, DocumentType.Facture, "99")]
    public void StatutFactureLabel_DependsOnDocumentType(StatutFacture statut, DocumentType? type, string expected)
    {
        // Only Payee on an Avoir gets a different label. A null type is read like Facture,
        // EnRetard falls back to its enum name, and an undefined value falls back to its number.
        Assert.Equal(expected, StatutFacture_GetLabel(statut, type));
    }

    [Fact]
    public void StatutFactureLabel_NullStatusIsNull_DefaultTypeIsInvoice()
    {
        // A null status gives null rather than an empty label.
        Assert.Null(StatutFacture_GetLabel(null));
        Assert.Equal("En attente", StatutFacture_GetLabel(StatutFacture.EnAttente));
    }

    [Fact]
    public void Labels_FallBackToEnumNameOrNumber()
    {
        Assert.Equal("Envoyé", StatutDevis.Envoye.StatutDevis_GetLabel());
        // StatutDevis.Aucun has no custom label and shows its enum name, while PaymentMethod.Aucun
        // has one.
        Assert.Equal("Aucun", StatutDevis.Aucun.StatutDevis_GetLabel());
        Assert.Equal("Non spécifié", PaymentMethod.Aucun.PaymentMethod_GetLabel());
        Assert.Equal("42", ((PaymentMethod)42).PaymentMethod_GetLabel());
        // EntityActiveState_GetLabel takes an int: 2 maps to Bloqué, and an undefined 42 falls
        // back to its number.
        Assert.Equal("Bloqué", EntityActiveState_GetLabel(2));
        Assert.Equal("42", EntityActiveState_GetLabel(42));
    }

    [Fact]
    public void EntityActiveStateLabels_MatchDescriptions()
    {
        // Each label from EntityActiveState_GetAll must equal the DescriptionAttribute text on its
        // enum field.
        Assert.All(EntityActiveState_GetAll(), t => Assert.Equal(
            typeof(EntityActiveState).GetField(t.Item1.ToString())!.GetCustomAttribute<DescriptionAttribute>()!.Description,
            t.Item2));
        // The pairs must also cover every enum value, in enum order.
        Assert.Equal(Enum.GetValues<EntityActiveState>(), EntityActiveState_GetAll().Select(t => t.Item1));
    }
}
