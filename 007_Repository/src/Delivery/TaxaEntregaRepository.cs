/*
 * Manages per-establishment delivery fees, each with a collection of TaxaEntregaBairro children.
 * Salvar requires an establishment and at least one child, then checks the "Novo" or "Editar"
 * permission. It either inserts the whole graph through the base Novo, or updates the stored
 * record's value and syncs its children with the incoming list before saving. All of this runs in
 * one transaction.
 */
using Models;
using Models.Delivery;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Infra.Resource;
using Repository;

namespace Repository.Delivery
{
    public class TaxaEntregaRepository : GenericRepository<Models.Delivery.TaxaEntrega>
    {
        public TaxaEntregaRepository(Models.EntitiesContext context)
            : base(context)
        {

        }

        public Models.Delivery.TaxaEntrega ObterPorEstabelecimento(long estabelecimentoId, int empresaId)
        {
            return context.TaxaEntrega.FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId);
        }

        public bool ExisteEstabelecimentoCadastrada(long id, long estabelecimentoId, int empresaId)
        {
            // Excludes the record with the given id, so pass 0 for a new record to count every row
            // for that establishment and company.
            return context.TaxaEntrega.Any(x => x.ID != id && x.EstabelecimentoID == estabelecimentoId && x.EmpresaID == empresaId);
        }

        public void Salvar(Models.Delivery.TaxaEntrega taxaEntrega, Models.Seguranca.Usuario usuario)
        {
            using (var trans = base.context.Database.BeginTransaction())
            {
                try
                {
                    if (taxaEntrega.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }

                    // This check runs before authorization. A null collection makes Any throw, and
                    // that error is wrapped like the others.
                    if (!taxaEntrega.TaxaEntregaBairro.Any())
                    {
                        throw new Exception("É obrigatório no mínimo um bairro");
                    }

                    var Autorizacao = new Repository.Seguranca.AutorizacaoRepository(context);

                    if (taxaEntrega.ID == 0)
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntrega/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(taxaEntrega, usuario);
                    }
                    else
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntrega/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var entity = ObterPorId(taxaEntrega.ID);

                        entity.EstabelecimentoID = taxaEntrega.EstabelecimentoID;
                        entity.Valor = taxaEntrega.Valor;

                        // Removes stored children whose ID isn't in the incoming list. The loop
                        // walks from the end, so an item leaving the collection doesn't shift the
                        // indexes still to visit. Example: stored IDs 1, 2 and 3, with incoming 2
                        // plus a new item of ID 0, delete 1 and 3.
                        for (int i = entity.TaxaEntregaBairro.Count - 1; i >= 0; i--)
                        {
                            if (taxaEntrega.TaxaEntregaBairro.All(x => x.ID != entity.TaxaEntregaBairro.ElementAt(i).ID))
                            {

                                context.TaxaEntregaBairro.Remove(entity.TaxaEntregaBairro.ElementAt(i));
                            }
                        }

                        foreach (var item in taxaEntrega.TaxaEntregaBairro)
                        {
                            // An incoming ID of 0 creates a child and adds it to the collection. A
                            // known ID updates the stored child's BairroID. An ID not among the
                            // stored children yields null and is skipped. Continuing the example,
                            // child 2 is updated and one new child is added.
                            var itemEdicao = item.ID == 0 ? new Models.Delivery.TaxaEntregaBairro() : entity.TaxaEntregaBairro.FirstOrDefault(x => x.ID == item.ID);

                            if (itemEdicao != null)
                            {
                                // TaxaEntregaID is set from the stored record so that new children
                                // link to it.
                                itemEdicao.TaxaEntregaID = entity.ID;
                                itemEdicao.BairroID = item.BairroID;

                                if (item.ID == 0)
                                    entity.TaxaEntregaBairro.Add(itemEdicao);
                            }
                        }

                        context.SaveChanges(usuario);
                    }

                    trans.Commit();

                }
                catch (Exception e)
                {
                    // Errors are rethrown as a plain Exception carrying the
                    // InnerException.Exception text. Without Commit, the transaction rolls back.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }
    }
}
