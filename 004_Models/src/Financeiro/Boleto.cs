/*
 * Maps a Boleto row to the Financeiro.Boleto table through Entity Framework attributes. It has
 * scalar columns, foreign keys to company, establishment, person, bank, financial account,
 * collecting agent and discount, and a child collection of BoletoItem rows. Derived and input-only
 * values sit in NotMapped properties that are never stored. TrackChanges and SkipTracking tag the
 * class and chosen fields with labels and kinds as metadata.
 */
using Enumerador;
using Enumerador.Financeiro;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [TrackChanges("Boletos", "Financeiro/Boleto")]
    [Table("Financeiro.Boleto")]
    public class Boleto
    {
        public Boleto()
        {
            // The item set starts empty rather than null, so a new boleto can take items before it
            // is saved. BoletoItem does not override Equals, so the HashSet tells items apart by
            // reference.
            BoletoItem = new HashSet<BoletoItem>();
        }

        #region Campos

        /// <summary>
        /// By Entity Framework convention, a long key named ID is generated by the database, so a
        /// new object reads 0 here until it is saved.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }
        [SkipTracking(false)]
        public long PessoaID { get; set; }
        [SkipTracking(false)]
        public int BancoID { get; set; }
        [Display(Description = "Agência")]
        public string Agencia { get; set; }
        public string Conta { get; set; }
        public string Cedente { get; set; }
        [SkipTracking(false)]
        public string CedenteNome { get; set; }
        [Display(Description = "Cedente CNPJ")]
        public string CedenteDocumento { get; set; }
        public string Carteira { get; set; }
        public bool Aceite { get; set; }
        [SkipTracking(false)]
        public int ContaFinanceiraID { get; set; }
        [SkipTracking(false)]
        public int ContaFinanceiraAgenteCobradorID { get; set; }
        /// <summary>
        /// This key is nullable, so a boleto can exist with no DescontoEncargo, and that navigation
        /// then loads as null. The int keys above are not nullable, so those relationships are
        /// required.
        /// </summary>
        [SkipTracking(false)]
        public int? DescontoEncargoID { get; set; }
        [Display(Description = "Emissão")]
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime Emissao { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime Processamento { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime Vencimento { get; set; }
        /// <summary>
        /// Pagamento is the only nullable date, so it alone can hold no value. Emissao,
        /// Processamento and Vencimento always carry a date, which is DateTime.MinValue if never
        /// set.
        /// </summary>
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime? Pagamento { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Monetario)]
        public decimal Valor { get; set; }
        [Display(Description = "Nosso Número")]
        public string NossoNumero { get; set; }
        [Display(Description = "Linha Digitável")]
        public string LinhaDigitavel { get; set; }
        [Display(Description = "Código de Barras")]
        public string CodigoDeBarras { get; set; }
        [SkipTracking(false)]
        public byte Situacao { get; set; }
        [Display(Description = "Instruções")]
        public string Instrucoes { get; set; }
        public string UrlBoleto { get; set; }
        public string UrlLink { get; set; }

        #endregion
        #region Navegação

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Banco Banco { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual ContaFinanceiraAgenteCobrador ContaFinanceiraAgenteCobrador { get; set; }
        public virtual DescontoEncargo DescontoEncargo { get; set; }
        public virtual ICollection<BoletoItem> BoletoItem { get; set; }

        /// <summary>
        /// Computed on every read from the stored Situacao byte through GenericEnum with
        /// BoletoSituacao. It has no setter and is not stored, so changing Situacao changes it at
        /// once.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<BoletoSituacao>.GetDescription(Situacao); } }

        #endregion
        #region Extra

        /// <summary>
        /// FormaPagamentoID and BoletoPraCadaConta are NotMapped, so they carry values only in
        /// memory and come back as 0 and false from any load.
        /// </summary>
        [NotMapped]
        public int FormaPagamentoID { get; set; }
        [NotMapped]
        public bool BoletoPraCadaConta { get; set; }

        #endregion
    }
}
