using Models;
using Models.Movimentacao;
using Models.Seguranca;
using System.Collections.Generic;
using System.Data.Entity;

namespace Repository.Movimentacao
{
    public class CaixaValorRepository : GenericRepository<CaixaValor>
    {
        public CaixaValorRepository(EntitiesContext context)
             : base(context)
        {

        }

        /// <summary>
        /// Saves a register's opening values, one per payment method. The unit is the caller's
        /// register unit; the stamps and tenant come from the user, as in every save.
        /// </summary>
        public void SalvarFormaPagamento(List<CaixaValor> valores, Models.Localizacao.Unidade unidade, Usuario usuario)
        {
            foreach (CaixaValor valor in valores)
            {
                if (context.Entry(valor).State == EntityState.Detached)
                    context.CaixaValor.Add(valor);
            }
            context.SaveChanges(usuario);
        }
    }
}
