/*
 * Maps the link between a promotion and an establishment to Movimentacao.PromocaoEstabelecimento.
 * Each row ties one Promocao to one Estabelecimento. The establishment GUID string is kept in
 * memory only.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.PromocaoEstabelecimento")]
    public class PromocaoEstabelecimento
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long PromocaoID { get; set; }
        public long EstabelecimentoID { get; set; }

        public virtual Promocao Promocao { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
    }
}
