/*
 * Repository for establishment configurations that adds one operation, which overwrites the stored
 * Numero of a configuration found by its GUID.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Seguranca;
using System;
using System.Linq;

namespace Repository.dbo
{
    public class EstabelecimentoConfiguracaoRepository : GenericRepository<EstabelecimentoConfiguracao>
    {
        public EstabelecimentoConfiguracaoRepository(EntitiesContext context)
           : base(context)
        {

        }

        public void AtualizaNumeracao(Guid guid, string novoNumero, Usuario usuario)
        {
            try
            {
                // The match also requires the configuration's establishment to belong to the
                // user's company; a miss throws and is rethrown with the message from
                // InnerException.Exception.
                var model = context.EstabelecimentoConfiguracao.FirstOrDefault(f => f.GUID == guid && f.Estabelecimento.EmpresaID == usuario.EmpresaID);
                if (model == null)
                {
                    throw new Exception("Configuração não encontrada");
                }

                model.Numero = novoNumero;
                context.SaveChanges();

            }
            catch (Exception e)
            {
                throw new Exception(InnerException.Exception(e));
            }
        }



    }
}
