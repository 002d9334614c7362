/*
 * Registers AutoMapper maps between the screen-side edit, list and plan models and their
 * B-prefixed counterparts, all inside the profile constructor. Most pairs map both ways through
 * ReverseMap, while a few are one-way or declare each direction with its own CreateMap so the two
 * directions can differ. Ignored members are left out of the mapping, so mapping into an existing
 * object keeps their current value. Two line maps also order a member so that it is assigned after
 * the others.
 */
#region Using Directives

using AutoMapper;
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.LDAP;
using Accecia.Framework.Net.UI.Core.Mapping;

using AlteRo.ERP.Shared;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Model.ToPlan;

#endregion

namespace AlteRo.ERP.UI.Shared.Mapping
{
    public class ERPMappingProfile : BaseMappingProfile
    {

        /// <summary>
        /// Every map is declared here, so a new model pair needs its CreateMap added in this
        /// constructor.
        /// </summary>
        public ERPMappingProfile()
        {
            CreateMap<EntityToEdit, BEntityToEdit>()
                .ReverseMap();

            CreateMap<AddressToEdit, BAddressToEdit>()
                .ReverseMap();

            CreateMap<ContactToEdit, BContactToEdit>()
                .ReverseMap();

            CreateMap<VatToEdit, BVatToEdit>()
                .ReverseMap();

            // Attachments is copied explicitly toward BArticleToEdit, but the reverse map below
            // ignores it, so mapping back never replaces ArticleToEdit's attachment list.
            CreateMap<ArticleToEdit, BArticleToEdit>()
                .ForMember(dest => dest.Attachments, opt => opt.MapFrom(src => src.Attachments));
            CreateMap<BArticleToEdit, ArticleToEdit>()
                .ForMember(dest => dest.Attachments, opt => opt.Ignore());

            CreateMap<ArticleFamilyToEdit, BFamilleArticleToEdit>()
                .ReverseMap();

            // The three SelectedAddress ignores apply only toward BDealToEdit. The ForMember after
            // ReverseMap configures only the reverse direction, so Attachments flows toward
            // BDealToEdit but not back.
            CreateMap<DealToEdit, BDealToEdit>()
                .ForMember(dest => dest.SelectedAddress_Chantier, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedAddress_Facturation, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedAddress_DonneurOrdre, opt => opt.Ignore())
                .ForMember(dest => dest.Attachments, opt => opt.MapFrom(src => src.Attachments))
                .ReverseMap()
                .ForMember(dest => dest.Attachments, opt => opt.Ignore());

            CreateMap<DealObservationToEdit, BDealObservationToEdit>()
                .ReverseMap();

            // Only the Selected members of BContractToEdit are ignored. In the reverse direction
            // ContractToEdit is filled by name-matching alone.
            CreateMap<ContractToEdit, BContractToEdit>()
                .ForMember(dest => dest.SelectedEntity, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedDeal, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedAddress, opt => opt.Ignore())
                .ReverseMap();

            CreateMap<ContractLineToEdit, BContractLineToEdit>()
                .ReverseMap();

            // Access rights are stored as one packed value on one side and as categories on the
            // other. RightCategoriesFromLong and RightCategoriesToLong must stay inverses, or a
            // round trip alters a group's rights.
            CreateMap<AppUserGroupToEdit, BAppUserGroupToEdit>()
                .ForMember(dest => dest.RightCategories, opt => opt.MapFrom(src => src.AccessRights.RightCategoriesFromLong()))
                .ReverseMap()
                .ForMember(dest => dest.AccessRights, opt => opt.MapFrom(src => src.RightCategories.RightCategoriesToLong()));

            CreateMap<AppCompanyEbpConfig, BAppCompanyEbpConfig>()
                .ReverseMap();

            CreateMap<AppUserToEdit, BAppUserToEdit>()
                .ReverseMap();
            CreateMap<AppCompanyToEdit, BAppCompanyToEdit>()
                .ReverseMap();
            // Parent on BAppUserMembershipToEdit is not mapped from the source.
            CreateMap<AppUserMembershipToEdit, BAppUserMembershipToEdit>()
                .ForMember(dest => dest.Parent, opt => opt.Ignore())
                .ReverseMap();
            CreateMap<AppUserGroupMembershipToEdit, BAppUserGroupMembershipToEdit>()
                .ReverseMap();
            // One-way only, so nothing can map a BUserLdap back to UserLdap.
            CreateMap<UserLdap, BUserLdap>();

            CreateMap<AppNumberingToEdit, BAppNumberingToEdit>()
                .ReverseMap();

            CreateMap<AppCompanyRIBToEdit, BAppCompanyRIBToEdit>()
                .ReverseMap();

            // Lets a list row seed the edit model. It is one-way because there is no map from the
            // edit model back to the list row.
            CreateMap<AppCompanyRIBToList, BAppCompanyRIBToEdit>();

            // The invoice's entity, contract and deal selections are not copied toward
            // BFactureToEdit, which keeps whatever it already holds for them.
            CreateMap<FactureToEdit, BFactureToEdit>()
                .ForMember(dest => dest.SelectedEntity, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedContract, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedDeal, opt => opt.Ignore())
                .ReverseMap();

            // The discount amount is set last: each setter recomputes the line, and a discount set
            // before the price and quantity would be cleared.
            CreateMap<FactureLigneToEdit, BFactureLigneToEdit>()
                .ForMember(dest => dest.SelectedArticle, opt => opt.Ignore())
                .ForMember(dest => dest.IsLineLevelTextOverridden, opt => opt.Ignore())
                .ForMember(dest => dest.RemiseMontant, opt => opt.SetMappingOrder(1))
                .ReverseMap(); // Inverse mapping from BFactureLigneToEdit to FactureLigneToEdit

            CreateMap<FactureTvaRecapToEdit, BFactureTvaRecapToEdit>()
                .ReverseMap();

            // Selections and the with-options and without-options totals are not taken from
            // DevisToEdit, so BDevisToEdit keeps its own values for them.
            CreateMap<DevisToEdit, BDevisToEdit>()
                .ForMember(dest => dest.SelectedEntity_Contractant, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedEntity_Facture, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedEntity_Livraison, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedDeal, opt => opt.Ignore())
                .ForMember(dest => dest.TotalHT_Options, opt => opt.Ignore())
                .ForMember(dest => dest.TotalTVA_Options, opt => opt.Ignore())
                .ForMember(dest => dest.TotalTTC_Options, opt => opt.Ignore())
                .ForMember(dest => dest.TotalHT_SansOptions, opt => opt.Ignore())
                .ForMember(dest => dest.TotalTVA_SansOptions, opt => opt.Ignore())
                .ForMember(dest => dest.TotalTTC_SansOptions, opt => opt.Ignore())
                .ReverseMap(); 

            // Inclusion flags and the line-level override flag are not taken from the server line
            // and keep whatever the screen model sets. The discount amount is set last, as for
            // invoice lines.
            CreateMap<DevisLigneToEdit, BDevisLigneToEdit>()
                .ForMember(dest => dest.SelectedArticle, opt => opt.Ignore())
                .ForMember(dest => dest.IsIncludedInTotal, opt => opt.Ignore())
                .ForMember(dest => dest.IsIncludedInOption, opt => opt.Ignore())
                .ForMember(dest => dest.IsLineLevelTextOverridden, opt => opt.Ignore())
                .ForMember(dest => dest.RemiseMontant, opt => opt.SetMappingOrder(1))
                .ReverseMap(); // Inverse mapping from BDevisLigneToEdit to DevisLigneToEdit

            CreateMap<DevisTvaRecapToEdit, BDevisTvaRecapToEdit>()
                .ReverseMap();

            CreateMap<ReglementToEdit, BReglementToEdit>()
                .ReverseMap();

            CreateMap<RelanceToEdit, BRelanceToEdit>()
                .ReverseMap();

            CreateMap<RelanceParametresToEdit, BRelanceParametresToEdit>()
                .ReverseMap();

            CreateMap<AppCompanyReportToEdit, BAppCompanyReportToEdit>()
                .ReverseMap();
            // The list row carries no report data, so Report_Data is ignored and an existing
            // BAppCompanyReportToEdit keeps its content.
            CreateMap<AppCompanyReportToList, BAppCompanyReportToEdit>()
                .ForMember(dest => dest.Report_Data, opt => opt.Ignore());

            // Intervention_Terminee is ignored only toward BInterventionToEdit. The separate
            // reverse map below has no such rule, so the flag is copied back by name.
            CreateMap<InterventionToEdit, BInterventionToEdit>()
                .ForMember(dest => dest.Intervention_Terminee, opt => opt.Ignore());
            CreateMap<BInterventionToEdit, InterventionToEdit>();

            // Same split as the edit model: the completion flag is ignored toward
            // BInterventionToPlan only, and the reverse map copies it.
            CreateMap<InterventionToPlan, BInterventionToPlan>()
                .ForMember(dest => dest.Intervention_Terminee, opt => opt.Ignore());
            CreateMap<BInterventionToPlan, InterventionToPlan>();

            // Two plain maps, one per direction, with no member rules on either.
            CreateMap<InterventionToPlanSearchResponse, BInterventionToPlanSearchResponse>();
            CreateMap<BInterventionToPlanSearchResponse, InterventionToPlanSearchResponse>();
        }
    }
}
