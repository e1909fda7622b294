/*
 * Maps a Comissao row to Financeiro.Comissao and groups five child collections under it, one per
 * related table. The settings Tipo, RateioTipo, Calculo, OrdemServicoTipo and Ratear are stored as
 * raw bytes, with no name properties here. Two NotMapped strings give Inclusao and Edicao as text
 * and parse text back into them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Financeiro
{
    [Table("Financeiro.Comissao")]
    public class Comissao
    {
        public Comissao()
        {
            // All five collections start empty, so callers can add children to a new Comissao
            // without null checks.
            ComissaoCategoria = new HashSet<ComissaoCategoria>();
            ComissaoEstabelecimento = new HashSet<ComissaoEstabelecimento>();
            ComissaoItem = new HashSet<ComissaoItem>();
            ComissaoRatear = new HashSet<ComissaoRatear>();
            ComissaoTabela = new HashSet<ComissaoTabela>();
        }

        /// <summary>
        /// This key is int, unlike the long keys of most entities here, so children such as
        /// ComissaoCategoria and ComissaoEstabelecimento hold ComissaoID as int.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres"), Display(Description = "Nome")]
        public string Nome { get; set; }
        [SkipTracking(false)]
        public byte Tipo { get; set; }
        [SkipTracking(false)]
        public byte RateioTipo { get; set; }
        [SkipTracking(false)]
        public byte Calculo { get; set; }
        [SkipTracking(false)]
        public byte OrdemServicoTipo { get; set; }
        [SkipTracking(false)]
        public byte Ratear { get; set; }

        //NAVEGAÇÃO
        public virtual ICollection<ComissaoCategoria> ComissaoCategoria { get; set; }
        public virtual ICollection<ComissaoEstabelecimento> ComissaoEstabelecimento { get; set; }
        public virtual ICollection<ComissaoItem> ComissaoItem { get; set; }
        public virtual ICollection<ComissaoRatear> ComissaoRatear { get; set; }
        public virtual ICollection<ComissaoTabela> ComissaoTabela { get; set; }
        public virtual Empresa Empresa { get; set; }

        //EXTRA
        [NotMapped]
        public string InclusaoFormatado
        {
            // In a custom format, '/' and ':' stand for the current culture's date and time
            // separators. Fractional seconds are dropped, so a get followed by a set loses them.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parsed as pt-BR (day first) whatever the current culture, like the getter's text.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            // Given null, the setter below yields DateTime.MinValue through Convert.ToDateTime,
            // while text it cannot parse throws FormatException.
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parsing reads pt-BR (day first), like InclusaoFormatado.
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
