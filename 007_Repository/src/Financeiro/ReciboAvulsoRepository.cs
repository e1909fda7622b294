/*
 * Stores standalone receipts, with codes numbered separately for each company and establishment,
 * inside a database transaction. Salvar fills a missing Codigo from ObterProximoCodigo and checks
 * the user's permission for the new or edit route. It then either passes the record to Novo or
 * copies fields onto the stored entity and saves with the user. A failure is rethrown as a new
 * Exception before Commit is reached.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace Repository.Financeiro
{
    public class ReciboAvulsoRepository : GenericRepository<ReciboAvulso>
    {
        public ReciboAvulsoRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Reads every Codigo of the same company and establishment as a number and adds one to the
        /// highest; codes 3 and 7 give 8, and no receipts gives 1. A code that is not a number
        /// makes Convert.ToInt64 throw, and nothing here catches it.
        /// </summary>
        public Int64 ObterProximoCodigo(int empresaId, Int64 estabelecimentoId)
        {
            return Convert.ToInt64(ObterTodos().Any(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId) ? ObterTodos().Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList().Max(x => Convert.ToInt64(x.Codigo)) : 0) + 1;
        }

        public void Salvar(ReciboAvulso recibo, Usuario usuario)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(recibo.Codigo))
                        recibo.Codigo = ObterProximoCodigo(usuario.EmpresaID, usuario.EstabelecimentoID).ToString();

                    AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);
                    // ID 0 marks a new record; the edit branch below never copies Codigo, so the
                    // code generated above is stored only for new receipts.
                    if (recibo.ID == 0)
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ReciboAvulso/Novo"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        Novo(recibo, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Financeiro/ReciboAvulso/Editar"))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        ReciboAvulso objeto = ObterPorId(recibo.ID);
                        // A receipt of another company is reported the same way as a missing one.
                        if (objeto == null || objeto.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // A PessoaID of 0 is stored as null, so sending 0 clears the link to a
                        // person.
                        objeto.PessoaID = recibo.PessoaID == null || recibo.PessoaID == 0 ? null : (Int64?)recibo.PessoaID;
                        objeto.EstabelecimentoID = recibo.EstabelecimentoID;
                        objeto.Data = recibo.Data;
                        objeto.PessoaNome = recibo.PessoaNome;
                        objeto.Valor = recibo.Valor;
                        objeto.Referente = recibo.Referente;

                        // The tracked entity loaded by ObterPorId is what gets saved; the incoming
                        // recibo object itself is not attached.
                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                { throw new Exception(InnerException.Exception(ex, false)); }
                finally { transaction.Dispose(); }
            }
        }

        public object GetJson(List<CentroResultado> objetos)
        {
            return objetos.Select(i => new ds<long, Guid, string, string>(i.ID, i.GUID, i.Codigo, i.Nome));
        }
    }
}
