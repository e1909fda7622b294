/*
 * Reads, saves and deletes EstabelecimentoConciliacao rows in the Gerenciador database, scoped to
 * the calling user's establishment. Each method builds its own EntitiesGerenciadorContext from the
 * EntitiesContext connection string adjusted by Configuracao.GetConexao. It then finds the
 * Estabelecimento whose GUID matches usuario.Estabelecimento.GUID and filters rows by that
 * establishment's EmpresaID and ID. Excluir and Salvar return a GenericSimpleResult instead of
 * throwing, with exception text in Message, while the two read methods let exceptions propagate.
 */
using System;
using Models.Bancos.Gerenciador;
using System.Linq;
using System.Collections.Generic;
using Infra.Resource;
using Infra.Information;
using System.Configuration;

namespace Repository.Gerenciador
{
    public class EstabelecimentoConciliacaoRepository : GenericRepository<EstabelecimentoConciliacao>
    {
        public EstabelecimentoConciliacaoRepository(Models.EntitiesContext context)
            : base(context) { }

        /// <summary>
        /// Returns an empty list, not null, when the user's establishment GUID has no row in the
        /// Gerenciador database. Otherwise it returns every conciliation for that company and
        /// establishment pair.
        /// </summary>
        public List<EstabelecimentoConciliacao> ObterTodosPorEstabelecimento(Models.Seguranca.Usuario usuario)
        {
            var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
            var contextoInformativo = new EntitiesGerenciadorContext(connectionString);
            var estabelecimento = contextoInformativo.Estabelecimento.FirstOrDefault(f => f.GUID == usuario.Estabelecimento.GUID);
            if (estabelecimento == null)
                return new List<EstabelecimentoConciliacao>();

            return contextoInformativo.EstabelecimentoConciliacao.Where(w => w.EmpresaID == estabelecimento.EmpresaID && w.EstabelecimentoID == estabelecimento.ID).ToList();
        }

        public EstabelecimentoConciliacao ObterRegistroPorId(long id, Models.Seguranca.Usuario usuario)
        {
            var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
            var contextoInformativo = new EntitiesGerenciadorContext(connectionString);
            var estabelecimento = contextoInformativo.Estabelecimento.FirstOrDefault(f => f.GUID == usuario.Estabelecimento.GUID);
            // Both id and the establishment must match, so an id that belongs to another
            // establishment yields null, just like an unknown id.
            return estabelecimento == null
                ? null
                : contextoInformativo.EstabelecimentoConciliacao.FirstOrDefault(f => f.ID == id && f.EmpresaID == estabelecimento.EmpresaID && f.EstabelecimentoID == estabelecimento.ID);
        }

        public GenericSimpleResult Excluir(long id, Models.Seguranca.Usuario usuario)
        {
            var oResult = new GenericSimpleResult();
            try
            {
                var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
                var contextoInformativo = new EntitiesGerenciadorContext(connectionString);
                var estabelecimento = contextoInformativo.Estabelecimento.FirstOrDefault(f => f.GUID == usuario.Estabelecimento.GUID);
                // A record of another establishment counts as not found, so deletion is limited to
                // the caller's own establishment.
                var conciliacao = estabelecimento == null
                    ? null
                    : contextoInformativo.EstabelecimentoConciliacao.FirstOrDefault(w => w.ID == id && w.EmpresaID == estabelecimento.EmpresaID && w.EstabelecimentoID == estabelecimento.ID);
                // Success stays false on this path and Message explains why.
                if (conciliacao == null)
                {
                    oResult.Message = "Conciliação não encontrada";
                    return oResult;
                }
                // Remove only marks the entity. The delete reaches the database at SaveChanges,
                // and a failure there lands in the catch with Success false.
                contextoInformativo.EstabelecimentoConciliacao.Remove(conciliacao);
                contextoInformativo.SaveChanges();
                oResult.Success = true;
            }
            catch (Exception ex)
            {
                oResult.Message = InnerException.Exception(ex, false);
            }
            return oResult;
        }

        public GenericSimpleResult Salvar(EstabelecimentoConciliacao model, Models.Seguranca.Usuario usuario)
        {
            var oResult = new GenericSimpleResult();
            try
            {
                var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
                var contextoInformativo = new EntitiesGerenciadorContext(connectionString);
                // ID 0 marks a new record. The company and establishment rows are created first if
                // they are missing, and their keys and a fresh GUID are stamped on the model,
                // overriding whatever the caller set.
                if (model.ID == 0)
                {
                    var repEmpresa = new EmpresaGerenciadorRepository(context);
                    var resultEmpresa = repEmpresa.CriaEstabelecimentoEmpresaCasoNaoExista(usuario, contextoInformativo, null);
                    // If the helper fails, its Message is returned and nothing is added or saved.
                    if (!resultEmpresa.Success)
                    {
                        oResult.Message = resultEmpresa.Message;
                        return oResult;
                    }
                    model.EmpresaID = resultEmpresa.Result.EmpresaID;
                    model.EstabelecimentoID = resultEmpresa.Result.ID;
                    model.GUID = Guid.NewGuid();
                    contextoInformativo.EstabelecimentoConciliacao.Add(model);
                }
                else
                {
                    // For an existing ID, the stored row is loaded under the same establishment
                    // scope as in ObterRegistroPorId. Only the six fields below are copied, so the
                    // stored GUID, EmpresaID and EstabelecimentoID are not changed by this path.
                    var estabelecimento = contextoInformativo.Estabelecimento.FirstOrDefault(f => f.GUID == usuario.Estabelecimento.GUID);
                    var conciliacao = estabelecimento == null
                        ? null
                        : contextoInformativo.EstabelecimentoConciliacao.FirstOrDefault(f => f.ID == model.ID && f.EmpresaID == estabelecimento.EmpresaID && f.EstabelecimentoID == estabelecimento.ID);
                    if (conciliacao == null)
                    {
                        oResult.Message = "Conciliação não encontrada";
                        return oResult;
                    }
                    conciliacao.AuthorizationCode = model.AuthorizationCode;
                    conciliacao.AuthorizationCodeVerifier = model.AuthorizationCodeVerifier;
                    conciliacao.MerchandId = model.MerchandId;
                    conciliacao.UserCode = model.UserCode;
                    conciliacao.RefreshToken = model.RefreshToken;
                    conciliacao.Nome = model.Nome;
                }
                // One SaveChanges covers both the insert path and the update path.
                contextoInformativo.SaveChanges();
                oResult.Success = true;
            }
            catch (Exception ex)
            {
                oResult.Message = InnerException.Exception(ex, false);
            }
            return oResult;
        }
    }
}
