/*
 * Builds the data for production print tickets of a movement, plus the text that lists an item's
 * parts. ImpressaoProducaoCabecalhoTicket fills one ticket header from the movement.
 * GetMontagemProdutoSeparado builds headers the same way, but groups them in a caller-owned list
 * by printer, sector, copy count and AmbienteId, and appends one bold line per product to each
 * matching ticket. GetMontagem turns an item's complements and printable composition into part
 * lines. The two GetAcompanhamento methods flatten parts into one pipe-separated string. Related
 * entities come from navigation properties when loaded, and otherwise are read without tracking
 * through the shared context.
 */
using Models.Movimentacao;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Movimentacao;

namespace Repository.Configuracao
{
    public partial class ImpressoraRepository : GenericRepository<Models.Configuracao.Impressora>
    {

        /// <summary>
        /// Copies movement fields and the given printer, sector and display flag into a new header.
        /// The marketplace fields stay unset unless a marketplace order is passed.
        /// </summary>
        public ImpressaoProducaoViewModel ImpressaoProducaoCabecalhoTicket(Models.Movimentacao.Movimento movimento, string impressora, string setor, long setorId, bool producaoExibirCodigoProduto, MarketPlacePedido marketPlacePedido = null)
        {
            var result = new ImpressaoProducaoViewModel();
            result.CodigoMovimento = movimento.Codigo;
            result.Modalidade = movimento.Modalidade;
            result.Impressora = impressora;
            result.Setor = setor;
            result.SetorId = setorId;
            result.Observacao = movimento.Observacao;
            result.ExibirCodigoProduto = producaoExibirCodigoProduto;
            result.AtendimentoTipo = movimento.AtendimentoTipo;
            if(marketPlacePedido != null)
            {
                // The marketplace's own name wins. When MarketPlace is not loaded or its name is
                // null or empty, the type name is used instead.
                if(marketPlacePedido.MarketPlace != null && !string.IsNullOrEmpty(marketPlacePedido.MarketPlace.Nome))
                {
                    result.MarketPlace = marketPlacePedido.MarketPlace.Nome;
                }
                else
                {
                    result.MarketPlace = marketPlacePedido.MarketPlaceTipoNome;
                }

                result.MarketPlaceCodigo = marketPlacePedido.ReferenciaPequeno;
            }

            // Two-digit year and 24-hour time, with no seconds.
            result.EmissaoFormatado = movimento.Emissao.ToString("dd/MM/yy HH:mm");
            result.PrevisaoEntregaFormatado = movimento.PrevisaoEntregaFormatado;
            if (movimento.Pessoa != null)
            {
                // Any exception while reading the person or its addresses is caught and ignored.
                // The header is still returned, keeping whatever participant fields were set
                // before the exception.
                try
                {
                    // A name typed on the movement takes priority over the registered person's
                    // name.
                    result.Participante = !string.IsNullOrEmpty(movimento.PessoaNome) ? movimento.PessoaNome : movimento.Pessoa.Nome;
                    // An address is filled only when the person has at least one PessoaEndereco
                    // row. The delivery address is preferred, and the main address is used only
                    // when the delivery address is null or empty.
                    if (movimento.Pessoa.PessoaEndereco.Any())
                    {
                        result.ParticipanteEndereco = movimento.Pessoa.EnderecoEntrega;
                        if (string.IsNullOrEmpty(result.ParticipanteEndereco))
                        {
                            result.ParticipanteEndereco = movimento.Pessoa.EnderecoPrincipal;
                        }
                    }
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// Returns one part line per complement item of the sale item, then one per composition
        /// entry of its product marked ImprimirProducao. An item with neither gives an empty list.
        /// </summary>
        public List<ImpressaoItemProducaoMontagemViewModel> GetMontagem(Models.Movimentacao.MovimentoItem item, bool producaoExibirCodigoProduto)
        {
            var result = new List<ImpressaoItemProducaoMontagemViewModel>();
            foreach (Models.Movimentacao.MovimentoItemComplemento movimentoComplemento in item.MovimentoItemComplemento)
            {


                foreach (Models.Movimentacao.MovimentoItemComplementoItem movimentoComplementoItem in movimentoComplemento.MovimentoItemComplementoItem)
                {
                    var itemMontagem = new ImpressaoItemProducaoMontagemViewModel();

                    // Uses the loaded navigation property when present, and otherwise reads the
                    // product by ItemID without change tracking.
                    var itemProduto = movimentoComplementoItem.Item ?? context.Item.AsNoTracking().FirstOrDefault(f => f.ID == movimentoComplementoItem.ItemID);

                    // The observation comes from the complement group, so all items in one group
                    // carry the same text.
                    itemMontagem.Observacao = movimentoComplemento.Observacao;
                    itemMontagem.QuantidadeFracionada = itemProduto.QuantidadeFracionada;
                    itemMontagem.ItemCodigo = itemProduto.Codigo;
                    itemMontagem.ItemNome = itemProduto.Nome;

                    // The quantity is the complement item's own Qtde and is not multiplied by the
                    // sale item's quantity.
                    itemMontagem.Quantidade = movimentoComplementoItem.Qtde;

                    result.Add(itemMontagem);
                }
            }

            // Composition entries with ImprimirProducao false are left off the ticket. Only these
            // lines receive the ExibirCodigoProduto flag.
            foreach (var itemComposicao in item.Item.ItemComposicao.Where(w => w.ImprimirProducao))
            {
                var itemMontagem = new ImpressaoItemProducaoMontagemViewModel();

                // Same fallback as for complements: a missing Produto is read untracked by
                // ProdutoID.
                var itemProduto = itemComposicao.Produto ?? context.Item.AsNoTracking().FirstOrDefault(f => f.ID == itemComposicao.ProdutoID);

                itemMontagem.QuantidadeFracionada = itemProduto.QuantidadeFracionada;
                itemMontagem.ItemCodigo = itemProduto.Codigo;
                itemMontagem.ItemNome = itemProduto.Nome;

                itemMontagem.Quantidade = itemComposicao.Qtde;
                itemMontagem.ExibirCodigoProduto = producaoExibirCodigoProduto;
                result.Add(itemMontagem);
            }

            return result;
        }

        /// <summary>
        /// dados holds tickets shared across calls. Each matching print setting of produtoMontagem
        /// either reuses a ticket in dados or gets a new one appended to it, and the product is
        /// added as one line with the sale item as its part.
        /// </summary>
        public void GetMontagemProdutoSeparado(ref List<ImpressaoProducaoViewModel> dados, Models.Movimentacao.Movimento movimento, Models.Movimentacao.MovimentoItem movimentoItem, Models.Movimentacao.Item produtoMontagem, decimal quantidade, bool producaoExibirCodigoProduto, byte producaoTamanho, MarketPlacePedido marketPlacePedido = null)
        {
            // Loaded print settings are used as they are. Only an empty collection triggers a
            // database query by ItemID.
            var itensImpressao = produtoMontagem.ItemAmbienteImpressao.Any() ? produtoMontagem.ItemAmbienteImpressao : context.ItemAmbienteImpressao.Where(w => w.ItemID == produtoMontagem.ID).ToList();
            // Keeps settings of the movement's establishment whose modality equals the movement's
            // or is PontoDeVenda. A PontoDeVenda setting therefore applies to every modality.
            foreach (var itemImpressao in itensImpressao.Where(w => w.EstabelecimentoID == movimento.EstabelecimentoID && (w.Modalidade == movimento.Modalidade || w.Modalidade == (int)Enumerador.Movimentacao.VendaModalidade.PontoDeVenda)))
            {
                // A missing Impressora or Setor is loaded untracked and written back onto the
                // setting object. The sector name below depends on Setor being present.
                if (itemImpressao.Impressora == null)
                {
                    itemImpressao.Impressora = context.Impressora.AsNoTracking().FirstOrDefault(f => f.ID == itemImpressao.ImpressoraID);
                }

                if (itemImpressao.Setor == null)
                {
                    itemImpressao.Setor = context.Setor.AsNoTracking().FirstOrDefault(f => f.ID == itemImpressao.SetorID);
                }

                var impressora = GetImpressora(itemImpressao.Impressora, itemImpressao.QtdeVias);
                // A ticket is reused only when printer id, sector name, copy count and AmbienteId
                // all match. For example, two products routed to the same printer and sector with
                // 2 copies share one ticket.
                var dadosImpressaoProducao = dados.FirstOrDefault(f => f.ImpressoraId == itemImpressao.ImpressoraID && f.Setor == itemImpressao.Setor.Nome && f.QuantidadeVias == itemImpressao.QtdeVias && f.AmbienteId == itemImpressao.AmbienteID);
                // novo stays true when a matching ticket is found and becomes false when one is
                // built here. The add at the end therefore runs only for tickets not yet in dados.
                var novo = true;
                if (dadosImpressaoProducao == null)
                {
                    novo = false;
                    dadosImpressaoProducao = new ImpressaoProducaoViewModel();
                    dadosImpressaoProducao.CodigoMovimento = movimento.Codigo;
                    dadosImpressaoProducao.Modalidade = movimento.Modalidade;
                    dadosImpressaoProducao.Impressora = impressora;
                    dadosImpressaoProducao.Setor = itemImpressao.Setor.Nome;
                    dadosImpressaoProducao.QuantidadeVias = itemImpressao.QtdeVias;
                    dadosImpressaoProducao.ImpressoraId = itemImpressao.ImpressoraID;
                    dadosImpressaoProducao.Observacao = movimento.Observacao;
                    dadosImpressaoProducao.ExibirCodigoProduto = producaoExibirCodigoProduto;
                    dadosImpressaoProducao.AtendimentoTipo = movimento.AtendimentoTipo;
                    dadosImpressaoProducao.ImpressaoTamanho = producaoTamanho;
                    dadosImpressaoProducao.AmbienteId = itemImpressao.AmbienteID;
                    if (marketPlacePedido != null)
                    {
                        if (marketPlacePedido.MarketPlace != null && !string.IsNullOrEmpty(marketPlacePedido.MarketPlace.Nome))
                        {
                            dadosImpressaoProducao.MarketPlace = marketPlacePedido.MarketPlace.Nome;
                        }
                        else
                        {
                            dadosImpressaoProducao.MarketPlace = marketPlacePedido.MarketPlaceTipoNome;
                        }

                        dadosImpressaoProducao.MarketPlaceCodigo = marketPlacePedido.ReferenciaPequeno;
                    }

                    dadosImpressaoProducao.EmissaoFormatado = movimento.Emissao.ToString("dd/MM/yy HH:mm");
                    dadosImpressaoProducao.PrevisaoEntregaFormatado = movimento.PrevisaoEntregaFormatado;
                    if (movimento.Pessoa != null)
                    {
                        try
                        {
                            dadosImpressaoProducao.Participante = !string.IsNullOrEmpty(movimento.PessoaNome) ? movimento.PessoaNome : movimento.Pessoa.Nome;
                            if (movimento.Pessoa.PessoaEndereco.Any())
                            {
                                dadosImpressaoProducao.ParticipanteEndereco = movimento.Pessoa.EnderecoEntrega;
                                if (string.IsNullOrEmpty(dadosImpressaoProducao.ParticipanteEndereco))
                                {
                                    dadosImpressaoProducao.ParticipanteEndereco = movimento.Pessoa.EnderecoPrincipal;
                                }

                            }
                        }
                        catch { }
                    }
                }

                var impressaoJaRealizada = false;
                // Skips the product when the ticket already has a line with the same product code
                // and quantity. For example, a second call for code 10 with quantity 2 adds
                // nothing, while a call with quantity 3 adds a new line.
                if (dadosImpressaoProducao != null && dadosImpressaoProducao.Itens.Any())
                {
                    var itemImpressaoJaRealizada = dadosImpressaoProducao.Itens.FirstOrDefault(w => w.ItemCodigo == produtoMontagem.Codigo && w.Quantidade == quantidade);
                    if (itemImpressaoJaRealizada != null)
                    {
                        impressaoJaRealizada = true;
                    }
                }

                if (!impressaoJaRealizada)
                {
                    var itemProducao = new ImpressaoItemProducaoViewModel();
                    itemProducao.Negrito = true;
                    itemProducao.ItemCodigo = produtoMontagem.Codigo;
                    itemProducao.ItemNome = produtoMontagem.Nome;
                    itemProducao.Quantidade = quantidade;
                    itemProducao.QuantidadeFracionada = produtoMontagem.QuantidadeFracionada;
                    // The unit falls back to UND when the sale item has no Medida.
                    itemProducao.UnidadeMedida = movimentoItem.Medida != null ? movimentoItem.Medida.Sigla : "UND";
                    itemProducao.ExibirCodigoProduto = producaoExibirCodigoProduto;
                    itemProducao.AtendimentoTipo = movimento.AtendimentoTipo;
                    itemProducao.ImpressaoTamanho = producaoTamanho;
                    // The single part line under the product describes the sale item itself.
                    var itemMontagem = new ImpressaoItemProducaoMontagemViewModel();
                    itemMontagem.ItemCodigo = movimentoItem.Item.Codigo;
                    itemMontagem.ItemNome = movimentoItem.Item.Nome;
                    // The part quantity is scaled by the ticket's copy count, so Qde 2 on a ticket
                    // with 3 copies gives 6.
                    itemMontagem.Quantidade = movimentoItem.Qde * dadosImpressaoProducao.QuantidadeVias;
                    itemProducao.ItensMontagem.Add(itemMontagem);
                    dadosImpressaoProducao.Itens.Add(itemProducao);
                }

                // The ticket is appended only after it is filled, so dados never gets a duplicate
                // of a ticket it already held.
                if (!novo)
                {
                    dados.Add(dadosImpressaoProducao);
                }
            }


        }

        /// <summary>
        /// Joins one "nome;quantidade;observacao" entry per part with "|". An empty list returns an
        /// empty string.
        /// </summary>
        public string GetAcompanhamentoProducaoMontagem(List<ImpressaoItemProducaoMontagemViewModel> itensMontagem)
        {
            var result = "";
            foreach (var itemMontagem in itensMontagem)
            {
                // Every entry contains at least two semicolons, so the result is non-empty after
                // the first entry and each later entry gets a separator.
                if (result != "")
                {
                    result += "|";
                }

                var quantidade = "";
                // Fractional quantities keep three decimals with thousands grouping in the current
                // culture, so 1234.5 gives 1,234.500 under en-US. Other quantities become the
                // integer returned by Monetario.ToIntRoundUp.
                if (itemMontagem.QuantidadeFracionada)
                {
                    quantidade = string.Format("{0:#,0.000}", itemMontagem.Quantidade);
                }
                else
                {
                    quantidade = Infra.Resource.Monetario.ToIntRoundUp(itemMontagem.Quantidade).ToString();
                }
                result += string.Format("{0};{1};{2}", itemMontagem.ItemNome, quantidade, itemMontagem.Observacao);
            }

            return result;
        }

        /// <summary>
        /// Produces the same string format straight from complement groups. Here the observation is
        /// taken per complement item rather than from the group, and the product is read only from
        /// the loaded Item navigation.
        /// </summary>
        public string GetAcompanhamentoProducaoMontagemPorCategoria(List<Models.Movimentacao.MovimentoItemComplemento> movimentoItemComplemento)
        {
            var result = "";
            foreach (var movimentoComplemento in movimentoItemComplemento)
            {
                foreach (var movimentoComplementoItem in movimentoComplemento.MovimentoItemComplementoItem)
                {
                    if (result != "")
                    {
                        result += "|";
                    }

                    var quantidade = "";
                    // The fractional flag of each complement's product picks the format, just as
                    // in GetAcompanhamentoProducaoMontagem.
                    if (movimentoComplementoItem.Item.QuantidadeFracionada)
                    {
                        quantidade = string.Format("{0:#,0.000}", movimentoComplementoItem.Qtde);
                    }
                    else
                    {
                        quantidade = Infra.Resource.Monetario.ToIntRoundUp(movimentoComplementoItem.Qtde).ToString();
                    }

                    result += string.Format("{0};{1};{2}", movimentoComplementoItem.Item.Nome, quantidade, movimentoComplementoItem.Observacao);
                }
            }

            return result;
        }

    }
}
