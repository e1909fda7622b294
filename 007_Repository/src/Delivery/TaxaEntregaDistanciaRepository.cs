/*
 * Stores distance-band delivery fees per establishment and company, and answers lookups on them.
 * Salvar requires an establishment and checks the user's "Novo" or "Editar" permission. It then
 * inserts through the base Novo, or copies the establishment, band limits and value onto the
 * stored record, inside one transaction. ObterPorDistancia picks the band that contains a
 * distance, and GetJson shapes a list for serialization.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Transactions;

namespace Repository.Delivery
{
    public class TaxaEntregaDistanciaRepository : GenericRepository<Models.Delivery.TaxaEntregaDistancia>
    {
        public TaxaEntregaDistanciaRepository(Models.EntitiesContext context)
            : base(context)
        {

        }

        public Models.Delivery.TaxaEntregaDistancia ObterPorEstabelecimento(long estabelecimentoId, int empresaId)
        {
            // Returns one matching band or null. When several bands exist, no ordering fixes which
            // one comes back.
            return context.TaxaEntregaDistancia.FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// True when a record other than id exists for that establishment and company. Pass 0 for a
        /// new record so that every existing row counts. Salvar doesn't call this method.
        /// </summary>
        public bool ExisteEstabelecimentoCadastrada(long id, long estabelecimentoId, int empresaId)
        {
            return context.TaxaEntregaDistancia.Any(x => x.ID != id && x.EstabelecimentoID == estabelecimentoId && x.EmpresaID == empresaId);
        }

        /// <summary>
        /// Errors are rethrown as a plain Exception carrying the InnerException.Exception text, and
        /// the transaction is left uncommitted.
        /// </summary>
        public void Salvar(Models.Delivery.TaxaEntregaDistancia taxaEntregaDistancia, Models.Seguranca.Usuario usuario)
        {
            using (var trans = base.context.Database.BeginTransaction())
            {
                try
                {
                    if (taxaEntregaDistancia.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }
                    var Autorizacao = new Repository.Seguranca.AutorizacaoRepository(context);

                    if (taxaEntregaDistancia.ID == 0)
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntregaDistancia/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(taxaEntregaDistancia, usuario);
                    }
                    else
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntregaDistancia/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        var entity = ObterPorId(taxaEntregaDistancia.ID);

                        entity.EstabelecimentoID = taxaEntregaDistancia.EstabelecimentoID;
                        entity.De = taxaEntregaDistancia.De;
                        entity.Ate = taxaEntregaDistancia.Ate;
                        entity.Valor = taxaEntregaDistancia.Valor;

                        context.SaveChanges(usuario);
                    }

                    trans.Commit();

                }
                catch (Exception e)
                {
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a deferred projection, so Estabelecimento.GUID is read only when the result is
        /// enumerated, for example by the serializer. A null Estabelecimento throws at that point.
        /// </summary>
        public object GetJson(System.Collections.Generic.List<Models.Delivery.TaxaEntregaDistancia> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Inclusao,
                i.Edicao,
                i.EmpresaID,
                i.EstabelecimentoID,
                EstabelecimentoGUID = i.Estabelecimento.GUID,
                i.Valor,
                i.De,
                i.Ate
            });
        }

        /// <summary>
        /// Both bounds are inclusive. With bands 0–5 and 5–10, a distance of 5 matches both, and
        /// FirstOrDefault returns whichever row the query yields first. A distance outside every
        /// band returns null.
        /// </summary>
        public Models.Delivery.TaxaEntregaDistancia ObterPorDistancia(long estabelecimentoId, int empresaId, decimal distancia)
        {
            return context.TaxaEntregaDistancia.FirstOrDefault(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.De <= distancia && x.Ate >= distancia);
        }
    }
}
