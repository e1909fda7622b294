/*
 * Repository for MensagemFila that adds nothing to the inherited GenericRepository operations.
 */
using Models;
using Models.Pdv;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Transactions;

namespace Repository.Pdv
{
    public class MensagemFilaRepository : GenericRepository<MensagemFila>
    {
        public MensagemFilaRepository(EntitiesContext context) : base(context)
        {

        }
    }
}
