/*
 * Keeps the authorization rows that link a permission group to authorizable keys, and answers
 * whether a group may open a given key. SalvarAutorizacaoes reconciles a group's stored rows with
 * a submitted list, records each grant or revocation in one audit entry, saves, and then deletes
 * the group's cached key list. Autorizar reads that cached list first and rebuilds it from the
 * database when it is missing, falls back to entity queries when the key is not found there, and
 * can narrow the check by module IDs.
 */
using Models;
using Models.Bancos.Gerenciador;
using Models.Seguranca;
using Infra.Resource;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using ViewModels.Seguranca;
using Infra.Extensions;
using Integration.Caching;
using StackExchange.Redis;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Infra.Information;
using System.Configuration;

namespace Repository.Seguranca
{
    public class AutorizacaoRepository : GenericRepository<Autorizacao>
    {
        public AutorizacaoRepository(EntitiesContext context)
          : base(context)
        {
        }

        public IEnumerable<Autorizacao> ObterPorGrupoPermissao(string grupoId)
        {
            return context.Autorizacao.Where(x => x.GrupoId == grupoId);
        }

        /// <summary>
        /// Works in two passes over the same context: stored rows absent from the submitted list
        /// are removed, then submitted rows absent from the database are added, both matched on the
        /// pair AutorizavelID and GrupoId. Any exception is caught and returned as Message, and
        /// Success is set only after saving and cache invalidation finish.
        /// </summary>
        public GenericSimpleResult SalvarAutorizacaoes(List<Autorizacao> autorizacoes, string grupoId, string grupoNome, Usuario usuario)
        {
            GenericSimpleResult resultado = new GenericSimpleResult();
            try
            {
                AuditoriaRepository auditoriaRepository = new AuditoriaRepository(this.context);
                StringBuilder auditoriaItensAlterados = new StringBuilder();

                string jsonAuditoria = "/Seguranca/Permissao";

                foreach (Autorizacao item in this.context.Autorizacao.Where(x => x.GrupoId == grupoId).ToList())
                {
                    if (!autorizacoes.Any(t => t.AutorizavelID == item.AutorizavelID && t.GrupoId == item.GrupoId))
                    {
                        this.context.Autorizacao.Remove(item);

                        if (!string.IsNullOrEmpty(item.AutorizavelChave))
                        {
                            // Turns the key into readable audit text, e.g.
                            // "/Financeiro/ContasPagar/" trims to "Financeiro/ContasPagar",
                            // becomes "Financeiro - ContasPagar", and the regex splits it into
                            // "Financeiro - Contas Pagar"; a removal is logged as "Sim" to "Não".
                            string valor = item.AutorizavelChave.Trim('/').Replace("/", " - ");
                            valor = Regex.Replace(valor, "([a-z])([A-Z])", "$1 $2");
                            auditoriaItensAlterados.Append(auditoriaRepository.CriarCampoJson(valor, "Sim", "Não"));
                            auditoriaItensAlterados.Append(",");
                        }
                    }
                }

                foreach (Autorizacao autorizacao in autorizacoes)
                {
                    // Checks the database, not the submitted list, so a submitted row already
                    // stored is neither added again nor audited; only new rows get a fresh GUID
                    // and inclusion time.
                    if (!this.context.Autorizacao.Any(t => t.AutorizavelID == autorizacao.AutorizavelID && t.GrupoId == autorizacao.GrupoId))
                    {
                        autorizacao.Inclusao = DateTime.Now;
                        autorizacao.GUID = Guid.NewGuid();
                        this.context.Autorizacao.Add(autorizacao);

                        if (!string.IsNullOrEmpty(autorizacao.AutorizavelChave))
                        {
                            string valor = autorizacao.AutorizavelChave.Trim('/').Replace("/", " - ");
                            valor = Regex.Replace(valor, "([a-z])([A-Z])", "$1 $2");
                            auditoriaItensAlterados.Append(auditoriaRepository.CriarCampoJson(valor, "Não", "Sim"));
                            auditoriaItensAlterados.Append(",");
                        }
                    }

                    // Edicao is set on every submitted object, whether just added or already
                    // stored.
                    autorizacao.Edicao = DateTime.Now;
                }

                string itensAlterados = auditoriaItensAlterados.ToString();
                if (!string.IsNullOrEmpty(itensAlterados))
                {
                    // Each field was appended with a trailing comma, so trimming commas and adding
                    // brackets gives a JSON array such as "[a,b]"; no audit is written when no
                    // keyed row changed.
                    itensAlterados = "[" + itensAlterados.Trim(',') + "]";

                    var auditoria = auditoriaRepository.CriarAuditoria((byte)2, "Permissões - Grupo: " + grupoNome, jsonAuditoria, jsonAuditoria, "0", itensAlterados, usuario);
                    auditoriaRepository.Salvar(auditoria, usuario);
                }

                context.SaveChangesBasic();

                string cachingConnString = AppSettings.SettingString("caching");
                if (!string.IsNullOrEmpty(cachingConnString))
                {
                    CachingService cachingService = new CachingService(cachingConnString);
                    // This is the same key Autorizar reads, so deleting it after the save makes
                    // the next check reload the group's keys from the database; skipped when no
                    // caching connection string is configured.
                    string key = "Permissao" + grupoId;
                    cachingService.Delete(key);
                }

                resultado.Success = true;
            }
            catch (Exception ex)
            {
                resultado.Message = Infra.Resource.InnerException.Exception(ex);
            }
            return resultado;
        }

