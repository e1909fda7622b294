/*
 * Maps a per-establishment setting for one complement option to the
 * Movimentacao.ItemComplementoProdutoEstabelecimento table, holding its own Preco and a Pausar
 * flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.ItemComplementoProdutoEstabelecimento")]
    public class ItemComplementoProdutoEstabelecimento
    {
        [Key]
        public Int64 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Int64 ItemComplementoProdutoID { get; set; }
        public Int64 EstabelecimentoID { get; set; }
        public bool Pausar { get; set; }
        public Decimal Preco { get; set; }

        public virtual dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Unmapped, so it is never read from or written to the table.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
