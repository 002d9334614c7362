
/*
 * Lists one actor of a deal: the entity id and name, the actor type as text and an optional
 * turnover.
 */
namespace AlteRo.ERP.Shared.Model
{
    public class DealActorToList
    {
        public int Id { get; set; }
        public int? EntityId { get; set; }
        public string? EntityName { get; set; }
        public string? ActorType { get; set; }
        public decimal? Turnover { get; set; }
    }
}
