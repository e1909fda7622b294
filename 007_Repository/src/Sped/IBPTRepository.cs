/*
 * Looks up IBPT tables and their per-NCM tax rows, and saves an IBPT together with its
 * IBPTImpostos children inside one database transaction. A new record goes through the inherited
 * Novo; an existing one is loaded, its name and UF are copied, and its children are reconciled
 * against the received list before SaveChanges and Commit.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Models.Sped;
using Repository.Seguranca;
using System;
using System.Linq;

namespace Repository.Sped
{
    public class IBPTRepository : GenericRepository<IBPT>
    {
        public IBPTRepository(EntitiesContext context) : base(context)
        {
        }

        public IBPT ObterPorEstado(byte ufId)
        {
            // Sorting on the boolean puts a matching UF first, but when no row matches, some other
            // IBPT row is returned instead; null comes back only when the table is empty.
            return context.IBPT.OrderByDescending(x => x.UFID == ufId).FirstOrDefault();
        }

        public IBPTImpostos ObterPorNcm(int ibptId, int ncmId)
        {
            return context.IBPTImpostos.FirstOrDefault(x => x.IBPTID == ibptId && x.NCMID != null && x.NCMID.Value == ncmId);
        }

        public IBPTImpostos ObterPorNcmCodigo(int ibptId, string ncmCodigo)
        {
            return context.IBPTImpostos.FirstOrDefault(x => x.IBPTID == ibptId && x.NCM == ncmCodigo);
        }

        public void Salvar(IBPT ibpt, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                    if (ibpt.ID == 0)
                    {
                        Novo(ibpt, usuario);
                    }
                    else
                    {
                        var item = ObterPorId(ibpt.ID);
                        item.Nome = ibpt.Nome;
                        item.UFID = ibpt.UFID;
                        // A null list leaves the children untouched, whereas an empty list removes
                        // all of them.
                        if (ibpt.IBPTImpostos != null)
                        {
                            var recebidos = ibpt.IBPTImpostos.ToList();
                            var antigos = item.IBPTImpostos.ToList();
                            foreach (var antigo in antigos)
                            {
                                // Received rows with ID 0 never match an existing child, so they
                                // are handled only by the add loop below.
                                var recebido = recebidos.FirstOrDefault(x => x.ID != 0 && x.ID == antigo.ID);
                                if (recebido == null)
                                {
                                    context.IBPTImpostos.Remove(antigo);
                                }
                                else if (!ReferenceEquals(recebido, antigo))
                                {
                                    recebido.IBPTID = item.ID;
                                    context.Entry(antigo).CurrentValues.SetValues(recebido);
                                }
                            }
                            // Any received row whose ID is 0, or not among the existing children,
                            // is attached as a new child of this IBPT.
                            foreach (var novo in recebidos.Where(x => !antigos.Any(a => a.ID != 0 && a.ID == x.ID)))
                            {
                                novo.IBPTID = item.ID;
                                item.IBPTImpostos.Add(novo);
                            }
                        }
                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // An exception here leaves the transaction uncommitted, so disposing it rolls
                    // back every change made above.
                    throw new Exception(Infra.Resource.InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
