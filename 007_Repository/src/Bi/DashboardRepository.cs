/*
 * Reads and builds BI dashboard data: it finds a dashboard by menu within the user's company,
 * offers a fixed catalog of ready-made dashboard items, and turns a chosen catalog entry into a
 * stored DashboardTabItem. GetModelos lists the catalog entries by GUID. AdicionarModelo takes one
 * of those GUIDs and asks GetModeloMovimentacao for the matching in-memory template. It then swaps
 * each GUID string in the template for the database ID of the row it names, and adds the item to
 * the context. Templates refer to result, field and filter rows only by GUID text, so those rows
 * must already exist before a template can be added. GetResultados reads item IDs and titles
 * straight through ADO.NET, on a connection string rewritten for a named database.
 */
using Infra.Resource;
using Models;
using Models.Bi;
using Models.Financeiro;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using ViewModels.Bi;
using ViewModels.Componente;

namespace Repository.Bi
{
    /// <summary>
    /// Repository for Dashboard entities built on GenericRepository. Every query here except
    /// GetResultados goes through the context member that this class uses without declaring it.
    /// GetResultados opens its own SqlConnection and does not touch that context.
    /// </summary>
    public class DashboardRepository : GenericRepository<Dashboard>
    {
        /// <summary>
        /// The EntitiesContext is only handed to the base class. Because every later EF query in
        /// this class uses the same context member, one repository instance shares one context and
        /// its change tracking across all its calls.
        /// </summary>
        public DashboardRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns the first dashboard whose MenuBiID equals menuId and whose menu belongs to the
        /// same EmpresaID as the given user, or null when none matches. A menu ID that belongs to
        /// another company therefore yields null rather than that company's dashboard. There is no
        /// OrderBy, so if several rows match, the database decides which one comes back.
        /// </summary>
        public Dashboard GetPorMenu(long menuId, Models.Seguranca.Usuario usuario)
        {
            // The company test goes through the MenuBi navigation, so the company is read from the
            // menu row, not from any column on the dashboard row itself.
            return context.Dashboard.FirstOrDefault(x => x.MenuBiID == menuId && x.MenuBi.EmpresaID == usuario.EmpresaID);
        }

