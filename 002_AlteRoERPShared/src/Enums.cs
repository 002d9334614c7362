/*
 * Defines the shared enumerations for access rights, payment methods, entity states, document
 * types and quote and invoice statuses. It also adds helpers that turn them into numbers or French
 * labels. Access rights form a bit mask stored as a long. RightCategoriesFromLong expands that
 * number into category lists of RightToEdit items with a checked state, and RightCategoriesToLong
 * folds the checked items back into a number. Each *_GetAll method builds a fresh list of
 * value-label pairs. The matching *_GetLabel looks a value up in that list, and if no pair matches
 * it falls back to the value's ToString text.
 */
using System.ComponentModel;

namespace AlteRo.ERP.Shared;

using AlteRo.ERP.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

public static class Enums
{

    /// <summary>
    /// Each right is a single power of two from 2 to 32768, so rights combine with | and are tested
    /// with HasFlag. For example, Articles_Read | Articles_Edit = 16 + 64 = 80. The long base type
    /// leaves room for further bits.
    /// </summary>
    [Flags]
    public enum AccessRights : long
    {
        [Description("Aucun")] None = 0,

        [Description("Création et modification d'utilisateurs")] Users_Management = 2,
        [Description("Cr�ation et modification de groupes")] UserGroups_Management = 4,
        [Description("Cr�ation et modification de soci�t�s")] Companies_Management = 8,

        //Articles
        [Description("Consultation des articles")] Articles_Read = 16,
        [Description("Création d'articles")] Articles_Create = 32,
        [Description("Modification d'articles")] Articles_Edit = 64,
        [Description("Suppression d'articles")] Articles_Delete = 128,

        // Facturation 
        [Description("Consultation")] Facturation_Read = 256,
        [Description("Modification")] Facturation_Write = 512,

        // Devis 
        [Description("Consultation")] Devis_Read = 1024,
        [Description("Modification")] Devis_Write = 2048,

        // Gestion des tiers
        [Description("Consultation des tiers")] Entities_Read = 4096,
        [Description("Création de tiers")] Entities_Create = 8192,
        [Description("Modification de tiers")] Entities_Edit = 16384,
        [Description("Suppression de tiers")] Entities_Delete = 32768
    }

    /// <summary>
    /// The EnumMember values carry a "number = label" text for serializers that honour that
    /// attribute. Aucun has no EnumMember attribute.
    /// </summary>
    public enum PaymentMethod : short
    {
        Aucun = 0,
        [EnumMember(Value = "1 = Chèque")] Cheque = 1,
        [EnumMember(Value = "2 = Virement")] Virement = 2,
        [EnumMember(Value = "3 = Traite / LCR")] Traite = 3,
        [EnumMember(Value = "4 = Prélèvement")] Prelevement = 4,
        [EnumMember(Value = "5 = Carte Bancaire")] CarteBancaire = 5,
        [EnumMember(Value = "6 = Espèces")] Especes = 6,
        [EnumMember(Value = "7 = Autre")] Autre = 7
    }

    /// <summary>
    /// A plain cast; every bit, defined or not, is kept in the result.
    /// </summary>
    public static long AccessRightsToLong(Enums.AccessRights accessRights)
    {
        return (long)accessRights;
    }

    /// <summary>
    /// A null value maps to None. Any other number is cast without checks, so a stored 80 comes
    /// back as Articles_Read | Articles_Edit, and undefined bits survive the cast.
    /// </summary>
    public static Enums.AccessRights AccessRightsFromLong(long? accessRights)
    {
        if (accessRights == null)
        {
            return Enums.AccessRights.None;
        }

        return (Enums.AccessRights)accessRights;
    }

    /// <summary>
    /// ORs the arguments together starting from None. No arguments give None, and repeating a right
    /// changes nothing, because OR is idempotent.
    /// </summary>
    public static Enums.AccessRights AccessRightsCombine(params Enums.AccessRights[] rights)
    {
        var ret = Enums.AccessRights.None;

        foreach (var right in rights)
        {
            ret = ret | right;
        }

        return ret;
    }

