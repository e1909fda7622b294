/*
 * Maps a row of the Movimentacao.MovimentoLog table: a text entry about a movement, recorded
 * against a person.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoLog")]
    public class MovimentoLog
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public long MovimentoID { get; set; }
        public long PessoaID { get; set; }
        public string Descricao { get; set; }

        public virtual Movimento Movimento { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }

        /// <summary>
        /// Built from Inclusao on every read and not stored; the fixed pattern gives day/month/year
        /// with 24-hour time and seconds.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado => Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
    }
}
