/*
 * Keeps the company and establishment records of the Gerenciador database and reads its monitoring
 * data. Other repositories call CriaEstabelecimentoEmpresaCasoNaoExista before writing device
 * data. It finds or creates the Gerenciador company by the user's company GUID, then finds or
 * creates the establishment under it, saving after each creation. The other methods only read.
 * Each accepts an existing Gerenciador context or opens one from the EntitiesContext connection
 * string, and two of them run raw SQL over CargaTrabalho.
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
using Repository.Empresa;
using Models.Central;
using ViewModels.Gerencia;

namespace Repository.Gerenciador
{
    public class EmpresaGerenciadorRepository : GenericRepository<Models.Bancos.Gerenciador.Empresa>
    {
        public EmpresaGerenciadorRepository(EntitiesContext context) : base(context)
        {
        }

        public GenericResult<Models.Bancos.Gerenciador.Estabelecimento> CriaEstabelecimentoEmpresaCasoNaoExista(
            Usuario usuario,
            EntitiesGerenciadorContext gerenciadorEntity = null,
            Models.dbo.Estabelecimento estabelecimento = null)
        {
            // Success stays false and Result stays null unless every step completes. Errors are
            // reported through Message, not thrown.
            var result = new GenericResult<Models.Bancos.Gerenciador.Estabelecimento>();
            try
            {
                if (gerenciadorEntity == null)
                {
                    gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
                }

                // A null usuario.Empresa makes this throw, and the catch turns that into Message.
                var empresaEMA = gerenciadorEntity.Empresa.FirstOrDefault(f => f.GUID == usuario.Empresa.GUID);

                if (empresaEMA == null)
                {
                    empresaEMA = new Models.Bancos.Gerenciador.Empresa();
                    empresaEMA.EmpresaID = usuario.EmpresaID;
                    empresaEMA.GUID = usuario.Empresa.GUID;
                    // A new company needs the GUID of its database configuration. Without one,
                    // nothing is added and the method fails with "Configuração não encontrada".
                    var empresaConfigRepo = new EmpresaConfiguracaoRepository(context);
                    EmpresaBaseDadosCentral eBase = empresaConfigRepo.GetBancoDados(usuario.Empresa.GUID);
                    if(eBase == null)
                    {
                        result.Message = "Configuração não encontrada";
                        return result;
                    }
                    empresaEMA.BaseDadosGuid = eBase.GUID;
                    empresaEMA.Nome = usuario.Empresa.Nome;
                    gerenciadorEntity.Empresa.Add(empresaEMA);
                    // Saving now gives the company its ID, which the new establishment below
                    // stores as EmpresaID.
                    gerenciadorEntity.SaveChanges();
                }
                if (estabelecimento == null)
                {
                    estabelecimento = usuario.Estabelecimento;
                }
                // Matches on both GUID and local ID, so a GUID already stored with a different
                // local ID leads to a second establishment row.
                var estabelecimentoEMA = gerenciadorEntity.Estabelecimento.FirstOrDefault(f => f.GUID == estabelecimento.GUID && f.EstabelecimentoID == estabelecimento.ID);

                if (estabelecimentoEMA == null)
                {
                    estabelecimentoEMA = new Models.Bancos.Gerenciador.Estabelecimento();
                    estabelecimentoEMA.EmpresaID = empresaEMA.ID;
                    estabelecimentoEMA.GUID = estabelecimento.GUID;
                    estabelecimentoEMA.Nome = estabelecimento.Nome;
                    estabelecimentoEMA.EstabelecimentoID = estabelecimento.ID;
                    // The CNPJ is stored in its unmasked form.
                    estabelecimentoEMA.CNPJ = estabelecimento.CNPJCompletoSemMascara;
                    // Added through the company's Estabelecimento collection and saved, so the
                    // returned entity carries its Gerenciador ID.
                    empresaEMA.Estabelecimento.Add(estabelecimentoEMA);
                    gerenciadorEntity.SaveChanges();
                }
                result.Success = true;
                result.Result = estabelecimentoEMA;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }
            return result;
        }
        public Models.Bancos.Gerenciador.Estabelecimento GetEstabelecimento(Guid guid, EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // Matches by GUID only and returns null when there is no match.
            // DispositivoGerenciadorRepository.Salvar reads the ID of this result directly.
            return gerenciadorEntity.Estabelecimento.FirstOrDefault(f => f.GUID == guid);
        }
        public List<Models.Bancos.Gerenciador.Empresa> GetEmpresasSincronizacao(EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // Returns only companies flagged with AcompanharSincronizador.
            return gerenciadorEntity.Empresa.Where(w => w.AcompanharSincronizador).ToList();
        }

        public List<Models.Bancos.Gerenciador.Estabelecimento> GetEstabelecimentosPorIdsEmpresa(List<long> ids, EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // The ids are Gerenciador company IDs, as stored in Estabelecimento.EmpresaID, and an
            // empty list returns nothing.
            return gerenciadorEntity.Estabelecimento.Where(w => ids.Contains(w.EmpresaID)).ToList();
        }

        public List<BalancoGerenciadorViewModel> GetBalancos(EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // Result columns are mapped by name onto BalancoGerenciadorViewModel. The INNER JOIN
            // drops jobs whose EmpresaGUID has no company row. The LEFT JOIN keeps jobs with no
            // matching establishment and leaves EstabelecimentoNome null. Rows are limited to Tipo
            // 0 and the listed Situacao values, in no set order.
            var strSql = $@"SELECT 
	                        E.Nome EmpresaNome,
	                        ES.Nome EstabelecimentoNome,
	                        C.Situacao
                        FROM 
	                        CargaTrabalho C
	                        INNER JOIN Empresa E ON C.EmpresaGUID = E.GUID
	                        LEFT JOIN Estabelecimento ES ON C.EstabelecimentoGUID = ES.GUID
                        WHERE
	                        C.Tipo = 0
	                        AND Situacao IN (0, 1, 3,6,7,8)";

            return gerenciadorEntity.Database.SqlQuery<BalancoGerenciadorViewModel>(strSql).ToList();
        }
        public List<BalancoGerenciadorViewModel> GetBalancos10Ultimos(EntitiesGerenciadorContext gerenciadorEntity = null)
        {
            if (gerenciadorEntity == null)
            {
                gerenciadorEntity = new EntitiesGerenciadorContext(Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador"));
            }

            // Uses the same joins and Tipo filter as GetBalancos but no Situacao filter. It
            // returns the 10 most recent jobs by Inclusao, newest first, with Inclusao among the
            // columns.
            var strSql = $@"SELECT 
                            TOP 10
                            C.Inclusao,
	                        E.Nome EmpresaNome,
	                        ES.Nome EstabelecimentoNome,
	                        C.Situacao
                        FROM 
	                        CargaTrabalho C
	                        INNER JOIN Empresa E ON C.EmpresaGUID = E.GUID
	                        LEFT JOIN Estabelecimento ES ON C.EstabelecimentoGUID = ES.GUID
                        WHERE
	                        C.Tipo = 0
	                    ORDER BY C.Inclusao DESC";

            return gerenciadorEntity.Database.SqlQuery<BalancoGerenciadorViewModel>(strSql).ToList();
        }

    }
}
