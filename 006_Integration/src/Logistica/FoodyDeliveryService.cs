/*
 * Builds a FoodyDelivery order from a Movimento, posts it as JSON to the orders endpoint and
 * returns the parsed creation result. Customer, delivery point, totals, payment method and a text
 * list of items are filled in that order, and a missing address stops before any request is made.
 * The request carries the caller's token as Authorization plus the class's partner token. Only an
 * HTTP 200 response counts as success; any other response body is returned as the Message.
 * Exceptions during building or sending become the Message through the catch.
 */
using Infra.Resource;
using Models.Movimentacao;
using Models.Util;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Integration.Logistica
{
    public class FoodyDeliveryService
    {
        /// <summary>
        /// Both constants are used on every call: URL as the request target and TOKEN_PARCEIRO as
        /// the SoftwareCompanyPartnerToken header.
        /// </summary>
        private const string URL = "https://app.foodydelivery.com/rest/1.2/orders";
        private const string TOKEN_PARCEIRO = "YOUR_PARTNER_TOKEN";

        /// <summary>
        /// The class has no fields, so each call is independent; token is sent verbatim as the
        /// Authorization header.
        /// </summary>
        public GenericResult<FoodyDeliveryOrderCreateResultViewModel> CreateOrder(Movimento movimento, string token)
        {
            GenericResult<FoodyDeliveryOrderCreateResultViewModel> retorno = new GenericResult<FoodyDeliveryOrderCreateResultViewModel>();

            try
            {
                FoodyDeliveryOrderCreateViewModel foodyDeliveryOrder = new FoodyDeliveryOrderCreateViewModel();
                foodyDeliveryOrder.id = movimento.Codigo;
                foodyDeliveryOrder.status = "open";
                // The -03:00 suffix is literal text placed after the local emission time; the time
                // itself is not converted to that offset.
                foodyDeliveryOrder.date = movimento.Emissao.ToString("yyyy-MM-dd'T'HH:mm:ss-03:00");

                foodyDeliveryOrder.customer = new FoodyDeliveryOrderCreateCustomerViewModel();
                foodyDeliveryOrder.customer.customerName = movimento.Pessoa.Nome;
                // The first Celular contact is preferred, then the first Telefone. With neither,
                // customerPhone stays unset.
                var celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular);
                if (celular == null)
                {
                    celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone);
                }
                if (celular != null)
                {
                    // The contact text is sent as stored, without the digit stripping that
                    // AtivMobService applies.
                    foodyDeliveryOrder.customer.customerPhone = celular.Descricao;
                }
                var email = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Email);
                if (email != null)
                {
                    foodyDeliveryOrder.customer.customerEmail = email.Descricao;
                }

                var pessoaEndereco = movimento.Pessoa.EnderecoEntregaOuPrincipalObjeto;
                if(pessoaEndereco == null)
                {
                    retorno.Message = "Endereço do participante não encontrado";
                    return retorno;
                }

                foodyDeliveryOrder.deliveryPoint = new FoodyDeliveryOrderCreatedeliveryPointViewModel();
                // The preformatted EnderecoFormatado is sent alongside the separate address parts.
                // coordinates is never set here, so that key is left out of the JSON.
                foodyDeliveryOrder.deliveryPoint.address = pessoaEndereco.EnderecoFormatado;
                foodyDeliveryOrder.deliveryPoint.houseNumber = pessoaEndereco.Numero;
                foodyDeliveryOrder.deliveryPoint.region = pessoaEndereco.Municipio.UF.Sigla;
                foodyDeliveryOrder.deliveryPoint.street = pessoaEndereco.Logradouro;
                foodyDeliveryOrder.deliveryPoint.complement = pessoaEndereco.Complemento;
                foodyDeliveryOrder.deliveryPoint.city = pessoaEndereco.Municipio.Nome;
                foodyDeliveryOrder.deliveryPoint.country = "BR";

                foodyDeliveryOrder.deliveryFee = movimento.Frete;
                foodyDeliveryOrder.orderTotal = movimento.Total;
                foodyDeliveryOrder.notes = movimento.Observacao;

                // Each payment overwrites paymentMethod, so the last payment that reaches an
                // assignment decides. Other payment types, and cards that are neither Redecard nor
                // Cetelem, leave the previous value.
                foreach (var movimentoFormaPagamento in movimento.MovimentoFormaPagamento)
                {
                    // FormaPagamentoPDV is used when FormaPagamento is null; with both null,
                    // reading Tipo throws and the catch reports it.
                    var formaPagamento = movimentoFormaPagamento.FormaPagamento == null ? movimentoFormaPagamento.FormaPagamentoPDV : movimentoFormaPagamento.FormaPagamento;

                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                    {
                        foodyDeliveryOrder.paymentMethod = "money";
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.CartaoAvista)
                    {
                        if (movimentoFormaPagamento.PagoOnLine)
                        {
                            foodyDeliveryOrder.paymentMethod = "online";
                            // continue skips the operator checks, so an online card payment stays
                            // online.
                            continue;
                        }

                        if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Redecard)
                        {
                            foodyDeliveryOrder.paymentMethod = "card";
                        }
                        else if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Cetelem)
                        {
                            foodyDeliveryOrder.paymentMethod = "on_credit";
                        }
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.PIX)
                    {
                        if (movimentoFormaPagamento.PagoOnLine)
                        {
                            foodyDeliveryOrder.paymentMethod = "online";
                            continue;
                        }

                        foodyDeliveryOrder.paymentMethod = "pix";                        
                    }
                }
                // This applies only when there are no payment rows at all: a card forecast gives
                // on_credit, and a false or null forecast gives money. If rows exist but none
                // matches a branch, paymentMethod stays unset.
                if (!movimento.MovimentoFormaPagamento.Any())
                {
                    if ((movimento.PrevisaoPagamentoCartao ?? false))
                    {
                        foodyDeliveryOrder.paymentMethod = "on_credit";
                    }
                    else
                    {
                        foodyDeliveryOrder.paymentMethod = "money";
                    }
                }

                StringBuilder orderDetails = new StringBuilder();
                foreach (var movimentoItem in movimento.MovimentoItem.OrderBy(o => o.Sequencial))
                {
                    // Writes one line per item in Sequencial order, with numbers formatted by N in
                    // the current culture. Under pt-BR, an item Pizza with Valor 30, Qde 2 and
                    // ValorTotal 60 gives Pizza - 30,00 X 2,00 = 60,00.
                    orderDetails.AppendLine(movimentoItem.Item.Nome + " - " + movimentoItem.Valor.ToString("N") + " X " + movimentoItem.Qde.ToString("N") + " = " + movimentoItem.ValorTotal.ToString("N"));
                }
                foodyDeliveryOrder.orderDetails = orderDetails.ToString();

                string jsonOrderCreate = JsonConvert.SerializeObject(foodyDeliveryOrder);

                // SecurityProtocol is process-wide, so this assignment applies to every later
                // ServicePointManager-based connection in the process, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient restClient = new RestClient(URL);
                RestRequest restRequest = new RestRequest(Method.POST);
                restRequest.AddHeader("Content-Type", "application/json;charset=UTF-8");
                restRequest.AddHeader("Authorization", token);
                restRequest.AddHeader("SoftwareCompanyPartnerToken", TOKEN_PARCEIRO);
                restRequest.AddParameter("application/json", jsonOrderCreate, ParameterType.RequestBody);

                var response = restClient.Execute(restRequest);
                // A 201 or any other non-200 status counts as failure, and the raw response body
                // becomes the Message.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    retorno.Result = JsonConvert.DeserializeObject<FoodyDeliveryOrderCreateResultViewModel>(response.Content);
                    retorno.Success = true;
                }
                else
                {
                    retorno.Message = response.Content;
                }
            }
            catch (Exception ex)
            {
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }
    }
}
