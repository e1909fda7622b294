/*
 * Maps a cheque to Financeiro.Cheque for Entity Framework, with two separate references to Pessoa:
 * one through PessoaID and one, Titular, through TitularID. Names such as TitularNome and
 * BancoNome are stored columns beside their keys, not read from the navigations, so they keep
 * whatever text was written. Situacao is stored as a byte and shown as text through GenericEnum.
 */
using Enumerador;
using Enumerador.Financeiro;
using Models.dbo;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [TrackChanges("Cheques", "Financeiro/Cheque")]
    [Table("Financeiro.Cheque")]
    public class Cheque
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime Entrada { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Data)]
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
        [SkipTracking(false)]
        public string Numero { get; set; }
        /// <summary>
        /// EF pairs Titular with TitularID by name, so Titular loads the Pessoa in this column,
        /// apart from the one in PessoaID. The two columns may hold the same value.
        /// </summary>
        [SkipTracking(false)]
        public long TitularID { get; set; }
        public string TitularNome { get; set; }
        public string CMC7 { get; set; }
        [SkipTracking(false)]
        public int BancoID { get; set; }
        public string BancoNome { get; set; }
        public string Agencia { get; set; }
        public string Conta { get; set; }
        public long PessoaID { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        /// <summary>
        /// ContaFinanceiraID is nullable, so a cheque can have no ContaFinanceira, and that
        /// navigation then loads as null.
        /// </summary>
        public int? ContaFinanceiraID { get; set; }
        [SkipTracking(false)]
        public byte Situacao { get; set; }
        public string Contato { get; set; }
        /// <summary>
        /// Compensado is nullable, so it holds no date until set, unlike Entrada and Vencimento,
        /// which always carry one.
        /// </summary>
        public DateTime? Compensado { get; set; }
        [Display(Description = "Observacao")]
        public string Observacao { get; set; }

        //NAVEGAÇÃO

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Models.dbo.Pessoa Titular { get; set; }
        public virtual Models.dbo.Banco Banco { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }

        /// <summary>
        /// Text for Situacao through GenericEnum with ChequeSituacao, computed on each read and
        /// never stored.
        /// </summary>
        [NotMapped]
        public string SituacaoNome { get { return GenericEnum<ChequeSituacao>.GetDescription(Situacao); } }
    }
}
