/*
 * Keeps ManifestoLog entries. Salvar inserts a new entry inside a transaction after checking the
 * user's permission on the manifest note-search route. GetPorEstabelecimento returns the most
 * recent entries for one establishment within a company.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.Fiscal
{
    public class ManifestoLogRepository : GenericRepository<Models.Fiscal.ManifestoLog>
    {
        public ManifestoLogRepository(EntitiesContext context) : base(context) { }

        public void Salvar(Models.Fiscal.ManifestoLog manifestoLog, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    AutorizacaoRepository autorizaoDB = new AutorizacaoRepository(context);

                    // Only new entries (ID 0) are handled; with a non-zero ID nothing changes and
                    // the transaction commits empty.
                    if (manifestoLog.ID == 0)
                    {
                        if (!autorizaoDB.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/Manifesto/ProcurarNotas"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        Novo(manifestoLog, usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // A failed permission check or insert skips Commit and is rethrown with its
                    // message rebuilt by InnerException.Exception.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        public List<ManifestoLog> GetPorEstabelecimento(int empresaID, long estabelecimentoID)
        {
            // Entries come newest first by Inclusao and are capped at 10: with 25 matching entries
            // only the latest 10 are returned, and with fewer than 10 all of them are.
            return context.ManifestoLog.Where(x => x.EmpresaID == empresaID && x.EstabelecimentoID == estabelecimentoID).OrderByDescending(o => o.Inclusao).Take(10).ToList();
        }
    }
}
