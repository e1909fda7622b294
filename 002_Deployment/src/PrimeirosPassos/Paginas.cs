/*
 * Builds the catalogue of screens for a first-steps guide. Each public method takes a position
 * number chosen by the caller and returns a new Tela holding that number, a fixed Portuguese title
 * and description, a view path and an empty help link. The class has no fields, so its methods can
 * be called in any order and any number of times, and each call allocates an object the caller
 * owns and may change. Nothing here checks, stores or sorts the numbers, so ordering and
 * uniqueness are left entirely to the caller. View paths follow
 * Areas/area/Views/controller/action, and a block comment's group can mix areas in its paths.
 */
using System;

namespace Deployment.PrimeirosPassos
{
    /// <summary>
    /// Every builder below assigns UrlHelp an empty string rather than null, and each Url is a
    /// non-empty path. A consumer looking for a help link therefore has to test for emptiness, not
    /// for null.
    /// </summary>
    public class Paginas
    {

        /// <summary>
        /// Numero is copied from the argument unchanged, with no range or duplicate check. For
        /// example, Colaboradores(1) yields Numero 1 and title Colaboradores. Because the parameter
        /// is a byte, positions can only run from 0 to 255.
        /// </summary>
        public Tela Colaboradores(byte numero)
        {
            // A fresh object is built on each call, so two calls with the same number give
            // separate Tela instances. Editing one of them does not affect the other or any later
            // result.
            return new Tela
            {
                Numero = numero,
                Titulo = "Colaboradores",
                Descricao = "Aqui você cadastra os funcionários da empresa.",
                Url = "Areas/Cadastro/Views/Colaborador/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Points at the GrupoPermissao controller in the Seguranca area. The Permissoes
        /// description below delegates permissions to a permission group, so that text assumes
        /// records from this screen.
        /// </summary>
        public Tela GrupoPermissoes(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Grupo de Permissões",
                Descricao = "Aqui você vai informar os horários e estabelecimentos que o usuário terá acesso.",
                Url = "Areas/Seguranca/Views/GrupoPermissao/Index",
                UrlHelp = ""
            };
        }
        /// <summary>
        /// The Seguranca path uses the singular Usuario controller, while the method and title are
        /// plural, so renaming one does not rename the other.
        /// </summary>
        public Tela Usuarios(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Usuários",
                Descricao = "Nesse cadastro você vai informar os usuários que terão acesso ao sistema.",
                Url = "Areas/Seguranca/Views/Usuario/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Its description assigns screens, reports and dashboards to a permission group, and its
        /// path is Seguranca/Permissao/Index.
        /// </summary>
        public Tela Permissoes(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Permissões",
                Descricao = "Delegar permissões para um grupo de permissões, defininindo quais telas, relatórios, dashboards entre outros o usuário terá permissão",
                Url = "Areas/Seguranca/Views/Permissao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The apostrophe in the title Log's is display text only. The path uses the plain Log
        /// controller.
        /// </summary>
        public Tela Logs(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Log's",
                Descricao = "Tela com informações de login e logout dos usuários",
                Url = "Areas/Seguranca/Views/Log/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Points at the Auditoria controller under Seguranca. The description promises a per-user
        /// history of inserts, edits and deletions.
        /// </summary>
        public Tela Auditoria(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Auditoria",
                Descricao = "Nessa tela você terá todas as informações que cada usuário fez, como por exemplo: Inclusão, Edição e Exclusão de cadastros.",
                Url = "Areas/Seguranca/Views/Auditoria/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// This is the only builder in this class whose path lies in the Configuracao area.
        /// </summary>
        public Tela PainelControle(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Painel de Controle",
                Descricao = "Aqui fica as configurações do sistema.",
                Url = "Areas/Configuracao/Views/PainelControle/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// First builder in the Financeiro area. Its path uses the singular PlanoConta controller,
        /// although the method name is plural.
        /// </summary>
        public Tela PlanoContas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Plano de Contas",
                Descricao = "É o principal instrumento de captação de informações que alimentam o sistema financeiro de uma empresa. Ele é necessário para a empresa consiga registrar todas as movimentações financeiras e eventos da sua atividade de forma estruturada.",
                Url = "Areas/Financeiro/Views/PlanoConta/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The description tells the user to create at least one entry named 'Geral' if cost
        /// centres are not used. Its path is Financeiro/CentroResultado/Index.
        /// </summary>
        public Tela CentroResultados(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Centro de Resultados",
                Descricao = "Utilizado para analisar a produção financeira de cada área da empresa. Obs.: Caso não use esse cadastro, crie pelo um cadastro com nome 'Geral'.",
                Url = "Areas/Financeiro/Views/CentroResultado/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Path uses the singular ContaFinanceira controller. The description lists a safe and bank
        /// accounts as examples of what gets registered.
        /// </summary>
        public Tela ContasFinanceiras(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Contas Financeiras",
                Descricao = "Nesse cadastro você informa suas contas, por exemplo: Cofre, Contas Bancárias, entre outros.",
                Url = "Areas/Financeiro/Views/ContaFinanceira/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the FormaPagamento controller under Financeiro. The examples in the description
        /// are cash, card and cheque.
        /// </summary>
        public Tela FormasPagamentos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Formas de Pagamentos",
                Descricao = "Escolha as formas de pagamentos, como por exemplo: Dinheiro, Cartão, Cheque, entre outros.",
                Url = "Areas/Financeiro/Views/FormaPagamento/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Financeiro/ContaReceber/Index, the receivables counterpart of the ContaPagar
        /// screen built next.
        /// </summary>
        public Tela ContasReceber(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Contas a Receber",
                Descricao = "Cadastro que permite à empresa organizar sua cobrança e suas receitas.",
                Url = "Areas/Financeiro/Views/ContaReceber/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Financeiro/ContaPagar/Index. It is a different controller from the fixed-bills
        /// screen, ContaPagarFixa.
        /// </summary>
        public Tela ContasPagar(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Contas a Pagar",
                Descricao = "Cadastro que permite à empresa organizar de suas despesas.",
                Url = "Areas/Financeiro/Views/ContaPagar/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The description says a single Pagamento screen settles both payables and receivables.
        /// </summary>
        public Tela Pagamentos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Pagamentos",
                Descricao = "Cadastro para pagamentos de contas a pagar ou contas a receber.",
                Url = "Areas/Financeiro/Views/Pagamento/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The Negociacao controller sits under Financeiro, and its text limits it to receivables
        /// that are overdue or open.
        /// </summary>
        public Tela Negociacao(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Negociação",
                Descricao = "Cadastro para negociação de contas a receber atrasadas em abertas.",
                Url = "Areas/Financeiro/Views/Negociacao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Uses its own ContaPagarFixa controller, kept apart from ContaPagar, for recurring bills
        /// such as water and electricity.
        /// </summary>
        public Tela ContasPagarFixas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Contas a Pagar - Fixas",
                Descricao = "Cadastro para controlar suas Contas a pagar fixas, como por exemplo: Água, Luz, Boletos, entre outros.",
                Url = "Areas/Financeiro/Views/ContaPagarFixa/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Transfers money between financial accounts through the TransferenciaConta controller. Do
        /// not confuse it with TransferenciaEstoque, which lives in the Estoque area.
        /// </summary>
        public Tela TransferenciasEntreContas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Transferências entre Contas",
                Descricao = "Cadastro para tranferências de valores entre contas financeiras.",
                Url = "Areas/Financeiro/Views/TransferenciaConta/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the FluxoCaixa controller under Financeiro. This is the last Financeiro builder
        /// before the stock group.
        /// </summary>
        public Tela FluxoCaixa(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Fluxo de Caixa",
                Descricao = "É uma gestão que projeta todas as entradas e as saídas de recursos financeiros, indicando seu saldo e valore por dia ou periódo.",
                Url = "Areas/Financeiro/Views/FluxoCaixa/Index",
                UrlHelp = ""
            };
        }

        /* Movimentação Estoque */

        public Tela Operacao(byte numero)
        {
            // Opens the stock-movement group, but this screen's path sits in the Movimentacao
            // area, not Estoque.
            return new Tela
            {
                Numero = numero,
                Titulo = "Operação",
                Descricao = "Cadastro para informar quais tipos de Entrada/Saída, como por exemplo: Compra normal, NF-e, entre outros.",
                Url = "Areas/Movimentacao/Views/Operacao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The path uses the Preco controller, not a name matching the method. The description says
        /// several price tables may coexist.
        /// </summary>
        public Tela TabelasDePrecos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Tabela de Preços",
                Descricao = "Cadastro de tabela de preços, no lanrovia você poderá ter várias tabelas.",
                Url = "Areas/Movimentacao/Views/Preco/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// This is the first path in the Estoque area. It registers stock sectors for an
        /// establishment.
        /// </summary>
        public Tela Setores(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Setores",
                Descricao = "Aqui você informa quais serão os setores de estoque que terá seu estabelecimento/empresa.",
                Url = "Areas/Estoque/Views/Setor/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The title reads Unidade de Medidas, and the path is Movimentacao/Medida/Index. It is not
        /// in the Estoque area despite its group.
        /// </summary>
        public Tela Medidas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Unidade de Medidas",
                Descricao = "São utilizadas para classificar e quantificar os produtos, condição básica para o controle das informações de movimentações dos itens. Como por exemplo: Unidade, Kilo, Pacote, entre outros.",
                Url = "Areas/Movimentacao/Views/Medida/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the Grade controller under Movimentacao. It is used for attributes such as size,
        /// number and colour.
        /// </summary>
        public Tela GradeProdutos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Grades de Produtos",
                Descricao = "Cadastro para organizar seu estoque de acordo com a característica de um item como tamanho, número, cor, etc.",
                Url = "Areas/Movimentacao/Views/Grade/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Movimentacao/Produto/Index. Its description is one of the longest strings in the
        /// class.
        /// </summary>
        public Tela Produtos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Produtos",
                Descricao = "E a base de gestão da cadeia de abastecimento: nele é que se registram todos os produtos transacionados, bem como suas características, necessárias às diferentes áreas intervenientes no processo de produção, estocagem, distribuição, abastecimento, comercialização, tributação etc",
                Url = "Areas/Movimentacao/Views/Produto/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// A stock count screen whose path is in the Estoque area, on the Balanco controller.
        /// </summary>
        public Tela Balanco(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Balanço",
                Descricao = "A única forma de ter certeza que o controle de estoque está correto é contando os produtos.",
                Url = "Areas/Estoque/Views/Balanco/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Purchases go through Movimentacao/Compra/Index, using whichever Operacao the user picks.
        /// </summary>
        public Tela Compras(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Compras",
                Descricao = "Faça suas compras de mercadórias através da operação que desejar.",
                Url = "Areas/Movimentacao/Views/Compra/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The method name is used as it stands. The controller it points to is AcertoAjuste under
        /// Estoque.
        /// </summary>
        public Tela AcertoJusteEstoque(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Acerto/Ajuste de Estoque",
                Descricao = "Lançamento efetuado a título de baixa de estoque decorrente de perda, roubo ou deterioração), sempre que constatadas perdas em estoque, devido ao fato das mercadorias comercializadas serem perecíveis ou mesmo por roubo, furto, desaparecimento ou deteriora.",
                Url = "Areas/Estoque/Views/AcertoAjuste/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Moves goods between establishments through Estoque/TransferenciaEstoque/Index, which is
        /// separate from the money transfer screen.
        /// </summary>
        public Tela TransferenciaEstoque(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Tranferência de Estoque",
                Descricao = "É a transferência de mercadorias de estoque de um estabelecimento para outro estabelecimento.",
                Url = "Areas/Estoque/Views/TransferenciaEstoque/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Although it sits in the stock group, the path is Financeiro/Comissao/Index. The
        /// description lists four sources a commission can be based on.
        /// </summary>
        public Tela ComissaoMovimentacao(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Comissões",
                Descricao = "Configure como será implantado as comissões, a comissão pode ser configurada pela as seguintes situações: Contas a receber, Venda/Encomenda, Ordem de Serviço e Produtos/Serviços.",
                Url = "Areas/Financeiro/Views/Comissao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Points to the ComissaoFechamento controller under Financeiro, with the word order
        /// reversed from the method name. This is the last builder of the stock group.
        /// </summary>
        public Tela FechamentoComissaoMovimentacao(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Fechamento de Comissão",
                Descricao = "Faça o fechamento da comissão, olhando o extrato de cada colaborador.",
                Url = "Areas/Financeiro/Views/ComissaoFechamento/Index",
                UrlHelp = ""
            };
        }

        // Fim

        /* Movimentação */

        public Tela Orcamentos(byte numero)
        {
            // Opens the sales-movement group. The path is Movimentacao/Orcamento/Index.
            return new Tela
            {
                Numero = numero,
                Titulo = "Orçamentos",
                Descricao = "É um documento de início da venda – um demonstrativo da necessidade e do interesse do cliente em seus produtos",
                Url = "Areas/Movimentacao/Views/Orcamento/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the Venda controller under Movimentacao.
        /// </summary>
        public Tela Vendas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Vendas",
                Descricao = "Vendas de mercadorias para clientes.",
                Url = "Areas/Movimentacao/Views/Venda/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Movimentacao/Romaneio/Index. Here the method name and the controller match.
        /// </summary>
        public Tela Romaneio(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Romaneio",
                Descricao = "Documento utilizado em transporte de mercadórias, que lista a carga transportada.",
                Url = "Areas/Movimentacao/Views/Romaneio/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Registers the services offered through the Servico controller. The OrdemServico screen
        /// that follows issues orders for them.
        /// </summary>
        public Tela Servicos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Serviços",
                Descricao = "Cadastrar os serviços prestados da sua empresa.",
                Url = "Areas/Movimentacao/Views/Servico/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Movimentacao/OrdemServico/Index, the last service-related path in this group.
        /// </summary>
        public Tela OrdemServico(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Ordem de Serviço",
                Descricao = "Emite ordens de serviços para prestação de serviços",
                Url = "Areas/Movimentacao/Views/OrdemServico/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the Encomenda controller, which closes the sales-movement group.
        /// </summary>
        public Tela Encomendas(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Encomendas",
                Descricao = "Controle da produção até a entrega das encomendas.",
                Url = "Areas/Movimentacao/Views/Encomenda/Index",
                UrlHelp = ""
            };
        }

        // Fim

        /* Movimentação PDV */

        public Tela FrenteCaixa(byte numero)
        {
            // Opens the point-of-sale group. The path is Movimentacao/FrenteCaixa/Index, a
            // separate controller from Caixa.
            return new Tela
            {
                Numero = numero,
                Titulo = "Frente de Caixa",
                Descricao = "Cadastre seus frentes de caixa.",
                Url = "Areas/Movimentacao/Views/FrenteCaixa/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// This and the next two builders share the Caixa controller, and only their action
        /// differs. This one uses Index.
        /// </summary>
        public Tela Caixa(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Caixa",
                Descricao = "Faça seus recebimentos de vendas, controlando suas entradas e saídas de caixa.",
                Url = "Areas/Movimentacao/Views/Caixa/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Uses the Gestao action instead of Index. It is one of only two paths in this class that
        /// do not end in Index.
        /// </summary>
        public Tela GestaoCaixa(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Gestão de Caixas",
                Descricao = "Veja de forma gráfica ou listagem seus caixas em ação, mostrando as vendas, lançamentos, entre outras informações.",
                Url = "Areas/Movimentacao/Views/Caixa/Gestao",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Uses the VisualizarTodosCaixas action on the Caixa controller, the other path that does
        /// not end in Index.
        /// </summary>
        public Tela ConferenciaCaixa(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Conferência de Caixa",
                Descricao = "Faça a conferência de cada caixa após o fechamento, verificando e comparando informações dos caixa.",
                Url = "Areas/Movimentacao/Views/Caixa/VisualizarTodosCaixas",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Movimentacao/Instalacao/Index and closes the point-of-sale group.
        /// </summary>
        public Tela InstalacaoPDVDesktop(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Instalação PDV Desktop",
                Descricao = "Baixe e Instale a instalação do PDV Desktop.",
                Url = "Areas/Movimentacao/Views/Instalacao/Index",
                UrlHelp = ""
            };
        }

        //Fim

        /* Fiscal */

        public Tela GrupoTributacao(byte numero)
        {
            // Opens the Fiscal group. Every path from here to the end of the class is under
            // Areas/Fiscal.
            return new Tela
            {
                Numero = numero,
                Titulo = "Grupo Tributação",
                Descricao = "Cadastre quais os grupos de tributação sua empresa se encaixa.",
                Url = "Areas/Fiscal/Views/GrupoTributacao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the Tributo controller. The description covers federal, state and municipal
        /// taxes.
        /// </summary>
        public Tela Tributos(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Tributos",
                Descricao = "Informe quais os tributos sua empresa paga ou recolhe, sendo eles Federal, Estadual ou Municipal.",
                Url = "Areas/Fiscal/Views/Tributo/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the FormulaTributo controller and describes how each tax behaves.
        /// </summary>
        public Tela FormulaTributo(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Fórmula do Tributo",
                Descricao = "Cadastre de forma simples, como se comporta cada Tributo no seu estabelecimento.",
                Url = "Areas/Fiscal/Views/FormulaTributo/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The description says this screen combines the earlier fiscal records and computes
        /// taxation from them.
        /// </summary>
        public Tela RegraTributacao(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Regra de Tributação",
                Descricao = "Aqui é onde você agrupa todas as informações anteriores, é daqui onde é calculada sua tributação inteligente de acordo com suas parametrizações.",
                Url = "Areas/Fiscal/Views/RegraTributacao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the OperacaoInterestadual controller, which is singular, while the title and
        /// method are plural.
        /// </summary>
        public Tela OperacoesInterestadual(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Operações Interestadual",
                Descricao = "Informa quais estados você tem operações, detalhe os parâmetros rapidamente.",
                Url = "Areas/Fiscal/Views/OperacaoInterestadual/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to Fiscal/NaturezaOperacao/Index. It gives fiscal movements a descriptive label.
        /// </summary>
        public Tela NaturezaOperacao(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Natureza da Operação",
                Descricao = "Informe uma descrição pra sua movimentação Fiscal.",
                Url = "Areas/Fiscal/Views/NaturezaOperacao/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// Maps to the EquipamentoPOS controller. The title and the path keep the same casing.
        /// </summary>
        public Tela EquipamentoPOS(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Equipamento POS",
                Descricao = "Cadastre todos seus equipamento POS (Maquinetas de cartão), para serem utilizadas no projeto MFE.",
                Url = "Areas/Fiscal/Views/EquipamentoPOS/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The description says these equipment records are validated when the fiscal document is
        /// issued.
        /// </summary>
        public Tela EquipamentoCFe(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Equipamento CFe",
                Descricao = "Cadastre todos os seus equipamentos MFE, com as parametrizações para os mesmos, esse cadastro será validado na emissão do documento Fiscal.",
                Url = "Areas/Fiscal/Views/EquipamentoCFe/Index",
                UrlHelp = ""
            };
        }

        /// <summary>
        /// The title spells DF-e with a hyphen, but the path uses the DocumentoDFE controller. This
        /// is the last builder in the class.
        /// </summary>
        public Tela DFe(byte numero)
        {
            return new Tela
            {
                Numero = numero,
                Titulo = "Documentos Fiscais Eletrônicos (DF-e)",
                Descricao = "Geração de Documento Fiscal (NF-e, NFS-e, entre outros).",
                Url = "Areas/Fiscal/Views/DocumentoDFE/Index",
                UrlHelp = ""
            };
        }

        // Fim

    }
}
