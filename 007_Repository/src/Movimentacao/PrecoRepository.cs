/*
 * Reads and writes price tables (Preco) for one company on the shared EntitiesContext inherited
 * from GenericRepository. The lookups return only rows with Status 0, and ExcluirPreco hides a row
 * by changing its Status instead of deleting it, so hidden rows drop out of every lookup. Salvar
 * and SalvarPrecoContrato check the user's permission path, then either call Novo or load the
 * stored row and copy the incoming values onto it, all inside a database transaction. ExcluirPreco
 * refuses when the table is still referenced elsewhere, and ObterPrecoDaEmpresaEstabelecimento
 * picks which table applies to an establishment.
 */
using System.Linq;

namespace Repository.Movimentacao
{
    public class PrecoRepository : GenericRepository<Models.Movimentacao.Preco>
    {
        public PrecoRepository(Models.EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// The name is compared with both sides lowercased, so "Varejo" and "VAREJO" match. Returns
        /// null when no row with Status 0 in that company matches.
        /// </summary>
        public Models.Movimentacao.Preco ObterPorNome(int empresaID, string nome)
        {
            Models.Movimentacao.Preco model = context.Preco
                .Where(f => f.EmpresaID == empresaID && f.Nome.ToLower() == nome.ToLower() && f.Status == 0).FirstOrDefault();
            return model;
        }

        /// <summary>
        /// Unlike ObterPorNome, the code is compared exactly, with case kept. Returns null when
        /// nothing matches.
        /// </summary>
        public Models.Movimentacao.Preco ObterPorCodigo(int empresaID, string codigo)
        {
            Models.Movimentacao.Preco model = context.Preco
                .Where(f => f.EmpresaID == empresaID && f.Codigo == codigo && f.Status == 0).FirstOrDefault();
            return model;
        }

        public System.Collections.Generic.IList<Models.Movimentacao.Preco> ObterTodosAtivos(int empresaID)
        {
            var list = context.Preco.Where(w => w.EmpresaID == empresaID
                && w.Status == 0)
                .ToList();
            return list;
        }

        /// <summary>
        /// A price with no PrecoEstabelecimento rows counts as open to every establishment.
        /// Otherwise it needs a row for the requested one. Example: a price linked to
        /// establishments 3 and 4 is left out when asking for 5, while an unlinked price is kept.
        /// </summary>
        public System.Collections.Generic.IList<Models.Movimentacao.Preco> ObterTodosPorEstabelecimento(int empresaID, long estabelecimentoId)
        {
            var list = context.Preco.Where(w => w.EmpresaID == empresaID
                && w.Status == 0
                && (!w.PrecoEstabelecimento.Any() || w.PrecoEstabelecimento.Any(a=>a.EstabelecimentoID == estabelecimentoId)))
                .ToList();
            return list;
        }

        /// <summary>
        /// Applies the establishment rule of ObterTodosPorEstabelecimento and the same "no rows
        /// means everyone" rule for users through PrecoUsuario. The result is sorted by Nome.
        /// </summary>
        public System.Collections.Generic.IList<Models.Movimentacao.Preco> ObterTodosPorEstabelecimentoUsuario(int empresaID, long estabelecimentoId, string usuarioId)
        {
            var list = context.Preco.Where(w => w.EmpresaID == empresaID
                && w.Status == 0
                && (!w.PrecoEstabelecimento.Any() || w.PrecoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))
                && (!w.PrecoUsuario.Any() || w.PrecoUsuario.Any(a => a.UsuarioID == usuarioId)))
                .OrderBy(o=>o.Nome)
                .ToList();
            return list;
        }

        /// <summary>
        /// The query is returned without being run, so it executes each time the caller enumerates
        /// it. AsNoTracking keeps the projected rows out of the context's change tracking.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ViewModels.Componente.ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            var query = context.Preco
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId
                    && w.Status == 0)
                .Select(s => new ViewModels.Componente.ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o=>o.nome);

