/*
 * Maps the header row of a Financeiro.ConciliacaoFinanceira for an EmpresaID and EstabelecimentoID
 * over Inicio to Fim. It holds stored decimal totals, an extract count and optional
 * administradora, account and PlanoConta keys. It owns five child collections (Item, ItemAjuste,
 * ItemNaoConciliadas, ItemNaoEncontrada and ItemJaConciliadas), each linked back by
 * ConciliacaoFinanceiraID. Four read-only [NotMapped] properties turn byte codes into descriptions
 * through GenericEnum, and Finalizar is a settable flag with no column.
 */
using Enumerador;
using Enumerador.Financeiro;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ConciliacaoFinanceira")]
    public class ConciliacaoFinanceira
    {
        /// <summary>
        /// All five collections start as empty HashSets. A new header can take children of any kind
        /// before it is saved, and none is null unless it is later replaced.
        /// </summary>
        public ConciliacaoFinanceira()
        {
            this.ConciliacaoFinanceiraItem = new HashSet<ConciliacaoFinanceiraItem>();
            this.ConciliacaoFinanceiraItemNaoConciliadas = new HashSet<ConciliacaoFinanceiraItemNaoConciliadas>();
            this.ConciliacaoFinanceiraItemNaoEncontrada = new HashSet<ConciliacaoFinanceiraItemNaoEncontrada>();
            this.ConciliacaoFinanceiraItemJaConciliadas = new HashSet<ConciliacaoFinanceiraItemJaConciliadas>();
            this.ConciliacaoFinanceiraItemAjuste = new HashSet<ConciliacaoFinanceiraItemAjuste>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// Tipo, Situacao, PeriodoTipo and Conciliador have description getters below, but Por has
        /// none.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Situacao { get; set; }
        public byte PeriodoTipo { get; set; }

        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        /// <summary>
        /// Every total is stored as given. No property here derives TotalDiferenca, TotalReceber or
        /// TotalLiquidoExtrato from the others, so each holds whatever was assigned.
        /// </summary>
        public decimal Total { get; set; }
        public decimal TotalTaxaAdministracao { get; set; }
        public decimal TotalTaxaAntecipacao { get; set; }
        public decimal TotalReceber { get; set; }
        public decimal TotalValorExtrato { get; set; }
        public decimal TotalDiferenca { get; set; }
        public decimal TotalTaxaAdministracaoExtrato { get; set; }
        public decimal TotalTaxaAntecipacaoExtrato { get; set; }
        public decimal TotalAjusteCredito { get; set; }
        public decimal TotalAjusteDebito { get; set; }
        public decimal TotalLiquidoExtrato { get; set; }

        /// <summary>
        /// QtdeExtrato is an int count. AgenteCobradorID and ContaFinanceiraID are int?, while the
        /// other optional keys are long?.
        /// </summary>
        public int QtdeExtrato { get; set; }
        public long? AdministradoraID { get; set; }
        public int? AgenteCobradorID { get; set; }
        /// <summary>
        /// DataConciliacao is nullable, so a header can exist without it, while Inicio and Fim are
        /// required.
        /// </summary>
        public DateTime? DataConciliacao { get; set; }
        public int? ContaFinanceiraID { get; set; }

        /// <summary>
        /// The PlanoConta and Conta keys come in sets: a plain set, an Antecipacao set, and Ajuste
        /// and AjusteDebito keys, each with a PlanoContaResultado counterpart. AntecipacaoSeparado
        /// is a flag stored beside them, and this class does not tie it to which keys are filled.
        /// </summary>
        public long? PlanoContaID { get; set; }
        public long? ContaID { get; set; }
        public bool AntecipacaoSeparado { get; set; }
        public long? PlanoContaAntecipacaoID { get; set; }
        public long? ContaAntecipacaoID { get; set; }
        public long? ContaAjusteDebitoID { get; set; }
        public long? PlanoContaAjusteID { get; set; }
        public long? PlanoContaResultadoID { get; set; }
        public long? PlanoContaResultadoAntecipacaoID { get; set; }
        public long? PlanoContaResultadoAjusteDebitoID { get; set; }
        public byte Por { get; set; }
        public byte Conciliador { get; set; }

        /// <summary>
        /// Administradora is a Pessoa navigation, paired by name with AdministradoraID above.
        /// </summary>
        public virtual Pessoa Administradora { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        public virtual ICollection<ConciliacaoFinanceiraItem> ConciliacaoFinanceiraItem { get; set; }
        public virtual ICollection<ConciliacaoFinanceiraItemAjuste> ConciliacaoFinanceiraItemAjuste { get; set; }
        public virtual ICollection<ConciliacaoFinanceiraItemNaoConciliadas> ConciliacaoFinanceiraItemNaoConciliadas { get; set; }
        public virtual ICollection<ConciliacaoFinanceiraItemNaoEncontrada> ConciliacaoFinanceiraItemNaoEncontrada { get; set; }
        public virtual ICollection<ConciliacaoFinanceiraItemJaConciliadas> ConciliacaoFinanceiraItemJaConciliadas { get; set; }


        [NotMapped]
        public string TipoNome
        {
            // Each of these getters calls GenericEnum.GetDescription on every read, with the
            // stored byte and the named enum type; nothing is cached.
            get { return GenericEnum<ConciliacaoFinanceiraTipo>.GetDescription(Tipo); }
        }

        [NotMapped]
        public string SituacaoNome
        {
            get { return GenericEnum<ConciliacaoFinanceiraSituacao>.GetDescription(Situacao); }
        }

        [NotMapped]
        public string PeriodoTipoNome
        {
            get { return GenericEnum<ConciliacaoFinanceiraPeriodo>.GetDescription(PeriodoTipo); }
        }
        [NotMapped]
        public string ConciliadorNome
        {
            get { return GenericEnum<ConciliacaoFinanceiraConciliador>.GetDescription(Conciliador); }
        }

        /// <summary>
        /// Finalizar has a setter but no column, so it lives only on the instance it was set on.
        /// </summary>
        [NotMapped]
        public bool Finalizar { get; set; }
    }
}
