/*
 * Manages apportionment rules per company: it hands out sequential codes, lists rules for a combo
 * box or for a chart-of-accounts entry, and saves rules with their per-establishment shares.
 * Salvar validates the incoming rule, checks that its chart account is analytical and has no other
 * active rule, and checks route permission. It then inserts the rule, or edits the stored rule and
 * syncs its child establishment rows, all inside one database transaction. ObterProximoCodigo and
 * ObterPorPlanoContaId are also called from inside Salvar on the same context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using ViewModels.Componente;

namespace Repository.Financeiro
{
    public class RegraRateioRepository: GenericRepository<RegraRateio>
    {
        public RegraRateioRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Obtém o próximo número a ser utilizado no cadastro de um regra de rateio.
        /// </summary>
        /// <param name="empresaId">ID da empresa para obter a sequência</param>
        /// <returns>string sem formatação</returns>
        public string ObterProximoCodigo(int empresaId)
        {
            try
            {
                var regraRateioExists = context.RegraRateio.Any(x => x.EmpresaID == empresaId);
                // Codigo is parsed to int after ToList, so the parse and Max run in memory rather
                // than in the SQL query. Example: stored codes "1", "2" and "7" give 7 + 1 = 8.
                // With no rules for the company the result is 0 + 1 = 1.
                var codigoProximaRegraRateio = Convert.ToInt32(regraRateioExists ? context.RegraRateio.Where(x => x.EmpresaID == empresaId).ToList().Max(x => Convert.ToInt32(x.Codigo)) : 0) + 1;
                return codigoProximaRegraRateio.ToString();
            }
            catch (Exception)
            {
                // Any failure, such as a Codigo that is not numeric, makes this return an empty
                // string instead of throwing.
                return "";
            }
        }

        /// <summary>
        /// Obtém todos os valores dos códigos necessários para compor o componente combo box grande.
        /// </summary>
        /// <param name="empresaId">ID da empresa a qual a regra de rateio pertence</param>
        /// <returns>Lista do tipo 'ComboBoxGrandeID'</returns>
        public IEnumerable<ComboBoxGrandeID> ObterTodosComboBox(int empresaId)
        {
            // The query is returned unexecuted and ordered by nome, so it runs against the
            // database only when the caller enumerates it, while this context is still alive.
            return context.RegraRateio.Where(w => w.EmpresaID == empresaId)
                            .Select(s => new ComboBoxGrandeID
                                    {
                                        id = s.ID,
                                        nome = s.Nome,
                                    })
                                    .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Obtém uma lista contendo as regras de rateio pertencentes a um plano de conta.
        /// </summary>
        /// <param name="empresaId">ID da empresa a qual a regra de rateio pertence</param>
        /// <param name="planoContaId">ID do plano de conta do qual se deseja obter as regras de rateio</param>
        /// <returns>List</returns>
        public IList<RegraRateio> ObterPorPlanoConta(int empresaId, int planoContaId)
        {
            // Both the company and the chart account must match, and rules are returned in any
            // Status.
            return context.RegraRateio.Where(w => w.EmpresaID == empresaId && w.PlanoContaID == planoContaId).ToList();
        }

        /// <summary>
        /// Salva ou atualiza uma entidade
        /// </summary>
        /// <param name="regraRateio">Entidade do tipo regra de rateio que deve ser adicionada</param>
        /// <param name="usuario">Usuario que esta realizando o processo</param>
        public void Salvar(RegraRateio regraRateio, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                   if(!regraRateio.RegraRateioEstabelecimento.Any())
                        throw new Exception("É obrigatório no mínimo um estabelecimento.");

                    if (regraRateio.Codigo == null && regraRateio.Codigo != null) 
                        throw new Exception("Campo código Obrigatório.");

                    if (regraRateio.Nome == null) 
                        throw new Exception("Campo nome Obrigatório.");

                    // Adds up the shares across the child rows. With Tipo 1 they must total
                    // exactly 100: 60 + 40 passes, 60 + 30 fails. Other Tipo values skip this
                    // check.
                    decimal percentualTotal = 0;
                    foreach (var estabelecimento in regraRateio.RegraRateioEstabelecimento)
                    {
                        percentualTotal += estabelecimento.Percentual;
                    }
                    
                    if (regraRateio.Tipo == 1 && percentualTotal != 100)
                        throw new Exception("Somatorio do percentutal no rateio por estabelecimento diferente de 100.");

                    // Rejects a rule that lists the same establishment twice. For example,
                    // establishment IDs [3, 5, 3] give group 3 a count of 2.
                    if (regraRateio.RegraRateioEstabelecimento.Select(c => c.EstabelecimentoID).GroupBy(grp => grp).Where(grp => grp.Count() > 1).Select(grp => grp.Key).Any())
                        throw new Exception("Regra de rateio com estabelecimento duplicado.");    

                    var planoContaRepository = new PlanoContaRepository(context);
                    var planoConta = planoContaRepository.ObterPorId(regraRateio.PlanoContaID);
                    // A chart account that is found but not analytical is rejected. The check is
                    // skipped when ObterPorId finds nothing.
                    if (planoConta != null && planoConta.Analitica == false)
                    {
                        throw new Exception($"Este plano de conta não é analitica : {planoConta.Nome}");
                    }
                    var regraFinanceiraValidacao = ObterPorPlanoContaId(planoConta.ID);
                    // Only one active rule may point at a chart account. A match with a different
                    // ID blocks the save, while the rule being edited matches itself and passes. A
                    // new rule has ID 0, so any existing active rule on that account blocks it.
                    if(regraFinanceiraValidacao != null && regraRateio.PlanoContaID == regraFinanceiraValidacao.PlanoContaID && regraFinanceiraValidacao.ID != regraRateio.ID)
                    {
                        throw new Exception($"Já existe uma regra de rateio com o plano de contas informada. Regra de rateio : {regraFinanceiraValidacao.Nome}");
                    }

                    var permissaoRepository = new AutorizacaoRepository(context);
                    if (regraRateio.ID == 0)
                    {
                        if (!permissaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/RegraRateio/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // The company always comes from the logged-in user, never from the
                        // incoming data.
                        regraRateio.EmpresaID = usuario.EmpresaID;
                        // A missing or empty code is filled with the next number in the company's
                        // sequence.
                        if (string.IsNullOrEmpty(regraRateio.Codigo))
                        {
                            regraRateio.Codigo = ObterProximoCodigo(usuario.EmpresaID);
                        }
                        Novo(regraRateio, usuario);
                    }
                    else
                    {
                        if (!permissaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/RegraRateio/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = ObterPorId(regraRateio.ID);
                        // Rules belonging to another company are reported as not found, just as a
                        // missing ID is.
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Regra de rateio não encontrada.");
                        entity.Nome = regraRateio.Nome;
                        entity.Codigo = regraRateio.Codigo;
                        entity.Tipo = regraRateio.Tipo;
                        // The edit timestamp is set here on the server.
                        entity.Edicao = DateTime.Now;
                        entity.PlanoContaID = regraRateio.PlanoContaID;
                        entity.PlanoContaNome = regraRateio.PlanoContaNome;

                        //Remove estabelecimentos
                        for (var i = entity.RegraRateioEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            // A stored child row is removed when its ID is absent from the
                            // incoming list. The loop walks backwards so the indices not yet
                            // visited stay valid if the collection shrinks.
                            if (regraRateio.RegraRateioEstabelecimento.All(x => x.ID != entity.RegraRateioEstabelecimento.ElementAt(i).ID))
                                context.RegraRateioEstabelecimento.Remove(entity.RegraRateioEstabelecimento.ElementAt(i));
                        }

                        //Adiciona/atualiza estabelecimentos
                        foreach (var regraRateioEstabelecimento in regraRateio.RegraRateioEstabelecimento)
                        {
                            // An incoming row with ID 0 becomes a new child. Otherwise it is
                            // matched by ID among the stored children, and an ID that is not found
                            // gives null, so that row is skipped.
                            var registroEstabelecimento = regraRateioEstabelecimento.ID == 0
                                ? new RegraRateioEstabelecimento()
                                : entity.RegraRateioEstabelecimento.FirstOrDefault(x => x.ID == regraRateioEstabelecimento.ID);

                            if (registroEstabelecimento != null)
                            {
                                registroEstabelecimento.RegraRateioID = entity.ID;
                                registroEstabelecimento.EstabelecimentoID = regraRateioEstabelecimento.EstabelecimentoID;
                                registroEstabelecimento.Valor = regraRateioEstabelecimento.Valor;
                                registroEstabelecimento.Percentual = regraRateioEstabelecimento.Percentual;

                                // Only newly created rows are attached to the collection, because
                                // matched rows are already tracked.
                                if (regraRateioEstabelecimento.ID == 0)
                                    entity.RegraRateioEstabelecimento.Add(registroEstabelecimento);
                            }
                        }
                        // In the edit path, one SaveChanges writes the header, the removals, the
                        // updates and the inserts together.
                        context.SaveChanges(usuario);

                    }
                    // Commit is reached only if every validation and write above succeeded.
                    transaction.Commit();
                    
                }
                catch (Exception ex)
                {
                    // Disposing the uncommitted transaction rolls back the work done so far. The
                    // error is then rethrown as a new Exception whose message comes from
                    // InnerException.Exception.
                    transaction.Dispose();
                    throw new Exception(InnerException.Exception(ex));
                }
            }
        }

        public RegraRateio ObterPorPlanoContaId(long id)
        {
            // Only rules with Status 0 are considered, and if several match, the first one
            // returned is used.
            return context.RegraRateio.FirstOrDefault(x => x.PlanoContaID == id && x.Status == 0);
        }
    }
}
