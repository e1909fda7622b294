/*
 * Maps one link between a RegraDesconto, by int key, and an Estabelecimento, by long key, with
 * navigation properties to each side.
 */
namespace Models.Movimentacao
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("Movimentacao.RegraDescontoEstabelecimento")]
    public class RegraDescontoEstabelecimento
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int RegraDescontoID { get; set; }
        public long EstabelecimentoID { get; set; }
    
        public virtual RegraDesconto RegraDesconto { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Unstored GUID texts. Nothing here converts them into RegraDescontoID or
        /// EstabelecimentoID, and only those IDs are saved.
        /// </summary>
        [NotMapped]
        public string RegraDescontoGuid { get; set; }

        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
