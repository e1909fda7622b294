/*
 * Builds or refreshes the fiscal document (Documento) for a Movimento and returns it; every lookup
 * and removal goes through the shared EF context, and this method makes no SaveChanges call of its
 * own. It checks that the movement's operation belongs to the user's company. It then reuses the
 * document already linked to the movement or starts a new one, and fills payments through
 * GerarDFEAtravesDoMovimentoPagamento. Header data, the nature of operation and a note text come
 * from the movement. Each item becomes document lines through GerarDFEAtravesDoMovimentoItens,
 * with assembly products split into prorated component lines; an optional service-fee line,
 * cent-level rounding trims and header totals follow.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity.EntityFramework;
using Models.Aeb;
using Models.Configuracao;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Repository.Financeiro;
using Models.Financeiro;
using Models.dbo;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        /// <summary>
        /// Mutates both arguments' graph: the movement gets NaturezaOperacaoID and the contributor
        /// note rewritten, and the returned document is either the tracked entity already linked to
        /// the movement or a new detached instance. Any exception inside is caught at the end and
        /// rethrown as a new Exception.
        /// </summary>
        public Documento GerarDFEAtravesDoMovimento(Movimento movimento, Usuario usuario)
        {
            try
            {
                // An operation is mandatory because its company, nature of operation and message
                // all feed the document below.
                if (movimento.OperacaoID == null)
                {
                    throw new Exception("Operação Obrigatório");
                }


                OperacaoRepository operacaoRepository = new OperacaoRepository(context);

                var operacao = operacaoRepository.ObterPorId(movimento.OperacaoID.Value);

                // A missing operation and one owned by another company give the same error, so
                // callers cannot tell the two apart.
                if (operacao == null || operacao.EmpresaID != usuario.EmpresaID)
                {
                    throw new Exception("Operação não encontrado");
                }


                DocumentoMovimentoRepository documentoMovimentoRepository = new DocumentoMovimentoRepository(context);

                // The lookup is scoped by movement ID, company and establishment; its result
                // decides whether the document is updated or created.
                var documentoMovimento = documentoMovimentoRepository.ObterPorMovimentoId(movimento.ID, usuario.EmpresaID, usuario.EstabelecimentoID);

                Documento documento = new Documento();

                FormaPagamentoRepository formaPagamentoRepository = new FormaPagamentoRepository(context);

                if (documentoMovimento != null)
                {
                    // Reuses the existing document; both Inclusao and Edicao are reset to now on
                    // every regeneration, not only Edicao.
                    documento = documentoMovimento.Documento;
                    documento.Inclusao = DateTime.Now;
                    documento.Edicao = DateTime.Now;

                    // A document stored with an empty GUID gets a new one here, so each generated
                    // document ends up with a non-empty GUID.
                    if (documento.GUID == Guid.Empty)
                    {
                        documento.GUID = Guid.NewGuid();
                    }

                    var docMovimento = documento.DocumentoMovimento.FirstOrDefault(x => x.MovimentoID == movimento.ID);
                    if (docMovimento == null)
                    {
                        docMovimento = new DocumentoMovimento();
                    }

                    // Convert.ToInt16 throws OverflowException when the movement has more than
                    // 32767 items; that error reaches the outer catch.
                    docMovimento.QtdeItems = Convert.ToInt16(movimento.MovimentoItem.Count);
                    docMovimento.ValorTotal = movimento.Total;

                    // Only a link that already has a database ID clears the stored payment lines
                    // before regenerating; the else branch calls the payment builder without
                    // clearing.
                    if (docMovimento.ID != 0)
                    {
                        // Iterates backwards so that removing entries through the context does not
                        // shift the indexes still to be visited.
                        for (int i = documento.DocumentoFormaPagamento.Count - 1; i >= 0; i--)
                        {
                            context.DocumentoFormaPagamento.Remove(documento.DocumentoFormaPagamento.ElementAt(i));
                        }

                        GerarDFEAtravesDoMovimentoPagamento(ref documento, movimento, usuario);
                    }
                    else
                    {
                        GerarDFEAtravesDoMovimentoPagamento(ref documento, movimento, usuario);
                    }
                }
                else
                {
                    documento.Inclusao = DateTime.Now;
                    documento.Edicao = DateTime.Now;

                    if (documento.GUID == Guid.Empty)
                    {
                        documento.GUID = Guid.NewGuid();
                    }

                    // A new document is linked to the movement here, with the item count and total
                    // taken at this moment.
                    documento.DocumentoMovimento.Add(new DocumentoMovimento
                    {
                        MovimentoID = movimento.ID,
                        QtdeItems = Convert.ToInt16(movimento.MovimentoItem.Count),
                        ValorTotal = movimento.Total
                    });

                    for (int i = documento.DocumentoFormaPagamento.Count - 1; i >= 0; i--)
                    {
                        context.DocumentoFormaPagamento.Remove(documento.DocumentoFormaPagamento.ElementAt(i));
                    }

                    GerarDFEAtravesDoMovimentoPagamento(ref documento, movimento, usuario);
                }

                documento.FinalidadeEmissao = 1;
                documento.IndFormaPagamento = 0;

                documento.EstabelecimentoID = movimento.EstabelecimentoID;

                // The operation's nature of operation is used when the document has none yet or
                // the movement carries zero; it is copied to both objects so the later lines see
                // the same value.
                if (documento.NaturezaOperacaoID == null || movimento.NaturezaOperacaoID == 0)
                {
                    if (operacao.NaturezaOperacaoID != null)
                    {
                        documento.NaturezaOperacaoID = operacao.NaturezaOperacaoID;
                        movimento.NaturezaOperacaoID = operacao.NaturezaOperacaoID.Value;
                    }

                }

                // A document whose nature is still zero after the fallback cannot be issued.
                if (documento.NaturezaOperacaoID == 0)
                {
                    throw new Exception("Natureza da operação não informada, por isso não pode gerar o documento fiscal");
                }

                // The movement's nature always wins over whatever the document held, so a value
                // edited on the movement replaces the stored one.
                documento.NaturezaOperacaoID = movimento.NaturezaOperacaoID;

                // The nature must exist in the table; its description is copied as text onto the
                // document.
                var naturezaOperacao = context.NaturezaOperacao.FirstOrDefault(x => x.ID == movimento.NaturezaOperacaoID);

                if (naturezaOperacao == null)
                {
                    throw new Exception("Natureza da operação não informada, por isso não pode gerar o documento fiscal");
                }

                documento.NaturezaOperacaoDescricao = naturezaOperacao.Descricao;

                documento.Operacao = operacao;
                // Value is safe to read here because a null OperacaoID was rejected at the top.
                documento.OperacaoID = movimento.OperacaoID.Value;

                // Rebuilds the date from the current culture's short date plus HH:mm:ss, which
                // drops fractions of a second; EntradaSaida and MovimentoFiscal then share that
                // exact value.
                documento.Emissao = Convert.ToDateTime(movimento.Emissao.ToShortDateString() + " " + movimento.Emissao.ToString("HH:mm:ss"));
                documento.EntradaSaida = documento.Emissao;
                documento.MovimentoFiscal = documento.Emissao;
                documento.Pessoa = movimento.Pessoa;
                documento.PessoaID = movimento.PessoaID;
                documento.PessoaNome = movimento.PessoaNome;
                documento.CPFCNPJ = movimento.CPFCNPJ;
                documento.Senha = movimento.Senha;

                // The contributor note is rebuilt from scratch on each call, starting from the
                // movement code, so earlier text on the movement is discarded.
                movimento.InformacaoAdicionalInteresseContribuinteDescricao = "Ref: " + movimento.Codigo;

                if (!string.IsNullOrEmpty(movimento.Observacao))
                {
                    movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  Infor: " + movimento.Observacao;
                }

                if (movimento.VendedorID != null)
                {
                    // The navigation property is tried first; the untracked query is only a
                    // fallback when it is not loaded, so the vendor is not attached to the
                    // context.
                    var vendedor = movimento.Vendedor;

                    if (vendedor == null)
                        vendedor = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == movimento.VendedorID.Value);

                    if (vendedor != null)
                    {
                        movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  Vend: " + vendedor.Nome;
                    }
                }

                if (!string.IsNullOrEmpty(movimento.Observacao))
                {
                    movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  Infor: " + movimento.Observacao;
                }

                // When the operation has a message not yet in the note, the message is appended
                // to the note.
                if (documento.Operacao != null && !string.IsNullOrEmpty(documento.Operacao.Mensagem) && !movimento.InformacaoAdicionalInteresseContribuinteDescricao.Contains(documento.Operacao.Mensagem))
                {
                    movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  " + documento.Operacao.Mensagem;
                }

                // Walks Pedido, then Atendimento, then AtendimentoTipo, loading each untracked
                // when its navigation is null; if any link is missing, nothing is appended.
                if (movimento.PedidoID != null)
                {
                    var pedido = movimento.Pedido;
                    if (pedido == null)
                        pedido = context.Pedido.AsNoTracking().FirstOrDefault(f => f.ID == movimento.PedidoID.Value);

                    if (pedido != null)
                    {
                        var atendimento = pedido.Atendimento;
                        if (atendimento == null)
                            atendimento = context.AtendimentoAeb.AsNoTracking().FirstOrDefault(f => f.ID == pedido.AtendimentoID);

                        if (atendimento != null)
                        {
                            var atendimentoTipo = atendimento.AtendimentoTipo;

                            if (atendimentoTipo == null)
                                atendimentoTipo = context.AtendimentoTipo.AsNoTracking().FirstOrDefault(f => f.ID == atendimento.AtendimentoTipoID);

                            if (atendimentoTipo != null)
                            {
                                // Tipo 1 labels the code as "Comanda"; every other type value
                                // labels it as "Mesa".
                                if (atendimentoTipo.Tipo == 1)
                                {
                                    movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  Comanda: " + atendimento.Codigo;
                                }
                                else
                                {
                                    movimento.InformacaoAdicionalInteresseContribuinteDescricao += "  Mesa: " + atendimento.Codigo;
                                }
                            }
                        }
                    }
                }

                // Drops document items whose GUID matches no movement item, so lines deleted from
                // the movement disappear on regeneration. The loop runs backwards because removal
                // shrinks the collection.
                for (int i = documento.DocumentoItem.Count - 1; i >= 0; i--)
                {
                    if (movimento.MovimentoItem.All(x => x.GUID != documento.DocumentoItem.ElementAt(i).GUID))
                    {
                        context.DocumentoItem.Remove(documento.DocumentoItem.ElementAt(i));
                    }
                }

                // The company's control panel, with its movement settings, decides whether a
                // service fee line is generated.
                var painelControle = context.PainelControle.Include(i => i.PainelControleMovimentacao).FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);

                bool gerarTaxaServico = false;

                // The fee needs a positive Acrescimo, a panel with movement settings, Modalidade 2
                // or 5 and the ComandaMesaTaxaServico flag; all four must hold.
                if (movimento.Acrescimo > 0 && painelControle != null && painelControle.PainelControleMovimentacao != null)
                {
                    if (movimento.Modalidade == 2 || movimento.Modalidade == 5)
                    {
                        if (painelControle.PainelControleMovimentacao.ComandaMesaTaxaServico)
                        {
                            gerarTaxaServico = true;
                        }
                    }
                }

                var inculirProdutosMontagemSeparados = false;
                // Items with ValorBruto of zero or less are not turned into document lines.
                foreach (var item in movimento.MovimentoItem.Where(w => w.ValorBruto > 0))
                {
                    var itemPrincipal = item.Item;
                    if (itemPrincipal == null)
                        itemPrincipal = context.Item.AsNoTracking().FirstOrDefault(x => x.ID == item.ItemID && x.EmpresaID == movimento.EmpresaID);

                    if (itemPrincipal == null)
                    {
                        throw new Exception($"Produto não encontrado: {item.ItemID}");
                    }

                    // Products of type 7 flagged ImprimirProdutoMontagemSeparado are not issued as
                    // one line; their chosen components are issued instead, with the parent's
                    // values spread over them.
                    if (itemPrincipal.ProdutoTipo == 7 && itemPrincipal.ImprimirProdutoMontagemSeparado)
                    {
                        // Reloads the movement item from the context so its complement collections
                        // can be loaded; an item not yet in the database falls back to the
                        // in-memory instance.
                        var _origen = context.MovimentoItem.FirstOrDefault(f => f.ID == item.ID);
                        var origen = _origen == null ? item : _origen;

                        inculirProdutosMontagemSeparados = true;

                        // These accumulators sum the generated component lines so the parent's
                        // values can be compared afterwards.
                        decimal totalGeral = 0;
                        decimal totalGeralDesconto = 0;
                        decimal totalGeralAcrescimo = 0;
                        decimal totalGeralFrete = 0;
                        decimal totalGeralValorBruto = 0;

                        foreach (var movimentoItemComplemento in origen.MovimentoItemComplemento.ToList())
                        {
                            foreach (var movimentoItemComplementoItem in movimentoItemComplemento.MovimentoItemComplementoItem.ToList())
                            {
                                // Component price times the parent quantity, e.g. a 2.50 component
                                // in a parent of quantity 3 gives 7.50.
                                decimal total = movimentoItemComplementoItem.Total * item.Qde;

                                var itemComplemento = new ItemComplemento();

                                // Resolves the complement group from the loaded navigation, then
                                // from the component item's groups, then from an untracked query.
                                // Any exception during the navigation path falls back to the
                                // query.
                                try
                                {
                                    itemComplemento = movimentoItemComplemento.ItemComplemento;
                                    if (itemComplemento == null)
                                    {
                                        if (movimentoItemComplementoItem.Item == null)
                                        {
                                            itemComplemento = context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItemComplemento.ItemComplementoID);
                                        }
                                        else
                                        {
                                            itemComplemento = movimentoItemComplementoItem.Item.ItemComplemento.FirstOrDefault(f => f.ID == movimentoItemComplemento.ItemComplementoID);
                                        }
                                    }

                                    if (itemComplemento == null)
                                    {
                                        itemComplemento = context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItemComplemento.ItemComplementoID);
                                    }
                                }
                                catch
                                {
                                    itemComplemento = context.ItemComplemento.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItemComplemento.ItemComplementoID);
                                }

                                // A zero-priced component of a group marked
                                // NaoMostrarValorClienteFinal gets its price from the group's
                                // product entry instead.
                                if (total == 0 && itemComplemento != null && itemComplemento.NaoMostrarValorClienteFinal)
                                {
                                    var itemComplementoProduto = itemComplemento.ItemComplementoProduto.FirstOrDefault(f => f.ItemID == movimentoItemComplementoItem.ItemID);
                                    // Marketplace movements always re-query the product entry,
                                    // limited to complement groups that belong to the main
                                    // product.
                                    if (itemComplementoProduto == null || movimento.MarketPlaceTipo != null)
                                    {
                                        var itemComplementoIds = itemPrincipal.ItemComplemento.Select(s => s.ID);

                                        itemComplementoProduto = context.ItemComplementoProduto.AsNoTracking().FirstOrDefault(f => f.ItemID == movimentoItemComplementoItem.ItemID && itemComplementoIds.Contains(f.ItemComplementoID));
                                    }

                                    if (itemComplementoProduto != null)
                                    {
                                        decimal _Qde = item.Qde;
                                        // For marketplace movements the parent quantity is scaled
                                        // by EstoqueFator, e.g. quantity 2 with factor 6 prices 12
                                        // units.
                                        if (movimento.MarketPlaceTipo != null && itemComplementoProduto.EstoqueFator != 1)
                                        {
                                            _Qde = _Qde * itemComplementoProduto.EstoqueFator;
                                        }

                                        total = itemComplementoProduto.Preco * _Qde;

                                        // When that price is still zero and there is a single
                                        // group with a single product, the parent's ValorBruto is
                                        // split evenly. For example 10.00 over 6 units gives 1.67,
                                        // which multiplies back to 10.02. Since that is above
                                        // 10.00 by no more than 0.04 with no discount or
                                        // surcharge, the unit drops to 1.66.
                                        if (total == 0 && origen.MovimentoItemComplemento.Count == 1 && itemComplemento.ItemComplementoProduto.Count == 1)
                                        {
                                            total = Math.Round(origen.ValorBruto / movimentoItemComplementoItem.Qtde, 2);

                                            decimal vl_mov_item = total * movimentoItemComplementoItem.Qtde;

                                            if (vl_mov_item > origen.ValorBruto && origen.Desconto == 0 && origen.Acrescimo == 0 && vl_mov_item - origen.ValorBruto <= 0.04m)
                                            {
                                                total -= 0.01m;
                                            }
                                        }
                                    }
                                }

                                // Components that still total zero produce no document line.
                                if (total != 0)
                                {
                                    var movimentoItem = new MovimentoItem();

                                    try
                                    {
                                        // The item entity is taken from the component, or loaded
                                        // untracked and attached as Unchanged so EF does not try
                                        // to insert it; a failed attach is ignored.
                                        movimentoItem.Item = movimentoItemComplementoItem.Item;
                                        if (movimentoItem.Item == null)
                                        {
                                            movimentoItem.Item = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItemComplementoItem.ItemID);
                                            try
                                            {
                                                context.Entry(movimentoItem.Item).State = EntityState.Unchanged;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                    catch
                                    {
                                        movimentoItem.Item = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItemComplementoItem.ItemID);
                                    }

                                    // ItemMontagemID stores the parent movement item's ID, tying
                                    // the component line to its assembly.
                                    movimentoItem.ItemMontagemID = item.ID;
                                    movimentoItem.ItemID = movimentoItemComplementoItem.ItemID;
                                    movimentoItem.Sequencial = 1;
                                    movimentoItem.Valor = total;
                                    movimentoItem.Qde = movimentoItemComplementoItem.Qtde;
                                    // Qde is the component quantity, so ValorBruto is the unit
                                    // value times that quantity, rounded to cents.
                                    movimentoItem.ValorBruto = Math.Round(total * movimentoItem.Qde, 2);

                                    var rateiodesconto = 0m;
                                    var rateioacrescimo = 0m;
                                    var ratioFrete = 0m;

                                    // Each of discount, surcharge and freight is prorated by the
                                    // parent's ratio. For example a parent with 5.00 discount on
                                    // 50.00 is 10%, so a component with 20.00 gross gets 2.00;
                                    // each share is rounded to cents.
                                    if (item.Desconto > 0)
                                    {
                                        var percentual = (item.Desconto / item.ValorBruto) * 100;

                                        rateiodesconto = Math.Round(movimentoItem.ValorBruto * percentual / 100, 2);
                                    }
                                    if (item.Acrescimo > 0)
                                    {
                                        var percentual = (item.Acrescimo / item.ValorBruto) * 100;

                                        rateioacrescimo = Math.Round(movimentoItem.ValorBruto * percentual / 100, 2);
                                    }
                                    if (item.Frete > 0)
                                    {
                                        var percentual = (item.Frete / item.ValorBruto) * 100;

                                        ratioFrete = Math.Round(movimentoItem.ValorBruto * percentual / 100, 2);
                                    }

                                    movimentoItem.Acrescimo = rateioacrescimo;
                                    movimentoItem.Desconto = rateiodesconto;
                                    movimentoItem.Seguro = 0;
                                    movimentoItem.Frete = ratioFrete;

                                    // Line total is gross plus surcharge, insurance and freight
                                    // minus discount, rounded to cents; insurance is always zero
                                    // here.
                                    movimentoItem.ValorTotal = Math.Round(movimentoItem.ValorBruto + movimentoItem.Acrescimo + movimentoItem.Seguro + movimentoItem.Frete - movimentoItem.Desconto, 2);

                                    totalGeral += movimentoItem.ValorTotal;
                                    totalGeralDesconto += movimentoItem.Desconto;
                                    totalGeralAcrescimo += movimentoItem.Acrescimo;
                                    totalGeralFrete += movimentoItem.Frete;
                                    totalGeralValorBruto += movimentoItem.ValorBruto;

                                    GerarDFEAtravesDoMovimentoItens(ref documento, movimento, operacao, usuario, movimentoItem.Item, movimentoItem, gerarTaxaServico);
                                }
                            }
                        }

                        // Components may exceed the parent total by up to 0.04 from rounding; a
                        // larger excess aborts with a message naming both values.
                        if (totalGeral > item.ValorTotal)
                        {
                            if (totalGeral - item.ValorTotal > 0.04m)
                            {
                                throw new Exception($"Produto principal '{itemPrincipal.Nome}' com valor de {item.ValorTotal.ToString("N")} e os itens montagens com valor de {totalGeral.ToString("N")}!");
                            }
                        }
                        else if (item.ValorTotal > totalGeral)
                        {
                            var diferencaValorBruto = item.ValorBruto - totalGeralValorBruto;
                            var diferencaDesconto = item.Desconto - totalGeralDesconto;
                            var diferencaAcrescimo = item.Acrescimo - totalGeralAcrescimo;
                            var diferencaFrete = item.Frete - totalGeralFrete;

                            if (diferencaValorBruto > 0.04m)
                            {
                                var movimentoItem = new MovimentoItem();

                                movimentoItem.Seguro = 0;
                                movimentoItem.Acrescimo = diferencaAcrescimo;
                                movimentoItem.Desconto = diferencaDesconto;
                                movimentoItem.Frete = diferencaFrete;

                                movimentoItem.Sequencial = 1;

                                var documentoItemRestante = new DocumentoItem();

                                // Setting 1 absorbs the gap into the first document item tied to
                                // the parent's ItemID and setting 2 into the last one. Any other
                                // value keeps an empty DocumentoItem whose ItemID is 0, which
                                // sends control to the later branches.
                                if (itemPrincipal.ImprimirProdutoMontagemSeparadoDiferenca == 1)
                                {
                                    documentoItemRestante = documento.DocumentoItem.Where(w => w.ItemMontagemID == item.ItemID).FirstOrDefault();
                                }
                                else if (itemPrincipal.ImprimirProdutoMontagemSeparadoDiferenca == 2)
                                {
                                    documentoItemRestante = documento.DocumentoItem.Where(w => w.ItemMontagemID == item.ItemID).LastOrDefault();
                                }


                                // The chosen document item's GUID, item and quantity are copied
                                // onto the gap line.
                                if (documentoItemRestante != null && documentoItemRestante.ItemID != 0)
                                {
                                    movimentoItem.GUID = documentoItemRestante.GUID;
                                    movimentoItem.Item = documentoItemRestante.Item;
                                    movimentoItem.ItemID = documentoItemRestante.ItemID;

                                    // For whole quantities the gap is added to the line's value.
                                    // For example price 4.00, quantity 3 and a gap of 0.60 gives
                                    // (0.60 + 12.00) / 3 = 4.20 per unit.
                                    if (Monetario.IsInteger(documentoItemRestante.Quantidade))
                                    {
                                        if (documentoItemRestante.Quantidade == 1)
                                        {
                                            movimentoItem.Valor = diferencaValorBruto + documentoItemRestante.Preco;
                                        }
                                        else
                                        {
                                            var valorItemDocumento = documentoItemRestante.Preco * documentoItemRestante.Quantidade;

                                            movimentoItem.Valor = (diferencaValorBruto + valorItemDocumento) / documentoItemRestante.Quantidade;
                                        }
                                        movimentoItem.Qde = documentoItemRestante.Quantidade;
                                    }
                                    else
                                    {
                                        // For fractional quantities the unit value is the origin's
                                        // gross minus the SubTotal of document items with a
                                        // different ItemID and quantity, divided by this line's
                                        // quantity.
                                        var totalItensValorBruto = documento.DocumentoItem.Where(w => w.ItemID != documentoItemRestante.ItemID && w.Quantidade != documentoItemRestante.Quantidade).Sum(s => s.SubTotal);
                                        var restanteValorBruto = origen.ValorBruto - totalItensValorBruto;

                                        movimentoItem.Valor = restanteValorBruto / documentoItemRestante.Quantidade;
                                        movimentoItem.Qde = documentoItemRestante.Quantidade;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(movimento.MarketPlaceTipoNome) && item.Qde > 1)
                                {
                                    movimentoItem.Item = item.Item;
                                    movimentoItem.ItemID = item.ItemID;
                                    movimentoItem.Fator = item.Fator;
                                    movimentoItem.Valor = item.Valor;
                                    movimentoItem.Qde = item.Qde;
                                }
                                else
                                {
                                    movimentoItem.Item = item.Item;
                                    movimentoItem.ItemID = item.ItemID;
                                    movimentoItem.Valor = diferencaValorBruto;
                                    movimentoItem.Qde = 1;
                                }

                                // Gross and total are recomputed from the chosen value and
                                // quantity before the line is issued.
                                movimentoItem.ValorBruto = Math.Round(movimentoItem.Valor * movimentoItem.Qde, 2);
                                movimentoItem.ValorTotal = Math.Round(movimentoItem.ValorBruto + movimentoItem.Acrescimo + movimentoItem.Seguro + movimentoItem.Frete - movimentoItem.Desconto, 2);

                                GerarDFEAtravesDoMovimentoItens(ref documento, movimento, operacao, usuario, movimentoItem.Item, movimentoItem, gerarTaxaServico);
                            }
                        }

                    }
                    else
                    {
                        // Ordinary items are issued directly with their own values.
                        GerarDFEAtravesDoMovimentoItens(ref documento, movimento, operacao, usuario, itemPrincipal, item, gerarTaxaServico);
                    }
                }

                if (gerarTaxaServico)
                {
                    // gerarTaxaServico is only set under these same modalities. In that case, the
                    // surcharge already spread over the lines is cleared, and each line's
                    // PrecoTotal is rebuilt without it.
                    if (movimento.Modalidade == 2 || movimento.Modalidade == 5)
                    {

                        foreach (var item in documento.DocumentoItem)
                        {
                            item.OutrasDespesasValor = 0;
                            item.PrecoTotal = Math.Round(item.SubTotal - item.DescontoValor + item.Frete, 2);
                        }
                    }

                    var movimentoItem = new MovimentoItem();

                    // The fee product ID comes from the panel; if it is null, Value throws
                    // InvalidOperationException, which the outer catch rewraps.
                    movimentoItem.ItemID = painelControle.PainelControleMovimentacao.ComandaMesaTaxaServicoProdutoID.Value;
                    movimentoItem.Sequencial = 1;
                    // The fee line is one unit priced at the movement's whole Acrescimo, e.g. an
                    // Acrescimo of 8.50 gives a single 8.50 line.
                    movimentoItem.Valor = movimento.Acrescimo;
                    movimentoItem.Qde = 1;
                    movimentoItem.ValorBruto = movimentoItem.Valor;
                    movimentoItem.ValorTotal = movimentoItem.Valor;
                    var itemTaxaServico = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == movimentoItem.ItemID);

                    // A document line already holding the fee product is taken out of the
                    // collection first, so regeneration does not keep a second fee line.
                    var itemDoc = documento.DocumentoItem.FirstOrDefault(f => f.ItemID == movimentoItem.ItemID);

                    if (itemDoc != null)
                    {
                        documento.DocumentoItem.Remove(itemDoc);
                    }

                    movimentoItem.Item = itemTaxaServico;

                    try
                    {
                        context.Entry(movimentoItem.Item).State = EntityState.Unchanged;
                    }
                    catch
                    {

                    }

                    // false is passed so the fee line itself is not treated as a service-fee case
                    // again.
                    GerarDFEAtravesDoMovimentoItens(ref documento, movimento, operacao, usuario, itemTaxaServico, movimentoItem, false);
                }

                // Prorating each component to cents can leave the sums a little off the movement
                // totals. Discount, other expenses and freight are each compared with the movement
                // value, and the whole gap is moved onto one line.
                if (inculirProdutosMontagemSeparados)
                {
                    var totalDescontoDocumento = documento.DocumentoItem.Sum(s => s.DescontoValor);
                    if (totalDescontoDocumento > 0)
                    {
                        if (movimento.Desconto > totalDescontoDocumento)
                        {
                            // The gap goes to the first line that already has a discount and whose
                            // SubTotal stays above its discount plus the gap. For example a 10.00
                            // discount over three lines of 3.33 adds 0.01 to the first.
                            var diferenca = movimento.Desconto - totalDescontoDocumento;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.DescontoValor > 0 && w.SubTotal > (w.DescontoValor + diferenca));
                            if (docId != null)
                            {
                                docId.DescontoValor += diferenca;
                                // PrecoTotal is recomputed with the same formula used for every
                                // adjusted line: SubTotal minus rounded discount plus freight,
                                // insurance and other expenses.
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                        else if (totalDescontoDocumento > movimento.Desconto)
                        {
                            // The excess is subtracted under the same eligibility rule. If no line
                            // qualifies, the mismatch is left as it is.
                            var diferenca = totalDescontoDocumento - movimento.Desconto;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.DescontoValor > 0 && w.SubTotal > (w.DescontoValor + diferenca));
                            if (docId != null)
                            {
                                docId.DescontoValor -= diferenca;
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                    }

                    // The other-expenses total is reconciled against the movement's Acrescimo the
                    // same way.
                    var totalOutrasDespesasDocumento = documento.DocumentoItem.Sum(s => s.OutrasDespesasValor);
                    if (totalOutrasDespesasDocumento > 0)
                    {
                        if (movimento.Acrescimo > totalOutrasDespesasDocumento)
                        {
                            var diferenca = movimento.Acrescimo - totalOutrasDespesasDocumento;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.OutrasDespesasValor > 0 && w.SubTotal > (w.OutrasDespesasValor + diferenca));
                            if (docId != null)
                            {
                                docId.OutrasDespesasValor += diferenca;
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                        else if (totalOutrasDespesasDocumento > movimento.Acrescimo)
                        {
                            var diferenca = totalOutrasDespesasDocumento - movimento.Acrescimo;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.OutrasDespesasValor > 0 && w.SubTotal > (w.OutrasDespesasValor + diferenca));
                            if (docId != null)
                            {
                                docId.OutrasDespesasValor -= diferenca;
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                    }

                    // Freight is reconciled against the movement's Frete the same way.
                    var totalFreteDocumento = documento.DocumentoItem.Sum(s => s.Frete);
                    if (totalFreteDocumento > 0)
                    {
                        if (movimento.Frete > totalFreteDocumento)
                        {
                            var diferenca = movimento.Frete - totalFreteDocumento;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.Frete > 0 && w.SubTotal > (w.Frete + diferenca));
                            if (docId != null)
                            {
                                docId.Frete += diferenca;
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                        else if (totalFreteDocumento > movimento.Frete)
                        {
                            var diferenca = totalFreteDocumento - movimento.Frete;

                            var docId = documento.DocumentoItem.FirstOrDefault(w => w.Frete > 0 && w.SubTotal > (w.Frete + diferenca));
                            if (docId != null)
                            {
                                docId.Frete -= diferenca;
                                docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                            }
                        }
                    }

                }

                // Header tax and total fields are copied from the movement as stored, not
                // recomputed from the document lines.
                documento.ICMSBase = movimento.ICMSBase;
                documento.ICMSValor = movimento.ICMSValor;
                documento.ICMSSTBase = movimento.ICMSSTBase;
                documento.ICMSSTValor = movimento.ICMSSTValor;
                documento.TotalFrete = movimento.Frete;
                documento.TotalSeguro = movimento.TotalSeguro;
                documento.TotalDesconto = movimento.Desconto;
                documento.TotalOutrasDespesas = movimento.Acrescimo;
                documento.TotalNota = movimento.Total;
                documento.Troco = movimento.Troco;
                documento.InformacaoAdicionalInteresseFiscoDescricao = movimento.InformacaoAdicionalInteresseFiscoDescricao;
                documento.InformacaoAdicionalInteresseContribuinteDescricao = movimento.InformacaoAdicionalInteresseContribuinteDescricao;
                documento.ICMSDesonerado = movimento.ICMSDesonerado;
                documento.TotalItens = movimento.TotalItens;


                // A positive TotalNota on the movement overrides the Total copied just above.
                if (movimento.TotalNota > 0)
                {
                    documento.TotalNota = movimento.TotalNota;
                }

                documento.IPIValor = movimento.IPIValor;
                documento.ImpostoImportacao = movimento.ImpostoImportacao;
                documento.PISValor = movimento.PISValor;
                documento.COFINSValor = movimento.COFINSValor;

                documento.TotalTributos = movimento.TotalTributos;

                documento.ValorICMSUFDestinatario = movimento.ValorICMSUFDestinatario;
                documento.ValorICMSFCPUFDestino = movimento.ValorICMSFCPUFDestino;
                documento.ValorICMSUFRemetente = movimento.ValorICMSUFRemetente;

                // A freight sum up to 0.03 above the header is trimmed from one eligible line;
                // larger gaps are left unchanged.
                var somaTotalFrete = Math.Round(documento.DocumentoItem.Sum(s => s.Frete), 2);
                if (somaTotalFrete > Math.Round(documento.TotalFrete, 2))
                {
                    var valorRestante = somaTotalFrete - Math.Round(documento.TotalFrete, 2);

                    if (valorRestante <= 0.03m)
                    {
                        var docId = documento.DocumentoItem.FirstOrDefault(w => w.Frete > 0 && w.SubTotal > (w.Frete + valorRestante));
                        if (docId != null)
                        {
                            docId.Frete -= valorRestante;
                            docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                        }
                    }
                }

                // Only a discount shortfall is topped up, and only when it is 0.03 or less; a
                // discount sum above the header is not trimmed here.
                var somaDesconto = Math.Round(documento.DocumentoItem.Sum(s => s.DescontoValor), 2);

                if (somaDesconto < Math.Round(documento.TotalDesconto, 2))
                {
                    var valorRestante = Math.Round(documento.TotalDesconto, 2) - somaDesconto;

                    if (valorRestante <= 0.03m)
                    {
                        var docId = documento.DocumentoItem.FirstOrDefault(w => w.DescontoValor > 0 && w.SubTotal > (w.DescontoValor + valorRestante));
                        if (docId != null)
                        {
                            docId.DescontoValor += valorRestante;
                            docId.PrecoTotal = docId.SubTotal - Math.Round(docId.DescontoValor, 2) + docId.Frete + docId.Seguro + docId.OutrasDespesasValor;
                        }
                    }
                }

                // With assembly components, the movement total and the document TotalNota may
                // differ by up to 0.2; a larger gap in either direction aborts generation.
                if (inculirProdutosMontagemSeparados)
                {
                    if (movimento.Total > documento.TotalNota)
                    {
                        if (movimento.Total - documento.TotalNota > 0.2m)
                            throw new Exception($"Total do Movimento {movimento.Total.ToString("N")} e Total do Documento {documento.TotalNota.ToString("N")} não são iguais!");
                    }
                    else if (documento.TotalNota > movimento.Total)
                    {
                        if (documento.TotalNota - movimento.Total > 0.2m)
                            throw new Exception($"Total do Movimento {movimento.Total.ToString("N")} e Total do Documento {documento.TotalNota.ToString("N")} não são iguais!");
                    }
                }

                return documento;
            }
            catch (Exception ex)
            {
                // The new Exception gets only the message built by InnerException.Exception; the
                // original exception is not attached as its inner exception.
                throw new Exception(InnerException.Exception(ex, true));
            }
        }
    }
}
