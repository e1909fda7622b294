/*
 * Maps a financial account of a company: optional bank, agency and account data, several flags and
 * an opening balance, with collections linking it to collecting agents, establishments, users and
 * the payments made through it. FormaPagamento points here through ContaFinanceiraID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;

namespace Models.Financeiro
{
    [Table("Financeiro.ContaFinanceira")]
    public class ContaFinanceira
    {
        /// <summary>
        /// The constructor fills three of the four collections; Contas is left null on a new
        /// instance until it is assigned or loaded.
        /// </summary>
        public ContaFinanceira()
        {
            this.ContaFinanceiraAgenteCobrador = new HashSet<ContaFinanceiraAgenteCobrador>();
            this.ContaFinanceiraEstabelecimento = new HashSet<ContaFinanceiraEstabelecimento>();
            this.ContaFinanceiraUsuario = new HashSet<ContaFinanceiraUsuario>();
        }

        /// <summary>
        /// An int key, matched by the int? ContaFinanceiraID of FormaPagamento.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public byte Status { get; set; }
        public int EmpresaID { get; set; }
        public bool Ativo { get; set; }
        public string BancoCodigo { get; set; }
        /// <summary>
        /// Nullable, so Banco is null for an account with no bank; BancoCodigo is a separate text
        /// field that this class does not keep in step with BancoID.
        /// </summary>
        public int? BancoID { get; set; }
        public bool Boleto { get; set; }
        public bool ContaBancaria { get; set; }
        public string ContaBancariaAgencia { get; set; }
        public string ContaBancariaAgenciaDV { get; set; }
        public string ContaBancariaConta { get; set; }
        public string ContaBancariaContaDV { get; set; }
        public string ContaBancariaGerente { get; set; }
        public string ContaBancariaOperacao { get; set; }
        public string ContaBancariaTelefone { get; set; }
        public byte? ContaBancariaTipo { get; set; }
        public bool ContaCaixaPDV { get; set; }
        public string ContaContabil { get; set; }
        public string Nome { get; set; }
        public decimal SaldoInicial { get; set; }

        [ForeignKey("BancoID")]
        public virtual Models.dbo.Banco Banco { get; set; }
        public virtual ICollection<ContaFinanceiraAgenteCobrador> ContaFinanceiraAgenteCobrador { get; set; }
        public virtual ICollection<ContaFinanceiraEstabelecimento> ContaFinanceiraEstabelecimento { get; set; }
        public virtual ICollection<ContaFinanceiraUsuario> ContaFinanceiraUsuario { get; set; }
        /// <summary>
        /// Payments made through this account (ContaPagamento.ContaFinanceira).
        /// </summary>
        public virtual ICollection<ContaPagamento> Contas { get; set; }

        [NotMapped]
        public string EdicaoFormatado
        {
            // Formats day first with seconds; the setter reads text back with pt-BR rules, where
            // the day also comes first, a null string giving DateTime.MinValue and unreadable text
            // throwing FormatException.
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
