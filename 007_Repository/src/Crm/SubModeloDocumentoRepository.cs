/*
 * Validates and saves CRM sub-document templates, and looks up a document template by GUID within
 * a company. Salvar first normalizes and checks the incoming filter and type fields, then
 * authorizes either an insert or an edit. An insert stamps the user's company and goes through the
 * base Novo. An edit copies fields onto the tracked entity and reconciles its grouping and display
 * child rows. All of these steps share one transaction, and any failure is rethrown as a plain
 * Exception whose message InnerException.Exception builds.
 */
using Infra.Resource;
using Models;
using Models.Crm;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Crm
{
    public class SubModeloDocumentoRepository : GenericRepository<SubModeloDocumento>
    {
        public SubModeloDocumentoRepository(EntitiesContext context) : base(context)
        {
        }

        public ModeloDocumento ObterPorGuid(string guid, int empresaId)
        {
            // Returns null when no template matches. The match compares the GUID's string form
            // with the argument and requires the same EmpresaID, so a template belonging to
            // another company is never returned.
            return context.ModeloDocumento.FirstOrDefault(x => x.GUID.ToString() == guid && x.EmpresaID== empresaId);
        }


        public void Salvar(SubModeloDocumento modelo, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
                try
                {
                    // Validation runs before the permission check and inside the transaction, so a
                    // broken rule throws into the catch below and is rewrapped like any other
                    // failure.
                    if (modelo.FiltroFiltrarDataHoraAtendimento)
                    {
                        // A date counts as missing when it is null or DateTime.MinValue, the value
                        // an unset DateTime holds by default.
                        if (!modelo.FiltroDataHoraAtendimentoInicio.HasValue || modelo.FiltroDataHoraAtendimentoInicio == DateTime.MinValue)
                            throw new Exception("Campo Inicio Atendimento Obrigatório");

                        if (!modelo.FiltroDataHoraAtendimentoFim.HasValue || modelo.FiltroDataHoraAtendimentoFim == DateTime.MinValue)
                            throw new Exception("Campo Fim Atendimento Obrigatório");

                    }
                    else
                    {
                        // When this filter is off, both bounds are forced to null, so dates the
                        // caller still sent are not stored.
                        modelo.FiltroDataHoraAtendimentoInicio = null;
                        modelo.FiltroDataHoraAtendimentoFim = null;
                    }

                    if (modelo.FiltroFiltrarConclusao)
                    {
                        if(!modelo.FiltroConclusaoInicio.HasValue || modelo.FiltroConclusaoInicio.Value == DateTime.MinValue)
                            throw new Exception("Campo Inicio Conclusão Obrigatório");

                        if (!modelo.FiltroConclusaoFim.HasValue || modelo.FiltroConclusaoFim == DateTime.MinValue)
                            throw new Exception("Campo Fim Conclusão Obrigatório");
                    }
                    else
                    {
                        // The conclusion range follows the same rule: when it is switched off,
                        // both dates become null.
                        modelo.FiltroConclusaoInicio = null;
                        modelo.FiltroConclusaoFim = null;
                    }

                    // A form template must carry content; other types skip this check.
                    if (modelo.Tipo == (byte)Enumerador.CRM.SubModeloDocumentoTipo.Formulario && string.IsNullOrEmpty(modelo.Conteudo))
                        throw new Exception("Campo Conteúdo do Formulário Obrigatório");

                    if (modelo.Tipo == (byte)Enumerador.CRM.SubModeloDocumentoTipo.Resultado)
                    {
                        // For result templates, Por selects the rule. When Por is 0, at least one
                        // display column is required and each one needs a non-empty Nome; any
                        // other value requires Conteudo instead. Example: Por 0 with columns named
                        // "Total" and "" fails on the second column.
                        if(modelo.Por == 0)
                        {
                            if (!modelo.SubModeloDocumentoExibicao.Any())
                                throw new Exception("Adicione algum campo para exibição");

                            foreach(var itemExibir in modelo.SubModeloDocumentoExibicao)
                            {
                                if(string.IsNullOrEmpty(itemExibir.Nome))
                                    throw new Exception("Digite o nome do campo a ser exibido na tabela");
                            }
                        }
                        else
                        {
                            if(string.IsNullOrEmpty(modelo.Conteudo))
                                throw new Exception("Campo Nome Exibir Obrigatório");
                        }
                    }

                    var repAutorizacao = new AutorizacaoRepository(context);

                    if (modelo.ID == 0)
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/SubModeloDocumento/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // A new template always takes the saving user's company, whatever
                        // EmpresaID the caller sent.
                        modelo.EmpresaID = usuario.EmpresaID;
                        Novo(modelo, usuario);
                    }
                    else
                    {
                        if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/CRM/SubModeloDocumento/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        var entity = this.ObterPorId(modelo.ID);
                        entity.Nome = modelo.Nome;

                        entity.FiltroFluxoTrabalho = modelo.FiltroFluxoTrabalho;
                        entity.FiltroProcesso = modelo.FiltroProcesso;
                        entity.FiltroParticipante = modelo.FiltroParticipante;
                        entity.FiltroFiltrarDataHoraAtendimento = modelo.FiltroFiltrarDataHoraAtendimento;
                        entity.FiltroDataHoraAtendimentoInicio = modelo.FiltroDataHoraAtendimentoInicio == null ? null : modelo.FiltroDataHoraAtendimentoInicio;
                        entity.FiltroDataHoraAtendimentoFim = modelo.FiltroDataHoraAtendimentoFim == null ? null : modelo.FiltroDataHoraAtendimentoFim;
                        entity.FiltroFiltrarConclusao = modelo.FiltroFiltrarConclusao;
                        entity.FiltroConclusaoInicio = modelo.FiltroConclusaoInicio == null ? null : modelo.FiltroConclusaoInicio;
                        entity.FiltroConclusaoFim = modelo.FiltroConclusaoFim == null ? null : modelo.FiltroConclusaoFim;
                        entity.FiltroPrioridade = modelo.FiltroPrioridade;
                        entity.FiltroQuestionario = modelo.FiltroQuestionario;
                        entity.FiltroCheckList = modelo.FiltroCheckList;

                        entity.Tipo = modelo.Tipo;
                        entity.Por = modelo.Por;
                        entity.Modelo = modelo.Modelo;
                        // Null and 0 both clear the grouping link: an AgruparID of 12 is stored as
                        // 12, while 0 is stored as null.
                        if (modelo.AgruparID != null && modelo.AgruparID != 0)
                        {
                            entity.AgruparID = modelo.AgruparID.Value;
                        }
                        else
                        {
                            entity.AgruparID = null;
                        }
                        entity.ResultadoCampo = modelo.ResultadoCampo;
                        entity.ResultadoQuantidade = modelo.ResultadoQuantidade;
                        entity.ResultadoPercentual = modelo.ResultadoPercentual;
                        entity.SomenteConcluidos = modelo.SomenteConcluidos;
                        entity.ExibicaoExibirTotais = modelo.ExibicaoExibirTotais;
                        entity.Conteudo = modelo.Conteudo;


                        // Grouping rows missing from the incoming list are deleted, walking
                        // backwards so that a removal does not shift indexes still to be visited.
                        for (var i = entity.SubModeloDocumentoAgrupamento.Count - 1; i >= 0; i--)
                            if (!modelo.SubModeloDocumentoAgrupamento.Any(x => x.ID == entity.SubModeloDocumentoAgrupamento.ElementAt(i).ID))
                                context.SubModeloDocumentoAgrupamento.Remove(entity.SubModeloDocumentoAgrupamento.ElementAt(i));

                        foreach (var item in modelo.SubModeloDocumentoAgrupamento)
                        {
                            // New entries with ID 0 are appended, stored ones are updated in
                            // place, and a nonzero ID with no stored match is skipped.
                            // SubModeloDocumentoID is always set to the edited entity rather than
                            // taken from the item.
                            var registro = item.ID == 0 ? new SubModeloDocumentoAgrupamento() : entity.SubModeloDocumentoAgrupamento.FirstOrDefault(x => x.ID == item.ID);
                            if (registro != null)
                            {
                                registro.SubModeloDocumentoID = entity.ID;
                                registro.Campo = item.Campo;
                                registro.Ordem = item.Ordem;

                                if (item.ID == 0)
                                    entity.SubModeloDocumentoAgrupamento.Add(registro);
                            }
                        }

                        // Display columns are reconciled the same way: absent ones are deleted,
                        // then the rest are updated or appended.
                        for (var i = entity.SubModeloDocumentoExibicao.Count - 1; i >= 0; i--)
                            if (!modelo.SubModeloDocumentoExibicao.Any(x => x.ID == entity.SubModeloDocumentoExibicao.ElementAt(i).ID))
                                context.SubModeloDocumentoExibicao.Remove(entity.SubModeloDocumentoExibicao.ElementAt(i));

                        foreach (var item in modelo.SubModeloDocumentoExibicao)
                        {
                            var registro = item.ID == 0 ? new SubModeloDocumentoExibicao() : entity.SubModeloDocumentoExibicao.FirstOrDefault(x => x.ID == item.ID);
                            if (registro != null)
                            {
                                registro.SubModeloDocumentoID = entity.ID;
                                registro.Campo = item.Campo;
                                registro.Nome = item.Nome;
                                if (item.ID == 0)
                                    entity.SubModeloDocumentoExibicao.Add(registro);
                            }
                        }

                        // A single save writes the field changes and both child reconciliations
                        // before the commit.
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Disposal rolls back the uncommitted work. The new Exception carries only the
                    // built message, so callers do not see the original exception type or stack.
                    transaction.Dispose();
                    throw new Exception(InnerException.Exception(ex, false));
                }
        }
    }
}
