/*
 * Reads and writes Orcamento records for one company at a time, through the EntitiesContext passed
 * to GenericRepository. The query methods filter by EmpresaID, and most also filter by
 * EstabelecimentoID. Before comparing Validade or Inclusao they widen the given dates to whole
 * days. Salvar runs inside one database transaction: it validates the header, the person, the
 * price table, the payment rows and each item's grade or lote split. It then either numbers a new
 * record and hands it to Novo, or copies changes onto the tracked entity, reconciles child rows
 * and adjusts ItemGrade and ItemLote stock quantities before SaveChanges. Excluir marks the record
 * Excluido and writes an audit entry rather than removing the row.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Models.Movimentacao;
using Repository.Seguranca;
using Models.Seguranca;
using Repository.dbo;
using Models;
using Models.dbo;
using Repository.Configuracao;
using Models.Financeiro;
using Repository.Financeiro;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Repository for Orcamento whose helper repositories are all built on the same context, so
    /// lookups and changes made during Salvar or Excluir go through one EntitiesContext.
    /// </summary>
    public class OrcamentoRepository : GenericRepository<Orcamento>
    {
        /// <summary>
        /// The context is kept by the base class and read here as the inherited context field;
        /// every repository created inside this class receives this same instance.
        /// </summary>
        public OrcamentoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns one more than the highest numeric Codigo among the company's records. When
        /// sequencialDiario is true, only records included today count. Codigo is converted with
        /// Convert.ToInt64, so the maximum is numeric and not textual: codes "7", "12" and "9" give
        /// 12, and the result is 13. With no matching records the result is 1.
        /// </summary>
        public long GetProximoCodigoVendas(int empresaId, bool sequencialDiario = false)
        {
            // Stays 0 when no record matches, which makes the returned code 1.
            long codigo = 0;

            if (sequencialDiario)
            {
                // The day bounds are rebuilt from today's year, month and day.
                var dataInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                // Inclusive upper bound of today, paired with the start-of-day bound above and
                // compared with <= below.
                var datafim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59, 997);

                // Any is checked first because Max on an empty sequence throws
                // InvalidOperationException. ToList loads the matching rows so that
                // Convert.ToInt64 runs on the loaded objects and not inside the query. A Codigo
                // that is not a whole number makes Convert.ToInt64 throw.
                codigo = ObterTodos().Any(x => x.EmpresaID == empresaId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0).ToList().Max(x => Convert.ToInt64(x.Codigo)) : 0;
            }
            else
            {
                // Same calculation over every record of the company, with no date filter.
                codigo = ObterTodos().Any(x => x.EmpresaID == empresaId) ? ObterTodos().Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt64(x.Codigo)) : 0;
            }

            // Example: a highest existing code of 41 returns 42.
            return Convert.ToInt64(codigo) + 1;
        }

        /// <summary>
        /// Tracked lookup that also checks EmpresaID, so an id belonging to another company returns
        /// null. Salvar's edit path loads the entity it modifies through this method.
        /// </summary>
        public Orcamento ObterPorId(long id, int empresaId)
        {
            return context.Orcamento.FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Same lookup through AsNoTracking, so the returned object is not tracked and changes made
        /// to it are not picked up by SaveChanges on this context.
        /// </summary>
        public Orcamento ObterPorIdNoTracking(long id, int empresaId)
        {
            return context.Orcamento.AsNoTracking().FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Returns records whose Validade is on or after the start of the given day. Unlike the two
        /// period methods below, it does not exclude records in the Excluido situation.
        /// </summary>
        public List<Orcamento> GetPorValidade(DateTime data, int empresaId, long estabelecimentoId)
        {
            // The time of day is dropped, so a call made at 14:30 still returns records whose
            // Validade is earlier that same day.
            var dataFormatada = new DateTime(data.Year, data.Month, data.Day, 0, 0, 0, 0);
            return context.Orcamento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Validade.CompareTo(dataFormatada) >= 0).ToList();
        }

        /// <summary>
        /// Both bounds are inclusive and widened to whole days, so inicio and fim may fall on the
        /// same date. Records whose Situacao is Excluido are left out.
        /// </summary>
        public List<Orcamento> GetPeriodoPorValidade(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Orcamento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Validade.CompareTo(dataInicio) >= 0 && x.Validade.CompareTo(datafim) <= 0 && x.Situacao != (byte)Enumerador.Movimentacao.OrcamentoSituacao.Excluido).ToList();
        }

        /// <summary>
        /// Same whole-day period filter as GetPeriodoPorValidade, applied to the Inclusao date
        /// instead of Validade.
        /// </summary>
        public List<Orcamento> GetPeriodoPorInclusao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            var datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);
            return context.Orcamento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Inclusao.CompareTo(dataInicio) >= 0 && x.Inclusao.CompareTo(datafim) <= 0 && x.Situacao != (byte)Enumerador.Movimentacao.OrcamentoSituacao.Excluido).ToList();
        }

        public List<Orcamento> ObterTodosNaoSincronizado(long empresaId)
        {
            return context.Orcamento.Include(x => x.OrcamentoItem.Select(i => i.Item)).Where(x => x.EmpresaID == empresaId && x.SincronizacaoStatus == (byte)Enumerador.Pdv.SincronizacaoRegistroStatus.Todos).ToList();
        }

        /// <summary>
        /// Cancels the record by setting Situacao to Excluido and recording a Cancelamento audit
        /// entry, then saves through SaveChangesBasic. The row itself is not removed from the
        /// context here.
        /// </summary>
        public override void Excluir(Orcamento orcamento, Usuario usuario)
        {
            try
            {
                // Set before the audit is built, so the status change and the audit entry go out
                // in the same SaveChangesBasic call below.
                orcamento.Situacao = (byte)Enumerador.Movimentacao.OrcamentoSituacao.Excluido;
                var paginaTipo = "/Movimentacao/Orcamento";
                var auditoriaRepository = new AuditoriaRepository(context);
                // The audit details list Codigo, the participant name and Total in a JSON-like
                // text with empty previous values. orcamento.Pessoa must already be loaded,
                // because Nome is read from it. Total is formatted with "N" under the current
                // culture.
                var auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Cancelamento, "Orçamento", paginaTipo, paginaTipo, orcamento.ID.ToString(), @"[{'campo': 'Código', 'anterior': '', 'atual': '" + orcamento.Codigo + "'}, {'campo': 'Participante', 'anterior': '', 'atual': '" + orcamento.Pessoa.Nome + "'}, {'campo': 'Total', 'anterior': '', 'atual': '" + orcamento.Total.ToString("N") + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);

                // Saves the Situacao change together with whatever the audit Salvar call left
                // pending on the shared context.
                context.SaveChangesBasic();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a new Exception built only from the message that
                // InnerException.Exception produces. The original exception is not attached as
                // InnerException.
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        /// <summary>
        /// Validates and persists either a new Orcamento (ID 0) or changes to an existing one, all
        /// inside one transaction. Passing sincronizacao as true skips the Validade check for new
        /// records and the minimum-price checks on items. The incoming items and their grade and
        /// lote collections are changed in place: zero rows are dropped and rows of the wrong kind
        /// are cleared.
        /// </summary>
        public void Salvar(Orcamento orcamento, Usuario usuario, bool sincronizacao = false)
        {
            // Commit is reached only after every check and save succeeds. An exception thrown
            // before that leaves the transaction uncommitted, and disposing an uncommitted EF
            // transaction rolls it back.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // At least one item is required. A null OrcamentoItem collection also fails
                    // here, since Any throws on null, and that error is wrapped by the catch
                    // below.
                    if (!orcamento.OrcamentoItem.Any())
                    {
                        throw new Exception("É Obrigatório no minimo um item");
                    }

                    // The Validade rule applies only to records whose SincronizacaoTipo is Novo
                    // and that are not being saved by a synchronization.
                    if (orcamento.SincronizacaoTipo == (byte)Enumerador.Pdv.SincronizacaoRegistroTipo.Novo && !sincronizacao)
                    {
                        // The comparison uses today's date at midnight, so a Validade of today at
                        // any time passes and only earlier days fail.
                        if (orcamento.Validade < DateTime.Now.Date)
                        {
                            throw new Exception("A data da Validade não pode ser menor que hoje");
                        }
                    }

                    var painelControleRepository = new PainelControleRepository(context);
                    // The company must have a control panel record before anything is saved. Its
                    // content is not used further in this method.
                    if (painelControleRepository.ObterPorEmpresa(usuario.EmpresaID) == null)
                    {
                        throw new Exception("Painel de Controle não configurado");
                    }

                    var pessoaRepository = new PessoaRepository(context);
                    var pessoa = pessoaRepository.ObterPorId(orcamento.PessoaID);
                    // The participant must exist and belong to the user's company. A person from
                    // another company is reported as not found.
                    if (pessoa == null || pessoa.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Participante não encontrado");
                    }

                    var precoRepository = new PrecoRepository(context);
                    var preco = precoRepository.ObterPorId(orcamento.PrecoID);
                    // The price table must exist in the user's company. Its id is used later to
                    // find each product's ItemPreco row.
                    if (preco == null || preco.EmpresaID != usuario.EmpresaID)
                    {
                        throw new Exception("Preço não encontrado");
                    }

                    if (!orcamento.VendedorID.HasValue)
                    {
                        throw new Exception("Campo Vendedor Obrigatório");
                    }

                    // Every payment row needs a selected FormaPagamentoID. An empty payment
                    // collection passes this check.
                    foreach (var item in orcamento.OrcamentoFormaPagamento)
                    {
                        if (item.FormaPagamentoID == 0)
                        {
                            throw new Exception("Forma de Pagamento não selecionado");
                        }
                    }

                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // The navigation property now points at the person loaded and checked above.
                    orcamento.Pessoa = pessoa;

                    // The header totals are computed from each item's quantity times price, the
                    // same value the item subtotals get below. Example: items 100 and 50,
                    // Acrescimo 10, Desconto 5 give Total 155.
                    orcamento.SubTotal = orcamento.OrcamentoItem.Sum(x => x.Qde * x.Valor);
                    // These totals come from the incoming items before any item is checked. The
                    // edit branch copies them onto the stored entity unchanged.
                    orcamento.Total = orcamento.SubTotal + orcamento.Acrescimo - orcamento.Desconto;

                    var itemRepository = new ItemRepository(context);

                    // The first pass over the items checks that each product exists and that its
                    // grade or lote split adds up to the item quantity. Both the new and the edit
                    // paths run it. Products of any other type pass through untouched.
                    foreach (var orcamentoItem in orcamento.OrcamentoItem)
                    {
                        var item = itemRepository.ObterPorId(orcamentoItem.ItemID);
                        if (item == null || item.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado");
                        }

                        // For a grade product, zero-quantity grade rows are dropped and the rest
                        // must add up to Qde. Example: Qde 5 with grades 2, 3 and 0 keeps 2 and 3
                        // and passes; grades 2 and 2 throw.
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                        {
                            // ToList takes a snapshot, because removing items from a collection
                            // while enumerating it directly throws InvalidOperationException.
                            foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade.Where(x => x.Qtde == 0).ToList())
                            {
                                orcamentoItem.OrcamentoItemGrade.Remove(itemGrade);
                            }

                            var gradeTotalQuantidade = orcamentoItem.OrcamentoItemGrade.Sum(x => x.Qtde);
                            if (gradeTotalQuantidade == 0)
                            {
                                throw new Exception(string.Format("Produto {0} é do tipo grade, coloque a quantidade de cada grade", item.Nome));
                            }

                            if (orcamentoItem.Qde != gradeTotalQuantidade)
                            {
                                throw new Exception(string.Format("Produto {0} está com a quantidade {1} e a grade deste produto está com {2}", item.Nome, orcamentoItem.Qde.ToString("N"), gradeTotalQuantidade.ToString("N")));
                            }

                            // A grade product keeps no lote rows, so only one kind of split is
                            // saved for the item.
                            foreach (var itemLote in orcamentoItem.OrcamentoItemLote.ToList())
                            {
                                orcamentoItem.OrcamentoItemLote.Remove(itemLote);
                            }
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Lote)
                        {
                            // The lote branch mirrors the grade branch: zero rows are dropped, the
                            // remaining lote quantities must add up to Qde, and any grade rows are
                            // cleared.
                            foreach (var itemLote in orcamentoItem.OrcamentoItemLote.Where(x => x.Qtde == 0).ToList())
                            {
                                orcamentoItem.OrcamentoItemLote.Remove(itemLote);
                            }

                            var gradeTotalQuantidade = orcamentoItem.OrcamentoItemLote.Sum(x => x.Qtde);
                            if (gradeTotalQuantidade == 0)
                            {
                                throw new Exception(string.Format("Produto {0} é do tipo lote, coloque a quantidade de cada lote", item.Nome));
                            }

                            if (orcamentoItem.Qde != gradeTotalQuantidade)
                            {
                                throw new Exception(string.Format("Produto {0} está com a quantidade {1} e os lotes deste produto está com {2}", item.Nome, orcamentoItem.Qde.ToString("N"), gradeTotalQuantidade.ToString("N")));
                            }

                            foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade.ToList())
                            {
                                orcamentoItem.OrcamentoItemGrade.Remove(itemGrade);
                            }
                        }
                    }

                    // An ID of 0 selects the insert path; any other value is treated as an edit of
                    // an existing record.
                    if (orcamento.ID == 0)
                    {
                        // Every new record starts in the Aberta situation, which is the only
                        // situation the edit path accepts later.
                        orcamento.Situacao = (byte)Enumerador.Movimentacao.OrcamentoSituacao.Aberta;

                        // Authorization is checked against the group permission for the
                        // new-quotation page path.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Orcamento/Novo", ""))
                        {
                            throw new Exception("Você não tem autorização para incluir um orçamento");
                        }

                        // A Codigo supplied by the caller is kept. Otherwise the next company-wide
                        // number is used, because sequencialDiario is left at false.
                        if (string.IsNullOrEmpty(orcamento.Codigo))
                        {
                            orcamento.Codigo = GetProximoCodigoVendas(usuario.EmpresaID).ToString();
                        }

                        // The company and establishment always come from the user, replacing
                        // whatever the caller sent.
                        orcamento.EmpresaID = usuario.EmpresaID;
                        orcamento.EstabelecimentoID = usuario.EstabelecimentoID;

                        // Items are numbered 1, 2, 3 in collection order, and Codigo holds the
                        // same number as text.
                        short sequencial = 1;
                        foreach (var orcamentoItem in orcamento.OrcamentoItem)
                        {
                            // The product is loaded again here, because this pass needs its
                            // prices, measures and sectors.
                            var item = itemRepository.ObterPorId(orcamentoItem.ItemID);
                            if (item == null || item.EmpresaID != usuario.EmpresaID)
                            {
                                throw new Exception("Produto não encontrado");
                            }

                            orcamentoItem.Item = item;
                            orcamentoItem.Sequencial = sequencial;
                            orcamentoItem.Codigo = sequencial.ToString();

                            sequencial++;

                            // The product must have a price in the price table chosen for the
                            // quotation, otherwise the save fails.
                            var precoItem = item.ItemPreco.FirstOrDefault(x => x.PrecoID == orcamento.PrecoID);

                            if (precoItem == null)
                            {
                                throw new Exception(string.Format("Preço do produto {0} não encontrado", item.Nome));
                            }

                            // The measure flagged Principal is used first, then the first measure
                            // of any kind; a product with no measure fails.
                            var medidaItem = item.ItemMedida.FirstOrDefault(x => x.Principal);
                            if (medidaItem == null)
                            {
                                medidaItem = item.ItemMedida.FirstOrDefault();
                            }

                            if (medidaItem == null)
                            {
                                throw new Exception(string.Format("Fator de Medida do produto {0} não encontrado", item.Nome));
                            }

                            // The sale sector must be defined for the user's establishment, and it
                            // becomes the item's SetorID.
                            var itemSetorSaida = item.ItemSetorSaida.FirstOrDefault(x => x.EstabelecimentoID == usuario.EstabelecimentoID);

                            if (itemSetorSaida == null)
                            {
                                throw new Exception(string.Format("Setor de Venda do produto {0} não encontrado", item.Nome));
                            }

                            orcamentoItem.ItemNome = item.Nome;

                            // Below-minimum prices are rejected unless the save comes from
                            // synchronization.
                            if (!sincronizacao && orcamentoItem.Valor < precoItem.PrecoMinimo)
                            {
                                throw new Exception(string.Format("Valor mínimo para o produto {0} é {1}", item.Nome, precoItem.PrecoMinimo.ToString("N")));
                            }

                            // Example: Qde 3, Valor 10, Acrescimo 2 and Desconto 1 give a SubTotal
                            // of 30 and a ValorTotal of 31. With a measure Fator of 12, the item
                            // Fator is 36.
                            orcamentoItem.SubTotal = orcamentoItem.Qde * orcamentoItem.Valor;
                            orcamentoItem.ValorTotal = orcamentoItem.SubTotal + orcamentoItem.Acrescimo - orcamentoItem.Desconto;
                            orcamentoItem.Fator = medidaItem.Fator * orcamentoItem.Qde;
                            orcamentoItem.FatorMedida = medidaItem.Medida.Sigla;
                            orcamentoItem.MedidaID = medidaItem.MedidaID;
                            orcamentoItem.Medida = medidaItem.Medida;
                            orcamentoItem.SetorID = itemSetorSaida.SetorID;
                        }

                        // Clearing the navigation leaves only FormaPagamentoID to link each
                        // payment type, so the referenced FormaPagamento objects are not part of
                        // the graph handed to Novo.
                        foreach (var item in orcamento.OrcamentoFormaPagamento)
                        {
                            item.FormaPagamento = null;
                        }

                        // The fully filled record is handed to the inherited Novo together with
                        // the user. The edit path saves through context.SaveChanges instead.
                        Novo(orcamento, usuario);
                    }
                    else
                    {
                        // Editing requires its own permission, checked against the edit page path.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Orcamento/Editar", ""))
                        {
                            throw new Exception("Você não tem autorização para editar um orçamento");
                        }

                        // The stored record is loaded tracked and limited to the user's company,
                        // so an id from another company is reported as not found.
                        var entity = ObterPorId(orcamento.ID, usuario.EmpresaID);
                        if (entity == null)
                        {
                            throw new Exception("Orçamento não encontrado");
                        }

                        // Only records still in the Aberta situation may be edited.
                        if (entity.Situacao != (byte)Enumerador.Movimentacao.OrcamentoSituacao.Aberta)
                        {
                            throw new Exception("Orçamento não está aberto, por isso não é permitido editar");
                        }

                        // Only these header fields are copied from the caller. Codigo, Situacao,
                        // EmpresaID and EstabelecimentoID keep their stored values.
                        entity.Validade = orcamento.Validade;
                        entity.PrecoID = orcamento.PrecoID;
                        entity.PessoaID = orcamento.PessoaID;
                        entity.Desconto = orcamento.Desconto;
                        entity.Acrescimo = orcamento.Acrescimo;
                        entity.SubTotal = orcamento.SubTotal;
                        entity.Total = orcamento.Total;
                        entity.Observacao = orcamento.Observacao;

                        // Stored items whose ID is absent from the incoming list are removed. The
                        // loop runs from the end, so if a removal drops an entry from the
                        // collection, the indexes still to be visited keep pointing at the same
                        // entries.
                        for (int i = entity.OrcamentoItem.Count - 1; i >= 0; i--)
                        {
                            if (orcamento.OrcamentoItem.All(x => x.ID != entity.OrcamentoItem.ElementAt(i).ID))
                            {
                                context.OrcamentoItem.Remove(entity.OrcamentoItem.ElementAt(i));
                            }
                        }

                        // Items are renumbered from 1 in incoming order. The counter advances only
                        // for items that are actually processed.
                        byte sequencial = 1;
                        foreach (var orcamentoItem in orcamento.OrcamentoItem)
                        {
                            // An incoming ID of 0 creates a new item. A non-zero ID must match a
                            // stored item; if it does not, the result is null and the item is
                            // skipped.
                            var orcamentoItemEntity = orcamentoItem.ID == 0 ? new OrcamentoItem() : entity.OrcamentoItem.FirstOrDefault(x => x.ID == orcamentoItem.ID);
                            if (orcamentoItemEntity != null)
                            {
                                var item = itemRepository.ObterPorId(orcamentoItem.ItemID);
                                if (item == null || item.EmpresaID != usuario.EmpresaID)
                                {
                                    throw new Exception("Produto não encontrado");
                                }

                                var precoItem = item.ItemPreco.FirstOrDefault(x => x.PrecoID == orcamento.PrecoID);
                                if (precoItem == null)
                                {
                                    throw new Exception(string.Format("Preço do produto {0} não encontrado", item.Nome));
                                }

                                var medidaItem = item.ItemMedida.FirstOrDefault(x => x.Principal);
                                if (medidaItem == null)
                                {
                                    medidaItem = item.ItemMedida.FirstOrDefault();
                                }

                                if (medidaItem == null)
                                {
                                    throw new Exception(string.Format("Fator de Medida do produto {0} não encontrado", item.Nome));
                                }

                                var itemSetorSaida = item.ItemSetorSaida.FirstOrDefault(x => x.EstabelecimentoID == usuario.EstabelecimentoID);

                                if (itemSetorSaida == null)
                                {
                                    throw new Exception(string.Format("Setor de Venda do produto {0} não encontrado", item.Nome));
                                }

                                // qtdeAnterior is read from the incoming item before the copy;
                                // only the fallback branches that subtract a whole quantity use
                                // it.
                                var qtdeAnterior = orcamentoItem.Qde;
                                orcamentoItemEntity.Item = item;
                                orcamentoItemEntity.Qde = orcamentoItem.Qde;
                                orcamentoItemEntity.Valor = orcamentoItem.Valor;
                                orcamentoItemEntity.Acrescimo = orcamentoItem.Acrescimo;
                                orcamentoItemEntity.Desconto = orcamentoItem.Desconto;

                                if (!sincronizacao && orcamentoItemEntity.Valor < precoItem.PrecoMinimo)
                                {
                                    throw new Exception(string.Format("Valor mínimo para o produto {0} é {1}", item.Nome, precoItem.PrecoMinimo.ToString("N")));
                                }

                                // Same item calculation as on the insert path. Example: Qde 2 at
                                // Valor 50 with Desconto 5 gives a SubTotal of 100 and a
                                // ValorTotal of 95.
                                orcamentoItemEntity.SubTotal = orcamentoItem.Qde * orcamentoItem.Valor;
                                orcamentoItemEntity.ValorTotal = orcamentoItemEntity.SubTotal + orcamentoItem.Acrescimo - orcamentoItem.Desconto;
                                orcamentoItemEntity.Fator = medidaItem.Fator * orcamentoItemEntity.Qde;
                                orcamentoItemEntity.FatorMedida = medidaItem.Medida.Sigla;
                                orcamentoItemEntity.ItemNome = item.Nome;
                                orcamentoItemEntity.Codigo = sequencial.ToString();
                                orcamentoItemEntity.Sequencial = sequencial;
                                orcamentoItemEntity.OrcamentoID = orcamento.ID;
                                orcamentoItemEntity.ItemID = orcamentoItem.ItemID;
                                orcamentoItemEntity.Situacao = orcamentoItem.Situacao;
                                orcamentoItemEntity.MedidaID = medidaItem.MedidaID;
                                orcamentoItemEntity.Medida = medidaItem.Medida;
                                orcamentoItemEntity.SetorID = itemSetorSaida.SetorID;
                                orcamentoItemEntity.Observacao = orcamentoItem.Observacao;

                                // For ProdutoTipo 1 or 5, both split collections on the incoming
                                // item are emptied and no stock quantity is touched.
                                if (item.ProdutoTipo == 1 || item.ProdutoTipo == 5)
                                {
                                    foreach (var itemLote in orcamentoItem.OrcamentoItemLote.ToList())
                                    {
                                        orcamentoItem.OrcamentoItemLote.Remove(itemLote);
                                    }

                                    foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade.ToList())
                                    {
                                        orcamentoItem.OrcamentoItemGrade.Remove(itemGrade);
                                    }
                                }
                                else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                                {
                                    // Zero rows are dropped again before the sum, because this
                                    // path may run for grade rows that the first pass left alone.
                                    foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade.Where(x => x.Qtde == 0).ToList())
                                    {
                                        orcamentoItem.OrcamentoItemGrade.Remove(itemGrade);
                                    }

                                    var gradeTotalQuantidade = orcamentoItem.OrcamentoItemGrade.Sum(x => x.Qtde);
                                    if (gradeTotalQuantidade == 0)
                                    {
                                        throw new Exception(string.Format("Produto {0} é do tipo grade, coloque a quantidade de cada grade", item.Nome));
                                    }

                                    if (orcamentoItem.Qde != gradeTotalQuantidade)
                                    {
                                        throw new Exception(string.Format("Produto {0} está com a quantidade {1} e a grade deste produto está com {2}", item.Nome, orcamentoItem.Qde.ToString("N"), gradeTotalQuantidade.ToString("N")));
                                    }

                                    // Stored grade rows whose LinhaID and ColunaID pair is no
                                    // longer sent return their quantity to the matching ItemGrade
                                    // and are then deleted. Example: a dropped row with 4 units
                                    // raises stock from 10 to 14. The match uses the
                                    // EstabelecimentoID sent by the caller and the item's sector.
                                    foreach (var itemGradeRemovido in orcamentoItemEntity.OrcamentoItemGrade.Where(x => orcamentoItem.OrcamentoItemGrade.All(y => y.LinhaID != x.LinhaID || y.ColunaID != x.ColunaID)).ToList())
                                    {
                                        var gradeRemovida = item.ItemGrade.FirstOrDefault(x => x.LinhaID == itemGradeRemovido.LinhaID && x.ColunaID == itemGradeRemovido.ColunaID && x.EstabelecimentoID == orcamento.EstabelecimentoID && x.SetorID == orcamentoItemEntity.SetorID);
                                        if (gradeRemovida != null)
                                        {
                                            gradeRemovida.Qtde = gradeRemovida.Qtde + itemGradeRemovido.Qtde;
                                        }

                                        context.OrcamentoItemGrade.Remove(itemGradeRemovido);
                                    }

                                    foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade)
                                    {
                                        // Each incoming grade row needs a stock entry for the same
                                        // line, column, establishment and sector, otherwise the
                                        // save fails.
                                        var grade = item.ItemGrade.FirstOrDefault(x => x.LinhaID == itemGrade.LinhaID && x.ColunaID == itemGrade.ColunaID && x.EstabelecimentoID == orcamento.EstabelecimentoID && x.SetorID == orcamentoItemEntity.SetorID);

                                        if (grade == null)
                                        {
                                            throw new Exception(string.Format("Grade do Produto {0} não encontrada", item.Nome));
                                        }

                                        if (orcamentoItemEntity != null)
                                        {
                                            // The matching stored row is found by column, line and
                                            // the product id reached through its OrcamentoItem
                                            // navigation.
                                            var itemGradeEntity = orcamentoItemEntity.OrcamentoItemGrade.FirstOrDefault(x => x.ColunaID == grade.ColunaID && x.LinhaID == grade.LinhaID && x.OrcamentoItem.ItemID == item.ID);

                                            if (itemGradeEntity != null)
                                            {
                                                // Only the difference moves stock. A stored 5
                                                // changed to 3 adds 2 back to the grade, while a
                                                // stored 3 changed to 5 takes 2 more out.
                                                if (itemGradeEntity.Qtde > itemGrade.Qtde)
                                                {
                                                    grade.Qtde = grade.Qtde + (itemGradeEntity.Qtde - itemGrade.Qtde);
                                                }
                                                else
                                                {
                                                    grade.Qtde = grade.Qtde - (itemGrade.Qtde - itemGradeEntity.Qtde);
                                                }

                                                itemGradeEntity.Qtde = itemGrade.Qtde;
                                            }
                                            else
                                            {
                                                // A grade row with no stored match is attached to
                                                // the stored item, and its full quantity is taken
                                                // from stock.
                                                orcamentoItemEntity.OrcamentoItemGrade.Add(itemGrade);
                                                grade.Qtde = grade.Qtde - itemGrade.Qtde;
                                            }
                                        }
                                        else
                                        {
                                            grade.Qtde = grade.Qtde - qtdeAnterior;
                                        }
                                    }

                                    // A grade product keeps no lote rows on the incoming item.
                                    foreach (var itemLote in orcamentoItem.OrcamentoItemLote.ToList())
                                    {
                                        orcamentoItem.OrcamentoItemLote.Remove(itemLote);
                                    }
                                }
                                else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Lote)
                                {
                                    if (orcamentoItemEntity != null)
                                    {
                                        // Stored lote rows whose ID is missing from the incoming
                                        // list are deleted. Before each deletion, the ItemLote
                                        // whose MovimentoItemID equals the incoming item's ID is
                                        // removed from the product.
                                        for (int i = orcamentoItemEntity.OrcamentoItemLote.Count - 1; i >= 0; i--)
                                        {
                                            if (orcamentoItem.OrcamentoItemLote.All(x => x.ID != orcamentoItemEntity.OrcamentoItemLote.ElementAt(i).ID))
                                            {
                                                var itemLoteEntity = orcamentoItemEntity.OrcamentoItemLote.ElementAt(i);
                                                var grupoEntity = item.ItemLote.FirstOrDefault(x => x.MovimentoItemID == orcamentoItem.ID);
                                                if (grupoEntity != null)
                                                {
                                                    item.ItemLote.Remove(grupoEntity);
                                                }

                                                context.OrcamentoItemLote.Remove(orcamentoItemEntity.OrcamentoItemLote.ElementAt(i));
                                            }
                                        }
                                    }

                                    // Zero-quantity lote rows were already removed from these same
                                    // incoming objects by the first pass, so this sum covers only
                                    // real lots and must equal Qde.
                                    var gradeTotalQuantidade = orcamentoItem.OrcamentoItemLote.Sum(x => x.Qtde);
                                    if (gradeTotalQuantidade == 0)
                                    {
                                        throw new Exception(string.Format("Produto {0} é do tipo lote, coloque a quantidade de cada lote", item.Nome));
                                    }

                                    if (orcamentoItem.Qde != gradeTotalQuantidade)
                                    {
                                        throw new Exception(string.Format("Produto {0} está com a quantidade {1} e os lotes deste produto está com {2}", item.Nome, orcamentoItem.Qde.ToString("N"), gradeTotalQuantidade.ToString("N")));
                                    }

                                    // A stock lot is matched on Lote, Fabricacao and product. The
                                    // product id is read through itemLote.OrcamentoItem, so every
                                    // incoming lote row needs that navigation set.
                                    foreach (var itemLote in orcamentoItem.OrcamentoItemLote.ToList())
                                    {
                                        var grupo = item.ItemLote.FirstOrDefault(x => x.Lote == itemLote.Lote && x.Fabricacao == itemLote.Fabricacao && x.ItemID == itemLote.OrcamentoItem.ItemID);

                                        // When no stock lot exists, a new ItemLote is created for
                                        // the user's establishment with the incoming quantity and
                                        // added to the product.
                                        if (grupo == null)
                                        {
                                            grupo = new ItemLote();
                                            grupo.DataVencimento = itemLote.DataVencimento ?? null;
                                            grupo.EstabelecimentoID = usuario.EstabelecimentoID;
                                            grupo.Lote = itemLote.Lote;
                                            grupo.Fabricacao = itemLote.Fabricacao;
                                            grupo.Serie = itemLote.Serie;
                                            grupo.Qtde = itemLote.Qtde;
                                            item.ItemLote.Add(grupo);
                                        }
                                        else if (orcamentoItemEntity != null)
                                        {
                                            // When the stock lot and a stored row both exist, only
                                            // the change moves stock: a stored 6 changed to 4
                                            // returns 2. When the stock lot exists but no stored
                                            // row matches, the stock quantity is not changed here.
                                            var itemLoteEntity = orcamentoItemEntity.OrcamentoItemLote.FirstOrDefault(x => x.Lote == itemLote.Lote && x.Fabricacao == itemLote.Fabricacao && x.OrcamentoItem.ItemID == itemLote.OrcamentoItem.ItemID);

                                            if (itemLoteEntity != null)
                                            {
                                                if (itemLoteEntity.Qtde > itemLote.Qtde)
                                                {
                                                    grupo.Qtde = grupo.Qtde + (itemLoteEntity.Qtde - itemLote.Qtde);
                                                }
                                                else
                                                {
                                                    grupo.Qtde = grupo.Qtde - (itemLote.Qtde - itemLoteEntity.Qtde);
                                                }

                                                itemLoteEntity.Qtde = itemLote.Qtde;
                                            }
                                        }
                                        else
                                        {
                                            grupo.Qtde = grupo.Qtde - qtdeAnterior;
                                        }

                                        // An incoming lote row is attached to the stored item only
                                        // when no row with the same Lote and Fabricacao is already
                                        // there. Its back-reference is set first, so it points at
                                        // the stored item.
                                        if (!orcamentoItemEntity.OrcamentoItemLote.Any(x => x.Lote == itemLote.Lote && x.Fabricacao == itemLote.Fabricacao))
                                        {
                                            itemLote.OrcamentoItem = orcamentoItemEntity;
                                            orcamentoItemEntity.OrcamentoItemLote.Add(itemLote);
                                        }
                                    }

                                    // A lote product keeps no grade rows on the incoming item.
                                    foreach (var itemGrade in orcamentoItem.OrcamentoItemGrade.ToList())
                                    {
                                        orcamentoItem.OrcamentoItemGrade.Remove(itemGrade);
                                    }
                                }

                                // New items are attached to the stored record here, after all of
                                // their fields and splits have been filled.
                                if (orcamentoItem.ID == 0)
                                {
                                    entity.OrcamentoItem.Add(orcamentoItemEntity);
                                }

                                sequencial++;
                            }
                        }

                        // Stored payment rows missing from the incoming list are removed, walking
                        // backwards for the same reason as the item loop above.
                        for (int i = entity.OrcamentoFormaPagamento.Count - 1; i >= 0; i--)
                        {
                            if (orcamento.OrcamentoFormaPagamento.All(x => x.ID != entity.OrcamentoFormaPagamento.ElementAt(i).ID))
                            {
                                context.OrcamentoFormaPagamento.Remove(entity.OrcamentoFormaPagamento.ElementAt(i));
                            }
                        }

                        foreach (var item in orcamento.OrcamentoFormaPagamento)
                        {
                            // An ID of 0 creates a new payment row; a non-zero ID that matches no
                            // stored row gives null and is ignored.
                            var entityItem = item.ID == 0 ? new OrcamentoFormaPagamento() : entity.OrcamentoFormaPagamento.FirstOrDefault(x => x.ID == item.ID);

                            if (entityItem != null)
                            {
                                // Only the payment type, amount and payment condition are copied,
                                // and the row is tied to this record's ID.
                                entityItem.OrcamentoID = orcamento.ID;
                                entityItem.FormaPagamentoID = item.FormaPagamentoID;
                                entityItem.Valor = item.Valor;
                                entityItem.CondicaoPagamentoID = item.CondicaoPagamentoID;

                                if (item.ID == 0)
                                {
                                    entity.OrcamentoFormaPagamento.Add(entityItem);
                                }
                            }
                        }

                        // The FormaPagamento navigation is cleared on every stored payment row, so
                        // only FormaPagamentoID links each row when the save runs.
                        foreach (var item in entity.OrcamentoFormaPagamento)
                        {
                            item.FormaPagamento = null;
                        }

                        // The edit path persists here with the user passed along; the insert path
                        // has already saved through Novo.
                        context.SaveChanges(usuario);
                    }

                    // The commit is reached only after one of the two branches finishes without
                    // throwing.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Validation and save errors all reach the caller as a plain Exception with
                    // the text from InnerException.Exception, and the transaction stays
                    // uncommitted.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    // The transaction is disposed here and again by the enclosing using block,
                    // whether or not Commit ran.
                    transaction.Dispose();
                }
            }
        }
    }
}