    /// <summary>
    /// A null list returns null rather than 0, so the caller can tell "no list" from "no rights".
    /// An empty list, or one with nothing checked, returns 0. Each category's Rights must be
    /// non-null, since foreach over null throws.
    /// </summary>
    public static long? RightCategoriesToLong(this List<RightCategoryToEdit> RightCategories)
    {
        if (RightCategories != null)
        {
            Enums.AccessRights accessRights = Enums.AccessRights.None;
            foreach (var right in RightCategories)
            {
                foreach (var rightValue in right.Rights)
                {
                    if (rightValue.IsChecked)
                    {
                        // Only checked items add their bit. For example, checking Consultation and
                        // Modification under Articles gives 16 | 64 = 80.
                        accessRights = accessRights | rightValue.RightValue;
                    }
                }
            }

            return AccessRightsToLong(accessRights);
        }

        return null;
    }

    /// <summary>
    /// Always returns the same five categories in a fixed order, each item flagged from the mask
    /// with HasFlag. Bits not listed here are dropped, so a round trip through
    /// RightCategoriesToLong keeps only these fifteen rights.
    /// </summary>
    public static List<RightCategoryToEdit> RightCategoriesFromLong(this long? accessRights)
    {
        // A null mask becomes 0 before the call, so it gives None with every item unchecked.
        var rights = Enums.AccessRightsFromLong(accessRights ?? 0);

        return new List<RightCategoryToEdit>()
        {
            new RightCategoryToEdit("Création et modification", new()
            {
                new RightToEdit("Utillisateurs", Enums.AccessRights.Users_Management, rights.HasFlag(Enums.AccessRights.Users_Management)),
                new RightToEdit("Groupes", Enums.AccessRights.UserGroups_Management, rights.HasFlag(Enums.AccessRights.UserGroups_Management)),
                new RightToEdit("Sociétés", Enums.AccessRights.Companies_Management, rights.HasFlag(Enums.AccessRights.Companies_Management)),
            }),
            new RightCategoryToEdit("Articles", new()
            {
                new RightToEdit("Consultation", Enums.AccessRights.Articles_Read, rights.HasFlag(Enums.AccessRights.Articles_Read)),
                new RightToEdit("Création", Enums.AccessRights.Articles_Create, rights.HasFlag(Enums.AccessRights.Articles_Create)),
                new RightToEdit("Modification", Enums.AccessRights.Articles_Edit, rights.HasFlag(Enums.AccessRights.Articles_Edit)),
                new RightToEdit("Suppression", Enums.AccessRights.Articles_Delete, rights.HasFlag(Enums.AccessRights.Articles_Delete)),
            }),
            new RightCategoryToEdit("Tiers", new()
            {
                new RightToEdit("Consultation", Enums.AccessRights.Entities_Read, rights.HasFlag(Enums.AccessRights.Entities_Read)),
                new RightToEdit("Création", Enums.AccessRights.Entities_Create, rights.HasFlag(Enums.AccessRights.Entities_Create)),
                new RightToEdit("Modification", Enums.AccessRights.Entities_Edit, rights.HasFlag(Enums.AccessRights.Entities_Edit)),
                new RightToEdit("Suppression", Enums.AccessRights.Entities_Delete, rights.HasFlag(Enums.AccessRights.Entities_Delete)),
            }),
            new RightCategoryToEdit("Facturation", new()
            {
                new RightToEdit("Consultation", Enums.AccessRights.Facturation_Read, rights.HasFlag(Enums.AccessRights.Facturation_Read)),
                new RightToEdit("Modification", Enums.AccessRights.Facturation_Write, rights.HasFlag(Enums.AccessRights.Facturation_Write)),
            }),
            new RightCategoryToEdit("Devis", new()
            {
                new RightToEdit("Consultation", Enums.AccessRights.Devis_Read, rights.HasFlag(Enums.AccessRights.Devis_Read)),
                new RightToEdit("Modification", Enums.AccessRights.Devis_Write, rights.HasFlag(Enums.AccessRights.Devis_Write)),
            })
        };
    }

    /// <summary>
    /// Lists all fifteen rights except None, in the same category order as RightCategoriesFromLong
    /// rather than the enum's declaration order.
    /// </summary>
    public static List<Enums.AccessRights> GetAllAccessRights()
    {
        return new List<AccessRights>()
        { 
            Enums.AccessRights.Users_Management,
            Enums.AccessRights.UserGroups_Management,
            Enums.AccessRights.Companies_Management,
            Enums.AccessRights.Articles_Read,
            Enums.AccessRights.Articles_Create,
            Enums.AccessRights.Articles_Edit,
            Enums.AccessRights.Articles_Delete,
            Enums.AccessRights.Entities_Read,
            Enums.AccessRights.Entities_Create,
            Enums.AccessRights.Entities_Edit,
            Enums.AccessRights.Entities_Delete,
            Enums.AccessRights.Facturation_Read,
            Enums.AccessRights.Facturation_Write,
            Enums.AccessRights.Devis_Read,
            Enums.AccessRights.Devis_Write
        };
    }

