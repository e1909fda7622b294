/*
 * Saves and serializes a company's monthly targets (Meta), each holding a name and one value per
 * month. Salvar works inside a transaction: it checks the create or edit permission, then either
 * creates the record through the base Novo or copies the posted fields onto the stored record
 * after confirming it belongs to the user's company. Unlike the menu repository, failures are
 * thrown as an Exception carrying the message from InnerException.Exception, so callers must catch
 * it.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Movimentacao
{
    public class MetaRepository : GenericRepository<Meta>
    {
        public MetaRepository(EntitiesContext context) : base(context)
        {
        }

        public void Salvar(Meta meta, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    // ID 0 selects creation and any other ID selects an edit, each with its own
                    // permission route.
                    if (meta.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Meta/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");


                        Novo(meta, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Meta/Editar", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var model = ObterPorId(meta.ID);
                        // A target of another company is reported as not found.
                        if (model.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Meta não encontrada");

                        // Nome and all twelve month values are overwritten with the posted ones;
                        // EmpresaID and the remaining fields keep their stored values.
                        model.Nome = meta.Nome;
                        model.Janeiro = meta.Janeiro;
                        model.Fevereiro = meta.Fevereiro;
                        model.Marco = meta.Marco;
                        model.Abril = meta.Abril;
                        model.Maio = meta.Maio;
                        model.Junho = meta.Junho;
                        model.Julho = meta.Julho;
                        model.Agosto = meta.Agosto;
                        model.Setembro = meta.Setembro;
                        model.Outubro = meta.Outubro;
                        model.Novembro = meta.Novembro;
                        model.Dezembro = meta.Dezembro;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception er)
                {
                    // Permission and ownership errors thrown above also land here and are wrapped
                    // a second time before leaving.
                    throw new Exception(InnerException.Exception(er));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike the menu JSON, GUID is passed as it is, and the projection also exposes the
        /// formatted inclusion and edit values.
        /// </summary>
        public object GetJson(List<Meta> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.EmpresaID,
                i.Nome,
                i.Janeiro,
                i.Fevereiro,
                i.Marco,
                i.Abril,
                i.Maio,
                i.Junho,
                i.Julho,
                i.Agosto,
                i.Setembro,
                i.Outubro,
                i.Novembro,
                i.Dezembro
            });
        }
    }
}
