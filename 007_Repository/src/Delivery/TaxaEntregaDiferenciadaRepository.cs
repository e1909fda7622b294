/*
 * Inserts or updates a differentiated delivery fee inside a transaction, after checking the user's
 * permission for the matching "Novo" or "Editar" path. A new record (ID 0) goes through the base
 * Novo. An existing record is loaded by ID, receives the value, address-range and municipality
 * fields, and is saved with the user.
 */
using System;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Transactions;

namespace Repository.Delivery
{
    public class TaxaEntregaDiferenciadaRepository : GenericRepository<Models.Delivery.TaxaEntregaDiferenciada>
    {
        public TaxaEntregaDiferenciadaRepository(Models.EntitiesContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Any failure, including a denied permission, is rethrown as a plain Exception whose
        /// message comes from InnerException.Exception, so callers lose the original exception
        /// type. Nothing is committed in that case.
        /// </summary>
        public void Salvar(Models.Delivery.TaxaEntregaDiferenciada taxaEntrega, Models.Seguranca.Usuario usuario)
        {
            using (var trans = base.context.Database.BeginTransaction())
            {
                try
                {
                    var Autorizacao = new Repository.Seguranca.AutorizacaoRepository(context);

                    if (taxaEntrega.ID == 0)
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntregaDiferenciada/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(taxaEntrega, usuario);
                    }
                    else
                    {
                        if (!Autorizacao.Autorizar(usuario.GrupoPermissaoID, "/Delivery/TaxaEntregaDiferenciada/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = ObterPorId(taxaEntrega.ID);

                        // Only the listed fields are copied; every other column on the stored
                        // record keeps its stored value.
                        entity.Valor = taxaEntrega.Valor;
                        entity.CEP = taxaEntrega.CEP;
                        entity.Logradouro = taxaEntrega.Logradouro;
                        entity.NumeroInicio = taxaEntrega.NumeroInicio;
                        entity.NumeroFim = taxaEntrega.NumeroFim;
                        entity.Bairro = taxaEntrega.Bairro;
                        entity.Complemento = taxaEntrega.Complemento;
                        entity.Referencia = taxaEntrega.Referencia;
                        entity.MunicipioID = taxaEntrega.MunicipioID;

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
    }
}
