/*
 * Maps a rule owned by an Empresa, starting at Inicio and with an optional Conclusao. It has a
 * byte Tipo and eight child collections: establishments, persons, categories, items, price
 * entries, payment forms, weekdays and modalities. Unstored string properties turn the dates into
 * day-first text and back, and TipoNome turns Tipo into its enum description for display.
 */
namespace Models.Movimentacao
{
    using Enumerador;
    using Enumerador.Movimentacao;
    using Enumerador.Seguranca;
    using Models.dbo;
    using Models.Financeiro;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Movimentacao.RegraPromocao")]
    [TrackChanges("Regra Promoção", "Movimentacao/RegraPromocao")]
    public class RegraPromocao
    {
        public RegraPromocao()
        {
            // All eight sets start empty, so a new rule can gain children before any load. Empresa
            // stays null until it is set.
            this.RegraPromocaoEstabelecimento = new HashSet<RegraPromocaoEstabelecimento>();
            this.RegraPromocaoCategoria = new HashSet<RegraPromocaoCategoria>();
            this.RegraPromocaoPessoa = new HashSet<RegraPromocaoPessoa>();
            this.RegraPromocaoItem = new HashSet<RegraPromocaoItem>();
            this.RegraPromocaoFormaPagamento = new HashSet<RegraPromocaoFormaPagamento>();
            this.RegraPromocaoDia = new HashSet<RegraPromocaoDia>();
            this.RegraPromocaoPromocoes = new HashSet<RegraPromocaoPromocoes>();
            this.RegraPromocaoModalidade = new HashSet<RegraPromocaoModalidade>();
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        public System.DateTime Inicio { get; set; }
        /// <summary>
        /// May be null, and no formatted property in this class reads it.
        /// </summary>
        public Nullable<System.DateTime> Conclusao { get; set; }
        public string Codigo { get; set; }
        /// <summary>
        /// The attribute names RegraPromocaoTipo as the enum for this byte, which is the same type
        /// TipoNome uses for its text.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(RegraPromocaoTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// A null, empty or over-80-character Nome fails validation. In the message, {0} and {1}
        /// are filled by the field name and 80.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual ICollection<RegraPromocaoEstabelecimento> RegraPromocaoEstabelecimento { get; set; }
        public virtual ICollection<RegraPromocaoPessoa> RegraPromocaoPessoa { get; set; }
        public virtual ICollection<RegraPromocaoCategoria> RegraPromocaoCategoria { get; set; }
        public virtual ICollection<RegraPromocaoItem> RegraPromocaoItem { get; set; }
        public virtual ICollection<RegraPromocaoPromocoes> RegraPromocaoPromocoes { get; set; }
        public virtual ICollection<RegraPromocaoFormaPagamento> RegraPromocaoFormaPagamento { get; set; }
        public virtual ICollection<RegraPromocaoDia> RegraPromocaoDia { get; set; }
        public virtual ICollection<RegraPromocaoModalidade> RegraPromocaoModalidade { get; set; }
        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Not stored. Reads as day/month/year with seconds; a write parses the text as pt-BR (day
        /// first) whatever the culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            // Uses the same full day-first format and pt-BR parsing as InclusaoFormatado, applied
            // to Edicao.
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>
        /// Date only, for example "01/06/2024". A write parses the text as pt-BR (day first).
        /// </summary>
        [NotMapped]
        public string InicioFormatado
        {
            get { return Inicio.ToString("dd/MM/yyyy"); }
            // Parsing keeps any time given in the text, even though the getter shows only the
            // date; writing null sets DateTime.MinValue.
            set { Inicio = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>
        /// A plain in-memory string. Unlike the other formatted properties, it is neither filled
        /// from Conclusao nor written back to it.
        /// </summary>
        [NotMapped]
        public string ConclusaoFormatado { get; set; }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                // Passes the raw byte to GenericEnum for RegraPromocaoTipo and returns the
                // resulting text, recomputed on each read.
                return GenericEnum<RegraPromocaoTipo>.GetDescription(Tipo);
            }
        }
    }
}
