/*
 * Entity Framework row of Movimentacao.PromocaoModalidade storing one Modalidade byte for a
 * Promocao; PromocaoID is not the key, so several rows may share it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.PromocaoModalidade")]
    public class PromocaoModalidade
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long PromocaoID { get; set; }
        public byte Modalidade { get; set; }

        public virtual Promocao Promocao { get; set; }
    }
}
