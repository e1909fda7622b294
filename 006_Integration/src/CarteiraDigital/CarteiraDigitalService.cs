/*
 * Creates and checks digital-wallet payment charges, choosing a provider from the fintech,
 * operacaoTipo and operadora bytes. Each provider's reply is flattened into one
 * CarteiraDigitalViewModel. Cobrar starts a charge and returns its identifier, QR image and link;
 * Status asks the provider about an identifier and reports whether the charge was paid or expired.
 * Credentials arrive encoded and go through Cryptography.Decodificar just before use; in the
 * fintech 1 branch they are first used to log in for an access token, which authorizes the
 * following call. Neither method throws: exceptions become Message, and Success stays false unless
 * a branch sets it.
 */
using Infra.Resource;
using Infra.Security;
using Integration.Message;
using ViewModels.Integration;

namespace Integration.CarteiraDigital
{
    public class CarteiraDigitalService
    {

        /// <summary>
        /// Routing: fintech 0 with operacaoTipo 0 picks by operadora, where 0 returns a fixed
        /// maintenance message and 1 uses FixpayService. fintech 1 uses ShipayService for any
        /// operacaoTipo, and any other fintech returns a not-found message. A fintech 0 call with
        /// operacaoTipo other than 0, or operadora above 1, returns with Success false and no
        /// Message. guid is sent to the provider as the charge reference.
        /// </summary>
        public GenericResult<CarteiraDigitalViewModel> Cobrar(string guid, decimal valor, byte fintech, byte operacaoTipo, byte operadora, string chaveCript, string clientIDCript, string clientSecretCript) {
            var resultado = new GenericResult<CarteiraDigitalViewModel>();
            // Result is created up front so callers can read its fields even after a failed
            // return.
            resultado.Result = new CarteiraDigitalViewModel();

            try {
                if (fintech == 0) {
                    if (operacaoTipo == 0) { //Pix
                        if (operadora == 0) { //Gerencianet
                            resultado.Message = "Gerencia net em manutenção";
                            return resultado;
                        }
                        else if (operadora == 1) { //Fixpay
                            var fixpay = new FixpayService();
                            var chave = Cryptography.Decodificar(chaveCript);
                            var res = fixpay.Cobrar(chave, guid, valor);
                            if (!res.Success) {
                                resultado.Message = res.Message;
                                return resultado;
                            }

                            // This must run after the charge call: the QR lookup is keyed by the
                            // txid that the charge reply returned.
                            var qrCode = fixpay.GetQrCode(chave, res.Result.data.txid);
                            if (!qrCode.Success) {
                                resultado.Message = qrCode.Message;
                                return resultado;
                            }
                            // JSONPagamento keeps the raw body of the charge reply beside the
                            // parsed fields.
                            resultado.Result.JSONPagamento = res.Result.json;
                            resultado.Result.Identificacao = res.Result.data.txid;
                            // QrCode gets the base64 image and Link gets the emv text from the QR
                            // reply.
                            resultado.Result.QrCode = qrCode.Result.data.imagem_base64;
                            resultado.Result.Link = qrCode.Result.data.emv;
                            resultado.Success = true;
                        }
                    }
                }
                else if (fintech == 1) { //Shipay
                    var shipay = new ShipayService();
                    var chave = Cryptography.Decodificar(chaveCript);
                    var clientId = Cryptography.Decodificar(clientIDCript);
                    var clientSecret = Cryptography.Decodificar(clientSecretCript);
                    // The login must succeed first: its access_token is the only credential passed
                    // to the charge call.
                    var token = shipay.Login(chave, clientId, clientSecret);
                    if (!token.Success) {
                        resultado.Message = token.Message;
                        return resultado;
                    }
                    // The wallet sent with the charge is derived from operacaoTipo, so this branch
                    // serves any operation type that GetWallet maps.
                    var wallet = ShipayViewModel.GetWallet(operacaoTipo);
                    var shipayCobranca = shipay.Cobrar(token.Result.access_token, guid, valor, wallet);
                    if (!shipayCobranca.Success) {
                        resultado.Message = "Erro ao gerar QrCode: " + shipayCobranca.Message;
                        return resultado;
                    }

                    resultado.Result.JSONPagamento = shipayCobranca.Result.json;
                    resultado.Result.Identificacao = shipayCobranca.Result.order_id;
                    resultado.Result.QrCode = shipayCobranca.Result.qr_code;
                    // Link prefers deep_link and falls back to qr_code_text when deep_link is null
                    // or empty.
                    resultado.Result.Link = string.IsNullOrEmpty(shipayCobranca.Result.deep_link)
                     ? shipayCobranca.Result.qr_code_text
                     : shipayCobranca.Result.deep_link;
                    resultado.Success = true;
                }
                else {
                    resultado.Message = "Não encontrado nenhuma fintech";
                    return resultado;
                }

            }
            catch (System.Exception ex) {
                // Exceptions end here, including those from Decodificar or from reading a null
                // nested field of a reply; Message gets the text and Success stays false.
                resultado.Message = InnerException.Exception(ex, true);
            }

            return resultado;
        }

