/*
 * Calls a payment-wallet REST API: Login trades keys for a token, and the other methods pass that
 * token as a Bearer header. Cobrar creates an order, Status reads it back by id, and
 * CancelarOuEstornar sends DELETE on the same order path. Each call builds a new RestClient,
 * treats only HTTP 200 as success and keeps the raw response body in gr.Json. Exceptions are
 * turned into a prefixed message instead of being thrown.
 */
using Infra.Resource;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using ViewModels.Integration;

namespace Integration.CarteiraDigital
{
    public class ShipayService
    {
        private const string URL = "https://api.shipay.com.br/";

        public GenericResult<ShipayTokenViewModel> Login(string access_key, string client_id, string secret_key)
        {
            GenericResult<ShipayTokenViewModel> gr = new GenericResult<ShipayTokenViewModel>();

            try
            {
                var data = JsonConvert.SerializeObject(new
                {
                    access_key,
                    client_id,
                    secret_key
                });

                // This sets TLS 1.2 on ServicePointManager for the whole process, so it also
                // affects every later HTTPS call made by other code in the same process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient($"{URL}pdvauth");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", data, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    gr.Result = JsonConvert.DeserializeObject<ShipayTokenViewModel>(response.Content);
                    gr.Success = true;
                }
                else
                {
                    gr.Message = $"{response.StatusDescription} - {response.Content}";
                }

                // The body is kept on both success and failure, so a caller can inspect a rejected
                // login.
                gr.Json = response.Content;
            }
            catch (Exception ex)
            {
                gr.Message = $"Erro ao logar: {InnerException.Exception(ex, false)}";
            }

            return gr;
        }

        /// <summary>
        /// Builds the order with fixed buyer data and a single item carrying the whole amount, so
        /// the item total always equals the order total.
        /// </summary>
        public GenericResult<ShipayCriarPedidoRetornoViewModel> Cobrar(string token, string referencia, decimal valor, string wallet = "shipay-pagador")
        {
            GenericResult<ShipayCriarPedidoRetornoViewModel> gr = new GenericResult<ShipayCriarPedidoRetornoViewModel>();
            // The pre-created Result means a caller gets a non-null Result even when the request
            // fails or throws.
            gr.Result = new ShipayCriarPedidoRetornoViewModel();

            try
            {
                ShipayCriarPedidoViewModel pedidoModel = new ShipayCriarPedidoViewModel();
                pedidoModel.buyer = new buyer();
                pedidoModel.buyer.cpf = "000.000.000-00";
                pedidoModel.buyer.email = "email@gmail.com";
                pedidoModel.buyer.first_name = "Consumidor";
                pedidoModel.buyer.last_name = "Final";
                pedidoModel.buyer.phone = "(99) 99999-9999";

                pedidoModel.order_ref = referencia; 
                pedidoModel.total = valor; 
                pedidoModel.wallet = wallet;

                // Quantity 1 with unit_price equal to valor: for valor 25.90, the one item sums to
                // exactly 25.90.
                item item = new item();
                item.ean = "0123456789012";
                item.item_title = "Pedido";
                item.quantity = 1;
                item.sku = "0";
                item.unit_price = valor;

                pedidoModel.items.Add(item);

                var data = JsonConvert.SerializeObject(pedidoModel);

                var client = new RestClient($"{URL}order");
                var request = new RestRequest(Method.POST);
                request.AddHeader("authorization", $"Bearer {token}");
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", data, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // Only 200 counts as success; even another 2xx status goes down the error path.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    gr.Result = JsonConvert.DeserializeObject<ShipayCriarPedidoRetornoViewModel>(response.Content);
                    gr.Success = true;
                    // The raw reply is copied onto the result so the caller can store it alongside
                    // the parsed fields.
                    gr.Result.json = response.Content;
                }
                else
                {
                    // Prefers the API's own error message; a non-JSON body throws and an empty
                    // body yields null, whose .message throws too, and both fall back to status
                    // plus body.
                    try
                    {
                        ShipayErrorRetorno erro = JsonConvert.DeserializeObject<ShipayErrorRetorno>(response.Content);
                        gr.Message = erro.message;
                    }
                    catch
                    {
                        gr.Message = $"{response.StatusDescription} - {response.Content}";
                    }
                }

                gr.Json = response.Content;
            }
            catch (Exception ex)
            {
                gr.Message = $"Erro ao criar pedido: {InnerException.Exception(ex, false)}";
            }

            return gr;
        }

        public GenericResult<ShipayCriarPedidoViewModel> Status(string token, string id)
        {
            GenericResult<ShipayCriarPedidoViewModel> gr = new GenericResult<ShipayCriarPedidoViewModel>();
            gr.Result = new ShipayCriarPedidoViewModel();

            try
            {
                var client = new RestClient($"{URL}order/{id}");
                var request = new RestRequest(Method.GET);
                request.AddHeader("authorization", $"Bearer {token}");
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    gr.Result = JsonConvert.DeserializeObject<ShipayCriarPedidoViewModel>(response.Content);
                    gr.Success = true;
                }
                else
                {
                    gr.Message = $"{response.StatusDescription} - {response.Content}";
                }

                // Because Result was pre-created, the raw body is attached even when the status is
                // not 200.
                gr.Result.json = response.Content;
                gr.Json = response.Content;
            }
            catch (Exception ex)
            {
                gr.Message = $"Erro ao ler status do pedido: {InnerException.Exception(ex, false)}";
            }

            return gr;
        }

        /// <summary>
        /// HTTP 200 alone is not enough here: the returned order must report "cancelled" or
        /// "refunded", so a 200 with any other status is treated as a failure carrying status and
        /// body.
        /// </summary>
        public GenericResult<ShipayCriarPedidoViewModel> CancelarOuEstornar(string token, string id)
        {
            GenericResult<ShipayCriarPedidoViewModel> gr = new GenericResult<ShipayCriarPedidoViewModel>();
            gr.Result = new ShipayCriarPedidoViewModel();

            try
            {
                var client = new RestClient($"{URL}order/{id}");
                var request = new RestRequest(Method.DELETE);
                request.AddHeader("authorization", $"Bearer {token}");
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    gr.Result = JsonConvert.DeserializeObject<ShipayCriarPedidoViewModel>(response.Content);
                    if (gr.Result.status == "cancelled" || gr.Result.status == "refunded")
                    {
                        gr.Success = true;
                    }
                    else
                    {
                        gr.Message = $"{response.StatusDescription} - {response.Content}";
                    }
                }
                else
                {
                    gr.Message = $"{response.StatusDescription} - {response.Content}";
                }

                gr.Result.json = response.Content;
                gr.Json = response.Content;
            }
            catch (Exception ex)
            {
                gr.Message = $"Erro ao cancelar pedido: {InnerException.Exception(ex, false)}";
            }

            return gr;
        }
    }
}