    /// <summary>
    /// No explicit values are given, so the members number 0 to 4 in declaration order. Reordering
    /// them changes any stored number.
    /// </summary>
    public enum EntityActiveState
    {
        [Description("Actif")] Active,
        [Description("Sommeil")] InSleeping,
        [Description("Bloqué")] Blocked,
        [Description("Partiellement bloqué")] PartiallyBlocked,
        [Description("Défaut de paiement")] NonPayment
    }
    /// <summary>
    /// The labels repeat the Description texts of the enum members; a new member needs both
    /// updated.
    /// </summary>
    public static List<Tuple<EntityActiveState, string>> EntityActiveState_GetAll()
    {
        return new List<Tuple<EntityActiveState, string>>()
            {
                new Tuple<EntityActiveState, string>(EntityActiveState.Active, "Actif"),
                new Tuple<EntityActiveState, string>(EntityActiveState.InSleeping, "Sommeil"),
                new Tuple<EntityActiveState, string>(EntityActiveState.Blocked, "Bloqué"),
                new Tuple<EntityActiveState, string>(EntityActiveState.PartiallyBlocked, "Partiellement bloqué"),
                new Tuple<EntityActiveState, string>(EntityActiveState.NonPayment, "Défaut de paiement"),
            };
    }

    /// <summary>
    /// Takes a raw int and compares it with each member's number. An unmatched value returns its
    /// digits, e.g. 7 gives "7".
    /// </summary>
    public static string EntityActiveState_GetLabel(int statut)
    {
        var item = EntityActiveState_GetAll().FirstOrDefault(t => (int)t.Item1 == statut);
        if (item == null)
        {
            return statut.ToString();
        }
        return item.Item2;
    }

    public static List<Tuple<PaymentMethod, string>> PaymentMethod_GetAll()
    {
        return new List<Tuple<PaymentMethod, string>>()
        {
            new Tuple<PaymentMethod, string>(PaymentMethod.Aucun, "Non spécifié"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Cheque, "Chèque"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Virement, "Virement"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Traite, "Traite / LCR"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Prelevement, "Prélèvement"),
            new Tuple<PaymentMethod, string>(PaymentMethod.CarteBancaire, "Carte Bancaire"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Especes, "Espèces"),
            new Tuple<PaymentMethod, string>(PaymentMethod.Autre, "Autre")
        };
    }

    /// <summary>
    /// Aucun maps to "Non spécifié". An undefined value such as (PaymentMethod)9 finds no pair, so
    /// ToString returns "9".
    /// </summary>
    public static string PaymentMethod_GetLabel(this PaymentMethod method)
    {
        return PaymentMethod_GetAll().FirstOrDefault(t => t.Item1 == method)?.Item2 ?? method.ToString();
    }

    /// <summary>
    /// Values start at 1, so a default DocumentType (0) matches no member and has no label in
    /// DocumentType_GetAll.
    /// </summary>
    public enum DocumentType : short
    {
        [EnumMember(Value = "1 = Devis")] Devis = 1,
        [EnumMember(Value = "2 = Facture")] Facture = 2,
        [EnumMember(Value = "3 = Avoir")] Avoir = 3,
        [EnumMember(Value = "4 = Relance")] Relance = 4,
        [EnumMember(Value = "5 = Contrat")] Contrat = 5,
    }
    /// <summary>
    /// Aucun (-1) has no EnumMember attribute. It is also left out of StatutDevis_GetAll, so
    /// StatutDevis_GetLabel returns the text "Aucun" for it.
    /// </summary>
    public enum StatutDevis : short
    {
        Aucun = -1,
        [EnumMember(Value = "0 = Brouillon")] Brouillon = 0,
        [EnumMember(Value = "1 = Envoye")] Envoye = 1,
        [EnumMember(Value = "2 = Accepté")] Accepte = 2,
        [EnumMember(Value = "3 = Perdu")] Perdu = 3,
        [EnumMember(Value = "4 = Annulé")] Annule = 4,
        [EnumMember(Value = "5 = Facturé")] Facture = 5,
        [EnumMember(Value = "6 = Termine")] Termine = 6,
    }

