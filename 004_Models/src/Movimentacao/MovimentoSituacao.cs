/*
 * Maps a row of the Movimentacao.MovimentoSituacao table: a dated status value for a movement,
 * with the user who set it and a sync status byte. Unmapped properties format the date, name the
 * status and carry string values that are not stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [Table("Movimentacao.MovimentoSituacao")]
    public class MovimentoSituacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public DateTime Data { get; set; }
        public long MovimentoID { get; set; }
        /// <summary>
        /// One byte serves two status sets: SituacaoVendaNome reads it as a VendaSituacao and
        /// SituacaoEncomendaNome as an EncomendaStatus.
        /// </summary>
        public byte Situacao { get; set; }
        public string UsuarioID { get; set; }
        public byte SincronizacaoStatus { get; set; }

        public virtual Movimento Movimento { get; set; }
        public virtual Models.Seguranca.Usuario Usuario { get; set; }

        [NotMapped]
        public string DataFormatado => Data.ToString("dd/MM/yyyy HH:mm:ss");

        /// <summary>
        /// Both names are computed from the same Situacao byte on every read.
        /// </summary>
        [NotMapped]
        public string SituacaoVendaNome => Enumerador.GenericEnum<Enumerador.Movimentacao.VendaSituacao>.GetDescription(Situacao);

        [NotMapped]
        public string SituacaoEncomendaNome => Enumerador.GenericEnum<Enumerador.Movimentacao.EncomendaStatus>.GetDescription(Situacao);

        /// <summary>
        /// These NotMapped strings are not part of the table and stay null unless code fills them.
        /// </summary>
        [NotMapped]
        public string DataAPI { get; set; }

        [NotMapped]
        public string MovimentoGUID { get; set; }

        [NotMapped]
        public string EntregadorGUID { get; set; }
    }
}