        public void DeletarAutorizacoes(string pGrupoId)
        {
            var autorizacoes = context.Autorizacao.Where(c => c.GrupoId == pGrupoId);
            context.Autorizacao.RemoveRange(autorizacoes);
            context.SaveChanges();
        }

        /// <summary>
        /// Consultar se o acesso da tela esta autorizado
        /// Caso a mesma tela tenha mais de um link de acesso na tela, teremos que passar no moduloTelaID
        /// Por exemplo: AcaoVenda: Bolsas: Validar; AcaoVenda: Bolsa: Aprovar; ambos levam para a mesma tela.
        /// O retorno true indica que pode acessar, false que nao pode acessar
        /// </summary>
        public bool Autorizar(string grupoId, string chave, string moduloTelaID = "")
        {
            bool processo = false;
            var cachingConnString = AppSettings.SettingString("caching");
            if (!string.IsNullOrEmpty(cachingConnString))
            {
                CachingService cachingService = new CachingService(cachingConnString);
                string key = "Permissao" + grupoId;
                var listaAutorizacaoPermissaoViewModel = cachingService.JsonGet<List<AutorizacaoPermissaoViewModel>>(key);
                // An empty cached list counts as a miss, so a group with no authorizations is
                // queried again on each call; the raw SQL reads only AutorizavelChave by the
                // AspNetRolesId column, sending a null grupoId as DBNull.
                if (listaAutorizacaoPermissaoViewModel == null || !listaAutorizacaoPermissaoViewModel.Any())
                {
                    string sql = "SELECT AutorizavelChave FROM Seguranca.Autorizacao WHERE AspNetRolesId = @grupoId";
                    listaAutorizacaoPermissaoViewModel = context.Database.SqlQuery<AutorizacaoPermissaoViewModel>(sql, new SqlParameter("@grupoId", (object)grupoId ?? DBNull.Value)).ToList();
                    cachingService.JsonSet(key, listaAutorizacaoPermissaoViewModel);
                }

                processo = listaAutorizacaoPermissaoViewModel.Any(c => c.AutorizavelChave == chave);
            }

            if (!processo)
            {
                // The fallback runs only when the cache gave no match. With moduloTelaID, each
                // listed module is tried in turn and the loop stops at the first one whose
                // Autorizavel for this key is authorized for the group; without it, any
                // authorization of the group whose Autorizavel has this key suffices.
                if (!string.IsNullOrEmpty(moduloTelaID))
                {
                    // Each ';'-separated entry of moduloTelaID must be a plain number.
                    foreach (string item in moduloTelaID.Split(';').Where(m => !string.IsNullOrEmpty(m)))
                    {
                        short modulo = Convert.ToInt16(item);
                        var autorizavel = context.Autorizavel.AsNoTracking().FirstOrDefault(p => p.Chave == chave && p.ModuloID == modulo);
                        if (autorizavel != null)
                        {
                            processo = context.Autorizacao.AsNoTracking().Any(c => c.AutorizavelID == autorizavel.ID && c.GrupoId == grupoId);
                        }
                        if (processo)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    processo = context.Autorizacao.AsNoTracking().Any(c => c.Autorizavel.Chave == chave && c.GrupoId == grupoId);
                }
            }
            if (!string.IsNullOrEmpty(moduloTelaID))
            {
                var entitieGerenciadorContext = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                // Matches menus by the key after its first character, e.g. chave "/Venda/Bolsa"
                // and Url "Venda": Substring(1, 5) gives "Venda", which contains the Url.
                var existeMenu = entitieGerenciadorContext.Menu.Where(p => chave.Substring(1, p.Url.Length).Contains(p.Url.Substring(0, p.Url.Length)));
                if (existeMenu.Any() && moduloTelaID.IsNotNull())
                {
                    var arrayModuloTelaID = moduloTelaID.Split(';');
                    foreach (var modulo in arrayModuloTelaID)
                    {
                        if (!string.IsNullOrEmpty(modulo))
                        {
                            // Modulos is matched as text with a trailing semicolon, so module "3"
                            // matches a value containing "3;"; this stage returns true early only
                            // when processo is already true, otherwise processo is returned below.
                            int countMenu = existeMenu.Count(x => x.Modulos.Contains(modulo + ";"));
                            if (processo && countMenu >= 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return processo;
        }

        public object GetJson(List<Autorizacao> objetos)
        {
            // Select is deferred, so the projection runs when the caller enumerates it; a missing
            // Autorizavel yields an empty AutorizavelGUID.
            return objetos.Select(i => new { ID = i.ID, GUID = i.GUID, AutorizavelChave = i.AutorizavelChave, AutorizavelID = i.AutorizavelID, GrupoId = i.GrupoId, InclusaoFormatado = i.InclusaoFormatado, EdicaoFormatado = i.EdicaoFormatado, AutorizavelGUID = i.Autorizavel != null ? i.Autorizavel.GUID.ToString() : "" });
        }
    }
}
