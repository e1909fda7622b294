using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Contratos
{
    /// <summary>
    /// One renewal run over several contracts: Parcelas new instalments each, due from Dia when
    /// Sequenciar is false, otherwise following the last bill.
    /// </summary>
    [Table("Contrato.ContratoRenovacao")]
    public class ContratoRenovacao
    {
        public ContratoRenovacao()
        {
            Contratos = new HashSet<ContratosRenovacaoItens>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int Parcelas { get; set; }
        public bool? Sequenciar { get; set; }
        public DateTime? Dia { get; set; }

        public virtual ICollection<ContratosRenovacaoItens> Contratos { get; set; }
    }
}
