/*
 * Saves commission rules ("Comissao") and records an audit entry for each save, and also lists
 * them for combo boxes and exports them as GUID-keyed objects. Salvar does all of its work inside
 * one database transaction. First it checks the required fields and the user's permission. It then
 * either creates the record or loads and updates it along with its five child collections
 * (categories, establishments, items, split shares and value tables). While doing this it builds a
 * text log of what was added, changed or removed. The helper repositories are all created on the
 * same context, so their lookups, the save and the audit write all happen inside that one
 * transaction. GetJson does not touch the database itself; it only reshapes Comissao objects the
 * caller has already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Financeiro;
using Models;
using System.Data.Entity;
using ViewModels.Componente;
using Repository.Seguranca;
using Models.dbo;
using Repository.dbo;

namespace Repository.Financeiro
{
    /// <summary>
    /// Repository for Comissao entities, built on the generic repository, which supplies the shared
    /// context, Novo and ObterPorId used below.
    /// </summary>
    public class ComissaoRepository : GenericRepository<Comissao>
    {
        /// <summary>
        /// The context passed here is also handed to every helper repository that Salvar creates,
        /// so they all see the same change tracker and the same open transaction.
        /// </summary>
        public ComissaoRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Returns the commissions of a single company as id/name pairs, sorted alphabetically by
        /// name, for use in combo boxes.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // The query is returned without being materialised, so it only runs when the caller
            // enumerates it, and the context must still be alive at that point. A company with no
            // commissions gives an empty sequence, not null.
            return context.Comissao
                .Where(w => w.EmpresaID == empresaId)
                .Select(s => new
                    ComboBoxMedioID { id = s.ID, nome = s.Nome })
                .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Creates the commission when ID is 0 and otherwise updates the stored one. Either way it
        /// writes an audit entry and commits only when every step succeeds. Any exception raised
        /// along the way, including the validation and permission messages, reaches the caller
        /// wrapped in a new Exception whose message comes from
        /// Infra.Resource.InnerException.Exception.
        /// </summary>
        public void Salvar(Comissao comissao, Usuario usuario)
        {
            // One transaction covers the insert or update, the child-row synchronisation,
            // SaveChanges and the audit write. A failure in any of them, including the audit save,
            // leaves nothing committed.
            using (var transaction = context.Database.BeginTransaction())
            {
                // Validation runs before the permission check, so a missing name or an empty
                // required collection is reported even to users who lack permission for the
                // action.
                try
                {
                    // Checks the user's permission group against the route strings
                    // "/Financeiro/Comissao/Novo" and "/Financeiro/Comissao/Editar" below.
                    AutorizacaoRepository autorizar = new AutorizacaoRepository(context);
                    // Used as both path arguments of CriarAuditoria in the insert and the update
                    // branches.
                    string caminho = "Financeiro/Comissao";

                    //Auditoria
                    AuditoriaRepository auditoriaRepository = new AuditoriaRepository(context);
                    // These repositories are used only to look up display names (establishment,
                    // item, category, person, team) so that the audit text shows readable names
                    // next to the IDs.
                    EstabelecimentoRepository estabelecimentoRepository = new EstabelecimentoRepository(context);
                    Repository.Movimentacao.ItemRepository itemRepository = new Repository.Movimentacao.ItemRepository(context);
                    Repository.Movimentacao.CategoriaRepository categoriaRepository = new Repository.Movimentacao.CategoriaRepository(context);
                    Repository.dbo.PessoaRepository pessoaRepository = new Repository.dbo.PessoaRepository(context);
                    Repository.dbo.EquipeRepository equipeRepository = new Repository.dbo.EquipeRepository(context);
                    // Collects the audit fragments produced by the auditoria repository, one after
                    // another. It is turned into the logged content only if something was
                    // appended.
                    StringBuilder sb = new StringBuilder();

                    //Valida O Obrigatório
                    if (string.IsNullOrEmpty(comissao.Nome))
                        throw new Exception("Campo Nome Obrigatório");

                    // When Tipo is 0 the commission must have at least one value-table row. A null
                    // collection would make Any throw, and that exception is wrapped like any
                    // other.
                    if (comissao.Tipo == 0 && !comissao.ComissaoTabela.Any())
                        throw new Exception("É obrigatório no minimo um registro na tabela");

                    // When Tipo is 1 at least one product/service row is required. Any other Tipo
                    // value passes both checks with no collection requirement.
                    if (comissao.Tipo == 1 && !comissao.ComissaoItem.Any())
                        throw new Exception("É obrigatório no minimo um registro no Produto/Serviço");

                    //INSERT
                    if (comissao.ID == 0)
                    {
                        // Creating a commission needs the "Novo" permission. Without it the save
                        // stops before anything is written.
                        if (!autorizar.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Comissao/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Novo runs before any audit text is built, so the comissao.ID passed to
                        // CriarAuditoria further down is whatever value it holds after Novo.
                        Novo(comissao, usuario);
                        // Logs the header fields of the new commission. The null and true
                        // arguments differ from the child calls, which pass a status text such as
                        // "Adicionado".
                        sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(comissao, null, true));

                        // An establishment row is logged as added only when its establishment is
                        // found. The name is copied into EstabelecimentoNome first so the log
                        // shows it.
                        int count = comissao.ComissaoEstabelecimento.Count();
                        for (ushort i = 0; i < count; i++)
                        {
                            var inserir = comissao.ComissaoEstabelecimento.ElementAt(i);
                            var nome = estabelecimentoRepository.ObterPorId(inserir.EstabelecimentoID);
                            if (nome != null)
                            {
                                inserir.EstabelecimentoNome = nome.Nome;
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                            }
                        }

                        // Value-table rows need no name lookup, so every one of them is logged as
                        // added.
                        count = comissao.ComissaoTabela.Count();
                        for (ushort i = 0; i < count; i++)
                        {
                            var inserir = comissao.ComissaoTabela.ElementAt(i);
                            sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                        }

                        // Unlike establishments and categories, an item row is logged even when
                        // ObterPorId finds no item. In that case ItemNome simply keeps its
                        // incoming value.
                        count = comissao.ComissaoItem.Count();
                        for (ushort i = 0; i < count; i++)
                        {
                            var inserir = comissao.ComissaoItem.ElementAt(i);
                            var nome = itemRepository.ObterPorId(inserir.ItemID);
                            if (nome != null)
                            {
                                inserir.ItemNome = nome.Nome;

                            }
                            sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                        }

                        // Each split-share row names either a person or a team, depending on Por,
                        // and the resolved name goes into ColaboradorEquipeNome before the row is
                        // logged.
                        count = comissao.ComissaoRatear.Count();
                        for (ushort i = 0; i < count; i++)
                        {
                            var inserir = comissao.ComissaoRatear.ElementAt(i);
                            // Por 0 looks up PessoaID and Por 1 looks up EquipeID. Any other Por
                            // value leaves ColaboradorEquipeNome unchanged, but the row is still
                            // logged.
                            if (inserir.Por == 0)
                            {
                                var pessoa = pessoaRepository.ObterPorId(inserir.PessoaID);
                                if (pessoa != null)
                                {
                                    inserir.ColaboradorEquipeNome = pessoa.Nome;
                                }
                            }
                            else if (inserir.Por == 1)
                            {
                                var equipe = equipeRepository.ObterPorId(inserir.EquipeID);
                                if (equipe != null)
                                {
                                    inserir.ColaboradorEquipeNome = equipe.Nome;
                                }
                            }
                            sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                        }

                        // A category row is logged as added only when its category is found, the
                        // same way establishments are handled.
                        count = comissao.ComissaoCategoria.Count();
                        for (ushort i = 0; i < count; i++)
                        {
                            var inserir = comissao.ComissaoCategoria.ElementAt(i);
                            var nome = categoriaRepository.ObterPorId(inserir.CategoriaID);
                            if (nome != null)
                            {
                                inserir.CategoriaNome = nome.Nome;
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                            }
                        }

                        // Nothing is written to the audit log when no fragment was appended at
                        // all.
                        string conteudoJsonLog = sb.ToString();
                        if (conteudoJsonLog != string.Empty)
                        {
                            // Removes any commas at the very start and end of the joined text and
                            // wraps the result in square brackets. Commas between fragments are
                            // kept.
                            conteudoJsonLog = "[" + conteudoJsonLog.Trim(new char[] { ',' }) + "]";
                            // The insert branch passes 1 as the first CriarAuditoria argument,
                            // where the update branch passes 2. The audit row is saved inside the
                            // same open transaction.
                            var auditoria = auditoriaRepository.CriarAuditoria(1, "Comissão", caminho, caminho, comissao.ID.ToString(), conteudoJsonLog, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }
                    //UPDATE
                    else
                    {
                        // Updating a commission needs the "Editar" permission, which is checked
                        // separately from the "Novo" permission used for creation.
                        if (!autorizar.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/Comissao/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Loads the stored commission so that its values can be compared with the
                        // incoming object. Its child collections are used as the "before" side of
                        // every comparison below.
                        var entity = ObterPorId(comissao.ID);

                        // The header comparison happens before the scalar fields are copied across
                        // further down. At this point entity still holds the stored values;
                        // comparing after the copy would find no differences.
                        sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity, comissao, null, false));

                        // The audit compares child rows by position, not by ID. Example: stored
                        // [A, B, C] and incoming [A, C] give count01 = 3 and count02 = 2, so the
                        // pairs (A, A) and (B, C) are compared and the stored C at index 2 is
                        // logged as removed. The database sync further down matches rows by ID
                        // instead and deletes B.
                        var count01 = entity.ComissaoEstabelecimento.Count();
                        var count02 = comissao.ComissaoEstabelecimento.Count();
                        // More incoming rows than stored rows: the overlapping indices are
                        // compared, and the extra incoming rows are logged as added.
                        if (count01 < count02)
                        {
                            for (ushort i = 0; i < count01; i++)
                            {
                                var antigo = entity.ComissaoEstabelecimento.ElementAt(i);
                                var novo = comissao.ComissaoEstabelecimento.ElementAt(i);

                                var nome = estabelecimentoRepository.ObterPorId(antigo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    antigo.EstabelecimentoNome = nome.Nome;
                                }

                                nome = estabelecimentoRepository.ObterPorId(novo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    novo.EstabelecimentoNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // Example: 1 stored and 3 incoming rows compare index 0 above and log
                            // indices 1 and 2 here as "Adicionado", but only those whose
                            // establishment is found.
                            for (int i = count01; i < count02; i++)
                            {
                                var inserir = comissao.ComissaoEstabelecimento.ElementAt(i);
                                var nome = estabelecimentoRepository.ObterPorId(inserir.EstabelecimentoID);
                                if (nome != null)
                                {
                                    inserir.EstabelecimentoNome = nome.Nome;
                                    sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                                }
                            }
                        }
                        else if (count01 > count02)
                        {
                            // Fewer incoming rows than stored rows: the first count02 positions
                            // are compared pairwise, and both sides get their establishment names
                            // filled in first.
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoEstabelecimento.ElementAt(i);
                                var novo = comissao.ComissaoEstabelecimento.ElementAt(i);

                                var nome = estabelecimentoRepository.ObterPorId(antigo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    antigo.EstabelecimentoNome = nome.Nome;
                                }

                                nome = estabelecimentoRepository.ObterPorId(novo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    novo.EstabelecimentoNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // The stored rows beyond the incoming count are logged as "Removido",
                            // and only when their establishment is found. The extra false argument
                            // is passed only for removals.
                            for (int i = count02; i < count01; i++)
                            {
                                var remover = entity.ComissaoEstabelecimento.ElementAt(i);
                                var nome = estabelecimentoRepository.ObterPorId(remover.EstabelecimentoID);
                                if (nome != null)
                                {
                                    remover.EstabelecimentoNome = nome.Nome;
                                    sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(remover, "Removido", false));
                                }
                            }
                        }
                        else
                        {
                            // Equal counts: every position is compared and nothing is logged as
                            // added or removed, even if rows were swapped or replaced one for one.
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoEstabelecimento.ElementAt(i);
                                var novo = comissao.ComissaoEstabelecimento.ElementAt(i);

                                var nome = estabelecimentoRepository.ObterPorId(antigo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    antigo.EstabelecimentoNome = nome.Nome;
                                }

                                nome = estabelecimentoRepository.ObterPorId(novo.EstabelecimentoID);
                                if (nome != null)
                                {
                                    novo.EstabelecimentoNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                        }

                        // Value-table rows go through the same three-way positional audit, with no
                        // name lookup, so every added or removed row is logged.
                        count01 = entity.ComissaoTabela.Count();
                        count02 = comissao.ComissaoTabela.Count();
                        if (count01 < count02)
                        {
                            for (ushort i = 0; i < count01; i++)
                            {
                                var antigo = entity.ComissaoTabela.ElementAt(i);
                                var novo = comissao.ComissaoTabela.ElementAt(i);

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            for (int i = count01; i < count02; i++)
                            {
                                var inserir = comissao.ComissaoTabela.ElementAt(i);
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                            }
                        }
                        else if (count01 > count02)
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoTabela.ElementAt(i);
                                var novo = comissao.ComissaoTabela.ElementAt(i);

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            for (int i = count02; i < count01; i++)
                            {
                                var remover = entity.ComissaoTabela.ElementAt(i);
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(remover, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoTabela.ElementAt(i);
                                var novo = comissao.ComissaoTabela.ElementAt(i);

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                        }

                        // Item rows use the same positional audit. Name lookups are done for both
                        // sides, and rows whose item is not found are still logged.
                        count01 = entity.ComissaoItem.Count();
                        count02 = comissao.ComissaoItem.Count();
                        if (count01 < count02)
                        {
                            for (ushort i = 0; i < count01; i++)
                            {
                                var antigo = entity.ComissaoItem.ElementAt(i);
                                var novo = comissao.ComissaoItem.ElementAt(i);

                                var nome = itemRepository.ObterPorId(antigo.ItemID);
                                if (nome != null)
                                {
                                    antigo.ItemNome = nome.Nome;
                                }

                                nome = itemRepository.ObterPorId(novo.ItemID);
                                if (nome != null)
                                {
                                    novo.ItemNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            for (int i = count01; i < count02; i++)
                            {
                                var inserir = comissao.ComissaoItem.ElementAt(i);
                                var nome = itemRepository.ObterPorId(inserir.ItemID);
                                if (nome != null)
                                {
                                    inserir.ItemNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                            }
                        }
                        else if (count01 > count02)
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoItem.ElementAt(i);
                                var novo = comissao.ComissaoItem.ElementAt(i);

                                var nome = itemRepository.ObterPorId(antigo.ItemID);
                                if (nome != null)
                                {
                                    antigo.ItemNome = nome.Nome;
                                }

                                nome = itemRepository.ObterPorId(novo.ItemID);
                                if (nome != null)
                                {
                                    novo.ItemNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // Every stored item row beyond the incoming count is logged as
                            // removed, whether or not the item lookup succeeds.
                            for (int i = count02; i < count01; i++)
                            {
                                var remover = entity.ComissaoItem.ElementAt(i);
                                var nome = itemRepository.ObterPorId(remover.ItemID);
                                if (nome != null)
                                {
                                    remover.ItemNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(remover, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoItem.ElementAt(i);
                                var novo = comissao.ComissaoItem.ElementAt(i);

                                var nome = itemRepository.ObterPorId(antigo.ItemID);
                                if (nome != null)
                                {
                                    antigo.ItemNome = nome.Nome;
                                }

                                nome = itemRepository.ObterPorId(novo.ItemID);
                                if (nome != null)
                                {
                                    novo.ItemNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                        }

                        // Split-share rows use the same positional audit. Person or team names are
                        // resolved by each row's own Por value, so a pair whose Por changed
                        // compares a person name with a team name.
                        count01 = entity.ComissaoRatear.Count();
                        count02 = comissao.ComissaoRatear.Count();
                        if (count01 < count02)
                        {
                            for (ushort i = 0; i < count01; i++)
                            {
                                var antigo = entity.ComissaoRatear.ElementAt(i);
                                var novo = comissao.ComissaoRatear.ElementAt(i);

                                // The incoming row's name is resolved before the stored row's.
                                // Both must be set before ComparaPropriedadesCriarCampoJson runs,
                                // so that the name field takes part in the comparison.
                                if (novo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(novo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        novo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (novo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(novo.EquipeID);
                                    if (equipe != null)
                                    {
                                        novo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                if (antigo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(antigo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        antigo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (antigo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(antigo.EquipeID);
                                    if (equipe != null)
                                    {
                                        antigo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // Extra incoming split-share rows are logged as added whatever the
                            // outcome of the name lookup.
                            for (int i = count01; i < count02; i++)
                            {
                                var inserir = comissao.ComissaoRatear.ElementAt(i);
                                if (inserir.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(inserir.PessoaID);
                                    if (pessoa != null)
                                    {
                                        inserir.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (inserir.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(inserir.EquipeID);
                                    if (equipe != null)
                                    {
                                        inserir.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                            }
                        }
                        else if (count01 > count02)
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoRatear.ElementAt(i);
                                var novo = comissao.ComissaoRatear.ElementAt(i);

                                if (novo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(novo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        novo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (novo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(novo.EquipeID);
                                    if (equipe != null)
                                    {
                                        novo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                if (antigo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(antigo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        antigo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (antigo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(antigo.EquipeID);
                                    if (equipe != null)
                                    {
                                        antigo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // Stored split-share rows beyond the incoming count are logged as
                            // removed, with their person or team name resolved first.
                            for (int i = count02; i < count01; i++)
                            {
                                var remover = entity.ComissaoRatear.ElementAt(i);
                                if (remover.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(remover.PessoaID);
                                    if (pessoa != null)
                                    {
                                        remover.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (remover.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(remover.EquipeID);
                                    if (equipe != null)
                                    {
                                        remover.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }
                                sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(remover, "Removido", false));
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoRatear.ElementAt(i);
                                var novo = comissao.ComissaoRatear.ElementAt(i);

                                if (novo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(novo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        novo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (novo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(novo.EquipeID);
                                    if (equipe != null)
                                    {
                                        novo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                if (antigo.Por == 0)
                                {
                                    var pessoa = pessoaRepository.ObterPorId(antigo.PessoaID);
                                    if (pessoa != null)
                                    {
                                        antigo.ColaboradorEquipeNome = pessoa.Nome;
                                    }
                                }
                                else if (antigo.Por == 1)
                                {
                                    var equipe = equipeRepository.ObterPorId(antigo.EquipeID);
                                    if (equipe != null)
                                    {
                                        antigo.ColaboradorEquipeNome = equipe.Nome;
                                    }
                                }

                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                        }

                        // Category rows use the same positional audit as establishments. Added and
                        // removed rows appear in the log only when their category is found.
                        count01 = entity.ComissaoCategoria.Count();
                        count02 = comissao.ComissaoCategoria.Count();
                        if (count01 < count02)
                        {
                            for (ushort i = 0; i < count01; i++)
                            {
                                var antigo = entity.ComissaoCategoria.ElementAt(i);
                                var novo = comissao.ComissaoCategoria.ElementAt(i);

                                var nome = categoriaRepository.ObterPorId(antigo.CategoriaID);
                                if (nome != null)
                                {
                                    antigo.CategoriaNome = nome.Nome;
                                }

                                nome = categoriaRepository.ObterPorId(novo.CategoriaID);
                                if (nome != null)
                                {
                                    novo.CategoriaNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            for (int i = count01; i < count02; i++)
                            {
                                var inserir = comissao.ComissaoCategoria.ElementAt(i);
                                var nome = categoriaRepository.ObterPorId(inserir.CategoriaID);
                                if (nome != null)
                                {
                                    inserir.CategoriaNome = nome.Nome;
                                    sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Adicionado"));
                                }
                            }
                        }
                        else if (count01 > count02)
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoCategoria.ElementAt(i);
                                var novo = comissao.ComissaoCategoria.ElementAt(i);

                                var nome = categoriaRepository.ObterPorId(antigo.CategoriaID);
                                if (nome != null)
                                {
                                    antigo.CategoriaNome = nome.Nome;
                                }

                                nome = categoriaRepository.ObterPorId(novo.CategoriaID);
                                if (nome != null)
                                {
                                    novo.CategoriaNome = nome.Nome;
                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                            // The stored categories past the incoming count are logged as
                            // "Removido" only when the category lookup succeeds.
                            for (int i = count02; i < count01; i++)
                            {
                                var inserir = entity.ComissaoCategoria.ElementAt(i);
                                var nome = categoriaRepository.ObterPorId(inserir.CategoriaID);
                                if (nome != null)
                                {
                                    inserir.CategoriaNome = nome.Nome;
                                    sb.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(inserir, "Removido", false));
                                }
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < count02; i++)
                            {
                                var antigo = entity.ComissaoCategoria.ElementAt(i);
                                var novo = comissao.ComissaoCategoria.ElementAt(i);

                                var nome = categoriaRepository.ObterPorId(antigo.CategoriaID);
                                if (nome != null)
                                {
                                    antigo.CategoriaNome = nome.Nome;
                                }

                                nome = categoriaRepository.ObterPorId(novo.CategoriaID);
                                if (nome != null)
                                {
                                    novo.CategoriaNome = nome.Nome;

                                }
                                sb.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(antigo, novo, null, false));
                            }
                        }

                        // Only these six header fields are copied to the tracked entity. Other
                        // fields of the loaded commission, such as EmpresaID and GUID, keep their
                        // stored values.
                        entity.Nome = comissao.Nome;
                        entity.Tipo = comissao.Tipo;
                        entity.RateioTipo = comissao.RateioTipo;
                        entity.Calculo = comissao.Calculo;
                        entity.OrdemServicoTipo = comissao.OrdemServicoTipo;
                        entity.Ratear = comissao.Ratear;

                        //Deleta relacionamentos caso exista e não esteja no banco.
                        for (int i = entity.ComissaoCategoria.Count - 1; i >= 0; i--)
                            if (comissao.ComissaoCategoria.All(x => x.ID != entity.ComissaoCategoria.ElementAt(i).ID))
                                context.ComissaoCategoria.Remove(entity.ComissaoCategoria.ElementAt(i));
                        // The backward loop just above removes every stored category whose ID is
                        // missing from the incoming list. With an empty incoming list, All is true
                        // for every stored row, so all of them are removed. Going from the end
                        // keeps the remaining indices valid if a removal shrinks the collection.
                        // This loop then updates rows by ID and adds the new ones.
                        foreach (var relacionamento in comissao.ComissaoCategoria)
                        {
                            // ID 0 means a new row to attach. A non-zero ID that matches no stored
                            // row gives null, and that incoming row is skipped without error.
                            var edit = relacionamento.ID == 0 ? new ComissaoCategoria() : entity.ComissaoCategoria.FirstOrDefault(x => x.ID == relacionamento.ID);
                            if (edit != null)
                            {
                                edit.ComissaoID = entity.ID;
                                edit.CategoriaID = relacionamento.CategoriaID;
                                if (relacionamento.ID == 0)
                                    entity.ComissaoCategoria.Add(edit);
                            }
                        }

                        // Establishments are synchronised by ID in the same way: stored rows
                        // absent from the incoming list are removed from the context.
                        for (int i = entity.ComissaoEstabelecimento.Count - 1; i >= 0; i--)
                            if (comissao.ComissaoEstabelecimento.All(x => x.ID != entity.ComissaoEstabelecimento.ElementAt(i).ID))
                            {
                                context.ComissaoEstabelecimento.Remove(entity.ComissaoEstabelecimento.ElementAt(i));
                            }
                        // Only ComissaoID and EstabelecimentoID are copied. New rows are added to
                        // the entity's collection so they are inserted on save.
                        foreach (var relacionamento in comissao.ComissaoEstabelecimento)
                        {
                            var edit = relacionamento.ID == 0 ? new ComissaoEstabelecimento() : entity.ComissaoEstabelecimento.FirstOrDefault(x => x.ID == relacionamento.ID);
                            if (edit != null)
                            {
                                edit.ComissaoID = entity.ID;
                                edit.EstabelecimentoID = relacionamento.EstabelecimentoID;
                                if (relacionamento.ID == 0)
                                    entity.ComissaoEstabelecimento.Add(edit);
                            }
                        }
                        //Deleta relacionamentos caso exista e não esteja no banco.
                        for (int i = entity.ComissaoItem.Count - 1; i >= 0; i--)
                            if (comissao.ComissaoItem.All(x => x.ID != entity.ComissaoItem.ElementAt(i).ID))
                                context.ComissaoItem.Remove(entity.ComissaoItem.ElementAt(i));
                        // For items, ItemID, Tipo, Valor and Calcula are copied onto existing or
                        // new rows. Removals of rows missing from the incoming list were already
                        // done by the loop just above.
                        foreach (var relacionamento in comissao.ComissaoItem)
                        {
                            var edit = relacionamento.ID == 0 ? new ComissaoItem() : entity.ComissaoItem.FirstOrDefault(x => x.ID == relacionamento.ID);
                            if (edit != null)
                            {
                                edit.ComissaoID = entity.ID;
                                edit.ItemID = relacionamento.ItemID;
                                edit.Tipo = relacionamento.Tipo;
                                edit.Valor = relacionamento.Valor;
                                edit.Calcula = relacionamento.Calcula;
                                if (relacionamento.ID == 0) entity.ComissaoItem.Add(edit);
                            }
                        }
                        //Deleta relacionamentos caso exista e não esteja no banco.
                        for (int i = entity.ComissaoRatear.Count - 1; i >= 0; i--)
                            if (comissao.ComissaoRatear.All(x => x.ID != entity.ComissaoRatear.ElementAt(i).ID))
                                context.ComissaoRatear.Remove(entity.ComissaoRatear.ElementAt(i));
                        // For split shares, both PessoaID and EquipeID are copied whatever the
                        // value of Por, so the row keeps whichever of the two IDs the caller sent.
                        foreach (var relacionamento in comissao.ComissaoRatear)
                        {
                            var edit = relacionamento.ID == 0 ? new ComissaoRatear() : entity.ComissaoRatear.FirstOrDefault(x => x.ID == relacionamento.ID);
                            if (edit != null)
                            {
                                edit.ComissaoID = entity.ID;
                                edit.PessoaID = relacionamento.PessoaID;
                                edit.Tipo = relacionamento.Tipo;
                                edit.Valor = relacionamento.Valor;
                                edit.Por = relacionamento.Por;
                                edit.EquipeID = relacionamento.EquipeID;
                                if (relacionamento.ID == 0) entity.ComissaoRatear.Add(edit);
                            }
                        }

                        //Deleta relacionamentos caso exista e não esteja no banco.
                        for (int i = entity.ComissaoTabela.Count - 1; i >= 0; i--)
                            if (comissao.ComissaoTabela.All(x => x.ID != entity.ComissaoTabela.ElementAt(i).ID))
                                context.ComissaoTabela.Remove(entity.ComissaoTabela.ElementAt(i));
                        // Value-table rows take their range (De/Ate), Tipo, Valor, MovimentoTipo
                        // and ProcessoID from the incoming row, after the stored rows missing from
                        // the incoming list have been removed.
                        foreach (var relacionamento in comissao.ComissaoTabela)
                        {
                            var edit = relacionamento.ID == 0 ? new ComissaoTabela() : entity.ComissaoTabela.FirstOrDefault(x => x.ID == relacionamento.ID);
                            if (edit != null)
                            {
                                edit.ComissaoID = entity.ID;
                                edit.Ate = relacionamento.Ate;
                                edit.De = relacionamento.De;
                                edit.Tipo = relacionamento.Tipo;
                                edit.Valor = relacionamento.Valor;
                                edit.MovimentoTipo = relacionamento.MovimentoTipo;
                                // Copies ProcessoID as it is; a null value is passed through as
                                // null.
                                edit.ProcessoID = (relacionamento.ProcessoID == null ? null : relacionamento.ProcessoID);
                                if (relacionamento.ID == 0) entity.ComissaoTabela.Add(edit);
                            }
                        }

                        // Writes the header changes, the child removals, updates and additions in
                        // one call, using the context's overload that takes the user. Nothing is
                        // committed until transaction.Commit below.
                        context.SaveChanges(usuario);

                        // The audit text was built before SaveChanges, so it describes the stored
                        // state as it was before this update.
                        string conteudoJsonLog = sb.ToString();
                        if (conteudoJsonLog != string.Empty)
                        {
                            conteudoJsonLog = "[" + conteudoJsonLog.Trim(new char[] { ',' }) + "]";
                            // The update branch passes 2 as the first argument. The record key is
                            // the incoming comissao.ID, which is the same as the key of the loaded
                            // entity.
                            var auditoria = auditoriaRepository.CriarAuditoria(2, "Comissão", caminho, caminho, comissao.ID.ToString(), conteudoJsonLog, usuario);
                            auditoriaRepository.Salvar(auditoria, usuario);
                        }
                    }

                    // Reached only when validation, permission, the save and the audit write all
                    // succeeded. Any exception skips the commit, and disposing an uncommitted
                    // Entity Framework transaction rolls it back.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The new exception carries only the message produced by the helper. The
                    // original exception is not attached as its inner exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
                finally
                {
                    // Runs on both success and failure. The transaction is also disposed by the
                    // enclosing using block.
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns already-loaded commissions into anonymous objects in which each related record is
        /// identified by its GUID rather than its numeric ID. Reading the Comissao, Categoria,
        /// Estabelecimento, Item, Pessoa and Equipe navigations means those entities must be loaded
        /// or still lazily loadable when the result is enumerated.
        /// </summary>
        public object GetJson(List<Comissao> objetos)
        {
            // Select is deferred, so the projection only runs when the returned object is
            // enumerated, for example by a serializer. A missing Item, Pessoa or Equipe produces
            // an empty string, while Categoria and Estabelecimento are read without a null check.
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.EmpresaID,
                i.Nome,
                i.Ratear,
                i.Tipo,
                i.RateioTipo,
                i.Calculo,
                i.OrdemServicoTipo,
                ComissaoCategoria = i.ComissaoCategoria.Select(x => new { x.GUID, ComissaoGUID = x.Comissao.GUID, CategoriaGUID = x.Categoria.GUID }),
                ComissaoEstabelecimento = i.ComissaoEstabelecimento.Select(x => new { x.GUID, ComissaoGUID = x.Comissao.GUID, EstabelecimentoGUID = x.Estabelecimento.GUID }),
                ComissaoItem = i.ComissaoItem.Select(x => new { x.GUID, ComissaoGUID = x.Comissao.GUID, ItemGUID = x.Item != null ? x.Item.GUID.ToString() : "", x.Tipo, x.Valor }),
                ComissaoRatear = i.ComissaoRatear.Select(x => new { x.GUID, ComissaoGUID = x.Comissao.GUID, PessoaGUID = x.Pessoa != null ? x.Pessoa.GUID.ToString() : "", EquipeGUID = x.Equipe != null ? x.Equipe.GUID.ToString() : "", x.Tipo, x.Por, x.Valor, }),
                ComissaoTabela = i.ComissaoTabela.Select(x => new { x.GUID, ComissaoGUID = x.Comissao.GUID, x.De, x.Ate, x.Valor, x.Tipo, x.MovimentoTipo })
            });
        }
    }
}
