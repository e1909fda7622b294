/*
 * Maps a Movimento to a Logaroo order and wraps the Logaroo client for login, status changes and
 * store validation. MovimentoParaPedidoLogaroo only builds the order: it picks a sale channel from
 * the marketplace type, derives status from the delivery forecast, geocodes the address, chooses
 * one payment code and lists the items. It returns early with a message when the address or
 * geocoding fails. Login hands back a client plus the session token carried in Message, while
 * AlterarStatusLogaroo takes a token but builds its own client. Every method catches exceptions
 * and reports them through Message instead of throwing.
 */
using Infra.Resource;
using Logaroo.Domain;
using Integration.MarketPlace.Extensions;
using Integration.MarketPlace.Objects.Logaroo;
using MarketPlaceType = Integration.MarketPlace.Objects.MarketPlaceType;
using Models;
using Models.Movimentacao;
using Models.Util;
using System;
using System.Linq;

namespace Integration.Logistica
{
    public class LogarooService
    {
        private const string URL_LOGAROO_DESENVOLVIMENTO = "https://api.dev.logaroo.com.br/v1/";
        private const bool LOGAROO_PRODUCAO = true;

        /// <summary>
        /// Static and stateless; merchandId becomes merchant_id, and the movement Codigo becomes
        /// reference_id.
        /// </summary>
        public static GenericResult<order> MovimentoParaPedidoLogaroo(Movimento movimento, string merchandId)
        {
            GenericResult<order> retorno = new GenericResult<order>();

            try
            {
                order logarooOrder = new order();
                logarooOrder.birth = movimento.Emissao.ToString("yyyy-MM-dd HH:mm:ss");

                // This forecast is provisional. The status step below clears it unless the
                // forecast is more than an hour after emission, so the two-hour fallback never
                // reaches the result.
                if (movimento.PrevisaoEntrega != null)
                    logarooOrder.delivery_forecast = ((DateTime)movimento.PrevisaoEntrega).ToString("yyyy-MM-dd HH:mm:ss");
                else
                    logarooOrder.delivery_forecast = movimento.Emissao.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss");
                logarooOrder.merchant_id = merchandId;
                logarooOrder.origin = "iPOS";
                logarooOrder.reference_id = movimento.Codigo;
                // iPOS is the default channel, and marketplace types not listed below keep it.
                logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.iPOS;
                if (movimento.MarketPlaceTipo != null)
                {
                    if (movimento.MarketPlaceTipo == (byte)MarketPlace.Objects.MarketPlaceType.IFoodDeliveryInn)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.iFoodDelivery;
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlace.Objects.MarketPlaceType.tupi)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.Tupi;
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlaceType.Goomer)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.Outros;
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlaceType.FoodyDelivery)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.FoodyDelivery;
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlaceType.CHEESE)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.Cheese;
                    }
                    else if (movimento.MarketPlaceTipo == 11)
                    {
                        logarooOrder.sale_channel = 13;
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlaceType.MarketPlaceCardapio)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.FastFood;
                        // Only the MarketPlaceCardapio channel sets type here, to takeout for
                        // Delivery attendance; every other order leaves type untouched.
                        if (movimento.AtendimentoTipo == (byte)Enumerador.Movimentacao.AtendimentoTipo.Delivery)
                        {
                            logarooOrder.type = "takeout";
                        }
                    }
                    else if (movimento.MarketPlaceTipo == (byte)MarketPlaceType.iFoodMananciais)
                    {
                        logarooOrder.sale_channel = (int)EcommerceCanalLogaroo.FomePlano;
                    }
                }

                // Issued at 10:00 with a forecast of 12:00, the forecast is later than 11:00, so
                // status is Aberto and the forecast is kept. A forecast of 10:45, or no forecast,
                // gives status Entrega and an empty delivery_forecast.
                var previsao = movimento.Emissao.AddHours(1);
                if (movimento.PrevisaoEntrega != null && movimento.PrevisaoEntrega > previsao)
                    logarooOrder.status = ((int)StatusJogo.Aberto).ToString();
                else
                {
                    logarooOrder.status = ((int)StatusJogo.Entrega).ToString();
                    logarooOrder.delivery_forecast = "";
                }

                logarooOrder.sub_total = movimento.SubTotal;
                logarooOrder.total_price = movimento.Total;
                logarooOrder.customer_name = movimento.Pessoa.Nome;
                logarooOrder.customer_id_number = movimento.Pessoa.Codigo;
                logarooOrder.observation = movimento.Observacao;

                // The first Celular contact is preferred, then the first Telefone. With neither, a
                // fixed number is sent, so customer_phone is never left empty.
                var celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Celular);
                if (celular == null)
                {
                    celular = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Telefone);
                }
                if (celular != null)
                {
                    // The contact text is sent as stored, punctuation included.
                    logarooOrder.customer_phone = celular.Descricao;
                }
                else
                {
                    logarooOrder.customer_phone = "(99) 99999-9999";
                }

                // Everything from here on needs the address; returning here skips geocoding and
                // Success = true.
                var pessoaEndereco = movimento.Pessoa.EnderecoEntregaOuPrincipalObjeto;
                if (pessoaEndereco == null)
                {
                    retorno.Message = "Endereço do participante não encontrado";
                    return retorno;
                }

                // The S/ Bairro placeholder also goes into the geocoding query below.
                if (string.IsNullOrEmpty(pessoaEndereco.Bairro))
                {
                    logarooOrder.neighborhood = "S/ Bairro";
                }
                else
                {
                    logarooOrder.neighborhood = pessoaEndereco.Bairro;
                }
                logarooOrder.number = pessoaEndereco.Numero;
                logarooOrder.state = pessoaEndereco.Municipio.UF.Sigla;
                logarooOrder.street = pessoaEndereco.Logradouro;
                logarooOrder.complement = pessoaEndereco.Complemento;
                if (!string.IsNullOrEmpty(pessoaEndereco.CEP))
                {
                    logarooOrder.zipcode = Caracteres.RemoverCaracteresEspeciais(pessoaEndereco.CEP, true);
                }
                else
                {
                    // Eight zeros replace a missing CEP, so zipcode is always filled.
                    logarooOrder.zipcode = "00000000";
                }
                logarooOrder.city = pessoaEndereco.Municipio.Nome;

                // Email is optional; without an Email contact, customer_email is left unset.
                var email = movimento.Pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == (byte)Enumerador.dbo.ContatoTipo.Email);
                if (email != null)
                {
                    logarooOrder.customer_email = email.Descricao;
                }

                // This must run after the address fields are set, because it reads them back from
                // logarooOrder. A failed lookup aborts with the geocoder's message, and no order
                // is returned.
                var geolocationResult = GeolocationService.GetLatitudeLongitude(logarooOrder.street, logarooOrder.number, logarooOrder.neighborhood, logarooOrder.city);
                if (!geolocationResult.Success)
                {
                    retorno.Message = geolocationResult.Message;
                    return retorno;
                }
                logarooOrder.lat = geolocationResult.Result.geoLocation.lat;
                logarooOrder.lng = geolocationResult.Result.geoLocation.lng;

                // Especie is the starting code. The loop overwrites it per payment, so the last
                // payment that reaches an assignment wins; types outside the three handled here
                // keep the current code.
                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Especie).ToString();
                foreach (var movimentoFormaPagamento in movimento.MovimentoFormaPagamento)
                {
                    // FormaPagamentoPDV is used when FormaPagamento is null; with both null,
                    // reading Tipo throws and ends in the catch.
                    var formaPagamento = movimentoFormaPagamento.FormaPagamento == null ? movimentoFormaPagamento.FormaPagamentoPDV : movimentoFormaPagamento.FormaPagamento;

                    if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.Dinheiro)
                    {
                        logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Especie).ToString();
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.CartaoAvista)
                    {
                        // A card paid online, or any card on a movement already Finalizado, gets
                        // the online codes; otherwise it gets plain Cartao or Financiamento.
                        // Operators other than Redecard and Cetelem change nothing.
                        if (movimentoFormaPagamento.PagoOnLine)
                        {
                            if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Redecard)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.CartaoOnline).ToString();
                            }
                            else if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Cetelem)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.FinanciamentoOnline).ToString();
                            }
                        }
                        else if (movimento.Situacao == (byte)Movimento.Situacoes.Finalizado)
                        {
                            if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Redecard)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.CartaoOnline).ToString();
                            }
                            else if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Cetelem)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.FinanciamentoOnline).ToString();
                            }
                        }
                        else
                        {
                            if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Redecard)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Cartao).ToString();
                            }
                            else if (formaPagamento.OperacaoTipo == (int)FormaPagamentoOperacaoTipo.Cetelem)
                            {
                                logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Financiamento).ToString();
                            }
                        }
                    }
                    else if (formaPagamento.Tipo == (byte)FormaPagamentoTipo.CartaoAPrazo)
                    {
                        if (movimentoFormaPagamento.PagoOnLine)
                        {
                            logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.CartaoOnline).ToString();
                            continue;
                        }
                        // The match ignores case, so a payment whose name contains online in any
                        // casing counts as online even when PagoOnLine is false.
                        if (formaPagamento.Nome.ToUpper().Contains("ONLINE"))
                        {
                            logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.CartaoOnline).ToString();
                        }
                    }
                }
                // This applies only with no payment rows: a card forecast gives Financiamento, and
                // a false or null forecast gives Especie, the same as the starting value.
                if (!movimento.MovimentoFormaPagamento.Any())
                {
                    if ((movimento.PrevisaoPagamentoCartao ?? false))
                    {
                        logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Financiamento).ToString();
                    }
                    else
                    {
                        logarooOrder.payment_code = ((int)MovimentoFormaPagamentoLogaroo.Especie).ToString();
                    }
                }

                // Items keep Sequencial as seq, so list order and seq agree. Quantity passes
                // through ToIntRoundUp, and no price is sent.
                foreach (var movimentoItem in movimento.MovimentoItem.OrderBy(o => o.Sequencial))
                {
                    orderitem item = new orderitem();
                    item.name = movimentoItem.Item.Nome;
                    item.quantity = movimentoItem.Qde.ToIntRoundUp();
                    item.cod = movimentoItem.Item.Codigo;
                    item.seq = movimentoItem.Sequencial;
                    logarooOrder.items.Add(item);
                }

                retorno.Result = logarooOrder;
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                // An exception from any step, geocoding included, comes back as Message without
                // Success being set.
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }

        /// <summary>
        /// Each call creates a new client. On success, that logged-in client is returned as Result
        /// and the session token is put in Message, so Message holds the token rather than error
        /// text when Success is true.
        /// </summary>
        public GenericResult<Logaroo.Service.LogarooService> Login(string email, string senha)
        {
            GenericResult<Logaroo.Service.LogarooService> retorno = new GenericResult<Logaroo.Service.LogarooService>();

            try
            {
                Logaroo.Service.LogarooService logaroo = new Logaroo.Service.LogarooService();
                var login = logaroo.Login(email, senha);
                if (!login.Success)
                {
                    retorno.Message = "Erro ao logar no Logaroo: " + login.Message;
                    return retorno;
                }

                retorno.Result = logaroo;
                retorno.Message = login.Result.data.token;
                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }

        /// <summary>
        /// Uses a fresh client and relies only on the token passed in, so it does not need the
        /// instance returned by Login.
        /// </summary>
        public GenericSimpleResult AlterarStatusLogaroo(string token, string id, string status)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                Logaroo.Service.LogarooService logaroo = new Logaroo.Service.LogarooService();
                var result = logaroo.OrderStatus(token, id, status);
                if (!result.Success)
                {
                    retorno.Message = "Erro ao mudar status no Logaroo: " + result.Message;
                    return retorno;
                }

                retorno.Success = true;
            }
            catch (Exception ex)
            {
                retorno.Message = InnerException.Exception(ex, false);
            }

            return retorno;
        }

        /// <summary>
        /// Logs in with the given credentials and succeeds only when idLoja is among the stores in
        /// the login response; the token from this login is not kept.
        /// </summary>
        public GenericSimpleResult ValidaLoja(string email, string senha, int idLoja)
        {
            GenericSimpleResult retorno = new GenericSimpleResult();

            try
            {
                Logaroo.Service.LogarooService logaroo = new Logaroo.Service.LogarooService();
                var login = logaroo.Login(email, senha);
                if (!login.Success)
                {
                    retorno.Message = "Erro ao logar no Logaroo: " + login.Message;
                    return retorno;
                }

                var loja = login.Result.data.stores.FirstOrDefault(f => f.id == idLoja);
                if (loja != null)
                {
                    retorno.Success = true;
                }
                else
                {
                    retorno.Message = "Loja não encontrada com esse id, entre em contato com a equipe do logaroo";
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
