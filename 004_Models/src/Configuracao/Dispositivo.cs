using Enumerador;
using Enumerador.Seguranca;
using Infra.Resource;
using Models.Aeb;
using Models.dbo;
using Models.Estoque;
using Models.Fiscal;
using Models.Financeiro;
using Models.Movimentacao;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [TrackChanges("Dispositivo", "Configuracao/Dispositivo")]
    [Table("Configuracao.Dispositivo")]
    public class Dispositivo
    {
        /// <summary>
        /// This builds a device with empty child collections. All scalar fields stay at their
        /// defaults, such as GUID empty and dates DateTime.MinValue, until the caller fills them.
        /// </summary>
        public Dispositivo()
        {
            // The collections start empty so a new, unsaved device can have child rows added
            // without null checks. When lazy-loading proxies are used, Entity Framework may still
            // replace them on materialised entities.
            this.DispositivoCategoria = new HashSet<DispositivoCategoria>();
            this.DispositivoImpressoraMarketPlace = new HashSet<DispositivoImpressoraMarketPlace>();
            this.DispositivoProduto = new HashSet<DispositivoProduto>();
            this.DispositivoParametro = new HashSet<DispositivoParametro>();
            this.DispositivoFormaPagamento = new HashSet<DispositivoFormaPagamento>();
            this.DispositivoMarketPlace = new HashSet<DispositivoMarketPlace>();
        }

        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id da empresa, id do SQL Central
        /// </summary>
        public int EmpresaID { get; set; }

        /// <summary>
        /// Id do estabelecimento, id do SQL Central
        /// </summary>
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// Se o registro está disponível ou não
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        public bool Ativo { get; set; }

        /// <summary>
        /// Nome do dispositivo
        /// </summary>
        [Required]
        public string Nome { get; set; }

        /// <summary>
        /// Codificação reduzida do dispositivo
        /// </summary>
        [SkipTracking(false)]
        public string Apelido { get; set; }

        /// <summary>
        /// Nome do computador na rede
        /// </summary>
        [Description("Nome S.O")]
        public string ComputadorNome { get; set; }

        /// <summary>
        /// Informação sobre o processador
        /// </summary>
        [SkipTracking(false)]
        public string CPU { get; set; }

        /// <summary>
        /// Informação sobre as memorias RAM
        /// </summary>
        [SkipTracking(false)]
        public string Memoria { get; set; }

        /// <summary>
        /// Informação sobre o sistema operacional, 32 ou 64
        /// </summary>
        [SkipTracking(false)]
        public string SO { get; set; }

        /// <summary>
        /// Identifica o tipo de impressão: 0; "Pegar Nome S.O.", 1; "Criando Prévia",2; "Escolher Impressora"
        /// </summary>
        [SkipTracking(false)]
        public byte ImpressaoTipo { get; set; }
        
        /// <summary>
        /// Id do registro na tabela DispositivoDFe
        /// </summary>
        [SkipTracking(false)]
        public int? DispositivoDFeID { get; set; }

        /// <summary>
        /// Id do registro na tabela FrenteCaixa
        /// </summary>
        [SkipTracking(false)]
        public int? FrenteCaixaID { get; set; }

        /// <summary>
        /// Id do registro na tabela Impressora
        /// </summary>
        [SkipTracking(false)]
        public int? ImpressoraID { get; set; }

        /// <summary>
        /// Id do registro na tabela EquipamentoCFe
        /// </summary>
        [SkipTracking(false)]
        public long? EquipamentoCFeID { get; set; }

        /// <summary>
        /// Se o evtevia deve hospedar a API
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Hospedar API")]
        public bool APIHospedar { get; set; }

        /// <summary>
        /// Endereço da API HTTPS
        /// </summary>
        [Description("API Endereço")]
        public string APIEndereco { get; set; }

        /// <summary>
        /// Tipo da API
        /// </summary>
        [Description("API Versão")]
        public byte APIVersao { get; set; }

        /// <summary>
        /// Se o evtevia deve hospedar o sincronizador
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Sincronização Automática?")]
        public bool SincronizacaoAutomatica { get; set; }

        /// <summary>
        /// Tipo do dispositivo: 1; "Desktop", 2; "Web",3; "Android",4; "Mac",5; "Linux",6; "IOS"
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.EnumDescription, typeof(Enumerador.Movimentacao.FrenteCaixaTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// Status do dispositivo, ligado ... desligado: 0,"Desligado",1,"Ligado"
        /// </summary>
        [SkipTracking(false)]
        public byte Status { get; set; }

        /// <summary>
        /// Identificação única do dispositivo
        /// </summary>
        [SkipTracking(false)]
        public string Identificacao { get; set; }

        /// <summary>
        /// se o aparelho pode tirar a pré-venda
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Pré-Venda?")]
        public bool PreVenda { get; set; }

        /// <summary>
        /// Se irá exportar as vendas que estão no banco de dados do dispositivo para o nuvem(SQL Central)
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Exportar para nuvem?")]
        public bool ExportarParaNuvem { get; set; }

        /// <summary>
        /// Confirmar exportação para nuvem
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Confirmar Exportação para nuvem?")]
        public bool ExportarParaNuvemConfirmar { get; set; }

        /// <summary>
        /// Imprimir os pedidos depois de criar ( comanda, mesa, venda, encomenda
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Imprimir após criar uma venda aberta?")]
        public bool ImprimirAposCriarUmaVendaAberta { get; set; }

        /// <summary>
        /// Perguntar se quer imprimir quando fechar um pedido
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Perguntar se quer imprimir?")]
        public bool PerguntarSeQuerImprimir { get; set; }

        /// <summary>
        /// Se antes de imprimir só mostra na tela
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Visualizar antes de imprimir?")]
        public bool VisualizarAntesDeImprimir { get; set; }

        /// <summary>
        /// Se existe balança no dispositivo
        /// </summary>
        [SkipTracking(false)]
        public bool Balanca { get; set; }

        /// <summary>
        /// Id do modelo da balança, conforme appsettings.json do Balanca
        /// </summary>
        [SkipTracking(false)]
        public int? BalancaModelo { get; set; }

        /// <summary>
        /// Paridade da porta serial
        /// </summary>
        [SkipTracking(false)]
        public int? BalancaParidade { get; set; }

        /// <summary>
        /// Porta serial
        /// </summary>
        [SkipTracking(false)]
        public string BalancaPortaSerial { get; set; }

        /// <summary>
        /// Quantidade de bits de dados da porta serial
        /// </summary>
        [SkipTracking(false)]
        public int? BalancaBitsDados { get; set; }

        /// <summary>
        /// Quantidade de bits de parada da porta serial
        /// </summary>
        [SkipTracking(false)]
        public int? BalancaBitsParada { get; set; }

        /// <summary>
        /// Quantidade de bits por segundo da porta serial
        /// </summary>
        [SkipTracking(false)]
        public int? BalancaBitsPorSegundo { get; set; }

        /// <summary>
        /// Se quer o balança ler o peso automaticamente
        /// </summary>
        [SkipTracking(false)]
        public bool BalancaLerPeso { get; set; }

        /// <summary>
        /// Impressora epson ( caminho )
        /// </summary>
        [Description("Impressora caminho LX300")]
        public string ImpressoraLX300Caminho { get; set; }

        /// <summary>
        /// Se vai atualizar o dispositivo ou não
        /// </summary>
        [SkipTracking(false)]
        public bool AtualizarVersao { get; set; }

        /// <summary>
        /// Última versão que o dispositivo foi atualizado
        /// </summary>       
        [SkipTracking(false)]
        public string VersaoAtual { get; set; }

        /// <summary>
        /// Se verifica o serviço do SQL Server
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Verificar serviço SQL Server?")]
        public bool VerificaServicoSQLServer { get; set; }

        /// <summary>
        /// Nome do serviço do SQL Server
        /// </summary>        
        [Description("Nome do serviço SQL Server?")]
        public string VerificaServicoSQLServerNome { get; set; }

        /// <summary>
        /// Se é produção simples
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Produção simples?")]
        public bool ProducaoSimples { get; set; }

        /// <summary>
        /// Id do registro na tabela Impressora, representa a impressora da produção simples
        /// </summary>
        [SkipTracking(false)]
        public int? ProducaoSimplesImpressoraID { get; set; }

        /// <summary>
        /// Abrir sincronizador
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Abrir sincronizador?")]
        public bool Sincronizador { get; set; }

        /// <summary>
        /// Caminho do progrma Sincronizador.exe
        /// </summary>
        [Description("Sincronizador caminho")]
        public string SincronizadorCaminho { get; set; }

        /// <summary>
        /// Nome do processo Sincronizador.exe
        /// </summary>
        [Description("Sincronizador Nome")]
        public string SincronizadorNome { get; set; }

        /// <summary>
        /// Abrir API
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Abrir api?")]
        public bool API { get; set; }

        /// <summary>
        /// Caminho do programa API.exe
        /// </summary>
        [Description("API caminho")]
        public string APICaminho { get; set; }

        /// <summary>
        /// Nome do processo API.exe
        /// </summary>
        [Description("API Nome")]
        public string APINome { get; set; }

        /// <summary>
        /// Verificar se o integrador está aberto
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        [Description("Verificar integrador se está aberto?")]
        public bool Integrador { get; set; }

        /// <summary>
        /// Caminho do Integrador.exe
        /// </summary>
        [Description("Integrador caminho")]
        public string IntegradorCaminho { get; set; }

        /// <summary>
        /// Se é um dispositivo local ou nuvem
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Seleciona)]
        public bool Local { get; set; }

        /// <summary>
        /// Se deve fazer sincronização (QACITEM,QACAMBIENTE,QACPROCESSAR,QACSETOR,QAPPEDIDO)
        /// </summary>
        [SkipTracking(false)]
        public bool Sincronizar { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os novos pedidos que chegaram
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaPendentes { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos em produção
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaEmProducao { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos que estão prontos
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaPedidoPronto { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos que estão a caminho da entrega
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaSaiuParaEntrega { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos que foram entregue a caminho
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaEntregue { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos que foram  finalizados
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaFinalizado { get; set; }

        /// <summary>
        /// Comando do gerenciador de comanda se vai aperecer os pedidos que foram cancelados
        /// </summary>
        [SkipTracking(false)]
        public bool EncomendaCancelado { get; set; }

        /// <summary>
        /// Identifica a ordem que irá aparecer o sinal no gerenciador comanda: 0;"Criação",1;"Código",2;"Descrição",3;"Numérico",4;"Impressão"
        /// </summary>
        [SkipTracking(false)]
        public byte EncomendaOrdernar { get; set; }

        /// <summary>
        /// Identifica se vai ser mostrado os pedidos que vieram dos marketplaces: 0;"Mostrar todos pedidos inclusive dos marketplaces",1;"Mostrar somenmos pedidos que vierem dos marketplaces",2;"Não mostrar pedidos dos marketplaces"
        /// </summary>
        [SkipTracking(false)]
        public byte EncomendaMarketPlace { get; set; }

        /// <summary>
        /// Ativando esse campo ao salvar ele trará os produtos destacados 
        /// Qual estado a tela vai abrir inicialmente? 0: Pesquisa simples 1: Todas as categorias 2: Destaque
        /// </summary>
        [SkipTracking(false)]
        public byte EncomendaAparencia { get; set; }

        /// <summary>
        /// Id do registro na tabela Desktop
        /// </summary>
        [SkipTracking(false)]
        public int? EncomendaMarketPlaceID { get; set; }

        /// <summary>
        /// Id do registro na tabela Ambiente
        /// </summary>
        [SkipTracking(false)]
        public int? ComandaAmbienteID { get; set; }

        /// <summary>
        /// Somente trazer comandas abertas
        /// </summary>
        [SkipTracking(false)]
        public bool ComandaAberto { get; set; }

        /// <summary>
        /// Somente trazer comandas ocupados
        /// </summary>
        [SkipTracking(false)]
        public bool ComandaOcupado { get; set; }

        /// <summary>
        /// Id do registro na tabela Ambiente
        /// </summary>
        [SkipTracking(false)]
        public int? MesaAmbienteID { get; set; }

        /// <summary>
        /// Somente trazer mesas abertas
        /// </summary>
        [SkipTracking(false)]
        public bool MesaAberto { get; set; }

        /// <summary>
        /// Somente trazer mesas ocupados
        /// </summary>
        [SkipTracking(false)]
        public bool MesaOcupado { get; set; }

        /// <summary>
        /// Somente trazer mesas reservadas
        /// </summary>
        [SkipTracking(false)]
        public bool MesaReservado { get; set; }

        /// <summary>
        /// Somente trazer mesas bloqueadas
        /// </summary>
        [SkipTracking(false)]
        public bool MesaBloqueado { get; set; }

        /// <summary>
        /// Se quer mostrar campo observação na venda quando apertar F4
        /// </summary>
        [SkipTracking(false)]
        public bool VendaMostrarCampoObservacao { get; set; }

        /// <summary>
        /// Se é para não mostrar o estoque na tela de touch
        /// </summary>
        [SkipTracking(false)]
        public bool NaoMostrarEstoque { get; set; }

        /// <summary>
        /// Identifica o tipo de tela que será usado: 0;"Modelo 1",1;"Modelo 2",2;"Modelo 3"
        /// </summary>
        [SkipTracking(false)]
        public byte Modelo { get; set; }

        /// <summary>
        /// Id do item que será pedido quando finaliza o kilo/conteúdo
        /// </summary>
        [SkipTracking(false)]
        public long? ProdutoID { get; set; }

        /// <summary>
        /// Tara da balança de pesagem
        /// </summary>
        [SkipTracking(false)]
        public decimal Tara { get; set; }

        /// <summary>
        /// Id da tesouraria para direcionar produtos avulsos
        /// </summary>
        [SkipTracking(false)]
        public int? ContaFinanceiroDestinoID { get; set; }

        /// <summary>
        /// Caminho do banner
        /// </summary>
        [SkipTracking(false)]
        public string Banner { get; set; }

        /// <summary>
        /// Senha para abrir a tela de gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public string Senha { get; set; }

        /// <summary>
        /// Se aceita dinheiro no caixa
        /// </summary>
        [SkipTracking(false)]
        public bool AceitaDinheiro { get; set; }

        /// <summary>
        /// Se aceita cartão no caixa
        /// </summary>
        [SkipTracking(false)]
        public bool AceitaCartao { get; set; }

        /// <summary>
        /// Se aceita pix no caixa
        /// </summary>
        [SkipTracking(false)]
        public bool AceitaPix { get; set; }

        /// <summary>
        /// Identifica o tema da tela: 0;"Padrão",1;"Branco",2;"Preto",3;"EvteVia"
        /// </summary>
        [SkipTracking(false)]
        public byte Tema { get; set; }

        /// <summary>
        /// Se as comandas e mesas opções 'vou levar/fiado', top/f2 se vai aparecer na grade o campo com esta opção
        /// </summary>
        [SkipTracking(false)]
        public bool OpcaoVouLevar { get; set; }

        /// <summary>
        /// De quanto em quanto segundos irá atualizar as comandas e mesas no gerenciador
        /// </summary>
        [SkipTracking(false)]
        public short ComandaMesaSegundoAtualizar { get; set; }

        /// <summary>
        /// De quanto em quanto segundos irá atualizar as encomendas no gerenciador
        /// </summary>
        [SkipTracking(false)]
        public short EncomendaSegundoAtualizar { get; set; }

        /// <summary>
        /// Exibir a foto na grade do quantum
        /// </summary>
        [SkipTracking(false)]
        public bool TouchExibirFoto { get; set; }

        /// <summary>
        /// Exibir os proximos ou anteriores campos na grade do touch
        /// </summary>
        [SkipTracking(false)]
        public bool TouchExibirAte { get; set; }

        /// <summary>
        /// Quantidade de campos de exibição na grade do touch
        /// </summary>
        [SkipTracking(false)]
        public short? TouchExibirAteQtde { get; set; }

        /// <summary>
        /// Tamanho do campo exibido na grade do touch
        /// </summary>
        [SkipTracking(false)]
        public short? TouchTamanho { get; set; }

        /// <summary>
        /// Altura do campo exibido na grade do touch
        /// </summary>
        [SkipTracking(false)]
        public short? TouchAltura { get; set; }

        /// <summary>
        /// Fonte do campo exibido na grade do touch
        /// </summary>
        [SkipTracking(false)]
        public short? TouchFonte { get; set; }

        /// <summary>
        /// Id do registro na tabela Preco
        /// </summary>
        [SkipTracking(false)]
        public int? EncomendaPrecoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Preco
        /// </summary>
        [SkipTracking(false)]
        public int? MesaPrecoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Preco
        /// </summary>
        [SkipTracking(false)]
        public int? ComandaPrecoID { get; set; }

        /// <summary>
        /// Se é para o jó rodar o comando do iFood SaveDeliveryOrder {"description":"iFood - Salvando entregador","command":"SaveDeliveryOrder","parameters":{"codigo":"323322005"}}
        /// </summary>
        [SkipTracking(false)]
        public bool AcompanharLogMarketPlace { get; set; }

        /// <summary>
        /// Bloqueia o fechamento do caixa de contingência até que não tenha gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public bool BloquearFechamentoCaixaContingencia { get; set; }

        /// <summary>
        /// Bloqueia o fechamento do caixa de comanda até que não tenha gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public bool BloquearFechamentoCaixaComanda { get; set; }

        /// <summary>
        /// Bloqueia o fechamento do caixa de mesa até que não tenha gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public bool BloquearFechamentoCaixaMesa { get; set; }

        /// <summary>
        /// Bloqueia o fechamento do caixa de venda até que não tenha gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public bool BloquearFechamentoCaixaVenda { get; set; }

        /// <summary>
        /// Bloqueia o fechamento do caixa de encomenda até que não tenha gerenciador de caixa
        /// </summary>
        [SkipTracking(false)]
        public bool BloquearFechamentoCaixaEncomenda { get; set; }

        /// <summary>
        /// Se é para abrir a tela de conferência de pedido depois de ter integrado
        /// </summary>
        [SkipTracking(false)]
        public bool ConferenciaAposIntegrar { get; set; }

        /// <summary>
        /// Id do registro na tabela estoque.Setor
        /// </summary>
        public long? SetorID { get; set; }

        /// <summary>
        /// Se é para perguntar qual impressora imprimir
        /// </summary>
        [SkipTracking(false)]
        public bool SelecionarImpressora { get; set; }

        /// <summary>
        /// Identifica se o emissor será local ou nuvem: 0;"Nuvem",1;"Local"
        /// </summary>
        [SkipTracking(false)]
        public bool ImpressaoDFeLocal { get; set; }

        /// <summary>
        /// Se o caixa possui um display da hyper ice, para exibir informações do caixa e dos produtos.
        /// </summary>
        [SkipTracking(false)]
        public bool Display { get; set; }

        /// <summary>
        /// Interface WEB que recebe os parametros para montar informações na tela do display da hyper ice
        /// </summary>
        [SkipTracking(false)]
        public string DisplayEndereco { get; set; }

        /// <summary>
        /// Mostrar ou não exclamação na tela de imprimir o pedido para escolher forma de envio
        /// </summary>
        [SkipTracking(false)]
        public bool EscolherFormaEnvio { get; set; }

        /// <summary>
        /// Último movimento que a atualização passou
        /// </summary>
        [SkipTracking(false)]
        public string UltimoMovimento { get; set; }

        /// <summary>
        /// Se deve pesquisar os produtos pela descrição tendo o cálculo de item pesado pelo seu valor numérico
        /// </summary>
        [SkipTracking(false)]
        public bool PesquisaProdutoDescricao { get; set; }

        /// <summary>
        /// Valor que será descartado quando achar o produto pela descrição
        /// </summary>
        [SkipTracking(false)]
        public string PesquisaProdutoDescricaoValor { get; set; }

        /// <summary>
        /// Última versão que será aplicada na atualização
        /// </summary>
        [SkipTracking(false)]
        public string AtualizarVersaoNumero { get; set; }

        /// <summary>
        /// Link da hospedagem onde fica os arquibos para fazer a atualização
        /// </summary>
        [SkipTracking(false)]
        public string AtualizarVersaoLink { get; set; }

        /// <summary>
        /// Identifica a orentação da tela: 0;"Vertirtal",1;"Horizontal"
        /// </summary>
        [SkipTracking(false)]
        public byte OrientacaoTela { get; set; }

        /// <summary>
        /// Identifica a mostra as cartegorias ao abrir o Quantum: 0;"Padrão",1;"Mostrar",2;"Não mostrar"
        /// </summary>
        [SkipTracking(false)]
        public byte VisualizarCategorias { get; set; }

        /// <summary>
        /// Identifica o tipo de equipamento: 0;"Balcão",1;"Comanda",2;"Delivery",3;"Encomenda",4;"Mesa",5;"Venda"
        /// </summary>
        [SkipTracking(false)]
        public byte Equipamento { get; set; }

        /// <summary>
        /// Se é para finalizar a venda automático depois de imprimir
        /// </summary>
        [SkipTracking(false)]
        public bool FinalizarVendaAutomatico { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo, para identificar a qual caixa a venda será direcionada para Baixa automática
        /// </summary>
        [SkipTracking(false)]
        public int? FinalizarVendaAutomaticoDispositivoID { get; set; }

        /// <summary>
        /// Se abrir o caixa ao finalizar o pedido
        /// </summary>
        [SkipTracking(false)]
        public bool FinalizarVendaAutomaticoAbrirCaixa { get; set; }

        /// <summary>
        /// Se fechar o caixa ao finalizar o pedido
        /// </summary>
        [SkipTracking(false)]
        public bool FinalizarVendaAutomaticoFecharCaixa { get; set; }

        /// <summary>
        /// Identifica se é para emitir o cupom quando sair para a entrega.
        /// </summary>
        [SkipTracking(false)]
        public bool EmitirCupomNaSaidaDoEntregador { get; set; }

        /// <summary>
        /// Se é para imprimir a produção localmente ili ao invés de enviar para a nuvem, exportar venda.
        /// </summary>
        [SkipTracking(false)]
        public bool ImprimirProducaoLocal { get; set; }

        /// <summary>
        /// Se o dispositivo será usado para receber pedidos on line
        /// </summary>
        [SkipTracking(false)]
        public bool? UtilizarParaRecebimentoOnline { get; set; }

        /// <summary>
        /// campo usado para nos ajudar 
        /// </summary>
        [SkipTracking(false)]
        public string Observacao { get; set; }

        #region Relacionamento
        /// <summary>
        /// The Empresa and Estabelecimento navigations bind by convention to EmpresaID and
        /// EstabelecimentoID. Those keys are non-nullable, so both relationships are required.
        /// </summary>
        public virtual Empresa Empresa { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// The attribute is needed because this class has two navigation properties of type
        /// Dispositivo. Without it Entity Framework cannot tell which foreign key belongs to which
        /// self-reference.
        /// </summary>
        [ForeignKey("DispositivoDFeID")]
        public virtual Dispositivo DispositivoDFe { get; set; }

        /// <summary>
        /// The FrenteCaixa, EquipamentoCFe and Setor navigations bind by convention to their
        /// nullable "...ID" keys, so each relationship is optional.
        /// </summary>
        public virtual FrenteCaixa FrenteCaixa { get; set; }
        /// <summary>
        /// This is bound by convention to ImpressoraID. It must keep that name to stay distinct
        /// from ProducaoSimplesImpressora.
        /// </summary>
        public virtual Impressora Impressora { get; set; }
        public virtual EquipamentoCFe EquipamentoCFe { get; set; }
        public virtual Setor Setor { get; set; }

        /// <summary>
        /// The navigation is named Produto but its type is Item, so the key is named explicitly.
        /// The key is a long? because Item keys are long.
        /// </summary>
        [ForeignKey("ProdutoID")]
        public virtual Item Produto { get; set; }
        /// <summary>
        /// There is no attribute here. The pairing with ProducaoSimplesImpressoraID relies on the
        /// convention of navigation name plus "ID", so renaming either property breaks the link. It
        /// is the second navigation to Impressora, next to Impressora/ImpressoraID.
        /// </summary>
        public virtual Impressora ProducaoSimplesImpressora { get; set; }
        /// <summary>
        /// The navigation name ContaFinanceira does not match the key prefix
        /// ContaFinanceiroDestinoID, so the attribute is required to bind them.
        /// </summary>
        [ForeignKey("ContaFinanceiroDestinoID")]
        public virtual ContaFinanceira ContaFinanceira { get; set; }
        /// <summary>
        /// Comanda, Encomenda and Mesa each point to Preco. Each navigation names its own key so
        /// the three relationships stay separate columns and do not collapse into one.
        /// </summary>
        [ForeignKey("ComandaPrecoID")]
        public virtual Preco ComandaPreco { get; set; }
        [ForeignKey("EncomendaPrecoID")]
        public virtual Preco EncomendaPreco { get; set; }
        [ForeignKey("MesaPrecoID")]
        public virtual Preco MesaPreco { get; set; }
        /// <summary>
        /// This is the second self-reference to Dispositivo. It is paired explicitly with
        /// FinalizarVendaAutomaticoDispositivoID so Entity Framework does not confuse it with
        /// DispositivoDFe.
        /// </summary>
        [ForeignKey("FinalizarVendaAutomaticoDispositivoID")]
        public virtual Dispositivo FinalizarVendaAutomaticoDispositivo { get; set; }
        /// <summary>
        /// These are one-to-many children of this device, keyed by the DispositivoID column on each
        /// child table.
        /// </summary>
        public virtual ICollection<DispositivoCategoria> DispositivoCategoria { get; set; }
        public virtual ICollection<DispositivoImpressoraMarketPlace> DispositivoImpressoraMarketPlace { get; set; }
        public virtual ICollection<DispositivoProduto> DispositivoProduto { get; set; }
        public virtual ICollection<DispositivoParametro> DispositivoParametro { get; set; }
        public virtual ICollection<DispositivoFormaPagamento> DispositivoFormaPagamento { get; set; }
        public virtual ICollection<DispositivoMarketPlace> DispositivoMarketPlace { get; set; }
        #endregion
        #region Apoio
        #region ApoioVisao        
        /// <summary>
        /// This is a display-only text form of Inclusao. NotMapped keeps Entity Framework from
        /// expecting a column for it.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // The format is fixed rather than culture based, so the text has the same shape on
                // every server, for example 05/03/2024 14:07:09.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                // The text is read as pt-BR (day first) whatever the current culture, so a value
                // written by the getter ("dd/MM/yyyy HH:mm:ss") parses back correctly. A null
                // string gives DateTime.MinValue, and an empty or malformed string throws
                // FormatException.
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
        /// <summary>
        /// This is a display-only text form of Edicao. NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                // This setter parses the same way as InclusaoFormatado: it reads pt-BR (day
                // first), gives DateTime.MinValue for null and throws FormatException for empty
                // or unparsable text.
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
        [NotMapped]
        public string AtivoNome
        {
            // It shows "Sim" for true and "Não" for false, and is read only.
            get { return Ativo == true ? "Sim" : "Não"; }
        }
        [NotMapped]
        public string TipoNome
        {
            // The description comes from the DispositivoTipo enumeration for the stored byte in
            // Tipo.
            get { return GenericEnum<Enumerador.Movimentacao.DispositivoTipo>.GetDescription(Tipo); }
        }
        #endregion
        #region ApoioController
        /// <summary>
        /// These GUID and name fields carry related-record identifiers to and from the controllers.
        /// They are never persisted, so they must be resolved to the numeric IDs before saving.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGuid { get; set; }
        [NotMapped]
        public string EstabelecimentoNome { get; set; }
        [NotMapped]
        public string DispositivoDFeGuid { get; set; }
        [NotMapped]
        public string FrenteCaixaGuid { get; set; }
        [NotMapped]
        public string ImpressoraGuid { get; set; }
        [NotMapped]
        public string EquipamentoCFeGuid { get; set; }
        [NotMapped]
        public string ProducaoSimplesImpressoraGuid { get; set; }
        [NotMapped]
        public string ContaFinanceiraGuid { get; set; }
        [NotMapped]
        public string EncomendaPrecoGUID { get; set; }
        [NotMapped]
        public string MesaPrecoGUID { get; set; }
        [NotMapped]
        public string ComandaPrecoGUID { get; set; }
        /// <summary>
        /// It holds the GUID of the estoque.Setor record that the controller resolves to SetorID.
        /// </summary>
        [NotMapped]
        public string SetorGUID { get; set; }
        /// <summary>
        /// Pegar os 6 caracteres do guid e deixar só os numeros para digitar na tela para acessar o treinamento.
        /// </summary>
        [NotMapped]
        public string CodigoNumerico
        {
            get
            {
                // Substring(0, 6) throws ArgumentOutOfRangeException when the filtered GUID text
                // has fewer than six characters, so the result is never shorter than six. The
                // value is derived on every read and never stored.
                return Caracteres.SomenteNumero(GUID.ToString()).Substring(0, 6);
            }
        }
        /// <summary>
        /// It holds the GUID of the target device that the controller resolves to
        /// FinalizarVendaAutomaticoDispositivoID.
        /// </summary>
        [NotMapped]
        public string FinalizarVendaAutomaticoDispositivoGuid { get; set; }
        #endregion
        #endregion
    }
    /// <summary>
    /// This links a device to the printer used for one marketplace type. Each row holds one
    /// DispositivoID, ImpressoraID and MarketPlaceTipo.
    /// </summary>
    [Table("Configuracao.DispositivoImpressoraMarketPlace")]
    public class DispositivoImpressoraMarketPlace
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Impressora
        /// </summary>
        public int ImpressoraID { get; set; }

        /// <summary>
        /// Identifica o tipo de marketplace
        /// </summary>
        public byte MarketPlaceTipo { get; set; }

        #region Relacionamento
        /// <summary>
        /// This binds by convention to DispositivoID and is the inverse of
        /// Dispositivo.DispositivoImpressoraMarketPlace.
        /// </summary>
        public virtual Dispositivo Dispositivo { get; set; }
        /// <summary>
        /// This binds by convention to the required ImpressoraID.
        /// </summary>
        public virtual Impressora Impressora { get; set; }
        #endregion

        #region ApoioController
        /// <summary>
        /// This printer GUID exchanged with the controller is not stored.
        /// </summary>
        [NotMapped]
        public string ImpressoraGuid { get; set; }
        #endregion        
    }
    /// <summary>
    /// These are per-device service parameters. AtendimentoTipo is required, while Ambiente, Preco
    /// and Comissao are optional because their keys are nullable.
    /// </summary>
    [Table("Configuracao.DispositivoParametro")]
    public class DispositivoParametro
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// Id do registro na tabela AtendimentoTipo
        /// </summary>
        public int AtendimentoTipoID { get; set; }
        /// <summary>
        /// Id do registro na tabela Ambiente
        /// </summary>
        public int? AmbienteID { get; set; }

        /// <summary>
        /// Id do registro na tabela Preco
        /// </summary>
        public int? PrecoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Comissao
        /// </summary>
        public int? ComissaoID { get; set; }

        #region Relacionamento
        /// <summary>
        /// Each navigation binds by convention to the key of the same name plus "ID".
        /// AtendimentoTipo is required and the others may be null.
        /// </summary>
        public virtual Models.Aeb.AtendimentoTipo AtendimentoTipo { get; set; }
        public virtual Models.Aeb.Ambiente Ambiente { get; set; }
        public virtual Models.Movimentacao.Preco Preco { get; set; }
        public virtual Models.Financeiro.Comissao Comissao { get; set; }
        #endregion

        #region ApoioController
        /// <summary>
        /// These GUIDs exchanged with the controller are not stored and are resolved to the numeric
        /// IDs above.
        /// </summary>
        [NotMapped]
        public string AtendimentoTipoGuid { get; set; }
        [NotMapped]
        public string AmbienteGuid { get; set; }
        [NotMapped]
        public string PrecoGuid { get; set; }
        [NotMapped]
        public string ComissaoGuid { get; set; }
        #endregion        
    }
    /// <summary>
    /// This is a category enabled on a device. Sequencia orders how they are shown.
    /// </summary>
    [Table("Configuracao.DispositivoCategoria")]
    public class DispositivoCategoria
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Categoria
        /// </summary>
        public int CategoriaID { get; set; }

        /// <summary>
        /// Sequencia de ordenação quando for aparecer as sub-categoria configuradas
        /// </summary>
        public byte Sequencia { get; set; }

        #region Relacionamento
        /// <summary>
        /// This binds by convention to the required CategoriaID. Sequencia is a byte, so ordering
        /// values range from 0 to 255.
        /// </summary>
        public virtual Models.Movimentacao.Categoria Categoria { get; set; }
        #endregion

        #region Apoio
        /// <summary>
        /// This category GUID exchanged with the caller is not stored.
        /// </summary>
        [NotMapped]
        public string CategoriaGuid { get; set; }
        #endregion
    }
    /// <summary>
    /// This is a payment method allowed on a device, one row per DispositivoID and
    /// FormaPagamentoID.
    /// </summary>
    [Table("Configuracao.DispositivoFormaPagamento")]
    public class DispositivoFormaPagamento
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// Id do registro na tabela FormaPagamento
        /// </summary>
        public int FormaPagamentoID { get; set; }

        #region Relacionamento
        /// <summary>
        /// This binds by convention to the required FormaPagamentoID.
        /// </summary>
        public virtual Models.Financeiro.FormaPagamento FormaPagamento { get; set; }
        #endregion

        #region Apoio
        /// <summary>
        /// This payment method GUID exchanged with the caller is not stored.
        /// </summary>
        [NotMapped]
        public string FormaPagamentoGuid { get; set; }
        #endregion
    }
    /// <summary>
    /// This is a product enabled on a device. ItemID is a long to match the Item key.
    /// </summary>
    [Table("Configuracao.DispositivoProduto")]
    public class DispositivoProduto
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Id do registro na tabela Dispositivo
        /// </summary>
        public int DispositivoID { get; set; }

        /// <summary>
        /// Id do registro na tabela Item
        /// </summary>
        public long ItemID { get; set; }

        #region Relacionamento
        /// <summary>
        /// This binds by convention to the required ItemID.
        /// </summary>
        public virtual Models.Movimentacao.Item Item { get; set; }
        #endregion

        #region ApoioController
        /// <summary>
        /// This item GUID exchanged with the controller is not stored.
        /// </summary>
        [NotMapped]
        public string ItemGuid { get; set; }
        #endregion        
    }
    /// <summary>
    /// This is a downloadable installer entry. Link is required, and Tipo uses the same device-type
    /// codes as Dispositivo.Tipo.
    /// </summary>
    [Table("Configuracao.Download")]
    public class Download
    {
        /// <summary>
        /// Id, chave principal da tabela
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Identificador global único universal
        /// </summary>
        public System.Guid GUID { get; set; }

        /// <summary>
        /// Data da inclusão de dados
        /// </summary>
        public System.DateTime Inclusao { get; set; }

        /// <summary>
        /// Data da edição de dados
        /// </summary>
        public System.DateTime Edicao { get; set; }

        /// <summary>
        /// Codigo desejado ou gerado automaticamente
        /// </summary>
        [Display(Description = "Código")]
        public string Codigo { get; set; }

        /// <summary>
        /// Link do download
        /// </summary>
        [Required]
        public string Link { get; set; }
        /// <summary>
        /// This is a device-type code whose description is read through DispositivoTipo in
        /// TipoNome.
        /// </summary>
        public byte Tipo { get; set; }

        #region Apoio
        [NotMapped]
        public string TipoNome
        {
            // It looks up the description through the same enumeration as Dispositivo.TipoNome, so
            // both show identical labels for the same code.
            get { return GenericEnum<Enumerador.Movimentacao.DispositivoTipo>.GetDescription(Tipo); }
        }
        #endregion
    }
}
