/*
 * Keeps a RabbitMQ consumer open and applies each message the server publishes to the local
 * database, choosing the import service by the message's routing key. rabbit first checks that
 * btnIniciar is disabled and that the local control panel and its movement settings exist. It then
 * takes the broker address from those settings and reads from a queue named after the till or the
 * establishment. Each delivery is decoded as UTF-8 JSON, handed to its service on a fresh context,
 * and acknowledged; a delivery whose handling throws is stored as a MensagemFila row and then
 * acknowledged. Connection failures are retried by calling rabbit again, and after enough of them
 * the application restarts.
 */
using Enumerador;
using Infra.Resource;
using Models;
using Models.Aeb;
using Models.Configuracao;
using Models.Delivery;
using Models.dbo;
using Models.Estoque;
using Models.Evento;
using Models.Financeiro;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Pdv;
using Models.Ponto;
using Models.Seguranca;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Repository.Pdv;
using ServiceImport.Aeb;
using ServiceImport.Cadastro;
using ServiceImport.Configuracao;
using ServiceImport.Estoque;
using ServiceImport.Evento;
using ServiceImport.Financeiro;
using ServiceImport.Fiscal;
using ServiceImport.Movimentacao;
using ServiceImport.Pdv;
using ServiceImport.Seguranca;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ViewModels.Configuracao;
using ViewModels.Estoque;
using ViewModels.Movimentacao;

namespace Sincronizador
{
    public partial class Principal : Form
    {

