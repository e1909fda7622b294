/*
 * Serves promotion records on top of GenericRepository, always through the shared context passed
 * to the constructor. Listing and combo-box queries return deferred, untracked queries limited to
 * one company and to Status 0, the value that Excluir replaces with 1. Salvar checks dates,
 * weekday hours and child rows, then checks permission through AutorizacaoRepository, and then
 * either hands a new promotion to Novo or merges changes into the stored one, all inside one
 * transaction. GetPromocaoViewModel builds the parameter object that GetPromocao uses to pick the
 * promotion in force for an item now. GetJson flattens loaded promotions for the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models.Movimentacao;
using ViewModels.Componente;
using Repository.Seguranca;
using Models.Seguranca;
using System.Globalization;
using ViewModels.Movimentacao;
using Business.Movimentacao;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Every query and save in this class runs on the inherited context, so the auxiliary
    /// repositories created below share its change tracking.
    /// </summary>
    public class PromocaoRepository : GenericRepository<Promocao>
    {
        /// <summary>
        /// The context is only handed to the base class, and all members here reach it through the
        /// inherited field.
        /// </summary>
        public PromocaoRepository(Models.EntitiesContext context)
        : base(context)
        {
        }

        /// <summary>
        /// AsNoTracking means that changes made to these entities are not picked up by a later
        /// SaveChanges. Inactive promotions are still returned, because only Ativo is left
        /// unfiltered here. The query runs only when the caller enumerates it.
        /// </summary>
        public IQueryable<Promocao> ObterTodosDetachado(int empresaId)
        {
            var registros =
                context.Promocao.AsNoTracking()
                    .Where(w => w.EmpresaID == empresaId
                    && w.Status == 0)
                    .OrderBy(o => o.Nome);

            return registros;
        }

        /// <summary>
        /// A promotion with no establishment links counts as valid everywhere. Otherwise at least
        /// one link must be in estabelecimentoIds. With ids [3,5], a promotion linked to 5 and 9 is
        /// kept and one linked only to 9 is dropped. With an empty list, only unlinked promotions
        /// remain.
        /// </summary>
        public IQueryable<Promocao> ObterTodosDetachadoEstabelecimentos(int empresaId, List<long> estabelecimentoIds)
        {
            var registros =
                context.Promocao.AsNoTracking()
                    .Where(w => w.EmpresaID == empresaId 
                    && w.Status == 0
                    && (w.PromocaoEstabelecimento.Any() == false
                    || w.PromocaoEstabelecimento.Any(a => estabelecimentoIds.Contains(a.EstabelecimentoID) == true)))
                    .OrderBy(o => o.Nome);

            return registros;
        }

        /// <summary>
        /// The return type is IEnumerable, but the value is still the database query, so filtering,
        /// projection and sorting by nome all run when the caller enumerates it.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivosComboBox(int empresaId)
        {
            var registros =
                context.Promocao.AsNoTracking()
                    .Where(w => w.EmpresaID == empresaId
                    && w.Ativo == true
                    && w.Status == 0)
                    .Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome })
                    .OrderBy(o => o.nome);

            return registros;
        }

        /// <summary>
        /// Combines the active-only filter of ObterTodosAtivosComboBox with the establishment rule
        /// of ObterTodosDetachadoEstabelecimentos, where unlinked promotions match any
        /// establishment.
        /// </summary>
        public IEnumerable<ComboBoxGrandeID> ObterTodosAtivosComboBoxPorEstabelecimento(int empresaId, List<long> estabelecimentoIds)
        {
            var registros =
                context.Promocao.AsNoTracking()
                    .Where(w => w.EmpresaID == empresaId
                    && w.Ativo == true
                    && w.Status == 0
                    && (w.PromocaoEstabelecimento.Any() == false 
                    || w.PromocaoEstabelecimento.Any(a => estabelecimentoIds.Contains(a.EstabelecimentoID) == true)))
                    .Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome })
                    .OrderBy(o => o.nome);

            return registros;
        }

        /// <summary>
        /// All checks run before the permission lookup, so invalid input is rejected before any
        /// authorization query. Each failure is a plain Exception carrying a user-facing message.
        /// The catch below rethrows it with a new message and no inner exception.
        /// </summary>
        public void Salvar(Promocao promocao, Usuario usuario)
        {
            // The transaction is committed only once the whole insert or update path has finished.
            // An exception skips Commit, and disposing an uncommitted transaction rolls it back.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // DateTime.MinValue is the default for an unset DateTime, so an empty form
                    // field arrives as this value.
                    if (promocao.Inicio == DateTime.MinValue)
                        throw new Exception("Campo Inicio Obrigatório");

                    if (promocao.Fim == DateTime.MinValue)
                        throw new Exception("Campo Fim Obrigatório");

                    // Equal dates are accepted, so a promotion may cover a single day.
                    if (promocao.Fim < promocao.Inicio)
                        throw new Exception("Data Fim não pode ser menor que Data Inicio");

                    // Items and establishments must each have at least one row. PromocaoModalidade
                    // may be empty, and GetPromocao then treats the promotion as valid for every
                    // modality.
                    if (promocao.PromocaoItem.Count == 0)
                        throw new Exception("Tem que ter no minimo um Item");

                    if (promocao.PromocaoEstabelecimento.Count == 0)
                        throw new Exception("Tem que ter no minimo um Estabelecimento");

                    // The same pattern repeats for each of the seven days. When a day is flagged,
                    // both times are required and Fim must not be earlier than Inicio, so
                    // 08:00–12:00 passes and 18:00–02:00 is rejected because a span cannot cross
                    // midnight. Equal times are accepted.
                    if (promocao.SegundaFeira == true)
                    {
                        if (promocao.SegundaFeiraInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Segunda-Feira");

                        if (promocao.SegundaFeiraFim == null)
                            throw new Exception("Campo Fim Obrigatório: Segunda-Feira");

                        // Both values are non-null by this point, so the lifted comparison
                        // compares the actual times.
                        if (promocao.SegundaFeiraFim < promocao.SegundaFeiraInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Segunda-Feira");
                    }
                    else
                    {
                        // The times of an unflagged day are cleared so no stale hours are stored.
                        // GetJson reads the times only when the flag is set.
                        promocao.SegundaFeiraInicio = null;
                        promocao.SegundaFeiraFim = null;
                    }

                    if (promocao.TercaFeira == true)
                    {
                        if (promocao.TercaFeiraInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Terça-Feira");

                        if (promocao.TercaFeiraFim == null)
                            throw new Exception("Campo Fim Obrigatório: Terça-Feira");

                        if (promocao.TercaFeiraFim < promocao.TercaFeiraInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Terça-Feira");
                    }
                    else
                    {
                        promocao.TercaFeiraInicio = null;
                        promocao.TercaFeiraFim = null;
                    }

                    if (promocao.QuartaFeira == true)
                    {
                        if (promocao.QuartaFeiraInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Quarta-Feira");

                        if (promocao.QuartaFeiraFim == null)
                            throw new Exception("Campo Fim Obrigatório: Quarta-Feira");

                        if (promocao.QuartaFeiraFim < promocao.QuartaFeiraInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Quarta-Feira");
                    }
                    else
                    {
                        promocao.QuartaFeiraInicio = null;
                        promocao.QuartaFeiraFim = null;
                    }

                    if (promocao.QuintaFeira == true)
                    {
                        if (promocao.QuintaFeiraInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Quinta-Feira");

                        if (promocao.QuintaFeiraFim == null)
                            throw new Exception("Campo Fim Obrigatório: Quinta-Feira");

                        if (promocao.QuintaFeiraFim < promocao.QuintaFeiraInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Quinta-Feira");
                    }
                    else
                    {
                        promocao.QuintaFeiraInicio = null;
                        promocao.QuintaFeiraFim = null;
                    }

                    if (promocao.SextaFeira == true)
                    {
                        if (promocao.SextaFeiraInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Sexta-Feira");

                        if (promocao.SextaFeiraFim == null)
                            throw new Exception("Campo Fim Obrigatório: Sexta-Feira");

                        if (promocao.SextaFeiraFim < promocao.SextaFeiraInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Sexta-Feira");
                    }
                    else
                    {
                        promocao.SextaFeiraInicio = null;
                        promocao.SextaFeiraFim = null;
                    }

                    if (promocao.Sabado == true)
                    {
                        if (promocao.SabadoInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Sábado");

                        if (promocao.SabadoFim == null)
                            throw new Exception("Campo Fim Obrigatório: Sábado");

                        if (promocao.SabadoFim < promocao.SabadoInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Sábado");
                    }
                    else
                    {
                        promocao.SabadoInicio = null;
                        promocao.SabadoFim = null;
                    }

                    if (promocao.Domingo == true)
                    {
                        if (promocao.DomingoInicio == null)
                            throw new Exception("Campo Inicio Obrigatório: Domingo");

                        if (promocao.DomingoFim == null)
                            throw new Exception("Campo Fim Obrigatório: Domingo");

                        if (promocao.DomingoFim < promocao.DomingoInicio)
                            throw new Exception("Fim não pode ser menor que Inicio: Domingo");
                    }
                    else
                    {
                        promocao.DomingoInicio = null;
                        promocao.DomingoFim = null;
                    }

                    // An ItemID of 0 means no product or service was chosen for that row. The
                    // first such row stops the save.
                    foreach (var item in promocao.PromocaoItem)
                    {
                        if (item.ItemID == 0)
                            throw new Exception("Selecione o produto/serviço");
                    }

                    // An EstabelecimentoID of 0 likewise means an unselected establishment row.
                    foreach (var estabelecimento in promocao.PromocaoEstabelecimento)
                    {
                        if (estabelecimento.EstabelecimentoID == 0)
                            throw new Exception("Selecione o estabelecimento");
                    }

                    // Built on the same context, so its permission queries run in the same
                    // connection as the open transaction.
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    // ID 0 marks a record that has never been saved. Creating and editing are
                    // checked against different permission paths.
                    if (promocao.ID == 0)
                    {
                        var autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Promocao/Novo", "");

                        if (autorizado == false)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(promocao, usuario);
                    }
                    else
                    {
                        var autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Promocao/Editar", "");

                        if (autorizado == false)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Loads the stored promotion. The company check stops a user from editing
                        // another company's promotion by sending its ID. A missing record gives
                        // the same message as a denied permission.
                        var entity = ObterPorId(promocao.ID);

                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // Only the fields listed here are copied onto the stored entity. Fields
                        // such as EmpresaID and Status keep their stored values. The day hours
                        // have already been nulled above for unflagged days.
                        entity.Nome = promocao.Nome;
                        entity.Ativo = promocao.Ativo;
                        entity.Inicio = promocao.Inicio;
                        entity.Fim = promocao.Fim;
                        entity.PrecoID = promocao.PrecoID;
                        entity.Tipo = promocao.Tipo;
                        entity.SegundaFeira = promocao.SegundaFeira;
                        entity.SegundaFeiraInicio = promocao.SegundaFeiraInicio == null ? (TimeSpan?)null : promocao.SegundaFeiraInicio;
                        entity.SegundaFeiraFim = promocao.SegundaFeiraFim == null ? (TimeSpan?)null : promocao.SegundaFeiraFim;
                        entity.TercaFeira = promocao.TercaFeira;
                        entity.TercaFeiraInicio = promocao.TercaFeiraInicio == null ? (TimeSpan?)null : promocao.TercaFeiraInicio;
                        entity.TercaFeiraFim = promocao.TercaFeiraFim == null ? (TimeSpan?)null : promocao.TercaFeiraFim;
                        entity.QuartaFeira = promocao.QuartaFeira;
                        entity.QuartaFeiraInicio = promocao.QuartaFeiraInicio == null ? (TimeSpan?)null : promocao.QuartaFeiraInicio;
                        entity.QuartaFeiraFim = promocao.QuartaFeiraFim == null ? (TimeSpan?)null : promocao.QuartaFeiraFim;
                        entity.QuintaFeira = promocao.QuintaFeira;
                        entity.QuintaFeiraInicio = promocao.QuintaFeiraInicio == null ? (TimeSpan?)null : promocao.QuintaFeiraInicio;
                        entity.QuintaFeiraFim = promocao.QuintaFeiraFim == null ? (TimeSpan?)null : promocao.QuintaFeiraFim;
                        entity.SextaFeira = promocao.SextaFeira;
                        entity.SextaFeiraInicio = promocao.SextaFeiraInicio == null ? (TimeSpan?)null : promocao.SextaFeiraInicio;
                        entity.SextaFeiraFim = promocao.SextaFeiraFim == null ? (TimeSpan?)null : promocao.SextaFeiraFim;
                        entity.Sabado = promocao.Sabado;
                        entity.SabadoInicio = promocao.SabadoInicio == null ? (TimeSpan?)null : promocao.SabadoInicio;
                        entity.SabadoFim = promocao.SabadoFim == null ? (TimeSpan?)null : promocao.SabadoFim;
                        entity.Domingo = promocao.Domingo;
                        entity.DomingoInicio = promocao.DomingoInicio == null ? (TimeSpan?)null : promocao.DomingoInicio;
                        entity.DomingoFim = promocao.DomingoFim == null ? (TimeSpan?)null : promocao.DomingoFim;

                        // Deletes the stored establishment links whose ID is absent from the
                        // incoming list. The loop runs from the end so that indexes not yet
                        // visited stay valid if a removal shrinks the collection. With stored IDs
                        // 4 and 7 and incoming rows 7 and 0, link 4 is removed, 7 is updated and a
                        // new one is added.
                        for (var i = entity.PromocaoEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (promocao.PromocaoEstabelecimento.All(x => x.ID != entity.PromocaoEstabelecimento.ElementAt(i).ID))
                            {
                                this.context.PromocaoEstabelecimento.Remove(entity.PromocaoEstabelecimento.ElementAt(i));
                            }
                        }

                        foreach (var estabelecimento in promocao.PromocaoEstabelecimento)
                        {
                            // An incoming ID that is not among this promotion's stored links gives
                            // null, and the row is skipped. This way only links that already
                            // belong to the promotion can be changed.
                            var registro = estabelecimento.ID == 0 ? new PromocaoEstabelecimento() : entity.PromocaoEstabelecimento.FirstOrDefault(x => x.ID == estabelecimento.ID);

                            if (registro != null)
                            {
                                registro.PromocaoID = entity.ID;
                                registro.EstabelecimentoID = estabelecimento.EstabelecimentoID;

                                // Only new rows are added to the collection. Existing rows are
                                // already tracked, so setting their fields is enough.
                                if (estabelecimento.ID == 0)
                                    entity.PromocaoEstabelecimento.Add(registro);
                            }
                        }

                        // Item rows are synchronised the same way: stored rows missing from the
                        // input are deleted, matched rows are overwritten, and ID 0 rows are
                        // added.
                        for (var i = entity.PromocaoItem.Count - 1; i >= 0; i--)
                        {
                            if (promocao.PromocaoItem.All(x => x.ID != entity.PromocaoItem.ElementAt(i).ID))
                            {
                                this.context.PromocaoItem.Remove(entity.PromocaoItem.ElementAt(i));
                            }
                        }

                        foreach (var item in promocao.PromocaoItem)
                        {
                            var registro = item.ID == 0 ? new PromocaoItem() : entity.PromocaoItem.FirstOrDefault(x => x.ID == item.ID);

                            if (registro != null)
                            {
                                registro.PromocaoID = entity.ID;
                                registro.ItemID = item.ItemID;
                                // The quantity and both prices are copied as given. No check
                                // relates PrecoPromocao to PrecoAtual.
                                registro.Qtde = item.Qtde;
                                registro.PrecoAtual = item.PrecoAtual;
                                registro.PrecoPromocao = item.PrecoPromocao;

                                if (item.ID == 0)
                                    entity.PromocaoItem.Add(registro);
                            }
                        }

                        // Modalities follow the same remove, update and add cycle. An empty
                        // incoming list therefore deletes every stored modality.
                        for (var i = entity.PromocaoModalidade.Count - 1; i >= 0; i--)
                        {
                            if (promocao.PromocaoModalidade.All(x => x.ID != entity.PromocaoModalidade.ElementAt(i).ID))
                            {
                                this.context.PromocaoModalidade.Remove(entity.PromocaoModalidade.ElementAt(i));
                            }
                        }

                        foreach (var modalidade in promocao.PromocaoModalidade)
                        {
                            var registro = modalidade.ID == 0 ? new PromocaoModalidade() : entity.PromocaoModalidade.FirstOrDefault(x => x.ID == modalidade.ID);

                            if (registro != null)
                            {
                                registro.PromocaoID = entity.ID;
                                registro.Modalidade = modalidade.Modalidade;

                                if (modalidade.ID == 0)
                                    entity.PromocaoModalidade.Add(registro);
                            }
                        }

                        // Saves the whole update path, scalar fields and child changes together,
                        // before the transaction is committed.
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // The new exception carries only the message built by
                    // Infra.Resource.InnerException.Exception. Callers do not receive the original
                    // exception object.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Gathers the lookup keys for GetPromocao from the item, the price table and the user. A
        /// null MenuID becomes modality 0. Dia follows DayOfWeek numbering, where Sunday is 0 and
        /// Saturday is 6.
        /// </summary>
        public ParametroPromocaoViewModel GetPromocaoViewModel(Item item, int precoId, Usuario usuario)
        {
            return new ParametroPromocaoViewModel()
            {
                EmpresaID = usuario.EmpresaID,
                EstabelecimentoID = usuario.EstabelecimentoID,
                ItemID = item.ID,
                PrecoID = precoId,
                Modalidade = !usuario.MenuID.HasValue ? (byte)0 : (byte)usuario.MenuID.Value,
                Dia = (byte)DateTime.Now.DayOfWeek,
                Hora = DateTime.Now.TimeOfDay
            };
        }

        /// <summary>
        /// Returns the first promotion that passes both the database filter and the
        /// weekday-and-hour check for the current moment, or null when none does. The query is
        /// tracked, unlike the listing methods.
        /// </summary>
        public Promocao GetPromocao(ParametroPromocaoViewModel parametro, Usuario usuario)
        {
            var culturePtBr = new CultureInfo("pt-BR");

            // Both bounds are built by formatting the current time as text and parsing it back
            // with pt-BR day/month order. The filter below uses only .Date of each value, so only
            // today's date reaches the comparison.
            var dataInicio = Convert.ToDateTime(DateTime.Now.ToString("dd/MM/yyyy 00:00:00.000"), culturePtBr);
            var datafim = Convert.ToDateTime(DateTime.Now.ToString("dd/MM/yyyy hh:mm"), culturePtBr);

            // The rules are: active and not deleted, same company and price table, containing the
            // item, and running today. For example, a promotion from yesterday to today matches,
            // but one that starts tomorrow does not. No establishment links means every
            // establishment matches, and no modality rows means every modality matches.
            var promocoes =
                context.Promocao
                .Where(x => x.Status == 0
                    && x.Ativo == true
                    && x.EmpresaID == parametro.EmpresaID
                    && x.PrecoID == parametro.PrecoID
                    && x.PromocaoItem.Any(e => e.ItemID == parametro.ItemID)
                    && (x.Inicio <= dataInicio.Date && x.Fim >= datafim.Date)
                    && (x.PromocaoEstabelecimento.Any() == false 
                            || x.PromocaoEstabelecimento.Any(e => e.EstabelecimentoID == parametro.EstabelecimentoID))
                    && (x.PromocaoModalidade.Any() == false
                            || x.PromocaoModalidade.Any(e => e.Modalidade == parametro.Modalidade)));

            Promocao promocao = null;

            if (promocoes != null && promocoes.Any())
            {
                // No ordering is applied. When several promotions qualify, the first one in the
                // database's return order that passes the day check wins.
                foreach (var item in promocoes)
                {
                    // The business rule receives the current moment and the candidate, and decides
                    // whether the weekday flags and hours allow the promotion right now.
                    if (PromocaoBusiness.ValidaDiaDaSemanaEHorario(DateTime.Now, item))
                    {
                        promocao = item;
                        break;
                    }
                }
            }

            return promocao;
        }

        /// <summary>
        /// Soft delete: setting Status to 1 removes the promotion from every query in this class,
        /// which all require Status 0. The row itself stays. An audit entry records Inicio, Fim and
        /// Nome with empty previous values before the shared context is saved.
        /// </summary>
        public override void Excluir(Promocao promocao, Usuario usuario)
        {
            try
            {
                promocao.Status = 1;

                var auditoriaRepository = new AuditoriaRepository(context);

                // The detail argument is a hand-built bracketed list of single-quoted
                // field/previous/current entries. The dates use the current culture's short
                // format.
                var auditoria = auditoriaRepository.CriarAuditoria(3, "Promoção", "Movimentacao/Promocao", "Movimentacao/RegraPromocao",
                        promocao.ID.ToString(),
                        "[" +
                        "{\'campo\': \'Inicio\', \'anterior\': \'\', \'atual\': \'" + promocao.Inicio.ToShortDateString() + "\'}," +
                        "{\'campo\': \'Conclusão\', \'anterior\': \'\', \'atual\': \'" + promocao.Fim.ToShortDateString() + "\'}," +
                        "{\'campo\': \'Nome\', \'anterior\': \'\', \'atual\': \'" + promocao.Nome + "\'}" +
                        "]",
                        usuario);

                auditoriaRepository.Salvar(auditoria, usuario);

                // SaveChangesBasic flushes whatever is pending on the shared context, which
                // includes the Status change made above.
                context.SaveChangesBasic();
            }
            catch (Exception e)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(e));
            }
        }

        /// <summary>
        /// Projects lazily, so the Select runs only when the result is enumerated. The context must
        /// still be open then if Preco, Estabelecimento or Item are not already loaded. The outer
        /// result is a sequence of anonymous objects, with child collections nested as further
        /// sequences.
        /// </summary>
        public object GetJson(List<Promocao> objetos)
        {
            // Dates use the current culture's short date format. Day times are formatted as
            // hours:minutes, for example 08:30. An unflagged day yields empty strings.
            return objetos.Select(i => new {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Ativo,
                i.Nome,
                i.Tipo,
                i.Status,
                Inicio = i.Inicio.ToShortDateString(),
                Fim = i.Fim.ToShortDateString(),
                PrecoGUID = i.Preco.GUID.ToString(),
                Domingo = i.Domingo,
                DomingoInicio = i.Domingo == true ? i.DomingoInicio.Value.ToString("hh\\:mm") : "",
                DomingoFim = i.Domingo == true ? i.DomingoFim.Value.ToString("hh\\:mm") : "",
                SegundaFeira = i.SegundaFeira,
                SegundaFeiraInicio = i.SegundaFeira == true ? i.SegundaFeiraInicio.Value.ToString("hh\\:mm") : "",
                SegundaFeiraFim = i.SegundaFeira == true ? i.SegundaFeiraFim.Value.ToString("hh\\:mm") : "",
                TercaFeira = i.TercaFeira,
                TercaFeiraInicio = i.TercaFeira == true ? i.TercaFeiraInicio.Value.ToString("hh\\:mm") : "",
                TercaFeiraFim = i.TercaFeira == true ? i.TercaFeiraFim.Value.ToString("hh\\:mm") : "",
                QuartaFeira = i.QuartaFeira,
                QuartaFeiraInicio = i.QuartaFeira == true ? i.QuartaFeiraInicio.Value.ToString("hh\\:mm") : "",
                QuartaFeiraFim = i.QuartaFeira == true ? i.QuartaFeiraFim.Value.ToString("hh\\:mm") : "",
                QuintaFeira = i.QuintaFeira,
                QuintaFeiraInicio = i.QuintaFeira == true ? i.QuintaFeiraInicio.Value.ToString("hh\\:mm") : "",
                QuintaFeiraFim = i.QuintaFeira == true ? i.QuintaFeiraFim.Value.ToString("hh\\:mm") : "",
                SextaFeira = i.SextaFeira,
                SextaFeiraInicio = i.SextaFeira == true ? i.SextaFeiraInicio.Value.ToString("hh\\:mm") : "",
                SextaFeiraFim = i.SextaFeira == true ? i.SextaFeiraFim.Value.ToString("hh\\:mm") : "",
                Sabado = i.Sabado,
                SabadoInicio = i.Sabado == true ? i.SabadoInicio.Value.ToString("hh\\:mm") : "",
                SabadoFim = i.Sabado == true ? i.SabadoFim.Value.ToString("hh\\:mm") : "",
                Estabelecimentos = i.PromocaoEstabelecimento.Select(x => new {
                    x.ID,
                    x.GUID,
                    GUIDEstabelecimento = x.Estabelecimento.GUID
                }),
                Itens = i.PromocaoItem.Select(x => new {
                    x.ID,
                    x.GUID,
                    GUIDItem = x.Item.GUID,
                    x.PrecoAtual,
                    x.Qtde,
                    x.PrecoPromocao
                }),
                Modalidades = i.PromocaoModalidade.Select(x => new {
                    x.ID,
                    x.GUID,
                    x.Modalidade
                })
            });
        }
    }
}
