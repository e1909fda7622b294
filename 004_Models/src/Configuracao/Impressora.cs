/*
 * Maps a printer setup in Configuracao.Impressora for one company and establishment, with its
 * name, path and layout numbers. Model and format are stored as byte codes and turned into
 * readable text through GenericEnum. The formatted date properties convert the stored timestamps
 * to and from day-first strings and are not saved to the database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Seguranca;
using Enumerador;
using Enumerador.Configuracao;
using Models.Seguranca;
using Infra;

namespace Models.Configuracao
{
    [Table("Configuracao.Impressora")]
    public class Impressora
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        [Display(Description = "Código")]
        public string Codigo { get; set; }

        /// <summary>
        /// Not stored in a column, so it stays null after loading unless code assigns it.
        /// </summary>
        [NotMapped]
        [Display(Description = "Estabelecimento")]
        public string EstabelecimentoNome { get; set; }

        /// <summary>
        /// Display sets only Description, so {0} falls back to the property name and {1} is 80; a
        /// longer value fails with "Limite do campo Nome é 80 caracteres".
        /// </summary>
        [Required]
        [Display(Description = "Nome")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Required]
        [Display(Description = "Caminho")]
        public string Caminho { get; set; }

        [Display(Description = "Modelo")]
        [SkipTracking(AuditoriaCampoTipo.Enumeracao, typeof(ImpressoraModelo))]
        public byte Modelo { get; set; }

        [Display(Description = "Formato")]
        [SkipTracking(AuditoriaCampoTipo.Enumeracao, typeof(ImpressoraFormato))]
        public byte Formato { get; set; }

        [Display(Description = "Imprimir item uma linha")]
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool ItemUmaLinha { get; set; }

        /// <summary>
        /// Colunas, EspacoLinhas, LinhasPular and QtdeVias are bytes, so each ranges from 0 to 255.
        /// </summary>
        [Display(Description = "Colunas")]
        public byte Colunas { get; set; }

        [Display(Description = "Espaço Linhas")]
        public byte EspacoLinhas { get; set; }

        [Display(Description = "Linhas Pular")]
        public byte LinhasPular { get; set; }

        [Display(Description = "Qtde. Vias")]
        public byte QtdeVias { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }

        public virtual dbo.Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // HH gives a 24-hour clock, so the string has no AM/PM marker and the setter below can
            // parse it back.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parsing reads pt-BR (day first) whatever the current culture, so a string written
            // by the getter reads back correctly.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string ModeloFormatado
        {
            // Passes the byte code to GenericEnum to get the text for the matching
            // ImpressoraModelo value.
            get { return GenericEnum<ImpressoraModelo>.GetDescription(Modelo); }
        }

        [NotMapped]
        public string FormatoFormatado
        {
            // Widens Formato to int first, then gets its ImpressoraFormato text the same way.
            get { return GenericEnum<ImpressoraFormato>.GetDescription(Convert.ToInt32(Formato)); }
        }

        /// <summary>
        /// Not stored; holds the establishment's GUID as text alongside the numeric
        /// EstabelecimentoID.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
    }
}
