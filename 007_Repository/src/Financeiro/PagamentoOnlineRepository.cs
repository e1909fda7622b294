/*
 * Creates and tracks online charges made through a digital wallet service and keeps the situation
 * of each one. Salvar checks the chosen payment method and asks CarteiraDigitalService to create
 * the charge, using the record's new GUID as the reference. It then stores the payment data that
 * comes back. Status later queries the same service and moves a pending record to expired or paid.
 * AtualizaSituacao and Excluir change the situation directly, and the write methods report
 * failures through the returned result's Message instead of throwing.
 */
using Models;
using Models.Financeiro;
using System;
using System.Linq;
using Infra.Resource;
using System.Data.Entity;
using System.Collections.Generic;
using Models.Seguranca;
using Integration.CarteiraDigital;

namespace Repository.Financeiro
{
    public class PagamentoOnlineRepository : GenericRepository<PagamentoOnline>
    {
        public PagamentoOnlineRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns untracked payments of one company created from the start of inicio's day to the
        /// end of fim's day. For example, 10:30 on both dates widens to 00:00:00.000 and
        /// 23:59:59.997. A situacao of 100 matches every situation; any other value must match
        /// exactly.
        /// </summary>
        public List<PagamentoOnline> GetPeriodo(DateTime inicio, DateTime fim, byte situacao, int empresaId)
        {
            DateTime dataInicio = new DateTime(inicio.Year, inicio.Month, inicio.Day, 0, 0, 0, 0);
            DateTime datafim = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59, 997);

