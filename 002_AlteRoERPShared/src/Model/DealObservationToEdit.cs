/*
 * Holds one dated note on a deal with its author's id and full name.
 */
using System;

namespace AlteRo.ERP.Shared.Model
{
    public class DealObservationToEdit
    {
        public int? Id { get; set; }
        public int DealId { get; set; }
        /// <summary>
        /// Defaults to the local time at which the instance is built.
        /// </summary>
        public DateTime DateObs { get; set; } = DateTime.Now;
        public int UserId { get; set; }
        public string? UserFullName { get; set; }
        public string Observation { get; set; } = string.Empty;
    }
}
