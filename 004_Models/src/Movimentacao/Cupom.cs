/*
 * Describes a discount coupon: its type and discount kind, the amount, an optional validity
 * period, an optional usage cap, a minimum value and the weekdays it applies on. The coupon is
 * linked to neighbourhoods, establishments and people through CupomBairro, CupomEstabelecimento
 * and CupomPessoa rows, whose collections the constructor starts empty. Unmapped members hold
 * formatted or form-bound text and are not stored.
 */
using Enumerador;
using Enumerador.Movimentacao;
using Enumerador.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Cupom", "Movimentacao/Cupom")]
    [Table("Movimentacao.Cupom")]
    public class Cupom
    {
        public Cupom()
        {
            this.CupomBairro = new HashSet<CupomBairro>();
            this.CupomEstabelecimento = new HashSet<CupomEstabelecimento>();
            this.CupomPessoa = new HashSet<CupomPessoa>();
        }

        //Atributos
        [Key]
        public Int32 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(AuditoriaCampoTipo.GenericSemCopy)]
        public bool Ativo { get; set; }
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres"), Display(Description = "Código")]
        public string Codigo { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        /// <summary>
        /// Tipo and TipoDesconto are stored as bytes and turned into text by TipoNome and
        /// TipoDescontoNome.
        /// </summary>
        public byte Tipo { get; set; }
        public byte TipoDesconto { get; set; }
        public decimal Desconto { get; set; }
        /// <summary>
        /// The nullable start and end below go with this flag.
        /// </summary>
        public bool TemPeriodoValidade { get; set; }
        public DateTime? TemPeriodoValidadeInicio { get; set; }
        public DateTime? TemPeriodoValidadeFim { get; set; }
        public bool TemQuantidadeMaximaUsadoParaValidade { get; set; }
        /// <summary>
        /// A byte, so the cap ranges from 0 to 255.
        /// </summary>
        public byte TemQuantidadeMaximaUsadoParaValidadeQuantidade { get; set; }
        public decimal ValorMinimo { get; set; }
        public bool AplicarNoTotal { get; set; }
        /// <summary>
        /// One flag per weekday, Sunday first.
        /// </summary>
        public bool Domingo { get; set; }
        public bool SegundaFeira { get; set; }
        public bool TercaFeira { get; set; }
        public bool QuartaFeira { get; set; }
        public bool QuintaFeira { get; set; }
        public bool SextaFeira { get; set; }
        public bool Sabado { get; set; }

        //Relacionamento
        public Models.dbo.Empresa Empresa { get; set; }
        public virtual ICollection<CupomBairro> CupomBairro { get; set; }
        public virtual ICollection<CupomEstabelecimento> CupomEstabelecimento { get; set; }
        public virtual ICollection<CupomPessoa> CupomPessoa { get; set; }

        //Não mapeados
        [NotMapped]
        public string InclusaoFormatado { get { return Convert.ToDateTime(this.Inclusao).ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string EdicaoFormatado { get { return Convert.ToDateTime(this.Edicao).ToString("dd/MM/yyyy HH:mm:ss"); } set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string AtivoFormatado { get { return this.Ativo ? "Sim" : "Não"; } }
        [NotMapped]
        public string TipoNome => GenericEnum<CupomTipo>.GetDescription(this.Tipo);
        [NotMapped]
        public string TipoDescontoNome => GenericEnum<CupomTipoDesconto>.GetDescription(this.TipoDesconto);
        /// <summary>
        /// Plain strings with no link in this class to TemPeriodoValidadeInicio or
        /// TemPeriodoValidadeFim, so setting them does not change the stored period.
        /// </summary>
        [NotMapped]
        public string Inicio { get; set; }
        [NotMapped]
        public string InicioHora { get; set; }
        [NotMapped]
        public string Fim { get; set; }
        [NotMapped]
        public string FimHora { get; set; }
    }
}
