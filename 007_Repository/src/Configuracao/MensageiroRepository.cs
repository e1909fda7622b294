/*
 * Records outbound synchronization messages and delivers them through RabbitMQ, keeping a
 * persisted queue for messages that are not published right away. Enviar decides per call whether
 * to publish directly or to queue through Salvar, which writes the message and its destinations to
 * the Gerenciador database; ObterTodosNaoEnviado reads the pending rows back for a company.
 * EnviarManualmente resends stored rows by id, rebuilding the destination list from the same
 * semicolon-joined format Salvar writes.
 */
using Models.Configuracao;
using Infra.Resource;
using Infra.Security;
using Integration.Message;
using Repository.Movimentacao;
using Repository.Pdv;
using ServicoViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using ViewModels.Integration;
using System.Configuration;
using Repository.Fiscal;
using Models.Seguranca;
using System.Data.Entity;
using Newtonsoft.Json;
using Infra;

namespace Repository.Configuracao
{
    public class MensageiroRepository : GenericRepository<Mensageiro>
    {
        public MensageiroRepository(Models.EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Opens a fresh Gerenciador context per call, built from the EntitiesContext connection
        /// string, and returns every row of the company whose Situacao is Pendente.
        /// </summary>
        public List<Models.Bancos.Gerenciador.Mensageiro> ObterTodosNaoEnviado(Guid empresaGuid)
        {
            var context = new Models.Bancos.Gerenciador.EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));

            var objetos = context.Mensageiro.Where(w => w.EmpresaGUID == empresaGuid && w.Situacao == (byte)Enumerador.Gerenciador.MensageiroSituacao.Pendente).ToList();

            return objetos;
        }

