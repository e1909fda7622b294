/*
 * Entity for the IfoodPeriod table: one period per row with merchant, PeriodId, status, competence
 * and expected date, linked to a reconciliation record through EstabelecimentoConciliacaoID.
 */
namespace Models.Bancos.Conciliador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class IfoodPeriod
    {
        [Key]
        public long ID { get; set; }
        public long EstabelecimentoConciliacaoID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime ExpectedDate { get; set; }
        public DateTime Competence { get; set; }
         
        public string MerchantId { get; set; }
        /// <summary>
        /// String key that the other iFood entities also carry in their PeriodId columns.
        /// </summary>
        public string PeriodId { get; set; }
        public string Status { get; set; }
    }
}