        /// <summary>
        /// Returns the catalog of predefined items a user can add. Each entry carries the GUID that
        /// AdicionarModelo later passes to GetModeloMovimentacao, plus a display name, description,
        /// result type and module. The list and its objects are built anew on every call, so a
        /// caller may change or keep the returned objects without affecting later calls.
        /// </summary>
        public List<ModeloBiViewModel> GetModelos()
        {
            // Every entry here has ModuloID Movimentacao, which is the only module AdicionarModelo
            // can resolve templates for. Tipo is the ResultadoTipo member cast to byte, the same
            // encoding the templates in GetModeloMovimentacao use for their own Tipo. A catalog
            // GUID with no template of the same GUID makes AdicionarModelo answer "Modelo não
            // encontrado". Descricao is filled only on the first two entries; the others carry an
            // empty text.
            var retorno = new List<ModeloBiViewModel>()
            {
                new ModeloBiViewModel { GUID = Guid.Parse("7EBAF3A5-2145-4DD0-9EE6-83886D067BD3"), Nome = "Valor total de pedidos hoje", Descricao = "Em forma de cartão será mostrado o valor total dos pedidos referente a hoje", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("D43381EB-1B4B-412C-9F3D-60C8A5C0E631"), Nome = "Quantidade de pedidos hoje", Descricao = "Em forma de cartão será mostrado quantidade dos pedidos referente a hoje", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("6085021A-5D97-4519-B3A0-E0CAB1D946FE"), Nome = "Vendas no Ifood hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("B97399DD-2C5F-4403-90C2-6DAE96A95DB0"), Nome = "Vendas neste mês por dia", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("D43381EB-1B4B-412C-9F3D-60C8A5C0E631"), Nome = "Total de pedidos no período hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("DCD61401-F899-4747-A5DB-D4A8A518B174"), Nome = "Vendas no balcão hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("62601209-FBB4-49A1-BC48-91A7C81DD4D5"), Nome = "Encomendas vendidas hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("1F7AEE95-25E4-4F33-AEBC-5B17E0E84DF4"), Nome = "Comandas vendidas hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("02C24EC3-55D0-4837-B7DB-DE510293E6E1"), Nome = "Mesas vendidas hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao},
                new ModeloBiViewModel { GUID = Guid.Parse("9CAC08F9-67B4-4213-894E-3AB2F0E78083"), Nome = "10 produtos mais vendidos no ifood", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("5C2E5270-E491-4CA8-B05D-FC3F31A30B80"), Nome = "Meta desse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Indicador, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("481DAC31-4175-4363-BF38-46D7B2744E36"), Nome = "10 produtos menos vendidos nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("2037C8B7-C967-4A1E-9E53-16191C977167"), Nome = "Comparativo entre mês atual e mês passado por estabelecimento", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("22D3BFE4-1FFB-4402-B2B6-3EEB210E9DDB"), Nome = "Valor médio de vendas por dia nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("C18A24C2-808B-43DF-A702-1CFD553E4031"), Nome = "Vendas nesse mês por dia da semana", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("D9E8B28B-EF66-4423-B49F-4FFCE6FF036E"), Nome = "Total por mês no ano anterior", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("AF1F3457-B2CC-4273-8E41-B3CCA55943C7"), Nome = "Quantidade de vendas hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("E424BAD0-0A71-4E1D-93D5-C712440DAC0A"), Nome = "Meta de hoje com %", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("51609996-7D3E-431C-9C2C-5FECE0849E32"), Nome = "Total por estabelecimento no mês anterior", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("B70C2F6A-54E8-4FB0-8FF1-2E22B4B76867"), Nome = "Quantidade de mesas atendidas hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("E79ABAB3-5789-4036-B58A-F0D9E1CDBA22"), Nome = "10 produtos mais vendidos na encomenda nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("64FD2E8E-C179-41A1-B3C7-5CA5352EF783"), Nome = "Total vendido nessa semana", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Widget, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("E396ECF2-FCD4-4600-A57C-93584FCF92C8"), Nome = "Vendas por modalidade nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("E9114776-3873-43CC-A938-89BD85578FCD"), Nome = "Por mês no ano anterior por estabelecimento", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("D5AD3C1A-0A71-4D45-8E02-8ED4FFB330BD"), Nome = "Lucro de vendas ", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("A93BF953-8B40-44E5-9187-EC37AA85B097"), Nome = "Quantidade de Pedidos no mês anterior", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("A02DEDFC-3B3D-421F-AF2A-974DF93AE3CB"), Nome = "Faturamento Anual", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("C1686626-FAEE-414D-AAFD-33876636072C"), Nome = "Preço Médio das vendas no mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("FDEC1A0F-5C42-41CA-A1FF-103C6A0942EE"), Nome = "10 clientes que comprou mais nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("CCDA7303-1B3A-4DA4-9DBB-7888E48A16B0"), Nome = "Total por categoria nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("2D3E6253-373D-4D2E-9E02-D208ACC2839A"), Nome = "Vendas por vendedor nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("A13B64A8-5140-4A9C-8424-FE2C66126CC5"), Nome = "Total de encomendas em aberto", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("724C7489-A21B-4CE3-BF3A-C3B8EA995181"), Nome = "Total de encomendas cancelado nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("80A7DB6A-D2F8-474C-8166-F83EF18462FD"), Nome = "Total de encomendas estornado nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("A9C20C27-460C-4BD8-82FC-3CE4B81795B0"), Nome = "Vendas por caixa nesse mês", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
                new ModeloBiViewModel { GUID = Guid.Parse("3ED1DE6A-121F-4822-B26F-874FAD1BD529"), Nome = "Valor total de pedidos hoje", Descricao = "", Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao, ModuloID = (byte)Enumerador.dbo.ModuloID.Movimentacao} ,
            };

            // OrderBy sorts by Nome with the default culture-aware string comparer and is a stable
            // sort, so entries with equal names keep the order in which they were written. ToList
            // then materialises a new list, so the caller gets a sorted copy rather than a lazy
            // query over retorno.
            return retorno.OrderBy(o=> o.Nome).ToList();
        }

        /// <summary>
        /// Looks up one template by GUID and returns it, or null when no template carries that
        /// GUID. The whole list is built from scratch on every call, so each call returns new
        /// objects. The caller may therefore overwrite GUIDs, timestamps and IDs on the result, as
        /// AdicionarModelo does, without changing what any later lookup returns. Each template
        /// holds layout values, the result it reads (DashboardResultadoGUID) and child filters,
        /// models, fields or widgets, all of which name database rows by GUID text.
        /// </summary>
        public DashboardTabItem GetModeloMovimentacao(Guid guid)
        {
            // All templates share Top 182 and Left 25, so a newly added item starts at the same
            // place whichever template is chosen. In every entry, Largura and Altura are at least
            // LarguraMinimo and AlturaMinimo; for example, the month-by-day chart is 1021 by 546
            // against a 250 by 300 minimum. Cor holds a text value such as navy-bg or white-bg.
            // All GUIDs stay strings here and are parsed into Guid only by AdicionarModelo.
            var retorno = new List<DashboardTabItem>()
            {
                new DashboardTabItem {
                    // This GUID is the catalog key compared with the guid argument at the end of
                    // this method, and the same value is listed in GetModelos, which is where
                    // callers obtain it. AdicionarModelo overwrites it with a new Guid before
                    // saving, so the stored item never carries this template key.
                    // DashboardResultadoGUID below names the DashboardResultado row that the item
                    // reads; most templates share 04E8982E.
                    GUID = Guid.Parse("7EBAF3A5-2145-4DD0-9EE6-83886D067BD3"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Valor total de pedidos hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // This first item is a Cartao card with a single filter row chosen by
                            // GUID. The row is set to the Dinamico choice with period type Hoje
                            // and Sequencia 1. In every template, Sequencia numbers the filters of
                            // one item from 1 upwards, in list order. AdicionarModelo resolves
                            // this GUID against DashboardResultadoFiltro and stops with "Resultado
                            // filtro não encontrado" plus the GUID when no row has it.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Argumento model carries an empty field GUID. Its IsNullOrEmpty
                            // check makes AdicionarModelo skip the lookup and never assign its
                            // DashboardResultadoCampoID. Only the Valor model that follows is tied
                            // to a field row, 6B436B5C. This Argumento-plus-Valor pair with Area
                            // grouping is the shape that most Cartao templates below repeat.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("D43381EB-1B4B-412C-9F3D-60C8A5C0E631"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Quantidade de pedidos hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "blue-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Same Hoje filter row and Dinamico choice as the previous card. Any
                            // change to the shared filter GUID must be made in each template that
                            // repeats it, because each entry holds its own copy of the string.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The model list matches the first card except for the Valor grouping,
                            // which is Contar instead of Area over the same field 6B436B5C. The
                            // choice of grouping is the only thing that separates this count card
                            // from the total card above.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("6085021A-5D97-4519-B3A0-E0CAB1D946FE"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas no Ifood hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "red-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // The Ifood card keeps the Hoje period filter at Sequencia 1 and adds
                            // a second filter row at Sequencia 2, whose DropDown is the byte value
                            // of MarketPlaceTipo.Ifood written as decimal text. Because the enum
                            // member is cast to byte before ToString, DropDown holds digits, not
                            // the member name; a member valued 3 would give "3". Texto holds the
                            // label with a trailing comma, the same form every labelled filter in
                            // this list uses.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "A4D6DFE6-62FE-438B-8357-29F62C4AF6C4",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            Texto = "Ifood,",
                            DropDown = ((byte) Enumerador.Movimentacao.MarketPlaceTipo.Ifood).ToString(),
                            Sequencia = 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The model list is identical to the first card's, so only the extra
                            // marketplace filter makes this card differ in what it reads.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("B97399DD-2C5F-4403-90C2-6DAE96A95DB0"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas neste mês por dia",
                    Largura = 1021,
                    Altura = 546,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.Coluna,
                    DashboardGraficoID = 401,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // This is a Grafico item. DashboardGraficoTipo Coluna and
                            // DashboardGraficoID are stored exactly as given, and AdicionarModelo
                            // resolves neither of them. Its single period filter uses MesAtual
                            // instead of Hoje, on the same filter row 3AAD8C70 that the cards use.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Every Grafico template in this list pairs a Valor model with a Meta
                            // model that names a second field. Here the Meta model groups by Dia.
                            // Neither field GUID is empty, so AdicionarModelo looks up both in
                            // DashboardResultadoCampo, and either one missing stops the add with
                            // "Resultado campo não encontrado".
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "6DC2CC0C-C126-47F0-AB6A-4E098E962CCA",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Dia
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("D43381EB-1B4B-412C-9F3D-60C8A5C0E631"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total de pedidos no período hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Its filter and model lists match those of the Quantidade de pedidos
                            // hoje card: a Hoje period row at Sequencia 1, an Argumento without a
                            // field, and a Valor over field 6B436B5C grouped with Contar.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Contar grouping on the Valor model, as in the other count cards. The
                            // Argumento entry again carries no field GUID and so needs no
                            // DashboardResultadoCampo row.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("DCD61401-F899-4747-A5DB-D4A8A518B174"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas no balcão hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Balcão card. The second filter sits at Sequencia 2, with DropDown
                            // taken from VendaModalidade.Balcao and Texto "Balcão,". This modality
                            // row sets no PeriodoEscolhido or PeriodoTipo, so those properties
                            // keep whatever values a new DashboardTabItemFiltro starts with.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            DropDown = ((byte) Enumerador.Movimentacao.VendaModalidade.Balcao).ToString(),
                            Texto = "Balcão,",
                            Sequencia = 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Same Argumento and Area-grouped Valor pair as the first card, so the
                            // card totals field 6B436B5C over the filtered rows.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("62601209-FBB4-49A1-BC48-91A7C81DD4D5"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Encomendas vendidas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Encomenda card. It matches the Balcão card except that the DropDown
                            // member is VendaModalidade.Encomenda and Texto is "Encomenda,". Both
                            // cards point their modality filter at the same filter row 8B5A31D3,
                            // so the two differ only in DropDown and Texto.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Encomenda,",
                            DropDown = ((byte) Enumerador.Movimentacao.VendaModalidade.Encomenda).ToString(),
                            Sequencia = 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The model list repeats the one on the Balcão card.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("1F7AEE95-25E4-4F33-AEBC-5B17E0E84DF4"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Comandas vendidas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Comanda card. Its modality filter row also sets PeriodoEscolhido
                            // Dinamico and PeriodoTipo Hoje next to DropDown Comanda, whereas the
                            // Balcão, Encomenda and Mesa cards leave the period properties unset
                            // on that row. The Sequencia values are still 1 and 2.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Texto = "Comanda,",
                            DropDown = ((byte) Enumerador.Movimentacao.VendaModalidade.Comanda).ToString(),
                            Sequencia = 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Area-grouped Valor over field 6B436B5C, as on the other modality
                            // cards.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("02C24EC3-55D0-4837-B7DB-DE510293E6E1"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Mesas vendidas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Mesa card. It has the Hoje period at Sequencia 1 and
                            // VendaModalidade.Mesa on filter row 8B5A31D3 at Sequencia 2.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Mesa,",
                            DropDown = ((byte) Enumerador.Movimentacao.VendaModalidade.Mesa).ToString(),
                            Sequencia = 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Same Area-grouped pair. The Mesa quantity card further down uses the
                            // same filters with Contar grouping instead.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("9CAC08F9-67B4-4213-894E-3AB2F0E78083"),
                    DashboardResultadoGUID = "A744079A-EE5C-4C1F-8B96-6FC2CAD54FD0",
                    Titulo = "10 produtos mais vendidos no ifood",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela,
                    Cor = "white-bg",
                    LimitarRegistros = true,
                    LimitarRegistrosQuantidade = (byte) Enumerador.Bi.EnumBi.LimitaQuantidade.Dez,
                    OrdernacaoDecrescente = true,
                    ColocarSequencia = true,
                    CampoOrdenacao = "MI.ValorTotal",
                    DashboardTabItemCampo = new List<DashboardTabItemCampo>
                    {
                        new DashboardTabItemCampo()
                        {
                            // This is the first Tabela template. It reads result A744079A, keeps
                            // 10 rows via LimitarRegistros with LimitaQuantidade.Dez, sorts
                            // descending on the CampoOrdenacao text and adds a sequence column; it
                            // sets no ColunasLargura. Its DashboardTabItemCampo entries are the
                            // displayed fields, in Sequencia order. AdicionarModelo calls
                            // Guid.Parse on each field GUID with no emptiness check, so every
                            // field entry needs valid GUID text. A blank or malformed value throws
                            // a FormatException, which the outer catch turns into the result
                            // Message.
                            DashboardResultadoCampoGUID = "BB1870A9-5EB0-4029-8AA2-D6677CCB3FD4",
                            NomeExibir = "Código",
                            Sequencia = 1,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Width = 0,
                            Agrupar = false,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemCampo()
                        {
                            DashboardResultadoCampoGUID = "A9ECE35C-C1A7-4A3C-AEDA-96E4166667EA",
                            NomeExibir = "Nome",
                            Sequencia = 2,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Width = 0,
                            Agrupar = false,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemCampo()
                        {
                            DashboardResultadoCampoGUID = "D75ACE10-9F42-4F4B-A478-4A588397220A",
                            NomeExibir = "Total",
                            Sequencia = 3,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            Width = 0,
                            Agrupar = true,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                    },
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Table filters: period row EE24D526 with MesAtual, and marketplace
                            // row 313A7134 with DropDown Ifood. AdicionarModelo resolves filter
                            // rows by GUID alone and does not check that a row belongs to the
                            // item's DashboardResultado. Keeping each filter GUID consistent with
                            // its result GUID therefore depends on this list.
                            DashboardResultadoFiltroGUID = "EE24D526-DAAC-4C91-B7A5-F2FDE53C5A50",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "313A7134-2251-4DEB-A05C-E4F4BB6851F8",
                            DropDown = ((byte) Enumerador.Movimentacao.MarketPlaceTipo.Ifood).ToString(),
                            Texto = "Ifood,",
                            Sequencia = 2
                        }
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("5C2E5270-E491-4CA8-B05D-FC3F31A30B80"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Meta desse mês",
                    Largura = 645,
                    Altura = 434,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 180,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Indicador,
                    Cor = "white-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Indicador template with a MesAtual period filter on row 3AAD8C70.
                            // Its LarguraMinimo of 180 is the smallest minimum width in the list,
                            // well under its starting width of 645.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }

                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // ValorManual is parsed from "1.000.000,00" by Convert.ToDecimal,
                            // which uses the current thread culture. Under a culture with the
                            // period as group separator and the comma as decimal separator, it
                            // gives 1000000. The parse runs every time GetModeloMovimentacao
                            // builds its list, whatever GUID was asked for. If the culture cannot
                            // read the text, the FormatException escapes from every call, and
                            // AdicionarModelo catches it and returns it as Message.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            ValorManual = Convert.ToDecimal("1.000.000,00"),
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("481DAC31-4175-4363-BF38-46D7B2744E36"),
                    DashboardResultadoGUID = "A744079A-EE5C-4C1F-8B96-6FC2CAD54FD0",
                    Titulo = "10 produtos menos vendidos nesse mês",
                    Largura = 718,
                    Altura = 428,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 600,
                    AlturaMinimo = 350,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela,
                    Cor = "white-bg",
                    LimitarRegistros = true,
                    LimitarRegistrosQuantidade = (byte) Enumerador.Bi.EnumBi.LimitaQuantidade.Dez,
                    CampoOrdenacao = "MI.ValorTotal",
                    ColunasLargura = "42|94|383|100|",
                    OrdernacaoDecrescente = true,
                    ColocarSequencia = true,
                    DashboardTabItemCampo = new List<DashboardTabItemCampo>
                    {
                        new DashboardTabItemCampo()
                        {
                            // This table has the same three fields as the Ifood table, with
                            // ColunasLargura "42|94|383|100|". The width count follows the field
                            // count: ColocarSequencia adds one column, so 3 fields plus 1 gives 4
                            // widths, each followed by a pipe. The other tables keep the same
                            // rule: "49|76|421|100|" for 3 fields with a sequence column,
                            // "46|474|100|" for 2 fields with one, and "228|168|166|" for 3 fields
                            // without one.
                            NomeExibir = "Código",
                            Sequencia = 1,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Agrupar = false,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            DashboardResultadoCampoGUID = "BB1870A9-5EB0-4029-8AA2-D6677CCB3FD4"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Nome",
                            Sequencia = 2,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Agrupar = false,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            DashboardResultadoCampoGUID = "A9ECE35C-C1A7-4A3C-AEDA-96E4166667EA"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Total",
                            Sequencia = 3,
                            NaoMostrarResumo = false,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            Agrupar = true,
                            AgruparTipo = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            DashboardResultadoCampoGUID = "D75ACE10-9F42-4F4B-A478-4A588397220A"
                        }
                        
                    },
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Only the period filter is present, with no marketplace or modality
                            // row, so the filter list ends at Sequencia 1.
                            DashboardResultadoFiltroGUID = "EE24D526-DAAC-4C91-B7A5-F2FDE53C5A50",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },

                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("2037C8B7-C967-4A1E-9E53-16191C977167"),
                    DashboardResultadoGUID = "6CBDFCBB-AADF-4D00-9EFF-8D2D2F6C8D99",
                    Titulo = "Comparativo entre mês atual e mês passado por estabelecimento",
                    Largura = 644,
                    Altura = 350,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 600,
                    AlturaMinimo = 350,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela,
                    Cor = "white-bg",
                    CampoOrdenacao = "ES.Nome",
                    ColunasLargura = "228|168|166|",
                    DashboardTabItemCampo = new List<DashboardTabItemCampo>
                    {
                        new DashboardTabItemCampo()
                        {
                            // Comparison table. It is ordered by CampoOrdenacao "ES.Nome", with no
                            // row limit and no sequence column, so its ColunasLargura has exactly
                            // three widths for its three fields. Its field entries set neither
                            // Agrupar nor NaoMostrarResumo, while the product tables set them.
                            NomeExibir = "Estabelecimento",
                            Sequencia = 1,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            DashboardResultadoCampoGUID = "2657CDF7-1AC2-4F01-A99E-6C252D60C096"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Comparativo Anterior",
                            Sequencia = 2,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            DashboardResultadoCampoGUID = "9E49A07B-E993-49F5-92DC-FBE8704EC0FA"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Comparativo Atual",
                            Sequencia = 3,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            DashboardResultadoCampoGUID = "E66F88B6-BDDB-4A5F-994B-70BF013F52EF"
                        }

                    },
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Two period filters, on two different filter rows: MesAtual at
                            // Sequencia 1 and MesAnterior at Sequencia 2. That gives one filter
                            // for each of the two periods the title names.
                            DashboardResultadoFiltroGUID = "1ACAE1E4-819A-44E1-B52E-A6837B27467F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "67860B9B-501B-4EDC-859C-CC2C4F5C7E14",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAnterior,
                            Sequencia = 2
                        }
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("22D3BFE4-1FFB-4402-B2B6-3EEB210E9DDB"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Valor médio de vendas por dia nesse mês",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "white-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Average card with a single MesAtual period filter on row 3AAD8C70.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor model carries a DashboardTabItemCalculo list of two
                            // entries. The first is a Digitado entry holding "/" with
                            // ModeloAgrupamento Contar. The second is a Resultado entry with an
                            // empty Valor and Area grouping. Both name field 6B436B5C, so adding
                            // this template runs two calculation lookups for the same row, besides
                            // the one for the model itself.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            DashboardTabItemCalculo = new List<DashboardTabItemCalculo>
                            {
                                new DashboardTabItemCalculo { ModeloAgrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar, Valor = "/", Tipo = (byte) Enumerador.Bi.TipoCampoCalculo.Digitado, DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773"},
                                new DashboardTabItemCalculo { ModeloAgrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area, Valor = "", Tipo = (byte) Enumerador.Bi.TipoCampoCalculo.Resultado, DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773"},
                            }
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("C18A24C2-808B-43DF-A702-1CFD553E4031"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas nesse mês por dia da semana",
                    Largura = 757,
                    Altura = 544,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.Linha,
                    DashboardGraficoID = 209,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Line chart whose single filter is the MesAtual period on row
                            // 3AAD8C70.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor grouping is Area, and the Meta model groups field 6DC2CC0C
                            // by DiaSemana, where the month-by-day chart groups the same field by
                            // Dia.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "6DC2CC0C-C126-47F0-AB6A-4E098E962CCA",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.DiaSemana
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("D9E8B28B-EF66-4423-B49F-4FFCE6FF036E"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total por mês no ano anterior",
                    Largura = 927,
                    Altura = 430,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.Linha,
                    DashboardGraficoID = 209,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Period type AnoAnterior; the rest of the filter row matches the
                            // other period filters.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.AnoAnterior,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Here the Meta model groups field 6DC2CC0C with Contar, the same
                            // pairing the yearly-by-establishment chart uses further down.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "6DC2CC0C-C126-47F0-AB6A-4E098E962CCA",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("AF1F3457-B2CC-4273-8E41-B3CCA55943C7"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Quantidade de vendas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Sales-count card with a Hoje period filter only.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // A Contar Valor over field 6B436B5C, matching the order-count cards.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("E424BAD0-0A71-4E1D-93D5-C712440DAC0A"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Meta de hoje com %",
                    Largura = 280,
                    Altura = 150,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 280,
                    AlturaMinimo = 150,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "white-bg",
                    MostrarPercentual = true,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // MostrarPercentual is set on this card, which is slightly larger, 280
                            // by 150, with a minimum equal to its starting size. Its only filter
                            // is the Hoje period.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // ValorManual "100.000,00" follows the same culture rule as the
                            // monthly target. Under a comma-decimal culture it parses to 100000,
                            // one tenth of the monthly value.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            ValorManual = Convert.ToDecimal("100.000,00"),
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("51609996-7D3E-431C-9C2C-5FECE0849E32"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total por estabelecimento no mês anterior",
                    Largura = 533,
                    Altura = 354,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.MinimalBar,
                    DashboardGraficoID = 601,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // MesAnterior period for a MinimalBar chart, with DashboardGraficoID
                            // stored as given.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAnterior,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Meta model groups field EB360C7A with Diverso. The same field
                            // GUID serves as the Categoria model in the yearly-by-establishment
                            // chart below.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "EB360C7A-E093-4E42-B842-AD2811F104E9",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("B70C2F6A-54E8-4FB0-8FF1-2E22B4B76867"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Quantidade de mesas atendidas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Table-count card. It has the Hoje period and VendaModalidade.Mesa on
                            // filter row 8B5A31D3, the same filters as "Mesas vendidas hoje".
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Mesa,",
                            DropDown= ((byte) Enumerador.Movimentacao.VendaModalidade.Mesa).ToString(),
                            Sequencia= 2
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Unlike "Mesas vendidas hoje", the Valor here uses Contar, so the two
                            // Mesa cards differ only in grouping and title.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("E79ABAB3-5789-4036-B58A-F0D9E1CDBA22"),
                    DashboardResultadoGUID = "A744079A-EE5C-4C1F-8B96-6FC2CAD54FD0",
                    Titulo = "10 produtos mais vendidos na encomenda nesse mês",
                    Largura = 719,
                    Altura = 437,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 600,
                    AlturaMinimo = 350,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela,
                    Cor = "white-bg",
                    CampoOrdenacao = "MI.ValorTotal",
                    LimitarRegistros = true,
                    LimitarRegistrosQuantidade = (byte) Enumerador.Bi.EnumBi.LimitaQuantidade.Dez,
                    ColunasLargura = "49|76|421|100|",
                    OrdernacaoDecrescente = true,
                    ColocarSequencia = true,
                    DashboardTabItemCampo = new List<DashboardTabItemCampo>
                    {
                        new DashboardTabItemCampo()
                        {
                            // These field entries set no Width, AgruparTipo or NaoMostrarResumo,
                            // leaving those at their defaults, while the first table sets them
                            // explicitly. Each entry still needs valid GUID text, because field
                            // GUIDs are always parsed.
                            NomeExibir = "Código",
                            Sequencia = 1,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Agrupar = false,
                            DashboardResultadoCampoGUID = "BB1870A9-5EB0-4029-8AA2-D6677CCB3FD4"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Nome",
                            Sequencia = 2,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Agrupar = false,
                            DashboardResultadoCampoGUID = "A9ECE35C-C1A7-4A3C-AEDA-96E4166667EA"
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Total",
                            Sequencia = 3,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            Agrupar = true,
                            DashboardResultadoCampoGUID = "D75ACE10-9F42-4F4B-A478-4A588397220A"
                        }

                    },
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // The period row is EE24D526, as in the other result A744079A tables.
                            // The modality filter uses row 783311A6, whereas the cards on result
                            // 04E8982E use 8B5A31D3 for VendaModalidade.
                            DashboardResultadoFiltroGUID = "EE24D526-DAAC-4C91-B7A5-F2FDE53C5A50",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "783311A6-6AB4-4059-9AB5-CA6681C6BAFC",
                            Texto = "Encomenda,",
                            DropDown = ((byte) Enumerador.Movimentacao.VendaModalidade.Encomenda).ToString(),
                            Sequencia = 2
                        }
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("64FD2E8E-C179-41A1-B3C7-5CA5352EF783"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total vendido nessa semana",
                    Largura = 316,
                    Altura = 136,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Widget,
                    Cor = "white-bg",
                    Linhas = (byte) Enumerador.Bi.EnumBi.Linhas.Uma,
                    Colunas = (byte) Enumerador.Bi.EnumBi.Colunas.Uma,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Widget template with a SemanaAtual period, Linhas Uma and Colunas
                            // Uma. It has no model list, only a DashboardTabItemWidget entry. Its
                            // 316 by 136 starting size sits just above its 250 by 130 minimum.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.SemanaAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemWidget = new List<DashboardTabItemWidget>
                    {
                        new DashboardTabItemWidget
                        {
                            // The widget has three title slots, each with its own text, Tipo,
                            // field GUID, colour, icon, icon position, bold flag, style and value.
                            // AdicionarModelo resolves a slot's field only when its CampoGUID is
                            // non-empty. Slots 1 and 3 point at field 6B436B5C, while slot 2 has
                            // Tipo Nenhum and an empty GUID. Adding this widget therefore performs
                            // two field lookups and never assigns Titulo2CampoID.
                            Titulo1 = "Título",
                            Titulo1Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            Titulo1Tipo = (byte) Enumerador.Bi.WidgetTipo.Texto,
                            Titulo1CampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Titulo1CampoNome = "Total",
                            Titulo1Cor = "#333",
                            Titulo1Icon = "",
                            Titulo1IconPosicao = (byte) Enumerador.Bi.EnumBi.DashboardTabItemIconePosicao.Esquerda,
                            Titulo1Negrito = false,
                            Titulo1Style = "",
                            Titulo1Valor = 0,
                            Titulo2 = "Total",
                            Titulo2Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            Titulo2Tipo = (byte) Enumerador.Bi.WidgetTipo.Nenhum,
                            Titulo2CampoGUID = "",
                            Titulo2CampoNome = "",
                            Titulo2Cor = "#333",
                            Titulo2Icon = "",
                            Titulo2IconPosicao = (byte) Enumerador.Bi.EnumBi.DashboardTabItemIconePosicao.Esquerda,
                            Titulo2Negrito = false,
                            Titulo2Style = "",
                            Titulo2Valor = 0,
                            Titulo3 ="Tag",
                            Titulo3Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            Titulo3Tipo = (byte) Enumerador.Bi.WidgetTipo.Texto,
                            Titulo3CampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Titulo3CampoNome = "Total",
                            Titulo3Cor = "",
                            Titulo3Icon = "",
                            Titulo3IconPosicao = (byte) Enumerador.Bi.EnumBi.DashboardTabItemIconePosicao.Esquerda,
                            Titulo3Negrito = false,
                            Titulo3Style = "",
                            Titulo3Valor = 0,
                        }
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("E396ECF2-FCD4-4600-A57C-93584FCF92C8"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas por modalidade nesse mês",
                    Largura = 605,
                    Altura = 354,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.MinimalBar,
                    DashboardGraficoID = 601,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Period filter on row F646DB09 rather than 3AAD8C70, with MesAtual.
                            DashboardResultadoFiltroGUID = "F646DB09-BA53-46EA-B22F-66ADD6FEDA0E",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor model reads field ECB40143, the same field the "Vendas por
                            // caixa" card totals. The Meta model groups field E7A66C1E with
                            // Diverso.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "ECB40143-7D5F-48D4-8691-273C2DAF0804",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "E7A66C1E-8DEA-4FB8-A46E-EA47E7AFAEEB",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("E9114776-3873-43CC-A938-89BD85578FCD"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Por mês no ano anterior por estabelecimento",
                    Largura = 445,
                    Altura = 402,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.Linha,
                    DashboardGraficoID = 204,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // AnoAnterior period on row 3AAD8C70, as in the other previous-year
                            // chart.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.AnoAnterior,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // This is the only template with three models: Valor over 6B436B5C,
                            // Meta over 6DC2CC0C with Contar, and a Categoria model over field
                            // EB360C7A with Diverso. Each of the three GUIDs is non-empty, so each
                            // is looked up.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "6DC2CC0C-C126-47F0-AB6A-4E098E962CCA",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Categoria,
                            DashboardResultadoCampoGUID = "EB360C7A-E093-4E42-B842-AD2811F104E9",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("D5AD3C1A-0A71-4D45-8E02-8ED4FFB330BD"),
                    DashboardResultadoGUID = "A744079A-EE5C-4C1F-8B96-6FC2CAD54FD0",
                    Titulo = "Lucro de vendas hoje",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {

                        new DashboardTabItemFiltro()
                        {
                            // The profit card reads result A744079A, and so uses that result's
                            // period filter row EE24D526, here with Hoje.
                            DashboardResultadoFiltroGUID = "EE24D526-DAAC-4C91-B7A5-F2FDE53C5A50",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor model reads field D75ACE10, the field the product tables
                            // show as "Total". Its calculation has a Digitado entry "-" with an
                            // empty field GUID, which is skipped by the lookup and keeps no field
                            // ID. It also has a Resultado entry on field 6A39A60F, which must
                            // exist in DashboardResultadoCampo or the add stops.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "D75ACE10-9F42-4F4B-A478-4A588397220A",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                            DashboardTabItemCalculo = new List<DashboardTabItemCalculo>
                            {
                                new DashboardTabItemCalculo { Tipo =(byte) Enumerador.Bi.TipoCampoCalculo.Digitado, DashboardResultadoCampoGUID = "", Valor = "-", ModeloAgrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area},
                                new DashboardTabItemCalculo { Tipo =(byte) Enumerador.Bi.TipoCampoCalculo.Resultado, DashboardResultadoCampoGUID = "6A39A60F-72ED-4257-BDFE-6D7538F59CF1", Valor = "", ModeloAgrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area }
                            }
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("A93BF953-8B40-44E5-9187-EC37AA85B097"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Quantidade de Pedidos no mês anterior",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {

                        new DashboardTabItemFiltro()
                        {
                            // Period type MesAnterior on row 3AAD8C70 for a previous-month count.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAnterior,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Contar grouping over field 6B436B5C, as in the other count cards.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Contar
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("A02DEDFC-3B3D-421F-AF2A-974DF93AE3CB"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Faturamento Anual",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Period type AnoAtual; this is the only template using it.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.AnoAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Area grouping over field 6B436B5C, so the card aggregates the year's
                            // rows the same way the daily total card aggregates today's.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("C1686626-FAEE-414D-AAFD-33876636072C"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Preço Médio das vendas no mês",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Period type MesAtual for the average-price card.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // This is the only model in the list grouped with Media, over the same
                            // field 6B436B5C that the total cards group with Area.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Media
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("FDEC1A0F-5C42-41CA-A1FF-103C6A0942EE"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "10 clientes que comprou mais nesse mês",
                    Largura = 707,
                    Altura = 426,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 600,
                    AlturaMinimo = 350,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Tabela,
                    Cor = "White-bg",
                    CampoOrdenacao = "MO.Total",
                    LimitarRegistros = true,
                    LimitarRegistrosQuantidade = (byte) Enumerador.Bi.EnumBi.LimitaQuantidade.Dez,
                    OrdernacaoDecrescente = true,
                    ColunasLargura = "46|474|100|",
                    ColocarSequencia = true,
                    DashboardTabItemCampo = new List<DashboardTabItemCampo>
                    {
                        new DashboardTabItemCampo()
                        {
                            // Customer table ordered by CampoOrdenacao "MO.Total", limited to 10
                            // rows, with a sequence column, so it has 2 fields and 3 widths. The
                            // "Cliente" field reads 71776F9F, and the "Total" field reuses
                            // 6B436B5C, the field most cards aggregate.
                            NomeExibir = "Cliente",
                            Sequencia = 1,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Texto,
                            Agrupar = false,
                            DashboardResultadoCampoGUID = "71776F9F-4470-4210-8FB5-A2AA3C934B5D",
                        },
                        new DashboardTabItemCampo()
                        {
                            NomeExibir = "Total",
                            Sequencia = 2,
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Soma,
                            Formato = (byte) Enumerador.Bi.FormatacaoCampo.Moeda,
                            Agrupar = true,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                        }
                    },
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // A single MesAtual period filter, without any marketplace or modality
                            // row.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("CCDA7303-1B3A-4DA4-9DBB-7888E48A16B0"),
                    DashboardResultadoGUID = "A744079A-EE5C-4C1F-8B96-6FC2CAD54FD0",
                    Titulo = "Total por categoria nesse mês",
                    Largura = 973,
                    Altura = 493,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.Torta,
                    DashboardGraficoID = 101,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {

                        new DashboardTabItemFiltro()
                        {
                            // Torta chart on result A744079A. Its period filter uses row A6E28781
                            // rather than EE24D526, which the other A744079A templates use.
                            DashboardResultadoFiltroGUID = "A6E28781-7D4D-46C2-A7D6-95ACAACA287D",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor model reads field 967D2213 with Area, and the Meta model
                            // groups field 5A11DFB6 with Diverso.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "967D2213-F395-4666-8685-48B506792021",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "5A11DFB6-35E5-49BD-93C4-8917E1F66777",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("2D3E6253-373D-4D2E-9E02-D208ACC2839A"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas por vendedor nesse mês",
                    Largura = 1044,
                    Altura = 423,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Grafico,
                    Cor = "white-bg",
                    DashboardGraficoTipo = (byte) Enumerador.Bi.EnumBi.DashboardGraficoTipoFixo.BarHorizontal,
                    DashboardGraficoID = 4,
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // BarHorizontal chart with a MesAtual period filter on row 3AAD8C70.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Meta model groups field E89B572A with Diverso.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "E89B572A-BDCB-49A3-9EA3-B3D42990ADDE",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("A13B64A8-5140-4A9C-8424-FE2C66126CC5"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total de encomendas em aberto",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Three filters numbered 1 to 3: the Hoje period,
                            // VendaModalidade.Encomenda on row 8B5A31D3, and VendaSituacao.Aberta
                            // on row F9818015. Each row gets its own lookup, so a missing
                            // situation row stops the add even after the first two rows have
                            // resolved.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.Hoje,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Encomenda,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaModalidade.Encomenda).ToString(),
                            Sequencia = 2
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "F9818015-4D4E-4A14-B001-31AB04CFC9E3",
                            Texto = "Aberta,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaSituacao.Aberta).ToString(),
                            Sequencia = 3
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Area-grouped Valor over 6B436B5C.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("724C7489-A21B-4CE3-BF3A-C3B8EA995181"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total de encomendas cancelado nesse mês",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "navy-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Cancelled-orders card: MesAtual period, then situation Cancelada at
                            // Sequencia 2 and modality Encomenda at Sequencia 3. That is the
                            // reverse of the open-orders card, where modality comes before
                            // situation. Sequencia follows list order in both.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "F9818015-4D4E-4A14-B001-31AB04CFC9E3",
                            Texto = "Cancelada,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaSituacao.Cancelada).ToString(),
                            Sequencia = 2
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Encomenda,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaModalidade.Encomenda).ToString(),
                            Sequencia = 3
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Same Area-grouped pair as the other order cards.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("80A7DB6A-D2F8-474C-8166-F83EF18462FD"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Total de encomendas estornado nesse mês",
                    Largura = 250,
                    Altura = 130,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 130,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "white-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // Same three filter rows as the cancelled card, with
                            // VendaSituacao.Estornada in place of Cancelada.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "F9818015-4D4E-4A14-B001-31AB04CFC9E3",
                            Texto = "Estornada,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaSituacao.Estornada).ToString(),
                            Sequencia = 2
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "8B5A31D3-C7EC-4C73-BCEA-AB2C5B5B7C1B",
                            Texto = "Encomenda,",
                            DropDown = ((byte)Enumerador.Movimentacao.VendaModalidade.Encomenda).ToString(),
                            Sequencia = 3
                        },
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // Area-grouped Valor over 6B436B5C.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Argumento,
                            DashboardResultadoCampoGUID = "",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area,
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "6B436B5C-5EBF-4CFE-AA19-7B38AEBC9773",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                    }
                },
                new DashboardTabItem {
                    GUID = Guid.Parse("A9C20C27-460C-4BD8-82FC-3CE4B81795B0"),
                    DashboardResultadoGUID = "04E8982E-F002-4046-A710-CD16EB4F74DD",
                    Titulo = "Vendas por caixa nesse mês",
                    Largura = 780,
                    Altura = 491,
                    Top = 182,
                    Left = 25,
                    LarguraMinimo = 250,
                    AlturaMinimo = 300,
                    Tipo = (byte) Enumerador.Bi.ResultadoTipo.Cartao,
                    Cor = "white-bg",
                    DashboardTabItemFiltro = new List<DashboardTabItemFiltro>
                    {
                        new DashboardTabItemFiltro()
                        {
                            // A Cartao with a chart-sized 780 by 491 layout and a 300 minimum
                            // height. Its filters are MesAtual and VendaSituacao.Encerrada, with
                            // Sequencia set before DropDown in the initializer, which does not
                            // affect the values.
                            DashboardResultadoFiltroGUID = "3AAD8C70-3276-438A-AD30-5DB51695BD7F",
                            PeriodoEscolhido = (byte) Enumerador.Bi.DataEscolhido.Dinamico,
                            PeriodoTipo = (byte) Enumerador.Componente.DataTipo.MesAtual,
                            Sequencia = 1
                        },
                        new DashboardTabItemFiltro()
                        {
                            DashboardResultadoFiltroGUID = "F9818015-4D4E-4A14-B001-31AB04CFC9E3",
                            Texto = "Encerrada,",
                            Sequencia = 2,
                            DropDown = ((byte)Enumerador.Movimentacao.VendaSituacao.Encerrada).ToString()
                        }
                    },
                    DashboardTabItemModelo = new List<DashboardTabItemModelo>
                    {
                        new DashboardTabItemModelo()
                        {
                            // The Valor model reads field ECB40143 with Area, and the Meta model
                            // groups field 52431A59 with Diverso. This is the same Valor-plus-Meta
                            // shape as the Grafico templates, though the Tipo is Cartao.
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Valor,
                            DashboardResultadoCampoGUID = "ECB40143-7D5F-48D4-8691-273C2DAF0804",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Area
                        },
                        new DashboardTabItemModelo()
                        {
                            Tipo = (byte) Enumerador.Bi.DashboardTabItemModeloTipo.Meta,
                            DashboardResultadoCampoGUID = "52431A59-7247-48F8-ADBC-4BE559B9B9F3",
                            Agrupamento = (byte) Enumerador.Bi.TipoCampoAgrupar.Diverso
                        },
                    }
                },

            };

            // FirstOrDefault returns the first template in list order whose GUID equals the
            // argument, or null when none does. The other templates built in this call are
            // dropped, and the returned object is not attached to the context.
            return retorno.FirstOrDefault(f=> f.GUID == guid);
        }

        /// <summary>
        /// Turns the template for guid into a new DashboardTabItem under dashboardTabId. It picks
        /// the template by module and stamps it with new metadata. It then resolves the
        /// DashboardResultado and each child collection in turn: fields, filters, widgets, then
        /// models with their calculations. Finally it adds the item and saves. Every unresolved
        /// GUID returns at once with a message, before the Add call, so the item never reaches the
        /// context. Exceptions are caught and reported through Message, and Success is set to true
        /// only after the save returns.
        /// </summary>
        public GenericSimpleResult AdicionarModelo(Guid guid, byte modulo, long dashboardTabId)
        {
            // The result starts out empty. Each early return leaves Success as GenericSimpleResult
            // initialises it, and only the path that reaches the save sets it.
            var retorno = new GenericSimpleResult();

            // The try also covers building the template. A FormatException from Guid.Parse on
            // malformed GUID text, or from a ValorManual parse, therefore ends up in Message
            // rather than propagating to the caller.
            try
            {
                // Starts as a new, empty item and is replaced only when the module matches below.
                DashboardTabItem dashboardModelo = new DashboardTabItem();
                // Only Movimentacao has a template source here, and every catalog entry returned
                // by GetModelos uses that module.
                if(modulo == (byte)Enumerador.dbo.ModuloID.Movimentacao)
                {
                    // Returns a fresh object graph on each call, or null when guid matches no
                    // template. That is why the mutations below are confined to this one add.
                    dashboardModelo = GetModeloMovimentacao(guid);
                }

                // A null here means guid matched no template, which leads to the "Modelo não
                // encontrado" branch.
                if(dashboardModelo != null)
                {
                    // Inclusao and Edicao each read DateTime.Now separately, in local time, so the
                    // two stamps can differ by a few ticks. The same holds for every child stamped
                    // below.
                    dashboardModelo.Inclusao = DateTime.Now;
                    dashboardModelo.Edicao = DateTime.Now;
                    // A fresh GUID replaces the template key, so adding the same template twice
                    // gives two items with distinct GUIDs, and no stored item carries a catalog
                    // GUID.
                    dashboardModelo.GUID = Guid.NewGuid();
                    // dashboardTabId is used as given. This method does not check that the tab
                    // exists; only the save would reveal it.
                    dashboardModelo.DashboardTabID = dashboardTabId;

                    // Guid.Parse throws on null or malformed text. The exception goes to the outer
                    // catch, where it becomes Message.
                    Guid resultadoGuid = Guid.Parse(dashboardModelo.DashboardResultadoGUID);
                    // Looks up the result by GUID across all DashboardResultado rows visible to
                    // this context, and takes the first match.
                    DashboardResultado dashboardResultado = context.DashboardResultado.FirstOrDefault(f => f.GUID == resultadoGuid);

                    // When no result row has that GUID, the message names the missing GUID and the
                    // method returns. For example, it reads "Resultado não encontrado:
                    // 04E8982E-F002-4046-A710-CD16EB4F74DD" if that row is absent.
                    if (dashboardResultado == null)
                    {
                        retorno.Message = "Resultado não encontrado: " +  dashboardModelo.DashboardResultadoGUID;
                        return retorno;
                    }

                    // The numeric ID is copied onto the item, while the GUID string stays set as
                    // well. Only the ID ties the stored item to its result.
                    dashboardModelo.DashboardResultadoID = dashboardResultado.ID;

                    // Field entries exist only on Tabela templates. Unlike the widget, model and
                    // calculation GUIDs further down, each field's GUID is parsed without an
                    // emptiness check, so an empty or missing GUID here fails the whole add.
                    foreach (var campo in dashboardModelo.DashboardTabItemCampo)
                    {
                        // Each field gets its own timestamps and a new GUID, just as the item
                        // does, so the template data is never saved under a template identity.
                        campo.Inclusao = DateTime.Now;
                        campo.Edicao = DateTime.Now;
                        campo.GUID = Guid.NewGuid();

                        // Any parse failure here aborts through the outer catch, leaving the
                        // fields processed so far changed only on this discarded in-memory copy.
                        Guid resultadoCampoGuid = Guid.Parse(campo.DashboardResultadoCampoGUID);
                        // One database query per field. The three-field product tables cost three
                        // lookups, even though the same field rows recur in several templates.
                        Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);
                        if (dashboardResultadoCampo == null)
                        {
                            // The missing field GUID is appended to the message, so the caller can
                            // see which row to create.
                            retorno.Message = "Resultado Campo não encontrado: " + campo.DashboardResultadoCampoGUID;
                            return retorno;
                        }

                        // Storing the resolved ID ties the field to its DashboardResultadoCampo
                        // row.
                        campo.DashboardResultadoCampoID = dashboardResultadoCampo.ID;
                    }

                    // Each filter must resolve to a DashboardResultadoFiltro row; each is looked up
                    // on its own.
                    foreach (var filtro in dashboardModelo.DashboardTabItemFiltro)
                    {
                        // Each filter is stamped with timestamps and a new GUID, in the same way
                        // as the item and its fields.
                        filtro.Inclusao = DateTime.Now;
                        filtro.Edicao = DateTime.Now;
                        filtro.GUID = Guid.NewGuid();

                        // A filter with null or malformed GUID text throws here. Every filter in
                        // the templates carries non-empty text, so each one always queries the
                        // database.
                        Guid resultadoFiltroGuid = Guid.Parse(filtro.DashboardResultadoFiltroGUID);
                        // The lookup matches by GUID alone, so it accepts a filter row of any
                        // DashboardResultado, not only the one resolved above for this item.
                        Models.Bi.DashboardResultadoFiltro dashboardResultadoFiltro = context.DashboardResultadoFiltro.FirstOrDefault(f => f.GUID == resultadoFiltroGuid);

                        if (dashboardResultadoFiltro == null)
                        {
                            // For example, a missing Hoje period row produces "Resultado filtro
                            // não encontrado: 3AAD8C70-3276-438A-AD30-5DB51695BD7F".
                            retorno.Message = "Resultado filtro não encontrado: " + filtro.DashboardResultadoFiltroGUID;
                            return retorno;
                        }

                        // The resolved ID replaces nothing else; the GUID string remains on the
                        // filter as well.
                        filtro.DashboardResultadoFiltroID = dashboardResultadoFiltro.ID;
                    }

                    // Widgets exist only on the weekly-total template. Each of the three title
                    // slots is resolved in its own block with the same shape, and the blocks run
                    // in slot order 1, 2, 3. A failure in slot 1 therefore returns before slots 2
                    // and 3 are looked at.
                    foreach (var widget in dashboardModelo.DashboardTabItemWidget)
                    {
                        // Widget timestamps and GUID follow the same rule as every other child.
                        widget.Inclusao = DateTime.Now;
                        widget.Edicao = DateTime.Now;
                        widget.GUID = Guid.NewGuid();

                        // The slot is skipped when its field GUID is empty. In the weekly
                        // template, that leaves slot 2 without a Titulo2CampoID.
                        if (!string.IsNullOrEmpty(widget.Titulo1CampoGUID))
                        {
                            Guid resultadoCampoGuid = Guid.Parse(widget.Titulo1CampoGUID);

                            Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);

                            if (dashboardResultadoCampo == null)
                            {
                                retorno.Message = "Resultado campo não encontrado: " + widget.Titulo1CampoGUID;
                                return retorno;
                            }
                            // Stores the ID of the field shown in slot 1.
                            widget.Titulo1CampoID = dashboardResultadoCampo.ID;
                        }

                        // The same check is made for slot 2, which is empty in the shipped widget
                        // template.
                        if (!string.IsNullOrEmpty(widget.Titulo2CampoGUID))
                        {
                            Guid resultadoCampoGuid = Guid.Parse(widget.Titulo2CampoGUID);

                            Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);

                            if (dashboardResultadoCampo == null)
                            {
                                retorno.Message = "Resultado campo não encontrado: " + widget.Titulo2CampoGUID;
                                return retorno;
                            }
                            // Stores the ID of the field shown in slot 2.
                            widget.Titulo2CampoID = dashboardResultadoCampo.ID;
                        }

                        // The same check is made for slot 3, which points at field 6B436B5C in the
                        // weekly template.
                        if (!string.IsNullOrEmpty(widget.Titulo3CampoGUID))
                        {
                            Guid resultadoCampoGuid = Guid.Parse(widget.Titulo3CampoGUID);

                            Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);

                            if (dashboardResultadoCampo == null)
                            {
                                retorno.Message = "Resultado campo não encontrado: " + widget.Titulo3CampoGUID;
                                return retorno;
                            }
                            // Stores the ID of the field shown in slot 3.
                            widget.Titulo3CampoID = dashboardResultadoCampo.ID;
                        }
                    }

                    // Models carry an optional field reference and a nested list of calculations.
                    // Each model is handled fully, including its calculations, before the next
                    // model starts, so a failure inside the first model's calculations stops the
                    // add before the second model is touched.
                    foreach (var modelo in dashboardModelo.DashboardTabItemModelo)
                    {
                        // Models are stamped with timestamps and a new GUID, like every other
                        // child.
                        modelo.Inclusao = DateTime.Now;
                        modelo.Edicao = DateTime.Now;
                        modelo.GUID = Guid.NewGuid();

                        // Argumento models in the templates carry an empty field GUID and skip
                        // this lookup. Valor, Meta and Categoria models always name a field.
                        if (!string.IsNullOrEmpty(modelo.DashboardResultadoCampoGUID))
                        {
                            Guid resultadoCampoGuid = Guid.Parse(modelo.DashboardResultadoCampoGUID);
                            Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);
                            if (dashboardResultadoCampo == null)
                            {
                                retorno.Message = "Resultado campo não encontrado: " + modelo.DashboardResultadoCampoGUID;
                                return retorno;
                            }
                            // Stores the field ID only for models that named a field. Others keep
                            // whatever DashboardTabItemModelo starts with.
                            modelo.DashboardResultadoCampoID = dashboardResultadoCampo.ID;
                        }


                        // Calculations exist only on the average-per-day and profit cards. Each
                        // entry is stamped and, when it names a field, resolved in the same way as
                        // the models.
                        foreach (var calculo in modelo.DashboardTabItemCalculo)
                        {
                            calculo.Inclusao = DateTime.Now;
                            calculo.Edicao = DateTime.Now;
                            calculo.GUID = Guid.NewGuid();

                            // The Digitado "-" entry of the profit card has an empty field GUID
                            // and is skipped. The Digitado "/" entry of the average card names a
                            // field, so it is looked up.
                            if (!string.IsNullOrEmpty(calculo.DashboardResultadoCampoGUID))
                            {
                                Guid resultadoCampoGuid = Guid.Parse(calculo.DashboardResultadoCampoGUID);

                                Models.Bi.DashboardResultadoCampo dashboardResultadoCampo = context.DashboardResultadoCampo.FirstOrDefault(f => f.GUID == resultadoCampoGuid);

                                if (dashboardResultadoCampo == null)
                                {
                                    retorno.Message = "Resultado campo não encontrado: " + calculo.DashboardResultadoCampoGUID;
                                    return retorno;
                                }

                                // Stores the field ID on the calculation entry.
                                calculo.DashboardResultadoCampoID = dashboardResultadoCampo.ID;
                            }

                        }
                    }

                    // Adding the root entity to the DbSet also marks the reachable, untracked
                    // child entities in its collections as added. So fields, filters, widgets,
                    // models and calculations are all inserted along with the item.
                    context.DashboardTabItem.Add(dashboardModelo);
                    // Saves through the context's SaveChangesBasic. If it throws, Success stays
                    // unset and the catch below turns the error into Message.
                    context.SaveChangesBasic();
                    // Success is set only after every lookup has resolved and the save has
                    // returned.
                    retorno.Success = true;
                }
                else
                {
                    // Reached when GetModeloMovimentacao found no template for guid.
                    retorno.Message = "Modelo não encontrado";
                }
            }
            catch (Exception ex)
            {

                // InnerException.Exception builds the message text from the caught exception, with
                // false passed as its second argument. The exception itself is not rethrown.
                retorno.Message = InnerException.Exception(ex, false);
            }
            // A single return for the success, not-found and exception paths; only the early
            // returns above leave from inside the loops.
            return retorno;
        }

        /// <summary>
        /// Lists IDs and titles of BI.DashboardTabItem rows for a combo box, read with plain
        /// ADO.NET from a database chosen by name. It does not use the EF context, so it sees only
        /// data already committed in that database. Exceptions from opening or reading are not
        /// caught here and reach the caller.
        /// </summary>
        public List<ComboBoxGrandeID> GetResultados(string conexao, string nomeBanco)
        {
            var retorno = new List<ComboBoxGrandeID>();

            // string.Replace swaps every ordinal, case-sensitive occurrence of "Empresa" in the
            // connection string for nomeBanco. For example, "Server=s;Database=Empresa;" with
            // nomeBanco "Banco1" becomes "Server=s;Database=Banco1;". If the text does not contain
            // "Empresa", the string is left unchanged and the base connection's database is used.
            conexao = conexao.Replace("Empresa", nomeBanco);
            // The using block disposes the connection even when an exception escapes, and disposal
            // closes it.
            using (var connection = new SqlConnection(conexao))
            {
                using (var cmd = connection.CreateCommand())
                {
                    // The query reads every row of BI.DashboardTabItem, sorted by Titulo under the
                    // database's collation, without any filter by tab or company.
                    cmd.CommandText = $@"SELECT ID, Titulo FROM BI.DashboardTabItem ORDER BY Titulo";

                    // The connection is opened only after the command text is set, right before
                    // execution.
                    connection.Open();
                    // ExecuteReader returns a forward-only reader, which is read row by row below.
                    SqlDataReader reader = cmd.ExecuteReader();
                    // Each row becomes one combo entry, in the order the query returned. An empty
                    // table gives an empty list.
                    while (reader.Read())
                    {
                        var obj = new ComboBoxGrandeID();

                        // The ID goes through ToString before Convert.ToInt64. A DBNull ID would
                        // turn into an empty string and throw a FormatException.
                        obj.id = Convert.ToInt64(reader["ID"].ToString());
                        // DBNull.ToString returns an empty string, so a null Titulo becomes an
                        // empty nome rather than an exception.
                        obj.nome = reader["Titulo"].ToString();
                        retorno.Add(obj);
                    }
                    // The reader is closed before the connection; both are also released when the
                    // using blocks end.
                    reader.Close();
                    connection.Close();
                }
            }
            // Returns the collected entries, possibly none.
            return retorno;
        }
    }
}