        /// <summary>
        /// Blocks for as long as _iniciadoSincronizado stays true, handling one delivery at a time
        /// on the calling thread; msg is only written to the log. Returns without connecting while
        /// btnIniciar is enabled, when no context is available, when the control panel rows are
        /// missing, or when automatic cash synchronisation is off.
        /// </summary>
        private void rabbit(string msg)
        {
            try
            {
                // While btnIniciar is enabled the call ends here, before any database or broker
                // work is done.
                if (btnIniciar.Enabled)
                {
                    return;
                }

                // This context is used only for the PainelControle checks below; each delivery
                // later gets a context of its own.
                var context = ServiceContext.GetContext();
                // A null context ends the call silently, with no log line and without touching the
                // error counter used by the outer catch.
                if(context == null)
                {
                    return;
                }

                //02/01/2021 Somente inicia apos pegar parametro do servidor
                var PainelControle = context.PainelControle.FirstOrDefault();
                // Without a control panel row there is no broker address to read, so the call logs
                // and returns; returning is not an exception, so it is not counted as a connection
                // error and triggers no retry.
                if (PainelControle == null)
                {
                    criaLog("Painel de controle não configurado !!!", true);
                    return;
                }


                //09/12/2020 Somente inicia apos pegar parametro do servidor
                if (PainelControle.PainelControleMovimentacao == null)
                {
                    criaLog("Painel de controle Movimentacao não configurado !!!", true);
                    return;
                }

                // Logged before the automatic-sync check, so the reason the caller passed, such as
                // RE-CONECTADO from the retry below, is recorded even when no connection is
                // opened.
                criaLog("Rabbit: " + msg, false);

                // Both are taken once per call, before the connection opens, so the elapsed time
                // reported after a delivery counts from this point rather than from the moment the
                // delivery arrived.
                var inicioTempo = DateTime.Now;
                var stopper = Stopwatch.StartNew();

                // With CaixaSincronizacaoAutomatica off, the method ends after the log line above
                // without connecting. The two null checks repeat the returns above and always pass
                // at this point.
                if (PainelControle != null && PainelControle.PainelControleMovimentacao != null && PainelControle.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                {

                    // The CaixaSincronizacaoRabbit value is used whole as the AMQP URI. It is read
                    // only here, once per call, so a painelcontrole message that changes it takes
                    // effect at the next call of rabbit, not on the open connection. A value Uri
                    // cannot parse throws, lands in the outer catch and counts as a connection
                    // error.
                    var host = PainelControle.PainelControleMovimentacao.CaixaSincronizacaoRabbit;
                    // Importando is raised before connecting and cleared after each delivery, so
                    // once the first message has been handled it stays false while the loop waits
                    // for more.
                    Importando = true;

                    // RequestedHeartbeat asks the broker for a 30-second heartbeat, so a
                    // connection that has gone silent is detected by the client rather than left
                    // waiting on TCP timeouts.
                    var factory = new ConnectionFactory
                    {
                        RequestedHeartbeat = 30,
                        Uri = new Uri(host)
                    };
                    // Connection and channel are disposed when the loop ends or when an exception
                    // escapes to the outer catch. Closing the channel cancels the consumer, and
                    // the broker puts back every delivery on it that was never acknowledged.
                    using (var connection = factory.CreateConnection())
                    {
                        using (var channel = connection.CreateModel())
                        {
                            // The queue is named after the establishment GUID in lower case, or
                            // after the till GUID when parametros.FrenteCaixa is set;
                            // Guid.ToString gives lower-case hex, so both forms are lower case.
                            // The name is fixed for the whole call, and settings is also handed to
                            // the stock update below.
                            var settings = estabelecimentoGUID.ToLower();
                            if (parametros.FrenteCaixa != null)
                            {
                                settings = parametros.FrenteCaixa.GUID.ToString();
                            }

                            // Declared non-durable, non-exclusive and not auto-deleted, with no
                            // arguments. Declaring again with the same settings leaves an existing
                            // queue as it is; different settings make the broker refuse, which
                            // surfaces as an exception in the outer catch. QueueName is the name
                            // passed in.
                            var queueName = channel.QueueDeclare(settings, false, false, false, null).QueueName;

                            // QueueingBasicConsumer collects deliveries in a local buffer that the
                            // loop below drains with Dequeue. No BasicQos is set on this channel,
                            // so the broker is not limited in how many deliveries it pushes into
                            // that buffer.
                            var consumer = new QueueingBasicConsumer(channel);
                            // autoAck is false, so every delivery stays unacknowledged until
                            // BasicAck below; a delivery never acknowledged is returned to the
                            // queue by the broker once this channel closes.
                            channel.BasicConsume(consumer, queueName, false);

                            // The flag is read on every pass, so clearing it elsewhere stops the
                            // loop within about a second; the no-internet retry below clears it
                            // only after its nested call returns.
                            while (_iniciadoSincronizado)
                            {
                                BasicDeliverEventArgs eventArgs;
                                // Waits at most a second, so the loop sees Parar clear the flag.
                                if (!consumer.Queue.Dequeue(1000, out eventArgs))
                                {
                                    continue;
                                }
                                // Declared inside the loop but outside the try, so the catch below
                                // can store the routing key and body of the delivery that failed.
                                string msgConsumer = null;
                                string routingKey = null;

                                // The body is read as UTF-8 JSON text. For produto and
                                // produtoatualizarestoque it is rewritten before parsing, and the
                                // catch stores whichever text msgConsumer held at the moment of
                                // failure.
                                msgConsumer = Encoding.UTF8.GetString(eventArgs.Body);
                                routingKey = eventArgs.RoutingKey;
                                // Checked case by case, every branch of the switch, default
                                // included, sets ack, so a delivery whose branch finishes is
                                // acknowledged; ack stays false only when a branch throws, and
                                // then the catch decides whether the delivery is acknowledged.
                                var ack = false;

                                try
                                {
                                    // A fresh context per delivery, disposed when the switch ends
                                    // or throws, so entities tracked while handling one message
                                    // never carry over into the next one.
                                    using (var ctx = ServiceContext.GetContext())
                                    {
                                        // Most branches share one shape: build the service with
                                        // caminhoServidor, empresaGUID and token, parse the body
                                        // as a JSON array of the entity, call Sincroniza with
                                        // empresa, log the step and set ack. Matching is
                                        // case-sensitive and the keys must be spelt exactly as
                                        // below.
                                        switch (routingKey)
                                        {
                                            case "grupopermissao":
                                                // The body must be a JSON array; a single object or
                                                // malformed text makes JsonConvert throw, which
                                                // sends the delivery to the catch and into
                                                // MensagemFila instead of the database tables.
                                                var grupoPermissaoServico = new GrupoPermissaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                grupoPermissaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<GrupoPermissao>>(msgConsumer));
                                                criaLog("Importação - Grupos de permissão");
                                                ack = true;
                                                break;
                                            case "empresa":
                                                // Unlike the other catalogue branches,
                                                // EmpresaServico.Sincroniza receives only the parsed
                                                // list, without the empresa field.
                                                var empresaServico = new EmpresaServico(ctx, caminhoServidor, empresaGUID, token);
                                                empresaServico.Sincroniza(JsonConvert.DeserializeObject<List<Empresa>>(msgConsumer));
                                                criaLog("Importação - Empresa");
                                                ack = true;
                                                break;
                                            case "cargo":
                                                var cargoServico = new CargoServico(ctx, caminhoServidor, empresaGUID, token);
                                                cargoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Cargo>>(msgConsumer));
                                                criaLog("Importação - Cargos");
                                                ack = true;
                                                break;
                                            case "departamento":
                                                var departamentoServico = new DepartamentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                departamentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Departamento>>(msgConsumer));
                                                criaLog("Importação - Departamentos");
                                                ack = true;
                                                break;
                                            case "comissao":
                                                var comissaoServico = new ComissaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                // comissao goes through SincronizaSecundaria rather
                                                // than Sincroniza.
                                                comissaoServico.SincronizaSecundaria(empresa, JsonConvert.DeserializeObject<List<Comissao>>(msgConsumer));
                                                criaLog("Importação - Comissão");
                                                ack = true;
                                                break;
                                            case "pessoasituacao":
                                                // pessoasituacao, pessoagrupo and participante all
                                                // use ParticipanteServico, each through a different
                                                // method of it and each on a new instance.
                                                var participanteServico = new ParticipanteServico(ctx, caminhoServidor, empresaGUID, token);
                                                participanteServico.SincronizaPessoaSituacao(empresa, JsonConvert.DeserializeObject<List<PessoaSituacao>>(msgConsumer));
                                                criaLog("Importação - Situação de Participantes");
                                                ack = true;
                                                break;
                                            case "pessoagrupo":
                                                var participanteServicoGrupo = new ParticipanteServico(ctx, caminhoServidor, empresaGUID, token);
                                                // In this branch and in participante the log line is
                                                // written before the import, so it appears even when
                                                // Sincroniza then throws; in most other branches the
                                                // log line follows a successful call.
                                                criaLog("Importação - Grupo de Participantes");
                                                participanteServicoGrupo.SincronizaPessoaGrupo(empresa, JsonConvert.DeserializeObject<List<PessoaGrupo>>(msgConsumer));
                                                ack = true;
                                                break;
                                            case "participante":
                                                var participanteServicoPessoa = new ParticipanteServico(ctx, caminhoServidor, empresaGUID, token);
                                                criaLog("Importação - Participantes");
                                                // The import is called with a third argument of 1;
                                                // produto below passes 1 as well.
                                                participanteServicoPessoa.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Pessoa>>(msgConsumer), 1);
                                                ack = true;
                                                break;
                                            case "impressora":
                                                var impressoraServico = new ImpressoraServico(ctx, caminhoServidor, empresaGUID, token);
                                                impressoraServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Impressora>>(msgConsumer));
                                                criaLog("Importação - Impressoras");
                                                ack = true;
                                                break;
                                            case "modeloemail":
                                                var modeloEmailServico = new ModeloEmailServico(ctx, caminhoServidor, empresaGUID, token);
                                                modeloEmailServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<ModeloEmail>>(msgConsumer));
                                                criaLog("Importação - Modelo de Email");
                                                ack = true;
                                                break;
                                            case "painelcontrole":
                                                var painelControleServico = new PainelControleServico(ctx, caminhoServidor, empresaGUID, token);
                                                // PainelControle is read only at the start of
                                                // rabbit, so rows this branch changes affect the
                                                // broker address and the automatic flag only from
                                                // the next call of rabbit on.
                                                painelControleServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Models.Configuracao.PainelControle>>(msgConsumer));
                                                criaLog("Importação - Painel de Controle");
                                                ack = true;
                                                break;
                                            case "usuario":
                                                var usuarioServico = new UsuarioServico(ctx, caminhoServidor, empresaGUID, token);
                                                // usuario also passes the ID of the local
                                                // estabelecimento; if that field is null when a
                                                // message arrives, reading ID throws and the
                                                // delivery goes to the catch.
                                                usuarioServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Usuario>>(msgConsumer), estabelecimento.ID);
                                                criaLog("Importação - Usuários");
                                                ack = true;
                                                break;
                                            case "permissao":
                                                var permissaoServico = new PermissaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                permissaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Autorizacao>>(msgConsumer));
                                                criaLog("Importação - Permissões");
                                                ack = true;
                                                break;
                                            case "preco":
                                                var precoServico = new PrecoServico(ctx, caminhoServidor, empresaGUID, token);
                                                precoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Preco>>(msgConsumer));
                                                criaLog("Importação - Preços");
                                                ack = true;
                                                break;
                                            case "secao":
                                                var secaoServico = new SecaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                secaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Secao>>(msgConsumer));
                                                criaLog("Importação - Seção");
                                                ack = true;
                                                break;
                                            case "categoria":
                                                var categoriaServico = new CategoriaServico(ctx, caminhoServidor, empresaGUID, token);
                                                categoriaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Categoria>>(msgConsumer));
                                                criaLog("Importação - Categoria");
                                                ack = true;
                                                break;
                                            case "subcategoria":
                                                var subCategoriaServico = new SubCategoriaServico(ctx, caminhoServidor, empresaGUID, token);
                                                subCategoriaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<SubCategoria>>(msgConsumer));
                                                criaLog("Importação - Sub-Categoria");
                                                ack = true;
                                                break;
                                            case "medida":
                                                var medidaServico = new MedidaServico(ctx, caminhoServidor, empresaGUID, token);
                                                medidaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Medida>>(msgConsumer));
                                                criaLog("Importação - Medida");
                                                ack = true;
                                                break;
                                            case "cor":
                                                var corServico = new CorServico(ctx, caminhoServidor, empresaGUID, token);
                                                corServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Cor>>(msgConsumer));
                                                criaLog("Importação - Cor");
                                                ack = true;
                                                break;
                                            case "fabricante":
                                                var fabricanteServico = new FabricanteServico(ctx, caminhoServidor, empresaGUID, token);
                                                fabricanteServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Fabricante>>(msgConsumer));
                                                criaLog("Importação - Fabricante");
                                                ack = true;
                                                break;
                                            case "setor":
                                                var setorServico = new SetorServico(ctx, caminhoServidor, empresaGUID, token);
                                                setorServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Setor>>(msgConsumer));
                                                criaLog("Importação - Setor");
                                                ack = true;
                                                break;
                                            case "marca":
                                                var marcaServico = new MarcaServico(ctx, caminhoServidor, empresaGUID, token);
                                                marcaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Marca>>(msgConsumer));
                                                criaLog("Importação - Marca");
                                                ack = true;
                                                break;
                                            case "tamanho":
                                                var tamanhoServico = new TamanhoServico(ctx, caminhoServidor, empresaGUID, token);
                                                tamanhoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Tamanho>>(msgConsumer));
                                                criaLog("Importação - Tamanho");
                                                ack = true;
                                                break;
                                            case "tara":
                                                var taraServico = new TaraServico(ctx, caminhoServidor, empresaGUID, token);
                                                taraServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Tara>>(msgConsumer));
                                                criaLog("Importação - Tara");
                                                ack = true;
                                                break;
                                            case "grade":
                                                var gradeServico = new GradeServico(ctx, caminhoServidor, empresaGUID, token);
                                                gradeServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Grade>>(msgConsumer));
                                                criaLog("Importação - Grade");
                                                ack = true;
                                                break;
                                            case "produto":
                                                var produtoServico = new ProdutoServico(ctx, caminhoServidor, empresaGUID, token);
                                                // The body is passed through CleanJson and
                                                // serialised again with ServiceStack's ToSafeJson,
                                                // then parsed with Newtonsoft. The rewritten text
                                                // replaces msgConsumer, so it is also the JSON
                                                // string handed to Sincroniza and, on a later
                                                // failure, the text stored in MensagemFila.
                                                msgConsumer = CleanJson<List<Item>>(msgConsumer).ToSafeJson();
                                                produtoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Item>>(msgConsumer), 1, false, msgConsumer);
                                                criaLog("Importação - Produto");
                                                ack = true;
                                                break;
                                            case "produtoatualizarestoque":
                                                var produtoServicoEstoque = new ProdutoServico(ctx, caminhoServidor, empresaGUID, token);
                                                msgConsumer = CleanJson<List<AtualizarEstoqueViewModel>>(msgConsumer).ToSafeJson();
                                                // Cleaned the same way as produto, but
                                                // AtualizaEstoque receives the queue name held in
                                                // settings and the establishment ID instead of
                                                // empresa.
                                                produtoServicoEstoque.AtualizaEstoque(JsonConvert.DeserializeObject<List<AtualizarEstoqueViewModel>>(msgConsumer), settings,  estabelecimento.ID);
                                                criaLog("Importação - Produto (Atualiza Estoque)");
                                                ack = true;
                                                break;
                                            case "informacaoadicional":
                                                var informacaoAdicionalServico = new InformacaoAdicionalServico(ctx, caminhoServidor, empresaGUID, token);
                                                informacaoAdicionalServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<InformacaoAdicional>>(msgConsumer));
                                                criaLog("Importação - Informação Adicional");
                                                ack = true;
                                                break;
                                            case "operacao":
                                                var operacaoServico = new OperacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                operacaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Operacao>>(msgConsumer));
                                                criaLog("Importação - Operação");
                                                ack = true;
                                                break;
                                            case "tributo":
                                                var tributoServico = new TributoServico(ctx, caminhoServidor, empresaGUID, token);
                                                tributoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Tributo>>(msgConsumer));
                                                criaLog("Importação - Tributo");
                                                ack = true;
                                                break;
                                            case "equipamentopos":
                                                var equipamentoPOSServico = new EquipamentoPOSServico(ctx, caminhoServidor, empresaGUID, token);
                                                equipamentoPOSServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<EquipamentoPOS>>(msgConsumer));
                                                criaLog("Importação - Equipamento POS");
                                                ack = true;
                                                break;
                                            case "formulatributo":
                                                var FormulaTributoServico = new FormulaTributoServico(ctx, caminhoServidor, empresaGUID, token);
                                                FormulaTributoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<FormulaTributo>>(msgConsumer));
                                                criaLog("Importação - Formula Tributo");
                                                ack = true;
                                                break;
                                            case "regratributacao":
                                                var RegraTributacaoServico = new RegraTributacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                RegraTributacaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<RegraTributacao>>(msgConsumer));
                                                criaLog("Importação - Regra Tributação");
                                                ack = true;
                                                break;
                                            case "naturezaoperacao":
                                                var naturezaOperacaoServico = new NaturezaOperacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                naturezaOperacaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<NaturezaOperacao>>(msgConsumer));
                                                criaLog("Importação - Natureza da Operação");
                                                ack = true;
                                                break;
                                            case "equipamentocfe":
                                                var equipamentoCFeServico = new EquipamentoCFeServico(ctx, caminhoServidor, empresaGUID, token);
                                                equipamentoCFeServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<EquipamentoCFe>>(msgConsumer));
                                                criaLog("Importação - Equipamento CFe");
                                                ack = true;
                                                break;
                                            case "grupotributacao":
                                                var grupoTributacaoServico = new GrupoTributacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                grupoTributacaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<GrupoTributacao>>(msgConsumer));
                                                criaLog("Importação - Grupo Tributação");
                                                ack = true;
                                                break;
                                            //Financeiro
                                            case "planoconta":
                                                var planoContaServico = new PlanoContaServico(ctx, caminhoServidor, empresaGUID, token);
                                                planoContaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<PlanoConta>>(msgConsumer));
                                                criaLog("Importação - Plano Conta");
                                                ack = true;
                                                break;
                                            case "centroresultado":
                                                var centroResultadoServico = new CentroResultadoServico(ctx, caminhoServidor, empresaGUID, token);
                                                centroResultadoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<CentroResultado>>(msgConsumer));
                                                criaLog("Importação - Centro Resultado");
                                                ack = true;
                                                break;
                                            case "descontoencargo":
                                                var descontoEncargoServico = new DescontoEncargoServico(ctx, caminhoServidor, empresaGUID, token);
                                                descontoEncargoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<DescontoEncargo>>(msgConsumer));
                                                criaLog("Importação - Desconto/Encargos");
                                                ack = true;
                                                break;
                                            case "contafinanceira":
                                                var contaFinanceiraServico = new ContaFinanceiraServico(ctx, caminhoServidor, empresaGUID, token);
                                                contaFinanceiraServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<ContaFinanceira>>(msgConsumer));
                                                criaLog("Importação - Conta Financeira");
                                                ack = true;
                                                break;
                                            case "condicaopagamento":
                                                var condicaoPagamentoServico = new CondicaoPagamentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                condicaoPagamentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<CondicaoPagamento>>(msgConsumer));
                                                criaLog("Importação - Condição de Pagamento ");
                                                ack = true;
                                                break;
                                            case "formapagamento":
                                                var formaPagamentoServico = new FormaPagamentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                formaPagamentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<FormaPagamento>>(msgConsumer));
                                                criaLog("Importação - Forma de Pagamento");
                                                ack = true;
                                                break;

                                            case "frentecaixa":
                                                // The queue name was fixed at start from
                                                // parametros.FrenteCaixa, so importing till data
                                                // here does not move this consumer to another queue
                                                // during the call.
                                                var frenteCaixaServico = new FrenteCaixaServico(ctx, caminhoServidor, empresaGUID, token);
                                                frenteCaixaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<FrenteCaixa>>(msgConsumer));
                                                criaLog("Importação - Frente de Caixa");
                                                ack = true;
                                                break;
                                            case "regradesconto":
                                                var regraDescontoServico = new RegraDescontoServico(ctx, caminhoServidor, empresaGUID, token);
                                                regraDescontoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<RegraDesconto>>(msgConsumer));
                                                criaLog("Importação - Regra Desconto");
                                                ack = true;
                                                break;
                                            case "regrapromocao":
                                                var regraPromocaoServico = new RegraPromocaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                regraPromocaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<RegraPromocao>>(msgConsumer));
                                                criaLog("Importação - Regra Promoção");
                                                ack = true;
                                                break;
                                            case "promocao":
                                                var promocaoServico = new PromocaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                promocaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Promocao>>(msgConsumer));
                                                criaLog("Importação - Promoção");
                                                ack = true;
                                                break;
                                            case "ambiente":
                                                var ambienteMarketplaceServico = new AmbienteServico(ctx, caminhoServidor, empresaGUID, token);
                                                ambienteMarketplaceServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Ambiente>>(msgConsumer));
                                                criaLog("Importação - Ambiente");
                                                ack = true;
                                                break;
                                            case "atendimento":
                                                var atendimentoMarketplaceServico = new AtendimentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                atendimentoMarketplaceServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<AtendimentoAeb>>(msgConsumer));
                                                criaLog("Importação - Atendimento");
                                                ack = true;
                                                break;
                                            case "atendimentotipo":
                                                var atendimentoTipoMarketplaceServico = new AtendimentoTipoServico(ctx, caminhoServidor, empresaGUID, token);
                                                atendimentoTipoMarketplaceServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<AtendimentoTipo>>(msgConsumer)); ;
                                                criaLog("Importação - Tipo Atendimento ");
                                                ack = true;
                                                break;
                                            case "observacao":
                                                var observacaoMarketplaceServico = new ObservacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                observacaoMarketplaceServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Observacao>>(msgConsumer)); ;
                                                criaLog("Importação - Observação ");
                                                ack = true;
                                                break;
                                            case "marketplace":
                                                var marketPlaceServico = new MarketPlaceServico(ctx, caminhoServidor, empresaGUID, token);
                                                marketPlaceServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MarketPlace>>(msgConsumer));
                                                criaLog("Importação - MarketPlace ");
                                                ack = true;
                                                break;
                                            case "marketplaceformapagamento":
                                                var marketPlaceFormaPagamentoServico = new MarketPlaceFormaPagamentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                marketPlaceFormaPagamentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MarketPlaceFormaPagamento>>(msgConsumer));
                                                criaLog("Importação - MarketPlace Forma Pagamento");
                                                ack = true;
                                                break;
                                            case "dispositivo":
                                                var dispositivoServico = new DispositivoServico(ctx, caminhoServidor, empresaGUID, token);
                                                dispositivoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Dispositivo>>(msgConsumer));
                                                criaLog("Importação - Dispositivo");
                                                ack = true;
                                                break;
                                            case "bairroporestabelecimento":
                                                var bairroEstabelecimentoServico = new BairroEstabelecimentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                bairroEstabelecimentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<BairroEstabelecimento>>(msgConsumer));
                                                criaLog("Importação - Bairro por Estabelecimento");
                                                ack = true;
                                                break;
                                            case "menumovimentacao":
                                                var menuMovimentacaoServico = new MenuMovimentacaoServico(ctx, caminhoServidor, empresaGUID, token);
                                                menuMovimentacaoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MenuMovimentacao>>(msgConsumer));
                                                criaLog("Importação - Menu");
                                                ack = true;
                                                break;
                                            case "menuestabelecimento":
                                                var menuEstabelecimentoServico = new MenuEstabelecimentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                menuEstabelecimentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MenuEstabelecimento>>(msgConsumer));
                                                criaLog("Importação - Menu por Estabelecimento");
                                                ack = true;
                                                break;
                                            case "horario":
                                                var horarioServico = new HorarioServico(ctx, caminhoServidor, empresaGUID, token);
                                                horarioServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Horario>>(msgConsumer));
                                                criaLog("Importação - Horário");
                                                ack = true;
                                                break;
                                            //Geral
                                            case "equipe":
                                                var equipeServico = new EquipeServico(ctx, caminhoServidor, empresaGUID, token);
                                                equipeServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Equipe>>(msgConsumer));
                                                criaLog("Importação - Equipe");
                                                ack = true;
                                                break;
                                            //Movimentacao
                                            case "atualizapreco":
                                                var atualizaPrecoServico = new AtualizaPrecoServico(ctx, caminhoServidor, empresaGUID, token);
                                                atualizaPrecoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<AtualizaPreco>>(msgConsumer));
                                                criaLog("Importação - AtualizaPreco");
                                                ack = true;
                                                break;
                                            //Estoque
                                            case "fechamento":
                                                var fechamentoServico = new FechamentoServico(ctx, caminhoServidor, empresaGUID, token);
                                                criaLog("Importação - Inciando importação de Fechamento");
                                                // fechamento parses one Fechamento object, not a
                                                // list, and also gets the EntitiesContext connection
                                                // string from the application configuration; if that
                                                // entry is missing, reading ConnectionString throws
                                                // and the delivery goes to the catch after the start
                                                // line above is logged.
                                                var connectionString = ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;
                                                fechamentoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<Fechamento>(msgConsumer), connectionString);
                                                criaLog("Importação - Fechamento");
                                                ack = true;
                                                break;
                                            case "venda":
                                                var vendaServico = new VendaServico(ctx, caminhoServidor, empresaGUID, token);
                                                // The body is parsed as MovimentoViewModel rather
                                                // than an entity type, as in movimentosituacao
                                                // below.
                                                vendaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MovimentoViewModel>>(msgConsumer));                                                                                             
                                                criaLog("Importação - Venda");
                                                ack = true;
                                                break;
                                            case "parametromonitoramento":
                                                var parametroMonitoramentoServico = new EmpresaServico(ctx, caminhoServidor, empresaGUID, token);
                                                // The body is not read at all: any payload, even an
                                                // empty one, is acknowledged once Monitoramento
                                                // returns.
                                                parametroMonitoramentoServico.Monitoramento();

                                                criaLog("Importação - Monitoramento");
                                                ack = true;
                                                break;
                                            //Endpoint Criado para alterar a situação de movimento que ficou em um estado de inconsistencia no servidor
                                            case "movimentosituacao":
                                                var movimentoServico = new MovimentoServico(ctx, caminhoServidor, empresaGUID, token);                                                
                                                // The parsed list goes to AtualizaSituacao instead
                                                // of Sincroniza.
                                                movimentoServico.AtualizaSituacao(empresa, JsonConvert.DeserializeObject<List<MovimentoViewModel>>(msgConsumer));
                                                criaLog("Importação - Movimento");
                                                ack = true;
                                                break;
                                            case "atualizaaplicativo":
                                                var dispositivoService = new DispositivoServico(ctx, caminhoServidor, empresaGUID, token);
                                                // The whole list goes to AtualizaAplicativo first;
                                                // only afterwards is the first entry checked for an
                                                // update of this program.
                                                var atualizacoes = JsonConvert.DeserializeObject<List<DispositivoAtualizacaoViewModel>>(msgConsumer);                                                
                                                dispositivoService.AtualizaAplicativo(empresa, atualizacoes);

                                                if (atualizacoes.Any())
                                                {
                                                    var atualizar = atualizacoes.FirstOrDefault();
                                                    // Only the first entry is examined: if its Versao
                                                    // contains Sincronizador, UpdateVersion is called
                                                    // with its Link and Versao. Example: a list whose
                                                    // first entry is for another app and whose second is
                                                    // for Sincronizador starts no update. A null Versao
                                                    // on the first entry throws here, after
                                                    // AtualizaAplicativo has already run.
                                                    if (atualizar != null && atualizar.Versao.Contains("Sincronizador"))
                                                    {                                                                                                                                                      
                                                        Program.UpdateVersion(atualizar.Link, atualizar.Versao);
                                                        criaLog("Versão - Atualizada " + atualizar.Versao);
                                                    }
                                                }

                                                ack = true;
                                                break;
                                            case "executascriptsql":                                            
                                                var parametroService = new ParametroServico(ctx, caminhoServidor, empresaGUID, token);
                                                // The raw body text is handed to ExecutarScriptSQL
                                                // with no JSON parsing here.
                                                parametroService.ExecutarScriptSQL(msgConsumer);
                                                criaLog("Importação - Script Executado");
                                                ack = true;
                                                break;
                                            case "reiniciaraplicativosincronizador":
                                                criaLog("Importação - Aplicativo reiniciado");
                                                // Application.Restart is called before ack is set;
                                                // the acknowledgement below is sent only if control
                                                // returns from Restart and reaches BasicAck on this
                                                // channel.
                                                Application.Restart();                                                
                                                ack = true;
                                                break;
                                            case "trocadevolucaomotivo":
                                                var trocaDevolucaoMotivoServico = new TrocaDevolucaoMotivoServico(ctx, caminhoServidor, empresaGUID, token);
                                                trocaDevolucaoMotivoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<TrocaDevolucaoMotivo>>(msgConsumer));
                                                criaLog("Importação - Motivo de Troca/Devolução");
                                                ack = true;
                                                break;
                                            case "movimentomotivo":
                                                var movimentoMotivoServico = new MovimentoMotivoServico(ctx, caminhoServidor, empresaGUID, token);
                                                movimentoMotivoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<MovimentoMotivo>>(msgConsumer));
                                                criaLog("Importação - Motivo de Movimento");
                                                ack = true;
                                                break;
                                            // The one key with a capital letter; a lower-case
                                            // mensageria would fall to default and be dropped.
                                            case "Mensageria":
                                                var mensageriaServico = new MensageriaServico(ctx, caminhoServidor, empresaGUID, token);
                                                mensageriaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Mensageria>>(msgConsumer));
                                                criaLog("Importação - Mensageria");
                                                ack = true;
                                                break;
                                            case "evento":
                                                var eventoServico = new EventoServico(ctx, caminhoServidor, empresaGUID, token);
                                                eventoServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<Evento>>(msgConsumer));
                                                criaLog("Importação - Evento");
                                                ack = true;
                                                break;
                                            case "taxaentregadistancia":
                                                var taxaEntregaDistanciaServico = new TaxaEntregaDistanciaServico(ctx, caminhoServidor, empresaGUID, token);
                                                taxaEntregaDistanciaServico.Sincroniza(empresa, JsonConvert.DeserializeObject<List<TaxaEntregaDistancia>>(msgConsumer));
                                                criaLog("Importação - Taxa Entrega Distancia");
                                                ack = true;
                                                break;
                                            default:
                                                // Unknown keys are logged and still acknowledged, so
                                                // they leave the queue instead of being redelivered
                                                // over and over.
                                                criaLog($"Não encontrato routingkey: {routingKey}", true);
                                                ack = true;
                                                break;
                                        }
                                    }
                                    this.BackColor = Color.Snow;
                                    stopper.Stop();
                                    var ts = stopper.ElapsedMilliseconds;
                                    // {0:hh\:mm\:ss} prints the TimeSpan's hour, minute and second
                                    // parts, so 1 h 2 min 5 s shows as 01:02:05 and whole days are
                                    // left out; {1} uses hh, the 12-hour clock, so a start at
                                    // 14:30:00 shows as 02:30:00.
                                    notificationAtualiza(string.Format("Data: {1} Tempo total: {0:hh\\:mm\\:ss}", stopper.Elapsed, inicioTempo.ToString("dd/MM/yyyy hh:mm:ss")));
                                    criaLog(string.Format("Data: {1} Tempo total: {0:hh\\:mm\\:ss}", stopper.Elapsed, inicioTempo.ToString("dd/MM/yyyy hh:mm:ss")));
                                    // Cleared for the delivery just handled, even though the
                                    // consumer keeps running and waiting for the next one.
                                    Importando = false;
                                    if (ack)
                                    {
                                        // multiple is false, so only this delivery tag is
                                        // acknowledged, not earlier unacknowledged ones on the
                                        // channel.
                                        channel.BasicAck(eventArgs.DeliveryTag, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Anything thrown while handling a delivery lands here: it is
                                    // logged, kept in a local MensagemFila row and then
                                    // acknowledged, so the queue moves on to the next message and
                                    // the loop keeps running.
                                    criaLog(ex.Message, true);
                                    try
                                    {
                                        // The full exception, including inner ones, is turned into
                                        // the value stored as Erro.
                                        var erro = InnerException.Exception(ex);

                                        // The record is written through a context of its own,
                                        // because the per-delivery context has already been
                                        // disposed by the using block when the exception left it.
                                        var mensagemFilaRepository = new MensagemFilaRepository(ServiceContext.GetContext());

                                        // Tela holds the routing key and JSON the body as it stood
                                        // at the time of failure, so a stored row can be matched
                                        // back to its branch and read again.
                                        var mensagemFila = new MensagemFila()
                                        {
                                            Inclusao = DateTime.Now,
                                            Edicao = DateTime.Now,
                                            Tela = routingKey,
                                            JSON = msgConsumer,
                                            Erro = erro,
                                        };
                                        mensagemFilaRepository.Novo(mensagemFila);
                                        // Acknowledged only after Novo returns; if storing the
                                        // record throws, the delivery stays unacknowledged and the
                                        // broker returns it to the queue once this channel closes.
                                        channel.BasicAck(eventArgs.DeliveryTag, false);
                                    }
                                    catch (Exception exe)
                                    {
                                        // A failure to store the record is only logged; the loop
                                        // carries on with the next delivery.
                                        criaLog(exe.Message, true);
                                    }
                                    finally
                                    {
                                        Importando = false;
                                    }

                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by failures outside per-delivery handling: an unparsable URI, a failed
                // connect or queue declare, or the consumer's buffer closing along with the
                // connection while Dequeue waits.
                var m = ex.Message;
                // The counter is only increased in this method and carries over across the nested
                // retries below. Example: starting from 0, failures one to ten each retry, and the
                // eleventh sees 10 and restarts the application.
                if (MAX_ERROS_RABBITMQ >= 10)
                {
                    criaLog("Sincronizador re-iniciado às " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), true);
                    Application.Restart();
                    // Exit follows Restart so this process ends at once instead of returning into
                    // the retry code below.
                    Environment.Exit(0);
                }
                MAX_ERROS_RABBITMQ++;
                // The result, stored in _internetOK, decides how the retry is made.
                _internetOK = VerificarConexaoInternet();
                if (_internetOK)
                {
                    Thread.Sleep(1000);
                    // The retry is a recursive call, so each failure adds a stack frame that stays
                    // until a connection loop ends or the counter forces a restart.
                    rabbit("RE-CONECTADO");
                }
                else
                {
                    // Even without internet rabbit is called again, with the failure count in its
                    // message; _iniciadoSincronizado is cleared only after that nested call has
                    // returned.
                    rabbit(string.Format("SEM CONEXÃO COM INTERNET !!! {0}", MAX_ERROS_RABBITMQ));
                    _iniciadoSincronizado = false;
                }
                // Written after the nested retry has returned, so this failure's message appears
                // in the log after the lines of the retry it caused.
                criaLog("Rabbit: " + m, true);
            }
        }

    }
}
