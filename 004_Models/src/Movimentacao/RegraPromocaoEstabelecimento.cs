/*
 * Maps one link between a RegraPromocao and an Estabelecimento, both by long keys, with navigation
 * properties to each.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocaoEstabelecimento")]
    public class RegraPromocaoEstabelecimento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public long EstabelecimentoID { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual RegraPromocao RegraPromocao { get; set; }

        /// <summary>
        /// Unstored GUID text. Only EstabelecimentoID is saved, and this class does not set it from
        /// here.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
