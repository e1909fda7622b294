/*
 * Stores, validates, copies and deletes dashboard items for the user's company. At read time it
 * turns an item's configuration into SQL and a response object. Salvar checks the rules for the
 * item's Tipo. It then either inserts the item with default sizes, or copies its values onto the
 * tracked entity and reconciles each child collection by ID: stored rows missing from the request
 * are removed, matching rows are updated and rows with ID 0 are added. GetObjeto fills the SQL_*
 * placeholder tokens in the item's stored DashboardResultado SQL with WHERE, SELECT and JOIN
 * fragments, strips leftover tokens with LimpaConstantesSQL and runs the text through the context.
 * For row-returning types it emits a runtime class whose properties mirror the selected columns,
 * so SqlQuery can materialise rows that GetFormatacao and GetAlerta turn into display values.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.CSharp;
using Models;
using Models.Bi;
using Models.Seguranca;
using ServicoViewModel;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using ViewModels;
using ViewModels.Bi;


namespace Repository.Bi
{
    public class DashboardTabItemRepository : GenericRepository<DashboardTabItem>
    {
        /// <summary>
        /// Placeholder tokens written inside the SQL text stored on a DashboardResultado. Each
        /// constant's value equals its own name, so the stored SQL contains exactly these words.
        /// GetObjeto replaces the tokens it needs with generated SQL, and LimpaConstantesSQL
        /// removes any that remain before the text is executed.
        /// </summary>
        private const string SQL_SELECT = "SQL_SELECT";
        /// <summary>
        /// The three alias variants are filled only for results of the Comparativo type, from
        /// campoBackupComAlias ("column AS alias"), campoBackupSemAlias (raw column) and
        /// campoBackupSomenteAlias (alias only). These tokens start with the text of SQL_SELECT,
        /// which matters for the order of replacements in LimpaConstantesSQL.
        /// </summary>
        private const string SQL_SELECT_COM_ALIAS = "SQL_SELECT_COM_ALIAS";
        private const string SQL_SELECT_SEM_ALIAS = "SQL_SELECT_SEM_ALIAS";
        private const string SQL_SELECT_SOMENTE_ALIAS = "SQL_SELECT_SOMENTE_ALIAS";
        /// <summary>
        /// Replaced by the JOIN clauses that GetJoins selects from the columns referenced by
        /// fields, models and filters.
        /// </summary>
        private const string SQL_JOIN = "SQL_JOIN";
        /// <summary>
        /// SQL_WHERE_BEGIN and SQL_WHERE_END enclose the stored SQL's own WHERE region. GetWhere
        /// reads the text between them, and SQL_WHERE_END is where extra filter conditions are
        /// inserted with a leading AND.
        /// </summary>
        private const string SQL_WHERE_BEGIN = "SQL_WHERE_BEGIN";
        private const string SQL_WHERE_END = "SQL_WHERE_END";
        /// <summary>
        /// Receives " AND " plus the filter conditions when the stored SQL marks a place for them
        /// outside a WHERE region. The Comparativo path and the SelectPersonalizado path without a
        /// WHERE region both use it.
        /// </summary>
        private const string SQL_WHERE_AND = "SQL_WHERE_AND";
        /// <summary>
        /// Receive the date conditions of the first and second filters when the result has Tipo 1,
        /// typically placed inside two separate subqueries of a Comparativo SQL.
        /// </summary>
        private const string SQL_WHERE_FILTRO1 = "SQL_WHERE_FILTRO1";
        private const string SQL_WHERE_FILTRO2 = "SQL_WHERE_FILTRO2";


        /// <summary>
        /// Hands the shared EntitiesContext to the base repository. The nested repositories created
        /// in Salvar receive this same context, so their lookups and the changes made here belong
        /// to one unit of work.
        /// </summary>
        public DashboardTabItemRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Deletes one item of the user's company. Calculations attached to its fields and to its
        /// models are removed explicitly first. The item is removed last, and all removals are
        /// committed by one SaveChanges.
        /// </summary>
        public void ExcluirObjeto(long id, Usuario usuario)
        {
            try
            {
                // The navigation path ties the lookup to the user's EmpresaID, so an ID belonging
                // to another company yields null and ends in the not-found exception below.
                DashboardTabItem entity = context.DashboardTabItem.FirstOrDefault(x => x.DashboardTab.Dashboard.MenuBi.EmpresaID == usuario.EmpresaID && x.ID == id);
                if (entity == null)
                {
                    throw new Exception("Resultado não encontrado");
                }

                //excluir o calculo
                foreach(DashboardTabItemCampo campo in entity.DashboardTabItemCampo.ToList())
                {
                    // ToList takes a snapshot of each navigation collection before iterating.
                    // Remove changes the tracked collections, and enumerating them directly while
                    // removing would throw.
                    foreach (DashboardTabItemCalculo calculo in campo.DashboardTabItemCalculo.ToList())
                    {
                        context.DashboardTabItemCalculo.Remove(calculo);
                    }
                }

                // Calculations can also hang off models, so the same removal is repeated for every
                // DashboardTabItemModelo of the item.
                foreach (DashboardTabItemModelo modelo in entity.DashboardTabItemModelo.ToList())
                {
                    foreach (DashboardTabItemCalculo calculo in modelo.DashboardTabItemCalculo.ToList())
                    {
                        context.DashboardTabItemCalculo.Remove(calculo);
                    }
                }

                context.DashboardTabItem.Remove(entity);
                // Only one SaveChanges call is made, after all removals are queued on the context.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found case, is rethrown as a new Exception
                // whose message is built by Infra.Resource.InnerException.Exception from the
                // caught one. Callers therefore receive a plain Exception and not the original
                // exception type.
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Validates the incoming item by Tipo, fills defaults, and then inserts it when ID is 0 or
        /// updates the stored entity otherwise. The first rule that fails throws, so no save in
        /// this method is reached for an invalid item. All exceptions leave through the catch at
        /// the end as a plain Exception with a built message.
        /// </summary>
        public void Salvar(DashboardTabItem tab, Usuario usuario)
        {
            try
            {
                // Only Tipo 0 keeps a DashboardGraficoID; every other type has it cleared before
                // the rules below are checked.
                if (tab.Tipo != 0)
                {
                    tab.DashboardGraficoID = null;
                }

                // An empty or null title is replaced by "#", so Titulo is never saved empty.
                if (string.IsNullOrEmpty(tab.Titulo))
                {
                    tab.Titulo = "#";
                }
                

                // Tipo 7 and Tipo 8 never keep a DashboardResultadoID. For Tipo 7 a link URL is
                // demanded only when TextoHiperLink is true, and a null TextoHiperLink counts as
                // false.
                if (tab.Tipo == 7)
                {
                    tab.DashboardResultadoID = null;

                    if (tab.TextoHiperLink != null && tab.TextoHiperLink.Value)
                    {
                        if (string.IsNullOrEmpty(tab.TextoHiperLinkUrl))
                        {
                            throw new Exception("Campo Link Obrigatório");
                        }
                    }
                }
                else
                {
                    if(tab.Tipo == 8)
                    {
                        tab.DashboardResultadoID = null;
                    }
                    else
                    {
                        // All types except 7 and 8 need a result. Only the value 0 is rejected
                        // here; a null DashboardResultadoID does not equal 0 and passes this
                        // check.
                        if (tab.DashboardResultadoID == 0)
                        {
                            throw new Exception("Campo Resultado Obrigatório");
                        }
                    }
                }

                // Tipo 0 needs a graphic plus a model of Tipo 0 and one of Tipo 1, each pointing
                // at a DashboardResultadoCampoID other than null or 0, and neither may have
                // Agrupamento 100.
                if (tab.Tipo == 0)
                {
                    if (tab.DashboardGraficoID == null)
                    {
                        throw new Exception("Modelo Obrigatório");
                    }

                    // FirstOrDefault checks only the first model with Tipo 0; further models of
                    // the same Tipo are not validated here.
                    DashboardTabItemModelo modeloValor = tab.DashboardTabItemModelo.FirstOrDefault(x => x.Tipo == 0);
                    if (modeloValor == null || modeloValor.DashboardResultadoCampoID == null || modeloValor.DashboardResultadoCampoID == 0)
                    {
                        throw new Exception("Campo Valor Obrigatório");
                    }

                    if (modeloValor.Agrupamento == 100)
                    {
                        throw new Exception("Campo Agregar Obrigatório");
                    }

                    DashboardTabItemModelo modeloArgumento = tab.DashboardTabItemModelo.FirstOrDefault(x => x.Tipo == 1);
                    if (modeloArgumento == null || modeloArgumento.DashboardResultadoCampoID == null || modeloArgumento.DashboardResultadoCampoID == 0)
                    {
                        throw new Exception("Campo Argumento Obrigatório");
                    }

                    if (modeloArgumento.Agrupamento == 100)
                    {
                        throw new Exception("Campo Agregar Obrigatório");
                    }

                    // A model of Tipo 2 with a column is also required when DashboardGraficoTipo
                    // is 0 or 6 and DashboardGraficoID is one of 1, 2, 3, 603 or 605. For example,
                    // graphic 603 under DashboardGraficoTipo 6 fails without it, while graphic 4
                    // does not need it.
                    if (tab.DashboardGraficoTipo == 0 || tab.DashboardGraficoTipo == 6)
                    {
                        if(tab.DashboardGraficoID == 1 || tab.DashboardGraficoID == 2 
                            || tab.DashboardGraficoID == 3 || tab.DashboardGraficoID == 603 
                            || tab.DashboardGraficoID == 605)
                        {
                            DashboardTabItemModelo modeloCategoria = tab.DashboardTabItemModelo.FirstOrDefault(x => x.Tipo == 2);
                            if (modeloCategoria == null || modeloCategoria.DashboardResultadoCampoID == null || modeloCategoria.DashboardResultadoCampoID == 0)
                            {
                                throw new Exception("Campo Categoria Obrigatório");
                            }

                            if (modeloCategoria.Agrupamento == 100)
                            {
                                throw new Exception("Campo Agregar Obrigatório");
                            }
                        }
                    }
                }
                else if (tab.Tipo == 2 || tab.Tipo == 5)
                {
                    // Tipo 2 and Tipo 5 build their SELECT list from fields, so an empty
                    // DashboardTabItemCampo collection is rejected with the message below.
                    if (!tab.DashboardTabItemCampo.Any())
                    {
                        throw new Exception("Selecione os campos que vão compor a consulta");
                    }
                }

                //cor padrão dos títulos do widget
                foreach(DashboardTabItemWidget widget in tab.DashboardTabItemWidget)
                {
                    // Blank widget title colours become "white" for both insert and update. These
                    // are the same objects that the update loop reads later, so that loop receives
                    // "white" rather than an empty colour.
                    if (string.IsNullOrEmpty(widget.Titulo1Cor))
                    {
                        widget.Titulo1Cor = "white";
                    }

                    if (string.IsNullOrEmpty(widget.Titulo2Cor))
                    {
                        widget.Titulo2Cor = "white";
                    }

                    if (string.IsNullOrEmpty(widget.Titulo3Cor))
                    {
                        widget.Titulo3Cor = "white";
                    }
                }
                

                // ID 0 means a new item. It gets a fixed starting position (Left 20, Top 173) and,
                // when Sequencia was not given, the next number in its panel.
                if (tab.ID == 0)
                {
                    tab.Left = 20;
                    tab.Top = 173;

                    if (tab.Sequencia == 0)
                    {
                        // The panel is loaded through the same context, and its company is checked
                        // before its items are counted, so a foreign panel ID ends in "Panel não
                        // encontrado".
                        DashboardTabRepository dashboardTabRepository = new DashboardTabRepository(context);
                        DashboardTab dashboardTab = dashboardTabRepository.ObterPorId(tab.DashboardTabID);
                        if (dashboardTab == null || dashboardTab.Dashboard.MenuBi.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Panel não encontrado");
                        }

                        // Sequencia is the panel's item count plus one; a panel holding 4 items
                        // gives 5. Convert.ToByte throws OverflowException once the count reaches
                        // 255, and the outer catch rewraps that exception.
                        tab.Sequencia = Convert.ToByte(dashboardTab.DashboardTabItem.Count + 1);
                    }

                    // Default and minimum sizes depend on Tipo, and Tipo 3 also switches
                    // MostrarPercentual on. A Tipo not handled below, such as 6, keeps whatever
                    // sizes the caller sent.
                    if(tab.Tipo == 0)
                    {
                        tab.Altura = 354;
                        tab.Largura = 533;
                        tab.AlturaMinimo = 300;
                        tab.LarguraMinimo = 250;
                    }
                    else if(tab.Tipo == 3)
                    {
                        tab.Altura = 300;
                        tab.Largura = 180;
                        tab.AlturaMinimo = 300;
                        tab.LarguraMinimo = 180;
                        tab.MostrarPercentual = true;
                    }
                    else if (tab.Tipo == 2)
                    {
                        tab.Altura = 350;
                        tab.Largura = 600;
                        tab.AlturaMinimo = 350;
                        tab.LarguraMinimo = 600;
                    }
                    else if (tab.Tipo == 5)
                    {
                        tab.Altura = 450;
                        tab.Largura = 800;
                        tab.AlturaMinimo = 450;
                        tab.LarguraMinimo = 800;
                    }
                    else if (tab.Tipo == 4)
                    {
                        // For Tipo 4 the size follows MostrarPercentual: 150 high by 280 wide with
                        // it, 115 by 240 without, with minimums 130 and 250 in the second case.
                        // The text size is set to 14 in both cases.
                        if (tab.MostrarPercentual)
                        {
                            tab.Altura = 150;
                            tab.Largura = 280;
                            tab.AlturaMinimo = 150;
                            tab.LarguraMinimo = 280;
                        }
                        else
                        {
                            tab.Altura = 115;
                            tab.Largura = 240;
                            tab.AlturaMinimo = 130;
                            tab.LarguraMinimo = 250;
                        }


                        tab.TextoTamanho = 14;
                    }
                    else if (tab.Tipo == 1)
                    {
                        // Tipo 1 height grows with Linhas: 1 to 4 give 130, 200, 300 and 400 at a
                        // constant width of 250. A Linhas value outside 1..4 leaves the sizes as
                        // the caller sent them.
                        if(tab.Linhas == 1)
                        {
                            tab.Altura = 130;
                            tab.Largura = 250;
                            tab.AlturaMinimo = 130;
                            tab.LarguraMinimo = 250;
                        }
                        else if(tab.Linhas == 2)
                        {
                            tab.Altura = 200;
                            tab.Largura = 250;
                            tab.AlturaMinimo = 200;
                            tab.LarguraMinimo = 250;
                        }
                        else if(tab.Linhas == 3)
                        {
                            tab.Altura = 300;
                            tab.Largura = 250;
                            tab.AlturaMinimo = 300;
                            tab.LarguraMinimo = 250;
                        }
                        else if (tab.Linhas == 4)
                        {
                            tab.Altura = 400;
                            tab.Largura = 250;
                            tab.AlturaMinimo = 400;
                            tab.LarguraMinimo = 250;
                        }
                    }
                    else if(tab.Tipo == 7)
                    {
                        tab.Altura = 150;
                        tab.Largura = 280;
                        tab.AlturaMinimo = 150;
                        tab.LarguraMinimo = 280;
                    }
                    else if (tab.Tipo == 8)
                    {
                        tab.Altura = 150;
                        tab.Largura = 280;
                        tab.AlturaMinimo = 150;
                        tab.LarguraMinimo = 280;
                    }

                    // The prepared item and the user are handed to Novo from the base repository,
                    // which performs the insert.
                    Novo(tab, usuario);
                }
                else
                {
                    //buscar o regristro no banco e atualizar
                    DashboardTabItem entity = context.DashboardTabItem.FirstOrDefault(x => x.DashboardTab.Dashboard.MenuBi.EmpresaID == usuario.EmpresaID && x.ID == tab.ID);
                    // Existing items are reloaded through the company filter, so the update writes
                    // onto the tracked entity rather than onto the incoming detached object.
                    if (entity == null)
                    {
                        throw new Exception("Resultado não encontrado");
                    }
                    // Scalar values are copied one by one. Left, Top, ColunasLargura,
                    // PivotAgregacao, AlturaMinimo and LarguraMinimo are not copied, so a
                    // configuration save keeps the stored layout. The exception is Tipo 1, whose
                    // minimums are recomputed below.
                    entity.Tipo = tab.Tipo;
                    entity.Modelo = tab.Modelo;
                    entity.Sequencia = tab.Sequencia;
                    entity.Titulo = tab.Titulo;
                    entity.DashboardGraficoTipo = tab.DashboardGraficoTipo;

                    // The "?? null" leaves the value unchanged, so a null DashboardGraficoID or
                    // DashboardResultadoID from the request is stored as null.
                    entity.DashboardGraficoID = tab.DashboardGraficoID ?? null;
                    entity.DashboardResultadoID = tab.DashboardResultadoID ?? null;

                    entity.Largura = tab.Largura;
                    entity.Altura = tab.Altura;
                    entity.ColocarSequencia = tab.ColocarSequencia;
                    entity.CampoOrdenacao = tab.CampoOrdenacao;
                    entity.OrdernacaoDecrescente = tab.OrdernacaoDecrescente;
                    entity.LimitarRegistros = tab.LimitarRegistros;
                    entity.LimitarRegistrosQuantidade = tab.LimitarRegistrosQuantidade;
                    entity.Linhas = tab.Linhas;
                    entity.Colunas = tab.Colunas;
                    entity.MostrarPercentual = tab.MostrarPercentual;
                    entity.Cor = tab.Cor;
                    entity.Paisagem = tab.Paisagem;
                    entity.TextoAlinhamento = tab.TextoAlinhamento;
                    entity.TextoFonte = tab.TextoFonte;
                    entity.TextoHiperLink = tab.TextoHiperLink;
                    entity.TextoHiperLinkUrl = tab.TextoHiperLinkUrl;
                    entity.TextoItalico = tab.TextoItalico;
                    entity.TextoNegrito = tab.TextoNegrito;
                    entity.TextoTamanho = tab.TextoTamanho;
                    entity.TextoUnderline = tab.TextoUnderline;
                    entity.Imagem = tab.Imagem;

                    // On update only Tipo 1 recomputes its minimum size, using the same Linhas
                    // table as the insert branch. Altura and Largura were already taken from the
                    // request above.
                    if (tab.Tipo == 1)
                    {
                        if (tab.Linhas == 1)
                        {
                            entity.AlturaMinimo = 130;
                            entity.LarguraMinimo = 250;
                        }
                        else if (tab.Linhas == 2)
                        {
                            entity.AlturaMinimo = 200;
                            entity.LarguraMinimo = 250;
                        }
                        else if (tab.Linhas == 3)
                        {
                            entity.AlturaMinimo = 300;
                            entity.LarguraMinimo = 250;
                        }
                        else if (tab.Linhas == 4)
                        {
                            entity.AlturaMinimo = 400;
                            entity.LarguraMinimo = 250;
                        }
                    }

                    //excluir filtro removido
                    for (int i = entity.DashboardTabItemFiltro.Count - 1; i >= 0; i--)
                    {
                        // Each child collection is reconciled in two passes. First, stored rows
                        // whose ID no longer appears in the request are removed through the
                        // context. Then request rows update their stored match or are added when
                        // their ID is 0. The loop runs backwards so that removals from the
                        // collection do not shift indexes that are still to be visited.
                        if (tab.DashboardTabItemFiltro.All(x => x.ID != entity.DashboardTabItemFiltro.ElementAt(i).ID))
                        {
                            context.DashboardTabItemFiltro.Remove(entity.DashboardTabItemFiltro.ElementAt(i));
                        }
                    }

                    //filtros
                    DashboardResultadoFiltroRepository dashboardResultadoFiltroRepository = new DashboardResultadoFiltroRepository(context);
                    // A request filter with ID 0 becomes a new object. A non-zero ID is looked up
                    // among the stored filters, and when nothing matches it is skipped by the
                    // continue below instead of raising an error.
                    foreach (DashboardTabItemFiltro item in tab.DashboardTabItemFiltro)
                    {
                        DashboardTabItemFiltro campo = (item.ID == 0) ? new DashboardTabItemFiltro() : entity.DashboardTabItemFiltro.FirstOrDefault(x => x.ID == item.ID);
                        if (campo == null)
                        {
                            continue;

                        }

                        // The parent ID is set explicitly; new filters are also linked through the
                        // Add to entity's collection further down.
                        campo.DashboardTabItemID = entity.ID;
                        campo.DashboardResultadoFiltroID = item.DashboardResultadoFiltroID;
                        // The filter's definition decides which values are required, so a
                        // definition ID that does not exist stops the whole save with "Filtro não
                        // encontrado".
                        DashboardResultadoFiltro filtroResultado = dashboardResultadoFiltroRepository.ObterPorId(item.DashboardResultadoFiltroID);
                        if (filtroResultado == null)
                        {
                            throw new Exception("Filtro não encontrado");
                        }

                        // For Tipo 5 definitions, only PeriodoEscolhido 0 keeps explicit start and
                        // end dates, and both are then mandatory. Any other choice clears them,
                        // because GetObjeto works out the period from PeriodoTipo when the item is
                        // read.
                        if (filtroResultado.Tipo == 5)
                        {
                            campo.PeriodoEscolhido = item.PeriodoEscolhido;
                            campo.PeriodoTipo = item.PeriodoTipo;
                            if (item.PeriodoEscolhido == 0)
                            {
                                if (!item.PeriodoInicio.HasValue)
                                {
                                    throw new Exception("Campo Inicio Obrigatório no filtro : " + filtroResultado.NomeExibir);
                                }

                                if (!item.PeriodoFim.HasValue)
                                {
                                    throw new Exception("Campo Fim Obrigatório no filtro : " + filtroResultado.NomeExibir);
                                }


                                campo.PeriodoInicio = (item.PeriodoInicio == null) ? null : (item.PeriodoInicio);
                                campo.PeriodoFim = (item.PeriodoFim == null) ? null : (item.PeriodoFim);
                            }
                            else
                            {
                                campo.PeriodoInicio = null;
                                campo.PeriodoFim = null;
                            }

                        }
                        else if (filtroResultado.Tipo == 9)
                        {
                            campo.Logico = item.Logico;
                        }
                        else if (filtroResultado.Tipo == 3)
                        {
                            if (!item.PeriodoInicio.HasValue)
                            {
                                throw new Exception("Campo Obrigatório no filtro : " + filtroResultado.NomeExibir);
                            }

                            campo.PeriodoInicio = (item.PeriodoInicio == null) ? null : (item.PeriodoInicio);
                        }
                        else if (filtroResultado.Tipo == 6)
                        {
                            if (string.IsNullOrEmpty(item.DropDown))
                            {
                                throw new Exception("Campo DropDown Obrigatório no filtro : " + filtroResultado.NomeExibir);
                            }

                            campo.DropDown = item.DropDown;
                        }
                        else if (filtroResultado.Tipo == 4)
                        {
                            if (string.IsNullOrEmpty(item.Texto))
                            {
                                throw new Exception("Campo Texto Obrigatório no filtro : " + filtroResultado.NomeExibir);
                            }
                        }

                        // These values are copied for every filter type, so Texto, Moeda, Numero
                        // and Mes are overwritten even when the definition does not use them.
                        campo.Texto = item.Texto;
                        campo.Moeda = item.Moeda;
                        campo.Numero = item.Numero;
                        campo.Mes = item.Mes;
                        campo.Sequencia = item.Sequencia;
                        campo.TipoFiltro = item.TipoFiltro;
                        campo.TipoCondicao = item.TipoCondicao;

                        // Only new filters are added to the collection; stored ones are already
                        // tracked, and SaveChanges picks up their edits.
                        if (item.ID == 0)
                        {
                            entity.DashboardTabItemFiltro.Add(campo);
                        }
                    }

                    //campos
                    //excluir campo removido
                    for (int i = entity.DashboardTabItemCampo.Count - 1; i >= 0; i--)
                    {
                        // The same backward removal pass, applied to fields: stored fields missing
                        // from the request are removed through the context.
                        if (tab.DashboardTabItemCampo.All(x => x.ID != entity.DashboardTabItemCampo.ElementAt(i).ID))
                        {
                            context.DashboardTabItemCampo.Remove(entity.DashboardTabItemCampo.ElementAt(i));
                        }
                    }

                    //campos
                    foreach (DashboardTabItemCampo item in tab.DashboardTabItemCampo)
                    {
                        // Fields are matched by ID in the same way as filters. A non-zero ID with
                        // no stored match is skipped by the null check instead of throwing.
                        var campo = (item.ID == 0) ? new DashboardTabItemCampo() : entity.DashboardTabItemCampo.FirstOrDefault(x => x.ID == item.ID);
                        if (campo != null)
                        {
                            campo.DashboardTabItemID = entity.ID;
                            campo.DashboardResultadoCampoID = item.DashboardResultadoCampoID;
                            campo.NomeExibir = item.NomeExibir;
                            campo.Sequencia = item.Sequencia;
                            campo.NaoMostrarResumo = item.NaoMostrarResumo;
                            campo.Agrupamento = item.Agrupamento;
                            campo.Formato = item.Formato;
                            campo.Agrupar = item.Agrupar;
                            campo.AgruparTipo = item.AgruparTipo;

                            //excluir alerta removido
                            for (int i = campo.DashboardTabItemCampoAlerta.Count - 1; i >= 0; i--)
                            {
                                // Alerts are reconciled inside each field with the same remove,
                                // update and add steps, keyed on the alert ID and limited to that
                                // field's own stored alerts.
                                if (item.DashboardTabItemCampoAlerta.All(x => x.ID != campo.DashboardTabItemCampoAlerta.ElementAt(i).ID))
                                {
                                    context.DashboardTabItemCampoAlerta.Remove(campo.DashboardTabItemCampoAlerta.ElementAt(i));
                                }
                            }

                            //campos alerta
                            foreach (DashboardTabItemCampoAlerta itemAlerta in item.DashboardTabItemCampoAlerta)
                            {
                                DashboardTabItemCampoAlerta campoAlerta = (itemAlerta.ID == 0) ? new DashboardTabItemCampoAlerta() : campo.DashboardTabItemCampoAlerta.FirstOrDefault(x => x.ID == itemAlerta.ID);
                                if (campoAlerta != null)
                                {
                                    // For a new field, campo.ID is still 0 at this point. The link
                                    // for its alerts then comes from adding them to campo's
                                    // collection, which is added to the item at the end of the
                                    // field loop.
                                    campoAlerta.DashboardTabItemCampoID = campo.ID;
                                    campoAlerta.DashboardResultadoCampoID = itemAlerta.DashboardResultadoCampoID;
                                    campoAlerta.Tipo = itemAlerta.Tipo;
                                    campoAlerta.RegraInicio = itemAlerta.RegraInicio;
                                    campoAlerta.ValorInicio = itemAlerta.ValorInicio;
                                    campoAlerta.RegraFim = itemAlerta.RegraFim;

                                    // An empty ValorFim becomes "0" on the request object before
                                    // it is copied, so a saved alert always has a numeric end
                                    // value for GetAlerta's Convert.ToDecimal.
                                    if (string.IsNullOrEmpty(itemAlerta.ValorFim))
                                    {
                                        itemAlerta.ValorFim = "0";
                                    }

                                    campoAlerta.ValorFim = itemAlerta.ValorFim;
                                    campoAlerta.Cor = itemAlerta.Cor;
                                    campoAlerta.Ordenacao = itemAlerta.Ordenacao;
                                    campoAlerta.BarraMostrarSomente = itemAlerta.BarraMostrarSomente;
                                    campoAlerta.BarraPositivaCor = itemAlerta.BarraPositivaCor;
                                    campoAlerta.BarraNegativaCor = itemAlerta.BarraNegativaCor;
                                    campoAlerta.BarraMinima = itemAlerta.BarraMinima;
                                    campoAlerta.BarraMinimaValor = itemAlerta.BarraMinimaValor;
                                    campoAlerta.BarraMaximo = itemAlerta.BarraMaximo;
                                    campoAlerta.BarraMaximoValor = itemAlerta.BarraMaximoValor;

                                    if (itemAlerta.ID == 0)
                                    {
                                        campo.DashboardTabItemCampoAlerta.Add(campoAlerta);
                                    }
                                }
                            }

                            //excluir calculo removido
                            for (int i = campo.DashboardTabItemCalculo.Count - 1; i >= 0; i--)
                            {
                                if (item.DashboardTabItemCalculo.All(x => x.ID != campo.DashboardTabItemCalculo.ElementAt(i).ID))
                                {
                                    context.DashboardTabItemCalculo.Remove(campo.DashboardTabItemCalculo.ElementAt(i));
                                }
                            }

                            //campo calculo
                            foreach (DashboardTabItemCalculo itemCalculo in item.DashboardTabItemCalculo.OrderBy(o => o.Sequencia))
                            {
                                // Field calculations are processed in Sequencia order, and
                                // Sequencia is stored so that GetCalculoCampos can sort them again
                                // when the item is read.
                                var campoCalculo = (itemCalculo.ID == 0) ? new DashboardTabItemCalculo() : campo.DashboardTabItemCalculo.FirstOrDefault(x => x.ID == itemCalculo.ID);
                                if (campoCalculo != null)
                                {
                                    campoCalculo.DashboardTabItemCampoID = campo.ID;
                                    campoCalculo.Tipo = itemCalculo.Tipo;
                                    campoCalculo.ModeloAgrupamento = itemCalculo.ModeloAgrupamento;
                                    campoCalculo.Valor = itemCalculo.Valor;
                                    campoCalculo.Sequencia = itemCalculo.Sequencia;
                                    campoCalculo.DashboardResultadoCampoID = itemCalculo.DashboardResultadoCampoID ?? null;

                                    // A calculation of type Resultado must reference a result
                                    // field, and one of type Digitado must have a typed Valor. The
                                    // check runs after the values are copied, but the exception
                                    // still prevents SaveChanges from being reached.
                                    if (itemCalculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado)
                                    {
                                        if (itemCalculo.DashboardResultadoCampoID == null)
                                        {
                                            throw new Exception("Obrigatório informar o campo na tela de cálculo");
                                        }
                                    }

                                    if (itemCalculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Digitado)
                                    {
                                        if (string.IsNullOrEmpty(itemCalculo.Valor))
                                        {
                                            throw new Exception("Obrigatório informar o valor na tela de cálculo");
                                        }
                                    }

                                    if (itemCalculo.ID == 0)
                                    {
                                        campo.DashboardTabItemCalculo.Add(campoCalculo);
                                    }
                                }
                            }


                            // A new field is added after its alerts and calculations are attached,
                            // so the whole subgraph is inserted together on save.
                            if (item.ID == 0)
                            {
                                entity.DashboardTabItemCampo.Add(campo);
                            }
                        }
                    }


                    //itens widget
                    //excluir widget removido
                    for (int i = entity.DashboardTabItemWidget.Count - 1; i >= 0; i--)
                    {
                        // Widgets follow the same reconciliation: stored widgets whose ID is
                        // absent from the request are removed.
                        if (tab.DashboardTabItemWidget.All(x => x.ID != entity.DashboardTabItemWidget.ElementAt(i).ID))
                        {
                            context.DashboardTabItemWidget.Remove(entity.DashboardTabItemWidget.ElementAt(i));
                        }
                    }


                    //widgets
                    foreach (DashboardTabItemWidget item in tab.DashboardTabItemWidget)
                    {
                        // Widgets are matched by ID; ID 0 creates a new widget, and an unknown
                        // non-zero ID is ignored.
                        var campoWidget = (item.ID == 0) ? new DashboardTabItemWidget() : entity.DashboardTabItemWidget.FirstOrDefault(x => x.ID == item.ID);
                        if (campoWidget != null)
                        {
                            campoWidget.DashboardTabItemID = entity.ID;
                            campoWidget.Titulo1 = item.Titulo1;
                            campoWidget.Titulo1CampoID = item.Titulo1CampoID ?? null;
                            campoWidget.Titulo1CampoNome = item.Titulo1CampoNome;
                            // Each of the three titles falls back to "#000000" when its colour is
                            // empty.
                            campoWidget.Titulo1Cor = (!string.IsNullOrEmpty(item.Titulo1Cor)) ? item.Titulo1Cor : "#000000";
                            campoWidget.Titulo1Icon = item.Titulo1Icon;
                            campoWidget.Titulo1IconPosicao = item.Titulo1IconPosicao;
                            campoWidget.Titulo1Negrito = item.Titulo1Negrito;
                            campoWidget.Titulo1Tipo = item.Titulo1Tipo;
                            campoWidget.Titulo1Agrupamento = item.Titulo1Agrupamento;

                            campoWidget.Titulo2 = item.Titulo2;
                            campoWidget.Titulo2CampoID = item.Titulo2CampoID ?? null;
                            campoWidget.Titulo2CampoNome = item.Titulo2CampoNome;
                            campoWidget.Titulo2Cor = (!string.IsNullOrEmpty(item.Titulo2Cor)) ? item.Titulo2Cor : "#000000";
                            campoWidget.Titulo2Icon = item.Titulo2Icon;
                            campoWidget.Titulo2IconPosicao = item.Titulo2IconPosicao;
                            campoWidget.Titulo2Negrito = item.Titulo2Negrito;
                            campoWidget.Titulo2Tipo = item.Titulo2Tipo;
                            campoWidget.Titulo2Agrupamento = item.Titulo2Agrupamento;

                            campoWidget.Titulo3 = item.Titulo3;
                            campoWidget.Titulo3CampoID = item.Titulo3CampoID ?? null;
                            campoWidget.Titulo3CampoNome = item.Titulo3CampoNome;
                            campoWidget.Titulo3Cor = (!string.IsNullOrEmpty(item.Titulo3Cor)) ? item.Titulo3Cor : "#000000";
                            campoWidget.Titulo3Icon = item.Titulo3Icon;
                            campoWidget.Titulo3IconPosicao = item.Titulo3IconPosicao;
                            campoWidget.Titulo3Negrito = item.Titulo3Negrito;
                            campoWidget.Titulo3Tipo = item.Titulo3Tipo;
                            campoWidget.Titulo3Agrupamento = item.Titulo3Agrupamento;

                            if (item.ID == 0)
                            {
                                entity.DashboardTabItemWidget.Add(campoWidget);
                            }
                        }
                    }

                    //modelos
                    //excluir modelo removido
                    for (int i = entity.DashboardTabItemModelo.Count - 1; i >= 0; i--)
                    {
                        // Models follow the same reconciliation: stored models whose ID is absent
                        // from the request are removed.
                        if (tab.DashboardTabItemModelo.All(x => x.ID != entity.DashboardTabItemModelo.ElementAt(i).ID))
                        {
                            context.DashboardTabItemModelo.Remove(entity.DashboardTabItemModelo.ElementAt(i));
                        }
                    }

                    //modelos
                    foreach (DashboardTabItemModelo item in tab.DashboardTabItemModelo)
                    {
                        // Models are matched by ID; ID 0 creates a new model, and an unknown
                        // non-zero ID is ignored.
                        var modelo = (item.ID == 0) ? new DashboardTabItemModelo() : entity.DashboardTabItemModelo.FirstOrDefault(x => x.ID == item.ID);
                        if (modelo != null)
                        {
                            modelo.DashboardTabItemID = entity.ID;

                            // A model may have no column at all. GetObjeto relies on this for Tipo
                            // 3 models that carry only a ValorManual.
                            if (item.DashboardResultadoCampoID != null)
                            {
                                modelo.DashboardResultadoCampoID = item.DashboardResultadoCampoID.Value;
                            }
                            else
                            {
                                modelo.DashboardResultadoCampoID = null;
                            }


                            modelo.Tipo = item.Tipo;
                            modelo.Agrupamento = item.Agrupamento;
                            modelo.ValorManual = item.ValorManual;
                            modelo.NomeExibir = item.NomeExibir;

                            //excluir calculo removido
                            for (int i = modelo.DashboardTabItemCalculo.Count - 1; i >= 0; i--)
                            {
                                if (item.DashboardTabItemCalculo.All(x => x.ID != modelo.DashboardTabItemCalculo.ElementAt(i).ID))
                                {
                                    context.DashboardTabItemCalculo.Remove(modelo.DashboardTabItemCalculo.ElementAt(i));
                                }
                            }



                            //campo calculo
                            foreach (DashboardTabItemCalculo itemCalculo in item.DashboardTabItemCalculo)
                            {
                                // Model calculations are applied in the order of the request list,
                                // with the same required-value checks as field calculations.
                                var campoCalculo = (itemCalculo.ID == 0) ? new DashboardTabItemCalculo() : modelo.DashboardTabItemCalculo.FirstOrDefault(x => x.ID == itemCalculo.ID);
                                if (campoCalculo != null)
                                {
                                    campoCalculo.DashboardTabItemModeloID = modelo.ID;
                                    campoCalculo.Tipo = itemCalculo.Tipo;
                                    campoCalculo.ModeloAgrupamento = itemCalculo.ModeloAgrupamento;
                                    campoCalculo.Valor = itemCalculo.Valor;
                                    campoCalculo.DashboardResultadoCampoID = itemCalculo.DashboardResultadoCampoID ?? null;

                                    if (itemCalculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado)
                                    {
                                        if (itemCalculo.DashboardResultadoCampoID == null)
                                        {
                                            throw new Exception("Obrigatório informar o campo na tela de cálculo");
                                        }
                                    }

                                    if (itemCalculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Digitado)
                                    {
                                        if (string.IsNullOrEmpty(itemCalculo.Valor))
                                        {
                                            throw new Exception("Obrigatório informar o valor na tela de cálculo");
                                        }
                                    }

                                    if (itemCalculo.ID == 0)
                                    {
                                        modelo.DashboardTabItemCalculo.Add(campoCalculo);
                                    }
                                }
                            }

                            if (item.ID == 0)
                            {
                                entity.DashboardTabItemModelo.Add(modelo);
                            }
                        }
                    }

                    // The context's SaveChanges overload that takes the user is called once, after
                    // every collection has been reconciled.
                    context.SaveChanges(usuario);
                }
            }
            catch (Exception ex)
            {
                // The same rewrapping as in ExcluirObjeto: the message comes from
                // InnerException.Exception, and the thrown type is always Exception.
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }            
        }

        /// <summary>
        /// Duplicates an item of the user's company. The item is loaded untracked together with its
        /// fields, field alerts, filters, models and widgets. Its ID is reset and the loaded graph
        /// is added to the context. Because nothing in the graph is tracked, Add marks every
        /// reachable entity as new, so the children are inserted as copies attached to the new
        /// item.
        /// </summary>
        public void Clonar(long id, Usuario usuario)
        {
            try
            {
                DashboardTabItem entity = context.DashboardTabItem.AsNoTracking()
                    .Include(x => x.DashboardTabItemCampo)
                    .Include(x => x.DashboardTabItemCampo.Select(y => y.DashboardTabItemCampoAlerta))
                    .Include(x => x.DashboardTabItemFiltro)
                    .Include(x => x.DashboardTabItemModelo)
                    .Include(x => x.DashboardTabItemWidget)
                    .FirstOrDefault(x => x.DashboardTab.Dashboard.MenuBi.EmpresaID == usuario.EmpresaID && x.ID == id);

                if (entity == null)
                {
                    throw new Exception("Resultado não encontrado");
                }

                entity.ID = 0;
                // The copy's title gets " 2" appended: "Vendas" becomes "Vendas 2", and cloning
                // that copy gives "Vendas 2 2".
                entity.Titulo = entity.Titulo + " 2";
                context.DashboardTabItem.Add(entity);
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(Infra.Resource.InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Saves position, size and column widths for a batch of items inside one database
        /// transaction. The values are written both on the item and on a layout row for the current
        /// user. Pivot row and column entries are also synchronised by Nome. A missing item, or one
        /// from another company, aborts the whole batch.
        /// </summary>
        public void AtualizaLayout(List<DashboardTabItem> resultados, Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    foreach (DashboardTabItem resultado in resultados)
                    {
                        // Items are found by GUID rather than ID. Ownership is checked on the
                        // loaded item through its panel, dashboard and MenuBi.
                        var dashboardTab = context.DashboardTabItem.FirstOrDefault(x => x.GUID == resultado.GUID);
                        if (dashboardTab == null || dashboardTab.DashboardTab.Dashboard.MenuBi.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Dashboard não encontrado");
                        }

                        dashboardTab.Top = resultado.Top;
                        dashboardTab.Left = resultado.Left;

                        dashboardTab.Largura = resultado.Largura;
                        dashboardTab.Altura = resultado.Altura;
                        dashboardTab.ColunasLargura = resultado.ColunasLargura;


                        // The first layout row of this user for the item is reused; otherwise a
                        // new one is created. The row receives a copy of the values just written
                        // to the item.
                        var dashboardTabItemUsuario = dashboardTab.DashboardTabItemUsuario.FirstOrDefault(x => x.UsuarioId == usuario.Id);
                        if (dashboardTabItemUsuario == null)
                        {
                            dashboardTabItemUsuario = new DashboardTabItemUsuario();
                            dashboardTabItemUsuario.UsuarioId = usuario.Id;
                        }

                        dashboardTabItemUsuario.Top = dashboardTab.Top;
                        dashboardTabItemUsuario.Left = dashboardTab.Left;

                        dashboardTabItemUsuario.Largura = dashboardTab.Largura;
                        dashboardTabItemUsuario.Altura = dashboardTab.Altura;
                        dashboardTabItemUsuario.ColunasLargura = dashboardTab.ColunasLargura;

                        if(dashboardTabItemUsuario.ID == 0)
                        {
                            dashboardTab.DashboardTabItemUsuario.Add(dashboardTabItemUsuario);
                        }

                        // PivotAgregacao is taken from the request only for Tipo 5.
                        if(dashboardTab.Tipo == 5)
                        {
                            dashboardTab.PivotAgregacao = resultado.PivotAgregacao;
                        }


                        //excluir o campo linha ou coluna removido
                        for (int i = dashboardTab.DashboardTabItemPivotColunasLinhas.Count - 1; i >= 0; i--)
                        {
                            // Pivot entries are keyed by Nome, not ID. Stored entries whose Nome
                            // is absent from the request are removed.
                            if (resultado.DashboardTabItemPivotColunasLinhas.All(x => x.Nome != dashboardTab.DashboardTabItemPivotColunasLinhas.ElementAt(i).Nome))
                            {
                                context.DashboardTabItemPivotColunasLinhas.Remove(dashboardTab.DashboardTabItemPivotColunasLinhas.ElementAt(i));
                            }
                        }


                        //substituir as novas
                        foreach (var item in resultado.DashboardTabItemPivotColunasLinhas)
                        {
                            // Request entries with ID 0 always create a new row, even when an
                            // entry with the same Nome exists. Others are looked up by Nome, so an
                            // entry with an unknown Nome and a non-zero ID is ignored.
                            DashboardTabItemPivotColunasLinhas se = (item.ID == 0) ? new DashboardTabItemPivotColunasLinhas() : dashboardTab.DashboardTabItemPivotColunasLinhas.FirstOrDefault(x => x.Nome == item.Nome);

                            if (se != null)
                            {
                                se.DashboardTabItemID = dashboardTab.ID;
                                se.Tipo = item.Tipo;
                                se.Nome = item.Nome;

                                if (item.ID == 0)
                                {
                                    dashboardTab.DashboardTabItemPivotColunasLinhas.Add(se);
                                }
                            }
                        }

                    }

                    // Changes are saved first and the transaction is committed afterwards. On any
                    // exception the catch disposes the transaction without committing, which rolls
                    // back everything in the batch.
                    context.SaveChanges(usuario);
                    transaction.Commit();
                    return;
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    throw new Exception(Infra.Resource.InnerException.Exception(ex));
                }
            }
        }

        /// <summary>
        /// Produces the data for one item at read time and returns an anonymous object; Tipo 7 and
        /// Tipo 8 return only their display settings. Filters first become WHERE fragments and
        /// fields become SELECT fragments and properties of a runtime row type. A branch on Tipo
        /// then runs the queries: 3 and 4 compare two aggregates, 1 fills widget titles, 0 builds a
        /// grouped chart series, and 2, 5 and 6 return formatted rows. Errors come back as a string
        /// starting with "Erro: " instead of being thrown.
        /// </summary>
        public object GetObjeto(long id, Usuario usuario)
        {
            try
            {
                // ObterPorId comes from the base repository. Navigation properties of the loaded
                // entity are read throughout the method, including the result, filters, fields,
                // models and widgets.
                DashboardTabItem entity = ObterPorId(id);
                if (entity == null)
                {
                    throw new Exception("Resultado não encontrado");
                }

                //trocar o SELECT_EMPRESA pela empresa do usuario
                string sql = "";
                if (entity.DashboardResultado != null)
                {
                    // The stored SQL contains the literal texts @empresaId and @estabelecimentoId,
                    // which are replaced with the user's IDs by text substitution before any
                    // placeholder is filled. When the item has no DashboardResultado, sql stays an
                    // empty string.
                    sql = entity.DashboardResultado.SQL.Replace("@empresaId", usuario.EmpresaID.ToString());
                    sql = sql.Replace("@estabelecimentoId", usuario.EstabelecimentoID.ToString());
                }

                //criar o objeto que vai retornar em tempo de execução
                TypeBuilder builder = CreateTypeBuilder(
                    typeName: "MyType",
                    moduleName: "MyModule",
                    assemblyName: "MyDynamicAssembly");

                // builder gets one property per selected column below and is finished into a type
                // only after all fields are processed. campos collects column descriptions for the
                // response, camposSelect the columns read from each row, and campos2 every column
                // name used, so GetJoins knows which JOINs to add.
                List<CamposViewModel> campos = new List<CamposViewModel>();
                List<CamposViewModel> camposSelect = new List<CamposViewModel>();
                List<string> campos2 = new List<string>();

                //tela condicao
                var dataInicio = DateTime.Now;
                // dataInicio and dataFim default to now. They take the period of the last Tipo 5
                // filter, in Sequencia order, that has a start date. GetCalculo passes them to
                // GetFuncaoValor for period-based functions.
                var dataFim = DateTime.Now;
                var sqlWhere = "";
                var sqlWhereFiltro1 = "";
                var sqlWhereFiltro2 = "";
                // varWhere numbers the filters from 1 in Sequencia order. For a result of Tipo 0
                // every fragment goes into sqlWhere. For other results the first two filters never
                // reach sqlWhere, and with result Tipo 1 date filters among them fill
                // sqlWhereFiltro1 and sqlWhereFiltro2. With three date filters on a Tipo 1 result,
                // the first goes to FILTRO1, the second to FILTRO2 and the third to sqlWhere.
                byte varWhere = 1;
                foreach (DashboardTabItemFiltro filtro in entity.DashboardTabItemFiltro.OrderBy(x => x.Sequencia))
                {
                    string sqlAux = "";
                    // Tipo 5 filters are periods. PeriodoEscolhido 1 computes the range from
                    // PeriodoTipo with Data.ObterPeriodo and writes it onto the loaded filter.
                    // Choice 2 lets Condicao build the condition from PeriodoTipo alone. Choice 0
                    // uses the stored dates when both are present.
                    if (filtro.DashboardResultadoFiltro.Tipo == 5)
                    {
                        if (filtro.PeriodoEscolhido == 1)
                        {
                            DataPeriodo infoData = Data.ObterPeriodo(filtro.PeriodoTipo);
                            filtro.PeriodoInicio = infoData.Inicio;
                            filtro.PeriodoFim = infoData.Fim;
                            sqlAux = Condicao.GetWhereDataFiltro(filtro.DashboardResultadoFiltro.Nome, filtro.PeriodoInicio.Value, filtro.PeriodoFim.Value);
                        }
                        else if (filtro.PeriodoEscolhido == 2)
                        {
                            sqlAux = Condicao.GetWhereDataFiltroOutroValor(filtro.PeriodoTipo, filtro.DashboardResultadoFiltro.Nome);
                        }
                        else if (filtro.PeriodoEscolhido == 0)
                        {
                            if (filtro.PeriodoInicio != null && filtro.PeriodoFim != null)
                            {
                                sqlAux = Condicao.GetWhereDataFiltro(filtro.DashboardResultadoFiltro.Nome, filtro.PeriodoInicio.Value, filtro.PeriodoFim.Value);
                            }
                        }

                        if (filtro.PeriodoInicio != null)
                        {
                            dataInicio = filtro.PeriodoInicio.Value;
                            dataFim = filtro.PeriodoFim.Value;
                        }

                        if(filtro.DashboardTabItem.DashboardResultado.Tipo == 1)
                        {
                            if(varWhere == 1)
                            {
                                sqlWhereFiltro1 = sqlAux;
                            }
                            else if(varWhere == 2)
                            {
                                sqlWhereFiltro2 = sqlAux;
                            }
                        }
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 3)
                    {
                        // Tipo 3 compares the column against one date, written as a quoted literal
                        // in month-day-year order after the operator from
                        // Condicao.GetFiltroCondicao.
                        string condicao = Condicao.GetFiltroCondicao(filtro.TipoFiltro);
                        sqlAux = string.Format(" {0} {1} '{2}'", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.PeriodoInicio.Value.ToString("MM-dd-yyyy"));
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 6)
                    {
                        // Tipo 6 places the DropDown text inside parentheses after the operator,
                        // so DropDown holds the list in SQL form. With TipoFiltro Semelhante, rows
                        // whose column is NULL are accepted as well.
                        string condicao = Condicao.GetFiltroCondicao(filtro.TipoFiltro);

                        string valor = string.Format(" {0} {1} ({2})", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.DropDown);
                        if(filtro.TipoFiltro == (byte)Enumerador.Bi.TipoFiltro.Semelhante)
                        {
                            valor = string.Format("{0} IS NULL OR {0} {1} ({2})", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.DropDown);
                        }

                        sqlAux = valor;
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 9)
                    {
                        // Tipo 9 compares the column with the literal 1 or 0, depending on Logico.
                        sqlAux = string.Format(" {0} = {1}", filtro.DashboardResultadoFiltro.Nome, filtro.Logico ? "1" : "0");
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 1)
                    {
                        // Tipo 1 compares with Moeda, Tipo 2 with Numero and Tipo 4 with Texto.
                        // Each value is written as text after the operator from
                        // Condicao.GetFiltroCondicao.
                        string condicao = Condicao.GetFiltroCondicao(filtro.TipoFiltro);
                        sqlAux = string.Format(" {0} {1} {2}", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.Moeda);
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 2)
                    {
                        string condicao = Condicao.GetFiltroCondicao(filtro.TipoFiltro);

                        string valor = "";
                        // IsNull and IsNotNull take no value after the operator. IsNotNull puts
                        // NOT before the column, giving for example "NOT Col <operator> ".
                        if (filtro.TipoFiltro == (byte)Enumerador.Bi.TipoFiltro.IsNull)
                        {
                            valor = string.Format(" {0} {1} ", filtro.DashboardResultadoFiltro.Nome, condicao);
                        }
                        else if (filtro.TipoFiltro == (byte)Enumerador.Bi.TipoFiltro.IsNotNull)
                        {
                            valor = string.Format("NOT {0} {1} ", filtro.DashboardResultadoFiltro.Nome, condicao);
                        }
                        else
                        {
                            valor = string.Format(" {0} {1} {2}", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.Numero);
                        }

                        sqlAux = valor;
                    }
                    else if (filtro.DashboardResultadoFiltro.Tipo == 4)
                    {
                        string condicao = Condicao.GetFiltroCondicao(filtro.TipoFiltro);
                        // Texto is written as stored, without quotes, so the saved text has to be
                        // valid SQL in that position.
                        sqlAux = string.Format(" {0} {1} {2}", filtro.DashboardResultadoFiltro.Nome, condicao, filtro.Texto);
                    }

                    //adicionar relacao com tenant
                    if (filtro.DashboardResultadoFiltro.Dependencia)
                    {
                        // For a definition with Dependencia, the fragment is repeated with
                        // DependenciaCampo in place of every occurrence of Nome and joined with
                        // AND. For example, " A = 1" with DependenciaCampo B becomes " A = 1 AND
                        // B = 1".
                        var sqlAux2 = sqlAux.Replace(filtro.DashboardResultadoFiltro.Nome, filtro.DashboardResultadoFiltro.DependenciaCampo);
                        sqlAux = sqlAux + " AND " + sqlAux2;
                    }

                    if (varWhere > 2 || filtro.DashboardTabItem.DashboardResultado.Tipo == 0)
                    {
                        // Fragments are joined by the current filter's TipoCondicao, E giving AND
                        // and Ou giving OR, without parentheses. The first fragment has no
                        // connector, so its own TipoCondicao has no effect.
                        if (!string.IsNullOrEmpty(sqlWhere))
                        {
                            if (filtro.TipoCondicao == (byte)Enumerador.Bi.TipoCondicao.E)
                            {
                                sqlWhere += " AND ";
                            }
                            else if (filtro.TipoCondicao == (byte)Enumerador.Bi.TipoCondicao.Ou)
                            {
                                sqlWhere += " OR ";
                            }
                        }

                        sqlWhere = sqlWhere + " " + sqlAux;
                    }

                    // Every filter column is recorded for GetJoins whether or not its fragment was
                    // used, so its JOIN is still added.
                    campos2.Add(filtro.DashboardResultadoFiltro.Nome);
                    varWhere = (byte)(varWhere + 1);
                }

                //adicionar os campos que serão retornado no SELECT
                if (entity.ColocarSequencia)
                {
                    // With ColocarSequencia the row list starts with a Sequencia column, numbered
                    // 1, 2, 3 as the rows are read further down.
                    var campoSeqeuncia = new CamposViewModel();
                    campoSeqeuncia.CampoID = 0;
                    campoSeqeuncia.Display = "";
                    campoSeqeuncia.Nome = "Sequencia";
                    camposSelect.Add(campoSeqeuncia);
                }

                // These strings accumulate SELECT text for columns that the stored SQL does not
                // already select. campoBackup is the plain list; the ComAlias, SemAlias and
                // SomenteAlias variants feed the three Comparativo placeholders;
                // campoBackupGroupBy gathers the GROUP BY columns.
                var campoBackup = "";
                var campoBackupComAlias = "";
                var campoBackupSemAlias = "";
                var campoBackupSomenteAlias = "";
                var campoBackupGroupBy = "";
                // Fields are handled in Sequencia order, which is also the order of the SELECT
                // list and of the properties on the runtime type.
                foreach (var campo in entity.DashboardTabItemCampo.OrderBy(x => x.Sequencia))
                {
                    string campoDisplay = campo.DashboardResultadoCampo.NomeExibir;
                    string campoNome = campo.DashboardResultadoCampo.Nome;
                    // A dotted column such as T.Col becomes T_Col, so it can serve as an SQL alias
                    // and as a property name. GetCampo and GetAlerta apply the same conversion
                    // when they read values back.
                    if (campo.DashboardResultadoCampo.Nome.Contains("."))
                    {
                        campoNome = campo.DashboardResultadoCampo.Nome.Replace(".", "_");
                    }

                    //verificar se tem o mesmo nome da coluna
                    var listaCampos = entity.DashboardTabItemCampo.Where(w => w.Sequencia < campo.Sequencia && w.ID != campo.ID && w.DashboardResultadoCampo.Nome == campo.DashboardResultadoCampo.Nome);
                    // A column used more than once gets a suffix from the number of earlier fields
                    // with the same column plus one. The first use of T.Col stays T_Col, the
                    // second becomes T_Col2 and the third T_Col3.
                    if (listaCampos.Any())
                    {
                        campoNome = campoNome + (listaCampos.Count() + 1);
                    }

                    var campoBackup2 = "";

                    // Column descriptions are built only for Tipo 2, 5, 6, 0 and 4. For the other
                    // types the field only contributes a property to the runtime type after this
                    // block.
                    if (entity.Tipo == 2 || entity.Tipo == 5 || entity.Tipo == 6 || entity.Tipo == 0 || entity.Tipo == 4)
                    {
                        var campoVm = new CamposViewModel();
                        campoVm.CampoID = campo.ID;
                        campoVm.Display = campoDisplay;
                        campoVm.FieldName = campoNome;
                        // A ResultadoTipo.Tabela item uses the display name as the row key; the
                        // other types use the SQL-safe name.
                        if (entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.Tabela)
                        {
                            campoVm.Nome = campo.DashboardResultadoCampo.NomeExibir;
                        }
                        else
                        {
                            campoVm.Nome = campoNome;
                        }

                        //verificar se tem calculo
                        var camposCalculo = GetCalculoCampos(campo.DashboardTabItemCalculo.ToList());
                        // A field with Resultado calculations becomes a computed column. Its
                        // formula comes from GetCalculo with guardarCampoAgregado false, and its
                        // key becomes the field's display name with special characters and "%"
                        // removed, when that leaves any text.
                        if (camposCalculo.Any())
                        {
                            var nomeAux = Caracteres.RemoverCaracteresEspeciais(campo.NomeExibir, true);
                            if (!string.IsNullOrEmpty(nomeAux))
                            {
                                campoVm.Nome = nomeAux.Replace("%", "");
                            }

                            campoVm.CalculavelFormula = GetCalculo(campo.DashboardTabItemCalculo.ToList(), dataInicio, dataFim, false);
                            campoVm.Calculavel = true;
                            // When no Resultado calculation has ModeloAgrupamento 5, the formula
                            // is evaluated per row in C#. The referenced columns go into
                            // CalculavelFilhos, and those not already selected are added to the
                            // SELECT and the runtime type. Otherwise this block is skipped and the
                            // field continues through the normal column handling below.
                            if (!campo.DashboardTabItemCalculo.Any(a => a.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado && a.ModeloAgrupamento != 5))
                            {
                                foreach (CamposViewModel campoCalculo in camposCalculo)
                                {
                                    // Each referenced column definition is loaded from the context
                                    // by ID, giving one lookup per calculation column.
                                    var campoResultado = context.DashboardResultadoCampo.FirstOrDefault(f => f.ID == campoCalculo.CampoID);
                                    var nomeAux2 = campoResultado.Nome;
                                    if (campoResultado.Nome.Contains("."))
                                    {
                                        nomeAux2 = campoResultado.Nome.Replace(".", "_");
                                    }

                                    campoVm.CalculavelFilhos.Add(nomeAux2);
                                    // A column that is also a field of this item is already in the
                                    // SELECT, so only columns used solely by the calculation are
                                    // appended.
                                    if (!entity.DashboardTabItemCampo.Any(a => a.DashboardResultadoCampoID == campoCalculo.CampoID))
                                    {
                                        //verificar se ele aparece no select, porque se ele não aparecer no select eu vou ter que acrescentar o campo na parte do SELECT
                                        var somenteCalculo = (campoCalculo.Agregar != 100) ? true : false;
                                        // A comma separator is added only when the column is
                                        // missing from the stored SELECT and the accumulated text
                                        // does not already end with one.
                                        if (!string.IsNullOrEmpty(campoBackup))
                                        {
                                            var ultimoCaracterBackup = campoBackup.Substring(campoBackup.Length - 1, 1);
                                            if (!campoResultado.EstaNoSelect && ultimoCaracterBackup != ",")
                                            {
                                                campoBackup += " ,";
                                                campoBackupComAlias += " ,";
                                                campoBackupSemAlias += " ,";
                                                campoBackupSomenteAlias += " ,";
                                            }
                                        }

                                        GetCamposNaoSelect(campoResultado, somenteCalculo, campoCalculo.Agregar, nomeAux2, ref campoBackup, ref campoBackup2, ref campoBackupComAlias, ref campoBackupSemAlias, ref campoBackupSomenteAlias, ref campoBackupGroupBy);

                                        // When Agregar is 100 the column is grouped. Note that the
                                        // name added to GROUP BY is the outer field's column, not
                                        // the calculation column.
                                        if (somenteCalculo == false || campoCalculo.Agregar == 100)
                                        {
                                            if (!string.IsNullOrEmpty(campoBackupGroupBy))
                                            {
                                                campoBackupGroupBy += " ,";
                                            }

                                            campoBackupGroupBy += campo.DashboardResultadoCampo.Nome;
                                        }

                                        // The runtime type gets a property for the extra column
                                        // only when the result's Retorno is 0. The property is
                                        // named after the calculation column's Display value.
                                        if (entity.DashboardResultado.Retorno == 0)
                                        {
                                            MontarCampoBuilderObjeto(ref builder, campoCalculo.Display, somenteCalculo, campoResultado);
                                        }
                                    }
                                }

                                campos.Add(campoVm);

                                // Pivot, Tabela and ListBox items also get a row entry marked
                                // Calculavel, carrying the formula and its child columns, so every
                                // row computes the value.
                                if (entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.Pivot || entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.Tabela || entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.ListBox)
                                {
                                    var campoVmPivot = new CamposViewModel();
                                    campoVmPivot.CampoID = campo.ID;
                                    campoVmPivot.Display = campo.NomeExibir;
                                    campoVmPivot.FieldName = campoVm.FieldName;
                                    campoVmPivot.Nome = campoVm.Nome;
                                    campoVmPivot.Tipo = campo.DashboardResultadoCampo.Tipo;
                                    campoVmPivot.Formato = campo.Formato;
                                    campoVmPivot.Calculavel = true;
                                    campoVmPivot.CalculavelFormula = campoVm.CalculavelFormula;
                                    campoVmPivot.CalculavelFilhos = campoVm.CalculavelFilhos;
                                    camposSelect.Add(campoVmPivot);
                                }

                                // continue skips the normal column handling and the property
                                // creation at the end of the loop for this field.
                                continue;
                            }
                        }

                        //se o backup estiver preenchido ver a coluna
                        if (!string.IsNullOrEmpty(campoBackup))
                        {
                            var ultimoCaracterBackup = campoBackup.Substring(campoBackup.Length - 1, 1);
                            if (!campo.DashboardResultadoCampo.EstaNoSelect && ultimoCaracterBackup != ",")
                            {
                                campoBackup += " ,";
                                campoBackupComAlias += " ,";
                                campoBackupSemAlias += " ,";
                                campoBackupSomenteAlias += " ,";
                            }
                        }

                        //verificar se nao tem coluna para ser colocada no backup ,select e na classe
                        if (!campo.DashboardResultadoCampo.EstaNoSelect)
                        {
                            // A computed field that reaches this point, because one of its
                            // calculations has ModeloAgrupamento 5, puts its formula into the
                            // SELECT under its alias. It stops being Calculavel, since SQL now
                            // returns the value. Plain fields go through GetCamposNaoSelect, which
                            // can leave an aggregate expression in campoBackup2.
                            campoBackup2 = "";
                            if (campoVm.Calculavel)
                            {
                                campoVm.Calculavel = false;
                                campoBackup = campoBackup + campoVm.CalculavelFormula + " AS " + campoNome;
                                campoBackupComAlias = campoBackupComAlias + campoVm.CalculavelFormula + " AS " + campoNome;
                            }
                            else
                            {
                                GetCamposNaoSelect(campo.DashboardResultadoCampo, campo.Agrupar, campo.AgruparTipo, campoNome, ref campoBackup, ref campoBackup2, ref campoBackupComAlias, ref campoBackupSemAlias, ref campoBackupSomenteAlias, ref campoBackupGroupBy);
                            }
                        }

                        //campo para group by
                        if (campo.Agrupar == false || campo.AgruparTipo == 100)
                        {
                            // Non-aggregated fields, with Agrupar false or AgruparTipo 100, are
                            // listed by raw column name. A GROUP BY is emitted later only when
                            // some field has Agrupar set.
                            if (!string.IsNullOrEmpty(campoBackupGroupBy))
                            {
                                campoBackupGroupBy += " ,";
                            }

                            campoBackupGroupBy += campo.DashboardResultadoCampo.Nome;
                        }


                        campos.Add(campoVm);

                        if (entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.Pivot || entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.Tabela || entity.Tipo == (byte)Enumerador.Bi.ResultadoTipo.ListBox)
                        {
                            var campoVmPivot = new CamposViewModel();
                            campoVmPivot.CampoID = campo.ID;
                            campoVmPivot.Display = campo.NomeExibir;
                            campoVmPivot.FieldName = campoVm.FieldName;
                            // For Pivot, Tabela and ListBox the row key is the display name passed
                            // through RemoverCaracteresEspeciais, with spaces removed.
                            campoVmPivot.Nome = Caracteres.RemoverCaracteresEspeciais(campo.NomeExibir, true).Replace(" ", "");
                            campoVmPivot.Tipo = campo.DashboardResultadoCampo.Tipo;
                            campoVmPivot.Formato = campo.Formato;
                            camposSelect.Add(campoVmPivot);
                        }
                    }

                    // An aggregate containing COUNT always gets an int property. Otherwise, when
                    // Retorno is 0, the property type follows the column's data type through
                    // MontarCampoBuilderObjeto. This runs for every field, including those of
                    // types skipped above.
                    if (!string.IsNullOrEmpty(campoBackup2) && campoBackup2.Contains("COUNT"))
                    {
                        CreateAutoImplementedProperty(builder, campoNome, typeof(int));
                    }
                    else if (entity.DashboardResultado.Retorno == 0)
                    {
                        MontarCampoBuilderObjeto(ref builder, campoNome, campo.Agrupar, campo.DashboardResultadoCampo);
                    }
                }


                // For Retorno values Texto, Data, Decimal and Inteiro, one more property of the
                // matching CLR type (string, DateTime, decimal, long) is declared.
                if (entity.DashboardResultado != null)
                {
                    if (entity.DashboardResultado.Retorno == (byte)Enumerador.Bi.TipoDadosCampo.Texto)
                    {
                        CreateAutoImplementedProperty(builder, "", typeof(string));
                    }
                    else if (entity.DashboardResultado.Retorno == (byte)Enumerador.Bi.TipoDadosCampo.Data)
                    {
                        CreateAutoImplementedProperty(builder, "", typeof(DateTime));
                    }
                    else if (entity.DashboardResultado.Retorno == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                    {
                        CreateAutoImplementedProperty(builder, "", typeof(decimal));
                    }
                    else if (entity.DashboardResultado.Retorno == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro)
                    {
                        CreateAutoImplementedProperty(builder, "", typeof(long));
                    }
                }

                // CreateType seals the runtime class. No property can be added after this line, so
                // every column that the row queries return must be declared by now.
                Type calculoObj = builder.CreateType();

                List<ExpandoObject> objetos = new List<ExpandoObject>();

                List<string> colunas = new List<string>();
                // retorno carries the type-specific result for Tipo 3, 4, 1 and 0. logicoArgumento
                // becomes true when a chart series is a COUNT.
                object retorno = null;
                var logicoArgumento = false;


                //retematica
                if (entity.Tipo == 4 || entity.Tipo == 3)
                {
                    // Tipo 3 and Tipo 4 run one scalar query per model. The Valor model fills
                    // valorEsperado and the Meta model fills valorRealizado. tipo and tipo2 mark
                    // integer results, so those values are shown with "0.##" instead of "N".
                    decimal valorEsperado = 0;
                    decimal valorRealizado = 0;

                    byte tipo = 0;
                    byte tipo2 = 0;

                    foreach (DashboardTabItemModelo modelo in entity.DashboardTabItemModelo)
                    {
                        string sql3 = sql;
                        // A Tipo 3 model with no column and a positive ValorManual supplies
                        // valorRealizado directly, without a query.
                        if (modelo.ValorManual > 0)
                        {
                            if (modelo.DashboardResultadoCampoID == null && modelo.Tipo == 3)
                            {
                                valorRealizado = modelo.ValorManual;
                                continue;
                            }
                        }

                        // Without MostrarPercentual the Tipo 3 model is not queried, and
                        // valorRealizado keeps its earlier value, 0 unless set by ValorManual.
                        if (modelo.Tipo == 3 && entity.MostrarPercentual == false)
                        {
                            continue;
                        }

                        campos2.Add(modelo.DashboardResultadoCampo.Nome);
                        // The value is the model's aggregate over its column. When the model has
                        // calculations, the expression from GetCalculo replaces it.
                        var campoModelo = GetAgregacaoValor(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false);
                        var campoCalculo = GetCalculo(modelo.DashboardTabItemCalculo.ToList(), dataInicio, dataFim);
                        if (!string.IsNullOrEmpty(campoCalculo))
                        {
                            campoModelo = campoCalculo;
                        }

                        //tratar o campo se for entidade.campo
                        if (modelo.DashboardResultadoCampo.Nome.Contains("."))
                        {
                            string[] nomes = modelo.DashboardResultadoCampo.Nome.Split('.');
                            if (nomes.Any())
                            {
                                var tabela = nomes[0] + ".ID";
                                tabela = tabela.Replace("ISNULL(", "");
                                nomes[1] = nomes[1].Replace(")", "");
                                modelo.DashboardResultadoCampo.Nome = nomes[1];
                            }
                        }

                        modelo.DashboardResultadoCampo.Nome = "";
                        // The SELECT placeholder becomes "<expression> AS COUNT". With a Soma
                        // aggregate on Valor this gives "COALESCE(SUM(Valor),0)  AS COUNT ", a
                        // single column read by the scalar SqlQuery calls below.
                        var novoSql = string.Format("{0} AS COUNT ", campoModelo);
                        sql3 = sql3.Replace(DashboardTabItemRepository.SQL_SELECT, novoSql);

                        // When the stored SQL has a WHERE between its markers, the filter
                        // conditions are added at SQL_WHERE_END with AND. Otherwise a new WHERE
                        // clause is appended at the end of the text.
                        var sqlWhereSql = GetWhere(sql3);
                        if (!string.IsNullOrWhiteSpace(sqlWhere))
                        {
                            if (!string.IsNullOrEmpty(sqlWhereSql) && sqlWhereSql != "\n" && sqlWhereSql.Contains("WHERE"))
                            {
                                sql3 = sql3.Replace(SQL_WHERE_END, " AND " + sqlWhere);
                            }
                            else
                            {
                                sql3 = sql3 + " WHERE " + sqlWhere;
                            }
                        }

                        campos2.Add(campoModelo);
                        campos2.AddRange(entity.DashboardTabItemFiltro.Select(s => s.DashboardResultadoFiltro.Nome));

                        // The JOIN list is built from the model columns, the expression and all
                        // filter columns.
                        var joins = GetJoins(entity.DashboardResultado, campos2);
                        sql3 = sql3.Replace(SQL_JOIN, joins);

                        //substituir as constantes
                        LimpaConstantesSQL(ref sql3);

                        if (modelo.Tipo == (byte)Enumerador.Bi.DashboardTabItemModeloTipo.Valor)
                        {
                            // Agrupamento 1 is read as int and every other aggregation as decimal.
                            // The aggregate's SQL type has to fit the chosen element type for the
                            // scalar SqlQuery to materialise it.
                            if (modelo.Agrupamento == 1)
                            {
                                List<int> ar = context.Database.SqlQuery<int>(sql3).ToList();
                                if (ar != null && ar.Any())
                                {
                                    valorEsperado = (decimal)ar[0];
                                }

                                tipo = 1;
                            }
                            else
                            {
                                List<decimal> ar = context.Database.SqlQuery<decimal>(sql3).ToList();
                                if (ar != null && ar.Any())
                                {
                                    valorEsperado = ar[0];
                                }
                            }

                        }
                        else if (modelo.Tipo == (byte)Enumerador.Bi.DashboardTabItemModeloTipo.Meta)
                        {
                            if (modelo.Agrupamento == 1)
                            {
                                List<int> ar = context.Database.SqlQuery<int>(sql3).ToList();
                                if (ar != null && ar.Any())
                                {
                                    valorRealizado = (decimal)ar[0];
                                }

                                tipo2 = 1;
                            }
                            else
                            {
                                List<decimal> ar = context.Database.SqlQuery<decimal>(sql3).ToList();
                                if (ar != null && ar.Any())
                                {
                                    valorRealizado = ar[0];
                                }
                            }
                        }

                    }

                    //calcular percentual
                    decimal percentual = 100;
                    // Percentual starts at 100. When valorEsperado is below valorRealizado and
                    // positive, it is (E−R)/R×100 with the sign dropped: 50 against 200 gives 75.
                    // Otherwise it is (E−R)/R×100 whenever R is positive: 300 against 200 gives
                    // 50. It stays 100 when R is 0, or when E is 0 while below R.
                    if (valorEsperado < valorRealizado)
                    {
                        if (valorEsperado > 0)
                        {
                            percentual = ((valorEsperado - valorRealizado) / valorRealizado) * 100;
                        }

                        if (percentual < 0)
                        {
                            percentual = percentual * -1;
                        }
                    }
                    else
                    {
                        if (valorRealizado > 0)
                        {
                            percentual = ((valorEsperado - valorRealizado) / valorRealizado) * 100;
                        }
                    }

                    // PercentualComparativo parses the "N" text back into a decimal, so it carries
                    // the rounding of the current culture's format. PercentualComparativoPositiva
                    // is true when valorEsperado is at least valorRealizado.
                    retorno = new
                    {
                        ValorEsperado = valorEsperado,
                        ValorEsperadoString = (tipo == 1) ? valorEsperado.ToString("0.##") : valorEsperado.ToString("N"),
                        ValorRealizado = valorRealizado,
                        ValorRealizadoString = (tipo2 == 1) ? valorRealizado.ToString("0.##") : valorRealizado.ToString("N"),
                        Percentual = percentual,
                        PercentualString = percentual.ToString("N"),
                        PercentualComparativo = Convert.ToDecimal(percentual.ToString("N")),
                        PercentualComparativoPositiva = (valorEsperado >= valorRealizado) ? true : false,
                        Modelo = entity.Modelo,
                        TextoAlinhamento = entity.TextoAlinhamento,
                        TextoFonte = entity.TextoFonte,
                        TextoHiperLink = entity.TextoHiperLink,
                        TextoHiperLinkUrl = entity.TextoHiperLinkUrl,
                        TextoItalico = entity.TextoItalico,
                        TextoNegrito = entity.TextoNegrito,
                        TextoTamanho = entity.TextoTamanho,
                        TextoUnderline = entity.TextoUnderline,
                    };
                }
                else if (entity.Tipo == 1)
                {
                    //widget
                    var widgets = new List<DashboardTabItemWidget>();
                    // For Tipo 1, each widget is copied into a fresh object with inline CSS built
                    // from its colour and bold flag. Titles bound to a column get their values
                    // from one aggregate query per widget.
                    foreach (DashboardTabItemWidget campoWidget in entity.DashboardTabItemWidget)
                    {
                        var Widget = new DashboardTabItemWidget();
                        Widget.Titulo1 = campoWidget.Titulo1;
                        Widget.Titulo1Tipo = campoWidget.Titulo1Tipo;
                        Widget.Titulo1Cor = campoWidget.Titulo1Cor;
                        Widget.Titulo1Icon = campoWidget.Titulo1Icon;
                        Widget.Titulo1IconPosicao = campoWidget.Titulo1IconPosicao;
                        Widget.Titulo1Negrito = campoWidget.Titulo1Negrito;
                        Widget.Titulo1Agrupamento = campoWidget.Titulo1Agrupamento;
                        // For example, colour "white" with Negrito set gives the style
                        // "Color:white;font-weight:bold;".
                        Widget.Titulo1Style = "Color:" + campoWidget.Titulo1Cor + ";";
                        if (campoWidget.Titulo1Negrito) { Widget.Titulo1Style += "font-weight:bold;"; }



                        Widget.Titulo2 = campoWidget.Titulo2;
                        Widget.Titulo2Tipo = campoWidget.Titulo2Tipo;
                        Widget.Titulo2Cor = campoWidget.Titulo2Cor;
                        Widget.Titulo2Icon = campoWidget.Titulo2Icon;
                        Widget.Titulo2IconPosicao = campoWidget.Titulo2IconPosicao;
                        Widget.Titulo2Negrito = campoWidget.Titulo2Negrito;
                        Widget.Titulo2Agrupamento = campoWidget.Titulo2Agrupamento;
                        Widget.Titulo2Style = "Color:" + campoWidget.Titulo2Cor + ";";
                        if (campoWidget.Titulo2Negrito) { Widget.Titulo2Style += "font-weight:bold;"; }

                        Widget.Titulo3 = campoWidget.Titulo3;
                        Widget.Titulo3Tipo = campoWidget.Titulo3Tipo;
                        Widget.Titulo3Cor = campoWidget.Titulo3Cor;
                        Widget.Titulo3Icon = campoWidget.Titulo3Icon;
                        Widget.Titulo3IconPosicao = campoWidget.Titulo3IconPosicao;
                        Widget.Titulo3Negrito = campoWidget.Titulo3Negrito;
                        Widget.Titulo3Agrupamento = campoWidget.Titulo3Agrupamento;
                        Widget.Titulo3Style = "Color:" + campoWidget.Titulo3Cor + ";";
                        if (campoWidget.Titulo3Negrito) { Widget.Titulo3Style += "font-weight:bold;"; }


                        string tituloSql = "";
                        //titulo 1
                        if (!campoWidget.Titulo1CampoID.HasValue)
                        {
                            // A title without a column keeps its fixed text. A title with a column
                            // adds its aggregate, aliased TituloNValor, or TituloNValorInteiro
                            // when Agrupamento is 1, so WidgetViewModel receives decimal and
                            // integer results in separate properties.
                            Widget.Titulo1CampoNome = campoWidget.Titulo1CampoNome;
                        }
                        else
                        {
                            if (campoWidget.Titulo1Agrupamento != 1)
                            {
                                tituloSql = " " + GetAgregacaoValor(campoWidget.Titulo1Agrupamento, campoWidget.Titulo1Campo.Nome, false) + " AS Titulo1Valor ";
                            }
                            else
                            {
                                tituloSql = " " + GetAgregacaoValor(campoWidget.Titulo1Agrupamento, campoWidget.Titulo1Campo.Nome, false) + " AS Titulo1ValorInteiro ";
                            }

                            campos2.Add(campoWidget.Titulo1Campo.Nome);
                        }

                        //titulo 2
                        if (!campoWidget.Titulo2CampoID.HasValue)
                        {
                            Widget.Titulo2CampoNome = campoWidget.Titulo2CampoNome;
                        }
                        else
                        {
                            if (campoWidget.Titulo2Agrupamento != 1)
                            {
                                // The first bound title starts the list and later ones are
                                // prefixed with a comma. If only titles 2 and 3 are bound, the
                                // text is " <agg2> AS Titulo2Valor  ,<agg3> AS Titulo3Valor".
                                if (string.IsNullOrEmpty(tituloSql)) { tituloSql = tituloSql + " " + GetAgregacaoValor(campoWidget.Titulo2Agrupamento, campoWidget.Titulo2Campo.Nome, false) + " AS Titulo2Valor "; }
                                else { tituloSql = tituloSql + " ," + GetAgregacaoValor(campoWidget.Titulo2Agrupamento, campoWidget.Titulo2Campo.Nome, false) + " AS Titulo2Valor "; }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(tituloSql)) { tituloSql = tituloSql + " " + GetAgregacaoValor(campoWidget.Titulo2Agrupamento, campoWidget.Titulo2Campo.Nome, false) + " AS Titulo2ValorInteiro "; }
                                else { tituloSql = tituloSql + " ," + GetAgregacaoValor(campoWidget.Titulo2Agrupamento, campoWidget.Titulo2Campo.Nome, false) + " AS Titulo2ValorInteiro "; }
                            }

                            campos2.Add(campoWidget.Titulo2Campo.Nome);
                        }

                        //titulo 3
                        if (!campoWidget.Titulo3CampoID.HasValue)
                        {
                            Widget.Titulo3CampoNome = campoWidget.Titulo3CampoNome;
                        }
                        else
                        {
                            if (campoWidget.Titulo3Agrupamento != 1)
                            {
                                if (string.IsNullOrEmpty(tituloSql)) { tituloSql = tituloSql + " " + GetAgregacaoValor(campoWidget.Titulo3Agrupamento, campoWidget.Titulo3Campo.Nome, false) + " AS Titulo3Valor"; }
                                else { tituloSql = tituloSql + " ," + GetAgregacaoValor(campoWidget.Titulo3Agrupamento, campoWidget.Titulo3Campo.Nome, false) + " AS Titulo3Valor"; }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(tituloSql)) { tituloSql = tituloSql + " " + GetAgregacaoValor(campoWidget.Titulo3Agrupamento, campoWidget.Titulo3Campo.Nome, false) + " AS Titulo3ValorInteiro"; }
                                else { tituloSql = tituloSql + " ," + GetAgregacaoValor(campoWidget.Titulo3Agrupamento, campoWidget.Titulo3Campo.Nome, false) + " AS Titulo3ValorInteiro"; }
                            }

                            campos2.Add(campoWidget.Titulo3Campo.Nome);
                        }



                        if (!string.IsNullOrEmpty(tituloSql))
                        {
                            // The stored SQL is split at the first SQL_SELECT, and only what
                            // follows it is kept behind "SELECT <titles>". Anything before the
                            // placeholder is dropped, and SQL without the placeholder cannot be
                            // indexed here, which ends in the "Erro: " result.
                            string[] sqlPartes = sql.Split(new[] { SQL_SELECT }, 2, StringSplitOptions.None);
                            var sql2 = string.Format("SELECT {0} {1}", tituloSql, sqlPartes[1]);

                            var sqlWhereSql = GetWhere(sql);
                            if (!string.IsNullOrWhiteSpace(sqlWhere))
                            {
                                if (!string.IsNullOrEmpty(sqlWhereSql) && sqlWhereSql.Contains("WHERE"))
                                {
                                    sql2 = sql2.Replace(SQL_WHERE_END, " AND " + sqlWhere);
                                }
                                else
                                {
                                    sql2 = sql2 + " WHERE " + sqlWhere;
                                }
                            }


                            // Filter columns join the title columns so that GetJoins includes
                            // every table the widget query refers to.
                            campos2.AddRange(entity.DashboardTabItemFiltro.Select(s => s.DashboardResultadoFiltro.Nome));

                            var joins = GetJoins(entity.DashboardResultado, campos2);
                            sql2 = sql2.Replace(SQL_JOIN, joins);


                            //substituir as constantes
                            LimpaConstantesSQL(ref sql2);


                            // Only the first returned row is read. With no rows, the bound titles
                            // keep the default values of the fresh widget object.
                            var ser2 = context.Database.SqlQuery<WidgetViewModel>(sql2).ToList();
                            if (ser2 != null && ser2.Any())
                            {
                                var item = ser2[0];
                                if (campoWidget.Titulo1CampoID.HasValue)
                                {
                                    if (campoWidget.Titulo1Agrupamento != 1)
                                    {
                                        Widget.Titulo1Valor = item.Titulo1Valor;
                                    }
                                    else
                                    {
                                        Widget.Titulo1Valor = item.Titulo1ValorInteiro;
                                    }
                                }

                                if (campoWidget.Titulo2CampoID.HasValue)
                                {
                                    if (campoWidget.Titulo2Agrupamento != 1)
                                    {
                                        Widget.Titulo2Valor = item.Titulo2Valor;
                                    }
                                    else
                                    {
                                        Widget.Titulo2Valor = item.Titulo2ValorInteiro;
                                    }
                                }

                                if (campoWidget.Titulo3CampoID.HasValue)
                                {
                                    if (campoWidget.Titulo3Agrupamento != 1)
                                    {
                                        Widget.Titulo3Valor = item.Titulo3Valor;
                                    }
                                    else
                                    {
                                        Widget.Titulo3Valor = item.Titulo3ValorInteiro;
                                    }
                                }
                            }
                        }

                        widgets.Add(Widget);
                    }

                    // Display text per title: Tipo 0 shows the fixed text, and Tipo 1 with
                    // Agrupamento other than 1 shows the value formatted with "N". Every other
                    // case casts the value to int, so 12.7 is shown as "12".
                    retorno = new
                    {
                        Colunas = entity.Colunas,
                        Widgets = widgets.Select(x => new
                        {
                            Titulo1 = (x.Titulo1Tipo == 0) ? x.Titulo1 : (x.Titulo1Tipo == 1 && x.Titulo1Agrupamento != 1) ? x.Titulo1Valor.ToString("N") : ((int)x.Titulo1Valor).ToString(),
                            Titulo1Tipo = x.Titulo1Tipo,
                            Titulo1Cor = x.Titulo1Cor,
                            Titulo1Icon = x.Titulo1Icon,
                            Titulo1IconPosicao = x.Titulo1IconPosicao,
                            Titulo1Negrito = x.Titulo1Negrito,


                            Titulo2 = (x.Titulo2Tipo == 0) ? x.Titulo2 : (x.Titulo2Tipo == 1 && x.Titulo2Agrupamento != 1) ? x.Titulo2Valor.ToString("N") : ((int)x.Titulo2Valor).ToString(),
                            Titulo2Tipo = x.Titulo2Tipo,
                            Titulo2Cor = x.Titulo2Cor,
                            Titulo2Icon = x.Titulo2Icon,
                            Titulo2IconPosicao = x.Titulo2IconPosicao,
                            Titulo2Negrito = x.Titulo2Negrito,

                            Titulo3 = (x.Titulo3Tipo == 0) ? x.Titulo3 : (x.Titulo3Tipo == 1 && x.Titulo3Agrupamento != 1) ? x.Titulo3Valor.ToString("N") : ((int)x.Titulo3Valor).ToString(),
                            Titulo3Tipo = x.Titulo3Tipo,
                            Titulo3Cor = x.Titulo3Cor,
                            Titulo3Icon = x.Titulo3Icon,
                            Titulo3IconPosicao = x.Titulo3IconPosicao,
                            Titulo3Negrito = x.Titulo3Negrito,
                        })
                    };
                }
                else if (entity.Tipo == 0)
                {
                    //chart
                    string carregarGroupBy = "";
                    // Tipo 0 builds one grouped query. The Argumento model gives the axis
                    // expression, aliased Nome or, for enumerator columns, TipoByte. Each Valor
                    // model gives a series EixoYn, and an optional Categoria model gives a third
                    // column. chartPossoAgruparItem becomes false for date arguments so they are
                    // never concatenated.
                    bool chartPossoAgruparItem = true;
                    byte tipoSegundoCampo = 0;
                    string enumeradorSQLArgumento = "";
                    string chartCampoData = "";

                    foreach (DashboardTabItemModelo modelo in entity.DashboardTabItemModelo)
                    {
                        if (modelo.Tipo == (byte)Enumerador.Bi.DashboardTabItemModeloTipo.Argumento)
                        {
                            if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
                            {
                                carregarGroupBy = GetAgregacaoData(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false);
                                chartPossoAgruparItem = false;
                            }
                            else if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                            {
                                carregarGroupBy = GetAgregacaoValor(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false);
                            }
                            else
                            {
                                // Arguments that are neither date nor decimal accumulate as a
                                // comma-separated list, so several Argumento models form a
                                // composite axis that is concatenated further down.
                                if (!string.IsNullOrEmpty(carregarGroupBy))
                                {
                                    carregarGroupBy += ",";
                                }

                                carregarGroupBy += modelo.DashboardResultadoCampo.Nome;
                            }

                            // These keep the type and NomeParametro of the last Argumento model.
                            // They choose the axis alias and drive the enumerator translation
                            // after the query.
                            tipoSegundoCampo = modelo.DashboardResultadoCampo.Tipo;
                            enumeradorSQLArgumento = modelo.DashboardResultadoCampo.NomeParametro;
                        }
                        else if (modelo.Tipo == (byte)Enumerador.Bi.DashboardTabItemModeloTipo.Valor)
                        {
                            string referenciaSql = "";
                            if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
                            {
                                referenciaSql = GetAgregacaoData(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false);
                            }
                            else if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.InteiroPequeno || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro3 || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro2)
                            {
                                // Numeric values from non-decimal columns pass their type, so
                                // GetAgregacaoValor wraps the aggregate in CAST(... AS
                                // DECIMAL(36,2)).
                                referenciaSql = GetAgregacaoValor(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false, "", modelo.DashboardResultadoCampo.Tipo);
                            }
                            else
                            {
                                referenciaSql = modelo.DashboardResultadoCampo.Nome;
                            }

                            CamposViewModel graficoCampo = new CamposViewModel();
                            if (string.IsNullOrEmpty(modelo.NomeExibir))
                            {
                                graficoCampo.Nome = modelo.DashboardResultadoCampo.NomeExibir;
                            }
                            else
                            {
                                graficoCampo.Nome = modelo.NomeExibir;
                            }

                            // FieldName and Agregado both hold the SQL expression. Agregado is
                            // checked for "COUNT" below to pick an integer alias.
                            graficoCampo.FieldName = referenciaSql;
                            graficoCampo.Agregado = referenciaSql;

                            campos.Add(graficoCampo);
                        }
                        else if (modelo.Tipo == (byte)Enumerador.Bi.DashboardTabItemModeloTipo.Categoria && modelo.DashboardResultadoCampo != null)
                        {
                            if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
                            {
                                chartCampoData = GetAgregacaoData(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false);
                            }
                            else if (modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.InteiroPequeno || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro3 || modelo.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro2)
                            {
                                chartCampoData = GetAgregacaoValor(modelo.Agrupamento, modelo.DashboardResultadoCampo.Nome, false, "", modelo.DashboardResultadoCampo.Tipo);
                            }
                            else
                            {
                                chartCampoData = modelo.DashboardResultadoCampo.Nome;
                            }
                        }

                        // Every model with a column, including Argumento and Categoria,
                        // contributes its name to the JOIN list.
                        if (modelo.DashboardResultadoCampoID != null)
                        {
                            campos2.Add(modelo.DashboardResultadoCampo.Nome);
                        }
                    }

                    //calcular group by
                    var groupBy = GetGroupByModelos(entity.DashboardTabItemModelo.ToList());

                    //calcular where
                    var sqlWhereSql = GetWhere(sql);
                    // The same WHERE placement as in the Tipo 3/4 branch: AND at SQL_WHERE_END
                    // when the stored SQL has a WHERE region, otherwise a new WHERE at the end.
                    if (!string.IsNullOrWhiteSpace(sqlWhere))
                    {
                        if (!string.IsNullOrEmpty(sqlWhereSql) && sqlWhereSql != "\n" && sqlWhereSql.Contains("WHERE"))
                        {
                            sql = sql.Replace(SQL_WHERE_END, " AND " + sqlWhere);
                        }
                        else
                        {
                            sql = sql + " WHERE " + sqlWhere;
                        }
                    }

                    //top
                    string select2 = "";
                    // LimitarRegistros becomes a "TOP n " prefix placed before the axis
                    // expression.
                    if (entity.LimitarRegistros)
                    {
                        select2 = string.Format("TOP {0} ", entity.LimitarRegistrosQuantidade);
                    }

                    //order
                    string nomeGrafico = "Nome";
                    if (tipoSegundoCampo == (byte)Enumerador.Bi.TipoDadosCampo.Enumerador)
                    {
                        nomeGrafico = "TipoByte";
                    }

                    //verificar se vai concatenar item do eixo x
                    if (chartPossoAgruparItem && carregarGroupBy.Contains(","))
                    {
                        // Several comma-separated argument columns are concatenated into one
                        // label: "A,B" becomes "(A + ' - ' + B)".
                        var carregarGroupByArray = carregarGroupBy.Split(',');
                        carregarGroupBy = "(";
                        foreach (string item in carregarGroupByArray)
                        {
                            if (carregarGroupBy != "(")
                            {
                                carregarGroupBy += " + ' - ' + ";
                            }

                            carregarGroupBy += item;
                        }

                        carregarGroupBy += ")";
                    }

                    //campo grafico
                    string campoGrafico = "";
                    // Series aliases are numbered from 1 in the order the Valor models appear.
                    byte i = 1;
                    foreach (CamposViewModel campo in campos)
                    {
                        if (!string.IsNullOrEmpty(campoGrafico))
                        {
                            campoGrafico += ", ";
                        }

                        string nomeCampo = string.Format("EixoY{0}", i);
                        // A COUNT series is aliased EixoYInteiroN so it maps to an integer
                        // property, and it sets logicoArgumento in the response. CampoAssociado
                        // records the alias on the column description for the client.
                        if (campo.Agregado.Contains("COUNT"))
                        {
                            nomeCampo = string.Format("EixoYInteiro{0}", i);
                            logicoArgumento = true;
                        }

                        campoGrafico += string.Format("{0} AS {1}", campo.Agregado, nomeCampo);
                        campo.CampoAssociado = nomeCampo;
                        i = (byte)(i + 1);
                    }

                    // With select2 "TOP 10 ", axis Cidade and a Soma series on Valor, the list is
                    // "TOP 10  Cidade AS Nome, COALESCE(SUM(Valor),0)  AS EixoY1". A Categoria
                    // model adds ", CONVERT(VARCHAR, <expr>, 120) AS Categoria".
                    string SQLCampo = string.Format("{2} {0} AS {3}, {1}", carregarGroupBy, campoGrafico, select2, nomeGrafico);
                    if (!string.IsNullOrEmpty(chartCampoData))
                    {
                        SQLCampo = string.Format("{3} {0} AS {4}, {1}, CONVERT(VARCHAR, {2}, 120) AS Categoria", carregarGroupBy, campoGrafico, chartCampoData, select2, nomeGrafico);
                        campos2.Add(chartCampoData);
                    }

                    campos2.AddRange(entity.DashboardTabItemFiltro.Select(s => s.DashboardResultadoFiltro.Nome));

                    var joins = GetJoins(entity.DashboardResultado, campos2);
                    sql = sql.Replace(SQL_JOIN, joins);
                    sql = sql.Replace(SQL_SELECT, SQLCampo);

                    //substituir as constantes
                    LimpaConstantesSQL(ref sql);

                    // GROUP BY and ORDER BY on the axis alias are appended after the placeholders
                    // are removed, so the stored SQL must end at a point where these clauses may
                    // follow.
                    sql = sql + groupBy;
                    sql = sql + " ORDER BY " + nomeGrafico;

                    // GraficoViewModel is filled by matching the aliases Nome, TipoByte, EixoYn,
                    // EixoYInteiroN and Categoria to its property names.
                    var lista = context.Database.SqlQuery<GraficoViewModel>(sql).ToList();
                    foreach (GraficoViewModel item in lista)
                    {
                        // Empty labels become "Sem resposta". A positive value in the first
                        // integer series is copied into EixoY1, so clients read one property for
                        // series 1.
                        if (string.IsNullOrEmpty(item.Nome))
                        {
                            item.Nome = "Sem resposta";
                        }

                        if (item.EixoYInteiro1 > 0)
                        {
                            item.EixoY1 = item.EixoYInteiro1;
                        }
                    }

                    //formatação da data referencia/argumento
                    foreach (DashboardTabItemModelo item in entity.DashboardTabItemModelo)
                    {
                        // Date axes are relabelled after the query. Agrupamento 5 goes through
                        // GetDataFormatoDiaSemana, 1 through GetDataFormatoMes and 3 through
                        // GetDataFormatoMesAno. Models of Tipo 1 relabel Nome, and models of Tipo
                        // 2 relabel Categoria.
                        if (item.DashboardResultadoCampo != null)
                        {
                            if (item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
                            {
                                if (item.Agrupamento == 5)
                                {
                                    if (item.Tipo == 1)
                                    {
                                        lista.ForEach(x => { x.Nome = GetDataFormatoDiaSemana(x.Nome); });
                                    }
                                    else if (item.Tipo == 2)
                                    {
                                        lista.ForEach(x => { x.Categoria = GetDataFormatoDiaSemana(x.Categoria); });
                                    }
                                }
                                else if (item.Agrupamento == 1)
                                {
                                    if (item.Tipo == 1)
                                    {
                                        lista.ForEach(x => { x.Nome = GetDataFormatoMes(Convert.ToByte(x.Nome)); });
                                    }
                                    else if (item.Tipo == 2)
                                    {
                                        lista.ForEach(x => { x.Categoria = GetDataFormatoMes(Convert.ToByte(x.Categoria)); });
                                    }
                                }
                                else if (item.Agrupamento == 3)
                                {
                                    if (item.Tipo == 1)
                                    {
                                        lista.ForEach(x => { x.Nome = GetDataFormatoMesAno(x.Nome); });
                                    }
                                    else if (item.Tipo == 2)
                                    {
                                        lista.ForEach(x => { x.Categoria = GetDataFormatoMesAno(x.Categoria); });
                                    }
                                }
                            }
                            else if (item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Enumerador)
                            {
                                // Enumerator columns replace Nome with the text that
                                // EnumeradorDinamicoViewModel returns for the row's TipoByte.
                                lista.ForEach(x => { x.Nome = EnumeradorDinamicoViewModel.Valor(item.DashboardResultadoCampo.NomeParametro, x.TipoByte); });
                            }
                        }
                    }

                    //enumerador no segundo parametro
                    if (tipoSegundoCampo == (byte)Enumerador.Bi.TipoDadosCampo.Enumerador && !enumeradorSQLArgumento.ToUpper().Contains("SELECT"))
                    {
                        // When the argument's NomeParametro does not contain SELECT, the axis
                        // labels are translated once more from TipoByte through
                        // EnumeradorDinamicoViewModel.
                        lista.ForEach(x => { x.Nome = EnumeradorDinamicoViewModel.Valor(enumeradorSQLArgumento, x.TipoByte); });
                    }


                    retorno = lista;
                }
                else if (entity.Tipo == 2 || entity.Tipo == 5 || entity.Tipo == 6)
                {
                    //join
                    if (entity.DashboardResultado.Tipo == (byte)Enumerador.Bi.DashboardResultadoTipo.SelectPersonalizado)
                    {
                        // For a SelectPersonalizado result with no extra columns collected, the
                        // SELECT list is rebuilt from camposSelect by turning each FieldName back
                        // into a dotted column. For example, T_Col gives "T.Col AS T_Col".
                        if (string.IsNullOrEmpty(campoBackup))
                        {
                            foreach (CamposViewModel campo in camposSelect)
                            {
                                if (!string.IsNullOrEmpty(campoBackup))
                                {
                                    campoBackup += ", ";
                                }

                                if (!string.IsNullOrEmpty(campo.FieldName))
                                {
                                    var nomeRetornado = campo.FieldName.Replace("_", ".");
                                    campoBackup = campoBackup + nomeRetornado + " AS " + campo.FieldName;
                                }
                            }
                        }

                        if (entity.LimitarRegistros)
                        {
                            sql = sql.Replace(SQL_SELECT, string.Format("TOP {0} ", entity.LimitarRegistrosQuantidade) + campoBackup);
                        }
                        else
                        {
                            sql = sql.Replace(SQL_SELECT, campoBackup);
                        }

                        // Besides appending at SQL_WHERE_END or adding a new WHERE, this path can
                        // place the conditions at a SQL_WHERE_AND marker when the stored SQL has
                        // no WHERE region.
                        var sqlWhereSql = GetWhere(sql);
                        if (!string.IsNullOrWhiteSpace(sqlWhere))
                        {
                            if (!string.IsNullOrEmpty(sqlWhereSql) && sqlWhereSql.Contains("WHERE"))
                            {
                                sql = sql.Replace(SQL_WHERE_END, " AND " + sqlWhere);
                            }
                            else if (sql.Contains(SQL_WHERE_AND))
                            {
                                sql = sql.Replace(SQL_WHERE_AND, " AND " + sqlWhere);
                            }
                            else
                            {
                                sql = sql + " WHERE " + sqlWhere;
                            }
                        }

                        //se existir algum campo que tenha o group by, tem que colocar em todos os campos no group by
                        var existeGroupBy = false;
                        // When any field is aggregated, GROUP BY lists every non-aggregated column
                        // collected in campoBackupGroupBy.
                        if (entity.DashboardTabItemCampo.Any(a => a.Agrupar))
                        {
                            sql = sql + " GROUP BY " + campoBackupGroupBy;
                            existeGroupBy = true;
                        }

                        //ordenar somente por um campo do resultado, porque o nome vai direto no ORDER BY
                        if (!string.IsNullOrEmpty(entity.CampoOrdenacao) && entity.DashboardResultado.DashboardResultadoCampo.Any(a => string.Equals(a.Nome, entity.CampoOrdenacao, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Ordering is applied only when CampoOrdenacao names a column of the
                            // result, compared case-insensitively. Under GROUP BY the underscore
                            // alias is used instead of the dotted name.
                            string nome = entity.CampoOrdenacao;
                            if (existeGroupBy)
                            {
                                nome = entity.CampoOrdenacao.Replace(".", "_");
                            }

                            sql += string.Format(" ORDER BY {0}", nome);
                            campos2.Add(nome);
                            if (entity.OrdernacaoDecrescente)
                            {
                                sql += " DESC";
                            }
                        }
                    }
                    else if (entity.DashboardResultado.Tipo == (byte)Enumerador.Bi.DashboardResultadoTipo.Comparativo)
                    {
                        // Comparativo results put the first two date conditions into their
                        // placeholders, the remaining conditions at SQL_WHERE_AND, and the three
                        // alias variants into the SELECT placeholders.
                        sql = sql.Replace(SQL_WHERE_FILTRO1, sqlWhereFiltro1);
                        sql = sql.Replace(SQL_WHERE_FILTRO2, sqlWhereFiltro2);
                        if (!string.IsNullOrEmpty(sqlWhere))
                        {
                            sql = sql.Replace(SQL_WHERE_AND, " AND " + sqlWhere);
                        }

                        sql = sql.Replace(SQL_SELECT_COM_ALIAS, campoBackupComAlias);
                        sql = sql.Replace(SQL_SELECT_SEM_ALIAS, campoBackupSemAlias);
                        sql = sql.Replace(SQL_SELECT_SOMENTE_ALIAS, campoBackupSomenteAlias);
                    }

                    //campo alias para pivot e data grid
                    campos2.AddRange(camposSelect.Select(s => s.FieldName).ToList());

                    campos2.AddRange(entity.DashboardTabItemFiltro.Select(s => s.DashboardResultadoFiltro.Nome));

                    //subbistituir os joins
                    var joins = GetJoins(entity.DashboardResultado, campos2);
                    sql = sql.Replace(SQL_JOIN, joins);

                    //substituir as constantes
                    LimpaConstantesSQL(ref sql);

                    // The non-generic SqlQuery fills instances of the runtime type by matching
                    // column names to the emitted property names. The query runs while dados is
                    // enumerated.
                    var dados = context.Database.SqlQuery(calculoObj, sql);
                    int sequencia = 1;
                    foreach (var dado in dados)
                    {
                        dynamic expando = new ExpandoObject();
                        var d = expando as IDictionary<string, object>;
                        foreach (CamposViewModel campo in camposSelect)
                        {
                            // The row key is Nome, or FieldName once an alert has given the column
                            // a CellTemplate. CellTemplate is stored on the shared column object,
                            // so that choice carries over to later rows.
                            string campoNome = (string.IsNullOrEmpty(campo.CellTemplate)) ? campo.Nome : campo.FieldName;
                            if (campo.Calculavel)
                            {
                                // Computed columns put each child column's row value into the
                                // formula and evaluate the text with Texto.CalculoFormula. With a
                                // formula of plain names " T.A / T.B" and values 10 and 4, the
                                // text becomes " 10 / 4".
                                var formuCal = campo.CalculavelFormula;
                                foreach (string c in campo.CalculavelFilhos)
                                {
                                    //pegar os valor correto
                                    var resultado = Convert.ToDecimal(dado.GetType().GetProperty(c).GetValue(dado, null));
                                    var nomeCampoAux = c.Replace("_", ".");
                                    formuCal = formuCal.Replace(nomeCampoAux, resultado.ToString());
                                }

                                d[campoNome] = Texto.CalculoFormula(formuCal);
                            }
                            else
                            {
                                // Regular columns find their field by CampoID to format the value
                                // and to apply alerts.
                                var campoEntity = entity.DashboardTabItemCampo.FirstOrDefault(x => x.ID == campo.CampoID);
                                if (campoEntity != null)
                                {
                                    //aplicar formatacao
                                    string valor = GetFormatacao(campoEntity, dado, entity, d);

                                    //verifica o status de alerta
                                    if (campoEntity.DashboardTabItemCampoAlerta.Any())
                                    {
                                        // When an alert matches, GetAlerta returns a template, and
                                        // the row gets an extra "<column>Cor" entry holding the
                                        // alert colour that the template binds to.
                                        var alertaMelhor = GetAlerta(campoEntity.DashboardTabItemCampoAlerta.ToList(), campoEntity, dado);
                                        campo.CellTemplate = alertaMelhor.CellTemplate;
                                        if (!string.IsNullOrEmpty(alertaMelhor.CellTemplate))
                                        {
                                            var novoCampo = alertaMelhor.ColunaCor;
                                            d[novoCampo] = alertaMelhor.Cor;
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(campo.CellClass) || !string.IsNullOrEmpty(campo.CellTemplate))
                                    { //adicionar o campo com cor
                                        var campoAux = GetCampo(campoEntity, "") + "Cor";
                                    }

                                    // Decimal columns store the raw decimal under the key instead
                                    // of the formatted text. For non-Tabela items, GetFormatacao
                                    // has already added a "<column>SemFormatacao" entry.
                                    if (campoEntity.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                                    {
                                        d[campoNome] = Convert.ToDecimal(dado.GetType().GetProperty(campo.FieldName).GetValue(dado, null));
                                    }
                                    else
                                    {
                                        d[campoNome] = valor;
                                    }
                                }
                            }
                        }


                        // The Sequencia entry holds the 1-based position of the row in the query
                        // result.
                        if (entity.ColocarSequencia)
                        {
                            var seqeuncialNome = "Sequencia";
                            d[seqeuncialNome] = sequencia;
                        }


                        sequencia++;
                        objetos.Add(expando);
                    }

                    //pronto para montar de acordo com o tipo que vou trabalhar
                    campos = camposSelect;
                }
                else if (entity.Tipo == 7)
                {
                    //link
                    return new
                    {
                        Configuracoes = new
                        {
                            TextoAlinhamento = entity.TextoAlinhamento,
                            TextoFonte = entity.TextoFonte,
                            TextoHiperLink = entity.TextoHiperLink,
                            TextoHiperLinkUrl = entity.TextoHiperLinkUrl,
                            TextoItalico = entity.TextoItalico,
                            TextoNegrito = entity.TextoNegrito,
                            TextoTamanho = entity.TextoTamanho,
                            TextoUnderline = entity.TextoUnderline,
                        }
                    };
                }
                else if (entity.Tipo == 8)
                {
                    //image
                    return new
                    {
                        Configuracoes = new
                        {
                            Imagem = entity.Imagem
                        }
                    };
                }

                // Common response for types 0 to 6. Linhas holds rows (filled only for 2, 5 and
                // 6), Colunas the column descriptions, Retorno the type-specific object, and
                // Largura the stored column widths.
                var returnType = new
                {
                    Tipo = entity.Tipo,
                    Linhas = objetos,
                    Colunas = campos,
                    CampoAssociado = colunas,
                    Retorno = retorno,
                    Largura = entity.ColunasLargura,
                    LogicoArgumento = logicoArgumento
                };

                return returnType;
            }
            catch (Exception ex)
            {
                // Failures are returned rather than thrown. A missing item, for instance, returns
                // "Erro: Resultado não encontrado".
                return "Erro: " + ex.Message;
            }

        }

        /// <summary>
        /// Reads one field's value from a materialised row by reflection, using the underscore name
        /// from GetCampo, and returns display text that depends on the column's data type. For
        /// Decimal columns of non-Tabela items it also stores the raw value in the row dictionary
        /// under "&lt;column&gt;SemFormatacao".
        /// </summary>
        public string GetFormatacao(DashboardTabItemCampo campoTabela, object item, DashboardTabItem tabItem, IDictionary<string, object> linha)
        {
            //pegar o campo
            string campo = GetCampo(campoTabela);

            byte tipoDado = campoTabela.DashboardResultadoCampo.Tipo;
            decimal valorDecimal = 0;

            // Aggregated fields with AgruparTipo 1 return their raw value as text before any type
            // formatting. A null value falls through to the normal handling.
            if (campoTabela.Agrupar && campoTabela.AgruparTipo == 1)
            {
                var nulo = item.GetType().GetProperty(campo).GetValue(item);
                if(nulo != null)
                {
                    return nulo.ToString();
                }
            }


            // A null decimal becomes 0 through Convert.ToDecimal before it is formatted.
            if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
            {
                valorDecimal = Convert.ToDecimal(item.GetType().GetProperty(campo).GetValue(item, null));

                //se for grid não coloca o asterisco para maximizar o tamanho do campo
                if (tabItem.Tipo != (byte)Enumerador.Bi.ResultadoTipo.Tabela)
                {
                    string campoAdicionar = campo + "SemFormatacao";
                    linha[campoAdicionar] = valorDecimal;
                }

                // Moeda prefixes "R$ " and Porcentagem appends " %" to the current culture's "N"
                // rendering of the value.
                if (campoTabela.Formato == (byte)Enumerador.Bi.FormatacaoCampo.Moeda)
                {
                    return "R$ " + valorDecimal.ToString("N");
                }
                else if (campoTabela.Formato == (byte)Enumerador.Bi.FormatacaoCampo.Porcentagem)
                {
                    return valorDecimal.ToString("N") + " %";
                }
                else
                {
                    return valorDecimal.ToString("N");
                }
            }
            else if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Data || tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
            {
                // A null date becomes DateTime.MinValue through Convert.ToDateTime and is then
                // formatted by GetDataFormato.
                DateTime data = Convert.ToDateTime(item.GetType().GetProperty(campo).GetValue(item, null));
                return GetDataFormato(data, campoTabela.Formato);
            }
            else if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Hora)
            {
                var valor = item.GetType().GetProperty(campo).GetValue(item);
                if (valor == null)
                {
                    return "";
                }

                // Hora values are parsed from their text and shown as hours and minutes, so
                // "13:45:00" becomes "13:45". A null value gives "".
                return TimeSpan.Parse(valor.ToString()).ToString(@"hh\:mm");
            }
            else if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Booleano)
            {
                // Convert.ToBoolean turns null into false, so a missing value shows "Não".
                var valor = Convert.ToBoolean(item.GetType().GetProperty(campo).GetValue(item, null));
                if (!valor)
                {
                    return "Não";
                }
                else
                {
                    return "Sim";
                }
            }
            else if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Enumerador)
            {
                // Enumerator values are converted to byte, or passed as null, and translated using
                // the enumerator named in NomeParametro.
                object valorDado = null;
                if (item.GetType().GetProperty(campo).GetValue(item, null) != null)
                {
                    valorDado = Convert.ToByte(item.GetType().GetProperty(campo).GetValue(item, null));
                }

                return EnumeradorDinamicoViewModel.Valor(campoTabela.DashboardResultadoCampo.NomeParametro, valorDado);
            }
            else if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.EnumeradorInteiro)
            {
                short valorDado = Convert.ToInt16(item.GetType().GetProperty(campo).GetValue(item, null));
                return EnumeradorDinamicoViewModel.Valor(campoTabela.DashboardResultadoCampo.NomeParametro, valorDado);
            }
            else
            {
                //verifica se não é do campo SELECT, pq se for tem que verificar se o campo estiver nulo, pq se for campo de tabela relacionada, ele retorna nulo e dar erro
                if (!campoTabela.DashboardResultadoCampo.EstaNoSelect)
                {
                    // For any other type, the value's text is returned only when the column is
                    // outside the stored SELECT and not null. Every other case ends with the empty
                    // string below.
                    var valor = item.GetType().GetProperty(campo).GetValue(item, null);
                    if (valor != null)
                    {
                        return valor.ToString();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Formats the value of the field whose DashboardResultadoCampoID equals campoId. The
        /// property is read by the column's Nome as stored, dots included. Decimals use "N", dates
        /// use "dd/MM/yyyy", and anything else uses ToString. When the item has no such field, the
        /// text "Campo não encontrado" is returned instead of an error.
        /// </summary>
        public string GetWidget(DashboardTabItem tabItem, long campoId, object item)
        {
            //Titulo1
            var campoBusca = tabItem.DashboardTabItemCampo.FirstOrDefault(x => x.DashboardResultadoCampoID == campoId);
            if (campoBusca == null)
            {
                return "Campo não encontrado";
            }

            string titulo = "";
            if (campoBusca.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
            {
                titulo = Convert.ToDecimal(item.GetType().GetProperty(campoBusca.DashboardResultadoCampo.Nome).GetValue(item, null)).ToString("N");
            }
            else if (campoBusca.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data)
            {
                titulo = Convert.ToDateTime(item.GetType().GetProperty(campoBusca.DashboardResultadoCampo.Nome).GetValue(item, null)).ToString("dd/MM/yyyy");
            }
            else
            {
                titulo = item.GetType().GetProperty(campoBusca.DashboardResultadoCampo.Nome).GetValue(item, null).ToString();
            }


            return titulo;

        }

        /// <summary>
        /// Tests a field's alerts against one row in Ordenacao order and returns the first match,
        /// with a ui-grid cell template bound to "&lt;column&gt;Cor". Only Decimal columns with
        /// alert types Etiqueta, ColorirCorFundo and ColorirCorTexto are tested. An exception
        /// inside one alert, such as a missing property or an unparsable ValorInicio, just moves on
        /// to the next alert.
        /// </summary>
        public AlertaViewModel GetAlerta(List<DashboardTabItemCampoAlerta> alertas, DashboardTabItemCampo campoTabela, object item)
        {
            AlertaViewModel retorno = new AlertaViewModel();


            var alertado = false;
            var campo = GetCampo(campoTabela);

            foreach (var alerta in alertas.OrderBy(x => x.Ordenacao))
            {
                try
                {
                    var tipoDado = alerta.DashboardResultadoCampo.Tipo;
                    if (tipoDado == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                    {
                        if (alerta.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.Etiqueta || alerta.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.ColorirCorFundo || alerta.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.ColorirCorTexto)
                        {
                            // The alert's own column, which can differ from the field's column, is
                            // read from the row under its underscore name.
                            var campoAux = alerta.DashboardResultadoCampo.Nome.Replace(".", "_");
                            var valorPrecisa = Convert.ToDecimal(item.GetType().GetProperty(campoAux).GetValue(item, null));
                            var valorInicio = Convert.ToDecimal(alerta.ValorInicio);
                            var valorFim = Convert.ToDecimal(alerta.ValorFim);

                            // Start rule: E requires equality with ValorInicio, ENegativo a value
                            // below zero, EMaiorQue a greater value and EMaiorQueOuIgualA a
                            // greater or equal one. Any other outcome skips the alert.
                            if (alerta.RegraInicio == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraInicio.E && valorPrecisa == valorInicio)
                            {
                                alertado = true;
                            }
                            else if (alerta.RegraInicio == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraInicio.ENegativo && valorPrecisa < 0)
                            {
                                alertado = true;
                            }
                            else if (alerta.RegraInicio == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraInicio.EMaiorQue && valorPrecisa > valorInicio)
                            {
                                alertado = true;
                            }
                            else if (alerta.RegraInicio == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraInicio.EMaiorQueOuIgualA && valorPrecisa >= valorInicio)
                            {
                                alertado = true;
                            }
                            else
                            {
                                alertado = false;
                                continue;
                            }


                            // The end rule is tested unless the start rule is ENegativo or
                            // RegraFim is Infinito. For example, start EMaiorQue 10 with end
                            // EMenorQue 20 matches 15 but not 25.
                            if (alerta.RegraInicio != (byte)Enumerador.Bi.DashboardTabItemAlertaRegraInicio.ENegativo && alerta.RegraFim != (byte)Enumerador.Bi.DashboardTabItemAlertaRegraFim.Infinito)
                            {
                                if (alerta.RegraFim == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraFim.EMenorQue && valorPrecisa < valorFim)
                                {
                                    alertado = true;
                                }
                                else if (alerta.RegraFim == (byte)Enumerador.Bi.DashboardTabItemAlertaRegraFim.EMenorQueOuIgualA && valorPrecisa <= valorFim)
                                {
                                    alertado = true;
                                }
                                else
                                {
                                    alertado = false;
                                    continue;
                                }
                            }


                            // This point is reached only by an alert that passed both rules. Its
                            // Tipo and Cor are kept, and the break stops at this first match.
                            retorno.Tipo = alerta.Tipo;
                            retorno.Cor = alerta.Cor;

                            if (alertado)
                            {
                                break;
                            }
                        }
                    }
                }
                catch
                {

                }
            }

            // Templates use ui-grid's {{row.entity.X}} bindings. The colour comes from the
            // "<column>Cor" entry that GetObjeto adds to the row, and the text from the column
            // itself.
            if (alertado)
            {
                retorno.ColunaCor = campo + "Cor";
                var campoLinhaT = "{{row.entity." + retorno.ColunaCor + "}}";
                var campoTitulo = "{{row.entity." + campo + "}}";
                string celula = "";
                if (retorno.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.Etiqueta)
                {
                    celula = string.Format("<div class=\"alignCell\" style=\"margin-left:10px; margin-top:5px\"><span ><i class=\"fa fa-circle\" style=\"color: {0} !important;\"></i> {1}</span></div>", campoLinhaT, campoTitulo);
                }
                else if (retorno.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.ColorirCorFundo)
                {
                    celula = string.Format("<div class=\"ui-grid-cell-contents\" style=\"font-weight: bold !important;color: black; background-color: {0} !important;color: white !important;\">{1}</div>", campoLinhaT, campoTitulo);
                }
                else if (retorno.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.ColorirCorTexto)
                {
                    celula = string.Format("<div class=\"ui-grid-cell-contents\" style=\"font-weight: bold !important;color: {0} !important;\">{1}</div>", campoLinhaT, campoTitulo);
                }
                else if (retorno.Tipo == (byte)Enumerador.Bi.DashboardTabItemAlertaTipo.Barra) //barra progresso
                {
                    celula = string.Format("<div class=\"ui-grid-cell-contents\" style=\"background-color: {0} !important;\">{1}</div>", campoLinhaT, campoTitulo);
                }

                retorno.CellTemplate = celula;
            }


            return retorno;
        }

        /// <summary>
        /// Wraps a column in the SQL aggregate chosen by tipo, optionally appending an alias. For
        /// column types other than Decimal the result is cast to DECIMAL(36,2), except for COUNT.
        /// An unknown tipo returns the bare expression without any alias.
        /// </summary>
        public string GetAgregacaoValor(byte tipo, string campo, bool colocarApelido = true, string apelido = "", byte tipoCampo = (byte)Enumerador.Bi.TipoDadosCampo.Decimal, string parametro = "")
        {
            // A dotted name supplies a default alias from the part after the first dot: T.Valor
            // gives " AS Valor". A caller-supplied alias is used as given, without AS, and
            // colocarApelido false removes either.
            if (string.IsNullOrEmpty(apelido) && campo.Contains("."))
            {
                var campoArray = campo.Split('.');
                if (campoArray.Any())
                {
                    apelido = " AS " + campoArray[1];
                }
            }

            if (!colocarApelido)
            {
                apelido = "";
            }

            //quando passa array como nome para campo calculado, tem que pegar o enumerador para usar no sql
            if (!string.IsNullOrEmpty(parametro))
            {
                // A non-empty parametro replaces the column expression. GetCamposNaoSelect passes
                // NomeParametro here for enumerator-model columns.
                campo = parametro;
            }


            string cast = "";
            string castfim = "";
            if (tipoCampo != (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
            {
                cast = "CAST(";
                castfim = "AS DECIMAL(36,2))";
            }

            if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Soma)
            {
                // Only SUM is wrapped in COALESCE. Soma on T.Qtd with an Inteiro column and no
                // alias gives "CAST(COALESCE(SUM(T.Qtd),0)AS DECIMAL(36,2)) ".
                return cast + "COALESCE(SUM(" + campo + "),0)" + castfim + " " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Contar)
            {
                // COUNT is never cast, so callers can recognise it by the text "COUNT" and read it
                // as an integer.
                return "COUNT(" + campo + ") " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Minimo)
            {
                return cast + "MIN(" + campo + ")" + castfim + " " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Maximo)
            {
                return cast + "MAX(" + campo + ")" + castfim + " " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Media)
            {
                return cast + "AVG(" + campo + ")" + castfim + " " + apelido;
            }

            return campo;
        }

        /// <summary>
        /// Turns a date column into a VARCHAR expression for the chosen grouping, using SQL Server
        /// FORMAT and CONVERT style 103, with the same alias rules as GetAgregacaoValor. An unknown
        /// tipo returns an empty string.
        /// </summary>
        public string GetAgregacaoData(byte tipo, string campo, bool colocarApelido = true, string apelido = "")
        {
            if (string.IsNullOrEmpty(apelido) && campo.Contains("."))
            {
                var campoArray = campo.Split('.');
                if (campoArray.Any())
                {
                    apelido = " AS " + campoArray[1];
                }
            }

            if (!colocarApelido)
            {
                apelido = "";
            }

            if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Ano)
            {
                return "CONVERT(VARCHAR, FORMAT(" + campo + ", 'yyyy'), 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Dia)
            {
                return "CONVERT(VARCHAR, FORMAT(" + campo + ", 'dd'), 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.DiaCompleto)
            {
                return "CONVERT(VARCHAR, " + campo + ", 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Mes)
            {
                return "CONVERT(VARCHAR, FORMAT(" + campo + ", 'MM'), 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.MesAno)
            {
                // The month and year text produced here, such as "07/1999", is what
                // GetDataFormatoMesAno splits on "/" after the query.
                return "CONVERT(VARCHAR, FORMAT(" + campo + ", 'MM/yyyy'), 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.DiaSemana)
            {
                // DATENAME returns weekday names in the SQL Server session language, while
                // GetDataFormatoDiaSemana maps only the English names.
                return "CONVERT(VARCHAR, DATENAME(dw," + campo + ") , 103) " + apelido;
            }
            else if (tipo == (byte)Enumerador.Bi.TipoCampoAgrupar.Hora)
            {
                return "CONVERT(VARCHAR, FORMAT(" + campo + ", 'HH'), 103) " + apelido;
            }

            return "";
        }

        /// <summary>
        /// Maps English weekday names to Portuguese labels. Any other input, including names in
        /// another language, returns "".
        /// </summary>
        public string GetDataFormatoDiaSemana(string dia)
        {
            string retorno = "";

            switch (dia)
            {
                case "Monday":
                    retorno = "Segunda-Feira";
                    break;
                case "Tuesday":
                    retorno = "Terça-Feira";
                    break;
                case "Wednesday":
                    retorno = "Quarta-Feira";
                    break;
                case "Thursday":
                    retorno = "Quinta-Feira";
                    break;
                case "Friday":
                    retorno = "Sexta-Feira";
                    break;
                case "Saturday":
                    retorno = "Sábado";
                    break;
                case "Sunday":
                    retorno = "Domingo";
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// Maps a month number to its Portuguese name. A value outside 1..12 returns "".
        /// </summary>
        public string GetDataFormatoMes(byte mes)
        {
            string retorno = "";

            switch (mes)
            {
                case 1:
                    retorno = "Janeiro";
                    break;
                case 2:
                    retorno = "Fevereiro";
                    break;
                case 3:
                    retorno = "Março";
                    break;
                case 4:
                    retorno = "Abril";
                    break;
                case 5:
                    retorno = "Maio";
                    break;
                case 6:
                    retorno = "Junho";
                    break;
                case 7:
                    retorno = "Julho";
                    break;
                case 8:
                    retorno = "Agosto";
                    break;
                case 9:
                    retorno = "Setembro";
                    break;
                case 10:
                    retorno = "Outubro";
                    break;
                case 11:
                    retorno = "Novembro";
                    break;
                case 12:
                    retorno = "Dezembro";
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// Splits month and year text on "/", converts the month to a name and keeps the numeric
        /// year. Text without "/" or with non-numeric parts throws, and an unknown month leaves
        /// only "/" followed by the year.
        /// </summary>
        public string GetDataFormatoMesAno(string mesAno)
        {
            var mesAnoArray = mesAno.Split('/');
            byte mes = Convert.ToByte(mesAnoArray[0]);
            Int16 ano = Convert.ToInt16(mesAnoArray[1]);
            string retorno = "";

            switch (mes)
            {
                case 1:
                    retorno = "Janeiro";
                    break;
                case 2:
                    retorno = "Fevereiro";
                    break;
                case 3:
                    retorno = "Março";
                    break;
                case 4:
                    retorno = "Abril";
                    break;
                case 5:
                    retorno = "Maio";
                    break;
                case 6:
                    retorno = "Junho";
                    break;
                case 7:
                    retorno = "Julho";
                    break;
                case 8:
                    retorno = "Agosto";
                    break;
                case 9:
                    retorno = "Setembro";
                    break;
                case 10:
                    retorno = "Outubro";
                    break;
                case 11:
                    retorno = "Novembro";
                    break;
                case 12:
                    retorno = "Dezembro";
                    break;
            }

            return retorno + "/" + ano.ToString();

        }

        /// <summary>
        /// Formats a date according to the field's FormatacaoCampo value. Year, day and month come
        /// out as plain numbers, and DataPorExtenso uses the long date pattern "D". Every other
        /// value falls back to the current culture's short date.
        /// </summary>
        public string GetDataFormato(DateTime data, byte tipo)
        {
            string retorno = "";
            switch (tipo)
            {
                case (byte)Enumerador.Bi.FormatacaoCampo.CampoAno:
                    retorno = data.Year.ToString();
                    break;
                case (byte)Enumerador.Bi.FormatacaoCampo.DataHora:
                    retorno = data.ToString("dd/MM/yyyy HH:mm");
                    break;
                case (byte)Enumerador.Bi.FormatacaoCampo.DataPorExtenso:
                    retorno = data.ToString("D");
                    break;
                case (byte)Enumerador.Bi.FormatacaoCampo.Dia:
                    retorno = data.Day.ToString();
                    break;
                case (byte)Enumerador.Bi.FormatacaoCampo.Mes:
                    retorno = data.Month.ToString();
                    break;
                case (byte)Enumerador.Bi.FormatacaoCampo.MesAno:
                    retorno = data.ToString("MM/yyyy");
                    break;
                default:
                    retorno = data.ToShortDateString();
                    break;

            }

            return retorno;
        }

        /// <summary>
        /// Builds the chart's GROUP BY from the models that have a column. Date columns use the
        /// same expression as GetAgregacaoData puts in the SELECT, decimal columns are used only
        /// when Agrupamento is 5, and other types use the raw column. For example, a text argument
        /// T.Cidade plus a summed decimal T.Valor gives " GROUP BY T.Cidade"; with nothing to
        /// group, it returns "".
        /// </summary>
        public string GetGroupByModelos(List<DashboardTabItemModelo> modelos)
        {
            string campo = "";
            foreach (DashboardTabItemModelo item in modelos)
            {
                if (item.DashboardResultadoCampo != null)
                {
                    // Columns whose name contains ".ID" are left out of the grouping.
                    if (!item.DashboardResultadoCampo.Nome.Contains(".ID"))
                    {
                        var campoSql = "";
                        if (item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
                        {
                            campoSql = GetAgregacaoData(item.Agrupamento, item.DashboardResultadoCampo.Nome, false);
                        }
                        else if (item.DashboardResultadoCampo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                        {
                            if (item.Agrupamento == 5)
                            {
                                campoSql = item.DashboardResultadoCampo.Nome;
                            }
                        }
                        else
                        {
                            campoSql = item.DashboardResultadoCampo.Nome;
                        }

                        // A comma is added only between two non-empty entries, so skipped decimal
                        // columns leave no stray separator.
                        if (!string.IsNullOrEmpty(campoSql) && !string.IsNullOrEmpty(campo))
                        {
                            campo += " ,";
                        }
                        campo += campoSql;
                    }
                }
            }

            if (string.IsNullOrEmpty(campo))
            {
                return "";
            }

            return " GROUP BY " + campo;
        }

        /// <summary>
        /// Returns campoDefault when one is given. Otherwise it returns the column name with dots
        /// replaced by underscores, matching the alias and property names used in GetObjeto.
        /// </summary>
        public string GetCampo(DashboardTabItemCampo campoTabela, string campoDefault = "")
        {
            if (string.IsNullOrEmpty(campoDefault))
            {
                var campo = campoTabela.DashboardResultadoCampo.Nome;
                if (campoTabela.DashboardResultadoCampo.Nome.Contains("."))
                {
                    campo = campoTabela.DashboardResultadoCampo.Nome.Replace(".", "_");
                }

                return campo;
            }
            else
            {
                return campoDefault;
            }
        }

        /// <summary>
        /// Returns the text between the first SQL_WHERE_BEGIN and the last SQL_WHERE_END, or
        /// everything after BEGIN when END is absent, and "" when BEGIN is missing. Callers only
        /// test whether the result contains "WHERE", to choose between adding conditions with AND
        /// and opening a new WHERE.
        /// </summary>
        public string GetWhere(string sql)
        {
            if (sql.Contains(SQL_WHERE_BEGIN) && sql.Contains(SQL_WHERE_BEGIN))
            {
                var inicio = sql.IndexOf(SQL_WHERE_BEGIN) + SQL_WHERE_BEGIN.Length;
                var fim = sql.LastIndexOf(SQL_WHERE_END);
                if (fim > 0)
                {
                    return sql.Substring(inicio, fim - inicio);
                }
                else
                {
                    return sql.Substring(inicio);
                }
            }

            return "";
        }

        /// <summary>
        /// Chooses which stored JOIN clauses go into the SQL. A join is used when some listed
        /// column contains its Chave followed by "_" or ".", in any of the checked case variants,
        /// or when the column text is contained in those key forms. For example, Chave "Cli" is
        /// chosen by the column "Cli.Nome". Joins named by ChaveDependente are appended before the
        /// join that needs them.
        /// </summary>
        public string GetJoins(DashboardResultado dashboardResultado, List<string> campos)
        {
            var sb = new StringBuilder("");
            List<long> joinsUtilizar = new List<long>();
            foreach (DashboardResultadoJoin join in dashboardResultado.DashboardResultadoJoin)
            {
                var chaveUnderline = join.Chave + "_";
                var chaveDot = join.Chave + ".";
                foreach (string campo in campos.Where(w => !string.IsNullOrEmpty(w)))
                {
                    // The StartsWith tests in original, upper and lower case add nothing beyond
                    // the Contains tests for the exact-case key forms, but they do cover columns
                    // written in upper or lower case.
                    if (campo.StartsWith(chaveUnderline) || campo.StartsWith(chaveUnderline.ToUpper()) || campo.StartsWith(chaveUnderline.ToLower())
                        || campo.StartsWith(chaveDot) || campo.StartsWith(chaveDot.ToUpper()) || campo.StartsWith(chaveDot.ToLower())
                        || campo.Contains(chaveUnderline) || campo.Contains(chaveDot)
                        || chaveUnderline.Contains(campo) || chaveDot.Contains(campo)
                        )
                    {
                        // A join already added is not repeated, and the break stops scanning
                        // columns for it.
                        if (joinsUtilizar.Any(a => a == join.ID))
                        {
                            break;
                        }

                        if (!string.IsNullOrEmpty(join.ChaveDependente))
                        {
                            GetJoinsDependente(dashboardResultado, ref sb, ref joinsUtilizar, join.ChaveDependente);
                        }

                        sb.AppendLine(join.SQL);
                        joinsUtilizar.Add(join.ID);
                        break;
                    }
                }
            }

            // The result is padded with two spaces on each side so the inserted text does not
            // merge with the words around the placeholder.
            return "  " + sb.ToString() + "  ";
        }

        /// <summary>
        /// Adds the join whose Chave matches, after first adding its own dependency recursively.
        /// Joins already in joinsUtilizar are skipped, so a chain such as A needing B needing C is
        /// emitted in the order C, B, A.
        /// </summary>
        public void GetJoinsDependente(DashboardResultado dashboardResultado, ref StringBuilder joins, ref List<long> joinsUtilizar, string chave)
        {
            //faz um busca principal para acrescentar as joins das dependencias
            var join = dashboardResultado.DashboardResultadoJoin.FirstOrDefault(f => f.Chave == chave);
            if (join != null)
            {
                if (!joinsUtilizar.Any(a => a == join.ID))
                {
                    if (!string.IsNullOrEmpty(join.ChaveDependente))
                    {
                        GetJoinsDependente(dashboardResultado, ref joins, ref joinsUtilizar, join.ChaveDependente);
                    }

                    joins.AppendLine(join.SQL);
                    joinsUtilizar.Add(join.ID);
                }
            }
        }

        /// <summary>
        /// Removes every placeholder token still present in the SQL. The three SQL_SELECT_* tokens
        /// are removed before SQL_SELECT because SQL_SELECT is a prefix of them; replacing it first
        /// would leave fragments such as "_COM_ALIAS" in the query.
        /// </summary>
        private void LimpaConstantesSQL(ref string sql)
        {
            sql = sql.Replace(SQL_JOIN, "");
            sql = sql.Replace(SQL_SELECT_COM_ALIAS, "");
            sql = sql.Replace(SQL_SELECT_SEM_ALIAS, "");
            sql = sql.Replace(SQL_SELECT_SOMENTE_ALIAS, "");
            // By this point every SQL_SELECT_* token is gone, so removing SQL_SELECT cannot leave
            // partial tokens.
            sql = sql.Replace(SQL_SELECT, "");
            sql = sql.Replace(SQL_WHERE_BEGIN, "");
            sql = sql.Replace(SQL_WHERE_END, "");
            sql = sql.Replace(SQL_WHERE_AND, "");
            sql = sql.Replace(SQL_WHERE_FILTRO1, "");
            sql = sql.Replace(SQL_WHERE_FILTRO2, "");
        }

        /// <summary>
        /// Returns the number that Data.ObterQtdeDiasPorPeriodo gives for a period chosen by tipo,
        /// measured from now. The exceptions are the week constant, which returns 7, and the months
        /// variant, which uses Data.ObterQuantidadeMesesPorPeriodo. Null inicio and fim default to
        /// now; GetCalculo passes the period of GetObjeto's date filters.
        /// </summary>
        private int GetFuncaoValor(byte tipo, DateTime? inicio = null, DateTime? fim = null)
        {
            if (inicio == null)
            {
                inicio = DateTime.Now;
            }

            if (fim == null)
            {
                fim = DateTime.Now;
            }

            if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasAno)
            {
                inicio = new DateTime(DateTime.Now.Year, 1, 1);
                fim = new DateTime(DateTime.Now.Year, 12, 31);
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasAnoAteHoje)
            {
                inicio = new DateTime(DateTime.Now.Year, 1, 1);
                fim = DateTime.Now;
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasMes)
            {
                inicio = Data.ObterPrimeiroDiaMes(DateTime.Now);
                fim = Data.ObterUltimoDiaMes(DateTime.Now);
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasMesAteHoje)
            {
                inicio = Data.ObterPrimeiroDiaMes(DateTime.Now);
                fim = DateTime.Now;
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasSemana)
            {
                // This case returns the fixed 7 without calling any Data helper.
                return 7;
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasSemanaAteHoje)
            {
                inicio = Data.ObterPrimeiroDiaSemana(DateTime.Now);
                fim = DateTime.Now;
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasSemestre)
            {
                var mes = DateTime.Now.Month;
                // Months 1 to 6 use January 1 to the last day of June; any later month uses July 1
                // to December 31.
                if (mes >= 1 && mes <= 6)
                {
                    inicio = new DateTime(DateTime.Now.Year, 1, 1);
                    var data = new DateTime(DateTime.Now.Year, 6, 1);
                    fim = Data.ObterUltimoDiaMes(data);
                }
                else
                {
                    inicio = new DateTime(DateTime.Now.Year, 7, 1);
                    fim = new DateTime(DateTime.Now.Year, 12, 31);
                }
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasSemestreAteHoje)
            {
                var mes = DateTime.Now.Month;
                if (mes >= 1 && mes <= 6)
                {
                    inicio = new DateTime(DateTime.Now.Year, 1, 1);
                    var data = new DateTime(DateTime.Now.Year, 6, 1);
                    fim = DateTime.Now;
                }
                else
                {
                    inicio = new DateTime(DateTime.Now.Year, 7, 1);
                    fim = DateTime.Now;
                }
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasMesAnterior)
            {
                var data = DateTime.Now.AddMonths(-1);
                inicio = Data.ObterPrimeiroDiaMes(data);
                fim = Data.ObterUltimoDiaMes(data);
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesDiasDoPeriodoInformado)
            {
                // For the informed period, a start after today returns 0 and a start of today
                // returns 1. An end after today is cut to now before the count is taken.
                if (inicio.Value.Date > DateTime.Now.Date)
                {
                    return 0;
                }

                if (inicio.Value.Date == DateTime.Now.Date)
                {
                    return 1;
                }

                if (fim.Value.Date > DateTime.Now.Date)
                {
                    fim = DateTime.Now;
                }
            }
            else if (tipo == (byte)Enumerador.Bi.Funcoes.ObterQuantidadesMesesDoPeriodoInformado)
            {
                return Data.ObterQuantidadeMesesPorPeriodo(inicio.Value, fim.Value);
            }

            return Data.ObterQtdeDiasPorPeriodo(inicio.Value, fim.Value);
        }

        /// <summary>
        /// Joins the calculation parts, each prefixed with a space, into one expression in the
        /// order of the list as given. Resultado parts become aggregates, or the bare column when
        /// guardarCampoAgregado is false and ModeloAgrupamento is Data. Funcao parts become the
        /// number from GetFuncaoValor, and Digitado parts their typed text. A Soma on T.Valor, a
        /// typed "/" and a function returning 30 give " COALESCE(SUM(T.Valor),0)  / 30".
        /// </summary>
        private string GetCalculo(List<DashboardTabItemCalculo> dashboardTabItemCalculo, DateTime inicio, DateTime fim, bool guardarCampoAgregado = true)
        {
            string campo = "";
            foreach (var calculo in dashboardTabItemCalculo)
            {
                if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado)
                {
                    // GetObjeto passes false for row-level formulas, so date-grouped columns stay
                    // plain names that it can replace with row values.
                    if (guardarCampoAgregado == false && calculo.ModeloAgrupamento == (byte)Enumerador.Bi.TipoCampoAgrupar.Data)
                    {
                        campo = campo + " " + calculo.DashboardResultadoCampo.Nome;
                    }
                    else
                    {
                        if(calculo.DashboardResultadoCampo != null)
                        {
                            campo = campo + " " + GetAgregacaoValor(calculo.ModeloAgrupamento, calculo.DashboardResultadoCampo.Nome, false,"", (byte)Enumerador.Bi.TipoDadosCampo.Decimal, "");
                        }
                    }
                }
                else if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Funcao)
                {
                    campo = campo + " " + GetFuncaoValor(calculo.ModeloAgrupamento, inicio, fim).ToString();
                }
                else if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Digitado)
                {
                    campo = campo + " " + calculo.Valor;
                }
            }

            return campo;
        }

        /// <summary>
        /// Lists the Resultado parts that reference a column, sorted by Sequencia. Each entry
        /// carries the column ID, display name, underscore field name, and ModeloAgrupamento as
        /// Agregar. GetObjeto uses these to add missing columns and to substitute row values.
        /// </summary>
        private List<CamposViewModel> GetCalculoCampos(List<DashboardTabItemCalculo> dashboardTabItemCalculo)
        {
            List<CamposViewModel> campos = new List<ViewModels.Bi.CamposViewModel>();
            foreach (var calculo in dashboardTabItemCalculo.OrderBy(o => o.Sequencia))
            {
                if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado && calculo.DashboardResultadoCampo != null)
                {
                    CamposViewModel camp = new CamposViewModel();
                    camp.CampoID = calculo.DashboardResultadoCampoID.Value;
                    camp.Display = calculo.DashboardResultadoCampo.NomeExibir;
                    camp.FieldName = calculo.DashboardResultadoCampo.Nome.Replace(".", "_");
                    camp.Agregar = calculo.ModeloAgrupamento;
                    campos.Add(camp);
                }
            }

            return campos;
        }

        /// <summary>
        /// Concatenates the Funcao and Digitado parts as text and converts the result to a decimal.
        /// Resultado parts contribute nothing. The conversion succeeds only when the text is a
        /// single number: " 30" gives 30, while " 30 / 2" throws FormatException.
        /// </summary>
        private decimal GetCalculoCalcular(List<DashboardTabItemCalculo> dashboardTabItemCalculo, DateTime inicio, DateTime fim)
        {
            string campo = "";
            foreach (var calculo in dashboardTabItemCalculo)
            {
                if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Resultado)
                {
                    if (calculo.DashboardResultadoCampo != null)
                    {
                        continue;
                    }
                }
                else if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Funcao)
                {
                    campo = campo + " " + GetFuncaoValor(calculo.ModeloAgrupamento, inicio, fim).ToString();
                }
                else if (calculo.Tipo == (byte)Enumerador.Bi.TipoCampoCalculo.Digitado)
                {
                    campo = campo + " " + calculo.Valor;
                }
            }

            return Convert.ToDecimal(campo);
        }


        /// <summary>
        /// Declares one property on the runtime type for a column, choosing the CLR type from the
        /// column's data type and a nullable type when Nulo is set. Data types not listed here get
        /// no property.
        /// </summary>
        private void MontarCampoBuilderObjeto(ref TypeBuilder builder, string nomeCampo, bool agrupar, DashboardResultadoCampo campo)
        {
            if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Texto)
            {
                CreateAutoImplementedProperty(builder, nomeCampo, typeof(string));
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data || campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.DataTime)
            {
                // Grouped dates become string, because GetAgregacaoData returns VARCHAR
                // expressions; ungrouped dates keep DateTime.
                if (agrupar)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(string));
                }
                else
                {
                    if (campo.Nulo)
                    {
                        CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<DateTime>));
                    }
                    else
                    {
                        CreateAutoImplementedProperty(builder, nomeCampo, typeof(DateTime));
                    }
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<decimal>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(decimal));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro)
            {
                // Inteiro maps to long, InteiroPequeno to int, Inteiro2 and EnumeradorInteiro to
                // short, Inteiro3 and Enumerador to byte. These match the usual SQL Server bigint,
                // int, smallint and tinyint readings, which materialisation relies on.
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<long>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(long));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.InteiroPequeno)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<int>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(int));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Hora)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<TimeSpan>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(TimeSpan));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Booleano)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<Boolean>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Boolean));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro2 || campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.EnumeradorInteiro)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<short>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Int16));
                }
            }
            else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Inteiro3 || campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Enumerador)
            {
                if (campo.Nulo)
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(Nullable<byte>));
                }
                else
                {
                    CreateAutoImplementedProperty(builder, nomeCampo, typeof(byte));
                }
            }
        }

        /// <summary>
        /// Appends one column to the SELECT accumulators. Non-aggregated fields add "Nome AS
        /// alias". Aggregated decimal fields add a GetAgregacaoValor expression, and aggregated
        /// date fields a GetAgregacaoData expression plus its GROUP BY entry. The SemAlias and
        /// SomenteAlias lists always receive the raw column and the alias. campoAux returns the
        /// aggregate text, so the caller can detect COUNT.
        /// </summary>
        private void GetCamposNaoSelect(DashboardResultadoCampo campo, bool agrupar, byte agruparTipo, string nomeCampo, ref string sqlCampos, ref string campoAux, ref string sqlCamposComAlias, ref string sqlCamposSemAlias, ref string sqlCamposSomenteAlias, ref string sqlCamposGroupBy)
        {
            if (agrupar == false || agruparTipo == 100)
            {
                sqlCampos = sqlCampos + campo.Nome + " AS " + nomeCampo;
                sqlCamposComAlias = sqlCamposComAlias + campo.Nome + " AS " + nomeCampo;
            }
            else
            {
                if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Decimal)
                {
                    string parametro = "";
                    // Enumerator-model columns aggregate the expression in NomeParametro instead
                    // of the column name.
                    if (campo.Modelo == (byte)Enumerador.Bi.CampoModelo.Enumerador)
                    {
                        parametro = campo.NomeParametro;
                    }

                    // The alias is passed without "AS", so a Soma on T.Valor aliased T_Valor gives
                    // "COALESCE(SUM(T.Valor),0) T_Valor".
                    campoAux = GetAgregacaoValor(agruparTipo, campo.Nome, true, nomeCampo, (byte)Enumerador.Bi.TipoDadosCampo.Decimal, parametro);
                }
                else if (campo.Tipo == (byte)Enumerador.Bi.TipoDadosCampo.Data)
                {
                    campoAux = GetAgregacaoData(agruparTipo, campo.Nome, true, nomeCampo);
                    if (agrupar)
                    {
                        // The GROUP BY entry repeats the same date expression without an alias,
                        // since SQL Server cannot group by a SELECT alias.
                        var sqlCamposGroupBy2 = GetAgregacaoData(agruparTipo, campo.Nome, false, nomeCampo);
                        if (!string.IsNullOrEmpty(sqlCamposGroupBy))
                        {
                            sqlCamposGroupBy += " ,";
                        }

                        sqlCamposGroupBy += sqlCamposGroupBy2;
                    }
                }

                sqlCampos = sqlCampos + campoAux;
                sqlCamposComAlias = sqlCamposComAlias + campoAux;
            }

            // These two lists grow even for aggregated fields, keeping the Comparativo
            // placeholders aligned column by column.
            sqlCamposSemAlias = sqlCamposSemAlias + campo.Nome;
            sqlCamposSomenteAlias = sqlCamposSomenteAlias + nomeCampo;
        }



        /// <summary>
        /// Opens its own SqlConnection from the given connection string and runs the stored SQL
        /// with "SELECT *" in place of the placeholder and the JOIN and WHERE markers removed. It
        /// then returns the column names listed in the reader's schema table.
        /// </summary>
        public string[] GetColumnsName(string conexao, string sql)
        {
            List<string> colunas = new List<string>();
            using (SqlConnection connection = new SqlConnection(conexao))
            using (SqlCommand command = connection.CreateCommand())
            {
                sql = sql.Replace(SQL_SELECT, " * ");
                sql = sql.Replace(SQL_JOIN, "");
                sql = sql.Replace(SQL_WHERE_BEGIN, "");
                sql = sql.Replace(SQL_WHERE_END, "");
                // The two ID parameters are set to 1 only so the text can run; the result's column
                // list does not depend on these values.
                sql = sql.Replace("@empresaId", "1");
                sql = sql.Replace("@estabelecimentoId", "1");
                command.CommandText = sql;
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                {
                    reader.Read();
                    foreach (DataRow row in reader.GetSchemaTable().Rows)
                    {
                        colunas.Add(row["ColumnName"].ToString());
                    }
                }
            }

            return colunas.ToArray();
        }

        /// <summary>
        /// Defines a new collectible (RunAndCollect) dynamic assembly with one module and one
        /// public type that has a public parameterless constructor, so materialisers can create
        /// instances. Each call defines a separate assembly, so reusing the fixed names in
        /// GetObjeto does not clash between calls.
        /// </summary>
        public static TypeBuilder CreateTypeBuilder(string assemblyName, string moduleName, string typeName)
        {
            TypeBuilder typeBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.RunAndCollect)
                .DefineDynamicModule(moduleName)
                .DefineType(typeName, TypeAttributes.Public);

            typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
            return typeBuilder;
        }

        /// <summary>
        /// Emits the equivalent of a C# auto-property: a private field "m_&lt;name&gt;", a public
        /// property, and get_ and set_ accessors that read and write that field. SqlQuery needs the
        /// public setter to fill the property, and GetFormatacao reads it back through GetProperty.
        /// </summary>
        public static void CreateAutoImplementedProperty(TypeBuilder builder, string propertyName, Type propertyType)
        {
            const string PrivateFieldPrefix = "m_";
            const string GetterPrefix = "get_";
            const string SetterPrefix = "set_";

            // Generate the field.
            FieldBuilder fieldBuilder = builder.DefineField(
                PrivateFieldPrefix + propertyName, propertyType, FieldAttributes.Private);

            // Generate the property
            PropertyBuilder propertyBuilder = builder.DefineProperty(
                propertyName, System.Reflection.PropertyAttributes.HasDefault, propertyType, null);

            // Property getter and setter attributes.
            MethodAttributes propertyMethodAttributes =
                MethodAttributes.Public | MethodAttributes.SpecialName |
                MethodAttributes.HideBySig;

            // Define the getter method.
            MethodBuilder getterMethod = builder.DefineMethod(
                GetterPrefix + propertyName, propertyMethodAttributes, propertyType, Type.EmptyTypes);

            // Emit the IL code.
            // ldarg.0
            // ldfld,_field
            // ret
            ILGenerator getterILCode = getterMethod.GetILGenerator();
            getterILCode.Emit(OpCodes.Ldarg_0);
            getterILCode.Emit(OpCodes.Ldfld, fieldBuilder);
            getterILCode.Emit(OpCodes.Ret);

            // Define the setter method.
            MethodBuilder setterMethod = builder.DefineMethod(
                SetterPrefix + propertyName, propertyMethodAttributes, null, new Type[] { propertyType });

            // Emit the IL code.
            // ldarg.0
            // ldarg.1
            // stfld,_field
            // ret
            ILGenerator setterILCode = setterMethod.GetILGenerator();
            setterILCode.Emit(OpCodes.Ldarg_0);
            setterILCode.Emit(OpCodes.Ldarg_1);
            setterILCode.Emit(OpCodes.Stfld, fieldBuilder);
            setterILCode.Emit(OpCodes.Ret);

            // Linking the accessors to the property is what lets reflection see a readable and
            // writable property rather than two loose methods.
            propertyBuilder.SetGetMethod(getterMethod);
            propertyBuilder.SetSetMethod(setterMethod);
        }
        /// <summary>
        /// Compiles and runs a C# expression at run time. The text in variaveis becomes members of
        /// a generated CSCodeEvaler class, and sCSCode becomes the return expression of its
        /// EvalCode method. The assembly is compiled in memory and the method is invoked through
        /// reflection. Any compile error returns null; an exception thrown by the evaluated code
        /// arrives wrapped by MethodInfo.Invoke. For example, "int x = 2;" with "x * 3" returns a
        /// boxed 6.
        /// </summary>
        public static object Eval(string variaveis, string sCSCode)
        {
            ICodeCompiler objICodeCompiler = new CSharpCodeProvider().CreateCompiler();
            System.CodeDom.Compiler.CompilerParameters objCompilerParameters = new System.CodeDom.Compiler.CompilerParameters();

            objCompilerParameters.ReferencedAssemblies.Add("system.dll");
            objCompilerParameters.ReferencedAssemblies.Add("system.xml.dll");
            objCompilerParameters.ReferencedAssemblies.Add("system.data.dll");
            objCompilerParameters.ReferencedAssemblies.Add("system.windows.forms.dll");
            objCompilerParameters.ReferencedAssemblies.Add("system.drawing.dll");
            objCompilerParameters.CompilerOptions = "/t:library";
            objCompilerParameters.GenerateInMemory = true;

            StringBuilder sb = new StringBuilder("");
            sb.Append("using System;\n");
            sb.Append("using System.Xml;\n");
            sb.Append("using System.Data;\n");
            sb.Append("using System.Data.SqlClient;\n");
            sb.Append("using System.Windows.Forms;\n");
            sb.Append("using System.Drawing;\n");

            sb.Append("namespace CSCodeEvaler{ \n");
            sb.Append("public class CSCodeEvaler{ \n");
            sb.Append(variaveis + "\n");
            sb.Append("public object EvalCode(){\n");
            sb.Append("return " + sCSCode + "; \n");
            sb.Append("} \n");
            sb.Append("} \n");
            sb.Append("}\n");

            System.CodeDom.Compiler.CompilerResults cr = objICodeCompiler.CompileAssemblyFromSource(objCompilerParameters, sb.ToString());
            // Compile errors are only counted, not reported, so callers see null for any invalid
            // input.
            if (cr.Errors.Count > 0)
            {
                return null;
            }

            System.Reflection.Assembly a = cr.CompiledAssembly;
            // The name passed to CreateInstance must match the namespace and class written into
            // the generated source above.
            object o = a.CreateInstance("CSCodeEvaler.CSCodeEvaler");

            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("EvalCode");
            return mi.Invoke(o, null);
        }
    }
}
