/*
 * Turns account records (Conta) into ContaViewModel objects for display, copying fields one by
 * one. The list overload fills more fields than the single-record overload, including the last
 * payment date, the payment method name, the establishment name, the GUID and the reconciliation
 * type.
 */
using Infra.Resource;
using Models.Financeiro;
using ContaPagamentoSituacao = Enumerador.Financeiro.ContaPagamentoSituacao;
using ConciliacaoBancariaTipo = Enumerador.Financeiro.ConciliacaoBancariaTipo;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Financeiro;

namespace Business.Financeiro
{
    public class ContaBusiness
    {
        /// <summary>
        /// Produces one view model per input account, in input order; an empty list gives an empty
        /// list.
        /// </summary>
        public static List<ContaViewModel> ConverteModelEmViewModel(List<Conta> contas)
        {
            List<ContaViewModel> contasViewModel = new List<ContaViewModel>();

            foreach (var conta in contas)
            {
                // Only the first payment whose Situacao equals Ativo is used. If there is none,
                // UltimoPagamento ends up null and the payment method falls through to the next
                // rule.
                var contaPagamento = conta.ContaPagamento.FirstOrDefault(c => c.Situacao == (byte)ContaPagamentoSituacao.Ativo);

                // Marks every entry with the Conta reconciliation type. FormaPagamentoNome takes
                // the forecast payment method when PrevisaoFormaPagamentoID is set, then the
                // active payment's method, and otherwise an empty string. Estabelecimento must be
                // loaded, because its Nome is read without a null test.
                ContaViewModel viewModel = new ContaViewModel()
                {
                    TipoConciliacaoBancaria = (short)ConciliacaoBancariaTipo.Conta,
                    ID = conta.ID,
                    Situacao = conta.Situacao,
                    Tipo = conta.Tipo,
                    Inclusao = conta.Inclusao,
                    Emissao = conta.Emissao,
                    Vencimento = conta.Vencimento,
                    UltimoPagamento = contaPagamento?.Data,
                    Valor = conta.Valor,
                    Desconto = conta.Desconto,
                    Acrescimo = conta.Acrescimo,
                    Total = conta.Total,
                    Historico = conta.Historico,
                    Documento = conta.Documento,
                    Parcela = conta.Parcela,
                    Parcelas = conta.Parcelas,
                    PlanoContaNome = conta.PlanoContaNome,
                    PessoaID = conta.PessoaID,
                    PessoaNome = conta.PessoaNome,
                    FormaPagamentoNome = conta.PrevisaoFormaPagamentoID != null ? conta.PrevisaoFormaPagamento.Nome : contaPagamento != null ? contaPagamento.FormaPagamento.Nome : "",
                    CentroResultadoNome = conta.CentroResultadoNome,
                    TipoDocumentoNome = conta.TipoDocumento != null ? conta.TipoDocumento.Nome : "",
                    TotalPago = conta.TotalConta,
                    EstabelecimentoNome = conta.Estabelecimento.Nome,
                    GUID = conta.GUID
                };

                contasViewModel.Add(viewModel);
            }

            return contasViewModel;
        }

        /// <summary>
        /// Leaves TipoConciliacaoBancaria, UltimoPagamento, FormaPagamentoNome, EstabelecimentoNome
        /// and GUID at their defaults; use the list overload when those fields are needed.
        /// </summary>
        public static ContaViewModel ConverteModelEmViewModel(Conta conta)
        {
            ContaViewModel contaViewModel = new ContaViewModel()
            {
                ID = conta.ID,
                Situacao = conta.Situacao,
                Tipo = conta.Tipo,
                Inclusao = conta.Inclusao,
                Emissao = conta.Emissao,
                Vencimento = conta.Vencimento,
                Valor = conta.Valor,
                Desconto = conta.Desconto,
                Acrescimo = conta.Acrescimo,
                Total = conta.Total,
                Historico = conta.Historico,
                Documento = conta.Documento,
                Parcela = conta.Parcela,
                Parcelas = conta.Parcelas,
                PlanoContaNome = conta.PlanoContaNome,
                PessoaID = conta.PessoaID,
                PessoaNome = conta.PessoaNome,
                CentroResultadoNome = conta.CentroResultadoNome,
                TipoDocumentoNome = conta.TipoDocumento != null ? conta.TipoDocumento.Nome : "",
                TotalPago = conta.TotalConta
            };

            return contaViewModel;
        }
    }
}
