/*
 * Builds bank slips for receivables with the Boleto2Net library. GeraBoleto first finds the
 * payment form's collecting agent, then the agent's financial account and its bank, and stops with
 * an exception when any of these is missing. It raises the agent's NossoNumero by one on the agent
 * entity itself. It then sets up the bank with the agent's account data and has the library
 * compute the slip, taking the payer from GerarSacado. The returned Boleto is not added to the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enumerador.Financeiro;
using Models;
using Models.Financeiro;

namespace Repository.Financeiro
{
    /// <summary>
    /// Bank slips (Boleto): the payer taken from the person and a new slip computed for a receivable
    /// through the bank-slip library.
    /// </summary>
    public class BoletoRepository : GenericRepository<Boleto>
    {
        public BoletoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// The payer of a slip: the company name (or the name), the CNPJ (or CPF) and the main
        /// address (EnderecoTipo.Principal), or the first address the person has.
        /// </summary>
        public Boleto2Net.Sacado GerarSacado(Models.dbo.Pessoa pessoa)
        {
            // A person with no address collection gets a blank Boleto2Net.Endereco rather than a
            // null address.
            var endereco = pessoa.PessoaEndereco == null ? null : (pessoa.PessoaEndereco.FirstOrDefault(x => x.Tipo == (byte)Enumerador.dbo.EnderecoTipo.Principal) ?? pessoa.PessoaEndereco.FirstOrDefault());

            // An empty company name falls back to the name, and an empty CNPJ to the CPF. City and
            // UF become "" when the municipality or its state is missing.
            return new Boleto2Net.Sacado
            {
                Nome = string.IsNullOrEmpty(pessoa.RazaoSocial) ? pessoa.Nome : pessoa.RazaoSocial,
                CPFCNPJ = string.IsNullOrEmpty(pessoa.CNPJ) ? pessoa.CPF : pessoa.CNPJ,
                Endereco = endereco == null ? new Boleto2Net.Endereco() : new Boleto2Net.Endereco
                {
                    LogradouroEndereco = endereco.Logradouro,
                    LogradouroNumero = endereco.Numero,
                    LogradouroComplemento = endereco.Complemento,
                    Bairro = endereco.Bairro,
                    Cidade = endereco.Municipio != null ? endereco.Municipio.Nome : "",
                    UF = endereco.Municipio != null && endereco.Municipio.UF != null ? endereco.Municipio.UF.Sigla : "",
                    CEP = endereco.CEP
                }
            };
        }

        /// <summary>
        /// Builds the slip of a receivable from the payment form's collecting agent: the agent's
        /// next nosso número (stored back on the agent), the bank account of its financial account,
        /// and the barcode and typeable line computed from them. The slip is returned unsaved.
        /// </summary>
        public Boleto GeraBoleto(DateTime emissao, DateTime vencimento, FormaPagamento formaPagamento, Conta conta, Models.Seguranca.Usuario usuario, int? descontoEncargoID)
        {
            // A navigation property that is already loaded is used first. Otherwise the ID is
            // looked up. With neither, the agent is null and the next check throws.
            var agente = formaPagamento.ContaFinanceiraAgenteCobrador
                ?? (formaPagamento.ContaFinanceiraAgenteCobradorID.HasValue ? context.ContaFinanceiraAgenteCobrador.FirstOrDefault(f => f.ID == formaPagamento.ContaFinanceiraAgenteCobradorID.Value) : null);

            if (agente == null)
                throw new Exception("Forma de pagamento sem agente cobrador para emissão de boleto");

            // The same pattern applies here: the loaded account is used first, then a lookup by
            // the agent's ContaFinanceiraID.
            var contaFinanceira = agente.ContaFinanceira ?? context.ContaFinanceira.FirstOrDefault(f => f.ID == agente.ContaFinanceiraID);

            if (contaFinanceira == null || !contaFinanceira.BancoID.HasValue)
                throw new Exception("Conta financeira do agente cobrador sem banco");

            var banco = contaFinanceira.Banco ?? context.Banco.FirstOrDefault(f => f.ID == contaFinanceira.BancoID.Value);

            long ultimoNossoNumero;
            // Only the digits of the stored number are kept, so "00-123" parses as 123 and the
            // agent gets "124". A null or digit-free value leaves the number at 0, so numbering
            // starts at 1. The value stored back loses any leading zeros or separators.
            long.TryParse(new string((agente.NossoNumero ?? "").Where(char.IsDigit).ToArray()), out ultimoNossoNumero);
            agente.NossoNumero = (ultimoNossoNumero + 1).ToString();

            // The bank code, converted to an integer, picks the Boleto2Net bank implementation
            // that computes this slip.
            var bancoBoleto = Boleto2Net.Banco.Instancia(Convert.ToInt32(banco.Codigo));
            bancoBoleto.Cedente = new Boleto2Net.Cedente
            {
                CPFCNPJ = agente.CedenteCNPJ,
                Nome = agente.CedenteNome,
                Codigo = agente.Cedente,
                ContaBancaria = new Boleto2Net.ContaBancaria
                {
                    Agencia = contaFinanceira.ContaBancariaAgencia,
                    DigitoAgencia = contaFinanceira.ContaBancariaAgenciaDV,
                    Conta = contaFinanceira.ContaBancariaConta,
                    DigitoConta = contaFinanceira.ContaBancariaContaDV,
                    CarteiraPadrao = agente.Carteira
                }
            };
            // FormataCedente runs after Cedente is assigned and before the Boleto2Net.Boleto is
            // built from bancoBoleto.
            bancoBoleto.FormataCedente();

            var pessoa = conta.Pessoa ?? context.Pessoa.FirstOrDefault(f => f.ID == conta.PessoaID);

            // The slip number and the document number both take the newly incremented agent
            // number. The slip value is the receivable's total.
            var calculo = new Boleto2Net.Boleto(bancoBoleto)
            {
                DataProcessamento = emissao,
                DataVencimento = vencimento,
                Carteira = agente.Carteira,
                NossoNumero = agente.NossoNumero,
                NumeroDocumento = agente.NossoNumero,
                Sacado = GerarSacado(pessoa),
                ValorTitulo = conta.Total
            };
            // The formatted slip number, the typeable line and the barcode copied into the entity
            // below are read after this call.
            calculo.ValidarDados();

            // Company and establishment come from the user, not from the receivable. Processamento
            // is the current time, while Emissao is the given date. A single BoletoItem ties the
            // receivable to the slip for its full total.
            return new Boleto
            {
                GUID = Guid.NewGuid(),
                Inclusao = DateTime.Now,
                Edicao = DateTime.Now,
                EmpresaID = usuario.EmpresaID,
                EstabelecimentoID = usuario.EstabelecimentoID,
                PessoaID = conta.PessoaID,
                BancoID = contaFinanceira.BancoID.Value,
                Agencia = contaFinanceira.ContaBancariaAgencia,
                Conta = contaFinanceira.ContaBancariaConta,
                Cedente = agente.Cedente,
                CedenteNome = agente.CedenteNome,
                CedenteDocumento = agente.CedenteCNPJ,
                Carteira = agente.Carteira,
                Aceite = agente.Aceite,
                ContaFinanceiraID = contaFinanceira.ID,
                ContaFinanceiraAgenteCobradorID = agente.ID,
                DescontoEncargoID = descontoEncargoID,
                FormaPagamentoID = formaPagamento.ID,
                Emissao = emissao,
                Processamento = DateTime.Now,
                Vencimento = vencimento,
                Valor = conta.Total,
                NossoNumero = calculo.NossoNumeroFormatado,
                LinhaDigitavel = calculo.LinhaDigitavel,
                CodigoDeBarras = calculo.CodigoBarra,
                Situacao = (byte)BoletoSituacao.Aberto,
                Instrucoes = agente.Instrucoes,
                BoletoItem = new List<BoletoItem> { new BoletoItem { GUID = Guid.NewGuid(), Inclusao = DateTime.Now, Edicao = DateTime.Now, ContaID = conta.ID, PessoaID = conta.PessoaID, Valor = conta.Total } }
            };
        }
    }
}
