using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoItemComplementoItem")]
    public class MovimentoItemComplementoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long ItemID { get; set; }
        public string Observacao { get; set; }
        public decimal Qtde { get; set; }
        public decimal Total { get; set; }

        public virtual Item Item { get; set; }
        public virtual Medida Medida { get; set; }
        public virtual Setor Setor { get; set; }

        public virtual ICollection<MovimentoItemComposicao> MovimentoItemComposicao { get; set; }

        [NotMapped]
        public string ItemNome { get; set; }

        public MovimentoItemComplementoItem()
        {
            MovimentoItemComposicao = new HashSet<MovimentoItemComposicao>();
        }
    }
}
