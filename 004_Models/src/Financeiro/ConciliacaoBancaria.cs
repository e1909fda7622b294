/*
 * Describes one bank reconciliation run as an Entity Framework entity: the company, establishment,
 * financial account and bank it covers, the Inicio to Fim period, its situation and user, plus the
 * reconciled and unreconciled transactions attached to it. Mapped columns are persisted, while
 * members marked NotMapped are either computed on read from stored fields or carry values that
 * callers set and that are never saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Financeiro;
using dbo = Models.dbo;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoBancaria")]
    public class ConciliacaoBancaria
    {
        /// <summary>
        /// Starts both transaction collections as empty sets, so transactions can be added to a new
        /// run at once without null checks.
        /// </summary>
        public ConciliacaoBancaria()
        {
            this.ConciliacaoBancariaTransacao = new HashSet<ConciliacaoBancariaTransacao>();
            this.ConciliacaoBancariaTransacaoNaoConciliada = new HashSet<ConciliacaoBancariaTransacaoNaoConciliada>();
        }

        [Key]
        public Int32 ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public Byte Status { get; set; }
        public Byte Tipo { get; set; }
        public Int32 EmpresaID { get; set; }

        [SkipTracking(false)]
        [Display(Name = "Estabelecimento")]
        public Int64 EstabelecimentoID { get; set; }
        public Int32 ContaFinanceiraID { get; set; }
        /// <summary>
        /// These three keys are nullable, so a run may have no payment method, account plan or
        /// result center.
        /// </summary>
        public Int32? FormaPagamentoID { get; set; }
        public Int64? PlanoContaID { get; set; }
        public Int64? CentroResultadoID { get; set; }
        [Display(Description = "Banco")]
        public Int32 BancoID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        [Display(Description = "Situação")]
        public Byte Situacao { get; set; }
        public Int64 UsuarioID { get; set; }
        public Boolean SomenteContaPaga { get; set; }

        /// <summary>
        /// Not saved with the row, so a value set here is lost once the instance is loaded again.
        /// </summary>
        [NotMapped]
        public Boolean PassarTransacaoDuplicada { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }
        public virtual dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual FormaPagamento FormaPagamento { get; set; }
        public virtual PlanoConta PlanoConta { get; set; }
        public virtual CentroResultado CentroResultado { get; set; }
        public virtual dbo.Pessoa Usuario { get; set; }
        public virtual dbo.Banco Banco { get; set; }
        public virtual ICollection<ConciliacaoBancariaTransacao> ConciliacaoBancariaTransacao { get; set; }
        public virtual ICollection<ConciliacaoBancariaTransacaoNaoConciliada> ConciliacaoBancariaTransacaoNaoConciliada { get; set; }


        #region NotMapped
        /// <summary>
        /// Computed on every read from the stored Situacao byte through GenericEnum with
        /// ConciliacaoBancariaSituacao; it has no setter and no column.
        /// </summary>
        [Display(Description = "Situacao")]
        [NotMapped]
        public String SituacaoNome { get { return GenericEnum<ConciliacaoBancariaSituacao>.GetDescription(Situacao); } }

        /// <summary>
        /// Not loaded from the database; it stays null unless the caller sets it.
        /// </summary>
        [NotMapped]
        public String BancoNome { get; set; }
        
        [NotMapped]
        public String EstabelecimentoNome { get; set; }

        /// <summary>
        /// ToShortDateString follows the current thread culture, so the same Inicio gives different
        /// text under different cultures.
        /// </summary>
        [NotMapped]
        public String InicioFormatado { get { return this.Inicio.ToShortDateString(); } }

        [NotMapped]
        public String FimFormatado { get { return this.Fim.ToShortDateString(); } }

        [NotMapped]
        public Boolean Finalizar { get; set; }
        #endregion
    }
}
