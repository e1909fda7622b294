/*
 * Manages Fluxo records (demands with comments, attachments and a history trail) through the
 * shared EntitiesContext. Salvar validates input and either inserts a new record through the
 * inherited Novo or merges edits into the stored entity, diffing its child comments and
 * attachments against the submitted lists. AlterarStatus moves a record between statuses according
 * to its Modelo and the requested status, and Arquivar parks a record in status 5. Edits, status
 * changes and archiving record FluxoHistorico entries through CriaHistorico, which only attaches
 * them to the in-memory entity, so each caller saves afterwards. Discord webhook posts
 * (DiscordService) and WhatsApp messages (MensageriaRepository) are sent after Novo or the save
 * call, and every public operation reports exceptions in a GenericSimpleResult instead of
 * throwing.
 */
using Infra.Resource;
using Integration;
using Integration.Message;
using Models;
using Models.dbo;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Configuracao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Repository.Gerencia
{
    /// <summary>
    /// All queries and saves go through the context handed to the base GenericRepository, so
    /// helpers created here (MensageriaRepository) share the same unit of work.
    /// </summary>
    public class FluxoRepository : GenericRepository<Fluxo>
    {
        public FluxoRepository(EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns every Fluxo except status 5, the value Arquivar assigns, newest ID first.
        /// </summary>
        public List<Fluxo> GetDadosSemArquivado()
        {
            // ToList materializes the result, so the query runs here and not when the caller
            // enumerates.
            return context.Fluxo.Where(w => w.Status != 5).OrderByDescending(o => o.ID).ToList();
        }

        /// <summary>
        /// Saves a Fluxo from form input: ID 0 inserts, any other ID updates the stored row with
        /// that ID. Success is false with a message on the first missing required field or on any
        /// exception, and true only after the whole branch completes.
        /// </summary>
        public GenericSimpleResult Salvar(Fluxo model, Usuario usuario)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                // Validation order decides which message the caller sees (title, then date, then
                // time), and no data is touched before all three pass.
                if (string.IsNullOrEmpty(model.Titulo))
                {
                    ret.Message = "Campo Título Obrigatório";
                    return ret;
                }

                if (string.IsNullOrEmpty(model.DataAtendimento))
                {
                    ret.Message = "Campo Data Obrigatório";
                    return ret;
                }

                if (string.IsNullOrEmpty(model.HoraAtendimento))
                {
                    ret.Message = "Campo Hora Obrigatório";
                    return ret;
                }

                // Insert path: fills server-side fields that the form does not carry before Novo
                // persists the graph.
                if (model.ID == 0)
                {
                    // PessoaID is nullable and read with .Value here and throughout, so a user
                    // without it raises InvalidOperationException, which the catch below turns
                    // into the returned message.
                    model.PessoaCriadoID = usuario.PessoaID.Value;

                    // Comments and attachments arriving with a new record get their stamps here
                    // because they are inserted together with the parent.
                    foreach (var item in model.FluxoComentario)
                    {
                        item.Inclusao = DateTime.Now;
                        item.CriadoPorID = usuario.PessoaID.Value;
                    }

                    foreach (var item in model.FluxoAnexo)
                    {
                        item.Inclusao = DateTime.Now;
                        item.Edicao = DateTime.Now;
                        item.GUID = Guid.NewGuid();
                    }

                    // For Modelo 0 a new record starts in status 2; for other Modelo values the
                    // incoming Status is kept.
                    if (model.Modelo == 0)
                    {
                        model.Status = 2;
                    }

                    // When no attendant was chosen, the creating user becomes the attendant.
                    if (model.PessoaAtendenteID == null)
                    {
                        model.PessoaAtendenteID = usuario.PessoaID.Value;
                    }

                    // Date and time strings are joined with a space and parsed by
                    // Convert.ToDateTime in the current culture, e.g. a date string plus "14:30"
                    // becomes one DateTime; an unparsable pair throws FormatException.
                    model.DataHora = Convert.ToDateTime(model.DataAtendimento + " " + model.HoraAtendimento);

                    // EmpresaID always comes from the logged-in user, never from the form.
                    model.EmpresaID = usuario.EmpresaID;

                    // Registers the responsible phone as a contact (Tipo 2) on the client Pessoa,
                    // only when client, name and phone are all present and none of that Pessoa's
                    // contacts already has this phone as Descricao. The phone is the match key, so
                    // a new name on a known number is not stored.
                    if (model.PessoaClienteID != null && !String.IsNullOrEmpty(model.ClienteResponsavel) && !String.IsNullOrEmpty(model.ClienteResponsavelTelefone))
                    {
                        var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaClienteID.Value);

                        var contato = pessoa.PessoaContato.FirstOrDefault(f => f.Descricao == model.ClienteResponsavelTelefone);

                        if (contato == null)
                        {
                            contato = new PessoaContato();
                            contato.Inclusao = DateTime.Now;
                            contato.Edicao = DateTime.Now;
                            contato.GUID = Guid.NewGuid();
                            contato.PessoaID = model.PessoaClienteID.Value;
                            contato.Descricao = model.ClienteResponsavelTelefone;
                            contato.Observacao = model.ClienteResponsavel;
                            contato.Tipo = 2;

                            // Added through the navigation collection, so it is written by the
                            // next save of this context together with the Fluxo.
                            pessoa.PessoaContato.Add(contato);
                        }
                    }

                    // Novo runs before the notifications, so the model.ID shown in the messages is
                    // whatever value Novo leaves on the model.
                    Novo(model, usuario);

                    // Builds a Markdown-style message (double asterisks for bold) for the
                    // new-demand webhook: ID, title, creator and, when set, the client name.
                    StringBuilder dscrd = new StringBuilder();
                    dscrd.AppendLine("**NOVA DEMANDA**");
                    dscrd.AppendLine("Ticket: " + model.ID.ToString());
                    dscrd.AppendLine("Título: " + model.Titulo);
                    dscrd.AppendLine("Criado por: " + usuario.Pessoa.ApelidoOuNome);

                    if (model.PessoaClienteID != null)
                    {
                        // The client Pessoa is read again after Novo only to put its ApelidoOuNome
                        // in the message.
                        var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == model.PessoaClienteID.Value);
                        dscrd.AppendLine("Cliente: " + pessoa.ApelidoOuNome);
                    }
                    dscrd.AppendLine("--------------------------------------------------------------------------");

                    // Tipo 0 is labelled Bug and any other value Melhoria; the label becomes the
                    // webhook title.
                    var titulo = model.Tipo == 0 ? "Bug" : "Melhoria";
                    var service = new DiscordService();
                    service.Enviar("https://discord.com/api/webhooks/FLUXO_WEBHOOK_ID/FLUXO_WEBHOOK_TOKEN", "https://cdn-icons-png.flaticon.com/512/169/169780.png", titulo, dscrd.ToString());

                    // The WhatsApp message depends only on a phone being present, independently of
                    // the contact registration above.
                    if (!string.IsNullOrEmpty(model.ClienteResponsavelTelefone))
                    {
                        string msg = string.Format("Novo ticket criado para a sua demanda #{0}[{1}] , neste momento esta em processo de análise, em breve traremos atualizações.", model.ID, model.Titulo);

                        MensageriaRepository ri = new MensageriaRepository(context);
                        // MensageriaRepository is built on this same context.
                        ri.EnviarWhatsapp(model.ClienteResponsavelTelefone, msg, usuario);
                    }
                }
                else
                {
                    // Update path: loads the tracked entity and writes a type-0 history entry for
                    // each changed title, description or responsible name before overwriting them,
                    // so the old values are still available for the text.
                    var entity = ObterPorId(model.ID);

                    if (entity.Titulo != model.Titulo)
                    {
                        CriaHistorico(entity, "Título alterado de " + entity.Titulo + " para " + model.Titulo, 0, usuario);
                    }

                    if (entity.Descricao != model.Descricao)
                    {
                        CriaHistorico(entity, "Descrição alterado de " + entity.Descricao + " para " + model.Descricao, 0, usuario);
                    }

                    if (entity.ClienteResponsavel != model.ClienteResponsavel)
                    {
                        CriaHistorico(entity, "Responsável alterado de " + entity.ClienteResponsavel + " para " + model.ClienteResponsavel, 0, usuario);
                    }

                    // Only these scalar fields are copied; Status, DataHora, the creator and
                    // EmpresaID are not taken from the model, so an edit cannot change them.
                    entity.Titulo = model.Titulo;
                    entity.Descricao = model.Descricao;
                    entity.ClienteResponsavel = model.ClienteResponsavel;
                    entity.ClienteResponsavelTelefone = model.ClienteResponsavelTelefone;
                    entity.Modelo = model.Modelo;
                    entity.Ambiente = model.Ambiente;
                    entity.BugTipo = model.BugTipo;
                    entity.Prioridade = model.Prioridade;
                    entity.Tipo = model.Tipo;
                    entity.Destino = model.Destino;
                    entity.PessoaAtendenteID = model.PessoaAtendenteID;
                    entity.PessoaClienteID = model.PessoaClienteID;

                    // Comentario

                    for (int i = entity.FluxoComentario.Count - 1; i >= 0; i--)
                    {
                        // Deletes stored comments whose ID is absent from the submitted list; the
                        // loop runs backwards so that, if removal also drops the item from the
                        // navigation collection, the indexes still to be visited stay valid.
                        if (model.FluxoComentario.All(x => x.ID != entity.FluxoComentario.ElementAt(i).ID))
                        {
                            context.FluxoComentario.Remove(entity.FluxoComentario.ElementAt(i));
                        }
                    }

                    // Applies the submitted comments: ID 0 creates a new comment, a known ID
                    // updates the matching stored one, and an ID not found on this entity yields
                    // null and is skipped.
                    foreach (var item in model.FluxoComentario)
                    {
                        var entityChild = item.ID == 0 ? (new FluxoComentario()) : entity.FluxoComentario.FirstOrDefault(x => x.ID == item.ID);

                        if (entityChild != null)
                        {
                            entityChild.FluxoID = model.ID;
                            // Inclusao is reset to now on every save, for existing comments too,
                            // and their text is replaced.
                            entityChild.Inclusao = DateTime.Now;
                            entityChild.Descricao = item.Descricao;

                            if (item.ID == 0)
                            {
                                entityChild.CriadoPorID = usuario.PessoaID.Value;
                            }

                            // Each new comment is also logged as a type-1 history entry with its
                            // text, then attached to the entity.
                            if (item.ID == 0)
                            {
                                CriaHistorico(entity, item.Descricao, 1, usuario);
                                entity.FluxoComentario.Add(entityChild);
                            }
                        }
                    }

                    // Anexo

                    for (int i = entity.FluxoAnexo.Count - 1; i >= 0; i--)
                    {
                        // Attachments follow the same rule as comments: stored ones missing from
                        // the submitted list are deleted, walking from the end.
                        if (model.FluxoAnexo.All(x => x.ID != entity.FluxoAnexo.ElementAt(i).ID))
                        {
                            context.FluxoAnexo.Remove(entity.FluxoAnexo.ElementAt(i));
                        }
                    }

                    foreach (var item in model.FluxoAnexo)
                    {
                        // New attachments (ID 0) get a GUID and Inclusao; existing ones only get
                        // the new path and Edicao.
                        var entityChild = item.ID == 0 ? (new FluxoAnexo()) : entity.FluxoAnexo.FirstOrDefault(x => x.ID == item.ID);

                        if (entityChild != null)
                        {
                            entityChild.FluxoID = model.ID;
                            entityChild.Edicao = DateTime.Now;
                            entityChild.Caminho = item.Caminho;

                            if (item.ID == 0)
                            {
                                entityChild.GUID = Guid.NewGuid();
                                entityChild.Inclusao = DateTime.Now;
                                entity.FluxoAnexo.Add(entityChild);
                            }
                        }
                    }

                    // One SaveChanges(usuario) persists field changes, deletions, new children and
                    // history entries together; the update path sends no notifications.
                    context.SaveChanges(usuario);
                }

                ret.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception in either path becomes ret.Message through
                // InnerException.Exception and Success stays false; in the insert path a failure
                // after Novo, such as in a notification, still reports failure although Novo has
                // already run.
                ret.Message = InnerException.Exception(ex, true);
            }

            return ret;
        }

        /// <summary>
        /// Changes the status of the Fluxo found by model.GUID. The branch is chosen by
        /// model.Modelo (0, 1 or 2) and the requested model.Status, and fills up to three texts:
        /// mensagem for history, cpf for the client WhatsApp message and lik for the test-failure
        /// webhook. Some branches rewrite model.Status before it is stored.
        /// </summary>
        public GenericSimpleResult AlterarStatus(Fluxo model, Usuario usuario)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                var mensagem = "";
                var cpf = "";
                // Lookup is by GUID, not ID; the other fields of model only carry the requested
                // change.
                var entity = context.Fluxo.FirstOrDefault(f => f.GUID == model.GUID);
                string lik = "";
                // Modelo 0 only chooses the history text and stores the requested status as given;
                // a status not listed leaves mensagem empty, and the history entry is still
                // written with empty text.
                if (model.Modelo == 0)
                {
                    if (model.Status == 0)
                    {
                        mensagem = "Status alterado de Triagem para Pendente";
                    }
                    else if (model.Status == 4)
                    {
                        mensagem = "Status alterado de " + entity.StatusNome + " para Finalizado";
                    }
                    else if (model.Status == 6)
                    {
                        mensagem = "Status alterado de " + entity.StatusNome + " para Pós Atendimento";
                    }
                }
                else if (model.Modelo == 1)
                {
                    // From stored status 0, the requested value 100 registers a delivery forecast:
                    // DataAtendimento is required, the forecast, description and current user as
                    // developer are stored, and model.Status is rewritten to 0 so the status does
                    // not change.
                    if ((entity.Status == 0 && model.Status == 100))
                    {
                        if (string.IsNullOrEmpty(model.DataAtendimento))
                        {
                            ret.Message = "Campo Previsão de entrega obrigatório";
                            return ret;
                        }

                        mensagem = "Previsão de entrega: " + model.DataAtendimento + " " + model.Descricao;
                        model.Status = 0;

                        entity.DesenvolvimentoDescricao = model.Descricao;
                        entity.DesenvolvimentoPessoaID = usuario.PessoaID.Value;
                        entity.DesenvolvimentoPrevisaoEntrega = Convert.ToDateTime(model.DataAtendimento);

                        // The client is told the forecast plus one day, e.g. a forecast on the
                        // 10th is announced as the 11th, formatted by ToShortDateString in the
                        // current culture.
                        var data = Convert.ToDateTime(model.DataAtendimento);
                        var newData = data.AddDays(1);

                        cpf = string.Format("Seu ticket #{0}[{1}] já tem um prazo para resolução, que será até {2}. Em breve teremos atualizações.",
                            entity.ID, entity.Titulo, newData.ToShortDateString());
                    }
                    else if (model.Status == 3)
                    {
                        // Status 3 only prepares the client message, so its history entry has
                        // empty text.
                        cpf = string.Format("Prezado, Seu ticket #{0}[{1}] entrou em processo de desenvolvimento,em breve teremos atualizações.",
                            entity.ID, entity.Titulo);
                    }
                    else if (model.Status == 4)
                    {
                        mensagem = "Status alterado de " + entity.StatusNome + " para Finalizado";
                        cpf = string.Format("Prezado, Seu ticket #{0}[{1}] entrou em processo de Teste, em breve traremos mais atualizações.", entity.ID, entity.Titulo);
                    }
                }
                else if (model.Modelo == 2)
                {
                    // Status 7 records the current user as QualidadePessoaID and prepares the
                    // testing message for the client.
                    if (model.Status == 7)
                    {
                        mensagem = "Status alterado de " + entity.StatusNome + " para m Teste";

                        entity.QualidadePessoaID = usuario.PessoaID.Value;
                        cpf = string.Format("Prezado, Seu ticket #{0}[{1}] entrou em processo de Teste, em breve traremos mais atualizações.", entity.ID, entity.Titulo);
                    }
                    else if (model.Status == 4)
                    {
                        // Requested status 4 closes the quality step: the result fields are stored
                        // first, then QualidadeTipo and QualidadeSituacao decide the status
                        // actually saved.
                        entity.QualidadeFinalizado = DateTime.Now;
                        entity.QualidadeDescricao = model.Descricao;
                        entity.QualidadeClassificacao = model.QualidadeClassificacao;
                        entity.QualidadeSituacao = model.QualidadeSituacao;
                        entity.QualidadeTipo = model.QualidadeTipo;

                        // Tipo 0 with Situacao 1 sends the record back to status 3 and sets lik;
                        // Situacao 0 keeps status 4 and prepares a client message, replaced by
                        // another text when Ambiente is not 0. Any other Situacao, or a Tipo other
                        // than 0, 1 and 2, keeps status 4 with no client message.
                        if (entity.QualidadeTipo == 0)
                        {
                            if (entity.QualidadeSituacao == 1)
                            {
                                model.Status = 3;

                                mensagem = "Problema no teste: " + model.Descricao;
                                // lik copies the history text so the tester's description also
                                // reaches the error webhook.
                                lik = mensagem;
                            }
                            else if (entity.QualidadeSituacao == 0)
                            {
                                model.Status = 4;

                                mensagem = "Status alterado de " + entity.StatusNome + " para Finalizado";
                                cpf = string.Format("Prezado, Seu ticket #{0}[{1}] foi finalizado e disponibilizado no https://app.portal.example. Desde já agradeçemos a sua colaboração!!!", entity.ID, entity.Titulo);

                                if (entity.Ambiente != 0)
                                {
                                    cpf = string.Format("Prezado, Seu ticket #{0}[{1}] foi finalizado e o nosso suporte vai entrar em contato para atualizar as versões. Desde já agradeçemos a sua colaboração!!!", entity.ID, entity.Titulo);
                                }
                            }
                        }
                        else if (entity.QualidadeTipo == 1)
                        {
                            // Tipo 1 and 2 return the record to status 0, with the reason in
                            // history and no client message.
                            model.Status = 0;
                            mensagem = "Falta de informação: " + model.Descricao;
                        }
                        else if (entity.QualidadeTipo == 2)
                        {
                            model.Status = 0;
                            mensagem = "Incapacidade Técnica: " + model.Descricao;
                        }
                    }
                }

                // Status is written only here, after every branch, so any StatusNome read above
                // was read before the change.
                entity.Edicao = DateTime.Now;
                entity.Status = model.Status;

                // History type 2 marks status changes, and SaveChangesBasic persists before any
                // notification, so a failing webhook or message leaves the change saved while the
                // result reports failure.
                CriaHistorico(entity, mensagem, 2, usuario);
                context.SaveChangesBasic();

                // Notifications follow the stored status: 4 goes to the finalized webhook, 3 and 7
                // to the general webhook with a stage-specific icon, and other statuses post
                // nothing here.
                var titulo = entity.Tipo == 0 ? "Bug" : "Melhoria";
                var service = new DiscordService();
                if (entity.Status == 4)
                {
                    StringBuilder dscrd = new StringBuilder();
                    dscrd.AppendLine("**FINALIZADO**");
                    dscrd.AppendLine("Ticket: " + entity.ID.ToString());
                    dscrd.AppendLine("Título: " + entity.Titulo);

                    if (entity.PessoaClienteID != null)
                    {
                        dscrd.AppendLine("Cliente: " + entity.PessoaCliente.ApelidoOuNome);
                    }

                    if (!String.IsNullOrEmpty(entity.ClienteResponsavel))
                    {
                        dscrd.AppendLine("Responsável Cliente: " + entity.ClienteResponsavel);
                    }

                    dscrd.AppendLine("Criado por: " + entity.PessoaCriado.ApelidoOuNome);
                    dscrd.AppendLine("--------------------------------------------------------------------------");
                    service.Enviar("https://discord.com/api/webhooks/FLUXO_FINALIZADO_WEBHOOK_ID/FLUXO_FINALIZADO_WEBHOOK_TOKEN", "https://cdn-icons-png.flaticon.com/512/169/169780.png", titulo, dscrd.ToString());

                    // With a client linked, finishing also creates a Tarefas record for that
                    // client with a follow-up description chosen by Ambiente; Ambiente 0, 4 or any
                    // unlisted value leaves the description empty.
                    if (entity.PessoaClienteID != null)
                    {
                        string descricao = "";
                        string titTarefa = string.Format("Ticket: {0} - {1} (Resolvido)", entity.ID, entity.Titulo);

                        if (entity.Ambiente == 3)
                        {
                            descricao = "Atualizar versão do Integrador iPOS. Aproveita e veja a versão da WebAPI é a mais nova";
                        }

                        else if (entity.Ambiente == 1)
                        {
                            descricao = "Atualizar versão do iPOS Desktop. Aproveita e veja se a versão do sincronizador é a mais nova";
                        }
                        else if (entity.Ambiente == 2)
                        {
                            descricao = "Atualizar versão do iPOS Mobile. Aproveita e veja a versão da WebAPI é a mais nova";
                        }
                        else if (entity.Ambiente == 4)
                        {
                            
                        }
                        else if (entity.Ambiente == 5)
                        {
                            descricao = "Atualizar versão do WebAPI. Atualizar versão do Sincronizador. Aproveita e veja se a versão do sincronizador é a mais nova";
                        }
                        else if (entity.Ambiente == 6)
                        {
                            descricao = "Atualizar versão do WebAPI. Aproveita e veja se a versão do sincronizador é a mais nova";
                        }

                        // titTarefa always holds the formatted title, so this block runs whenever
                        // a client is linked.
                        if (!String.IsNullOrEmpty(titTarefa))
                        {
                            Tarefas tarefas = new Tarefas();
                            tarefas.Inclusao = DateTime.Now;
                            tarefas.Edicao = DateTime.Now;
                            tarefas.GUID = Guid.NewGuid();
                            tarefas.EmpresaID = usuario.EmpresaID;
                            tarefas.PessoaCriadoID = usuario.PessoaID.Value;
                            // PessoaClienteID is non-null here because of the enclosing check.
                            tarefas.PessoaClienteID = entity.PessoaClienteID.Value;
                            tarefas.Titulo = titTarefa;
                            tarefas.Descricao = descricao;

                            context.Tarefas.Add(tarefas);
                            // A second save, separate from the status save above, so the task can
                            // fail after the status change is already stored.
                            context.SaveChangesBasic();
                        }
                    }
                }
                else if(entity.Status == 3 || entity.Status == 7)
                {
                    var status = "";
                    var urlIMG = "";

                    if(entity.Status == 3)
                    {
                        status = "EM DESENVOLVIMENTO";
                        urlIMG = "https://cdn-icons-png.flaticon.com/512/7141/7141724.png";
                    }
                    else
                    {
                        status = "EM TESTE";
                        urlIMG = "https://cdn-icons-png.flaticon.com/512/1039/1039328.png";
                    }

                    StringBuilder dscrd = new StringBuilder();
                    dscrd.AppendLine("**" + status + "**");
                    dscrd.AppendLine("Ticket: " + entity.ID.ToString());
                    dscrd.AppendLine("Título: " + entity.Titulo);

                    if (entity.PessoaClienteID != null)
                    {
                        dscrd.AppendLine("Cliente: " + entity.PessoaCliente.ApelidoOuNome);
                    }

                    if (!String.IsNullOrEmpty(entity.ClienteResponsavel))
                    {
                        dscrd.AppendLine("Responsável Cliente: " + entity.ClienteResponsavel);
                    }

                    // Status 3 names the developer and 7 the quality person, each looked up only
                    // when its ID is set.
                    if (entity.Status == 3)
                    {
                        if (entity.DesenvolvimentoPessoaID != null)
                        {
                            var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == entity.DesenvolvimentoPessoaID.Value);
                            dscrd.AppendLine("Desenvolvedor: " + pessoa.ApelidoOuNome);
                        }
                    } 
                    else if(entity.Status == 7)
                    {
                        if (entity.QualidadePessoaID != null)
                        {
                            var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == entity.QualidadePessoaID.Value);
                            dscrd.AppendLine("Qualidade: " + pessoa.ApelidoOuNome);
                        }
                    }

                    dscrd.AppendLine("Criado por: " + entity.PessoaCriado.ApelidoOuNome);
                    dscrd.AppendLine("--------------------------------------------------------------------------");
                    service.Enviar("https://discord.com/api/webhooks/FLUXO_WEBHOOK_ID/FLUXO_WEBHOOK_TOKEN", urlIMG, titulo, dscrd.ToString());
                }

                // cpf is filled only in some Modelo 1 and 2 branches, and the client is messaged
                // only when the record also has a responsible phone.
                if(!string.IsNullOrEmpty(cpf) && !string.IsNullOrEmpty(entity.ClienteResponsavelTelefone))
                {
                    MensageriaRepository ri = new MensageriaRepository(context);
                    ri.EnviarWhatsapp(entity.ClienteResponsavelTelefone, cpf, usuario);
                }

                // lik is set only when a test fails. The developer line is added only when a
                // developer was assigned.
                if(!String.IsNullOrEmpty(lik))
                {                    
                    // Goes to a separate error webhook and, unlike the stage posts above, ends
                    // with the failure text.
                    var urlIMG = "https://cdn-icons-png.flaticon.com/512/7141/7141724.png";

                    var status = "EM DESENVOLVIMENTO";

                    StringBuilder dscrd = new StringBuilder();
                    dscrd.AppendLine("**" + status + "**");
                    dscrd.AppendLine("Ticket: " + entity.ID.ToString());
                    dscrd.AppendLine("Título: " + entity.Titulo);

                    if (entity.PessoaClienteID != null)
                    {
                        dscrd.AppendLine("Cliente: " + entity.PessoaCliente.ApelidoOuNome);
                    }

                    if (!String.IsNullOrEmpty(entity.ClienteResponsavel))
                    {
                        dscrd.AppendLine("Responsável Cliente: " + entity.ClienteResponsavel);
                    }

                    if (entity.DesenvolvimentoPessoaID != null)
                    {
                        var pessoa = context.Pessoa.FirstOrDefault(f => f.ID == entity.DesenvolvimentoPessoaID.Value);
                        dscrd.AppendLine("Desenvolvedor: " + pessoa.ApelidoOuNome);
                    }
                    dscrd.AppendLine("Erro: " + lik);
                    dscrd.AppendLine("--------------------------------------------------------------------------");
                    service.Enviar("https://discord.com/api/webhooks/FLUXO_ERRO_WEBHOOK_ID/FLUXO_ERRO_WEBHOOK_TOKEN", urlIMG, titulo, dscrd.ToString());
                }

                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Message = InnerException.Exception(ex, true);
            }

            return ret;
        }

        /// <summary>
        /// Archives by ID: sets status 5, which GetDadosSemArquivado filters out, logs a type-2
        /// history entry and saves with SaveChanges(usuario). An unknown ID leaves entity null, and
        /// the resulting exception is returned as the message.
        /// </summary>
        public GenericSimpleResult Arquivar(long id, Usuario usuario)
        {
            GenericSimpleResult ret = new GenericSimpleResult();
            try
            {
                var entity = context.Fluxo.FirstOrDefault(f => f.ID == id);

                entity.Status = 5;
                entity.Edicao = DateTime.Now;

                CriaHistorico(entity, "Arquivado", 2, usuario);

                context.SaveChanges(usuario);

                ret.Success = true;
            }
            catch (Exception ex)
            {
                ret.Message = InnerException.Exception(ex, true);
            }

            return ret;
        }

        /// <summary>
        /// Attaches a FluxoHistorico entry to the given Fluxo's collection without saving; callers
        /// persist it with their own save. Types used in this class are 0 for field edits, 1 for
        /// new comments and 2 for status changes and archiving.
        /// </summary>
        public void CriaHistorico(Fluxo fluxo, string descricao, byte tipo, Usuario usuario)
        {
            FluxoHistorico historico = new FluxoHistorico();
            historico.GUID = Guid.NewGuid();
            historico.CriadoPorID = usuario.PessoaID.Value;
            historico.Descricao = descricao;
            historico.Edicao = DateTime.Now;
            historico.Inclusao = DateTime.Now;
            historico.Tipo = tipo;

            fluxo.FluxoHistorico.Add(historico);
        }
    }
}
