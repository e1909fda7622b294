/*
 * Reads and records exchanges and returns of goods against an earlier sale movement. Two queries
 * return untracked lists filtered by company and establishment. Salvar rebuilds the incoming
 * record as a fresh entity, validates it, checks permission and hands it to Novo. It then puts
 * each returned item back into stock, either as a stock entry into the sector it left from or as a
 * pre-authorized transfer to the motivo's destination. Finally it writes a customer credit (Tipo
 * 0) or paid payable accounts (Tipo 1), all in one transaction on the shared context, and reports
 * failures as a message in GenericResult rather than throwing.
 */
using Models;
using Infra.Resource;
using Models.dbo;
using Models.Estoque;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.dbo;
using Repository.Estoque;
using Repository.Financeiro;
using Repository.Seguranca;
using ViewModels.Estoque;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Repository for TrocaDevolucao; the context used throughout is the one given to the
    /// constructor.
    /// </summary>
    public class TrocaDevolucaoRepository : GenericRepository<TrocaDevolucao>
    {
        /// <summary>
        /// Salvar builds its helper repositories on this same context, so their reads and writes
        /// share its transaction.
        /// </summary>
        public TrocaDevolucaoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns the records whose Emissao falls on any day from inicio's date through fim's
        /// date, inclusive, for one company and establishment; the times passed in are ignored.
        /// </summary>
        public IList<TrocaDevolucao> GetPorPeriodoEmissao(DateTime inicio, DateTime fim, int empresaID, long estabelecimentoID)
        {
            // Drops the time of inicio so the range starts at midnight; for example, an inicio at
            // 14:30 becomes 00:00:00.000 of that same day.
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            // Moves fim to the last millisecond step of its day, so an fim at 09:00 still admits
            // an emission at 18:45 that day through the inclusive test below.
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            // Both CompareTo tests are inclusive. The result is read AsNoTracking, so changes made
            // to the returned entities are not saved by this context. An empty list is returned
            // when nothing matches.
            return context.TrocaDevolucao.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0 && x.EstabelecimentoID == estabelecimentoID).ToList();
        }

        /// <summary>
        /// Lists every exchange or return recorded against one movement, again limited to the given
        /// company and establishment and read untracked.
        /// </summary>
        public IList<TrocaDevolucao> GetPorMovimentos(int empresaID, long estabelecimentoID, long movimentoId)
        {
            return context.TrocaDevolucao.AsNoTracking().Where(x => x.EmpresaID == empresaID && x.EstabelecimentoID == estabelecimentoID && x.MovimentoID == movimentoId).ToList();
        }

        /// <summary>
        /// Saves a new exchange or return. validarPermissao false skips the authorization check.
        /// sincronizador true skips the credit and financial entries but still writes the record
        /// and the stock moves. On success Result holds model.ID; any rejection or exception only
        /// sets Message.
        /// </summary>
        public GenericResult<long> Salvar(TrocaDevolucao trocaDevolucao, Usuario usuario, bool validarPermissao = true, bool sincronizador = false)
        {
            GenericResult<long> result = new GenericResult<long>();
            // Every write below, including the intermediate context.Save calls, runs inside this
            // transaction. A return or exception before Commit leaves it uncommitted, and
            // disposing it rolls the work back.
            using (var transacao = context.Database.BeginTransaction())
            {
                try
                {
                    // Checked on the caller's object before anything is copied, so a request with
                    // no items never reaches validation or permission checks.
                    if (!trocaDevolucao.TrocaDevolucaoItem.Any())
                    {
                        result.Message = "Selecione pelo menos um produto";
                        return result;
                    }

                    // A new entity is filled field by field, so only the fields listed here and
                    // the children copied below are saved; anything else on trocaDevolucao, its ID
                    // included, is ignored.
                    TrocaDevolucao model = new TrocaDevolucao();

                    // DateTime.MinValue is taken to mean the timestamp was left empty, and the
                    // current time is used; a supplied timestamp is kept unchanged.
                    model.Inclusao = trocaDevolucao.Inclusao == DateTime.MinValue ? DateTime.Now : trocaDevolucao.Inclusao;
                    model.Edicao = trocaDevolucao.Edicao == DateTime.MinValue ? DateTime.Now : trocaDevolucao.Edicao;
                    // A supplied GUID is kept, and Guid.Empty gets a new one, so a record arriving
                    // with an identity keeps it.
                    model.GUID = trocaDevolucao.GUID == Guid.Empty ? Guid.NewGuid() : trocaDevolucao.GUID;

                    model.Emissao = trocaDevolucao.Emissao;
                    model.CaixaID = trocaDevolucao.CaixaID;
                    model.EmpresaID = trocaDevolucao.EmpresaID;
                    model.EstabelecimentoID = trocaDevolucao.EstabelecimentoID;
                    model.Motivo = trocaDevolucao.Motivo;
                    model.MovimentoID = trocaDevolucao.MovimentoID;
                    model.PessoaID = trocaDevolucao.PessoaID;
                    model.PlanoContaID = trocaDevolucao.PlanoContaID;
                    model.Tipo = trocaDevolucao.Tipo;
                    model.TotalMovimento = trocaDevolucao.TotalMovimento;
                    model.TotalTrocaDevolucao = trocaDevolucao.TotalTrocaDevolucao;
                    model.UsuarioID = trocaDevolucao.UsuarioID;
                    model.TrocaDevolucaoMotivoID = trocaDevolucao.TrocaDevolucaoMotivoID;

                    // Items are rebuilt with fresh timestamps and GUIDs, unlike the header, which
                    // keeps the values it was given.
                    foreach (TrocaDevolucaoItem item in trocaDevolucao.TrocaDevolucaoItem)
                    {
                        Item modelItem = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item.ItemID && f.EmpresaID == model.EmpresaID);

                        TrocaDevolucaoItem trocaDevolucaoItem = new TrocaDevolucaoItem();
                        trocaDevolucaoItem.Inclusao = DateTime.Now;
                        trocaDevolucaoItem.Edicao = DateTime.Now;
                        trocaDevolucaoItem.GUID = Guid.NewGuid();
                        trocaDevolucaoItem.TrocaDevolucaoID = model.ID;
                        trocaDevolucaoItem.ItemID = item.ItemID;
                        trocaDevolucaoItem.MovimentoItemID = item.MovimentoItemID;
                        trocaDevolucaoItem.Qtde = item.Qtde;
                        trocaDevolucaoItem.Valor = item.Valor;
                        trocaDevolucaoItem.ValorTotal = item.ValorTotal;
                        trocaDevolucaoItem.QtdeDevolver = item.QtdeDevolver;
                        // The amount to return is recomputed here instead of taken from the
                        // caller. Valor 10.333 with QtdeDevolver 3 gives 30.999, which becomes
                        // 31.00; Math.Round on decimal rounds half to even, so 0.469 × 5 = 2.345
                        // becomes 2.34.
                        trocaDevolucaoItem.ValorDevolver = Math.Round(item.Valor * item.QtdeDevolver, 2);

                        // Grade quantities are copied per row and column; the stock and transfer
                        // steps below read these copies.
                        foreach (var grades in item.TrocaDevolucaoItemGrade)
                        {
                            TrocaDevolucaoItemGrade grade = new TrocaDevolucaoItemGrade();
                            grade.TrocaDevolucaoItemID = trocaDevolucaoItem.ID;
                            grade.ColunaID = grades.ColunaID;
                            grade.LinhaID = grades.LinhaID;
                            grade.Qtde = grades.Qtde;
                            trocaDevolucaoItem.TrocaDevolucaoItemGrade.Add(grade);
                        }

                        model.TrocaDevolucaoItem.Add(trocaDevolucaoItem);
                    }

                    // Payment forms are copied with their values as given; the Tipo 1 check below
                    // sums these copies.
                    foreach (TrocaDevolucaoFormaPagamento trocaDevolucaoFormaPagamento in trocaDevolucao.TrocaDevolucaoFormaPagamento)
                    {
                        TrocaDevolucaoFormaPagamento trocaDevolucaoFormaPagamentoModel = new TrocaDevolucaoFormaPagamento();
                        trocaDevolucaoFormaPagamentoModel.Inclusao = DateTime.Now;
                        trocaDevolucaoFormaPagamentoModel.Edicao = DateTime.Now;
                        trocaDevolucaoFormaPagamentoModel.GUID = Guid.NewGuid();
                        trocaDevolucaoFormaPagamentoModel.FormaPagamentoID = trocaDevolucaoFormaPagamento.FormaPagamentoID;
                        trocaDevolucaoFormaPagamentoModel.Valor = trocaDevolucaoFormaPagamento.Valor;
                        model.TrocaDevolucaoFormaPagamento.Add(trocaDevolucaoFormaPagamentoModel);
                    }

                    // Tipo 0 ends in a credit to model.PessoaID, so the company's default sale
                    // customer is refused as participant. The control panel is looked up by the
                    // user's EmpresaID, not the record's.
                    if (model.Tipo == 0)
                    {
                        var painelControle = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);

                        // Each link is checked for null, so a company without a control panel,
                        // movement settings or a default customer passes this check.
                        if (painelControle != null && painelControle.PainelControleMovimentacao != null && painelControle.PainelControleMovimentacao.VendaClientePadraoID != null && model.PessoaID == painelControle.PainelControleMovimentacao.VendaClientePadraoID.Value)
                        {
                            result.Message = "Participante não pode ser o padrão, por gentileza troque por outro!";
                            return result;
                        }
                    }
                    else if (model.Tipo == 1)
                    {
                        // For Tipo 1 the payment forms must add up to the exchange total, within a
                        // tolerance in either direction; other Tipo values skip both checks.
                        decimal totalFormaPagamento = model.TrocaDevolucaoFormaPagamento.Sum(s => s.Valor);

                        if (model.TotalTrocaDevolucao > totalFormaPagamento)
                        {
                            // Differences of up to 0.05 are accepted. With a total of 100.00,
                            // payments of 99.96 (a difference of 0.04) and of 99.95 (exactly 0.05)
                            // pass, while 99.94 is rejected.
                            if ((model.TotalTrocaDevolucao - totalFormaPagamento) > 0.05m)
                            {
                                result.Message = $"Valor de troca {model.TotalTrocaDevolucao.ToString("N")} está maior que o valor dos pagamentos selecionado {totalFormaPagamento.ToString("N")}";

                                return result;
                            }
                        }
                        else if (totalFormaPagamento > model.TotalTrocaDevolucao)
                        {
                            // The same 0.05 tolerance applies the other way: payments of 100.05
                            // against a total of 100.00 pass, and 100.06 fails.
                            if ((totalFormaPagamento - model.TotalTrocaDevolucao) > 0.05m)
                            {
                                result.Message = $"Valor dos pagamentos {totalFormaPagamento.ToString("N")} está maior que o valor de troca {model.TotalTrocaDevolucao.ToString("N")}";
                                return result;
                            }
                        }
                    }

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    // The permission check comes after the data checks, so a request with bad data
                    // gets the data message even when the user also lacks permission.
                    if (validarPermissao && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/TrocaDevolucao/Novo", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";

                        return result;
                    }

                    // Every rejection returns before this call. The stock, transfer and credit
                    // steps below use model.ID, so they depend on it being set by this point.
                    Novo(model, usuario);

                    long estabelecimentoDestinoID = 0;
                    long setorDestinoID = 0;
                    bool destinoEntrada = false;

                    // Only a motivo with Destino set sends the goods elsewhere. With no motivo, or
                    // with Destino false, the values stay at 0 and every item goes back to stock
                    // in the sector it left from.
                    if (model.TrocaDevolucaoMotivoID != null)
                    {
                        TrocaDevolucaoMotivo trocaDevolucaoMotivo = context.TrocaDevolucaoMotivo.FirstOrDefault(f => f.ID == model.TrocaDevolucaoMotivoID.Value);

                        if (trocaDevolucaoMotivo != null)
                        {
                            if (trocaDevolucaoMotivo.Destino)
                            {
                                estabelecimentoDestinoID = trocaDevolucaoMotivo.DestinoEstabelecimentoID.Value;
                                setorDestinoID = trocaDevolucaoMotivo.DestinoSetorID.Value;
                                destinoEntrada = true;
                            }
                        }
                    }

                    // A single EstoqueRepository on the shared context serves every stock entry
                    // made by this call.
                    EstoqueRepository estoqueRepository = new EstoqueRepository(context);

                    // A transfer has one origin sector, so the items go into one transfer per sector
                    // they left from.
                    Dictionary<long, TransferenciaEstoque> transferencias = new Dictionary<long, TransferenciaEstoque>();

                    // Walks the rebuilt items on model, so QtdeDevolver and the grades are the
                    // copies made above.
                    foreach (TrocaDevolucaoItem item in model.TrocaDevolucaoItem)
                    {
                        // The original sale line supplies the sector, unit and factor; both
                        // branches below read its SetorID.Value.
                        MovimentoItem movimentoItem = context.MovimentoItem.FirstOrDefault(f => f.ID == item.MovimentoItemID);

                        Item modelItem = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == item.ItemID && f.EmpresaID == model.EmpresaID);

                        // When the motivo has a destination, no stock entry is made here; the
                        // items are moved by transfers from their original sector instead.
                        if (destinoEntrada)
                        {
                            // Groups items by the sector they were sold from. Items from sectors
                            // 4, 4 and 7 produce two transfers, one holding two items and one
                            // holding one.
                            if (!transferencias.ContainsKey(movimentoItem.SetorID.Value))
                            {
                                transferencias.Add(movimentoItem.SetorID.Value, new TransferenciaEstoque());
                            }

                            // Each transfer item is created already authorized for the full
                            // QtdeDevolver, with requested and authorized quantities equal.
                            TransferenciaEstoqueItem transferenciaEstoqueItem = new TransferenciaEstoqueItem();
                            transferenciaEstoqueItem.GUID = Guid.NewGuid();
                            transferenciaEstoqueItem.Inclusao = DateTime.Now;
                            transferenciaEstoqueItem.Edicao = DateTime.Now;
                            transferenciaEstoqueItem.ItemID = modelItem.ID;
                            transferenciaEstoqueItem.Quantidade = item.QtdeDevolver;
                            transferenciaEstoqueItem.QuantidadeAutorizada = item.QtdeDevolver;
                            transferenciaEstoqueItem.Situacao = (byte)Enumerador.Estoque.TransferenciaEstoqueItemSituacao.Autorizado;

                            // Each grade cell goes into both the requested and the authorized
                            // grade lists with the same quantity.
                            foreach (var grades in item.TrocaDevolucaoItemGrade)
                            {
                                TransferenciaEstoqueItemGrade transferenciaEstoqueItemGrade = new TransferenciaEstoqueItemGrade();
                                transferenciaEstoqueItemGrade.GUID = Guid.NewGuid();
                                transferenciaEstoqueItemGrade.Inclusao = DateTime.Now;
                                transferenciaEstoqueItemGrade.Edicao = DateTime.Now;

                                transferenciaEstoqueItemGrade.LinhaID = grades.LinhaID;
                                transferenciaEstoqueItemGrade.ColunaID = grades.ColunaID;
                                transferenciaEstoqueItemGrade.Qtde = grades.Qtde;
                                transferenciaEstoqueItem.TransferenciaEstoqueItemGrade.Add(transferenciaEstoqueItemGrade);

                                TransferenciaEstoqueItemGradeAutorizado transferenciaEstoqueItemGradeAutorizado = new TransferenciaEstoqueItemGradeAutorizado();
                                transferenciaEstoqueItemGradeAutorizado.GUID = Guid.NewGuid();
                                transferenciaEstoqueItemGradeAutorizado.Inclusao = DateTime.Now;
                                transferenciaEstoqueItemGradeAutorizado.Edicao = DateTime.Now;

                                transferenciaEstoqueItemGradeAutorizado.LinhaID = grades.LinhaID;
                                transferenciaEstoqueItemGradeAutorizado.ColunaID = grades.ColunaID;
                                transferenciaEstoqueItemGradeAutorizado.Qtde = grades.Qtde;
                                transferenciaEstoqueItem.TransferenciaEstoqueItemGradeAutorizado.Add(transferenciaEstoqueItemGradeAutorizado);
                            }

                            transferencias[movimentoItem.SetorID.Value].TransferenciaEstoqueItem.Add(transferenciaEstoqueItem);
                        }
                        else
                        {
                            // Items with ProdutoTipo 3 post one stock entry per grade cell, using
                            // that cell's quantity; such an item with no grades posts no entry at
                            // all.
                            if (modelItem.ProdutoTipo == 3)
                            {
                                foreach (var grades in item.TrocaDevolucaoItemGrade)
                                {
                                    AtualizaEstoqueParametroViewModel atualizaEstoqueParametro = new AtualizaEstoqueParametroViewModel();

                                    atualizaEstoqueParametro.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                                    atualizaEstoqueParametro.Natureza = (byte)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                                    atualizaEstoqueParametro.Tipo = (byte)Enumerador.Estoque.AtualizaEstoqueTipo.TrocaDevolucao;
                                    atualizaEstoqueParametro.TrocaDevolucaoId = model.ID;
                                    atualizaEstoqueParametro.EstabelecimentoId = model.EstabelecimentoID;
                                    atualizaEstoqueParametro.Emissao = model.Emissao;
                                    atualizaEstoqueParametro.SetorId = movimentoItem.SetorID.Value;
                                    atualizaEstoqueParametro.Qtde = grades.Qtde;
                                    // A missing unit is passed as 0. Unit and factor come from the
                                    // original sale line, not from the item.
                                    atualizaEstoqueParametro.MedidaId = movimentoItem.MedidaID == null ? 0 : movimentoItem.MedidaID.Value;
                                    atualizaEstoqueParametro.Fator = movimentoItem.Fator;
                                    atualizaEstoqueParametro.ColunaId = grades.ColunaID;
                                    atualizaEstoqueParametro.LinhaId = grades.LinhaID;

                                    estoqueRepository.AtualizaEstoque(atualizaEstoqueParametro, modelItem, usuario);
                                }
                            }
                            else
                            {
                                // Any other ProdutoTipo posts a single entry into the original
                                // sector for the whole QtdeDevolver.
                                AtualizaEstoqueParametroViewModel atualizaEstoqueParametro = new AtualizaEstoqueParametroViewModel();

                                atualizaEstoqueParametro.Situacao = (byte)Enumerador.Estoque.EstoqueSituacao.Normal;
                                atualizaEstoqueParametro.Natureza = (byte)Enumerador.Movimentacao.MovimentoNatureza.Entrada;
                                atualizaEstoqueParametro.Tipo = (byte)Enumerador.Estoque.AtualizaEstoqueTipo.TrocaDevolucao;
                                atualizaEstoqueParametro.TrocaDevolucaoId = model.ID;
                                atualizaEstoqueParametro.EstabelecimentoId = model.EstabelecimentoID;
                                atualizaEstoqueParametro.Emissao = model.Emissao;
                                atualizaEstoqueParametro.SetorId = movimentoItem.SetorID.Value;

                                atualizaEstoqueParametro.Qtde = item.QtdeDevolver;
                                atualizaEstoqueParametro.MedidaId = movimentoItem.MedidaID == null ? 0 : movimentoItem.MedidaID.Value;
                                atualizaEstoqueParametro.Fator = movimentoItem.Fator;

                                estoqueRepository.AtualizaEstoque(atualizaEstoqueParametro, modelItem, usuario);
                            }
                        }
                    }

                    // The transfers are saved together at the end, so each one's code counts on from
                    // the one before.
                    int transferenciasAnteriores = 0;

                    // One transfer is finished and added for each origin sector collected above;
                    // the user is recorded as both requester and authorizer.
                    foreach (long setorOrigemId in transferencias.Keys)
                    {
                        TransferenciaEstoque transferenciaEstoque = transferencias[setorOrigemId];
                        TransferenciaEstoqueRepository transferenciaEstoqueRepository = new TransferenciaEstoqueRepository(context);
                        transferenciaEstoque.GUID = Guid.NewGuid();
                        transferenciaEstoque.Inclusao = DateTime.Now;
                        transferenciaEstoque.Edicao = DateTime.Now;
                        transferenciaEstoque.EmpresaID = model.EmpresaID;
                        transferenciaEstoque.Solicitacao = DateTime.Now;
                        transferenciaEstoque.PrevisaoEntrega = DateTime.Now;
                        transferenciaEstoque.PessoaID = usuario.PessoaID.Value;
                        transferenciaEstoque.PessoaNome = usuario.Pessoa.Nome;
                        transferenciaEstoque.AutorizadorID = usuario.PessoaID.Value;
                        transferenciaEstoque.AutorizadorNome = usuario.Pessoa.Nome;
                        // Request, expected delivery and conclusion all carry the same moment, so
                        // the transfer is recorded as already concluded.
                        transferenciaEstoque.Conclusao = transferenciaEstoque.PrevisaoEntrega;
                        transferenciaEstoque.Situacao = (byte)Enumerador.Estoque.TransferenciaEstoqueSituacao.Autorizado;
                        // If ObterProximoCodigo returns 120, the transfers get codes "120", "121"
                        // and "122" in loop order.
                        transferenciaEstoque.Codigo = (transferenciaEstoqueRepository.ObterProximoCodigo(usuario.EmpresaID) + transferenciasAnteriores++).ToString();
                        transferenciaEstoque.EstabelecimentoOrigemID = model.EstabelecimentoID;
                        transferenciaEstoque.SetorOrigemID = setorOrigemId;
                        transferenciaEstoque.EstabelecimentoDestinoID = estabelecimentoDestinoID;
                        transferenciaEstoque.SetorDestinoID = setorDestinoID;
                        transferenciaEstoque.Observacao = "Transferência criada através de Troca/Devolução";
                        // Passed by ref, so the object added to the context next is whatever
                        // reference TransfereEstoque leaves in transferenciaEstoque.
                        transferenciaEstoqueRepository.TransfereEstoque(ref transferenciaEstoque, usuario, true, false);
                        context.TransferenciaEstoque.Add(transferenciaEstoque);
                    }

                    // A synchronizer call writes no credit and no financial entries.
                    if (!sincronizador)
                    {
                        if (model.Tipo == 0)
                        {
                            // The credit is the sum of the rounded ValorDevolver values; items at
                            // 31.00 and 2.34 give a credit of 33.34.
                            decimal totalCredito = model.TrocaDevolucaoItem.Sum(s => s.ValorDevolver);

                            PessoaCreditoRepository pessoaCreditoRepository = new PessoaCreditoRepository(context);
                            // The base object comes from CriarObjetoCredito, and the fields below
                            // overwrite it with the value, the person, the establishment and a
                            // Somar type.
                            PessoaCredito pessoaCredito = pessoaCreditoRepository.CriarObjetoCredito();
                            pessoaCredito.Valor = totalCredito;
                            pessoaCredito.TrocaDevolucaoID = model.ID;
                            pessoaCredito.Descricao = "Troca de Mercadória";
                            pessoaCredito.EstabelecimentoID = model.EstabelecimentoID;
                            pessoaCredito.PessoaID = model.PessoaID;
                            pessoaCredito.Tipo = (byte)Enumerador.dbo.PessoaCreditoTipo.Somar;

                            context.PessoaCredito.Add(pessoaCredito);
                        }
                        else if (model.Tipo == 1)
                        {
                            // For a return, only payment forms whose FormaPagamento.Tipo is 0
                            // produce financial entries; other forms are refunded without any.
                            foreach (TrocaDevolucaoFormaPagamento trocaDevolucaoFormaPagamento in model.TrocaDevolucaoFormaPagamento)
                            {
                                FormaPagamento modelFormaPagamento = context.FormaPagamento.AsNoTracking().FirstOrDefault(f => f.ID == trocaDevolucaoFormaPagamento.FormaPagamentoID && f.EmpresaID == model.EmpresaID);

                                if (modelFormaPagamento.Tipo == 0)
                                {
                                    // Each qualifying form becomes a single-installment payable
                                    // that is already paid. It is dated now, is tied to the
                                    // record's caixa and plan account, and so requires CaixaID and
                                    // PlanoContaID.
                                    Conta conta = new Conta();

                                    conta.Inclusao = DateTime.Now;
                                    conta.Edicao = DateTime.Now;
                                    conta.GUID = Guid.NewGuid();

                                    conta.CaixaID = model.CaixaID.Value;
                                    conta.Tipo = (byte)Enumerador.Financeiro.ContaTipo.ContaPagar;
                                    conta.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                                    conta.EmpresaID = usuario.EmpresaID;
                                    conta.EstabelecimentoID = model.EstabelecimentoID;
                                    conta.PessoaID = model.PessoaID;
                                    var pessoa = context.Pessoa.AsNoTracking().FirstOrDefault(f => f.ID == model.PessoaID && f.EmpresaID == usuario.EmpresaID);
                                    conta.PessoaNome = pessoa.Nome;
                                    conta.PlanoContaID = model.PlanoContaID.Value;
                                    var planoConta = context.PlanoConta.AsNoTracking().FirstOrDefault(f => f.ID == model.PlanoContaID.Value && f.EmpresaID == usuario.EmpresaID);
                                    conta.PlanoContaNome = planoConta.Nome;

                                    conta.FormaPagamentoID = trocaDevolucaoFormaPagamento.FormaPagamentoID;
                                    conta.Emissao = DateTime.Now;
                                    conta.Vencimento = DateTime.Now;
                                    conta.Pagamento = DateTime.Now;
                                    conta.Historico = "Devolução de Mercadória";
                                    conta.Valor = trocaDevolucaoFormaPagamento.Valor;
                                    conta.Total = conta.Valor;
                                    conta.TotalConta = conta.Valor;
                                    conta.Parcela = 1;
                                    conta.Parcelas = 1;

                                    var caixa = context.Caixa.AsNoTracking().FirstOrDefault(f => f.ID == model.CaixaID.Value && f.EmpresaID == usuario.EmpresaID);

                                    // One allocation line carries the whole total to the record's
                                    // plan account and establishment.
                                    ContaRateio contaRateio = new ContaRateio();
                                    contaRateio.PlanoContaID = conta.PlanoContaID.Value;
                                    contaRateio.EstabelecimentoID = conta.EstabelecimentoID;
                                    contaRateio.Valor = conta.Total;
                                    contaRateio.ValorPago = conta.Total;
                                    conta.ContaRateio.Add(contaRateio);
                                    context.Conta.Add(conta);
                                    // The conta is saved before its ID is copied into
                                    // pagamentoItem.ContaID below.
                                    context.Save();

                                    // The payment has a single item, fully paid. Its establishment
                                    // comes from the caixa, not from the record.
                                    Pagamento pagamento = new Pagamento();
                                    pagamento.DataAutorizacao = conta.Emissao;
                                    pagamento.EmpresaID = usuario.EmpresaID;
                                    pagamento.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                                    pagamento.UsuarioAutorizacaoID = usuario.Id;
                                    pagamento.UsuarioCriouID = usuario.Id;
                                    PagamentoItem pagamentoItem = new PagamentoItem();
                                    pagamento.EstabelecimentoID = caixa.EstabelecimentoID.Value;
                                    pagamento.Tipo = conta.Tipo;
                                    pagamento.Total = conta.Total;
                                    pagamentoItem.ContaID = conta.ID;
                                    pagamentoItem.Total = conta.Total;
                                    pagamentoItem.Recebido = conta.Total;
                                    pagamentoItem.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                                    pagamento.PagamentoItem.Add(pagamentoItem);
                                    context.Pagamento.Add(pagamento);
                                    // The payment is saved before its ID is copied into
                                    // contaPagamento.PagamentoID below.
                                    context.Save();

                                    // Links the conta to the payment, the caixa and the financial
                                    // account of the caixa's FrenteCaixa.
                                    ContaPagamento contaPagamento = new ContaPagamento();
                                    contaPagamento.FormaPagamentoID = conta.FormaPagamentoID;
                                    contaPagamento.ContaFinanceiraID = caixa.FrenteCaixa.ContaFinanceiraID;
                                    contaPagamento.Valor = conta.Total;
                                    contaPagamento.PagamentoID = pagamento.ID;
                                    contaPagamento.Data = conta.Emissao;
                                    contaPagamento.Situacao = (byte)Enumerador.Financeiro.ContaSituacao.Pago;
                                    contaPagamento.Total = conta.Total;
                                    contaPagamento.CaixaID = caixa.ID;
                                    // Attached through the tracked conta's collection, so it is
                                    // written by the SaveChanges below.
                                    conta.ContaPagamento.Add(contaPagamento);
                                }
                            }
                        }
                    }

                    // Writes whatever is still pending, such as the transfers, the credit and the
                    // ContaPagamento rows, before the commit.
                    context.SaveChanges(usuario);

                    // Commit comes only after every save has succeeded, so the record, the stock,
                    // the transfers and the financial entries are stored together or not at all.
                    transacao.Commit();

                    result.Success = true;
                    // The caller receives the ID of the new entity, not the ID of the object
                    // passed in.
                    result.Result = model.ID;
                }
                catch (Exception ex)
                {
                    // Any exception becomes a message. Commit is never reached, so disposing the
                    // transaction discards the partial work.
                    result.Message = Infra.Resource.InnerException.Exception(ex, true);
                }
            }

            // Reached after success or after an exception; validation and permission failures
            // return earlier from inside the transaction block.
            return result;
        }
    }
}
