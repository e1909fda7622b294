/*
 * Turns loaded companies into nested anonymous objects shaped for output. Each company carries its
 * partners and its branches, and each branch carries its download authorisations, certificates,
 * configuration rows, NFCe settings, contacts, e-mails and service-invoice numbering rows. Most
 * members keep their entity names, so the output field names match the model. Related entities
 * such as a partner's person, a branch's four price lists and its marketplace are given by GUID
 * string rather than as nested objects. A few nullable flags are flattened to plain values on the
 * way out.
 */
using System.Linq;
using System.Collections.Generic;

namespace Repository.dbo
{
	public partial class EmpresaRepository : GenericRepository<Models.dbo.Empresa>
	{
		/// <summary>
		/// The result is typed as object, but it is a deferred LINQ sequence. Nothing is projected
		/// until it is enumerated, for example by a serializer, so every navigation property and
		/// child collection it touches must still be readable at that point. An empty list gives an
		/// empty sequence. A null list makes Select throw ArgumentNullException.
		/// </summary>
		public object GetJson(List<Models.dbo.Empresa> objetos)
		{
			// Each optional reference is mapped to its GUID or to an empty string, so the output
			// never holds null for these fields. For example, a branch without a Preco gets
			// PrecoGUID "", while one with a price list gets that list's GUID as a 36-character
			// hyphenated string. The same rule applies to ComandaPreco, EncomendaPreco, MesaPreco
			// and the marketplace link. PosConferencia, ConferenciaUmaLinhaPorProduto and
			// PosicaoCaixaVendaDatalhadaPorFormaPagamento use GetValueOrDefault, so a missing
			// value comes out as the type's default, which is false for a nullable bool, rather
			// than null. Fields not named here, such as the branch's history rows, are left out of
			// the output entirely.
			return objetos.Select(i => new
			{
				i.ID,
				i.GUID,
				i.InclusaoFormatado,
				i.EdicaoFormatado,
				i.Codigo,
				i.CNPJBase,
				i.Nome,
				i.Logo,
				i.Ativo,
				i.RazaoSocial,
				i.MultiEmpresa,
				EmpresaSocio = i.EmpresaSocio.Select(x => new
				{
					x.ID,
					x.GUID,
					x.EdicaoFormatado,
					x.InclusaoFormatado,
					x.Percentual,
					PessoaID = x.Pessoa.GUID.ToString()
				}),
				Estabelecimento = i.Estabelecimento.Select(x => new
				{
					x.ID,
					x.EmpresaID,
					x.GUID,
					x.InclusaoFormatado,
					x.EdicaoFormatado,
					x.Nome,
					x.RazaoSocial,
					x.CEP,
					x.Bairro,
					x.CNAE,
					x.CNPJ,
					x.Codigo,
					x.Complemento,
					x.Contabilista,
					x.ContabilistaPortal,
					x.DanfeTipo,
					x.Exigibilidade,
					x.FormaEmissao,
					x.FraseSecreta,
					x.IE,
					x.IM,
					x.IncentivadorCultural,
					x.InicioAtividadeFormatado,
					x.LogoPrefeitura,
					x.Logradouro,
					x.Matriz,
					x.MunicipioID,
					x.NIRE,
					x.NaturezaOperacao,
					x.Numero,
					x.Prefeitura,
					x.Regime,
					x.RegimeEspecial,
					x.SenhaWeb,
					x.SituacaoTributaria,
					x.UsuarioWeb,
					x.WebService,
					x.WebServiceAguardar,
					x.WebServiceAjustarAut,
					x.WebServiceAmbiente,
					x.WebServiceIntervalo,
					x.WebServiceSalvarSOAP,
					x.WebServiceTentativas,
					x.WebServiceUF,
					x.WebServiceVisualizar,
					x.ChaveAcessoValidador,
					x.PrecoID,
					PrecoGUID = x.Preco == null ? "" : x.Preco.GUID.ToString(),
					ComandaPrecoGUID = x.ComandaPreco == null ? "" : x.ComandaPreco.GUID.ToString(),
					EncomendaPrecoGUID = x.EncomendaPreco == null ? "" : x.EncomendaPreco.GUID.ToString(),
					MesaPrecoGUID = x.MesaPreco == null ? "" : x.MesaPreco.GUID.ToString(),
					x.PedirVendedor,
					x.PedirSenhaVendedor,
					PosConferencia = x.PosConferencia.GetValueOrDefault(),
					x.ImpressaoTipo,
					x.ImpressaoTempo,
					x.ImpressaoModalidadeBalcao,
					x.ImpressaoModalidadeComanda,
					x.ImpressaoModalidadeEncomenda,
					x.ImpressaoModalidadeMesa,
					x.CobraTaxaServico,
					x.PermitirSangriaComValorNegativo,
					x.TEF,
					x.TEFOperadora,
					x.TEFRegistro,
					x.VendaMostrarCampoObservacao,
					x.VendaEscolherUnidadeMedida,
					x.BloquearAposConferencia,
					x.ConferenciaEnderecoSeparado,
					x.ConferenciaNaoImprimirObservacao,
					ConferenciaUmaLinhaPorProduto = x.ConferenciaUmaLinhaPorProduto.GetValueOrDefault(),
					x.ContaReceberNaoDeixarExcluirVinculadaVenda,
					MarketPlaceIntegrarEntregaAposIntegracaoGUID = x.MarketPlaceIntegrarEntregaAposIntegracao == null ? "" : x.MarketPlaceIntegrarEntregaAposIntegracao.GUID.ToString(),
					x.AcompanharProducao,
					x.AcompanharProducaoImprimirMesmoComAcompanhamento,
					x.AcompanharProducaoPor,
					x.AcompanharProducaoSenha,
					x.PosicaoCaixaVendaPorFormaPagamento,
					x.PosicaoCaixaVendaPorProduto,
					x.PosicaoCaixaVendaPorVendedor,
					x.PosicaoCaixaVendaPorEntregador,
					x.PosicaoCaixaVendaPorCategoria,
					x.PosicaoCaixaAdiantamentoOutroCaixaDetalhe,
					PosicaoCaixaVendaDatalhadaPorFormaPagamento = x.PosicaoCaixaVendaDatalhadaPorFormaPagamento.GetValueOrDefault(),
					x.ImpressaoMensagemRodape,
					x.CardapioDigital,
					x.CardapioDigitalExibirImagemDetalheProduto,
					x.CardapioDigitalExibirImagemProduto,
					x.CardapioDigitalTerceiro,
					x.CardapioDigitalModelo,
					x.CardapioDigitalTipo,
					x.PedirLocalizacaoComanda,
					x.PedirLocalizacaoMesa,
					x.ConferenciaApenasItensPrincipais,
					x.BloquearDesconto,
					x.BloquearDescontoPercentual,
					x.MovimentoCalcularImpostos,
					x.VendaWebSelecionarSetor,
					x.ReservarEncomendaEmAberto,
					x.UtilizarRegraDesconto,
					x.MesaObrigarInformarQtdePessoas,
					x.MesaObrigarInformarQtdePessoasPorInformacoes,
					x.VendaAbrirTelaCheque,
					x.VendaAbrirTelaCartao,

					EstabelecimentoAutorizacaoDownload = x.EstabelecimentoAutorizacaoDownload.Select(y => new
					{ 
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.CNPJ,
						y.CPF,
						y.Tipo
					}),

					EstabelecimentoCertificado = x.EstabelecimentoCertificado.Select(y => new
					{
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.Numero,
						y.EmissaoFormatado,
						y.Tipo,
						y.VencimentoFormatado,
						y.Senha,
						y.NomeArquivo
					}),

					EstabelecimentoConfiguracao = x.EstabelecimentoConfiguracao.Select(y => new
					{
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.Numero,
						y.Ambiente,
						y.Modelo,
						y.Serie
					}),

					EstabelecimentoConfiguracaoNFCe = x.EstabelecimentoConfiguracaoNFCe.Select(y => new
					{
						y.ID,
						y.Ambiente,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.CSC,
						y.CSCId,
						y.Ativo
					}),

					EstabelecimentoContato = x.EstabelecimentoContato.Select(y => new
					{
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.Nome,
						y.Principal,
						y.Telefone
					}),

					EstabelecimentoEmail = x.EstabelecimentoEmail.Select(y => new
					{
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.Nome,
						y.Principal,
						y.Email
					}),

					EstabelecimentoConfiguracaoNFSeNotas = x.EstabelecimentoConfiguracaoNFSeNotas.Select(y => new
					{
						y.ID,
						y.EstabelecimentoID,
						y.GUID,
						y.InclusaoFormatado,
						y.EdicaoFormatado,
						y.Ambiente,
						y.Lote,
						y.Modelo,
						y.RPSNumero,
						y.RPSSerie
					})
				})
			});
		}
	}
}
