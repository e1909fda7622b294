/*
 * Finds or creates company and establishment rows in the Gerenciador database and manages two
 * per-establishment settings, an API token and a Manifesto flag. Each method after GetContexto
 * takes an optional EntitiesGerenciadorContext and falls back to GetContexto when none is given.
 * This lets callers chain the calls on one context, for example creating the company, then the
 * establishment, then requesting its token with the returned establishment ID. Results come back
 * in GenericResult objects, with exception text in Message instead of a thrown exception.
 */
using Infra.Resource;
using Models.dbo;
using Models.Bancos.Gerenciador;
using System;
using System.Data.Entity;
using System.Linq;
using Infra.Information;
using System.Configuration;

namespace Repository.Gerenciador
{
    public class GerenciadorConfiguracaoRepository : GenericRepository<Cargo>
    {
        public GerenciadorConfiguracaoRepository(Models.EntitiesContext context)
            : base(context) { }

        public EntitiesGerenciadorContext GetContexto()
        {
            var connectionString = Infra.Information.Configuracao.GetConexao(ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString, "Gerenciador");
            return new EntitiesGerenciadorContext(connectionString);
        }

        public GenericResult<long> CriaRetornaIdEmpresa(Guid guid, int idEmpresa, string nomeEmpresa, Guid baseDadosGuid, EntitiesGerenciadorContext contexto = null)
        {
            var oResult = new GenericResult<long>();
            try
            {
                if (contexto == null)
                    contexto = this.GetContexto();

                // The lookup is by GUID only. When a company with this GUID exists, idEmpresa,
                // nomeEmpresa and baseDadosGuid are ignored and its stored ID is returned, so a
                // second call with the same GUID returns the first row's ID.
                var empresa = contexto.Empresa.FirstOrDefault(f => f.GUID == guid);
                if (empresa == null)
                {
                    empresa = new Models.Bancos.Gerenciador.Empresa();
                    empresa.GUID = guid;
                    empresa.BaseDadosGuid = baseDadosGuid;
                    empresa.Nome = nomeEmpresa;
                    empresa.EmpresaID = idEmpresa;
                    contexto.Empresa.Add(empresa);
                    // Saving at once also writes any other pending changes on a context the caller
                    // shared. It also means the ID read below already holds any key the database
                    // generated for the new row.
                    contexto.SaveChanges();
                }
                oResult.Result = empresa.ID;
                oResult.Success = true;
            }
            catch (Exception ex)
            {
                oResult.Message = InnerException.Exception(ex, false);
            }
            return oResult;
        }
        public GenericResult<long> CriaRetornaIdEstabelecimento(Guid guid, long empresaId, string nomeEstabelecimento, long estabelecimentoId, string cnpj, EntitiesGerenciadorContext contexto = null)
        {
            var oResult = new GenericResult<long>();
            try
            {
                if (contexto == null)
                    contexto = this.GetContexto();

                // Same find-or-create by GUID as for companies: empresaId, nomeEstabelecimento,
                // estabelecimentoId and cnpj are applied only when the row is new.
                var estabelecimento = contexto.Estabelecimento.FirstOrDefault(f => f.GUID == guid);
                if (estabelecimento == null)
                {
                    estabelecimento = new Models.Bancos.Gerenciador.Estabelecimento();
                    estabelecimento.GUID = guid;
                    estabelecimento.Nome = nomeEstabelecimento;
                    estabelecimento.EmpresaID = empresaId;
                    estabelecimento.EstabelecimentoID = estabelecimentoId;
                    estabelecimento.CNPJ = cnpj;
                    contexto.Estabelecimento.Add(estabelecimento);
                    contexto.SaveChanges();
                }
                oResult.Result = estabelecimento.ID;
                oResult.Success = true;
            }
            catch (Exception ex)
            {
                oResult.Message = InnerException.Exception(ex, false);
            }
            return oResult;
        }
        public GenericResult<string> CriaRetornaTokenAPI(long estabelecimentoId, EntitiesGerenciadorContext contexto = null)
        {
            var oResult = new GenericResult<string>();
            try
            {
                if (contexto == null)
                    contexto = this.GetContexto();

                var estabelecimento = contexto.Estabelecimento.FirstOrDefault(f => f.ID == estabelecimentoId);
                // The token is created once as a GUID string and then kept, so later calls return
                // the stored value without saving. When no establishment has this ID, the
                // dereference throws and the catch returns Success false.
                if (string.IsNullOrEmpty(estabelecimento.TokenAPIBI))
                {
                    estabelecimento.TokenAPIBI = Guid.NewGuid().ToString();
                    contexto.SaveChanges();
                }
                oResult.Result = estabelecimento.TokenAPIBI;
                oResult.Success = true;
            }
            catch (Exception ex)
            {
                oResult.Message = InnerException.Exception(ex, false);
            }
            return oResult;
        }
        public GenericResult<string> AtivaDesativaManifesto(long estabelecimentoId, bool ativar, EntitiesGerenciadorContext contexto = null)
        {
            var oResult = new GenericResult<string>();
            try
            {
                if (contexto == null)
                    contexto = this.GetContexto();

                var estabelecimento = contexto.Estabelecimento.FirstOrDefault(f => f.ID == estabelecimentoId);
                // The flag is written and saved on every call, even when it is unchanged. Result
                // carries the establishment's current TokenAPIBI, which this method does not
                // generate.
                estabelecimento.Manifesto = ativar;
                contexto.SaveChanges();
                oResult.Result = estabelecimento.TokenAPIBI;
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