        /// <summary>
        /// Returns false without sending or storing anything when
        /// rabbitSincronizacaoAutomaticaHabilitado is off. Past that check, true covers both a
        /// publish and a queued copy, while false means an exception occurred and the message was
        /// queued instead; each queued copy allows three attempts.
        /// </summary>
        public bool Enviar(object dados, string endereco, List<ViewModels.Configuracao.RabbitPorViewModel> destino, string chave, Models.Seguranca.Usuario usuario, bool gerenciadorFila, Guid? transacaoGuid = null)
        {
            try
            {
                // Checa se a configuração está habilitada
                if (!Infra.Resource.AppSettings.Setting<bool>("rabbitSincronizacaoAutomaticaHabilitado"))
                    return false;

                if (gerenciadorFila)
                {
                    // With gerenciadorFila set nothing is published here; the message only enters
                    // the pending queue.
                    Salvar(dados, endereco, destino, chave, usuario, TransacaoGuid: transacaoGuid, MaxTentativas: 3);
                }
                else
                {
                    // Messages under this key are always queued, even when gerenciadorFila is
                    // false.
                    if (chave == "produtoatualizarestoque")
                    {
                        Salvar(dados, endereco, destino, chave, usuario, TransacaoGuid: transacaoGuid, MaxTentativas: 3);
                    }
                    else
                    {
                        // A false return means the broker did not take the message, so it is
                        // queued below instead of being dropped.
                        var rabbit = Messaging.RabbitMQ.Enviar(dados, endereco, destino, chave,false);
                        if (rabbit==false)
                        {
                            // Salva o Mensageiro com Situacao = Pendente
                            Salvar(dados, endereco, destino, chave, usuario, TransacaoGuid: transacaoGuid, MaxTentativas: 3);
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Se der erro ao enviar, salvamos como pendente
                Salvar(dados, endereco, destino, chave, usuario, TransacaoGuid: transacaoGuid, MaxTentativas: 3);
                return false;
            }
        }

        /// <summary>
        /// Opens its own Gerenciador context and saves at once, so the queued row is committed
        /// apart from the caller's context. usuario.Empresa must be loaded, as its GUID becomes
        /// EmpresaGUID.
        /// </summary>
        private void Salvar(object dados, string endereco, List<ViewModels.Configuracao.RabbitPorViewModel> destino, string chave, Models.Seguranca.Usuario usuario, Guid? TransacaoGuid = null, byte MaxTentativas = 3)
        {
            var context = new Models.Bancos.Gerenciador.EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));

            var model = new Models.Bancos.Gerenciador.Mensageiro();
            model.Inclusao = DateTime.Now;
            model.EmpresaGUID = usuario.Empresa.GUID;

            model.UsuarioID = usuario.Id;
            model.Chave = chave;
            model.Endereco = endereco;
            model.Dados = JsonConvert.SerializeObject(dados);

            model.MaximoTentativas = MaxTentativas;

            if (TransacaoGuid != null)
                model.TransacaoGuid = TransacaoGuid;

            // Destino joins the destination GUIDs with semicolons, e.g. destinations A then B give
            // "A;B", and one Pendente MensageiroDestino row is added per destination.
            foreach (var d in destino)
            {
                if (!string.IsNullOrEmpty(model.Destino))
                    model.Destino += ";";

                model.Destino += d.GUID.ToString();

                var mensageiroDestino = new Models.Bancos.Gerenciador.MensageiroDestino();
                mensageiroDestino.Inclusao = DateTime.Now;
                mensageiroDestino.Edicao = DateTime.Now;
                mensageiroDestino.GUID = Guid.NewGuid();
                mensageiroDestino.Situacao = (byte)Enumerador.Gerenciador.MensageiroSituacao.Pendente;
                mensageiroDestino.MensageiroID = model.ID;
                mensageiroDestino.DestinoGUID = d.GUID;

                model.MensageiroDestino.Add(mensageiroDestino);
            }

            context.Mensageiro.Add(model);
            context.SaveChanges();
        }

        /// <summary>
        /// Needs a PainelControle with a movimentacao section and CaixaSincronizacaoAutomatica on,
        /// otherwise it returns with Success false before any id. Each id is handled alone: a
        /// missing, already sent or other company's row adds a not-found line, a failing send adds
        /// the exception text, and the loop goes on. Success is true once the loop ends even if
        /// every id failed, so callers must read Result.
        /// </summary>
        public Infra.Resource.GenericResult<List<string>>EnviarManualmente(List<long> ids, Models.Seguranca.Usuario usuario)
        {
            var result = new Infra.Resource.GenericResult<List<string>>();
            result.Result = new List<string>();

            try
            {
                var model = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);
                if (model == null || model.PainelControleMovimentacao == null)
                {
                    result.Message = "Configuração não encontrada";
                    return result;
                }

                if (!model.PainelControleMovimentacao.CaixaSincronizacaoAutomatica)
                {
                    result.Message = "Configuração não encontrada";
                    return result;
                }

                foreach (var id in ids)
                {
                    var mensageiro = context.Mensageiro.FirstOrDefault(f => f.ID == id && f.Enviado == false && f.EmpresaID == usuario.EmpresaID);
                    if (mensageiro == null)
                    {
                        result.Result.Add("ID não encontrado: " + id);
                        continue;
                    }

                    try
                    {
                        var destinosGuid = new List<ViewModels.Configuracao.RabbitPorViewModel>();

                        // Reverses the join done in Salvar; a piece that does not parse as a Guid
                        // throws, and the catch below records it for this id.
                        var destinos = mensageiro.Destino.Split(';');
                        foreach (var destinoGuid in destinos)
                        {
                            Guid guid = Guid.Parse(destinoGuid);
                            destinosGuid.Add(new ViewModels.Configuracao.RabbitPorViewModel()
                            {
                                GUID = guid
                            });
                        }

                        // Set before publishing so SaveChangesBasic persists it with a successful
                        // send; the catch resets it if the publish or save throws.
                        mensageiro.Enviado = true;

                        // Goes to the address in CaixaSincronizacaoRabbit with the last argument
                        // true, unlike the direct send in Enviar.
                        Messaging.RabbitMQ.Enviar(mensageiro.Dados, model.PainelControleMovimentacao.CaixaSincronizacaoRabbit, destinosGuid, mensageiro.Chave, true);
                        context.SaveChangesBasic();
                    }
                    catch (Exception ex)
                    {
                        mensageiro.Enviado = false;
                        result.Result.Add(Infra.Resource.InnerException.Exception(ex, true));
                    }
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = Infra.Resource.InnerException.Exception(ex, true);
            }

            return result;
        }
    }
}