            return context.PagamentoOnline.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Inclusao != null && w.Inclusao.CompareTo(dataInicio) >= 0 && w.Inclusao.CompareTo(datafim) <= 0 && (situacao == 100 || w.Situacao == situacao)).ToList();
        }

        /// <summary>
        /// The records are untracked, so changing them does not mark them for saving through this
        /// context.
        /// </summary>
        public List<PagamentoOnline> GetPendente(int empresaId)
        {
            return context.PagamentoOnline.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.Situacao == (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.Pendente).ToList();
        }

        /// <summary>
        /// The charge is created with the provider first, and the record is inserted only after
        /// every check and the remote call succeed, so a failure leaves nothing stored. Success is
        /// set to true only at the end, and each early return fills Message.
        /// </summary>
        public GenericResult<PagamentoOnline> Salvar(PagamentoOnline model, Usuario usuario)
        {
            GenericResult<PagamentoOnline> resultado = new GenericResult<PagamentoOnline>();

            try
            {
                model.EmpresaID = usuario.EmpresaID;
                // The GUID is generated before validation because it is sent to the provider as
                // the charge reference, and it also links the stored record to that charge.
                model.GUID = Guid.NewGuid();
                model.Inclusao = DateTime.Now;
                model.Edicao = DateTime.Now;

                // The payment method must belong to the user's company; it is read untracked
                // because it is only consulted.
                FormaPagamento forma = context.FormaPagamento.AsNoTracking().FirstOrDefault(f => f.ID == model.FormaPagamentoID && f.EmpresaID == usuario.EmpresaID);
                if (forma == null)
                {
                    resultado.Message = "Forma de pagamento não encontrado";
                    return resultado;
                }

                // Only exactly zero is rejected; the sign of the value is not checked.
                if (model.Valor == 0)
                {
                    resultado.Message = "Valor não pode ser igual a zero";
                    return resultado;
                }

                // The method's type must be online payment, its model must be dynamic and a
                // fintech must be set. The checks run in that order, and each failure has its own
                // message.
                if (forma.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.PagamentoOnline)
                {
                    if (forma.Modelo == (byte)Enumerador.Financeiro.CarteiraDigitalModelo.Dinamico)
                    {
                        if(!forma.Fintech.HasValue)
                        {
                            resultado.Message = "Nenhuma Fintech configurada";
                            return resultado;
                        }

                        CarteiraDigitalService carteiraDigitalService = new CarteiraDigitalService();
                        // OperacaoTipo and Operadora are read with .Value, so a method missing
                        // either throws InvalidOperationException. The catch turns that exception
                        // into the result message.
                        GenericResult<CarteiraDigitalViewModel> retorno = carteiraDigitalService.Cobrar(model.GUID.ToString(), model.Valor, forma.Fintech.Value, forma.OperacaoTipo.Value, forma.Operadora.Value, forma.Chave, forma.ClientID, forma.ClientSecret);
                        if (retorno.Success)
                        {
                            // Identificacao is kept next to the payment JSON, QR code and link
                            // because Status sends it back to query this charge.
                            model.JSONPagamento = retorno.Result.JSONPagamento;
                            model.Identificacao = retorno.Result.Identificacao;
                            model.QrCode = retorno.Result.QrCode;
                            model.Link = retorno.Result.Link;
                        }
                        else
                        {
                            resultado.Message = retorno.Message;
                            return resultado;
                        }
                    }
                    else
                    {
                        resultado.Message = "Carteira digital não configurada para dinâmico";
                        return resultado;
                    }
                }
                else
                {
                    resultado.Message = "Nenhum pagamento online configurado para essa forma de pagamento";
                    return resultado;
                }

                context.PagamentoOnline.Add(model);
                context.SaveChangesBasic();

                resultado.Success = true;
                resultado.Result = model;
            }
            catch (Exception ex)
            {
                resultado.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Refreshes one payment of the user's company from the provider. The entity is loaded
        /// tracked, so the fields set below are written by SaveChangesBasic. A record that is no
        /// longer pending is returned as a success without contacting the provider.
        /// </summary>
        public GenericResult<PagamentoOnline> Status(long id, Usuario usuario)
        {
            GenericResult<PagamentoOnline> resultado = new GenericResult<PagamentoOnline>();

            try
            {
                PagamentoOnline model = context.PagamentoOnline.FirstOrDefault(f => f.ID == id && f.EmpresaID == usuario.EmpresaID);
                if (model == null)
                {
                    resultado.Message = "Forma de pagamento não encontrado";
                    return resultado;
                }
                if (model.Situacao != (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.Pendente)
                {
                    resultado.Result = model;
                    resultado.Success = true;
                    return resultado;
                }

                // The checks and credentials come from the record's FormaPagamento navigation
                // property, so they reflect the method's current configuration.
                if (model.FormaPagamento.Tipo == (byte)Enumerador.Financeiro.FormaPagamentoTipo.PagamentoOnline)
                {
                    if (model.FormaPagamento.Modelo == (byte)Enumerador.Financeiro.CarteiraDigitalModelo.Dinamico)
                    {
                        if (!model.FormaPagamento.Fintech.HasValue)
                        {
                            resultado.Message = "Nenhuma Fintech configurada";
                            return resultado;
                        }

                        CarteiraDigitalService carteiraDigitalService = new CarteiraDigitalService();
                        GenericResult<CarteiraDigitalViewModel> retorno = carteiraDigitalService.Status(model.GUID.ToString(), model.Identificacao, model.FormaPagamento.Fintech.Value, model.FormaPagamento.OperacaoTipo.Value, model.FormaPagamento.Operadora.Value, model.FormaPagamento.Chave, model.FormaPagamento.ClientID, model.FormaPagamento.ClientSecret);
                        if (retorno.Success)
                        {
                            // A successful reply either marks the payment Expirado or is treated
                            // as paid. In the paid case the authorization JSON and code are stored
                            // and the situation becomes PagoNaoIntegrado.
                            if (retorno.Result.Expirado)
                            {
                                model.Situacao = (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.Expirado;
                            }
                            else
                            {
                                model.JSONAutorizado = retorno.Result.JSONAutorizado;
                                model.CodigoAutorizacao = retorno.Result.CodigoAutorizacao;
                                model.Situacao = (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.PagoNaoIntegrado;
                            }
                        }
                        else
                        {
                            // A failed provider call returns its message and saves nothing, so the
                            // record stays pending.
                            resultado.Message = retorno.Message;
                            return resultado;
                        }
                    }
                    else
                    {
                        resultado.Message = "Carteira digital não configurada para dinâmico";
                        return resultado;
                    }
                }
                else
                {
                    resultado.Message = "Nenhum pagamento online configurado para essa forma de pagamento";
                    return resultado;
                }

                context.SaveChangesBasic();

                resultado.Result = model;
                resultado.Success = true;
            }
            catch (Exception ex)
            {
                resultado.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Sets any situation byte on a payment of the user's company without checking the current
        /// situation or whether the value is a known one.
        /// </summary>
        public GenericSimpleResult AtualizaSituacao(long id, byte situacao, Usuario usuario)
        {
            GenericSimpleResult resultado = new GenericSimpleResult();

            try
            {
                PagamentoOnline pagamento = context.PagamentoOnline.FirstOrDefault(f => f.ID == id && f.EmpresaID == usuario.EmpresaID);
                if (pagamento == null)
                {
                    resultado.Message = "Pagamento não encontrado";
                    return resultado;
                }

                pagamento.Situacao = situacao;
                context.SaveChangesBasic();
                resultado.Success = true;
            }
            catch (Exception ex)
            {
                resultado.Message = Infra.Resource.InnerException.Exception(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Soft delete: the record is kept and its situation becomes Excluido. Paid payments,
        /// integrated or not, and expired payments are refused with separate messages; any other
        /// situation passes, including one already excluded.
        /// </summary>
        public GenericSimpleResult Excluir(long id, Usuario usuario)
        {
            GenericSimpleResult resultado = new GenericSimpleResult();

            try
            {
                PagamentoOnline pagamento = context.PagamentoOnline.FirstOrDefault(f => f.ID == id && f.EmpresaID == usuario.EmpresaID);
                if (pagamento == null)
                {
                    resultado.Message = "Pagamento não encontrado";
                    return resultado;
                }

                if (pagamento.Situacao == (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.PagoIntegrado)
                {
                    resultado.Message = "Pagamento já se encontra pago e integrado";
                    return resultado;
                }
                if (pagamento.Situacao == (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.PagoNaoIntegrado)
                {
                    resultado.Message = "Pagamento já se encontra pago";
                    return resultado;
                }
                if (pagamento.Situacao == (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.Expirado)
                {
                    resultado.Message = "Pagamento já se encontra expirado";
                    return resultado;
                }

                pagamento.Situacao = (byte)Enumerador.Financeiro.PagamentoOnlineSituacao.Excluido;
                context.SaveChangesBasic();
                resultado.Success = true;
            }
            catch (Exception ex)
            {
                resultado.Message = Infra.Resource.InnerException.Exception(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Shapes payments for serialization. The Select is deferred, so Movimento and
        /// FormaPagamento are read only when the caller enumerates the result, and a null Movimento
        /// throws NullReferenceException at that point.
        /// </summary>
        public object GetJson(List<PagamentoOnline> dados)
        {
            return dados.Select(i => new
            {
                GUID = i.GUID,
                CodigoAutorizacao = i.CodigoAutorizacao,
                JSONAutorizado = i.JSONAutorizado,
                JSONPagamento = i.JSONPagamento,
                Link = i.Link,
                QrCode = i.QrCode,
                Situacao = i.Situacao,
                Valor = i.Valor,
                Movimento = i.Movimento.GUID.ToString(),
                FormaPagamento = i.FormaPagamento.GUID.ToString()
            });
        }
    }
}
