/*
 * Manages Lead records through the shared EntitiesContext. Four queries split leads into
 * comercial, contrato, implantação and pós-venda lists by stage (Tipo), Status and Destino.
 * Salvar, AlterarStatus, AlterarImplantador and Arquivar change a lead, add LeadHistorico entries
 * through CriaHistorico, and then save. Some of those changes also notify people. The message goes
 * through BWSService, either directly or through EnviarMensagem, and sometimes a Discord notice is
 * posted as well. CriarTarefa and CriarAgenda write Agenda rows, and the two CriarDadosFicticios
 * methods create random demo sales and financial records through MovimentoRepository and
 * CaixaRepository.
 */
using Infra.Information;
using Infra.Resource;
using Models;
using Models.Central;
using Models.Configuracao;
using Models.dbo;
using Models.Financeiro;
using Models.Gerencia;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Movimentacao;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace Repository.Gerencia
{
    /// <summary>
    /// Keeps no state of its own beyond the context passed to GenericRepository. Every method reads
    /// and writes through that context, except CriarDadosFicticios, which opens a second context
    /// for another database.
    /// </summary>
    public class LeadRepository : GenericRepository<Lead>
    {
        /// <summary>
        /// All methods share this one context. Entities tracked or added by one step are written by
        /// whichever SaveChanges call runs next on it.
        /// </summary>
        public LeadRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Comercial list: stage-0 leads, plus stage-1 leads whose Status is 6, limited to Destino
        /// 0.
        /// </summary>
        public List<Lead> GetComercial()
        {
            // Status 6 is what AlterarStatus writes when a stage-0 lead is closed. A won deal
            // moves to Tipo 1, while a lost one keeps Tipo 0, so both kinds remain here. Status 19
            // is the value Arquivar sets, so archived leads are dropped.
            return context.Lead.Where(w => (w.Tipo == 0 || (w.Tipo == 1 && w.Status == 6)) && w.Destino == 0 && w.Status != 19).ToList();
        }

        /// <summary>
        /// Contrato list: every stage-1 lead, plus stage-2 leads still at Status 10. Destino is not
        /// filtered here, unlike in the other three queries.
        /// </summary>
        public List<Lead> GetContrato()
        {
            // Status 10 is the transition that moves a lead from stage 1 to stage 2, so a
            // just-finished contract stays visible here until implantação moves its Status on. A
            // stage-1 lead at Status 6 also shows in GetComercial or GetPosVenda.
            return context.Lead.Where(w => (w.Tipo == 1 || (w.Tipo == 2 && w.Status == 10)) && w.Status != 19).ToList();
        }

        /// <summary>
        /// Implantação list: stage-2 leads with Destino 0, archived excluded.
        /// </summary>
        public List<Lead> GetImplantacao()
        {
            // A stage-2 lead with any other Destino is returned only by GetContrato, and only
            // while its Status is 10.
            return context.Lead.Where(w => w.Tipo == 2 && w.Destino == 0 && w.Status != 19).ToList();
        }

        /// <summary>
        /// Pós-venda list: same stage and Status rule as GetComercial but for Destino other than 0.
        /// </summary>
        public List<Lead> GetPosVenda()
        {
            // Together with GetComercial, every non-archived stage-0 lead lands in exactly one of
            // the two lists, chosen by Destino. Changing Destino in Salvar moves it across.
            return context.Lead.Where(w => (w.Tipo == 0 || (w.Tipo == 1 && w.Status == 6)) && w.Destino != 0 && w.Status != 19).ToList();
        }

        /// <summary>
        /// Builds the text sent to the consultant when AlterarStatus qualifies a lead at Status 2.
        /// The result is the header, Nome, Contato and Observacao, fixed closing lines, and a
        /// WhatsApp link built from the lead's first phone.
        /// </summary>
        public string GetMensagemFormatado(Lead lead)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string id = "";

            // ID 0 means the lead has not been saved yet, so no number is shown. A lead with ID 42
            // gets the header '*Lead #42*', while an unsaved one gets '*Lead*'.
            if (lead.ID != 0)
            {
                id = " #" + lead.ID.ToString();
            }

            stringBuilder.AppendLine("*Lead" + id + "*");
            stringBuilder.AppendLine("Olá, apareceu uma nova oportunidade para você!Segue abaixo um novo lead interessado em conhecer e adquirir o nosso software.");
            stringBuilder.AppendLine("Nome: " + lead.Nome);
            stringBuilder.AppendLine("Contato: " + lead.Contato);
            stringBuilder.AppendLine("Mais informações: " + lead.Observacao);
            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("Esse lead já está disponível em nosso CRM e estamos aguardando assim que possível um comentário seu lá.");
            stringBuilder.AppendLine("Sucesso e Boa Sorte!!!");

            // The first phone is stripped of special characters with the true flag. It is appended
            // to the fixed country prefix of the send link, followed by a fixed text parameter
            // that is already URL-encoded.
            string telefone = Caracteres.RemoverCaracteresEspeciais(lead.ContatoTelefone1, true);
            string linkWhatsApp = "https://api.whatsapp.com/send?phone=55" + telefone + "&text=Ol%C3%A1%2C%20em%20que%20posso%20lhe%20ajudar%3F";

            stringBuilder.AppendLine("");
            stringBuilder.AppendLine("Clique aqui para iniciar a conversa: " + linkWhatsApp);

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Salvar cadastro de lead
        /// </summary>
        /// <param name="model"></param>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public GenericSimpleResult Salvar(Lead model, Usuario usuario, int fonteId = 0)
        {
            // Success is set to true only after the transaction commits. Every validation return
            // below leaves it unset and carries only the message.
            GenericSimpleResult simpleResult = new GenericSimpleResult();

            // The insert or update, the comment sync and the history entries share one
            // transaction, so SaveChangesBasic and Commit apply together. Validation returns leave
            // the using block before anything is saved or committed.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Nome and Contato are checked before any entity is touched, so a rejected
                    // call changes nothing in the context.
                    if (string.IsNullOrEmpty(model.Nome))
                    {
                        simpleResult.Message = "Campo Nome do Cliente Obrigatório";
                        return simpleResult;
                    }

                    if (string.IsNullOrEmpty(model.Contato))
                    {
                        simpleResult.Message = "Campo Contato Obrigatório";
                        return simpleResult;
                    }

                    // ID 0 means a new lead. It gets a fresh GUID, which AlterarStatus and
                    // AlterarImplantador later use to find it, and the current time as Inclusao.
                    if (model.ID == 0)
                    {
                        model.GUID = Guid.NewGuid();
                        model.Inclusao = DateTime.Now;

                        // A user with no PessoaID is recorded as creator person 1. Otherwise the
                        // user's own person is the creator.
                        if (usuario.PessoaID == null)
                        {
                            model.PessoaCriouID = 1;
                        }
                        else
                        {
                            model.PessoaCriouID = usuario.PessoaID.Value;
                        }

                        // Comments sent along with a new lead keep any dates they already carry.
                        // Only unset ones, still at DateTime.MinValue (the default of a DateTime),
                        // get the current time.
                        foreach (var item in model.LeadComentario)
                        {
                            if (item.Inclusao == DateTime.MinValue)
                                item.Inclusao = DateTime.Now;

                            if (item.Edicao == DateTime.MinValue)
                                item.Edicao = DateTime.Now;
                        }

                        // The creator's Pessoa decides ownership. If it is a Vendedor, the lead
                        // goes straight to that person as ConsultorID and fonteId is ignored.
                        // Otherwise a positive fonteId becomes FonteID, and with fonteId 0 FonteID
                        // keeps whatever the model brought.
                        var pessoaLead = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaCriouID);

                        if (pessoaLead != null && pessoaLead.Vendedor)
                        {
                            model.ConsultorID = pessoaLead.ID;
                        }
                        else if (fonteId > 0)
                        {
                            model.FonteID = fonteId;
                        }

                        // Adding the lead adds its LeadComentario children as well, so comments
                        // are inserted in the same save.
                        context.Lead.Add(model);
                    }
                    else
                    {
                        // Existing lead: selected fields are copied from the model onto the
                        // tracked entity instead of attaching the model. GUID, Tipo, Status,
                        // ConsultorID and ImplantadorID therefore cannot be changed through
                        // Salvar.
                        var entity = ObterPorId(model.ID);

                        // Only a name change is logged, as history Tipo 0. The old name is read
                        // here, before the assignment below overwrites it.
                        if (model.Nome != entity.Nome)
                        {
                            CriaHistorico(entity, "Alterou o campo nome de " + entity.Nome + " para " + model.Nome, 0, usuario);
                        }

                        entity.Nome = model.Nome;
                        entity.Observacao = model.Observacao;
                        entity.FonteID = model.FonteID;
                        entity.Contato = model.Contato;
                        entity.ContatoCargo = model.ContatoCargo;
                        entity.ContatoCNPJ = model.ContatoCNPJ;
                        entity.ContatoTelefone1 = model.ContatoTelefone1;
                        entity.ContatoTelefone2 = model.ContatoTelefone2;
                        entity.Segmento = model.Segmento;
                        entity.Destino = model.Destino;
                        entity.ValorNegocio = model.ValorNegocio;
                        entity.ValorRecorrente = model.ValorRecorrente;
                        // ClienteID set here is what AlterarStatus requires before it will finish
                        // a contract at Status 10.
                        entity.ClienteID = model.ClienteID;



                        #region LeadComentario

                        //Removido todos os que não estão lá
                        for (int i = entity.LeadComentario.Count - 1; i >= 0; i--)
                        {
                            // Any stored comment whose ID is absent from the model's list is
                            // deleted. A model with an empty comment list therefore deletes every
                            // comment of the lead.
                            if (model.LeadComentario.All(x => x.ID != entity.LeadComentario.ElementAt(i).ID))
                            {
                                context.LeadComentario.Remove(entity.LeadComentario.ElementAt(i));
                            }
                        }

                        // Each incoming comment is then matched. ID 0 creates a new
                        // LeadComentario, and a known ID updates the stored one's Descricao and
                        // Edicao. An ID that does not belong to this lead gives null and is
                        // skipped.
                        foreach (var item in model.LeadComentario)
                        {
                            LeadComentario _entity = item.ID == 0 ? new LeadComentario() : entity.LeadComentario.FirstOrDefault(x => x.ID == item.ID);

                            if (_entity != null)
                            {
                                // On this path model.ID equals entity.ID, because the entity was
                                // loaded by that ID.
                                _entity.LeadID = model.ID;
                                // Inclusao is set only for new comments. Existing comments keep
                                // their original date.
                                if (item.ID == 0)
                                    _entity.Inclusao = DateTime.Now;
                                _entity.Edicao = DateTime.Now;
                                _entity.Descricao = item.Descricao;

                                // A new comment is credited to the current user's person. This
                                // reads PessoaID.Value, so the user must have a PessoaID here,
                                // unlike the insert path, which falls back to person 1.
                                if (item.ID == 0)
                                {
                                    _entity.CriadoPorID = usuario.PessoaID.Value;
                                }

                                if (item.ID == 0)
                                {
                                    // Every new comment is also written as a history entry of Tipo
                                    // 1 carrying the comment text.
                                    CriaHistorico(entity, item.Descricao, 1, usuario);

                                    // The assigned implantador is notified through EnviarMensagem
                                    // unless they wrote the comment. The returned result is not
                                    // used, so the save goes on whatever the send outcome.
                                    if (entity.ImplantadorID.HasValue)
                                    {
                                        if (entity.ImplantadorID.Value != usuario.PessoaID.Value)
                                        {
                                            StringBuilder stringBuilder = new StringBuilder();
                                            // This header has no ' #' separator, unlike
                                            // GetMensagemFormatado. Lead 42 gives '*Lead42*'.
                                            stringBuilder.AppendLine(string.Format("*Lead{0}*", entity.ID));
                                            stringBuilder.AppendLine("Novo comentário no ticket");
                                            stringBuilder.AppendLine("Cliente: " + entity.Nome);
                                            stringBuilder.AppendLine("Comentário: " + item.Descricao);

                                            EnviarMensagem(entity.ImplantadorID.Value, stringBuilder.ToString());
                                        }
                                    }

                                    // Only new comments are added to the collection. Existing ones
                                    // are already tracked and are changed in place.
                                    entity.LeadComentario.Add(_entity);
                                }
                            }
                        }
                        #endregion
                    }

                    // One save writes the lead, its comments and its history. Commit then
                    // finalises them, and Success is set only when both succeed.
                    context.SaveChangesBasic();

                    transaction.Commit();

                    simpleResult.Success = true;
                }
                catch (Exception ex)
                {
                    // Any exception ends here. The transaction is disposed without commit, and the
                    // message is built by InnerException.Exception with false.
                    transaction.Dispose();
                    simpleResult.Message = Infra.Resource.InnerException.Exception(ex, false);
                }
            }

            return simpleResult;
        }

        /// <summary>
        /// Moves a lead to model.Status. The history text and side effects are chosen from the
        /// stored stage (entity.Tipo, not model.Tipo) and the target status. A status no branch
        /// lists for the stage is still written, with an empty history text. Once the change is
        /// saved, the method may message the chosen consultant (stage 0, Status 2), send a fixed
        /// implantação notice (stage 1, Status 10) and post a Discord notice.
        /// </summary>
        public GenericSimpleResult AlterarStatus(Lead model, Usuario usuario)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            try
            {
                string nomeHistorico = "";

                // The lead is looked up by GUID, not ID, so the caller must send the GUID that
                // Salvar assigned.
                var entity = context.Lead.FirstOrDefault(f => f.GUID == model.GUID);

                // These flags hold the message decisions until after SaveChanges. If the save
                // throws, the catch returns and no notice goes out for an unstored change.
                bool enviarMsgBWS = false;
                bool enviarMsgBWSImplantacao = false;

                // Only the stage-0 branch sets mensagemHistorico, and it feeds the Discord notice.
                // Stage-1 and stage-2 changes are logged in history but never posted.
                string mensagemHistorico = "";

                #region Comercial
                if (entity.Tipo == 0) //Comercial
                {
                    if (model.Status == 1)
                    {
                        nomeHistorico = "Status alterado de Sem Contato para Contato Realizado";
                        mensagemHistorico = nomeHistorico;
                    }
                    else if (model.Status == 2)
                    {
                        nomeHistorico = "Status alterado de Contato Realizado para Qualificado";
                        mensagemHistorico = nomeHistorico;

                        // Qualifying a lead triggers the consultant message after the save and
                        // picks the next consultant below.
                        enviarMsgBWS = true;

                        #region SELECIONA O PROXIMO CONSULTOR

                        // The consultant is chosen in turn from the active Vendedor people,
                        // ordered by ID. The last assigned ID is stored on the PainelControle of
                        // EmpresaID 1, and the person right after it is chosen. With vendedores 5,
                        // 8 and 12 and last ID 8, the pick is 12.
                        var pessoas = context.Pessoa.Where(w => w.Vendedor && w.Ativo);
                        var painelControle = context.PainelControle.FirstOrDefault(f => f.EmpresaID == 1);
                        // LeadColaboradorUltimoID must already hold a value, because it is read
                        // with .Value.
                        long ultimoId = painelControle.PainelControleGerencia.LeadColaboradorUltimoID.Value;
                        long proxId = 0;
                        // peguar becomes true once the loop passes the last used ID, so the next
                        // iteration takes that person and stops.
                        bool peguar = false;
                        foreach (var pessoa in pessoas.OrderBy(o => o.ID))
                        {
                            if (peguar == true)
                            {
                                proxId = pessoa.ID;
                                break;
                            }

                            if (ultimoId == pessoa.ID)
                            {
                                peguar = true;
                            }
                        }

                        // proxId stays 0 when the last ID was the highest, or is no longer among
                        // the active vendedores. It then falls back to the first person the
                        // unordered query returns.
                        if (proxId == 0)
                        {
                            proxId = pessoas.FirstOrDefault().ID;
                        }

                        // The pick is stored so the next qualified lead continues from it. It is
                        // written by the same SaveChanges as the lead.
                        painelControle.PainelControleGerencia.LeadColaboradorUltimoID = proxId;

                        entity.ConsultorID = proxId;

                        #endregion
                    }
                    else if (model.Status == 3)
                    {
                        nomeHistorico = "Status alterado de Qualificiado para Apresentação";
                        mensagemHistorico = nomeHistorico;
                    }
                    else if (model.Status == 4)
                    {
                        nomeHistorico = "Status alterado de Apresentação para Proposta";
                        mensagemHistorico = nomeHistorico;
                    }
                    else if (model.Status == 5)
                    {
                        nomeHistorico = "Status alterado de Proposta para em Negociação";
                        mensagemHistorico = nomeHistorico;
                    }
                    else if (model.Status == 6)
                    {
                        // FinalizarTipo 0 closes the deal and moves the lead to stage 1. Any other
                        // value records a loss and leaves Tipo at 0. Both paths stamp
                        // ComercialFinalizado, and Status then becomes 6.
                        if (model.FinalizarTipo == 0)
                        {
                            nomeHistorico = "Lead aceito com sucesso";
                            entity.Tipo = 1;

                            // For Destino 0, both deal values must be non-zero. For any other
                            // Destino they are copied as given, zero included. These returns come
                            // before SaveChanges, so a rejected close stores nothing.
                            if (entity.Destino == 0)
                            {
                                if (model.ValorNegocio == 0)
                                {
                                    simpleResult.Message = "Valor Negócio não pode ser igual a zero";
                                    return simpleResult;
                                }

                                if (model.ValorRecorrente == 0)
                                {
                                    simpleResult.Message = "Valor Recorrente não pode ser igual a zero";
                                    return simpleResult;
                                }
                            }

                            entity.ValorNegocio = model.ValorNegocio;
                            entity.ValorRecorrente = model.ValorRecorrente;

                            // The Discord notice reads 'Negócio Fechado', while the history keeps
                            // 'Lead aceito com sucesso'.
                            mensagemHistorico = "Negócio Fechado";
                        }
                        else
                        {
                            // A loss needs a competitor and a reason. The competitor's Nome is
                            // then read for the history text, so ConcorrentePerdaID must match an
                            // existing Concorrente.
                            if (!model.ConcorrentePerdaID.HasValue)
                            {
                                simpleResult.Message = "Selecione o concorrente";
                                return simpleResult;
                            }

                            if (string.IsNullOrEmpty(model.MotivoPerda))
                            {
                                simpleResult.Message = "Informe o motivo";
                                return simpleResult;
                            }

                            entity.MotivoPerda = model.MotivoPerda;
                            entity.ConcorrentePerdaID = model.ConcorrentePerdaID;

                            var concorrente = context.Concorrente.FirstOrDefault(f => f.ID == model.ConcorrentePerdaID.Value);

                            nomeHistorico = "Perda de lead pelo motivo " + model.MotivoPerda + " para o concorrente " + concorrente.Nome;

                            mensagemHistorico = nomeHistorico;
                        }

                        entity.ComercialFinalizado = DateTime.Now;
                    }
                }
                #endregion

                #region Contrato
                else if (entity.Tipo == 1) //Contrato
                {
                    // Statuses 8 and 9 only set the history text. No field other than Status
                    // changes.
                    if (model.Status == 8)
                    {
                        nomeHistorico = "Status alterado de Pendente para Assinado";
                    }
                    else if (model.Status == 9)
                    {
                        nomeHistorico = "Status alterado de Assinado para Gerar Financeiro";
                    }
                    else if (model.Status == 10)
                    {
                        // Finishing a contract needs ClienteID, which is set through Salvar. The
                        // lead then moves to stage 2, ContratoFinalizado is stamped, and the
                        // implantação notice is flagged.
                        if (entity.ClienteID == null)
                        {
                            simpleResult.Message = "Salve o cliente antes. Só editar o lead e informar o cliente!";
                            return simpleResult;
                        }

                        nomeHistorico = "Status alterado de Gerar Financeiro para Finalizado";

                        entity.Tipo = 2;
                        entity.ContratoFinalizado = DateTime.Now;

                        enviarMsgBWSImplantacao = true;
                    }
                    else if (model.Status == 18 && model.FinalizarTipo == 1)
                    {
                        // Status 18 counts as a contract loss only with FinalizarTipo 1. With any
                        // other FinalizarTipo, Status still becomes 18 but the history text is
                        // empty. Unlike the stage-0 loss, the deal values are copied here without
                        // zero checks.
                        if (!model.ConcorrentePerdaID.HasValue)
                        {
                            simpleResult.Message = "Selecione o concorrente";
                            return simpleResult;
                        }

                        if (string.IsNullOrEmpty(model.MotivoPerda))
                        {
                            simpleResult.Message = "Informe o motivo";
                            return simpleResult;
                        }

                        entity.MotivoPerda = model.MotivoPerda;
                        entity.ConcorrentePerdaID = model.ConcorrentePerdaID;
                        entity.ValorNegocio = model.ValorNegocio;
                        entity.ValorRecorrente = model.ValorRecorrente;

                        var concorrente = context.Concorrente.FirstOrDefault(f => f.ID == model.ConcorrentePerdaID.Value);

                        nomeHistorico = "Perda de lead pelo motivo " + model.MotivoPerda + " para o concorrente " + concorrente.Nome;
                    }
                }
                #endregion

                #region Implantação
                else if (entity.Tipo == 2) //Implantação
                {
                    // Status 11 makes the current user the implantador, so whoever starts
                    // implantação owns it until AlterarImplantador changes it. The user must have
                    // a PessoaID.
                    if (model.Status == 11)
                    {
                        nomeHistorico = "Status alterado de Pendente para Configuração do ERP";

                        entity.ImplantadorID = usuario.PessoaID.Value;
                    }
                    else if (model.Status == 12)
                    {
                        nomeHistorico = "Status alterado de Configuração do ERP para Realizado Trei. de Cad";
                    }
                    else if (model.Status == 13)
                    {
                        nomeHistorico = "Status alterado de Realizado Trei. de Cad para Realizado Inst. PDV";
                    }
                    else if (model.Status == 14)
                    {
                        nomeHistorico = "Status alterado de Realizado Inst. PDV para Realizado Trei. Caixa";
                    }
                    else if (model.Status == 15)
                    {
                        nomeHistorico = "Status alterado de Realizado Trei. Caixa para LanroVia em Uso";
                    }
                    else if (model.Status == 16)
                    {
                        nomeHistorico = "Status alterado de LanroVia em Uso para Realizado Trei. Est. Finan";
                    }
                    else if (model.Status == 17)
                    {
                        // Only Status 17 stamps ImplantacaoFinalizado. Statuses 12 to 16 just set
                        // the history text.
                        nomeHistorico = "Status alterado de Realizado Trei. Est. Finan para Finalizado";
                        entity.ImplantacaoFinalizado = DateTime.Now;
                    }
                }
                #endregion

                // Status is written for every stage and value that passed the checks above,
                // including values no branch lists.
                entity.Status = model.Status;

                #region HISTORICO
                // History Tipo 2 is shared by status changes, Arquivar and CriarTarefa. This
                // SaveChanges stores the lead, its history and any new round-robin pointer in one
                // call.
                CriaHistorico(entity, nomeHistorico, 2, usuario);
                context.SaveChanges(usuario);
                #endregion

                // AlterarImplantador and EnviarMensagem use this same endpoint and key.
                string linkBWS = "http://203.0.113.10:3020";
                string msgApiKey = "YOUR_BWS_INSTANCE_ID";

                #region ENVIAR MENSAGEM SE ESTIVER QUALIFICADO
                if (enviarMsgBWS)
                {
                    //Enviar Mensagem para o consultor do lead que passou pra qualificado.
                    var consultor = context.Pessoa.FirstOrDefault(f => f.ID == entity.ConsultorID.Value);
                    // The destination is the Descricao of the consultant's first contact with Tipo
                    // 2, stripped of special characters. Replace drops every '+55' it finds, not
                    // only a leading one.
                    string ano = Caracteres.RemoverCaracteresEspeciais(consultor.PessoaContato.FirstOrDefault(f => f.Tipo == 2).Descricao, true);

                    if (ano.StartsWith("+55"))
                    {
                        ano = ano.Replace("+55", "");
                    }

                    // GetMensagemFormatado reads the tracked entity, which by now holds the saved
                    // ID, so its header carries the lead number.
                    string mensagem = GetMensagemFormatado(entity);

                    var result = new Integration.Message.BWSService().EnviarMensagem(linkBWS, msgApiKey, ano, mensagem, null);
                    // A failed send returns Success false even though the status change is already
                    // saved, and the message says so. The Discord notice below is then skipped.
                    if (!result.Success)
                    {
                        simpleResult.Message = "Salvo com sucesso, Erro ao enviar lead pelo whatsapp: " + result.Message;
                        return simpleResult;
                    }
                }

                // This notice goes to a fixed destination rather than to a looked-up person, and
                // its result is not used.
                if (enviarMsgBWSImplantacao)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine(string.Format("*Lead{0}*", entity.ID));
                    stringBuilder.AppendLine("Você recebeu uma nova implantação, visualize no monitor de Implantações e atribua o Analista para iniciar a implantação.");
                    stringBuilder.AppendLine("Cliente: " + entity.Nome);
                    stringBuilder.AppendLine("Contato: " + entity.Contato);
                    stringBuilder.AppendLine("Mais informações: " + entity.Observacao);

                    new Integration.Message.BWSService().EnviarMensagem(linkBWS, msgApiKey, "11900000000", stringBuilder.ToString(), null);
                }
                #endregion

                #region ENVIAR MENSAGEM DISCORD
                // Posts only when mensagemHistorico was set, which means stage-0 changes to
                // statuses 1 to 6. Nothing from the call is checked.
                if (!string.IsNullOrEmpty(mensagemHistorico))
                {
                    StringBuilder mensagem = new StringBuilder();
                    mensagem.AppendLine("**STATUS ALTERADO**");
                    mensagem.AppendLine("Lead: " + entity.ID.ToString());
                    mensagem.AppendLine("Cliente: " + entity.Nome);
                    mensagem.AppendLine("Descrição: " + mensagemHistorico);
                    // usuario.Pessoa must be loaded here for ApelidoOuNome to be read.
                    mensagem.AppendLine("Atualizado por: " + usuario.Pessoa.ApelidoOuNome);
                    mensagem.AppendLine("--------------------------------------------------------------------------");
                    new Integration.Message.DiscordService().Enviar("https://discord.com/api/webhooks/YOUR_WEBHOOK_ID/YOUR_WEBHOOK_TOKEN", "https://cdn-icons-png.flaticon.com/512/169/169780.png", "COMERCIAL", mensagem.ToString());
                }
                #endregion

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                // Errors after SaveChanges leave the change stored while Success stays false and
                // the message holds the error text.
                simpleResult.Message = Infra.Resource.InnerException.Exception(ex, true);
            }

            return simpleResult;
        }

        /// <summary>
        /// Sets or replaces a lead's implantador, overwrites Observacao, syncs comments and
        /// messages the newly chosen implantador. If the model has no ImplantadorID, or the same
        /// one is already set, only Observacao and the comments change and no message is sent.
        /// Unlike Salvar, comments missing from the model are not deleted.
        /// </summary>
        public GenericSimpleResult AlterarImplantador(Lead model, Usuario usuario)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            try
            {
                string nomeHistorico = "";
                // ano receives the Descricao of the new implantador's first contact with Tipo 2.
                // It stays empty, and then no message is sent, when the implantador is unchanged
                // or has no such contact.
                string ano = "";

                Pessoa implantadorOBJ = new Pessoa();
                Pessoa implantadorOBJAtual = new Pessoa();

                // The lead is found by GUID, as in AlterarStatus.
                var entity = context.Lead.FirstOrDefault(f => f.GUID == model.GUID);

                if (model.ImplantadorID.HasValue)
                {
                    if (entity.ImplantadorID.HasValue)
                    {
                        // For a change, the old implantador is read before ImplantadorID is
                        // overwritten. The history reads 'Implantador atual A, trocado para B'.
                        if (entity.ImplantadorID.Value != model.ImplantadorID.Value)
                        {
                            implantadorOBJAtual = context.Pessoa.FirstOrDefault(f => f.ID == entity.ImplantadorID.Value);

                            entity.ImplantadorID = model.ImplantadorID.Value;

                            implantadorOBJ = context.Pessoa.FirstOrDefault(f => f.ID == model.ImplantadorID.Value);

                            nomeHistorico = "Implantador atual " + implantadorOBJAtual.ApelidoOuNome + ", trocado para " + implantadorOBJ.ApelidoOuNome;

                            var pessoaContato = implantadorOBJ.PessoaContato.FirstOrDefault(f => f.Tipo == 2);
                            if (pessoaContato != null)
                            {
                                ano = pessoaContato.Descricao;
                            }
                        }
                    }
                    else
                    {
                        // First assignment: the history reads 'Iniciado com o implantador'
                        // followed by the new name.
                        entity.ImplantadorID = model.ImplantadorID.Value;

                        implantadorOBJ = context.Pessoa.FirstOrDefault(f => f.ID == model.ImplantadorID.Value);

                        nomeHistorico = "Iniciado com o implantador " + implantadorOBJ.ApelidoOuNome;

                        var pessoaContato = implantadorOBJ.PessoaContato.FirstOrDefault(f => f.Tipo == 2);
                        if (pessoaContato != null)
                        {
                            ano = pessoaContato.Descricao;
                        }
                    }
                }

                // Observacao is overwritten on every call, even when no implantador is given.
                entity.Observacao = model.Observacao;

                #region LeadComentario

                // Same comment sync as in Salvar but without the deletion step. New comments are
                // added, logged as history Tipo 1 and notified, known IDs are updated, and unknown
                // IDs are skipped.
                foreach (var item in model.LeadComentario)
                {
                    LeadComentario _entity = item.ID == 0 ? new LeadComentario() : entity.LeadComentario.FirstOrDefault(x => x.ID == item.ID);

                    if (_entity != null)
                    {
                        _entity.LeadID = model.ID;
                        if (item.ID == 0)
                            _entity.Inclusao = DateTime.Now;
                        _entity.Edicao = DateTime.Now;
                        _entity.Descricao = item.Descricao;

                        if (item.ID == 0)
                        {
                            _entity.CriadoPorID = usuario.PessoaID.Value;
                        }

                        if (item.ID == 0)
                        {
                            CriaHistorico(entity, item.Descricao, 1, usuario);

                            // ImplantadorID was already updated above, so the notice goes to the
                            // newly chosen implantador unless that person wrote the comment.
                            if (entity.ImplantadorID.HasValue)
                            {
                                if (entity.ImplantadorID.Value != usuario.PessoaID.Value)
                                {
                                    StringBuilder stringBuilder = new StringBuilder();
                                    stringBuilder.AppendLine(string.Format("*Lead{0}*", entity.ID));
                                    stringBuilder.AppendLine("Novo comentário no ticket");
                                    stringBuilder.AppendLine("Cliente: " + entity.Nome);
                                    stringBuilder.AppendLine("Comentário: " + item.Descricao);

                                    EnviarMensagem(entity.ImplantadorID.Value, stringBuilder.ToString());
                                }
                            }

                            entity.LeadComentario.Add(_entity);
                        }
                    }
                }
                #endregion

                // Changes are always saved. A history entry is added only when the implementer
                // changed.
                if (!string.IsNullOrEmpty(nomeHistorico))
                {
                    // Within this class, history Tipo 3 is used only for implantador changes.
                    CriaHistorico(entity, nomeHistorico, 3, usuario);
                }
                // Saved before any message is sent, so a failed send still leaves the assignment
                // and comments stored.
                context.SaveChanges(usuario);

                #region ENVIAR MENSAGEM PARA O DEV QUE FOI SELECIONADO
                if (!string.IsNullOrEmpty(ano))
                {
                    string linkBWS = "http://203.0.113.10:3020";
                    string msgApiKey = "YOUR_BWS_INSTANCE_ID";

                    // Same cleanup as in EnviarMensagem: special characters are stripped and every
                    // '+55' is removed.
                    ano = Caracteres.RemoverCaracteresEspeciais(ano, true);
                    if (ano.StartsWith("+55"))
                    {
                        ano = ano.Replace("+55", "");
                    }

                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("Olá *" + implantadorOBJ.ApelidoOuNome + "*, apareceu um novo cliente para você! Esse cliente já está disponível em nosso CRM  aguardando a suas boas vindas e o envio do acesso ao ERP. Não esquece de realizar as configurações iniciais e de ler atentamente as observações desse cliente.");
                    stringBuilder.AppendLine("Nome: " + entity.Nome);
                    stringBuilder.AppendLine("Contato: " + entity.Contato);
                    stringBuilder.AppendLine("Mais informações: " + entity.Observacao);
                    stringBuilder.AppendLine("");
                    stringBuilder.AppendLine("Sucesso e Boa Sorte!!!");

                    string mensagem = stringBuilder.ToString();

                    // A failed send returns Success false with a message saying the data was
                    // saved.
                    var result = new Integration.Message.BWSService().EnviarMensagem(linkBWS, msgApiKey, ano, mensagem);
                    if (!result.Success)
                    {
                        simpleResult.Message = "Salvo com sucesso, Erro ao enviar dados do cliente pelo whatsapp: " + result.Message;
                        return simpleResult;
                    }
                }
                #endregion

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                simpleResult.Message = Infra.Resource.InnerException.Exception(ex, true);
            }

            return simpleResult;
        }

        /// <summary>
        /// Archives a lead by setting Status 19, the value all four list queries exclude, and logs
        /// the change as history Tipo 2. A stage-0 lead at Status 6 is refused. A lead whose Tipo
        /// is not 0, 1 or 2 is still archived, but with an empty history text.
        /// </summary>
        public GenericSimpleResult Arquivar(long id, Usuario usuario)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            try
            {
                string nomeHistorico = "";

                // Looked up by ID, unlike AlterarStatus, which uses GUID.
                var entity = context.Lead.FirstOrDefault(f => f.ID == id);

                #region COMERCIAL
                if (entity.Tipo == 0) //Comercial
                {
                    // Status 6 at stage 0 is what AlterarStatus leaves after a win or a loss, and
                    // such a lead is not archived here.
                    if (entity.Status == 6)
                    {
                        simpleResult.Message = "Informe o motivo";
                        return simpleResult;
                    }
                    nomeHistorico = "Lead arquivado";
                }
                #endregion

                #region Contrato
                else if (entity.Tipo == 1) //Contrato
                {
                    nomeHistorico = "Lead arquivado";
                }
                #endregion

                #region Implantação
                else if (entity.Tipo == 2) //Implantação
                {
                    nomeHistorico = "Lead arquivado";
                }
                #endregion

                entity.Status = 19;

                #region HISTORICO
                CriaHistorico(entity, nomeHistorico, 2, usuario);
                context.SaveChanges(usuario);
                #endregion

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                simpleResult.Message = Infra.Resource.InnerException.Exception(ex, true);
            }

            return simpleResult;
        }

        /// <summary>
        /// Cria uma agenda
        /// </summary>
        /// <param name="model"></param>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public GenericSimpleResult CriarTarefa(Lead model, Usuario usuario)
        {
            // Creates an Agenda entry for the user and a LeadTarefa linked to it, then logs the
            // task in the lead's history. The Agenda is saved first so its generated ID can fill
            // LeadTarefa.AgendaID. Both saves share one transaction, so a failure in the second
            // leaves neither committed.
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var entity = context.Lead.FirstOrDefault(f => f.ID == model.ID);

                    string titulo = "";
                    // Here model.Tipo is the task kind, not a lead stage, and it picks the title
                    // suffix. Any value other than 0 to 3 leaves the title empty.
                    if (model.Tipo == 0)
                    {
                        titulo = entity.Nome + " - Ligação";
                    }
                    if (model.Tipo == 1)
                    {
                        titulo = entity.Nome + " - Reunião Online";
                    }
                    if (model.Tipo == 2)
                    {
                        titulo = entity.Nome + " - Reunião Presencial";
                    }
                    if (model.Tipo == 3)
                    {
                        titulo = entity.Nome + " - Whatsapp";
                    }

                    // Start and end both use DataInicio, so a task stays within one day. The times
                    // are parsed with TimeSpan.Parse, so '14:30' gives 14 h 30 min.
                    Agenda agenda = new Agenda()
                    {
                        EmpresaID = usuario.EmpresaID,
                        Inclusao = DateTime.Now,
                        Edicao = DateTime.Now,
                        GUID = Guid.NewGuid(),
                        PessoaID = usuario.PessoaID.Value,
                        Titulo = titulo,
                        Inicio = Convert.ToDateTime(model.DataInicio),
                        InicioHora = TimeSpan.Parse(model.DataHoraInicio),
                        Fim = Convert.ToDateTime(model.DataInicio),
                        FimHora = TimeSpan.Parse(model.DataHoraFim),
                        Descricao = model.Observacao
                    };

                    context.Agenda.Add(agenda);

                    // This save assigns agenda.ID, which the LeadTarefa below needs.
                    context.SaveChangesBasic();

                    // The task's start and end are built by joining DataInicio and each time
                    // string with a space and parsing the result as one DateTime.
                    LeadTarefa lead = new LeadTarefa()
                    {
                        LeadID = model.ID,
                        AgendaID = agenda.ID,
                        Inclusao = DateTime.Now,
                        GUID = Guid.NewGuid(),
                        DataHoraInicio = Convert.ToDateTime(model.DataInicio + " " + model.DataHoraInicio),
                        DataHoraFim = Convert.ToDateTime(model.DataInicio + " " + model.DataHoraFim),
                        Tipo = model.Tipo,
                        Descricao = model.Observacao,
                        CriadoPorID = usuario.PessoaID.Value
                    };

                    entity.LeadTarefa.Add(lead);

                    // The history text becomes the title plus the observation, for example 'Nome -
                    // Ligação: texto'.
                    titulo = titulo + ": " + model.Observacao;

                    CriaHistorico(entity, titulo, 2, usuario);

                    context.SaveChanges(usuario);

                    transaction.Commit();

                    simpleResult.Success = true;
                }
                catch (Exception ex)
                {
                    transaction.Dispose();
                    simpleResult.Message = Infra.Resource.InnerException.Exception(ex, true);
                }
            }
            return simpleResult;
        }

        /// <summary>
        /// Stores a standalone Agenda titled with the client's Nome. Fim is forced to equal Inicio,
        /// so the entry covers one day. ClienteID must be set and match an existing Pessoa.
        /// </summary>
        public GenericSimpleResult CriarAgenda(Agenda agenda, Usuario usuario)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            try
            {
                agenda.EmpresaID = usuario.EmpresaID;
                agenda.Inclusao = DateTime.Now;
                agenda.Edicao = DateTime.Now;
                agenda.GUID = Guid.NewGuid();
                var cliente = context.Pessoa.FirstOrDefault(f => f.ID == agenda.ClienteID.Value);
                agenda.Titulo = cliente.Nome;

                agenda.Fim = agenda.Inicio;

                context.Agenda.Add(agenda);

                context.SaveChangesBasic();

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                simpleResult.Message = Infra.Resource.InnerException.Exception(ex, true);
            }

            return simpleResult;
        }

        /// <summary>
        /// Only adds a LeadHistorico to the lead's collection, and nothing is stored until the
        /// caller saves. Callers in this class use tipo 0 for a name change, 1 for a comment, 2 for
        /// status, archive and task, and 3 for an implantador change. The user must have a
        /// PessoaID.
        /// </summary>
        public void CriaHistorico(Lead lead, string descricao, byte tipo, Usuario usuario)
        {
            LeadHistorico leadHistorico = new LeadHistorico();

            leadHistorico.CriadoPorID = usuario.PessoaID.Value;
            leadHistorico.Descricao = descricao;
            leadHistorico.Edicao = DateTime.Now;
            leadHistorico.Inclusao = DateTime.Now;
            leadHistorico.Tipo = tipo;

            lead.LeadHistorico.Add(leadHistorico);
        }

        /// <summary>
        /// Seeds demo data in another database. It looks up the demo user's database name through
        /// the central context and opens a separate EntitiesContext on it. It then opens or reuses
        /// a web Caixa and records a sangria and a suprimento. For each of four estabelecimentos it
        /// adds 30 rounds of a receivable, a payable and two sales, closing some sales against the
        /// caixa, and finally closes the caixa.
        /// </summary>
        public GenericSimpleResult CriarDadosFicticios()
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();

            // The same connection string serves the central lookup and, with the database name
            // returned by GetNomeBanco, builds the connection for contextLocal through
            // Configuracao.GetConexao.
            string ctn = ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString;
            EntitiesCentralContext ctx = new EntitiesCentralContext(ctn);
            string emailDemo = "usuario.demo@demo.example";
            string nomeBanco = ctx.GetNomeBanco(emailDemo);

            // Every write below goes through contextLocal, not the repository's own context.
            var contextLocal = new EntitiesContext(Infra.Information.Configuracao.GetConexao(ctn, nomeBanco));

            try
            {
                // Fixed row IDs in the demo database. These rows must exist there for the records
                // below to be created.
                int empresaID = 2021;
                int precoDefaultID = 1029;

                int contaFinanceiraID = 1095;
                int frenteCaixaWebId = 1080;
                int centroResultadoID = 10;
                int estabelecimentoOnlineID = 20034;

                int pessoaIdDemo = 103990;

                List<long> pessoaIds = new List<long>()
                {
                    104000,
                    104118,
                    104122,
                    104168,
                    104235
                };

                // estabelecimentoOnlineID is one of the four, and only its sales are closed
                // against the web caixa.
                List<long> estabelecimentoIds = new List<long>()
                {
                    20033,
                    estabelecimentoOnlineID,
                    20036,
                    20037
                };

                List<long> planoContaReceitaIds = new List<long>()
                {
                    158,
                    159,
                    162,
                };

                List<long> planoContaDespesaIds = new List<long>()
                {
                    168,
                    169,
                    171,
                    172
                };

                List<int> formaPagamentoIds = new List<int>()
                {
                    2066,
                    2067,
                };

                List<long> itemIds = new List<long>()
                {
                    52142,
                    52143,
                    52144,
                    52149,
                    52154,
                    52214,
                    52215,
                    52216,
                    52225,
                    52275,
                };

                // One Random drives every amount and pick. Next(a, b) excludes b, so Next(30, 200)
                // yields 30 to 199 and Next(list.Count) yields any valid index.
                Random _random = new Random();

                // The demo user is tracked by contextLocal. Its EstabelecimentoID is switched to
                // each estabelecimento inside the loop before the repository calls, and set back
                // to the online one at the end.
                var usuario = contextLocal.Users.FirstOrDefault(f => f.Email == emailDemo);
                usuario.EstabelecimentoID = estabelecimentoOnlineID;

                // An open caixa (Conclusao null) of the web frente for the demo person is reused
                // if one exists.
                var caixaWeb = contextLocal.Caixa.Include(i => i.ContaFinanceira).Include(i => i.ContaFinanceiroDestino).FirstOrDefault(f => f.FrenteCaixaID == frenteCaixaWebId && f.PessoaID == pessoaIdDemo && f.Conclusao == null);

                if (caixaWeb == null)
                {
                    // Otherwise a caixa is created and opened now. InicioHora is the current time
                    // of day, obtained by formatting to HH:mm:ss and parsing back.
                    caixaWeb = new Caixa()
                    {
                        Inclusao = DateTime.Now,
                        Edicao = DateTime.Now,
                        GUID = Guid.NewGuid(),
                        EmpresaID = empresaID,
                        EstabelecimentoID = estabelecimentoOnlineID,
                        FrenteCaixaID = frenteCaixaWebId,
                        ContaFinanceiraID = 1105,
                        Inicio = DateTime.Now,
                        InicioHora = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss")),
                        PessoaID = pessoaIdDemo
                    };

                    contextLocal.Caixa.Add(caixaWeb);
                    contextLocal.SaveChangesBasic();

                    // The new caixa is reloaded with the same Includes, so ContaFinanceira and
                    // ContaFinanceiroDestino are loaded just as in the reused case.
                    caixaWeb = contextLocal.Caixa.Include(i => i.ContaFinanceira).Include(i => i.ContaFinanceiroDestino).FirstOrDefault(f => f.ID == caixaWeb.ID);
                }

                #region CRIA SANGRIA E SUPRIMENTO NO CAIXA
                // The sangria names contaFinanceiraID as destination, and the suprimento below
                // names it as origin. Each amount is a random 30 to 199.
                TransferenciaConta transferenciaConta = new TransferenciaConta()
                {
                    Data = DateTime.Now,
                    Valor = _random.Next(30, 200),
                    ContaFinanceiraDestinoID = contaFinanceiraID,
                    CaixaID = caixaWeb.ID,
                    Observacao = "Sangria"
                };

                CaixaRepository caixaRepository = new CaixaRepository(contextLocal);

                caixaRepository.Sangria(transferenciaConta, usuario, 0, false, false);

                TransferenciaConta transferenciaConta2 = new TransferenciaConta()
                {
                    Data = DateTime.Now,
                    Valor = _random.Next(30, 200),
                    ContaFinanceiraOrigemID = contaFinanceiraID,
                    CaixaID = caixaWeb.ID,
                    Observacao = "Suprimento"
                };

                caixaRepository.Suprimento(transferenciaConta2, usuario, 0, false);
                #endregion

                MovimentoRepository movimentoRepository = new MovimentoRepository(contextLocal);
                // Four estabelecimentos times 30 rounds gives 120 receivables, 120 payables and
                // 240 sales per run.
                foreach (var estabelecimentoFor in estabelecimentoIds)
                {
                    usuario.EstabelecimentoID = estabelecimentoFor;

                    for (int i = 0; i < 30; i++)
                    {
                        #region INSERE CONTA A RECEBER
                        // Amounts run from 10 to 999, and due dates fall 1 to 9 days ahead. The
                        // first 15 rounds (i < 15) are created paid, with Situacao 1 and one
                        // ContaPagamento for the full amount. The other 15 stay at Situacao 0.
                        int valorReceber = _random.Next(10, 1000);

                        Conta contaReceber = new Conta()
                        {
                            EmpresaID = empresaID,
                            EstabelecimentoID = estabelecimentoFor,
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            Emissao = DateTime.Now,
                            Tipo = (int)Enumerador.Financeiro.ContaTipo.ContaReceber,//RECEBER
                            PessoaID = pessoaIds[_random.Next(pessoaIds.Count)],
                            PessoaNome = " ",
                            CentroResultadoID = centroResultadoID,
                            PlanoContaID = planoContaReceitaIds[_random.Next(planoContaReceitaIds.Count)],
                            Situacao = 0,
                            Parcela = 1,
                            Parcelas = 1,
                            Vencimento = DateTime.Now.AddDays(_random.Next(1, 10)),
                            Valor = valorReceber,
                            Total = valorReceber
                        };

                        // A single rateio carries the whole amount. ContaID is read from a Conta
                        // that is not saved yet, so it still holds its default; the link is made
                        // by adding to the ContaRateio collection.
                        contaReceber.ContaRateio.Add(new ContaRateio()
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            CentroResultadoID = contaReceber.CentroResultadoID,
                            PlanoContaID = contaReceber.PlanoContaID.Value,
                            Valor = valorReceber,
                            ContaID = contaReceber.ID,
                            EstabelecimentoID = contaReceber.EstabelecimentoID
                        });

                        if (i < 15)
                        {
                            contaReceber.Situacao = 1;
                            contaReceber.ContaPagamento.Add(new ContaPagamento()
                            {
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                GUID = Guid.NewGuid(),
                                Data = DateTime.Now,
                                Valor = valorReceber,
                                Total = valorReceber,
                                FormaPagamentoID = formaPagamentoIds[_random.Next(formaPagamentoIds.Count)],
                                ContaFinanceiraID = contaFinanceiraID,
                                ContaID = contaReceber.ID,
                            });
                        }
                        // The contas are only added here. They are written by a later save on
                        // contextLocal, at the latest the final SaveChangesBasic.
                        contextLocal.Conta.Add(contaReceber);
                        #endregion

                        #region INSERE CONTA A PAGAR
                        int valorPagar = _random.Next(10, 1000);

                        Conta contaPagar = new Conta()
                        {
                            EmpresaID = empresaID,
                            EstabelecimentoID = estabelecimentoFor,
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            Emissao = DateTime.Now,
                            Tipo = (int)Enumerador.Financeiro.ContaTipo.ContaPagar,//PAGAR
                            PessoaID = pessoaIds[_random.Next(pessoaIds.Count)],
                            PessoaNome = " ",
                            CentroResultadoID = centroResultadoID,
                            PlanoContaID = planoContaDespesaIds[_random.Next(planoContaDespesaIds.Count)],
                            Situacao = 0,
                            Parcela = 1,
                            Parcelas = 1,
                            Vencimento = DateTime.Now.AddDays(_random.Next(1, 10)),
                            Valor = valorPagar,
                            Total = valorPagar
                        };

                        contaPagar.ContaRateio.Add(new ContaRateio()
                        {
                            Inclusao = DateTime.Now,
                            Edicao = DateTime.Now,
                            GUID = Guid.NewGuid(),
                            CentroResultadoID = contaPagar.CentroResultadoID,
                            PlanoContaID = contaPagar.PlanoContaID.Value,
                            Valor = valorPagar,
                            ContaID = contaPagar.ID,
                            EstabelecimentoID = contaPagar.EstabelecimentoID
                        });

                        if (i < 15)
                        {
                            contaPagar.Situacao = 1;
                            contaPagar.ContaPagamento.Add(new ContaPagamento()
                            {
                                Inclusao = DateTime.Now,
                                Edicao = DateTime.Now,
                                GUID = Guid.NewGuid(),
                                Data = DateTime.Now,
                                Valor = valorPagar,
                                Total = valorPagar,
                                FormaPagamentoID = formaPagamentoIds[_random.Next(formaPagamentoIds.Count)],
                                ContaFinanceiraID = contaFinanceiraID,
                                ContaID = contaPagar.ID,
                            });
                        }

                        contextLocal.Conta.Add(contaPagar);
                        #endregion

                        #region INSERE MOVIMENTO DE VENDA DELIVERY
                        // Sale with Modalidade 0, dated 1 to 9 days ahead. Each of its two items
                        // costs Qde 1 to 5 times Valor 5 to 19, so 3 times 12 gives 36. The sale
                        // total is the sum of both items and is paid with one form for the full
                        // amount.
                        var movimentoVenda = new Movimento()
                        {
                            Modalidade = 0,
                            Emissao = DateTime.Now.AddDays(_random.Next(1, 10)),
                            EmpresaID = empresaID,
                            EstabelecimentoID = estabelecimentoFor,
                            PessoaID = pessoaIds[_random.Next(pessoaIds.Count)],
                            PessoaNome = " ",
                            PrecoID = precoDefaultID,
                            VendedorID = usuario.PessoaID.Value,
                            Natureza = -1,
                            Origem = 1
                        };

                        MovimentoItem movimentoVendaItem = new MovimentoItem()
                        {
                            GUID = Guid.NewGuid(),
                            Sequencial = 1,
                            ItemID = itemIds[_random.Next(itemIds.Count)],
                            Qde = _random.Next(1, 6),
                            Valor = _random.Next(5, 20)
                        };
                        movimentoVendaItem.ValorBruto = movimentoVendaItem.Qde * movimentoVendaItem.Valor;
                        movimentoVendaItem.ValorTotal = movimentoVendaItem.ValorBruto;

                        movimentoVenda.MovimentoItem.Add(movimentoVendaItem);

                        MovimentoItem movimentoVendaItem2 = new MovimentoItem()
                        {
                            GUID = Guid.NewGuid(),
                            Sequencial = 2,
                            ItemID = itemIds[_random.Next(itemIds.Count)],
                            Qde = _random.Next(1, 6),
                            Valor = _random.Next(5, 20)
                        };
                        movimentoVendaItem2.ValorBruto = movimentoVendaItem2.Qde * movimentoVendaItem2.Valor;
                        movimentoVendaItem2.ValorTotal = movimentoVendaItem2.ValorBruto;

                        movimentoVenda.MovimentoItem.Add(movimentoVendaItem2);

                        decimal valorTotalVenda = movimentoVenda.MovimentoItem.Sum(s => s.ValorTotal);

                        movimentoVenda.MovimentoFormaPagamento.Add(new MovimentoFormaPagamento()
                        {
                            FormaPagamentoID = formaPagamentoIds[_random.Next(formaPagamentoIds.Count)],
                            Valor = valorTotalVenda
                        });

                        movimentoVenda.SubTotal = valorTotalVenda;
                        movimentoVenda.Total = valorTotalVenda;

                        // The flags are passed to SalvarVenda as they stand. The first one is true
                        // here and false in CriarDadosFicticiosPDV.
                        movimentoRepository.SalvarVenda(movimentoVenda, usuario, true, true, true, false, true, null);

                        // Only the first 20 rounds at the online estabelecimento close their sales
                        // against the web caixa. That is 40 sales per run; the other 200 are saved
                        // but not closed by this method.
                        if (i < 20 && estabelecimentoFor == estabelecimentoOnlineID)
                        {
                            movimentoVenda.CaixaID = caixaWeb.ID;
                            movimentoRepository.VendaFechar(movimentoVenda, usuario, 0, true, false, false);
                        }
                        #endregion

                        #region INSERE MOVIMENTO DE VENDA NONDELIVERY

                        // Sale with Modalidade 0 replaced by 3 and Status 0. PrevisaoEntrega falls
                        // 60 to 999 minutes after an Emissao that is itself 1 to 9 days ahead.
                        // Items and payment follow the same rule as the sale above.
                        var movimentoVendaNonDelivery = new Movimento()
                        {
                            Modalidade = 3,
                            Emissao = DateTime.Now.AddDays(_random.Next(1, 10)),
                            EmpresaID = empresaID,
                            EstabelecimentoID = estabelecimentoFor,
                            PessoaID = pessoaIds[_random.Next(pessoaIds.Count)],
                            PessoaNome = " ",
                            PrecoID = precoDefaultID,
                            VendedorID = usuario.PessoaID.Value,
                            Natureza = -1,
                            Status = 0,
                            Origem = 1
                        };
                        movimentoVendaNonDelivery.PrevisaoEntrega = movimentoVendaNonDelivery.Emissao.AddMinutes(_random.Next(60, 1000));

                        MovimentoItem movimentoConsumo = new MovimentoItem()
                        {
                            GUID = Guid.NewGuid(),
                            Sequencial = 1,
                            ItemID = itemIds[_random.Next(itemIds.Count)],
                            Qde = _random.Next(1, 6),
                            Valor = _random.Next(5, 20)
                        };
                        movimentoConsumo.ValorBruto = movimentoConsumo.Qde * movimentoConsumo.Valor;
                        movimentoConsumo.ValorTotal = movimentoConsumo.ValorBruto;

                        movimentoVendaNonDelivery.MovimentoItem.Add(movimentoConsumo);

                        MovimentoItem movimentoConsumo2 = new MovimentoItem()
                        {
                            GUID = Guid.NewGuid(),
                            Sequencial = 2,
                            ItemID = itemIds[_random.Next(itemIds.Count)],
                            Qde = _random.Next(1, 6),
                            Valor = _random.Next(5, 20)
                        };
                        movimentoConsumo2.ValorBruto = movimentoConsumo2.Qde * movimentoConsumo2.Valor;
                        movimentoConsumo2.ValorTotal = movimentoConsumo2.ValorBruto;

                        movimentoVendaNonDelivery.MovimentoItem.Add(movimentoConsumo2);

                        decimal valorTotalVenda2 = movimentoVendaNonDelivery.MovimentoItem.Sum(s => s.ValorTotal);

                        movimentoVendaNonDelivery.MovimentoFormaPagamento.Add(new MovimentoFormaPagamento()
                        {
                            FormaPagamentoID = formaPagamentoIds[_random.Next(formaPagamentoIds.Count)],
                            Valor = valorTotalVenda2
                        });

                        movimentoVendaNonDelivery.SubTotal = valorTotalVenda2;
                        movimentoVendaNonDelivery.Total = valorTotalVenda2;

                        movimentoRepository.SalvarVenda(movimentoVendaNonDelivery, usuario, true, true, true, false, true, null);

                        if (i < 20 && estabelecimentoFor == estabelecimentoOnlineID)
                        {
                            movimentoVendaNonDelivery.CaixaID = caixaWeb.ID;
                            movimentoRepository.VendaFechar(movimentoVendaNonDelivery, usuario, 0, true, false, false);
                        }
                        #endregion
                    }
                }

                //Fechar Caixa
                caixaWeb.ContaFinanceiroDestinoID = contaFinanceiraID;
                // The closing time is the current time of day plus 300 minutes, formatted as
                // HH:mm:ss and parsed back, so it wraps past midnight: 22:00 gives 03:00.
                caixaWeb.Conclusao = DateTime.Now;
                caixaWeb.ConclusaoHora = TimeSpan.Parse(DateTime.Now.AddMinutes(300).ToString("HH:mm:ss"));

                // EstabelecimentoID goes back to the online estabelecimento, where the caixa was
                // opened, before the caixa is closed.
                usuario.EstabelecimentoID = estabelecimentoOnlineID;
                caixaRepository.FecharCaixa(caixaWeb, usuario, 0);

                // The final save writes anything still pending on contextLocal, such as contas
                // added after the last inner save.
                contextLocal.SaveChangesBasic();

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                simpleResult.Message = InnerException.Exception(ex, true);
            }

            return simpleResult;
        }

        /// <summary>
        /// Adds 100 random sales to the current user's company and estabelecimento through the
        /// repository's own context, but only when the company GUID matches the fixed demo GUID.
        /// People and items are looked up by fixed GUIDs for every sale, and each sale gets a
        /// random marketplace type and atendimento type.
        /// </summary>
        public GenericSimpleResult CriarDadosFicticiosPDV(Usuario usuario)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();

            try
            {
                Guid CLIENTEDADOSFICTICIOS = Guid.Parse("2BFAEE23-5D81-46E5-A37C-DCF19126452E");

                // Any other company is refused before anything is written.
                if (usuario.Empresa.GUID != CLIENTEDADOSFICTICIOS)
                {
                    simpleResult.Message = "Empresa não é a demo";
                    return simpleResult;
                }

                int precoDefaultID = 1029;

                List<Guid> pessoaUIDs = new List<Guid>()
                {
                    Guid.Parse("B02A1FB0-16FE-46CA-B5B1-93090FB77BFE"),
                    Guid.Parse("E980E566-945C-4753-B034-38A39088BE0D"),
                    Guid.Parse("7169F1F9-0CC5-4C7B-94B8-961D49AA1ABE"),
                    Guid.Parse("CAE08432-A033-4A7F-8751-B04C92DC57AF"),
                    Guid.Parse("DAD097AF-CEAB-45EA-93D2-C46A8B1A4D86"),
                };

                List<Guid> itemUIDs = new List<Guid>()
                {
                    Guid.Parse("0B9163AE-6E8A-43E0-881B-2A974D86C609"),
                    Guid.Parse("B447C89F-B858-4B47-82A1-704EA723DAEB"),
                    Guid.Parse("96B0A616-43C5-484D-9AEC-1CDEFF80820B"),
                    Guid.Parse("4C6E406D-33F7-4FC5-9C57-CCF03551670C"),
                    Guid.Parse("D1709988-AB98-47A6-9F16-A2292BB04365"),
                    Guid.Parse("72D614B6-3735-4A8D-8110-01165EC6E516"),
                    Guid.Parse("7EF0993E-14CC-4FF5-B6D4-73183D765973"),
                    Guid.Parse("1957401D-3107-4B8D-B680-BF224EDF92FE"),
                    Guid.Parse("43A3B2C5-86F5-4F95-9631-1D6BDECBACA1"),
                    Guid.Parse("FBACA4E7-FD20-40C7-B3FA-115391F9F352"),
                };

                List<byte> MarketPlaceTipos = new List<byte>()
                {
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Pdv,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Aiqfome,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Zedelivery,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Keeta,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.NeemO,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.AnotaAi,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Ifood,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.Rappi,
                    (byte)Enumerador.Movimentacao.MarketPlaceTipo.LoggiFood
                };

                List<byte> AtendimentoTipos = new List<byte>()
                {
                    (byte)Enumerador.Movimentacao.AtendimentoTipo.Viagem,
                    (byte)Enumerador.Movimentacao.AtendimentoTipo.Balcao
                };

                Random _random = new Random();

                MovimentoRepository movimentoRepository = new MovimentoRepository(context);
                // Each sale has two items of Qde 1 to 5 and Valor 5 to 19, with Total equal to
                // their sum. Origem is 0 here against 1 in CriarDadosFicticios, and no payment
                // form is added.
                for (int i = 0; i < 100; i++)
                {
                    var movimentoVenda = new Movimento();
                    movimentoVenda.Modalidade = 3;
                    movimentoVenda.Emissao = DateTime.Now;
                    movimentoVenda.PrevisaoEntrega = DateTime.Now.AddMinutes(_random.Next(10, 60));
                    movimentoVenda.EmpresaID = usuario.EmpresaID;
                    movimentoVenda.EstabelecimentoID = usuario.EstabelecimentoID;

                    var guidPessoa = pessoaUIDs[_random.Next(pessoaUIDs.Count)];
                    // One query runs per pick, so every GUID in the list must exist in the user's
                    // database.
                    var pessoa = context.Pessoa.FirstOrDefault(f => f.GUID == guidPessoa);
                    movimentoVenda.PessoaID = pessoa.ID;
                    movimentoVenda.PessoaNome = pessoa.Nome;

                    movimentoVenda.PrecoID = precoDefaultID;
                    movimentoVenda.VendedorID = usuario.PessoaID.Value;
                    movimentoVenda.Natureza = -1;
                    movimentoVenda.Status = 0;
                    movimentoVenda.Origem = 0;

                    MovimentoItem movimentoConsumo = new MovimentoItem();
                    movimentoConsumo.GUID = Guid.NewGuid();
                    movimentoConsumo.Sequencial = 1;
                    var itemGuid1 = itemUIDs[_random.Next(itemUIDs.Count)];
                    var item1 = context.Item.FirstOrDefault(f => f.GUID == itemGuid1);
                    movimentoConsumo.ItemID = item1.ID;
                    movimentoConsumo.Qde = _random.Next(1, 6);
                    movimentoConsumo.Valor = _random.Next(5, 20);
                    movimentoConsumo.ValorBruto = movimentoConsumo.Qde * movimentoConsumo.Valor;
                    movimentoConsumo.ValorTotal = movimentoConsumo.ValorBruto;

                    movimentoVenda.MovimentoItem.Add(movimentoConsumo);

                    MovimentoItem movimentoConsumo2 = new MovimentoItem();
                    movimentoConsumo2.GUID = Guid.NewGuid();
                    movimentoConsumo2.Sequencial = 2;
                    var itemGuid2 = itemUIDs[_random.Next(itemUIDs.Count)];
                    var item2 = context.Item.FirstOrDefault(f => f.GUID == itemGuid2);
                    movimentoConsumo2.ItemID = item2.ID;
                    movimentoConsumo2.Qde = _random.Next(1, 6);
                    movimentoConsumo2.Valor = _random.Next(5, 20);
                    movimentoConsumo2.ValorBruto = movimentoConsumo2.Qde * movimentoConsumo2.Valor;
                    movimentoConsumo2.ValorTotal = movimentoConsumo2.ValorBruto;

                    movimentoVenda.MovimentoItem.Add(movimentoConsumo2);

                    decimal valorTotalVenda = movimentoVenda.MovimentoItem.Sum(s => s.ValorTotal);

                    movimentoVenda.SubTotal = valorTotalVenda;
                    movimentoVenda.Total = valorTotalVenda;

                    // Picks are uniform over the lists: each of the nine marketplace types has
                    // chance 1 in 9, and each atendimento type 1 in 2.
                    movimentoVenda.MarketPlaceTipo = MarketPlaceTipos[_random.Next(MarketPlaceTipos.Count)];
                    movimentoVenda.AtendimentoTipo = AtendimentoTipos[_random.Next(AtendimentoTipos.Count)];

                    // The first flag is false here, and the sale is not closed afterwards.
                    movimentoRepository.SalvarVenda(movimentoVenda, usuario, false, true, true, false, true, null);
                }

                // The final save writes anything SalvarVenda left pending on the shared context.
                context.SaveChangesBasic();

                simpleResult.Success = true;
            }
            catch (Exception ex)
            {
                simpleResult.Message = InnerException.Exception(ex, true);
            }

            return simpleResult;

        }

        /// <summary>
        /// Sends text through BWSService to a person's first contact with Tipo 2, after stripping
        /// special characters and removing '+55'. Success becomes true only when such a contact
        /// exists and the send succeeds. A person without one returns Success false with an empty
        /// message. Salvar and AlterarImplantador call this and ignore the result.
        /// </summary>
        public GenericSimpleResult EnviarMensagem(long pessoaId, string conteudo)
        {
            GenericSimpleResult simpleResult = new GenericSimpleResult();
            try
            {
                // The person must exist. A missing ID throws inside the try, and the error text
                // becomes the message.
                var pessoaContato = context.Pessoa.FirstOrDefault(f => f.ID == pessoaId).PessoaContato.FirstOrDefault(f => f.Tipo == 2);
                if (pessoaContato != null)
                {
                    string ano = pessoaContato.Descricao;
                    ano = Caracteres.RemoverCaracteresEspeciais(ano, true);
                    if (ano.StartsWith("+55"))
                    {
                        ano = ano.Replace("+55", "");
                    }

                    string linkBWS = "http://203.0.113.10:3020";
                    string msgApiKey = "YOUR_BWS_INSTANCE_ID";

                    var result = new Integration.Message.BWSService().EnviarMensagem(linkBWS, msgApiKey, ano, conteudo);
                    if (!result.Success)
                    {
                        simpleResult.Message = "Erro ao enviar mensagem pelo whatsapp: " + result.Message;
                        return simpleResult;
                    }

                    simpleResult.Success = true;
                }
                else
                {
                    simpleResult.Message = "";
                }
            }
            catch (Exception ex)
            {
                // The error text is built with false, as in Salvar, while the other methods in
                // this class pass true.
                simpleResult.Message = Infra.Resource.InnerException.Exception(ex, false);
            }
            

            return simpleResult;
        }
    }
}
