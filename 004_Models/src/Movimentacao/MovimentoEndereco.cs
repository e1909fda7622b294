using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// Delivery address of a movement; it shares the movement's key (one-to-one).
    /// </summary>
    [Table("Movimentacao.MovimentoEndereco")]
    public class MovimentoEndereco
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public virtual Movimento Movimento { get; set; }
    }
}
