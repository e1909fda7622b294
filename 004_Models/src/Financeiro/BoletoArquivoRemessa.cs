/*
 * Models a remessa file and the boletos in it as two Entity Framework entities.
 * BoletoArquivoRemessa holds the layout, the bank and account data with check digits, the file
 * text in Arquivo and a total, and it owns a collection of BoletoArquivoRemessaItem rows. Each
 * item joins one remessa to one Boleto through its two long key columns. Nothing in these classes
 * stops the same BoletoID from appearing in items of more than one remessa.
 */
using Enumerador.Financeiro;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [TrackChanges("Arquivo Remessa", "Financeiro/BoletoArquivoRemessa")]
    [Table("Financeiro.BoletoArquivoRemessa")]
    public class BoletoArquivoRemessa
    {
        public BoletoArquivoRemessa()
        {
            // Starting with an empty set lets callers add items to a new remessa before it is
            // saved, without null checks.
            BoletoArquivoRemessaItem = new HashSet<BoletoArquivoRemessaItem>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }
        public string Layout { get; set; }
        [SkipTracking(false)]
        public int ContaFinanceiraID { get; set; }
        [SkipTracking(false)]
        public int ContaFinanceiraAgenteCobradorID { get; set; }
        [SkipTracking(false)]
        public int BancoID { get; set; }
        [Display(Description = "Agência")]
        public string Agencia { get; set; }
        [Display(Description = "Agência DV")]
        public string AgenciaDV { get; set; }
        public string Conta { get; set; }
        [Display(Description = "Conta DV")]
        public string ContaDV { get; set; }
        [SkipTracking(false)]
        public string Arquivo { get; set; }
        /// <summary>
        /// Total is a stored column, and nothing here sums it from the items' boletos, so code that
        /// changes the items has to keep it in step.
        /// </summary>
        [Display(Description = "Total")]
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.Monetario)]
        public decimal Total { get; set; }

        //NAVEGAÇÃO

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual ContaFinanceiraAgenteCobrador ContaFinanceiraAgenteCobrador { get; set; }
        public virtual Models.dbo.Banco Banco { get; set; }
        public virtual ICollection<BoletoArquivoRemessaItem> BoletoArquivoRemessaItem { get; set; }
    }

    /// <summary>
    /// A plain join row with no TrackChanges tag. EF treats BoletoArquivoRemessaID and BoletoID as
    /// the foreign keys behind its two navigations.
    /// </summary>
    [Table("Financeiro.BoletoArquivoRemessaItem")]
    public class BoletoArquivoRemessaItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long BoletoArquivoRemessaID { get; set; }
        public long BoletoID { get; set; }

        //NAVEGAÇÃO

        public virtual BoletoArquivoRemessa BoletoArquivoRemessa { get; set; }
        public virtual Boleto Boleto { get; set; }
    }
}
