/*
 * Stores per-company messaging settings and uses the WhatsApp one to send movement and budget
 * texts and fiscal files through the BWS gateway. Salvar validates, authorizes and creates or
 * edits a setting, keeping the token encoded, and GetJson hands settings back with that encoded
 * token so an unchanged edit leaves it alone. Both EnviarWhatsapp overloads look up the same BWS
 * WhatsApp setting for the user's company and establishment, decode its token and fall back to a
 * fixed url and token when none exists. The larger overload builds texts from a movement or
 * budget, writes the fiscal XML to disk and sends text, files and extra notices in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Integration.Message;
using ViewModels.Integration;

namespace Repository.Configuracao
{
    public class MensageriaRepository : GenericRepository<Models.Configuracao.Mensageria>
    {
        public MensageriaRepository(Models.EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Success becomes true only after the row is saved; validation, permission and
        /// company-mismatch failures return with a Message and save nothing. New rows need the Novo
        /// permission path and get their GUID, timestamps and EmpresaID here, while edits need the
        /// Editar path and copy only the listed fields onto the stored row.
        /// </summary>
        public Infra.Resource.GenericSimpleResult Salvar(Models.Configuracao.Mensageria model, Models.Seguranca.Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                // Encoding happens before the BWS checks, so a non-empty token is stored encoded
                // and the emptiness test below still works because encoding starts from a
                // non-empty value. An edit that sends back the stored token (GetJson gives it
                // encoded) keeps it as it is, so it is not encoded twice.
                if (!string.IsNullOrEmpty(model.Token) && (model.ID == 0 || context.Mensageria.Where(x => x.ID == model.ID).Select(x => x.Token).FirstOrDefault() != model.Token))
                {
                    model.Token = Infra.Security.Cryptography.Codificar(model.Token);
                }
                // URL and token are required only for the BWS integrator; other integrators may be
                // saved with either empty.
                if (model.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS)
                {
                    if (string.IsNullOrEmpty(model.Url))
                    {
                        result.Message = "Campo URL Obrigatório";
                        return result;
                    }
                    if (string.IsNullOrEmpty(model.Token))
                    {
                        result.Message = "Campo Token Obrigatório";
                        return result;
                    }
                }

                // Authorization is checked after field validation, so a user without permission
                // still sees the field errors first.
                Repository.Seguranca.AutorizacaoRepository repAutorizacao = new Seguranca.AutorizacaoRepository(this.context);
                if (model.ID == 0)
                {
                    //Novo
                    //Autoriza
                    if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Configuracao/Mensageria/Novo", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;

                    model.GUID = Guid.NewGuid();
                    model.EmpresaID = usuario.EmpresaID;

                    Novo(model, usuario);
                }
                else
                {
                    //Editar
                    //Autoriza modificação
                    if (!repAutorizacao.Autorizar(usuario.GrupoPermissaoID, "/Configuracao/Mensageria/Editar", ""))
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    var modelAtual = ObterPorId(model.ID);

                    // A row of another company gets the same not-found message and is left
                    // unchanged.
                    if (modelAtual.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Atenção: Registro não encontrado";
                        return result;
                    }

                    modelAtual.Edicao = DateTime.Now;
                    modelAtual.EstabelecimentoID = model.EstabelecimentoID;
                    modelAtual.Tipo = model.Tipo;
                    modelAtual.Integrador = model.Integrador;
                    modelAtual.Modelo = model.Modelo;
                    modelAtual.Url = model.Url;
                    // The token copied here is the value encoded at the top of the method, or the
                    // stored one sent back unchanged.
                    modelAtual.Token = model.Token;

                    this.context.SaveChanges(usuario);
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
        /// Dates come out as day/month/year with 24-hour time, GUIDs become strings and a missing
        /// establishment yields an empty EstabelecimentoGUID. The projection is deferred, so it
        /// runs when the caller enumerates it.
        /// </summary>
        public object GetJson(List<Models.Configuracao.Mensageria> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                Inclusao = i.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                Edicao = i.Edicao.ToString("dd/MM/yyyy HH:mm:ss"),
                i.Tipo,
                i.Integrador,
                i.Modelo,
                i.Url,
                i.Token,
                EstabelecimentoGUID = i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "",
            });
        }

        /// <summary>
        /// tipoMovimento 0 means a movement and 1 a budget, and the record must belong to the
        /// user's company. Sending stops at the first failure among the main text, the XML and the
        /// PDF and returns that stage's message, so earlier messages may already have reached the
        /// number; the TEF and marketplace messages after them are sent without checking their
        /// result. caminhoDefault must end with a path separator, since the file path is built by
        /// plain concatenation.
        /// </summary>
        public Infra.Resource.GenericSimpleResult EnviarWhatsapp(byte tipoMovimento, long id, string numeroCelular, Models.Seguranca.Usuario usuario, string base64PDF = "", string caminhoDefault = @"C:\LanroVia\")
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                string textoXml = "";
                string textoTef = "";
                string textoCupom = "";
                string nomeArquivo = "";
                string extensaoDocumento = "";

                var repMalaDireta = new Repository.Pdv.MalaDiretaRepository(this.context);

                // Any tipoMovimento other than 0 or 1 skips both branches and leaves every text
                // empty.
                if (tipoMovimento == 0)
                {
                    var repMovimento = new Repository.Movimentacao.MovimentoRepository(this.context);

                    var movimento = repMovimento.ObterPorId(id);

                    if (movimento == null || movimento.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Movimento não encontrado";
                        return result;
                    }

                    // A movement without an operation has no fiscal document, so only the
                    // MalaDireta text is sent and no file is produced.
                    if (movimento.OperacaoID == null)
                    {
                        textoCupom = repMalaDireta.MovimentoWhatsapp(usuario, movimento).ToString();
                    }
                    else
                    {
                        var repDocumentoMovimento = new Repository.Fiscal.DocumentoMovimentoRepository(this.context);

                        // The document must carry authorized XML; its Chave becomes the file name
                        // for both the XML and the PDF.
                        var documentoMovimento = repDocumentoMovimento.ObterPorMovimentoId(movimento.ID, movimento.EmpresaID, movimento.EstabelecimentoID);

                        if (string.IsNullOrEmpty(documentoMovimento.Documento.XMLDocumentoAutorizado))
                        {
                            result.Message = "Documento sem XML";
                            return result;
                        }

                        textoXml = documentoMovimento.Documento.XMLDocumentoAutorizado;
                        nomeArquivo = documentoMovimento.Documento.Chave;
                        extensaoDocumento = "xml";

                        // For fiscal documents the main text is this greeting, with the
                        // establishment name between asterisks, which WhatsApp shows in bold.
                        StringBuilder stbMensagemCliente = new StringBuilder();

                        stbMensagemCliente.Append("*" + usuario.Estabelecimento.NomeCompleto + "*");
                        stbMensagemCliente.Append(Environment.NewLine);
                        stbMensagemCliente.Append(Environment.NewLine);
                        stbMensagemCliente.Append("Olá, sua nota fiscal referente ao pedido " + movimento.Codigo + " foi emitida. Segue abaixo os documentos fiscais emitidos.");

                        textoCupom = stbMensagemCliente.ToString();

                        StringBuilder stbMensagemCupomTef = new StringBuilder();

                        stbMensagemCupomTef.Append("*TEF*");
                        stbMensagemCupomTef.Append(Environment.NewLine);

                        // Gathers the customer copy of every TEF record across all payment forms;
                        // textoTef is set only when at least one exists, so a movement paid
                        // without TEF sends no TEF message.
                        bool existeViaCliente = false;

                        foreach (var formaPagamento in documentoMovimento.Movimento.MovimentoFormaPagamento)
                        {
                            if (formaPagamento.MovimentoFormaPagamentoTEF.Any())
                            {
                                foreach (var tef in formaPagamento.MovimentoFormaPagamentoTEF)
                                {
                                    existeViaCliente = true;

                                    stbMensagemCupomTef.Append(tef.ViaCliente);
                                    stbMensagemCupomTef.Append(Environment.NewLine);
                                }
                            }
                        }

                        if (existeViaCliente)
                            textoTef = stbMensagemCupomTef.ToString();
                    }
                }
                else if (tipoMovimento == 1)
                {
                    var repOrcamento = new Repository.Movimentacao.OrcamentoRepository(this.context);

                    var orcamento = repOrcamento.ObterPorId(id);

                    if (orcamento == null || orcamento.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Orçamento não encontrado";
                        return result;
                    }

                    // Budgets never produce a file; only the OrcamentoWhatsapp text is sent.
                    textoCupom = repMalaDireta.OrcamentoWhatsapp(usuario, orcamento).ToString();
                }

                // Fallback gateway used when the company has no BWS setting of its own.
                var url = "http://203.0.113.10:3020";
                var token = "TOKEN_PLACEHOLDER";

                // A setting bound to no establishment applies to all of them; otherwise it must
                // match the user's establishment. The first match wins if several exist. Only a
                // BWS setting is read, as the sends below go to the BWS gateway.
                var mensageria = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                if (mensageria != null)
                {
                    url = mensageria.Url;
                    // The stored token was encoded by Salvar, so it is decoded before use; the
                    // default token is used as it stands.
                    token = Infra.Security.Cryptography.Decodificar(mensageria.Token);
                }

                // The folder is created even when no file will be written, as for budgets;
                // CreateDirectory also creates missing parent folders.
                if (!Directory.Exists(caminhoDefault))
                {
                    Directory.CreateDirectory(caminhoDefault);
                }

                var bwsService = new BWSService();

                // The main text goes first with no attachment (null); if it fails, no file is
                // uploaded.
                var enviarMensagem = bwsService.EnviarMensagem(url, token, numeroCelular, textoCupom, null);
                if (!enviarMensagem.Success)
                {
                    result.Message = "Erro ao enviar mensagem: " + enviarMensagem.Message;
                    return result;
                }

                if (!string.IsNullOrEmpty(nomeArquivo))
                {
                    // Example: caminhoDefault "C:\LanroVia\" and key "123" give
                    // "C:\LanroVia\123.xml". An existing file with that name is overwritten.
                    var arquivoCaminho = caminhoDefault + nomeArquivo + "." + extensaoDocumento;
                    System.IO.File.WriteAllText(arquivoCaminho, textoXml);

                    // The XML is read back from disk as base64 for the upload, and the token the
                    // upload returns is what the next EnviarMensagem passes to attach the file.
                    var fileBase64 = Library.Utils.Imagem.CaminhoToBase64(arquivoCaminho);

                    var nomeArquivoExtensao = nomeArquivo + "." + extensaoDocumento;

                    var bwsUploadArquivo = bwsService.Upload(url, nomeArquivoExtensao, fileBase64);
                    if (!bwsUploadArquivo.Success)
                    {
                        result.Message = "Erro ao converter xml: " + bwsUploadArquivo.Message;
                        return result;
                    }

                    var enviarArquivo = bwsService.EnviarMensagem(url, token, numeroCelular, nomeArquivoExtensao, bwsUploadArquivo.Result.token);
                    if (!enviarArquivo.Success)
                    {
                        result.Message = "Erro ao enviar mensagem xml: " + enviarArquivo.Message;
                        return result;
                    }

                    var nomeArquivoEspecial = nomeArquivo + ".pdf";

                    // base64PDF is uploaded as passed, under the same Chave with a .pdf extension,
                    // so the XML and PDF arrive with matching names.
                    var bwsUploadArquivoPdf = bwsService.Upload(url, nomeArquivoEspecial, base64PDF);

                    if (!bwsUploadArquivoPdf.Success)
                    {
                        result.Message = "Erro ao converter pdf: " + bwsUploadArquivoPdf.Message;
                        return result;
                    }

                    var enviarArquivoPdf = bwsService.EnviarMensagem(url, token, numeroCelular, nomeArquivoEspecial, bwsUploadArquivoPdf.Result.token);
                    if (!enviarArquivoPdf.Success)
                    {
                        result.Message = "Erro ao enviar mensagem pdf: " + enviarArquivoPdf.Message;
                        return result;
                    }
                }

                if (!string.IsNullOrEmpty(textoTef))
                {
                    // The result is ignored, so a failed TEF message does not affect Success.
                    bwsService.EnviarMensagem(url, token, numeroCelular, textoTef, null);
                }

                // Only movements get this footer, and only when the user's establishment has a
                // NotaFiscalServico marketplace entry; its send result is ignored as well.
                if (tipoMovimento == 0)
                {
                    var marketPlace = context.MarketPlace.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.EstabelecimentoID == usuario.EstabelecimentoID && f.Tipo == (byte)Enumerador.Movimentacao.MarketPlaceTipo.NotaFiscalServico);
                    if (marketPlace != null)
                    {
                        var mensagemRodape = new StringBuilder();
                        mensagemRodape.Append("*" + marketPlace.Descricao + "*");
                        mensagemRodape.Append(Environment.NewLine);
                        mensagemRodape.Append(Environment.NewLine);
                        mensagemRodape.Append("Clique aqui.. " + marketPlace.Url);
                        bwsService.EnviarMensagem(url, token, numeroCelular, mensagemRodape.ToString(), null);
                    }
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
        /// Sends one free text with the same setting lookup and fallback as the overload above. It
        /// returns BWSService's own result on success or gateway failure; the local result is used
        /// only when an exception is thrown, e.g. while decoding the token.
        /// </summary>
        public Infra.Resource.GenericSimpleResult EnviarWhatsapp(string numeroCelular, string mensagem, Models.Seguranca.Usuario usuario)
        {
            var result = new Infra.Resource.GenericSimpleResult();

            try
            {
                var url = "http://203.0.113.10:3020";
                var token = "TOKEN_PLACEHOLDER";

                var mensageria = context.Mensageria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.Tipo == (byte)Enumerador.Configuracao.MensageriaTipo.Whatsapp && f.Integrador == (byte)Enumerador.Configuracao.MensageriaIntegrador.BWS && (f.EstabelecimentoID == null || f.EstabelecimentoID.Value == usuario.EstabelecimentoID));
                if (mensageria != null)
                {
                    url = mensageria.Url;
                    token = Infra.Security.Cryptography.Decodificar(mensageria.Token);
                }

                return new BWSService().EnviarMensagem(url, token, numeroCelular, mensagem, null);
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, false);
            }

            return result;
        }
    }
}
