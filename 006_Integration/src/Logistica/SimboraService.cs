/*
 * Converts an internal sales movement into a delivery order and submits it through a delivery
 * library's service. MovimentoParaPedidoSimbora maps the customer, contact, address, payment
 * method and items into an order. CriarPedido wraps that single order in a batch and sends it with
 * the caller's token. Both steps report errors through result objects rather than exceptions.
 */
using Infra.Resource;
using FormaPagamentoTipo = Enumerador.Financeiro.FormaPagamentoTipo;
using Models.Movimentacao;
using Models.Seguranca;
using Newtonsoft.Json;
using Simbora.Domain;
using Simbora.Service;
using System;
using System.Linq;
using System.Net;
using static System.Net.WebRequestMethods;

namespace Integration.Logistica
{
    public class SimboraService
    {
        private const string URL_DESENVOLVIMENTO = "https://teste.webapi.simbora.app/";
        private const bool PRODUCAO = true;

        /// <summary>
        /// Success is set only after every field is mapped; a missing address or any exception
        /// returns with Success false and a message.
        /// </summary>
        private static GenericResult<order> MovimentoParaPedidoSimbora(Models.Movimentacao.Movimento movimento)
        {
            GenericResult<order> gr = new GenericResult<order>();

            try
            {
                order o = new order();
                // The movement ID travels as the external id and its Codigo as the ERP client id,
                // so both can be matched back later.
                o.external_id = Convert.ToString(movimento.ID);
                o.origin = new order_origin();
                o.origin.latitude = 0;
                o.origin.longitude = 0;
                o.total = movimento.Total;
                o.observation = movimento.Observacao;
                o.iD_erp_cliente = movimento.Codigo;

                // The integrator reference comes from the first marketplace order only when the
                // movement has a marketplace type.
                if (movimento.MarketPlaceTipo != null)
                {
                    MarketPlacePedido mkpPedido = movimento.MarketPlacePedido.FirstOrDefault();
                    if (mkpPedido != null)
                    {
                        o.iD_integrador = mkpPedido.ReferenciaPequeno;
                    }
                }

                o.client_name = movimento.Pessoa.Nome;

                // A mobile number is preferred, a landline is the fallback, and with neither the
                // phone stays unset.
                Models.dbo.PessoaContato contato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular);
                if (contato == null)
                {
                    contato = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone);
                }
                if (contato != null)
                {
                    o.client_phone = contato.Descricao;
                }

                Models.dbo.PessoaEndereco endereco = movimento.Pessoa.EnderecoEntregaOuPrincipalObjeto;
                if (endereco == null)
                {
                    gr.Message = "Endereço do participante não encontrado";
                    return gr;
                }

                o.destination = new order_destination();
                o.destination.latitude = 0;
                o.destination.longitude = 0;
                o.destination.reference = endereco.PontoReferencia;

                o.destination.number = endereco.Numero;
                o.destination.street = endereco.Logradouro;
                o.destination.complement = endereco.Complemento;

                if (!string.IsNullOrEmpty(endereco.CEP))
                {
                    o.destination.cep = Caracteres.RemoverCaracteresEspeciais(endereco.CEP, true);
                }
                else
                {
                    // An empty or null CEP is sent as eight zeros instead of being left blank.
                    o.destination.cep = "00000000";
                }

                // "money" is the starting value that each payment entry may overwrite.
                o.payFormat = new order_payFormat();
                o.payFormat.method = "money";
                o.payFormat.change = 0;

                // Each entry overwrites the method, so the last matching entry wins: cash then an
                // online-paid card gives "paid", while the reverse order gives "money"; other
                // payment types leave the previous value as it was.
                foreach (MovimentoFormaPagamento item in movimento.MovimentoFormaPagamento)
                {
                    // The regular payment form takes priority, and the point-of-sale form is used
                    // only when it is null.
                    var formaPag = item.FormaPagamento != null ? item.FormaPagamento : item.FormaPagamentoPDV;

                    if (formaPag.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                    {
                        o.payFormat.method = "money";
                    }
                    else if (formaPag.Tipo == (byte)FormaPagamentoTipo.Cartao)
                    {
                        if (item.PagoOnLine)
                        {
                            o.payFormat.method = "paid";
                        }
                        else
                        {
                            o.payFormat.method = "card";
                        }
                    }
                    else if (formaPag.Tipo == (byte)FormaPagamentoTipo.CarteiraDigital)
                    {
                        if (item.PagoOnLine)
                        {
                            o.payFormat.method = "paid";
                        }
                        else
                        {
                            // A wallet payment not flagged as paid online still counts as "paid"
                            // when the form's name contains "ONLINE", in any case; otherwise the
                            // method is left unchanged.
                            if (formaPag.Nome.ToUpper().Contains("ONLINE"))
                            {
                                o.payFormat.method = "paid";
                            }
                        }
                    }
                }

                // With no payment entries, the forecast decides: true gives "card", while false or
                // null gives "money".
                if (!movimento.MovimentoFormaPagamento.Any())
                {
                    if (movimento.PrevisaoPagamentoCartao != null)
                    {
                        if (movimento.PrevisaoPagamentoCartao.Value)
                        {
                            o.payFormat.method = "card";
                        }
                        else
                        {
                            o.payFormat.method = "money";
                        }
                    }
                    else
                    {
                        o.payFormat.method = "money";
                    }
                }

                // Items follow Sequencial order, and that number supplies id, uniqueId and index
                // alike.
                foreach (MovimentoItem item in movimento.MovimentoItem.OrderBy(mi => mi.Sequencial))
                {
                    item i = new item();

                    i.name = item.Item.Nome;
                    i.externalCode = item.Item.Codigo;
                    i.id = item.Sequencial.ToString();
                    i.uniqueId = item.Sequencial.ToString();
                    i.index = (int)item.Sequencial;
                    i.unitPrice = item.Valor;
                    i.quantity = item.Qde;
                    i.price = item.Valor;
                    i.totalPrice = item.ValorTotal;

                    o.items.Add(i);
                }

                gr.Result = o;
                gr.Success = true;
            }
            catch (Exception ex)
            {
                gr.Message = InnerException.Exception(ex, false);
            }

            return gr;
        }

        /// <summary>
        /// Runs the conversion first and stops with a prefixed message if it fails, so nothing is
        /// sent for an incomplete order.
        /// </summary>
        public GenericSimpleResult CriarPedido(string token, Movimento movimento)
        {
            GenericSimpleResult gr = new GenericSimpleResult();

            try
            {
                var service = new Simbora.Service.SimboraService();

                var retPedidoConvertido = MovimentoParaPedidoSimbora(movimento);
                if (!retPedidoConvertido.Success)
                {
                    gr.Message = "Erro ao converter pedido: " + retPedidoConvertido.Message;
                    return gr;
                }

                // The API takes a batch, so the single converted order is wrapped in orders_new.
                orders_new o = new orders_new();
                o.orders.Add(retPedidoConvertido.Result);

                var retPedidoNew = service.OrderNew(token, o);
                if (!retPedidoNew.Success)
                {
                    gr.Message = "Erro ao criado pedido: " + retPedidoNew.Message;
                    return gr;
                }

                gr.Success = true;
            }
            catch (Exception ex)
            {
                gr.Message = InnerException.Exception(ex, false);
            }

            return gr;
        }
    }
}
