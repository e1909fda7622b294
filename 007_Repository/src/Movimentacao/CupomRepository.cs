/*
 * Manages a company's discount coupons through the shared EntitiesContext inherited from
 * GenericRepository: listing active ones, soft-deleting with an audit entry, creating or editing
 * with validation and permission checks, and working out the discount a coupon code gives on an
 * order. Salvar runs inside a database transaction and, when editing, copies the submitted fields
 * onto the stored entity and reconciles its neighbourhood, establishment and person link
 * collections against the submitted ones. GetCupom reads without tracking and hands rule checks to
 * CupomBusiness.ValidaCupom before checking the usage limit and computing the amount.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Movimentacao;
using Business.Movimentacao;

namespace Repository.Movimentacao
{
    public class CupomRepository : GenericRepository<Cupom>
    {
        public CupomRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns a deferred query of the company's coupons whose Status is 0, the same Status
        /// value GetCupom requires when looking up a code.
        /// </summary>
        public IEnumerable<Cupom> ObterTodos(int empresaId)
        {
            return context.Cupom.Where(w => w.EmpresaID == empresaId && w.Status == 0);
        }

        /// <summary>
        /// Soft-deletes a coupon by changing its Status and records an exclusion audit entry; the
        /// only guard here is the company match, whereas Salvar also consults
        /// AutorizacaoRepository.
        /// </summary>
        public GenericSimpleResult Excluir(Cupom model, Usuario usuario)
        {
            var response = new GenericSimpleResult();

            try
            {
                if (model.EmpresaID != usuario.EmpresaID)
                {
                    response.Message = "Atenção: Você não tem autorização para esta ação";
                    return response;
                }

                // The row is kept and only marked, so ObterTodos and GetCupom stop returning it
                // through their Status filter.
                model.Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;

                AuditoriaRepository repositoryAuditoria = new AuditoriaRepository(context);

                // The audit detail is a JSON-like array built by concatenation, listing Código and
                // Nome with an empty previous value and the coupon's current values.
                Auditoria audit = repositoryAuditoria.CriarAuditoria(
                        (byte)Enumerador.Seguranca.AuditoriaTipo.Exclusao,
                        "Cupom",
                        "Movimentacao/Cupom",
                        "Movimentacao/Cupom",
                        model.ID.ToString(),
                        "[{'campo': 'Código', 'anterior': '', 'atual': '" + model.Codigo + "'},{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]",
                        usuario,
                        null);
                repositoryAuditoria.Salvar(audit, usuario);

                // The status change and the audit entry are persisted together by this one
                // SaveChangesBasic call.
                context.SaveChangesBasic();

                response.Success = true;
            }
            catch (Exception e)
            {
                // Any failure is turned into a message instead of being rethrown, so callers must
                // check Success.
                response.Message = InnerException.Exception(e);
            }

            return response;
        }

        /// <summary>
        /// Validates and saves a coupon: ID 0 means a new coupon, any other ID an edit of the
        /// stored one; validation messages return early with Success false.
        /// </summary>
        public GenericSimpleResult Salvar(Cupom model, Usuario usuario)
        {
            var response = new GenericSimpleResult();

            using (var t = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(model.Nome))
                    {
                        response.Message = "Atenção: Campo Nome Obrigatório";
                        // Returning here, before Commit, leaves the transaction uncommitted when
                        // the using block ends.
                        return response;
                    }

                    if (model.Nome.Length > 80)
                    {
                        response.Message = "Limite do campo Nome é 80 caracteres";
                        return response;
                    }

                    if (string.IsNullOrEmpty(model.Codigo))
                    {
                        response.Message = "Campo Código Obrigatório";
                        return response;
                    }

                    // With a validity period, each bound is built by joining a date string and a
                    // time string with a space and parsing it via Convert.ToDateTime, which
                    // follows the current culture; without one both bounds are cleared.
                    if (model.TemPeriodoValidade)
                    {
                        model.TemPeriodoValidadeInicio = Convert.ToDateTime(model.Inicio + " " + model.InicioHora);
                        model.TemPeriodoValidadeFim = Convert.ToDateTime(model.Fim + " " + model.FimHora);
                    }
                    else
                    {
                        model.TemPeriodoValidadeInicio = null;
                        model.TemPeriodoValidadeFim = null;
                    }

                    AutorizacaoRepository repositoryAutorizacao = new AutorizacaoRepository(context);

                    // Adicionar
                    if (model.ID == 0)
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Cupom/Novo"))
                        {
                            response.Message = "Atenção: Você não tem autorização para esta ação";
                            return response;
                        }

                        // Only the edit branch calls SaveChanges in this method; persisting a new
                        // coupon is left to Novo.
                        Novo(model, usuario);
                    }
                    // Editar
                    else
                    {
                        if (!repositoryAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Cupom/Editar"))
                        {
                            response.Message = "Atenção: Você não tem autorização para esta ação";
                            return response;
                        }

                        // The edit branch loads the tracked entity and changes it in place, rather
                        // than attaching the submitted model.
                        var entity = ObterPorId(model.ID);

                        // Rejects editing a coupon that belongs to another company.
                        if (entity != null && entity.EmpresaID != usuario.EmpresaID)
                        {
                            response.Message = "Atenção: Você não tem autorização para esta ação";
                            return response;
                        }

                        entity.Ativo = model.Ativo;
                        entity.Nome = model.Nome;
                        entity.Codigo = model.Codigo;
                        entity.Tipo = model.Tipo;
                        entity.TipoDesconto = model.TipoDesconto;
                        entity.Desconto = model.Desconto;
                        entity.TemPeriodoValidade = model.TemPeriodoValidade;
                        entity.TemPeriodoValidadeInicio = model.TemPeriodoValidadeInicio ?? null;
                        entity.TemPeriodoValidadeFim = model.TemPeriodoValidadeFim ?? null;
                        entity.TemQuantidadeMaximaUsadoParaValidade = model.TemQuantidadeMaximaUsadoParaValidade;
                        entity.TemQuantidadeMaximaUsadoParaValidadeQuantidade = model.TemQuantidadeMaximaUsadoParaValidadeQuantidade;
                        entity.ValorMinimo = model.ValorMinimo;
                        entity.AplicarNoTotal = model.AplicarNoTotal;
                        entity.Domingo = model.Domingo;
                        entity.SegundaFeira = model.SegundaFeira;
                        entity.TercaFeira = model.TercaFeira;
                        entity.QuartaFeira = model.QuartaFeira;
                        entity.QuintaFeira = model.QuintaFeira;
                        entity.SextaFeira = model.SextaFeira;
                        entity.Sabado = model.Sabado;

                        #region CupomBairro

                        // Excluo os registros que não existen no model
                        for (int i = entity.CupomBairro.Count - 1; i >= 0; i--)
                        {
                            // Walking from the last index down keeps ElementAt(i) pointing at
                            // unvisited items if removing from the set also drops the item from
                            // entity.CupomBairro. Example: stored bairros with IDs 5 and 7,
                            // submitted IDs 7 and 0: ID 5 is removed here.
                            if (!model.CupomBairro.Any(x => x.ID == entity.CupomBairro.ElementAt(i).ID))
                            {
                                context.CupomBairro.Remove(entity.CupomBairro.ElementAt(i));
                            }
                        }

                        // Altero ou add os registros que existen no model
                        foreach (var item in model.CupomBairro)
                        {
                            // A submitted ID of 0 creates a new link; a non-zero ID is looked up
                            // among the stored links, and if none matches the result is null and
                            // the item is skipped. In the example above, link 7 is updated and the
                            // ID 0 item is added.
                            CupomBairro cupomBairro = (item.ID == 0 ? new CupomBairro() : entity.CupomBairro.FirstOrDefault(x => x.ID == item.ID));

                            if (cupomBairro != null)
                            {
                                cupomBairro.CupomID = entity.ID;
                                cupomBairro.BairroID = item.BairroID;

                                // Only new links are added to the collection; existing ones are
                                // already tracked, so setting their fields is enough.
                                if (item.ID == 0) entity.CupomBairro.Add(cupomBairro);
                            }
                        }

                        #endregion

                        #region CupomEstabelecimento

                        // Excluo os registros que não existen no model
                        for (int i = entity.CupomEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            // Same reconciliation as for bairros: stored establishment links whose
                            // ID is not submitted are removed, scanning from the end.
                            if (!model.CupomEstabelecimento.Any(x => x.ID == entity.CupomEstabelecimento.ElementAt(i).ID))
                            {
                                context.CupomEstabelecimento.Remove(entity.CupomEstabelecimento.ElementAt(i));
                            }
                        }

                        // Altero ou add os registros que existen no model
                        foreach (var item in model.CupomEstabelecimento)
                        {
                            // New establishment links start from a fresh object; submitted IDs not
                            // found in the stored collection are ignored.
                            CupomEstabelecimento cupomEstabelecimento = (item.ID == 0 ? new CupomEstabelecimento() : entity.CupomEstabelecimento.FirstOrDefault(x => x.ID == item.ID));

                            if (cupomEstabelecimento != null)
                            {
                                cupomEstabelecimento.CupomID = entity.ID;
                                cupomEstabelecimento.EstabelecimentoID = item.EstabelecimentoID;

                                if (item.ID == 0) entity.CupomEstabelecimento.Add(cupomEstabelecimento);
                            }
                        }

                        #endregion

                        #region CupomPessoa

                        // Excluo os registros que não existen no model
                        for (int i = entity.CupomPessoa.Count - 1; i >= 0; i--)
                        {
                            // Same reconciliation for person links: stored ones missing from the
                            // submitted list are removed.
                            if (!model.CupomPessoa.Any(x => x.ID == entity.CupomPessoa.ElementAt(i).ID))
                            {
                                context.CupomPessoa.Remove(entity.CupomPessoa.ElementAt(i));
                            }
                        }

                        // Altero ou add os registros que existen no model
                        foreach (var item in model.CupomPessoa)
                        {
                            CupomPessoa cupomPessoa = (item.ID == 0 ? new CupomPessoa() : entity.CupomPessoa.FirstOrDefault(x => x.ID == item.ID));

                            if (cupomPessoa != null)
                            {
                                cupomPessoa.CupomID = entity.ID;
                                cupomPessoa.PessoaID = item.PessoaID;

                                if (item.ID == 0) entity.CupomPessoa.Add(cupomPessoa);
                            }
                        }

                        #endregion

                        // One SaveChanges writes the copied fields and every link removal, update
                        // and addition before the commit below.
                        context.SaveChanges(usuario);
                    }

                    t.Commit();

                    response.Success = true;
                }
                catch (Exception e)
                {
                    // Exceptions become the response message, and the transaction is not
                    // committed.
                    response.Message = InnerException.Exception(e);
                }
                finally
                {
                    t.Dispose();
                }
            }


            return response;
        }

        /// <summary>
        /// Computes the discount amount for a coupon code against an order total and freight given
        /// in parametros.
        /// </summary>
        public GenericResult<decimal> GetCupom(CupomParametrosViewModel parametros, Usuario usuario)
        {
            var response = new GenericResult<decimal>();
            try
            {
                // The code match ignores case by upper-casing both sides, and only active coupons
                // with Status 0 from the user's company qualify. If none matches, the method
                // returns without a message and without setting Success.
                var cupom = context.Cupom.AsNoTracking().FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Ativo && f.Status == 0 && f.Codigo.ToUpper() == parametros.Cupom.ToUpper());

                if (cupom != null)
                {
                    GenericSimpleResult validacao = CupomBusiness.ValidaCupom(cupom, parametros);
                    if (!validacao.Success)
                    {
                        response.Message = validacao.Message;
                        return response;
                    }

                    // Validar quantidade máxima de cupons
                    if (cupom.TemQuantidadeMaximaUsadoParaValidade)
                    {
                        // Usage is counted from Movimento rows of the same company whose Cupom
                        // equals the code string as received.
                        var usados = context.Movimento.AsNoTracking().Count(c => c.EmpresaID == usuario.EmpresaID && c.Cupom == parametros.Cupom);

                        // Example: a limit of 10 with 10 recorded uses rejects the coupon; with 9
                        // it passes.
                        if (usados >= cupom.TemQuantidadeMaximaUsadoParaValidadeQuantidade)
                        {
                            response.Message = "Quantidade de cupom já ultrapassou o limite";
                            return response;
                        }
                    }

                    // Success is set before the minimum-value check, so a total below ValorMinimo
                    // yields a successful response without Result being assigned.
                    response.Success = true;

                    if (parametros.Total < cupom.ValorMinimo)
                        return response;

                    // Percentual
                    if (cupom.TipoDesconto == (byte)Enumerador.Movimentacao.CupomTipoDesconto.Percentual)
                    {
                        // Percentage discount on the total: total 200 with Desconto 10 gives 200 *
                        // 10 / 100 = 20. A Desconto of zero or less leaves Result unassigned.
                        if (cupom.Desconto > 0)
                            response.Result = ((parametros.Total) * cupom.Desconto / 100);
                    }
                    // Real
                    else if (cupom.TipoDesconto == (byte)Enumerador.Movimentacao.CupomTipoDesconto.Valor)
                    {
                        // Fixed discount: Desconto is returned as is, whatever the total.
                        response.Result = cupom.Desconto;
                    }
                    // Frete gratis, o valor do cupom vai ser o valor do frete
                    else if (cupom.TipoDesconto == (byte)Enumerador.Movimentacao.CupomTipoDesconto.Frete)
                    {
                        // Free-freight coupons discount exactly the freight passed in parametros.
                        // A TipoDesconto matching none of the three branches leaves Result
                        // unassigned.
                        response.Result = parametros.Frete;
                    }
                }
            }
            catch (Exception e)
            {
                response.Message = InnerException.Exception(e);
            }

            return response;
        }

        /// <summary>
        /// Projects coupons into anonymous objects for JSON output, with GUID as a string; the
        /// validity period dates and the link collections are not included. The projection is
        /// deferred and runs when the result is enumerated.
        /// </summary>
        public object GetJson(List<Cupom> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Codigo,
                i.Nome,
                i.Tipo,
                i.TipoDesconto,
                i.Desconto,
                i.AplicarNoTotal,
                i.Ativo,
                i.ValorMinimo,
                i.TemQuantidadeMaximaUsadoParaValidade,
                i.TemQuantidadeMaximaUsadoParaValidadeQuantidade,

                i.Domingo,
                i.SegundaFeira,
                i.TercaFeira,
                i.QuartaFeira,
                i.QuintaFeira,
                i.SextaFeira,
                i.Sabado

            });
        }
    }
}