            return query;
        }

        /// <summary>
        /// Combines the establishment filter of ObterTodosPorEstabelecimento with the id/name
        /// projection of ObterTodosComboBox. The query still runs only when enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ViewModels.Componente.ComboBoxMedioID> ObterTodosPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            var query = context.Preco
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId
                    && w.Status == 0
                    && (!w.PrecoEstabelecimento.Any() || w.PrecoEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId)))
                .Select(s => new ViewModels.Componente.ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);

            return query;
        }

        /// <summary>
        /// The display text is Codigo, " - ", then Nome, for example "01 - Varejo". Because sorting
        /// uses this combined text, entries are ordered by code first.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ViewModels.Componente.ComboBoxMedioID> ObterTodosComCodigoNomeComboBox(int empresaId)
        {
            System.Collections.Generic.IEnumerable<ViewModels.Componente.ComboBoxMedioID> query = context.Preco
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId
                    && w.Status == 0)
                .Select(s => new ViewModels.Componente.ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Codigo + " - " + s.Nome
                }).OrderBy(o => o.nome);

            return query;
        }

        /// <summary>
        /// Same as ObterTodosComboBox, but only rows whose Tipo equals 1 are kept.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ViewModels.Componente.ComboBoxMedioID> ObterTodosTipoProdutoComboBox(int empresaId)
        {
            var query = context.Preco
                .AsNoTracking()
                .Where(w => w.EmpresaID == empresaId
                    && w.Tipo == 1
                    && w.Status == 0)
                .Select(s => new ViewModels.Componente.ComboBoxMedioID
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);

            return query;
        }

        /// <summary>
        /// A preco with ID 0 goes to Novo under the "Novo" permission. Any other ID needs the
        /// "Editar" permission and must name a stored row of the user's own company. Otherwise the
        /// same authorization exception is thrown, so a missing row and a row from another company
        /// cannot be told apart.
        /// </summary>
        public void Salvar(Models.Movimentacao.Preco preco, Models.Seguranca.Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    Repository.Seguranca.AutorizacaoRepository autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context);
                    if (preco.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Preco/Novo", ""))
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(preco, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Preco/Editar", ""))
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        // The stored entity is edited in place so the context tracks the changes.
                        // A stored ID from another company is rejected before anything is copied.
                        Models.Movimentacao.Preco entity = ObterPorId(preco.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        entity.Codigo = preco.Codigo;
                        entity.Nome = preco.Nome;
                        entity.Tipo = preco.Tipo;
                        entity.Percentual = preco.Percentual;

                        #region PrecoEstabelecimento
                        // Removes every stored establishment link whose ID is absent from the
                        // incoming list. The loop runs from the last index down, so the indexes of
                        // unvisited items stay valid if a removal shrinks the collection.
                        for (int i = entity.PrecoEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (preco.PrecoEstabelecimento.All(x => x.ID != entity.PrecoEstabelecimento.ElementAt(i).ID))
                                context.PrecoEstabelecimento.Remove(entity.PrecoEstabelecimento.ElementAt(i));
                        }

                        // Incoming items with ID 0 become new links. Items with a known ID are
                        // updated in place. A nonzero ID that is not among the stored links gives
                        // null and is skipped without error. Example: stored IDs 5 and 7, incoming
                        // 7 and 0, so 5 is removed, 7 is updated and one link is added.
                        foreach (var item in preco.PrecoEstabelecimento)
                        {
                            var existe = item.ID == 0 ? new Models.Movimentacao.PrecoEstabelecimento() : entity.PrecoEstabelecimento.FirstOrDefault(x => x.ID == item.ID);
                            if (existe != null)
                            {
                                existe.PrecoID = entity.ID;
                                existe.EstabelecimentoID = item.EstabelecimentoID;

                                if (item.ID == 0)
                                    entity.PrecoEstabelecimento.Add(existe);
                            }
                        }
                        #endregion

                        #region PrecoFormaPagamento
                        // Payment-method links are synced with the same remove-then-upsert steps
                        // as the establishment links.
                        for (int i = entity.PrecoFormaPagamento.Count - 1; i >= 0; i--)
                        {
                            if (preco.PrecoFormaPagamento.All(x => x.ID != entity.PrecoFormaPagamento.ElementAt(i).ID))
                                context.PrecoFormaPagamento.Remove(entity.PrecoFormaPagamento.ElementAt(i));
                        }

                        foreach (var item in preco.PrecoFormaPagamento)
                        {
                            var existe = item.ID == 0 ? new Models.Movimentacao.PrecoFormaPagamento() : entity.PrecoFormaPagamento.FirstOrDefault(x => x.ID == item.ID);
                            if (existe != null)
                            {
                                existe.PrecoID = entity.ID;
                                existe.FormaPagamentoID = item.FormaPagamentoID;

                                if (item.ID == 0)
                                    entity.PrecoFormaPagamento.Add(existe);
                            }
                        }
                        #endregion

                        #region PrecoUsuario
                        // User links follow the same steps, matching stored and incoming items by
                        // ID.
                        for (int i = entity.PrecoUsuario.Count - 1; i >= 0; i--)
                        {
                            if (preco.PrecoUsuario.All(x => x.ID != entity.PrecoUsuario.ElementAt(i).ID))
                                context.PrecoUsuario.Remove(entity.PrecoUsuario.ElementAt(i));
                        }

                        foreach (var item in preco.PrecoUsuario)
                        {
                            var existe = item.ID == 0 ? new Models.Movimentacao.PrecoUsuario() : entity.PrecoUsuario.FirstOrDefault(x => x.ID == item.ID);
                            if (existe != null)
                            {
                                existe.PrecoID = entity.ID;
                                existe.UsuarioID = item.UsuarioID;

                                if (item.ID == 0)
                                    entity.PrecoUsuario.Add(existe);
                            }
                        }
                        #endregion

                        // Saving happens only after all three collections are synced, so the
                        // scalar fields and the links are written together.
                        context.SaveChanges(usuario);
                    }
                    // Reached only if no step threw. Leaving the using block without committing
                    // discards the work done inside the transaction.
                    transaction.Commit();
                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates or edits a price under the "/Contratos/ContratoPreco" permission paths. On
        /// creation Tipo is forced to the Contrato value whatever the caller sent. The ownership
        /// check on edit matches Salvar.
        /// </summary>
        public void SalvarPrecoContrato(Models.Movimentacao.Preco preco, Models.Seguranca.Usuario usuario)
        {
            using (System.Data.Entity.DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    Repository.Seguranca.AutorizacaoRepository autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context);
                    if (preco.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoPreco/Novo", ""))
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        preco.Tipo = (byte)Enumerador.Movimentacao.PrecoTipo.Contrato;
                        Novo(preco, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoPreco/Editar", ""))
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        Models.Movimentacao.Preco entity = ObterPorId(preco.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new System.Exception("Atenção: Você não tem autorização para esta ação");

                        // Only Nome and Percentual are copied here. Codigo, Tipo and the
                        // establishment, payment-method and user links of the stored row stay as
                        // they were.
                        entity.Nome = preco.Nome;
                        entity.Percentual = preco.Percentual;
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Reports the outcome through the result object and never lets an exception escape. Each
        /// refusal sets a Message and returns before Status is changed. Success is set only once
        /// the audit entry and the status change have been saved.
        /// </summary>
        public Infra.Resource.GenericSimpleResult ExcluirPreco(Models.Movimentacao.Preco model, Models.Seguranca.Usuario usuario)
        {
            Infra.Resource.GenericSimpleResult resultadoPreco = new Infra.Resource.GenericSimpleResult();
            try
            {
                // Ownership is checked against the EmpresaID carried by the passed model, not
                // against a row reloaded from the database.
                if (model.EmpresaID != usuario.EmpresaID)
                {
                    resultadoPreco.Message = "Atenção: Você não tem autorização para esta ação";
                    return resultadoPreco;
                }

                #region verificando vinculos
                // Refuses when the company's control panel uses this table as its sales price
                // (VendaPrecoID).
                Models.Configuracao.PainelControle painelControle = context.PainelControle.Where(f => f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                if (painelControle != null && painelControle.PainelControleMovimentacao != null)
                    if (painelControle.PainelControleMovimentacao.VendaPrecoID != null && painelControle.PainelControleMovimentacao.VendaPrecoID == model.ID)
                    {
                        resultadoPreco.Message = "Tabela de preço vinculada ao painel de controle";
                        return resultadoPreco;
                    }

                // One query checks the five price columns of the company's establishments. The
                // message names the first establishment found.
                Models.dbo.Estabelecimento estabelecimentoTEM =
                    context.Estabelecimento
                    .Where(f => f.EmpresaID == usuario.EmpresaID && (f.PrecoID == model.ID || f.ComandaPrecoID == model.ID || f.EncomendaPrecoID == model.ID || f.MesaPrecoID == model.ID || f.TransferenciaEstoquePrecoID == model.ID))
                    .FirstOrDefault();

                if (estabelecimentoTEM != null)
                {
                    resultadoPreco.Message = "Tabela de preço vinculada ao estabelecimento: " + estabelecimentoTEM.Nome;
                    return resultadoPreco;
                }


                // Refuses when any person in the company has this table as their default price.
                Models.dbo.Pessoa pessoaTEM =
                    context.Pessoa
                    .Where(f => f.PrecoPadraoID == model.ID && f.EmpresaID == usuario.EmpresaID)
                    .FirstOrDefault();

                if (pessoaTEM != null)
                {
                    resultadoPreco.Message = "Tabela de preço vinculada ao participante: " + pessoaTEM.Nome;
                    return resultadoPreco;
                }
                #endregion

                // The row is hidden rather than deleted, which removes it from every Status 0
                // query in this class.
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                string sistema = "Movimentacao/Preco";
                Repository.Seguranca.AuditoriaRepository auditoriaRepository = new Repository.Seguranca.AuditoriaRepository(context);
                // The audit record logs a Nome change from empty to the current name, under the
                // exclusion audit type.
                Models.Seguranca.Auditoria auditoria = auditoriaRepository.CriarAuditoria((byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao, "Preço", sistema, sistema, model.ID.ToString(), "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]", usuario);
                auditoriaRepository.Salvar(auditoria, usuario);
                context.SaveChangesBasic();
                resultadoPreco.Success = true;
            }
            catch (System.Exception exception)
            {
                // Any exception becomes a text message built by
                // Infra.Resource.InnerException.Exception, and Success stays unset.
                resultadoPreco.Message = Infra.Resource.InnerException.Exception(exception, false);
            }
            return resultadoPreco;
        }

        /// <summary>
        /// Builds anonymous objects for serialization, with each link reduced to its own GUID plus
        /// the GUID of its target. For user links the target is UsuarioID itself. The Select is
        /// deferred, so the navigation properties are read only when the result is enumerated.
        /// </summary>
        public object GetJson(System.Collections.Generic.List<Models.Movimentacao.Preco> objetos)
        {
            var retorno = objetos.Select(i =>
                new
                {
                    i.ID,
                    i.Codigo,
                    i.InclusaoFormatado,
                    i.EdicaoFormatado,
                    i.GUID,
                    i.EmpresaID,
                    i.Nome,
                    i.Tipo,
                    i.Percentual,
                    i.Status,
                    PrecoEstabelecimento = i.PrecoEstabelecimento.Select(s => new { Guid = s.GUID, EstabelecimentoGuid = s.Estabelecimento.GUID.ToString() }),
                    PrecoFormaPagamento = i.PrecoFormaPagamento.Select(s => new { Guid = s.GUID, FormaPagamentoGuid = s.FormaPagamento.GUID.ToString() }),
                    PrecoUsuario = i.PrecoUsuario.Select(s => new { Guid = s.GUID, UsuarioGuid = s.UsuarioID })
                });

            return retorno;
        }

        /// <summary>
        /// Picks the price table for an establishment in a fixed order. The establishment's own
        /// PrecoID comes first, then the control panel's VendaPreco. If the company, establishment,
        /// panel or movement settings are missing, or neither price is set, it returns a new
        /// unsaved Preco, so the caller never gets null.
        /// </summary>
        public Models.Movimentacao.Preco ObterPrecoDaEmpresaEstabelecimento(int empresaId, long estabelecimentoId)
        {
            Models.dbo.Empresa empresa = context.Empresa.Where(f => f.ID == empresaId).FirstOrDefault();
            if (empresa == null)
                return new Models.Movimentacao.Preco();

            // The establishment is searched only among the company's own establishments, so an ID
            // from another company falls through to the empty result.
            Models.dbo.Estabelecimento estabelecimento = empresa.Estabelecimento.Where(f => f.ID == estabelecimentoId).FirstOrDefault();
            if (estabelecimento == null)
                return new Models.Movimentacao.Preco();

            if (estabelecimento.PrecoID != null)
                return estabelecimento.Preco;

            Models.Configuracao.PainelControle painelControle = context.PainelControle.Where(f => f.EmpresaID == empresaId).FirstOrDefault();
            if (painelControle == null)
                return new Models.Movimentacao.Preco();

            if (painelControle.PainelControleMovimentacao == null)
                return new Models.Movimentacao.Preco();

            if (painelControle.PainelControleMovimentacao.VendaPrecoID != null)
                return painelControle.PainelControleMovimentacao.VendaPreco;

            return new Models.Movimentacao.Preco();
        }
    }
}
