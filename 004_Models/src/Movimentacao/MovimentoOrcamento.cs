/*
 * Maps a row of the Movimentacao.MovimentoOrcamento table, linking one movement to one budget
 * through their two keys.
 */
using System;

namespace Models.Movimentacao
{
    [System.ComponentModel.DataAnnotations.Schema.Table("Movimentacao.MovimentoOrcamento")]
    public class MovimentoOrcamento
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoID { get; set; }
        public long OrcamentoID { get; set; }

        public virtual Orcamento Orcamento { get; set; }
        public virtual Movimento Movimento { get; set; }

        /// <summary>
        /// Not persisted; it stays null unless code sets it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string OrcamentoGUID { get; set; }
    }
}
