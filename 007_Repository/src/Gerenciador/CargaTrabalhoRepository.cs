/*
 * Repository over Cargo that only passes the given EntitiesContext to GenericRepository.
 */
using Models.dbo;
using System.Data.Entity;
using Models;
using Models.Bancos.Gerenciador;
using Infra.Resource;

namespace Repository.Gerenciador
{
    public class CargaTrabalhoRepository : GenericRepository<Cargo>
    {
        public CargaTrabalhoRepository(Models.EntitiesContext context)
            : base(context) { }
    }
}
