/*
 * Maps a Fiscal.RegraTributacaoEstabelecimento row that ties one RegraTributacao to one
 * Estabelecimento. RegraTributacao.RegraTributacaoEstabelecimento collects these rows.
 */
using Models.dbo;
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacaoEstabelecimento")]
    public class RegraTributacaoEstabelecimento
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int RegraTributacaoID { get; set; }

        /// <summary>
        /// A long key, while RegraTributacaoID is an int. EstabelecimentoGUID below is NotMapped
        /// text carried beside it and is not stored.
        /// </summary>
        public long EstabelecimentoID { get; set; }

        public virtual RegraTributacao RegraTributacao { get; set; }

        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
    }
}