        /// <summary>
        /// Uses the same routing codes as Cobrar and sends identificacao to the provider's status
        /// lookup as the charge id. A failed lookup leaves Success false, and in the operadora 1
        /// branch it also leaves Message empty.
        /// </summary>
        public GenericResult<CarteiraDigitalViewModel> Status(string guid, string identificacao, byte fintech, byte operacaoTipo, byte operadora, string chaveCript, string clientIDCript, string clientSecretCript) {
            var resultado = new GenericResult<CarteiraDigitalViewModel>();
            resultado.Result = new CarteiraDigitalViewModel();

            try {

                if (fintech == 0) {
                    if (operacaoTipo == 0) { //Pix
                        if (operadora == 0) { //Gerencianet
                            resultado.Message = "Gerencia net em manutenção";
                            return resultado;
                        }
                        else if (operadora == 1) { //Fixpay
                            var fixpay = new FixpayService();
                            var chave = Cryptography.Decodificar(chaveCript);
                            var res = fixpay.GetStatus(chave, identificacao);
                            if (res.Success) {
                                // Only "CONCLUIDA" counts as paid. "EXPIRADO" also sets Success,
                                // but with Expirado true, so callers must check Expirado to tell
                                // the two apart. Any other status leaves Success false with only
                                // Status filled.
                                if (res.Result.data.status == "CONCLUIDA") {
                                    // The authorization code is the endToEndId of the first pix
                                    // entry; an empty or missing list throws and is caught below.
                                    resultado.Result.CodigoAutorizacao = res.Result.data.pix[0].endToEndId;
                                    resultado.Result.JSONAutorizado = res.Result.json;
                                    resultado.Success = true;
                                }
                                else if (res.Result.data.status == "EXPIRADO") {
                                    resultado.Success = true;
                                    resultado.Result.Expirado = true;
                                }
                                // Status is copied for every successful lookup, whatever its
                                // value.
                                resultado.Result.Status = res.Result.data.status;
                            }
                        }
                    }
                }
                else if (fintech == 1) { //Shipay
                    var shipay = new ShipayService();
                    var chave = Cryptography.Decodificar(chaveCript);
                    var clientId = Cryptography.Decodificar(clientIDCript);
                    var clientSecret = Cryptography.Decodificar(clientSecretCript);
                    var token = shipay.Login(chave, clientId, clientSecret);
                    if (!token.Success) {
                        resultado.Message = token.Message;
                        return resultado;
                    }

                    var cobrancaAPI = shipay.Status(token.Result.access_token, identificacao);
                    if (cobrancaAPI.Success) {
                        // Only "approved" sets Success. Other states leave Success false with no
                        // Message, and Expirado is never set in this branch.
                        if (cobrancaAPI.Result.status == "approved") {
                            resultado.Result.CodigoAutorizacao = cobrancaAPI.Result.external_id;
                            resultado.Result.JSONAutorizado = cobrancaAPI.Result.json;
                            resultado.Success = true;
                        }
                    }
                    // The raw reply JSON is copied whether or not the lookup succeeded.
                    resultado.Json = cobrancaAPI.Json;
                }

            }
            catch (System.Exception ex) {
                resultado.Message = InnerException.Exception(ex, false);
            }

            return resultado;
        }

    }
}
