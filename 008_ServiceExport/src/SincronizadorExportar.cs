/*
 * Sends local records to a remote synchronization API. For each entity type, a builder method
 * flattens the model and its child collections into an anonymous object. A matching sender posts
 * that object as JSON to a controller under the server base path and parses the reply into
 * ObjetoRetornoViewModel or GenericResult. The base path is decoded once in the constructor, and
 * every request carries the same bearer token, so these two fields are the only state the calls
 * share. Every sender catches its own exceptions and returns them as a message. VendaEstornar
 * always resends the full sale before reversing it. The order reversal, the sale cancel and the
 * document cancel resend the full record only when it has no server ID yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Configuracao;
using Models.dbo;
using Infra.Resource;

namespace ServiceExport
{
    /// <summary>
    /// Holds only the server path and token, so one instance can send any mix of entity types. Each
    /// method builds its own HTTP client, and no method depends on a call made earlier on the same
    /// instance, except for the pushes that the reversal and cancel methods make themselves.
    /// </summary>
    public class SincronizadorExportar
    {
        /// <summary>
        /// Encoded form of the server address as given to the constructor; in this class it is read
        /// only to derive caminhoServidor.
        /// </summary>
        private string enderecoHash;
        /// <summary>
        /// Sent as a bearer Authorization header on every request; it is set once and never changed
        /// by this class.
        /// </summary>
        private string token;
        /// <summary>
        /// Base address that every sender prefixes to a controller path such as
        /// /api/SincronizaCaixa before the client appends the action name.
        /// </summary>
        private string caminhoServidor;

        /// <summary>
        /// Takes the encoded address and the token; both stay fixed for the lifetime of the
        /// instance.
        /// </summary>
        public SincronizadorExportar(string enderecoHash, string token)
        {
            this.enderecoHash = enderecoHash;
            this.token = token;
            // Decoding runs once here and outside any try block, so anything Decodificar throws
            // reaches whoever constructs the object. Sender failures, by contrast, come back as
            // messages.
            this.caminhoServidor = Infra.Security.Cryptography.Decodificar(this.enderecoHash);
        }

        #region Pessoa
        /// <summary>
        /// Flattens a person into the payload for the participant endpoint. Empty contact or
        /// address lists go out as null rather than as empty arrays, and every nested GUID is sent
        /// in string form. An address with an empty or null street is sent with the fixed text SEM
        /// LOGRADOURO. The Any checks run here, while the Select projections are lazy and run when
        /// the client serializes the request.
        /// </summary>
        public object ParticipanteObjeto(Pessoa pessoa, string usuarioID)
        {
            var nome = pessoa.Nome;
            // A null or empty name is replaced by a fixed placeholder, so the server always
            // receives some name. A name made only of spaces is not caught by IsNullOrEmpty and is
            // sent as it is.
            if (string.IsNullOrEmpty(nome))
            {
                nome = "Participante criado sem nome";
            }
            // The property names of this anonymous object become the JSON keys the server reads,
            // so renaming one changes the wire format. This holds for every builder in the class.
            return new
            {
                operadorGUID = usuarioID,
                guid = pessoa.GUID.ToString(),
                edicao = pessoa.EdicaoFormatado,
                ativo = pessoa.Ativo,
                cliente = pessoa.Cliente,
                nome = nome,
                tipo = pessoa.Tipo,
                cnpj = pessoa.CNPJ,
                cpf = pessoa.CPF,
                rg = pessoa.RG,
                ie = pessoa.IE,
                contatos = pessoa.PessoaContato.Any() ? pessoa.PessoaContato.Select(x => new
                {
                    guid = x.GUID.ToString(),
                    tipo = x.Tipo,
                    descricao = x.Descricao,
                    observacao = x.Observacao
                }) : null,
                enderecos = pessoa.PessoaEndereco.Any() ? pessoa.PessoaEndereco.Select(x => new
                {
                    guid = x.GUID.ToString(),
                    cep = x.CEP,
                    logradouro = string.IsNullOrEmpty(x.Logradouro) ? "SEM LOGRADOURO" : x.Logradouro,
                    numero = x.Numero,
                    bairro = x.Bairro,
                    complemento = x.Complemento,
                    pontoReferencia = x.PontoReferencia,
                    municipioID = x.MunicipioID,
                    tipo = x.Tipo
                }) : null
            };
        }

        /// <summary>
        /// Posts the person to the Salvar action of the participant controller and returns the
        /// server reply without reshaping it. The body is fetched as a string and parsed with
        /// Newtonsoft, so the server must answer with JSON that maps onto ObjetoRetornoViewModel.
        /// </summary>
        public ObjetoRetornoViewModel Participante(Pessoa pessoa, string usuarioID)
        {
            try
            {
                // A new client is created for each call, with the controller path as its base.
                // Post then combines that base with the action name, giving caminhoServidor plus
                // /api/SincronizaParticipante/Salvar.
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaParticipante");
                // The payload is built inside try, so a missing reference while building it is
                // reported as a message like any network failure.
                var valores = ParticipanteObjeto(pessoa, usuarioID);
                // The scheme is written in lower case as bearer followed by a space and the token;
                // every sender in this class uses the same form.
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                // Newtonsoft returns null for an empty body, and in that case this method returns
                // null instead of a result object.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Salvar", valores));
            }
            catch (Exception ex)
            {
                // Exceptions from building the payload, from the HTTP call and from parsing all
                // end here. Only mensagem is set, from InnerException.Exception, so callers learn
                // about failures by reading the result, not by catching.
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Caixa
        /// <summary>
        /// Builds the cash register payload. Dates go out as dd/MM/yyyy text and times as hours and
        /// minutes, so the server receives strings rather than JSON dates. FrenteCaixa and
        /// ContaFinanceira are read without null checks and must be loaded. The destination
        /// account, person, responsible and establishment fall back to an empty string when
        /// missing. Each CaixaValor row carries its payment form GUID and the opening, closing,
        /// informed and difference amounts.
        /// </summary>
        public object CaixaObjeto(Models.Movimentacao.Caixa caixa)
        {
            // Id carries SincronizacaoID, the same value the Caixa sender checks when choosing
            // between opening and closing. Conclusao and ConclusaoHora become null when unset,
            // while the optional GUID references become empty strings.
            return new
            {
                guid = caixa.GUID,
                Id = caixa.SincronizacaoID,
                tipo = caixa.SincronizacaoTipo,
                observacao = caixa.Observacao,
                inicio = caixa.Inicio.ToString("dd/MM/yyyy"),
                inicioHora = caixa.InicioHora.ToString("hh\\:mm"),
                conclusao = caixa.Conclusao != null ? caixa.Conclusao.Value.ToString("dd/MM/yyyy") : null,
                conclusaoHora = caixa.ConclusaoHora != null ? caixa.ConclusaoHora.Value.ToString("hh\\:mm") : null,
                frenteCaixaGUID = caixa.FrenteCaixa.GUID,
                contaFinanceiraGUID = caixa.ContaFinanceira.GUID,
                contaFinanceiraDestinoGUID = caixa.ContaFinanceiroDestino == null ? "" : caixa.ContaFinanceiroDestino.GUID.ToString(),
                pessoaGuid = caixa.Pessoa == null ? "" : caixa.Pessoa.GUID.ToString(),
                responsavelGuid = caixa.Responsavel == null ? "" : caixa.Responsavel.GUID.ToString(),
                estabelecimentoGuid = caixa.Estabelecimento == null ? "" : caixa.Estabelecimento.GUID.ToString(),
                caixaValores = caixa.CaixaValor.Select(x => new
                {
                    formaPagamentoGuid = x.FormaPagamento.GUID,
                    valorConclusao = x.ValorConclusao,
                    valorInicio = x.ValorInicio,
                    valorDiferenca = x.ValorDiferenca,
                    valorInformado = x.ValorInformado
                })
            };
        }

        /// <summary>
        /// Sends a register as an open or a close, then normalizes the reply into a new result
        /// whose id holds the number taken from the server message. Unlike most senders it does not
        /// return the parsed reply itself. On success id is filled and mensagem is left unset. On
        /// refusal only the server message is copied.
        /// </summary>
        public ObjetoRetornoViewModel Caixa(Models.Movimentacao.Caixa caixa)
        {
            // Created before the try block, so the success path, the refusal path and the catch
            // all fill this one object, which is returned once at the end.
            ObjetoRetornoViewModel result = new ObjetoRetornoViewModel();
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaCaixa");
                // The payload is built before the action is chosen, so AbrirCaixa and FecharCaixa
                // receive exactly the same fields.
                var objeto = CaixaObjeto(caixa);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));

                // "AbrirCaixa" is the default action. "FecharCaixa" is chosen only when three
                // things hold: the register has a Conclusao date, SincronizacaoStatus is Sincronizado, and
                // the server already assigned a non-zero SincronizacaoID. A concluded register
                // without an ID is therefore still sent as an open.
                var metodo = "AbrirCaixa";
                if (caixa.Conclusao != null && caixa.SincronizacaoStatus == Enumerador.SincronizacaoStatus.Sincronizado) //quando o caixa é concluido e esta sendo sincronizado, usar o metodo FecharCaixa se ja tiver ID.
                {
                    if (caixa.SincronizacaoID != null && caixa.SincronizacaoID != 0)
                    {
                        metodo = "FecharCaixa";
                    }
                }
                // If the body comes back empty, the parsed reply is null, reading retorno on the
                // next line throws, and the catch turns that into a message.
                ObjetoRetornoViewModel retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>(metodo, objeto));
                // The id is read from a reply only when the server reports success; a refused
                // reply never reaches the parsing below.
                if (retorno.retorno)
                {
                    result.retorno = true;
                    // A literal OK message is mapped to id 1 instead of being parsed as a number.
                    if (retorno.mensagem == "OK")
                    {
                        result.id = 1;
                    }
                    else
                    {
                        // Any other message is parsed as a long; for example, a message of 5087
                        // gives id 5087. Text that is not a number makes Convert throw, and the
                        // catch below stores that exception as mensagem.
                        result.id = Convert.ToInt64(retorno.mensagem);
                    }
                }
                else
                {
                    // On refusal only the server message is copied, and id keeps the default value
                    // of a new result.
                    result.mensagem = retorno.mensagem;
                }
            }
            catch (Exception exception)
            {
                // Network, HTTP or parse errors, and a null reply, leave the result holding this
                // message.
                result.mensagem = InnerException.Exception(exception);
            }
            // The same result object is returned on success, refusal and exception, so callers
            // always receive a non-null value here.
            return result;
        }
        #endregion

        #region Caixa Sangria e Suprimento
        /// <summary>
        /// Builds the Sangria payload for a transfer tied to a register. It carries the destination
        /// account, the amount, the creating user and the caixaID given by the caller, plus the
        /// register GUID under the key sangriaGuid. ContaFinanceiraDestino and Caixa are read
        /// without null checks and must be loaded. The date keeps hours and minutes in 24-hour
        /// form, and origemExterna is always the byte 1.
        /// </summary>
        public object CaixaSangriaObjeto(Models.Financeiro.TransferenciaConta transferenciaConta, long caixaID)
        {
            return new
            {
                guid = transferenciaConta.GUID,
                contaFinanceiraDestinoGUID = transferenciaConta.ContaFinanceiraDestino.GUID,
                valor = transferenciaConta.Valor,
                UsuarioCriarID = transferenciaConta.UsuarioCriarID,
                caixaId = caixaID,
                sangriaGuid = transferenciaConta.Caixa.GUID.ToString(),
                sincronizacaoTipo = transferenciaConta.SincronizacaoTipo,
                data = transferenciaConta.Data.ToString("dd/MM/yyyy HH:mm"),
                origemExterna = (byte)1,
                Motivo = transferenciaConta.Observacao
            };
        }

        /// <summary>
        /// Posts the Sangria payload to the register controller and returns the reply as is.
        /// caixaID is taken from the caller and is not looked up or checked here.
        /// </summary>
        public ObjetoRetornoViewModel CaixaSangria(Models.Financeiro.TransferenciaConta transferenciaConta, long caixaID)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaCaixa");
                var objeto = CaixaSangriaObjeto(transferenciaConta, caixaID);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Sangria", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }

        /// <summary>
        /// Mirrors CaixaSangriaObjeto, but sends the origin account instead of the destination and
        /// names the register GUID suprimentoGuid. The remaining fields, the date format and the
        /// fixed origemExterna of 1 are the same, so a change to one of these two payloads may need
        /// the same change in the other.
        /// </summary>
        public object CaixaSuprimentoObjeto(Models.Financeiro.TransferenciaConta transferenciaConta, long caixaID)
        {
            return new
            {
                guid = transferenciaConta.GUID,
                contaFinanceiraOrigemGUID = transferenciaConta.ContaFinanceiraOrigem.GUID,
                valor = transferenciaConta.Valor,
                UsuarioCriarID = transferenciaConta.UsuarioCriarID,
                caixaId = caixaID,
                suprimentoGuid = transferenciaConta.Caixa.GUID.ToString(),
                data = transferenciaConta.Data.ToString("dd/MM/yyyy HH:mm"),
                sincronizacaoTipo = transferenciaConta.SincronizacaoTipo,
                origemExterna = (byte)1,
                Motivo = transferenciaConta.Observacao
            };
        }

        /// <summary>
        /// Same flow as CaixaSangria, but posts to the Suprimento action of the same register
        /// controller.
        /// </summary>
        public ObjetoRetornoViewModel CaixaSuprimento(Models.Financeiro.TransferenciaConta transferenciaConta, long caixaID)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaCaixa");
                var objeto = CaixaSuprimentoObjeto(transferenciaConta, caixaID);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Suprimento", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Lancamento
        /// <summary>
        /// Builds the Lancamento payload for an account entry made through a register. Pessoa and
        /// PlanoConta must be loaded, while a missing CentroResultado becomes an empty string.
        /// formaPagamentoGuid comes from the first ContaPagamento row, or is empty when there is
        /// none. The nested list keeps only rows whose Situacao equals Pago. For example, three
        /// payments with one paid send one row. The list is null only when the account has no
        /// payments at all, and empty when it has payments but none paid.
        /// </summary>
        public object CaixaLancamentoRecebimentoContaObjeto(Models.Financeiro.Conta conta, string caixaGuid, string usuarioId)
        {
            return new
            {
                guid = conta.GUID,
                pessoaGuid = conta.Pessoa.GUID,
                planoContaGuid = conta.PlanoConta.GUID,
                centroResultadoGuid = conta.CentroResultado == null ? "" : conta.CentroResultado.GUID.ToString(),
                formaPagamentoGuid = conta.ContaPagamento.Any() ? conta.ContaPagamento.FirstOrDefault().FormaPagamento.GUID.ToString() : "",
                valor = conta.Valor,
                total = conta.Total,
                totalConta = conta.TotalConta,
                usuarioGuid = usuarioId,
                caixaGuid,
                emissao = conta.Emissao.ToString("dd/MM/yyyy HH:mm"),
                vencimento = conta.Vencimento.ToString("dd/MM/yyyy HH:mm"),
                tipo = conta.Tipo,
                situacao = conta.Situacao,
                historico = conta.Historico,
                parcela = conta.Parcela,
                parcelas = conta.Parcelas,
                documento = conta.Documento,
                contaPagamentoExternoSincronizadorFichaPend = conta.ContaPagamento.Any() ? conta.ContaPagamento.Where(x => x.Situacao == (byte)Enumerador.Financeiro.ContaPagamentoSituacao.Pago).Select(s => new
                {
                    guid = s.GUID,
                    FormaPagamentoGUID = s.FormaPagamento.GUID.ToString(),
                    Valor = s.Valor,
                    Desconto = s.Desconto,
                    Acrescimo = s.Acrescimo,
                    Total = s.Total,
                    Data = s.Data.ToShortDateString(),
                    Situacao = s.Situacao
                }) : null
            };
        }

        /// <summary>
        /// Posts the account entry to the Lancamento action of the register controller. caixaGuid
        /// and usuarioId are placed in the payload unchanged, and each payment Data uses
        /// ToShortDateString, which follows the current culture.
        /// </summary>
        public ObjetoRetornoViewModel CaixaLancamentoRecebimentoConta(Models.Financeiro.Conta conta, string caixaGuid, string usuarioId)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaCaixa");
                var objeto = CaixaLancamentoRecebimentoContaObjeto(conta, caixaGuid, usuarioId);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Lancamento", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Orcamento
        /// <summary>
        /// Builds the quote payload with its items and payment lines. Optional references become
        /// empty strings when missing: person, establishment, price, seller, item unit and sector,
        /// grid row and column, payment form and condition. Each item's Item is read directly and
        /// must be loaded. Each item carries its grid quantities under propriedades and its lots
        /// under lotes, where a missing expiry date becomes an empty string. Validade is sent as
        /// dd/MM/yyyy.
        /// </summary>
        public object OrcamentoObjeto(Models.Movimentacao.Orcamento orcamento, string usuarioGuid)
        {
            return new
            {
                guid = orcamento.GUID,
                codigo = orcamento.Codigo,
                sincronizacaoID = orcamento.SincronizacaoID,
                sincronizacaoTipo = orcamento.SincronizacaoTipo,
                usuarioGuid = usuarioGuid,
                validade = orcamento.Validade.ToString("dd/MM/yyyy"),
                pessoaGuid = orcamento.Pessoa == null ? "" : orcamento.Pessoa.GUID.ToString(),
                pessoaNome = orcamento.Pessoa == null ? "" : orcamento.Pessoa.Nome,
                estabelecimentoGuid = orcamento.Estabelecimento == null ? "" : orcamento.Estabelecimento.GUID.ToString(),
                precoGuid = orcamento.Preco == null ? "" : orcamento.Preco.GUID.ToString(),
                vendedorGuid = orcamento.Vendedor == null ? "" : orcamento.Vendedor.GUID.ToString(),
                subtotal = orcamento.SubTotal,
                desconto = orcamento.Desconto,
                acrescimo = orcamento.Acrescimo,
                total = orcamento.Total,
                itens = orcamento.OrcamentoItem.Select(x => new
                {
                    codigo = x.Codigo,
                    sequencial = x.Sequencial,
                    itemGuid = x.Item.GUID.ToString(),
                    medidaGuid = x.Medida == null ? "" : x.Medida.GUID.ToString(),
                    setorGuid = x.Setor == null ? "" : x.Setor.GUID.ToString(),
                    x.Acrescimo,
                    x.Desconto,
                    x.Situacao,
                    x.Qde,
                    x.Fator,
                    x.FatorMedida,
                    x.Valor,
                    x.ValorTotal,
                    x.SubTotal,
                    propriedades = x.OrcamentoItemGrade.Select(y => new
                    {
                        linha = y.Linha == null ? "" : y.Linha.GUID.ToString(),
                        coluna = y.Coluna == null ? "" : y.Coluna.GUID.ToString(),
                        y.Qtde,
                    }),
                    lotes = x.OrcamentoItemLote.Select(y => new
                    {
                        y.Lote,
                        y.Qtde,
                        y.Fabricacao,
                        y.Serie,
                        DataVencimento = y.DataVencimento.HasValue ? y.DataVencimento.Value.ToShortDateString() : ""
                    }),
                }),
                pagamentos = orcamento.OrcamentoFormaPagamento.Select(x => new
                {
                    formaPagamentoGuid = x.FormaPagamento == null ? "" : x.FormaPagamento.GUID.ToString(),
                    condicaoPagamentoGuid = x.CondicaoPagamento == null ? "" : x.CondicaoPagamento.GUID.ToString(),
                    x.Valor
                })
            };
        }

        /// <summary>
        /// Posts the quote to SalvarOrcamento on the quote controller and returns the server reply
        /// without reshaping it.
        /// </summary>
        public ObjetoRetornoViewModel Orcamento(Models.Movimentacao.Orcamento orcamento, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaOrcamento");
                var objeto = OrcamentoObjeto(orcamento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("SalvarOrcamento", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Pedido
        /// <summary>
        /// Builds the order payload, nesting for each item its complements, its exclusion records
        /// (sent under the key transferencias) and its comandas. Several references are read
        /// without null checks and must be loaded: Atendimento, each item's Item and Medida, each
        /// complement's Item and Medida, and each comanda's Vendedor. Only establishment,
        /// Fechamento, Comissao and DataPedido fall back to empty strings. Item inclusion is a
        /// short date, exclusions keep minutes and comandas keep seconds.
        /// </summary>
        public object PedidoObjeto(Models.Aeb.Pedido pedido, string usuarioGuid)
        {
            return new
            {
                guid = pedido.GUID,
                motivo = pedido.Motivo,
                pedidoObservacao = pedido.PedidoObservacaoDescricao,
                pedidoObservacaoId = pedido.PedidoObservacaoID,
                Situacao = pedido.Situacao,
                subTotal = pedido.SubTotal,
                desconto = pedido.Desconto,
                acrescimo = pedido.Acrescimo,
                total = pedido.Total,
                tipo = pedido.Tipo,
                qtdeCriancas = pedido.QdeCriancas,
                qtdeHomens = pedido.QdeHomens,
                qtdeMulheres = pedido.QdeMulheres,
                qtdePessoas = pedido.QdePessoas,
                abertura = pedido.Abertura.ToString("dd/MM/yyyy HH:mm"),
                fechamento = pedido.Fechamento == null ? "" : pedido.Fechamento.Value.ToString("dd/MM/yyyy HH:mm"),
                atendimentoGuid = pedido.Atendimento.GUID.ToString(),
                usuarioGuid,
                estabelecimentoGuid = pedido.Estabelecimento == null ? "" : pedido.Estabelecimento.GUID.ToString(),
                itens = pedido.PedidoItem.Select(x => new
                {
                    guid = x.GUID,
                    inclusao = x.Inclusao.ToShortDateString(),
                    itemGuid = x.Item.GUID.ToString(),
                    medidaGuid = x.Medida.GUID.ToString(),
                    x.Sequencial,
                    x.Qde,
                    x.QdeSolicitada,
                    x.Valor,
                    x.ValorTotal,
                    x.MedidaSigla,
                    x.PedidoObservacaoDescricao,
                    x.TempoEstimado,
                    x.TempoExecutado,
                    x.Status,
                    complementos = x.PedidoItemComplemento.Select(s => new
                    {
                        guid = s.GUID,
                        itemGuid = s.Item.GUID.ToString(),
                        s.Qde,
                        s.Total,
                        s.Observacao,
                        s.MedidaSigla,
                        medidaGuid = s.Medida.GUID.ToString()
                    }),
                    transferencias = x.PedidoItemExclusao.Select(y => new
                    {
                        guid = y.GUID,
                        inclusao = y.Inclusao.ToString("dd/MM/yyyy HH:mm"),
                        y.Motivo,
                        y.Qde,
                        y.UsuarioID
                    }),
                    comandas = x.Comanda.Select(y => new
                    {
                        vendedorGuid = y.Vendedor.GUID.ToString(),
                        comissaoGuid = y.Comissao == null ? "" : y.Comissao.GUID.ToString(),
                        y.Comissionado,
                        y.ComissaoPercentual,
                        y.ComissaoValor,
                        y.UsuarioID,
                        y.Sequencia,
                        inclusao = y.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                        dataPedido = y.DataPedido.HasValue ? y.DataPedido.Value.ToString("dd/MM/yyyy HH:mm:ss") : "",
                    })
                }),
            };
        }

        /// <summary>
        /// Posts the order to SalvarPedido. PedidoEstornar also calls this to push an order that
        /// has no server ID before reversing it, and reads the retorno it returns.
        /// </summary>
        public ObjetoRetornoViewModel Pedido(Models.Aeb.Pedido pedido, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaPedido");
                var objeto = PedidoObjeto(pedido, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("SalvarPedido", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }

        /// <summary>
        /// Carries only the order GUID and the user GUID, so the order has to be known to the
        /// server. This is why PedidoEstornar may push the full order first.
        /// </summary>
        public object PedidoEstornarObjeto(Models.Aeb.Pedido pedido, string usuarioGuid)
        {
            return new
            {
                guid = pedido.GUID,
                usuarioGuid = usuarioGuid
            };
        }

        /// <summary>
        /// Reverses an order in up to two requests. When SincronizacaoID is null or 0, the full
        /// order is first sent through Pedido. If that reply is not successful, the method returns
        /// that same reply with its message overwritten by a fixed text. Otherwise, or when the
        /// order already had an ID, it posts EstornarPedido and returns that reply.
        /// </summary>
        public ObjetoRetornoViewModel PedidoEstornar(Models.Aeb.Pedido pedido, string usuarioGuid)
        {
            try
            {
                // Zero is treated the same as null; both trigger the full push before the
                // reversal.
                if (pedido.SincronizacaoID == null || pedido.SincronizacaoID == 0)
                {
                    ObjetoRetornoViewModel pedidoRetorno = Pedido(pedido, usuarioGuid);
                    if (!pedidoRetorno.retorno)
                    {
                        pedidoRetorno.mensagem = "Erro ao tentar sincronizar um pedido na hora do estorno da venda.";
                        return pedidoRetorno;
                    }
                }

                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaPedido");
                var objeto = PedidoEstornarObjeto(pedido, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("EstornarPedido", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region PedidoItemTransferencia
        /// <summary>
        /// Builds and posts, in one method with no separate builder, a move of quantity from an
        /// order item to another order. PedidoOrigemDestino and PedidoItem must be loaded; their
        /// GUIDs identify the target order and the item being moved. Inclusao is sent with hours
        /// and minutes.
        /// </summary>
        public ObjetoRetornoViewModel PedidoTransferencia(Models.Aeb.PedidoItemTransferencia pedidoItemTransferencia)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaPedido");
                var objeto = new
                {
                    guid = pedidoItemTransferencia.GUID,
                    qde = pedidoItemTransferencia.Qde,
                    inclusao = pedidoItemTransferencia.Inclusao.ToString("dd/MM/yyyy HH:mm"),
                    pedidoDestinoGuid = pedidoItemTransferencia.PedidoOrigemDestino.GUID,
                    usuarioId = pedidoItemTransferencia.UsuarioID,
                    tipo = pedidoItemTransferencia.Tipo,
                    pedidoItemGuid = pedidoItemTransferencia.PedidoItem.GUID.ToString(),
                };
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Transferencia", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region VendasEntregadorHistorico
        /// <summary>
        /// Builds the full sale payload: items with grids, lots and complements, plus commissions,
        /// payments and linked quotes. It also writes to the entity it receives. It sets
        /// SincronizacaoNaoValidarExclusaoFormaPagamento from the flag and sets SincronizacaoTipo
        /// to Insert, then reads both back into the payload. Callers therefore see both changes on
        /// their object after the call, even if the send later fails.
        /// </summary>
        public object VendaEncerradasObjeto(Models.Movimentacao.Movimento movimento, string usuarioGuid, bool naoFecharMovimentoSincronizador = false)
        {
            // Starts empty, so when naoFecharMovimentoSincronizador is true the payload carries an
            // empty pagamentos list.
            List<Models.Movimentacao.MovimentoFormaPagamento> listaMovimentoFormaPagamento = new List<Models.Movimentacao.MovimentoFormaPagamento>();
            // With the flag true, as VendaCancelar passes it, the entity is marked to skip
            // payment-removal validation and no payments are sent. With the default false, the
            // mark is cleared and every MovimentoFormaPagamento is copied into the list.
            movimento.SincronizacaoNaoValidarExclusaoFormaPagamento = true;
            if (!naoFecharMovimentoSincronizador)
            {
                movimento.SincronizacaoNaoValidarExclusaoFormaPagamento = false;
                listaMovimentoFormaPagamento = movimento.MovimentoFormaPagamento.ToList();
            }

            // numeroPedido stays empty unless all three hold: the sale's modality is Compras,
            // MarketPlaceTipo has a value, and at least one MarketPlacePedido exists.
            var numeroPedido = "";
            if (movimento.Modalidade == (byte)Enumerador.Movimentacao.VendaModalidade.Compras)
            {
                if (movimento.MarketPlaceTipo.HasValue)
                {
                    if (movimento.MarketPlacePedido.Any())
                    {
                        var pedido = movimento.MarketPlacePedido.FirstOrDefault();
                        // Only the first marketplace order is examined. For the Loja type the
                        // sale's own Codigo is sent, otherwise the order's ReferenciaPequeno; for
                        // example, a Compras sale with code A12 whose first order is of type Loja
                        // sends numeroPedido A12.
                        if (pedido.MarketPlaceTipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.Loja)
                        {
                            numeroPedido = movimento.Codigo;
                        }
                        else
                        {
                            numeroPedido = pedido.ReferenciaPequeno;
                        }
                    }
                }
            }
            // Set before the object is built, so the sincronizacaoTipo key below carries Insert
            // whatever value the entity held before.
            movimento.SincronizacaoTipo = (byte)SincronizacaoTipoEnum.Insert;
            // Timestamps go out with seconds as dd/MM/yyyy HH:mm:ss, and missing forecast or
            // delivery dates become empty strings. Each item's Item, each complement's
            // ItemComplemento and each complement entry's Item are read without null checks.
            // naoEncerrarSincronizador repeats the flag to the server, and the nested lists are
            // lazy until serialization.
            return new
            {
                guid = movimento.GUID,
                codigo = movimento.Codigo,
                numeroPedido,
                codigoExternoIdentificacao = movimento.CodigoExternoIdentificacao,
                modalidade = movimento.Modalidade,
                sincronizacaoTipo = movimento.SincronizacaoTipo,
                atendimentoTipo = movimento.AtendimentoTipo,
                marketPlaceTipo = movimento.MarketPlaceTipo,
                naoValidarExlusaoFormaPagamento = movimento.SincronizacaoNaoValidarExclusaoFormaPagamento,
                origemExterna = (byte)1,
                usuarioGuid = usuarioGuid,
                inclusao = movimento.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                emissao = movimento.Emissao.ToString("dd/MM/yyyy HH:mm:ss"),
                pessoaGuid = movimento.Pessoa == null ? "" : movimento.Pessoa.GUID.ToString(),
                pessoaNome = movimento.Pessoa == null ? "" : movimento.Pessoa.Nome,
                estabelecimentoGuid = movimento.Estabelecimento == null ? "" : movimento.Estabelecimento.GUID.ToString(),
                operacaoGuid = movimento.Operacao == null ? "" : movimento.Operacao.GUID.ToString(),
                precoGuid = movimento.Preco == null ? "" : movimento.Preco.GUID.ToString(),
                vendedorGuid = movimento.Vendedor == null ? "" : movimento.Vendedor.GUID.ToString(),
                entregadorGuid = movimento.Entregador == null ? "" : movimento.Entregador.GUID.ToString(),
                caixaGuid = movimento.Caixa == null ? "" : movimento.Caixa.GUID.ToString(),
                pedidoGuid = movimento.Pedido == null ? "" : movimento.Pedido.GUID.ToString(),
                subTotal = movimento.SubTotal,
                desconto = movimento.Desconto,
                acrescimo = movimento.Acrescimo,
                frete = movimento.Frete,
                total = movimento.Total,
                observacao = movimento.Observacao,
                status = movimento.Status,
                freteTipo = movimento.FreteTipo,
                previsaoEntrega = movimento.PrevisaoEntrega.HasValue ? movimento.PrevisaoEntrega.Value.ToString("dd/MM/yyyy HH:mm:ss") : "",
                entrega = movimento.Entrega.HasValue ? movimento.Entrega.Value.ToString("dd/MM/yyyy HH:mm:ss") : "",
                naoEncerrarSincronizador = naoFecharMovimentoSincronizador,
                motivoDesconto = movimento.Motivo,
                movimentoMotivoGuid = movimento.MovimentoMotivo == null ? "" : movimento.MovimentoMotivo.GUID.ToString(),
                movimentoMotivoUsuarioID = movimento.MotivoUsuarioID,
                beneficioLoja = movimento.BeneficioLoja,
                beneficioMarketPlace = movimento.BeneficioMarketPlace,
                beneficioTarget = movimento.BeneficioTarget,
                beneficioValor = movimento.BeneficioValor,
                qdePessoas = movimento.QdePessoas,
                qdeCriancas = movimento.QdeCriancas,
                qdeHomens = movimento.QdeHomens,
                qdeMulheres = movimento.QdeMulheres,
                cpfCNPJ = movimento.CPFCNPJ,
                celular = movimento.Celular,
                naoGeraFinanceiro = movimento.NaoGeraFinanceiro,
                marketPlaceGuid = movimento.MarketPlace == null ? "" : movimento.MarketPlace.GUID.ToString(),
                itens = movimento.MovimentoItem.Select(x => new
                {
                    guid = x.GUID,
                    itemGuid = x.Item.GUID,
                    medidaGuid = x.Medida == null ? "" : x.Medida.GUID.ToString(),
                    setorGuid = x.Setor == null ? "" : x.Setor.GUID.ToString(),
                    orcamentoGuid = x.Orcamento == null ? "" : x.Orcamento.GUID.ToString(),
                    codigo = x.Codigo,
                    situacao = x.Situacao,
                    sequencial = x.Sequencial,
                    fator = x.Fator,
                    fatorMedida = x.FatorMedida,
                    valor = x.Valor,
                    qde = x.Qde,
                    valorBruto = x.ValorBruto,
                    acrescimo = x.Acrescimo,
                    desconto = x.Desconto,
                    frete = x.Frete,
                    valorTotal = x.ValorTotal,
                    vendedorGuid = x.Vendedor == null ? "" : x.Vendedor.GUID.ToString(),
                    dispositivoGuid = (x.Dispositivo == null ? "" : x.Dispositivo.GUID.ToString()),
                    propriedades = x.MovimentoItemGrade.Select(y => new
                    {
                        guid = y.GUID,
                        sGUIDPropriedadeLinha = y.Linha == null ? "" : y.Linha.GUID.ToString(),
                        sGUIDPropriedadeColuna = y.Coluna == null ? "" : y.Coluna.GUID.ToString(),
                        qtde = y.Qtde,
                    }),
                    lotes = x.MovimentoItemLote.Select(y => new
                    {
                        guid = y.GUID,
                        lote = y.Lote,
                        Qtde = y.Qtde,
                        fabricacao = y.Fabricacao,
                        serie = y.Serie,
                        dataVencimento = y.DataVencimento == null ? "" : y.DataVencimento.Value.ToShortDateString(),
                    }),
                    complementos = x.MovimentoItemComplemento.Select(s => new
                    {
                        guid = s.GUID,
                        sGUIDMovimentoItemComplemento = s.ItemComplemento.GUID.ToString(),
                        total = s.Total,
                        observacao = s.Observacao,
                        itens = s.MovimentoItemComplementoItem.Select(si => new
                        {
                            guid = si.GUID,
                            sGUIDItem = si.Item.GUID.ToString(),
                            sGUIDMedida = si.Medida == null ? "" : si.Medida.GUID.ToString(),
                            sGUIDSetor = si.Setor == null ? "" : si.Setor.GUID.ToString(),
                            qtde = si.Qtde,
                            total = si.Total,
                            observacao = si.Observacao,
                        }),
                    })
                }),
                comissoes = movimento.MovimentoComissao.Select(x => new
                {
                    guid = x.GUID,
                    data = x.Data.ToShortDateString(),
                    valor = x.Valor,
                    percentual = x.Percentual,
                    pessoaNome = x.PessoaNome,
                    pessoaGuid = x.Pessoa == null ? "" : x.Pessoa.GUID.ToString(),
                    departamentoGuid = (x.Departamento == null ? "" : x.Departamento.GUID.ToString())
                }),
                pagamentos = listaMovimentoFormaPagamento.Select(x => new
                {
                    inclusao = x.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                    guid = x.GUID,
                    formaPagamentoGuid = x.FormaPagamento == null ? "" : x.FormaPagamento.GUID.ToString(),
                    condicaoPagamentoGuid = x.CondicaoPagamento == null ? "" : x.CondicaoPagamento.GUID.ToString(),
                    valor = x.Valor,
                    qtdeParcelas = x.QtdeParcelas,
                    pago = x.Pago,
                    PagoOnLine = x.PagoOnLine,
                    numero = x.Numero,
                    nome = x.Nome,
                    dataValidade = x.DataValidade,
                    cNPJCPF = x.CNPJCPF,
                    NSU = x.NSU,
                    codigoAutorizacao = x.CodigoAutorizacao,
                    bancoID = x.BancoID,
                    bancoAgencia = x.BancoAgencia,
                    bancoAgenciaDV = x.BancoAgenciaDV,
                    bancoConta = x.BancoConta,
                    bancoContaDV = x.BancoContaDV,
                    caixaGUIDAdiantamento = x.CaixaAdiantamentoGUID,
                    parcelas = x.MovimentoFormaPagamentoParcela.Select(s => new
                    {
                        guid = s.GUID,
                        sequencial = s.Sequencia,
                        valor = s.Valor,
                        vencimento = s.Vencimento.ToShortDateString(),
                    }),
                }),
                orcamentos = movimento.MovimentoOrcamento.Select(x => new
                {
                    guid = x.GUID.ToString(),
                    orcamentoGuid = x.Orcamento == null ? "" : x.Orcamento.GUID.ToString()
                })
            };
        }

        /// <summary>
        /// Posts the sale built by VendaEncerradasObjeto to SalvarVenda and returns the reply as
        /// is. On failure it stores the message and also keeps the exception object in ex, which no
        /// other sender in this class does. VendaEstornar and VendaCancelar both call this method
        /// to push the sale before their own request.
        /// </summary>
        public ObjetoRetornoViewModel VendaEncerradas(Models.Movimentacao.Movimento movimento, string usuarioGuid, bool naoFecharMovimentoSincronizador = false)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaMovimento");
                // The builder runs inside try, and its lazy lists are serialized inside Post, so a
                // missing required reference such as an item's Item comes back as a message rather
                // than an exception.
                var objeto = VendaEncerradasObjeto(movimento, usuarioGuid, naoFecharMovimentoSincronizador);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("SalvarVenda", objeto));
            }
            catch (System.Net.Sockets.SocketException e)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(e), ex = e };
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex), ex = ex };
            }
        }
        #endregion

        #region VendaEstornar
        /// <summary>
        /// Carries what the reversal needs: the sale GUID and server ID, the user, the reason text
        /// under motivoEstorno, and the reason record with the user who gave it. It also sends the
        /// cancellation time with seconds, or an empty string when Cancelamento is unset.
        /// </summary>
        public object VendasEstornarObjeto(Models.Movimentacao.Movimento movimento, string usuarioGuid)
        {
            return new
            {
                guid = movimento.GUID,
                sincronizacaoID = movimento.SincronizacaoID,
                usuarioGuid = usuarioGuid,
                origemExterna = (byte)1,
                motivoEstorno = movimento.Motivo,
                movimentoMotivoGuid = movimento.MovimentoMotivo == null ? "" : movimento.MovimentoMotivo.GUID.ToString(),
                movimentoMotivoUsuarioID = movimento.MotivoUsuarioID,
                cancelamento = movimento.Cancelamento.HasValue ? movimento.Cancelamento.Value.ToString("dd/MM/yyyy HH:mm:ss") : "",
            };
        }

        /// <summary>
        /// Always resends the closed sale through VendaEncerradas with the default flag, so
        /// payments are included, before posting EstornarVenda. This happens whether or not the
        /// sale already has a server ID. A failed resend stops the reversal and returns a message
        /// with the sale code and the server detail, for example Movimento: 123 Detalhes: followed
        /// by that detail.
        /// </summary>
        public ObjetoRetornoViewModel VendaEstornar(Models.Movimentacao.Movimento movimento, string usuarioGuid)
        {
            try
            {
                var vendaEncerradaRetorno = VendaEncerradas(movimento, usuarioGuid);
                if (!vendaEncerradaRetorno.retorno)
                {
                    return new ObjetoRetornoViewModel { mensagem = string.Format("Erro ao tentar sincronizar uma venda encerrada na hora do estorno da venda. Movimento: {0} Detalhes:{1}", movimento.Codigo, vendaEncerradaRetorno.mensagem), retorno = false };
                }

                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaMovimento");
                var objeto = VendasEstornarObjeto(movimento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("EstornarVenda", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region VendaCancelar
        /// <summary>
        /// Has the same keys and values as VendasEstornarObjeto, including motivoEstorno for the
        /// reason; only the action it is posted to differs.
        /// </summary>
        public object VendasCancelarObjeto(Models.Movimentacao.Movimento movimento, string usuarioGuid)
        {
            return new
            {
                guid = movimento.GUID,
                sincronizacaoID = movimento.SincronizacaoID,
                usuarioGuid = usuarioGuid,
                origemExterna = (byte)1,
                motivoEstorno = movimento.Motivo,
                movimentoMotivoGuid = movimento.MovimentoMotivo == null ? "" : movimento.MovimentoMotivo.GUID.ToString(),
                movimentoMotivoUsuarioID = movimento.MotivoUsuarioID,
                cancelamento = movimento.Cancelamento.HasValue ? movimento.Cancelamento.Value.ToString("dd/MM/yyyy HH:mm:ss") : "",
            };
        }

        /// <summary>
        /// Cancels a sale. When the sale has no server ID (null or 0), it is first sent through
        /// VendaEncerradas with naoFecharMovimentoSincronizador true, so it goes without payments.
        /// A failed push throws, and this method's own catch turns that into mensagem, giving the
        /// caller the same result shape as any other failure. CancelarVenda is posted next.
        /// </summary>
        public ObjetoRetornoViewModel VendaCancelar(Models.Movimentacao.Movimento movimento, string usuarioGuid)
        {
            try
            {
                if (movimento.SincronizacaoID == null || movimento.SincronizacaoID == 0)
                {
                    var vendaAbertoRetorno = VendaEncerradas(movimento, usuarioGuid,true);
                    if (!vendaAbertoRetorno.retorno)
                    {
                        // Throwing jumps straight to the catch below, which passes this exception,
                        // with the sale code and server message in its text, to
                        // InnerException.Exception.
                        throw new Exception("Erro ao tentar sincronizar uma venda aberta na hora do cancelamento da venda. Movimento: " + movimento.Codigo + ", Erro: " + vendaAbertoRetorno.mensagem);
                    }
                }
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaMovimento");
                var objeto = VendasCancelarObjeto(movimento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("CancelarVenda", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region VendaSituacao
        /// <summary>
        /// Builds a status change for a sale: the status, when it happened, who made it, and the
        /// GUIDs of the sale and of its delivery person (empty when none). Movimento must be loaded
        /// on the status record.
        /// </summary>
        public object VendasSituacaoObjeto(Models.Movimentacao.MovimentoSituacao movimentoSituacao)
        {
            return new
            {
                guid = movimentoSituacao.GUID,
                data = movimentoSituacao.Data.ToString("dd/MM/yyyy HH:mm:ss"),
                usuarioID = movimentoSituacao.UsuarioID,
                situacao = movimentoSituacao.Situacao,
                entregadorGuid = movimentoSituacao.Movimento.Entregador == null ? "" : movimentoSituacao.Movimento.Entregador.GUID.ToString(),
                movimentoGuid = movimentoSituacao.Movimento.GUID.ToString(),
            };
        }

        /// <summary>
        /// Posts the status change to AtualizaSituacao on the sale controller and returns the reply
        /// as is.
        /// </summary>
        public ObjetoRetornoViewModel VendaSituacao(Models.Movimentacao.MovimentoSituacao movimentoSituacao)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaMovimento");
                var objeto = VendasSituacaoObjeto(movimentoSituacao);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("AtualizaSituacao", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region VendaFormaPagamento
        /// <summary>
        /// Builds a single payment line of a sale, with its installments, to be posted to
        /// AtualizaPagamento on its own rather than inside a full sale. Most keys come from
        /// property names through member shorthand, so renaming a model property renames the JSON
        /// key. Movimento must be loaded. Installment due dates use the culture-dependent short
        /// date, and inclusion keeps seconds.
        /// </summary>
        public object VendaFormaPagamentoObjeto(Models.Movimentacao.MovimentoFormaPagamento x, string usuarioGuid)
        {
            return new
            {
                guid = x.GUID,
                formaPagamentoGuid = x.FormaPagamento == null ? "" : x.FormaPagamento.GUID.ToString(),
                condicaoPagamentoGuid = x.CondicaoPagamento == null ? "" : x.CondicaoPagamento.GUID.ToString(),
                x.Valor,
                x.QtdeParcelas,
                x.Pago,
                x.PagoOnLine,
                x.Numero,
                x.Nome,
                x.DataValidade,
                x.CNPJCPF,
                x.NSU,
                x.CodigoAutorizacao,
                x.BancoID,
                x.BancoAgencia,
                x.BancoAgenciaDV,
                x.BancoConta,
                x.BancoContaDV,
                x.CaixaAdiantamentoGUID,
                parcelas = x.MovimentoFormaPagamentoParcela.Select(p => new
                {
                    guid = p.GUID,
                    sequencia = p.Sequencia,
                    valor = p.Valor,
                    vencimento = p.Vencimento.ToShortDateString()
                }),
                movimentoGuid = x.Movimento.GUID.ToString(),
                inclusao = x.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                usuarioGuid = usuarioGuid,
            };
        }

        /// <summary>
        /// Posts the payment line to AtualizaPagamento; the movimentoGuid in the payload ties it to
        /// its sale on the server.
        /// </summary>
        public ObjetoRetornoViewModel VendaFormaPagamento(Models.Movimentacao.MovimentoFormaPagamento movimentoFormaPagamento, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaMovimento");
                var objeto = VendaFormaPagamentoObjeto(movimentoFormaPagamento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("AtualizaPagamento", objeto));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Documento
        /// <summary>
        /// Builds the fiscal document payload: header and tax totals, transport data, and items
        /// with their per-item taxes, payments, transporters, linked sales, complementary texts and
        /// volumes with seals. Optional references become empty strings when missing, but each
        /// item's Item is read directly. Emission and entry/exit times keep seconds, while
        /// Cancelamento is a short date. The movimentos list keeps only links whose sale has a
        /// CaixaID. For example, a document linked to two sales, one without a register, sends one
        /// entry.
        /// </summary>
        public object DocumentoObjeto(Models.Fiscal.Documento documento, string usuarioGuid)
        {
            return new
            {
                guid = documento.GUID,
                sincronizacaoID = documento.SincronizacaoID,
                ambiente = documento.Ambiente,
                usuarioGuid = usuarioGuid,
                cpfCNPJ = documento.CPFCNPJ,
                sincronizacaoTipo = documento.SincronizacaoTipo,

                emissao = documento.Emissao.ToString("dd/MM/yyyy HH:mm:ss"),
                entradaSaida = documento.EntradaSaida.ToString("dd/MM/yyyy HH:mm:ss"),
                modelo = documento.Modelo,
                natureza = documento.Natureza,
                situacao = documento.Situacao,
                chave = documento.Chave,
                chaveCancelamento = documento.ChaveCancelamento,
                nf = documento.NF,
                serie = documento.Serie,
                pessoaGuid = (documento.Pessoa == null ? "" : documento.Pessoa.GUID.ToString()),
                pessoaNome = (documento.Pessoa == null ? "" : documento.Pessoa.Nome),
                estabelecimentoGuid = (documento.Estabelecimento == null ? "" : documento.Estabelecimento.GUID.ToString()),
                operacaoGuid = (documento.Operacao == null ? "" : documento.Operacao.GUID.ToString()),
                precoGuid = (documento.Preco == null ? "" : documento.Preco.GUID.ToString()),
                vendedorGuid = (documento.Vendedor == null ? "" : documento.Vendedor.GUID.ToString()),
                formaEmissao = documento.FormaEmissao,
                finalidadeEmissao = documento.FinalidadeEmissao,
                tipoImpressao = documento.TipoImpressao,
                consumidorFinal = documento.ConsumidorFinal,
                destinoOperacao = documento.DestinoOperacao,
                tipoAtendimento = documento.TipoAtendimento,
                naturezaOperacaoGuid = (documento.NaturezaOperacao == null ? "" : documento.NaturezaOperacao.GUID.ToString()),
                naturezaOperacaoDescricao = documento.NaturezaOperacaoDescricao,
                icmsBase = documento.ICMSBase,
                icmsValor = documento.ICMSValor,
                icmsSTBase = documento.ICMSSTBase,
                icmsSTValor = documento.ICMSSTValor,
                icmsPartilhaRemetente = documento.ICMSPartilhaRemetente,
                icmsPartilhaDestinatario = documento.ICMSPartilhaDestinatario,
                icmsDesonerado = documento.ICMSDesonerado,
                icmsFCPUFDestino = documento.ICMSFCPUFDestino,
                totalItens = documento.TotalItens,
                ipiValor = documento.IPIValor,
                pisValor = documento.PISValor,
                cofinsValor = documento.COFINSValor,
                totalFrete = documento.TotalFrete,
                totalSeguro = documento.TotalSeguro,
                totalDesconto = documento.TotalDesconto,
                totalOutrasDespesas = documento.TotalOutrasDespesas,
                totalNota = documento.TotalNota,
                totalTributos = documento.TotalTributos,
                impostoImportacao = documento.ImpostoImportacao,
                transportadorFretePorConta = documento.TransportadorFretePorConta,
                transportadorTipo = documento.TransportadorTipo,
                transportadorInformacoes = documento.TransportadorInformacoes,
                transportadorIdentificacaoBalsa = documento.TransportadorIdentificacaoBalsa,
                transportadorIdentificacaoVagao = documento.TransportadorIdentificacaoVagao,
                informacaoAdicionalInteresseFiscoGuid = (documento.InformacaoAdicionalInteresseFisco == null ? "" : documento.InformacaoAdicionalInteresseFisco.GUID.ToString()),
                informacaoAdicionalInteresseFiscoDescricao = documento.InformacaoAdicionalInteresseFiscoDescricao,
                informacaoAdicionalInteresseContribuinteGuid = (documento.InformacaoAdicionalInteresseContribuinte == null ? "" : documento.InformacaoAdicionalInteresseContribuinte.GUID.ToString()),
                informacaoAdicionalInteresseContribuinteDescricao = documento.InformacaoAdicionalInteresseContribuinteDescricao,
                indFormaPagamento = documento.IndFormaPagamento,
                transportadorGuid = (documento.Transportador == null ? "" : documento.Transportador.GUID.ToString()),
                valorICMSUFDestinatario = documento.ValorICMSUFDestinatario,
                valorICMSFCPUFDestino = documento.ValorICMSFCPUFDestino,
                valorICMSUFRemetente = documento.ValorICMSUFRemetente,
                protocolo = documento.Protocolo,
                recibo = documento.Recibo,
                cancelamento = documento.Cancelamento == null ? "" : documento.Cancelamento.Value.ToShortDateString(),
                cancelamentoJustificativa = documento.CancelamentoJustificativa,
                transportadorPlaca = documento.TransportadorPlaca,
                transportadorVeiculo = documento.TransportadorVeiculo,
                transportadorMunicipioID = documento.TransportadorMunicipioID,
                transportadorRNTC = documento.TransportadorRNTC,
                DescontoCondicional = documento.DescontoCondicional,
                ISSValor = documento.ISSValor,
                INSSValor = documento.INSSValor,
                CSLLValor = documento.CSLLValor,
                IRValor = documento.IRValor,
                tipoEmissao = documento.TipoEmissao,
                Troco = documento.Troco,
                impostoNacionalFederal = documento.ImpostoNacionalFederal,
                impostoImportadosFederal = documento.ImpostoImportadosFederal,
                impostoEstadual = documento.ImpostoEstadual,
                impostoMunicipal = documento.ImpostoMunicipal,
                impostoTotalImpostos = documento.ImpostoTotalImpostos,
                itens = documento.DocumentoItem.Select(x => new
                {
                    itemGuid = x.Item.GUID.ToString(),
                    medidaGuid = (x.Medida == null ? "" : x.Medida.GUID.ToString()),
                    sequencia = x.ItemSequencia,
                    nome = x.ItemNome,
                    preco = x.Preco,
                    quantidade = x.Quantidade,
                    fator = x.Fator,
                    subTotal = x.SubTotal,
                    descontoPercentual = x.DescontoPercentual,
                    descontoValor = x.DescontoValor,
                    outrasDespesasPercentual = x.OutrasDespesasPercentual,
                    outrasDespesasValor = x.OutrasDespesasValor,
                    frete = x.Frete,
                    seguro = x.Seguro,
                    precoTotal = x.PrecoTotal,
                    tributoAutomatico = x.TributoAutomatico,
                    medidaNome = x.MedidaNome,
                    compoeValorTotal = x.CompoeValorTotal,
                    pedidoCompra = x.PedidoCompra,
                    pedidoCompraItem = x.PedidoCompraItem,
                    cfopID = x.CFOPID,
                    cfopCodigo = (x.CFOP == null ? "" : x.CFOP.Codigo),
                    percFCPUFDestino = x.PercFCPUFDestino,
                    baseCalculoUFDestinatario = x.BaseCalculoUFDestinatario,
                    aliquotaIntUFDestinatario = x.AliquotaIntUFDestinatario,
                    aliquotaInterestadual = x.AliquotaInterestadual,
                    percProvisorio = x.PercProvisorio,
                    valorICMSUFDestinatario = x.ValorICMSUFDestinatario,
                    valorICMSUFRemetente = x.ValorICMSUFRemetente,
                    valorICMSFCPUFDestino = x.ValorICMSFCPUFDestino,
                    ncmID = x.NCMID,
                    ncmCodigo = (x.NCM == null ? "" : x.NCM.Codigo),
                    iiBaseCalculo = x.IIBaseCalculo,
                    iiDespesaAduaneira = x.IIDespesaAduaneira,
                    iiIOF = x.IIIOF,
                    iiValor = x.IIValor,
                    impostoNacionalFederal = x.ImpostoNacionalFederal,
                    impostoImportadosFederal = x.ImpostoImportadosFederal,
                    impostoEstadual = x.ImpostoEstadual,
                    impostoMunicipal = x.ImpostoMunicipal,
                    impostoTotal = x.ImpostoTotal,
                    tributos = x.DocumentoItemTributo.Select(y => new
                    {
                        formulaTributoGuid = (y.FormulaTributo == null ? "" : y.FormulaTributo.GUID.ToString()),
                        tributoGuid = (y.Tributo == null ? "" : y.Tributo.GUID.ToString()),
                        itemGuid = (y.Item == null ? "" : y.Item.GUID.ToString()),
                        tributoTipo = y.TributoTipo,
                        modalidade = y.Modalidade,
                        cst = y.CST,
                        aliquota = y.Aliquota,
                        reducaoBase = y.ReducaoBase,
                        stModalidade = y.STModalidade,
                        STSomarIPIBase = y.STSomarIPIBase,
                        stMVA = y.STMVA,
                        stReducaoBase = y.STReducaoBase,
                        stAliquota = y.STAliquota,
                        stBaseCalculo = y.STBaseCalculo,
                        tipo = y.Tipo,
                        baseCalculo = y.BaseCalculo,
                        valor = y.Valor,
                        valorST = y.ValorST,
                        classeEnquadamento = y.ClasseEnquadamento,
                        codigoEnquadramento = y.CodigoEnquadramento,
                        qdeUnidPadrao = y.QdeUnidPadrao,
                        valorUnidade = y.ValorUnidade,
                        aliquotaReais = y.AliquotaReais,
                        qdeVendida = y.QdeVendida,
                        origem = y.Origem
                    }),

                }),
                pagamentos = documento.DocumentoFormaPagamento.Select(x => new
                {
                    formaPagamentoGuid = (x.FormaPagamento == null ? "" : x.FormaPagamento.GUID.ToString()),
                    formaPagamentoTipo = x.FormaPagamentoTipo,
                    formaPagamentoOperacao = x.FormaPagamentoOperacao,
                    qtdeParcelas = x.QtdeParcelas,
                    valor = x.Valor
                }),
                transportadores = documento.DocumentoTransportador.Select(x => new
                {
                    municipioID = x.MunicipioID,
                    placa = x.Placa,
                    veiculo = x.Veiculo,
                    rntc = x.RNTC
                }),
                movimentos = documento.DocumentoMovimento.Where(w => w.Movimento.CaixaID != null).Select(x => new
                {
                    movimentoGuid = (x.Movimento == null ? "" : x.Movimento.GUID.ToString()),
                    qtdeItems = x.QtdeItems,
                    valorTotal = x.ValorTotal
                }),
                informacoesComplementares = documento.DocumentoInformacaoComplementar.Select(x => new
                {
                    movimentoGuid = (x.Movimento == null ? "" : x.Movimento.GUID.ToString()),
                    informacaoComplementarGuid = (x.InformacaoComplementar == null ? "" : x.InformacaoComplementar.GUID.ToString()),
                    texto = x.Texto
                }),
                volumes = documento.DocumentoVolume.Select(x => new
                {
                    especie = x.Especie,
                    marca = x.Marca,
                    numeracao = x.Numeracao,
                    pesoBruto = x.PesoBruto,
                    quantidade = x.Quantidade,
                    lacres = x.DocumentoVolumeLacre.Select(y => new
                    {
                        numero = y.Numero,
                    })
                })
            };
        }

        /// <summary>
        /// Posts the document to SalvarDFe and returns a new result holding only retorno and
        /// mensagem copied from the reply, so any other field the server filled is dropped.
        /// DocumentoCancelado reads the retorno of this result to decide whether to continue.
        /// </summary>
        public ObjetoRetornoViewModel Documento(Models.Fiscal.Documento documento, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaDocumento");
                var objeto = DocumentoObjeto(documento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                // If the body is empty, the parsed reply is null and reading retorno on the next
                // line throws; the catch turns that into a message.
                ObjetoRetornoViewModel retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("SalvarDFe", objeto));
                if (retorno.retorno)
                {
                    return new ObjetoRetornoViewModel(){ retorno = true, mensagem = retorno.mensagem };
                }
                else
                {
                    return new ObjetoRetornoViewModel() { retorno = false, mensagem = retorno.mensagem };
                }
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region DocumentoCancelado
        /// <summary>
        /// Carries only the identifiers and the cancellation data: GUID, server ID, user,
        /// justification and cancellation key.
        /// </summary>
        public object DocumentoCanceladoObjeto(Models.Fiscal.Documento documento, string usuarioGuid)
        {
            return new
            {
                guid = documento.GUID,
                sincronizacaoID = documento.SincronizacaoID,
                usuarioGuid = usuarioGuid,
                cancelamentoJustificativa = documento.CancelamentoJustificativa,
                chaveCancelamento = documento.ChaveCancelamento
            };
        }

        /// <summary>
        /// Cancels a fiscal document. If it has no server ID (null or 0), the full document is
        /// first sent through Documento, and a failed push returns a fixed message without the
        /// server's detail. A successful CancelarDFe yields a result whose mensagem is the local
        /// document ID as text, so ID 314 gives 314. A refused cancel returns the server reply
        /// unchanged.
        /// </summary>
        public ObjetoRetornoViewModel DocumentoCancelado(Models.Fiscal.Documento documento, string usuarioGuid)
        {
            try
            {
                // Value is read only after the null test; the short-circuiting || keeps that read
                // from throwing.
                if (documento.SincronizacaoID == null || documento.SincronizacaoID.Value == 0)
                {
                    if (!Documento(documento, usuarioGuid).retorno)
                    {
                        return new ObjetoRetornoViewModel() { retorno = false, mensagem = "Erro ao tentar sincronizar documento fiscal antes do cancelamento"};
                    }
                }
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaDocumento");
                var objeto = DocumentoCanceladoObjeto(documento, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                ObjetoRetornoViewModel retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("CancelarDFe", objeto));
                if (retorno.retorno)
                {
                    // The local ID, not anything from the server reply, is placed in mensagem on
                    // success.
                    return new ObjetoRetornoViewModel() { retorno = true, mensagem = documento.ID.ToString()};
                }
                else
                {
                    return retorno;
                }
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Romaneio

        /// <summary>
        /// Builds the delivery route payload with the sales it lists. dataEntrega and dataPrevista
        /// carry the same text: DataEntrega as dd/MM/yyyy, a space, then DataEntregaHora as hours
        /// and minutes. KMSaida and KMChegada are sent as kmInicial and kmFinal. Each RomaneioItem
        /// must have its Movimento loaded.
        /// </summary>
        public object RomaneioObjeto(Models.Movimentacao.Romaneio romaneio, string usuarioGuid)
        {
            return new
            {
                guid = romaneio.GUID,
                codigo = romaneio.Codigo,
                sincronizacaoID = romaneio.SincronizacaoID,
                sincronizacaoTipo = romaneio.SincronizacaoTipo,
                usuarioGuid = usuarioGuid,
                dataEntrega = romaneio.DataEntrega.ToString("dd/MM/yyyy") + " " + romaneio.DataEntregaHora.ToString("hh\\:mm"),
                dataPrevista = romaneio.DataEntrega.ToString("dd/MM/yyyy") + " " + romaneio.DataEntregaHora.ToString("hh\\:mm"),
                pessoaGuid = (romaneio.Pessoa == null ? "" : romaneio.Pessoa.GUID.ToString()),
                estabelecimentoGuid = (romaneio.Estabelecimento == null ? "" : romaneio.Estabelecimento.GUID.ToString()),
                observacao = romaneio.Observacao,
                situacao = romaneio.Situacao,
                kmInicial = romaneio.KMSaida,
                kmFinal = romaneio.KMChegada,
                movimentos = romaneio.RomaneioItem.Select(x => new
                {
                    movimentoGuid = x.Movimento.GUID,
                    endereco = x.Endereco,
                    observacao = x.Observacao,
                    pesoTotal = x.PesoTotal,
                    status = x.Status,
                }),
            };
        }

        /// <summary>
        /// Posts the route to Salvar on the route controller and, like Documento, returns a new
        /// result with only retorno and mensagem from the reply.
        /// </summary>
        public ObjetoRetornoViewModel Romaneio(Models.Movimentacao.Romaneio romaneio, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaRomaneio");
                var objeto = RomaneioObjeto(romaneio, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                ObjetoRetornoViewModel retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Salvar", objeto));
                if (retorno.retorno)
                {
                    return new ObjetoRetornoViewModel() { retorno = true, mensagem = retorno.mensagem };
                }
                else
                {
                    return new ObjetoRetornoViewModel() { retorno = false, mensagem = retorno.mensagem };
                }
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }

        #endregion

        #region Empresa
        /// <summary>
        /// Asks the company controller to change a numbering with a GET to AtualizaNumeracao,
        /// putting guid and novoNumero in the query string as given. For example, guid g1 and
        /// number 120 give AtualizaNumeracao?guid=g1&amp;novoNumero=120. The reply body is parsed
        /// the same way as the POST replies.
        /// </summary>
        public ObjetoRetornoViewModel EstabelecimentoConfiguracao(string guid, string novoNumero, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaEmpresa");
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Get<string>(string.Format("AtualizaNumeracao?guid={0}&novoNumero={1}", guid, novoNumero)));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Frente de caixa
        /// <summary>
        /// Same call as EstablecimentoConfiguracao, with the same query string, but sent to the
        /// register front controller instead of the company controller.
        /// </summary>
        public ObjetoRetornoViewModel FrenteCaixaConfiguracao(string guid, string novoNumero, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaFrenteCaixa");
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Get<string>(string.Format("AtualizaNumeracao?guid={0}&novoNumero={1}", guid, novoNumero)));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Dispositivo
        /// <summary>
        /// Posts whatever object the caller passes, with no builder in this class, so the caller
        /// alone decides the payload shape for the device Salvar action.
        /// </summary>
        public ObjetoRetornoViewModel Dispositivo(object dispositivo)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaDispositivo");
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Salvar", dispositivo));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }

        /// <summary>
        /// Posts the DispositivoStatusSincronizador model as it is to AtualizaStatus on the device
        /// controller and returns the reply as is.
        /// </summary>
        public ObjetoRetornoViewModel DispositivoAtualizar(DispositivoStatusSincronizador model)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaDispositivo");
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("AtualizaStatus", model));
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region TEF
        /// <summary>
        /// Turns a batch of TEF records into a sequence of payloads, so one request carries all of
        /// them; the projection runs lazily during serialization. Caixa must be loaded on every
        /// record. A missing payment link or receipt, post-dated or original network date becomes
        /// an empty string. codigoControle falls back to 0 when null or empty, and cancelado is
        /// false when Cancelado is null.
        /// </summary>
        public object TEFObjeto(List<Models.Movimentacao.MovimentoFormaPagamentoTEF> objetos, string usuarioGuid)
        {
            // A null list makes Select throw ArgumentNullException; this happens inside the try of
            // TEF, so it comes back as Message.
            return objetos.Select(s => new
            {                
                guid = s.GUID,
                usuarioGuid,
                inclusao = s.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                edicao = s.Edicao.ToString("dd/MM/yyyy HH:mm:ss"),
                caixaGuid = s.Caixa.GUID.ToString(),
                tipo = s.Tipo,
                movimentoFormaPagamentoGuid = s.MovimentoFormaPagamento == null ? "" : s.MovimentoFormaPagamento.GUID.ToString(),
                dataComprovante = s.DataComprovante.HasValue ? s.DataComprovante.Value.ToShortDateString() : "",
                horaComprovante = s.HoraComprovante.HasValue ? s.HoraComprovante.Value.ToString("hh\\:mm") : "",
                dataPreDatado = s.DataPreDatado.HasValue ? s.DataPreDatado.Value.ToShortDateString() : "",
                dataHoraRedeOriginal = s.DataHoraRedeOriginal.HasValue ? s.DataHoraRedeOriginal.Value.ToString("dd/MM/yyyy HH:mm:ss"): "",
                qtdeParcelas = s.QtdeParcelas,
                valor = s.Valor,
                operadora = s.Operadora,
                identificacao = s.Identificacao,
                identificadorCliente = s.IdentificadorCliente,
                redeAdquirente = s.RedeAdquirente,
                codigoAutorizacao = s.CodigoAutorizacao,
                nsuOriginal = s.NSUOriginal,
                nsuCancelamento = s.NSUCancelamento,
                codigoControle = string.IsNullOrEmpty(s.CodigoControle) ? "0" : s.CodigoControle,
                operacao = s.Operacao,
                numeroCartao = s.NumeroCartao,
                tipoFinanciamento = s.TipoFinanciamento,
                nomeCartaoOuAdministradora = s.NomeCartaoOuAdministradora,
                numeroLogicoTerminal = s.NumeroLogicoTerminal,
                codigoEstabelecimento = s.CodigoEstabelecimento,
                viasComprovante = s.ViasComprovante,
                tipoCartao = s.TipoCartao,
                viaEstabelecimento = s.ViaEstabelecimento,
                viaCliente = s.ViaCliente,
                viaUnica = s.ViaUnica,
                viaReduzida = s.ViaReduzida,
                cancelado = s.Cancelado.GetValueOrDefault(),
                canceladoViaEstabelecimento = s.CanceladoViaEstabelecimento,
                canceladoViaCliente = s.CanceladoViaCliente,
                canceladoViaUnica = s.CanceladoViaUnica,
                canceladoViaReduzida = s.CanceladoViaReduzida,
                canceladoCodigoAutorizacao = s.CanceladoCodigoAutorizacao,
                formaPagamentoFintech = s.FormaPagamentoFintech,
                formaPagamentoTipo = s.FormaPagamentoTipo,
                jsonAutorizado = s.JSONAutorizado,
                jsonCancelado = s.JSONCancelado,
                jsonPagamento = s.JSONPagamento,
            });

        }

        /// <summary>
        /// Posts the whole batch to SalvarTEF and parses the reply as a GenericResult holding a
        /// list of SincronizadorRetornoAPI, the same reply type Auditoria uses. On failure only
        /// Message is set, not the list.
        /// </summary>
        public Infra.Resource.GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>> TEF(List<Models.Movimentacao.MovimentoFormaPagamentoTEF> objetos, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaCaixa");
                var objeto = TEFObjeto(objetos, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Infra.Resource.GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>>>(client.Post<string>("SalvarTEF", objeto));
            }
            catch (Exception ex)
            {
                return new Infra.Resource.GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>> { Message = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region TrocaDevolucao
        /// <summary>
        /// Builds the TrocaDevolucao payload. usuarioGuid carries UsuarioID, and the three
        /// timestamps come from the entity's Formatado properties rather than being formatted here.
        /// Optional references fall back to empty strings. Each item's Item and MovimentoItem and
        /// each payment's FormaPagamento are read directly and must be loaded. Each item nests its
        /// grid rows with row, column and quantity.
        /// </summary>
        public object TrocaDevolucaoObjeto(Models.Movimentacao.TrocaDevolucao objeto)
        {
            return new
            {
                guid = objeto.GUID,
                usuarioGuid = objeto.UsuarioID,
                inclusao = objeto.InclusaoFormatado,
                edicao = objeto.EdicaoFormatado,
                emissao = objeto.EmissaoFormatado,
                pessoaGuid = (objeto.Pessoa != null ? objeto.Pessoa.GUID.ToString() : ""),
                estabelecimentoGuid = (objeto.Estabelecimento != null ? objeto.Estabelecimento.GUID.ToString() : ""),
                movimentoGuid = (objeto.Movimento != null ? objeto.Movimento.GUID.ToString() : ""),
                caixaGuid = (objeto.Caixa != null ? objeto.Caixa.GUID.ToString() : ""),
                planoContaGuid = (objeto.PlanoConta != null ? objeto.PlanoConta.GUID.ToString() : ""),
                trocaDevolucaoMotivoGuid = (objeto.TrocaDevolucaoMotivo != null ? objeto.TrocaDevolucaoMotivo.GUID.ToString() : ""),
                motivo = objeto.Motivo,
                tipo = objeto.Tipo,
                totalMovimento = objeto.TotalMovimento,
                totalTrocaDevolucao = objeto.TotalTrocaDevolucao,
                itens = objeto.TrocaDevolucaoItem.Select(s => new {
                    trocaDevolucaoItemGuid = s.GUID,
                    itemGuid = s.Item.GUID,
                    movimentoItemGuid = s.MovimentoItem.GUID,
                    valorDevolver = s.ValorDevolver,
                    qtdeDevolver = s.QtdeDevolver,
                    grades = s.TrocaDevolucaoItemGrade.Select(y => new {
                        guid = y.GUID,
                        linhaGuid = (y.Linha != null ? y.Linha.GUID.ToString() : ""),
                        colunaGuid = (y.Coluna != null ? y.Coluna.GUID.ToString() : ""),
                        qtde = y.Qtde,
                    })
                }),
                formaPagamentos = objeto.TrocaDevolucaoFormaPagamento.Select(s => new {
                    guid = s.GUID,
                    formaPagamentoGuid = s.FormaPagamento.GUID,
                    valor = s.Valor
                }),
            };
        }

        /// <summary>
        /// Posts the payload to Salvar on the TrocaDevolucao controller and returns a new result
        /// with only retorno and mensagem from the reply.
        /// </summary>
        public ObjetoRetornoViewModel TrocaDevolucao(Models.Movimentacao.TrocaDevolucao objeto)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaTrocaDevolucao");
                var valores = TrocaDevolucaoObjeto(objeto);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                ObjetoRetornoViewModel retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<ObjetoRetornoViewModel>(client.Post<string>("Salvar", valores));
                if (retorno.retorno)
                {
                    return new ObjetoRetornoViewModel() { retorno = true, mensagem = retorno.mensagem };
                }
                else
                {
                    return new ObjetoRetornoViewModel() { retorno = false, mensagem = retorno.mensagem };
                }
            }
            catch (Exception ex)
            {
                return new ObjetoRetornoViewModel { mensagem = InnerException.Exception(ex) };
            }
        }
        #endregion

        #region Auditoria
        /// <summary>
        /// Turns a batch of audit entries into payloads sent in one request. Caixa may be missing,
        /// but Dispositivo and Estabelecimento are read directly on each entry. DataHora formats
        /// Data and DataHoraLocal formats Hora, both with seconds, and EntidadeGUID carries
        /// RegistroID. A null list makes Select throw inside the caller's try.
        /// </summary>
        public object AuditoriaObjeto(List<Models.Seguranca.Auditoria> objetos, string usuarioGuid)
        {
            return objetos.Select(s => new
            {
                UsuarioID = s.UsuarioID,
                UsuarioNomeExecutor = s.UsuarioNome,
                DataHora = s.Data.ToString("dd/MM/yyyy HH:mm:ss"),
                DataHoraLocal = s.Hora.ToString("dd/MM/yyyy HH:mm:ss"),
                CaixaGUID = (s.Caixa == null ? "" : s.Caixa.GUID.ToString()),
                DispositivoGUID = s.Dispositivo.GUID.ToString(),
                Tipo = s.Tipo,
                Descricao = s.Descricao,
                Entidade = s.Entidade,
                EstabelecimentoGUID = s.Estabelecimento.GUID.ToString(),
                EntidadeGUID = s.RegistroID,
                Rota = s.Rota,
                Tela = s.Tela,
            });
        }

        /// <summary>
        /// Posts the audit batch to Salvar on the audit controller. Because the projection is lazy,
        /// a missing Dispositivo or Estabelecimento is hit during serialization inside try and
        /// comes back as Message.
        /// </summary>
        public GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>> Auditoria(List<Models.Seguranca.Auditoria> objetos, string usuarioGuid)
        {
            try
            {
                var client = new ServiceStack.JsonServiceClient(caminhoServidor + "/api/SincronizaAuditoria");
                var objeto = AuditoriaObjeto(objetos, usuarioGuid);
                client.Headers.Add("Authorization", string.Format("bearer {0}", token));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>>>(client.Post<string>("Salvar", objeto));
            }
            catch (Exception ex)
            {
                return new GenericResult<List<ViewModels.Sincronizador.SincronizadorRetornoAPI>> { Message = InnerException.Exception(ex) };
            }
        }
        #endregion
    }
}
