/*
 * Maps an allocation rule that can point to a PlanoConta and that owns a set of
 * RegraRateioEstabelecimento rows. PlanoContaNome is not stored in Financeiro.RegraRateio, so its
 * value exists only in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.RegraRateio")]
    public class RegraRateio
    {
        public RegraRateio()
        {
            // Starts the establishment set empty so rows can be added to a new rule before it is
            // saved.
            this.RegraRateioEstabelecimento = new HashSet<RegraRateioEstabelecimento>();
        }

        [Key]
        public long ID { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public long? PlanoContaID { get; set; }
        public byte Tipo { get; set; }

        [ForeignKey("PlanoContaID")]
        public virtual PlanoConta PlanoConta { get; set; }
        public virtual ICollection<RegraRateioEstabelecimento> RegraRateioEstabelecimento { get; set; }

        [NotMapped]
        public string PlanoContaNome { get; set; }
    }
}