    /// <summary>
    /// Values run 0 to 5, with EnAttente as the default value 0.
    /// </summary>
    public enum StatutFacture : short
    {
        [EnumMember(Value = "0 = EnAttente")] EnAttente = 0,
        [EnumMember(Value = "1 = Envoyé/Déposé")] Envoye = 1,
        [EnumMember(Value = "2 = PartiellemendPayee")] PartiellemendPayee = 2,
        [EnumMember(Value = "3 = Payee")] Payee = 3,
        [EnumMember(Value = "4 = EnRetard")] EnRetard = 4,
        [EnumMember(Value = "5 = Annulee")] Annulee = 5,
    }

    public static List<Tuple<DocumentType, string>> DocumentType_GetAll()
    {
        return new List<Tuple<DocumentType, string>>() 
        {
            new Tuple<DocumentType, string>(DocumentType.Devis, "Devis"),
            new Tuple<DocumentType, string>(DocumentType.Facture, "Facture"),
            new Tuple<DocumentType, string>(DocumentType.Avoir, "Avoir"),
            new Tuple<DocumentType, string>(DocumentType.Relance, "Relance"),
            new Tuple<DocumentType, string>(DocumentType.Contrat, "Contrat")
        };
    }

    public static List<Tuple<StatutDevis,string>> StatutDevis_GetAll()
    {
        return new List<Tuple<StatutDevis, string>>()
        {
            new Tuple<StatutDevis, string>(StatutDevis.Brouillon, "Brouillon"),
            new Tuple<StatutDevis, string>(StatutDevis.Envoye, "Envoyé"),
            new Tuple<StatutDevis, string>(StatutDevis.Accepte, "Accepté"),
            new Tuple<StatutDevis, string>(StatutDevis.Perdu, "Perdu"),
            new Tuple<StatutDevis, string>(StatutDevis.Annule, "Annulé"),
            new Tuple<StatutDevis, string>(StatutDevis.Facture, "Facturé"),
            new Tuple<StatutDevis, string>(StatutDevis.Termine, "Terminé")
        };
    }
    /// <summary>
    /// The lookup misses only Aucun and undefined numbers; these return their ToString text.
    /// </summary>
    public static string StatutDevis_GetLabel(this StatutDevis statut)
    {
        var item = StatutDevis_GetAll().FirstOrDefault(t => t.Item1 == statut);
        return item?.Item2 ?? statut.ToString();
    }

    public static List<Tuple<StatutFacture, string>> StatutFacture_GetAll()
    {
        var result = new List<Tuple<StatutFacture, string>>()
        {
            new Tuple<StatutFacture, string>(StatutFacture.EnAttente, "En attente"),
            new Tuple<StatutFacture, string>(StatutFacture.Envoye, "Envoyé/Déposé"),
            new Tuple<StatutFacture, string>(StatutFacture.PartiellemendPayee, "Partiellement payée"),
            new Tuple<StatutFacture, string>(StatutFacture.Payee, "Payée"),
            new Tuple<StatutFacture, string>(StatutFacture.EnRetard, "En retard"),
            new Tuple<StatutFacture, string>(StatutFacture.Annulee, "Annulée"),
        };

        return result;
    }

    /// <summary>
    /// A null status returns null. type defaults to Facture, and only Avoir switches to the wording
    /// below; passing null or any other type gives the regular labels.
    /// </summary>
    public static string StatutFacture_GetLabel(StatutFacture? statut, DocumentType? type = DocumentType.Facture)
    {
        if (statut == null) return null;

        if (type == DocumentType.Avoir)
        {
            // EnRetard has no arm here and falls through to ToString, giving "EnRetard". An
            // undefined number such as (StatutFacture)9 gives "9".
            return statut switch
            {
                StatutFacture.EnAttente => "Brouillon",
                StatutFacture.Envoye => "Disponible",
                StatutFacture.PartiellemendPayee => "Partiellement utilisé",
                StatutFacture.Payee => "Soldé / Utilisé",
                StatutFacture.Annulee => "Annulé",
                _ => statut.ToString()
            };
        }

        var item = StatutFacture_GetAll().FirstOrDefault(t => t.Item1 == statut);
        return item?.Item2 ?? statut.ToString();
    }
}
