/*
 * Mirrors local device records into the separate Gerenciador database, whose context is built from
 * the EntitiesContext connection string through Configuracao.GetConexao with "Gerenciador". Salvar
 * first makes sure the company and establishment exist there through EmpresaGerenciadorRepository.
 * It then inserts or updates the device matched by GUID within that company, copies hardware and
 * version data and stamps Atualizacao. Atualizar only refreshes the timestamp and falls back to
 * Salvar when the device is unknown. Both report failures through GenericSimpleResult.Message
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Repository;
using Models;
using Models.Seguranca;
using System.Data.Entity;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using Models.dbo;
using Models.Bancos.Gerenciador;
using System.Configuration;
using System.Data.SqlTypes;
using Models.Financeiro;
using Infra.Resource;
using Models.Configuracao;
using ViewModels.Configuracao;

namespace Repository.Gerenciador
{
    public class DispositivoGerenciadorRepository : GenericRepository<Models.Bancos.Gerenciador.Dispositivo>
    {
        public DispositivoGerenciadorRepository(EntitiesContext context) : base(context)
        {
        }

        public List<Models.Bancos.Gerenciador.Dispositivo> GetSincronizadoresPorIdsEstabelecimento(List<long> ids, EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                // A caller may pass a context to reuse; otherwise a new one is opened on the
                // Gerenciador database.
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // Keeps devices of type SincronizadorV13 whose EstabelecimentoID, a Gerenciador
            // establishment ID, is in the list. An empty list returns nothing.
            return gerenciadorEntity.Dispositivo.Where(w => ids.Contains(w.EstabelecimentoID) && w.Tipo == (int)Enumerador.Movimentacao.DispositivoTipo.SincronizadorV13).ToList();
        }

        public GenericSimpleResult Salvar(Models.Configuracao.Dispositivo dispositivo, Usuario usuario, DispositivoStatusSincronizador modelViewModel = null, Models.dbo.Estabelecimento estabelecimento = null)
        {
            var result = new GenericSimpleResult();
            try
            {
                var gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                var empresaRepo = new EmpresaGerenciadorRepository(context);
                // Passing estabelecimento registers the device under an establishment other than
                // the user's own; when it is null, the user's establishment is used.
                var resultCriaEmpresa = empresaRepo.CriaEstabelecimentoEmpresaCasoNaoExista(usuario, gerenciadorEntity, estabelecimento);
                if (!resultCriaEmpresa.Success)
                {
                    result.Message = resultCriaEmpresa.Message;
                    return result;
                }
                // The match includes the company, so the same GUID under another company leads to
                // a separate device row.
                var dispositivoEMA = gerenciadorEntity.Dispositivo.FirstOrDefault(f => f.GUID == dispositivo.GUID
                                                                                    && f.EmpresaID == resultCriaEmpresa.Result.EmpresaID);

                if (dispositivoEMA == null)
                {
                    dispositivoEMA = new Models.Bancos.Gerenciador.Dispositivo();
                    dispositivoEMA.Ativo = true;
                    dispositivoEMA.EmpresaID = resultCriaEmpresa.Result.EmpresaID;
                    // The local establishment comes from the navigation property, or else is
                    // loaded by EstabelecimentoID. Its GUID then finds the Gerenciador
                    // establishment, whose ID the device stores.
                    var estab = dispositivo.Estabelecimento;
                    if (estab == null)
                    {
                        estab = context.Estabelecimento.FirstOrDefault(f => f.ID == dispositivo.EstabelecimentoID);
                    }
                    if (estab == null)
                    {
                        // Returns with Success still false, and nothing has been added to the
                        // Gerenciador context yet.
                        result.Message = "Estabelecimento Local não encontrado: ";
                        return result;
                    }
                    var estabelecimentoEMA = empresaRepo.GetEstabelecimento(estab.GUID, gerenciadorEntity);
                    dispositivoEMA.EstabelecimentoID = estabelecimentoEMA.ID;
          
                    dispositivoEMA.GUID = dispositivo.GUID;
                }
                // These fields are overwritten on every call, for new and existing devices alike.
                // Versao takes the device's VersaoAtual.
                dispositivoEMA.Atualizacao = DateTime.Now;
                dispositivoEMA.CPU = dispositivo.CPU;
                dispositivoEMA.Apelido = dispositivo.Apelido;
                dispositivoEMA.ComputadorNome = dispositivo.ComputadorNome;
                dispositivoEMA.Memoria = dispositivo.Memoria;
                dispositivoEMA.Nome = dispositivo.Nome;
                dispositivoEMA.SO = dispositivo.SO;
                dispositivoEMA.Tipo = dispositivo.Tipo;
                dispositivoEMA.Versao = dispositivo.VersaoAtual;

                // The pending count changes only when a status model is supplied; otherwise the
                // stored value is kept.
                if (modelViewModel != null)
                {
                    dispositivoEMA.CaixasQtdePendentes = modelViewModel.CaixasQtdePendentes;
                }
                // Example: an empty Apelido with Nome "PC01" is stored as Apelido "PC01".
                if (String.IsNullOrEmpty(dispositivoEMA.Apelido))
                {
                    dispositivoEMA.Apelido = dispositivoEMA.Nome;
                }

                // ID 0 marks a device built above and not yet tracked, so only that case needs
                // Add.
                if (dispositivoEMA.ID == 0)
                {
                    gerenciadorEntity.Dispositivo.Add(dispositivoEMA);
                }
                gerenciadorEntity.SaveChanges();

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception ends here, with Success left false and its text in Message.
                result.Message = InnerException.Exception(ex, true);
            }
            return result;
        }

        public GenericSimpleResult Atualizar(Models.Configuracao.Dispositivo dispositivo, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                var gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                var empresaRepo = new EmpresaGerenciadorRepository(context);
                // No establishment is passed, so the user's own establishment is the one ensured
                // in Gerenciador.
                var resultCriaEmpresa = empresaRepo.CriaEstabelecimentoEmpresaCasoNaoExista(usuario, gerenciadorEntity);
                if (!resultCriaEmpresa.Success)
                {
                    result.Message = resultCriaEmpresa.Message;
                    return result;
                }
                // Unlike Salvar, this lookup is by GUID alone, across all companies.
                var dispositivoEMA = gerenciadorEntity.Dispositivo.FirstOrDefault(f => f.GUID == dispositivo.GUID);

                if (dispositivoEMA == null)
                {
                    // Salvar opens its own Gerenciador context, so the new row is read again here
                    // before its timestamp is set and saved a second time.
                    var resultSalvar = Salvar(dispositivo, usuario, null);
                    if (resultSalvar.Success)
                    {
                        dispositivoEMA = gerenciadorEntity.Dispositivo.FirstOrDefault(f => f.GUID == dispositivo.GUID);
                        dispositivoEMA.Atualizacao = DateTime.Now;
                        gerenciadorEntity.SaveChanges();
                    }
                    else
                    {
                        // A failed Salvar result is returned unchanged, with its message.
                        return resultSalvar;
                    }
                }
                else {
                    dispositivoEMA.Atualizacao = DateTime.Now;
                    gerenciadorEntity.SaveChanges();
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex, true);
            }
            return result;
        }
    }
}
