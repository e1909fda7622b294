/*
 * Entity Framework row of Movimentacao.RegraPromocaoModalidade storing one Tipo byte for a
 * RegraPromocao; RegraPromocaoID is not the key, so several rows may share it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.RegraPromocaoModalidade")]
    public class RegraPromocaoModalidade
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long RegraPromocaoID { get; set; }
        public byte Tipo { get; set; }

        public virtual RegraPromocao RegraPromocao { get; set; }
    }
}
