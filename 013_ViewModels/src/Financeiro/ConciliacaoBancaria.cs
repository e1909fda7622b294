/*
 * Shapes a bank reconciliation for display. The main view model holds the statement header, its
 * imported transactions and the accounts split into reconciled and unreconciled lists, and derives
 * counts, sums and text from those lists on every read. The filter class carries search criteria.
 * The establishment class carries a value and a nature per establishment, PanoContaID and
 * CentroResultadoID. The constructor fills three of the five lists, so the other two are null
 * until assigned.
 */
using Enumerador;
using Enumerador.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Financeiro
{
    public class ConciliacaoBancariaViewModel
    {
        /// <summary>
        /// Situation of a bank statement import; the numbers line up with ConciliacaoBancariaSituacao
        /// and, for Finalizado, with the reconciled state of an account.
        /// </summary>
        public enum TiposSituacao
        {
            /// <summary>
            /// Value 3 is skipped, so casting the byte Situacao to this enum gives an undefined
            /// member for 3 or for anything above 6.
            /// </summary>
            NaoImportado = 0,
            Importado = 1,
            Finalizado = 2,
            Estornado = 4,
            Auditado = 5,
            NaoAuditado = 6
        }

        /// <summary>
        /// Creates empty lists for the transactions and both account lists so the Qtde and Total
        /// properties work on a new object; ConciliacaoBancariaTransacaoAutomatica and
        /// ContasContaFinanceira stay null.
        /// </summary>
        public ConciliacaoBancariaViewModel()
        {
            ConciliacaoBancariaTransacao = new List<ConcilicaoBancariaTransacaoViewModel>();
            ContasConciliadas = new List<ContaViewModel>();
            ContasNaoConciliadas = new List<ContaViewModel>();
        }

        public int ID { get; set; }

        public int EstabelecimentoID { get; set; }

        public int BancoID { get; set; }

        public string PessoaApelido { get; set; }

        public string PessoaNome { get; set; }

        public int ContaFinanceiraID { get; set; }

        public DateTime Inicio { get; set; }

        public DateTime Fim { get; set; }

        public byte Tipo { get; set; }

        public byte Situacao { get; set; }

        public bool SomenteContaPaga { get; set; }

        public DateTime Inclusao { get; set; }

        public virtual ICollection<ConcilicaoBancariaTransacaoViewModel> ConciliacaoBancariaTransacao { get; set; }

        public List<ConcilicaoBancariaTransacaoViewModel> ConciliacaoBancariaTransacaoAutomatica { get; set; }

        public List<ContaViewModel> ContasContaFinanceira { get; set; }

        public List<ContaViewModel> ContasConciliadas { get; set; }

        public List<ContaViewModel> ContasNaoConciliadas { get; set; }

        public string SituacaoNome
        {
            // Passes the raw Situacao byte to GenericEnum typed on ConciliacaoBancariaSituacao
            // rather than on TiposSituacao, so the text comes from that other enum.
            get { return GenericEnum<ConciliacaoBancariaSituacao>.GetDescription(Situacao); }
        }

        public string BancoNome { get; set; }

        public string EstabelecimentoNome { get; set; }

        public string Identificador { get; set; }

        public string ContaFinanceiraNome { get; set; }

        public string InicioFormatado
        {
            // ToShortDateString follows the current culture, unlike InclusaoFormatado, which uses
            // a fixed pattern that includes seconds.
            get { return Inicio.ToShortDateString(); }
        }

        public string FimFormatado
        {
            get { return Fim.ToShortDateString(); }
        }

        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
        }

        public int ContasConciliadasQtde
        {
            // Requires ContasConciliadas to be non-null; the constructor guarantees that unless a
            // caller replaces the list with null.
            get { return ContasConciliadas.Count; }
        }

        public int ContasNaoConciliadasQtde
        {
            get { return ContasNaoConciliadas.Count; }
        }

        public decimal ContasConciliadasTotal
        {
            // Sums the stored account values on every read; an empty list gives 0, and accounts of
            // 100.00 and 50.50 give 150.50.
            get { return ContasConciliadas.Sum(s => s.Valor); }
        }

        public decimal ContasNaoConciliadasTotal
        {
            get { return ContasNaoConciliadas.Sum(s => s.Valor); }
        }

        public string ContasConciliadasTotalFormatado
        {
            get { return ContasConciliadasTotal.ToString("N"); }
        }

        public string ContasNaoConciliadasTotalFormatado
        {
            get { return ContasNaoConciliadasTotal.ToString("N"); }
        }

        public string Pessoa
        {
            get
            {
                // Only a null nickname falls back to PessoaNome; an empty nickname is returned as
                // an empty string.
                if (PessoaApelido == null)
                    return PessoaNome;

                return PessoaApelido.ToString();
            }
        }
    }
    public class ConciliacaoBancariaFiltrosViewModel
    {
        /// <summary>
        /// The ids here use different widths from ConciliacaoBancariaViewModel, for example
        /// estabelecimentoId is long here but EstabelecimentoID is int there, so copying between
        /// them needs casts.
        /// </summary>
        public int empresaId { get; set; }

        public long estabelecimentoId { get; set; }

        public byte tipo { get; set; }

        public DateTime inicio { get; set; }

        public DateTime fim { get; set; }

        public byte situacao { get; set; }

        public byte conciliador { get; set; }

        public long administradoraId { get; set; }

        public long contaFinanceiraId { get; set; }
    }

    public class ConciliacaoBancariaEstabelecimentoViewModel
    {
        public string EstabelecimentoCodigo { get; set; }

        public long EstabelecimentoID { get; set; }

        public long PanoContaID { get; set; }

        public long CentroResultadoID { get; set; }

        public decimal Valor { get; set; }

        public byte Natureza { get; set; }
    }
}
