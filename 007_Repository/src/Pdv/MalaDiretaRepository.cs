/*
 * Turns lists of contacts into WhatsApp bulk-message records and sends them, and formats orders,
 * sales and quotes as plain text for WhatsApp. Salvar stores one pending MalaDireta row per
 * contact. Enviar sends the same personalised text straight away through BWSService, using the
 * company's Mensageria settings when a row exists. Pedido, MovimentoWhatsapp and OrcamentoWhatsapp
 * read an entity and its loaded navigation properties and return a StringBuilder that the caller
 * turns into message text. The three formatters resolve the establishment and its company the same
 * way before they append any lines.
 */
using Infra;
using Infra.Resource;
using Integration.Message;
using Models;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Integration;
using ViewModels.PDV;

namespace Repository.Pdv
{
    public class MalaDiretaRepository : GenericRepository<MalaDireta>
    {
        public MalaDiretaRepository(EntitiesContext context) : base(context)
        {

        }
        /// <summary>
        /// Queues one MalaDireta row per contact and saves them all in a single SaveChangesBasic
        /// call after the loop, so one failing row means none of the batch is saved. It opens its
        /// own EntitiesContext instead of the repository's context, so these rows are saved
        /// separately from anything pending on the injected context. Exceptions are caught and
        /// turned into result.Message, and Success stays false.
        /// </summary>
        public GenericSimpleResult Salvar(string mensagem, string imagem, List<MalaDiretaViewModel> contatos, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                using (var entities = new EntitiesContext())
                {
                    foreach (var contato in contatos)
                    {
                        var malaDireta = new MalaDireta();
                        malaDireta.EmpresaID = usuario.EmpresaID;
                        malaDireta.EstabelecimentoID = usuario.EstabelecimentoID;
                        malaDireta.Inclusao = DateTime.Now;
                        malaDireta.Telefone = contato.Telefone;
                        // Each contact starts from the original template, so one contact's name
                        // never carries over to the next. The literal "nome do cliente" is the
                        // placeholder: "Olá nome do cliente" with Nome "Ana" becomes "Olá Ana".
                        // When Nome is null or empty the placeholder stays in the text.
                        string msgEnvio = mensagem;
                        if (!string.IsNullOrEmpty(contato.Nome))
                        {
                            msgEnvio = msgEnvio.Replace("nome do cliente", contato.Nome);
                        }
                        malaDireta.Mensagem = msgEnvio;
                        // Every new row starts with Situacao false. When no image is given, Imagem
                        // is left at its default.
                        malaDireta.Situacao = false;
                        if (!string.IsNullOrEmpty(imagem))
                        {
                            malaDireta.Imagem = imagem;
                        }
                        entities.MalaDireta.Add(malaDireta);
                    }
                    entities.SaveChangesBasic();
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }
        /// <summary>
        /// Sends the message at once instead of queuing it, and nothing is written to the database.
        /// The image is uploaded once and its token is reused for every contact. The loop stops at
        /// the first failed send, so contacts earlier in the list have already been messaged when
        /// an error comes back. With an empty contact list the loop never runs and Success stays
        /// false.
        /// </summary>
        public GenericSimpleResult Enviar(string mensagem, string base64xml, List<MalaDiretaViewModel> contatos, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // These defaults are used only when no Mensageria row matches below.
                string url = "http://203.0.113.10:3020";
                string token = "TOKEN_PLACEHOLDER";
                // The filter accepts a WhatsApp/BWS configuration for the user's company that has
                // no establishment or matches the user's establishment. FirstOrDefault has no
                // ordering, so when both a company-wide row and an establishment row exist, either
                // one may be chosen.
                var configMensageria = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                if (configMensageria != null)
                {
                    url = configMensageria.Url;
                    // The token is stored encoded and must be decoded before it is passed to BWS.
                    token = Infra.Security.Cryptography.Decodificar(configMensageria.Token);
                }
                var bws = new BWSService();
                // An empty image token means the message is sent as text only.
                string tokenImg = "";
                var extensao = ".png";
                if (!string.IsNullOrEmpty(base64xml))
                {
                    // adiciona img
                    var uploadImg = bws.Upload(url, $"{Guid.NewGuid().ToString()}{extensao}", base64xml);
                    if (!uploadImg.Success)
                    {
                        result.Message = $"Erro ao converter arquivo: {uploadImg.Message}";
                        return result;
                    }
                    tokenImg = uploadImg.Result.token;
                }
                foreach (var contato in contatos)
                {
                    string msgEnvio = mensagem;
                    if (!string.IsNullOrEmpty(contato.Nome))
                    {
                        msgEnvio = msgEnvio.Replace("nome do cliente", contato.Nome);
                    }
                    var enviarMensagem = bws.EnviarMensagem(url, token, contato.Telefone, msgEnvio, tokenImg);
                    if (!enviarMensagem.Success)
                    {
                        result.Message = $"Erro ao enviar mensagem xml: {enviarMensagem.Message}";
                        return result;
                    }
                    // Success is set after each successful send. If a later contact fails, the
                    // early return replaces it with an error message.
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            return result;
        }
        /// <summary>
        /// Used with asterisks on both sides as banner lines around a word, for example around
        /// "RETIRADA" and "PAGAMENTOS".
        /// </summary>
        public const string HIFEN_WHATSAPP = "----------------------------";
        public const string IGUAL_WHATSAPP = "================";
        /// <summary>
        /// Builds a short status message for a marketplace order: header, establishment name, short
        /// reference, date, total, status, an optional time-remaining line and an optional courier
        /// line, then a fixed two-line signature. Text between asterisks is shown in bold by
        /// WhatsApp.
        /// </summary>
        public StringBuilder Pedido(Usuario usuario, MarketPlacePedido pedido, string status, DateTime? previsaoEntrega, string entregador = "")
        {
            // The user's own Estabelecimento is used when present. Otherwise it is loaded without
            // tracking, with Empresa included. The establishment has to exist, because the next
            // line reads its Empresa.
            var estabelecimento = usuario.Estabelecimento ?? context.Estabelecimento.Include(i => i.Empresa).AsNoTracking().FirstOrDefault(f => f.ID == usuario.EstabelecimentoID);
            // When Empresa is missing it is loaded and assigned to whichever establishment object
            // was resolved, including the one held by usuario.
            if (estabelecimento.Empresa == null) estabelecimento.Empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == usuario.EmpresaID);
            StringBuilder html = new StringBuilder();
            html.AppendLine("-------PEDIDO-------");
            html.AppendLine($"*{estabelecimento.NomeCompleto}*");
            html.AppendLine($"Nº do Pedido: {pedido.ReferenciaPequeno}");
            html.AppendLine($"Data: {pedido.DataPedido.ToString("dd/MM/yyyy HH:mm:ss")}");
            html.AppendLine($"TOTAL: {pedido.Total.ToString("N")}");
            html.AppendLine("--------------------");
            html.AppendLine($"*Status: {status}*");
            html.AppendLine("--------------------");
            if (previsaoEntrega.HasValue)
            {
                // The remaining time is the text from Data.TempoEntreDatas, measured from now to
                // the delivery forecast.
                var tempo = Infra.Resource.Data.TempoEntreDatas(DateTime.Now, previsaoEntrega.Value);
                html.AppendLine($"*Tempo Restante: {tempo} *");
            }
            if (!string.IsNullOrEmpty(entregador))
            {
                html.AppendLine("--------------------");
                html.AppendLine($"*Entregador: {entregador}*");
            }
            html.AppendLine("--------------------");
            html.AppendLine($"LanroVia Tecnologia");
            html.AppendLine($"*www.lanrovia.com.br*");
            return html;
        }
        /// <summary>
        /// Renders a sale as a WhatsApp receipt. It writes a status header, establishment and
        /// customer details, item lines, totals, payments, change or a payment forecast, an
        /// optional password and footer, and a signature. It relies on navigation properties such
        /// as MarketPlacePedido, MovimentoItem, MovimentoFormaPagamento, Pessoa and Pedido being
        /// loaded or loadable. Most lookups that would fail on null data are not guarded, apart
        /// from the two try blocks.
        /// </summary>
        public StringBuilder MovimentoWhatsapp(Usuario usuario, Movimento movimento)
        {
            var estabelecimento = usuario.Estabelecimento ?? context.Estabelecimento.Include(i => i.Empresa).AsNoTracking().FirstOrDefault(f => f.ID == usuario.EstabelecimentoID);
            if (estabelecimento.Empresa == null) estabelecimento.Empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == usuario.EmpresaID);
            var wpp = new WhatSap(70);
            StringBuilder html = new StringBuilder();
            // The header combines modality and situation, for example Comanda plus Cancelada gives
            // "COMANDA CANCELADA". Any situation other than Encerrada, Aberta or Cancelada is
            // labelled ESTORNADA. A modality outside these four produces no header line at all.
            if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Balcao)
            {
                if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada)
                {
                    html.AppendLine(wpp.PadCenter("VENDA ENCERRADA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                {
                    html.AppendLine(wpp.PadCenter("VENDA ABERTA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada)
                {
                    html.AppendLine(wpp.PadCenter("VENDA CANCELADA", -1, '-'));
                }
                else
                {
                    html.AppendLine(wpp.PadCenter("VENDA ESTORNADA", -1, '-'));
                }
            }
            else if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda)
            {
                if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada)
                {
                    html.AppendLine(wpp.PadCenter("ENCOMENDA ENCERRADA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                {
                    html.AppendLine(wpp.PadCenter("ENCOMENDA ABERTA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada)
                {
                    html.AppendLine(wpp.PadCenter("ENCOMENDA CANCELADA", -1, '-'));
                }
                else
                {
                    html.AppendLine(wpp.PadCenter("ENCOMENDA ESTORNADA", -1, '-'));
                }
            }
            else if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Comanda)
            {
                if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada)
                {
                    html.AppendLine(wpp.PadCenter("COMANDA ENCERRADA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                {
                    html.AppendLine(wpp.PadCenter("COMANDA ABERTA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada)
                {
                    html.AppendLine(wpp.PadCenter("COMANDA CANCELADA", -1, '-'));
                }
                else
                {
                    html.AppendLine(wpp.PadCenter("COMANDA ESTORNADA", -1, '-'));
                }
            }
            else if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Mesa)
            {
                if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Encerrada)
                {
                    html.AppendLine(wpp.PadCenter("MESA ENCERRADA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Aberta)
                {
                    html.AppendLine(wpp.PadCenter("MESA ABERTA", -1, '-'));
                }
                else if (movimento.Situacao == (byte)Enumerador.Movimentacao.VendaSituacao.Cancelada)
                {
                    html.AppendLine(wpp.PadCenter("MESA CANCELADA", -1, '-'));
                }
                else
                {
                    html.AppendLine(wpp.PadCenter("MESA ESTORNADA", -1, '-'));
                }
            }
            html.AppendLine(wpp.PadCenter($"*{estabelecimento.NomeCompleto}*", -1, ' '));
            if (movimento.MarketPlacePedido.Any())
            {
                foreach (var item in movimento.MarketPlacePedido)
                {
                    html.AppendLine("MarkerPlace.: " + item.MarketPlaceTipoNome);
                    html.AppendLine("MarketP. Cod: " + item.ReferenciaPequeno);
                }
            }
            if (movimento.Vendedor != null)
            {
                html.AppendLine("Vendedor: " + movimento.Vendedor.ApelidoOuNome);
            }
            html.AppendLine("Emissão: " + movimento.Emissao.ToShortDateString() + " " + movimento.Emissao.ToString("HH:mm"));
            if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda)
            {
                // For an Encomenda, PrevisaoEntrega must have a value, because .Value is read
                // without a check.
                html.AppendLine("Previsão Entrega: " + movimento.PrevisaoEntrega.Value.ToShortDateString() + " " + movimento.PrevisaoEntrega.Value.ToString("HH:mm"));
            }
            var clienteNome = movimento.PessoaNome;
            // A stored PessoaNome takes priority over the registered name. When a Pessoa is
            // linked, its code is put in front, for example "42 - Ana". With no Pessoa, the line
            // shows only PessoaNome.
            if (movimento.Pessoa != null) clienteNome = !string.IsNullOrEmpty(movimento.PessoaNome) ? $"{movimento.Pessoa.Codigo} - {movimento.PessoaNome}" : $"{movimento.Pessoa.Codigo} - {movimento.Pessoa.Nome}";
            if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda && movimento.Entregador != null)
            {
                html.AppendLine("Entregador: " + movimento.Entregador.ApelidoOuNome);
            }
            html.AppendLine("Cliente: " + clienteNome);
            if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Comanda || movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Mesa)
            {
                // Comanda and Mesa sales must have Pedido and its Atendimento set.
                html.AppendLine("Atendimento: " + movimento.Pedido.Atendimento.Codigo);
            }
            // The address is shown for every modality except a non-delivery Encomenda, which
            // prints the RETIRADA banner instead. The delivery address is preferred over the main
            // address. The empty catch skips the address when Pessoa is null instead of failing
            // the whole message.
            if (movimento.Modalidade != (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda || movimento.AtendimentoTipo == (byte)Enumerador.Movimentacao.AtendimentoTipo.Delivery)
            {
                try
                {
                    var enderecoPessoa = movimento.Pessoa.EnderecoEntrega;
                    if (string.IsNullOrEmpty(enderecoPessoa))
                    {
                        enderecoPessoa = movimento.Pessoa.EnderecoPrincipal;
                    }
                    if (!string.IsNullOrEmpty(enderecoPessoa))
                    {
                        html.AppendLine("Endereço: " + enderecoPessoa);
                    }
                }
                catch
                {

                }
            }
            else
            {
                html.AppendLine($"*{HIFEN_WHATSAPP}RETIRADA{HIFEN_WHATSAPP}*");
            }
            if (movimento.Pessoa != null && movimento.Pessoa.PessoaContato.Any())
            {
                // Picks the contact with Tipo 1 first, then Tipo 2, then any contact.
                var pessoaConstato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == 1);
                if (pessoaConstato == null)
                {
                    pessoaConstato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == 2);
                }
                if (pessoaConstato == null)
                {
                    pessoaConstato = movimento.Pessoa.PessoaContato.FirstOrDefault();
                }
                if (pessoaConstato != null)
                {
                    html.AppendLine("Contato: " + pessoaConstato.Descricao);
                }
            }
            if (movimento.Modalidade != (byte)Enumerador.Movimentacao.VendaModalidade.Comanda && movimento.Modalidade != (byte)Enumerador.Movimentacao.VendaModalidade.Mesa)
            {
                html.AppendLine("Pedido: " + movimento.Codigo);
            }
            html.AppendLine("Observação: " + movimento.Observacao);
            html.AppendLine(Environment.NewLine);
            html.AppendLine(wpp.SingleSep());
            html.AppendLine(wpp.PadCenter("*ITENS*", -1, ' '));
            html.AppendLine(wpp.SingleSep());
            foreach (var item in movimento.MovimentoItem)
            {
                // A fractional-quantity item shows three decimal places with group separators from
                // the current culture. Any other item shows the whole number returned by
                // Monetario.ToIntRoundUp.
                var qtd = item.Item.QuantidadeFracionada ? string.Format("{0:#,0.000}", item.Qde) : Monetario.ToIntRoundUp(item.Qde).ToString();
                html.AppendLine($"{item.Item.Codigo} - {item.Item.Nome} => {item.ValorFormatado} x {qtd} = {item.ValorTotalFormatado}");
            }
            html.AppendLine(Environment.NewLine);

            html.AppendLine(wpp.NewLine("SUB-TOTAL: R$ " + movimento.SubTotal.ToString("N")));
            html.AppendLine(wpp.NewLine("DESCONTO: R$ " + movimento.Desconto.ToString("N")));
            var comissaoTotal = decimal.Zero;
            if (movimento.Pedido != null)
            {
                comissaoTotal = movimento.Pedido.GetComissaoTotal();
                if (comissaoTotal > decimal.Zero)
                {
                    var comissaoPercentual = movimento.Pedido.GetComissaoPercentual();
                    html.AppendLine(wpp.NewLine("TAXA DE SERVICO: R$ " + comissaoPercentual.ToString("N") + "% R$ " + comissaoTotal.ToString("N")));
                }
            }
            // When a service fee was shown, it is taken out of the surcharge line. For example,
            // Acrescimo 12 with a fee of 10 shows ACRESCIMO 2.
            var acrescimo = movimento.Acrescimo;
            if (movimento.Acrescimo > decimal.Zero && comissaoTotal > decimal.Zero)
            {
                acrescimo = movimento.Acrescimo - comissaoTotal;
            }
            html.AppendLine(wpp.NewLine("ACRESCIMO: R$ " + acrescimo.ToString("N")));
            if (movimento.Frete > decimal.Zero)
            {
                html.AppendLine(wpp.NewLine("FRETE: R$ " + movimento.Frete.ToString("N")));
            }
            html.AppendLine(wpp.NewLine("*TOTAL: R$ " + movimento.Total.ToString("N") + "*"));
            html.AppendLine(Environment.NewLine);
            if (movimento.MovimentoFormaPagamento.Any())
            {
                html.AppendLine($"*{IGUAL_WHATSAPP}PAGAMENTOS{IGUAL_WHATSAPP}*");
            }
            foreach (var formaPag in movimento.MovimentoFormaPagamento)
            {
                // FormaPagamentoPDV is the fallback, so at least one of the two must be set.
                // Otherwise reading Nome throws.
                var formaPagamento = formaPag.FormaPagamento != null ? formaPag.FormaPagamento : formaPag.FormaPagamentoPDV;
                var nomePagamento = formaPagamento.Nome;
                if (formaPag.CondicaoPagamento != null)
                {
                    nomePagamento += $" {formaPag.CondicaoPagamento.Nome}";
                }
                else if (!string.IsNullOrEmpty(formaPag.CondicaoPagamentoNome) && formaPag.CondicaoPagamentoNome != "(NENHUM)")
                {
                    nomePagamento += $" {formaPag.CondicaoPagamentoNome}";
                }
                // For a cash payment smaller than the change, the change is added to the displayed
                // amount. Valor 5 with Troco 10 shows 15. This writes to formaPag.Valor on the
                // entity itself, not only to the text.
                if (movimento.Troco > decimal.Zero && formaPag.FormaPagamento != null && formaPag.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.Dinheiro && movimento.Troco > formaPag.Valor)
                {
                    formaPag.Valor += movimento.Troco;
                }
                html.AppendLine($"{nomePagamento}: {formaPag.Valor.ToString("N")}");
            }
            if (movimento.Troco > decimal.Zero)
            {
                html.AppendLine("Troco R$ " + movimento.Troco.ToString("N"));
            }
            else if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Encomenda)
            {
                try
                {
                    html.AppendLine("--------------------------------------------------------");
                    html.AppendLine("PREVISÃO PAGAMENTO");
                    var previsaoDinheiro = movimento.PrevisaoPagamentoDinheiro.GetValueOrDefault();
                    if (previsaoDinheiro > decimal.Zero)
                    {
                        html.AppendLine($"Dinheiro R$ " + previsaoDinheiro.ToString("N"));
                    }
                    // The card share is the rest of the total. Total 100 with a cash forecast of
                    // 30 prints Cartao 70. Nothing is printed when cash already covers the total.
                    if (movimento.PrevisaoPagamentoCartao.GetValueOrDefault() && previsaoDinheiro < movimento.Total)
                    {
                        var previsaoCartao = movimento.Total - previsaoDinheiro;
                        html.AppendLine($"Cartao {previsaoCartao.ToString("N")}");
                    }
                    var previsaoTroco = movimento.PrevisaoPagamentoDinheiroTroco.GetValueOrDefault();
                    if (previsaoTroco > decimal.Zero)
                    {
                        html.AppendLine($"Troco: R${previsaoTroco.ToString("N")}");
                    }
                    html.AppendLine("--------------------------------------------------------");
                }
                catch
                {

                }
            }
            if (!string.IsNullOrEmpty(movimento.Senha))
            {
                html.AppendLine(Environment.NewLine);
                html.AppendLine($"*SENHA: {movimento.Senha}*");
            }
            if (!string.IsNullOrEmpty(estabelecimento.ImpressaoMensagemRodape))
            {
                html.AppendLine(Environment.NewLine);
                html.AppendLine($"*{estabelecimento.ImpressaoMensagemRodape}*");
            }
            html.AppendLine(Environment.NewLine);
            html.AppendLine($"LanroVia Tecnologia");
            html.AppendLine($"*www.lanrovia.com.br*");
            return html;
        }
        /// <summary>
        /// Renders a quote in the same layout as MovimentoWhatsapp but shorter. It has no modality
        /// header, no address, no change or forecast, and payment lines only append a linked
        /// CondicaoPagamento. Without a Pessoa the Cliente line is left empty.
        /// </summary>
        public StringBuilder OrcamentoWhatsapp(Usuario usuario, Orcamento orcamento)
        {
            var estabelecimento = usuario.Estabelecimento ?? context.Estabelecimento.Include(i => i.Empresa).AsNoTracking().FirstOrDefault(f => f.ID == usuario.EstabelecimentoID);
            if (estabelecimento.Empresa == null) estabelecimento.Empresa = context.Empresa.AsNoTracking().FirstOrDefault(f => f.ID == usuario.EmpresaID);
            var wpp = new WhatSap(70);
            StringBuilder html = new StringBuilder();
            html.AppendLine(wpp.PadCenter("ORÇAMENTO", -1, '-'));
            html.AppendLine(wpp.PadCenter($"*{estabelecimento.NomeCompleto}*", -1, ' '));
            if (orcamento.Vendedor != null)
            {
                html.AppendLine("Vendedor: " + orcamento.Vendedor.ApelidoOuNome);
            }
            html.AppendLine("Emissão: " + orcamento.InclusaoFormatado);
            html.AppendLine("Vencimento: " + orcamento.ValidadeFormatado);
            html.AppendLine("Código: " + orcamento.Codigo);
            var clienteNome = "";
            if (orcamento.Pessoa != null) clienteNome = $"{orcamento.Pessoa.Codigo} - {orcamento.Pessoa.Nome}";
            html.AppendLine("Cliente: " + clienteNome);
            if (orcamento.Pessoa != null && orcamento.Pessoa.PessoaContato.Any())
            {
                var pessoaConstato = orcamento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == 1);
                if (pessoaConstato == null)
                {
                    pessoaConstato = orcamento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == 2);
                }
                if (pessoaConstato == null)
                {
                    pessoaConstato = orcamento.Pessoa.PessoaContato.FirstOrDefault();
                }
                if (pessoaConstato != null)
                {
                    html.AppendLine("Contato: " + pessoaConstato.Descricao);
                }
            }
            html.AppendLine("Observação: " + orcamento.Observacao);
            html.AppendLine(Environment.NewLine);
            html.AppendLine(wpp.SingleSep());
            html.AppendLine(wpp.PadCenter("*ITENS*", -1, ' '));
            html.AppendLine(wpp.SingleSep());
            foreach (var item in orcamento.OrcamentoItem)
            {
                var qtd = item.Item.QuantidadeFracionada ? string.Format("{0:#,0.000}", item.Qde) : Monetario.ToIntRoundUp(item.Qde).ToString();
                html.AppendLine($"{item.Item.Codigo} - {item.Item.Nome} => {item.Valor.ToString("N")} x {qtd} = {item.ValorTotal.ToString("N")}");
            }
            html.AppendLine(Environment.NewLine);
            html.AppendLine(wpp.NewLine("SUB-TOTAL:» R$ " + orcamento.SubTotal.ToString("N")));
            html.AppendLine(wpp.NewLine("DESCONTO:» R$ " + orcamento.Desconto.ToString("N")));
            html.AppendLine(wpp.NewLine("ACRESCIMO:» R$ " + orcamento.Acrescimo.ToString("N")));
            html.AppendLine(wpp.NewLine("*TOTAL:» R$ " + orcamento.Total.ToString("N") + "*"));
            html.AppendLine(Environment.NewLine);
            if (orcamento.OrcamentoFormaPagamento.Any())
            {
                html.AppendLine($"*{IGUAL_WHATSAPP}PAGAMENTOS{IGUAL_WHATSAPP}*");
            }
            foreach (var formaPag in orcamento.OrcamentoFormaPagamento)
            {
                var formaPagamento = formaPag.FormaPagamento != null ? formaPag.FormaPagamento : formaPag.FormaPagamentoPDV;
                var nomePagamento = formaPagamento.Nome;
                if (formaPag.CondicaoPagamento != null)
                {
                    nomePagamento += $" {formaPag.CondicaoPagamento.Nome}";
                }
                html.AppendLine($"{nomePagamento}: {formaPag.Valor.ToString("N")}");
            }
            if (!string.IsNullOrEmpty(estabelecimento.ImpressaoMensagemRodape))
            {
                html.AppendLine(Environment.NewLine);
                html.AppendLine($"*{estabelecimento.ImpressaoMensagemRodape}*");
            }
            html.AppendLine(Environment.NewLine);
            html.AppendLine($"LanroVia Tecnologia");
            html.AppendLine($"*www.lanrovia.com.br*");
            return html;
        }
    }
}
