using Models;
using Newtonsoft.Json;
using RestSharp;
using ServiceExport;
using ServiceImport;
using Sincronizador.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using Models.Movimentacao;
using Infra;
using Models.Estoque;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using Enumerador.Estoque;
using Enumerador;
using Enumerador.Pdv;
using Enumerador.Financeiro;
using Models.Pdv;
using Models.Seguranca;
using Microsoft.AspNet.Identity;
using Models.dbo;
using ViewModels.Estoque;

namespace Sincronizador
{
    public partial class Principal : Form
    {
        internal string ExportaCaixaAbertos(EntitiesContext context,SincronizadorExportar sincronizadorExportar, string tabela)
        {
            // Takes the newest QUANTIDADE_EXPORTAR mobile sessions by ID, then re-sorts that batch
            // by start date and time so the oldest are sent first.
            var caixasAbertos = context
                .Caixa.Where(x => x.SincronizacaoFecharStatus == 0 && x.Dispositivo.Tipo == (byte)Enumerador.Movimentacao.DispositivoTipo.Mobile)
                .OrderByDescending(p => p.ID).Take(Program.QUANTIDADE_EXPORTAR).ToList()
                .OrderBy(x => x.Inicio).ThenBy(x => x.InicioHora);

            foreach (var caixa in caixasAbertos)
            {
                // Throws on the first session whose PessoaID has no user, which ends the whole
                // loop; sessions already saved earlier in the loop stay marked as synchronised.
                if (context.Users.FirstOrDefault(x => x.PessoaID != null && x.PessoaID == caixa.PessoaID) == null)
                {
                    throw new Exception("Usuário não encontrado ao fechar o caixa, PessoaID" + caixa.PessoaID);
                }

                if (logExterno)
                    Program.logger.Info("Exportação: Caixa Mobile ID => " + caixa.ID);

                lstConsole.Items.Add("    " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "    Exportação: Caixa ID => " + caixa.ID);

                if (caixa.SincronizacaoStatus == Enumerador.SincronizacaoStatus.NaoSincronizado)
                {
                    tabela = "Atualizando Caixa Mobile (Inicio: " + caixa.Inicio.ToString("dd/MM/yyyy") + " " + caixa.InicioHora.ToString("hh\\:mm") + ")";
                    notification.BalloonTipText = "Atualizando Caixa...";
                    // With apiTeste set nothing is sent and the status is left unchanged.
                    if (!apiTeste)
                    {
                        var retorno = sincronizadorExportar.Caixa(caixa);
                        if (retorno.retorno)
                        {
                            caixa.SincronizacaoID = retorno.id;
                            // A returned ID of 0 leaves the status at NaoSincronizado, so the
                            // session is picked up again on the next run.
                            if (caixa.SincronizacaoID != 0)
                            {
                                caixa.SincronizacaoStatus = Enumerador.SincronizacaoStatus.Sincronizado;
                                // Saved per session so progress already made survives a later
                                // exception.
                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            criaLog("Abrindo Caixa: " + retorno.mensagem, true);
                        }
                    }
                }
            }

            // Holds the label of the last pending session handled, or the value passed in when
            // there was none.
            return tabela;
        }
        /// <summary>
        /// Writes one log line per ID, and only when Program.ShowLog is on; an empty list logs
        /// nothing.
        /// </summary>
        private void IdentificaErros(string mensagem, List<long> dados)
        {
            if (Program.ShowLog)
            {
                foreach (var dado in dados)
                {
                    criaLog($"{mensagem} {dado}", true);
                }
            }
        }
        internal void ExportarParticipantes(SincronizadorExportar sincronizadorExportar, Usuario usuarioLogado, bool exportarComErro)
        {
            try
            {
                if (syncActiveParticipante)
                    return;
                using (var context = new EntitiesContext())
                {
                    // The flag is reset on every exit path, including the catch, so a failed run
                    // does not block later ones.
                    syncActiveParticipante = true;
                    // Takes at most 20 flagged records per call, in no set order; records whose
                    // upload fails keep Sincronizar true and are eligible again.
                    var participantes = context.Pessoa.Where(x=> x.EmpresaID == usuarioLogado.EmpresaID && x.Sincronizar == true).Take(20).ToList();
                    if (participantes.Any())
                    {
                        criaLog($"Exportando {participantes.Count} participantes", Enumerador.Pdv.SincronizadorLogSituacao.Inicio);
                        int i = 0;
                        foreach (var participante in participantes.ToList())
                        {
                            notification.BalloonTipText = "Atualizando Participantes...";
                            if (logExterno)
                                Program.logger.Info("Exportação: Participante => " + participante.Nome);
                            if (!apiTeste)
                            {
                                // Two-second pause before each request, so a batch of 20 takes at
                                // least 40 seconds.
                                Thread.Sleep(2000);
                                var retorno = sincronizadorExportar.Participante(participante, usuarioLogado.Id);
                                if (retorno.retorno)
                                {
                                    participante.Sincronizar = false;
                                    notification.Text = $"Participante {i} de {participantes.Count-1}";
                                    i++;
                                }
                                else
                                {
                                    participante.SincronizacaoExportar = true;
                                    criaLog($"Participante: {retorno.mensagem}", true);
                                }

                                // Saved after every participant, whether the upload succeeded or
                                // failed.
                                context.SaveChanges();
                            }
                        }

                        criaLog("Exportado participantes", Enumerador.Pdv.SincronizadorLogSituacao.Inicio);
                        notification.Text = $"Exportado participantes {DateTime.Now.ToLongDateString()}";
                        syncActiveParticipante = false;
                    }
                    else
                    {
                        syncActiveParticipante = false;
                        notification.Text = $"0 participantes {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}";
                    }
                }
            }
            catch (Exception ex)
            {
                criaLog($"Ocorreu problemas na exportacao de participantes, erro: {ex.Message}", true);
                syncActiveParticipante = false;
            }
        }
    }
}
