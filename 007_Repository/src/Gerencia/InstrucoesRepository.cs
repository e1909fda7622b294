/*
 * Applies versioned SQL scripts from AtualizacaoPDV to the database and logs each applied script
 * as an Instrucoes row, so the highest logged Versao marks how far the database has been brought.
 * AtualizarBancoDeDados reads that highest version. When AtualizacaoPDV's last item is newer, it
 * passes the whole list to AtualizaBanco, which skips items at or below that version and runs the
 * rest in ascending order over one connection. ExecultaPrioridades runs every item it is given in
 * the same order, without filtering or logging.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.PDV;

namespace Repository.Gerencia
{
    public class InstrucoesRepository : GenericRepository<Models.Gerencia.Instrucoes>
    {
        public InstrucoesRepository(Models.EntitiesContext context) : base(context) 
        {
        }
        /// <summary>
        /// Returns the newest logged script by Versao, or null when nothing has been logged yet.
        /// </summary>
        public Models.Gerencia.Instrucoes UltimaInstrucaoExecutada()
        {
            return context.Instrucoes.OrderByDescending(x => x.Versao).FirstOrDefault();
        }

        public int VersaoAtual()
        {
            // This is the same lookup as UltimaInstrucaoExecutada, but it yields 0 instead of null
            // for an empty log.
            var uiltimoRegistro = context.Instrucoes.OrderByDescending(x => x.Versao).FirstOrDefault();
            if (uiltimoRegistro != null)
                return uiltimoRegistro.Versao;
            else
                return 0;
        }
        /// <summary>
        /// Runs, in version order, only the items newer than versaoAtual.
        /// </summary>
        public void AtualizaBanco(string conexao, List<AtualizacaoPDV.AtualizacaoItem> itens, int versaoAtual)
        {
            using (SqlConnection cnn = new SqlConnection(conexao))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cnn.Open();

                    foreach (var item in itens.OrderBy(x => x.Versao))
                    {
                        // For example, with versaoAtual 3 and items 5, 2, 4, the loop runs 4 and
                        // then 5, and skips 2.
                        if (versaoAtual < item.Versao)
                        {
                            try
                            {
                                var sql = item.Script;
                                cmd.Connection = cnn;
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();

                                var instrucao = new Models.Gerencia.Instrucoes();
                                instrucao.Versao = item.Versao;
                                instrucao.SQL = item.Script;
                                instrucao.Titulo = "Atualização PDV";                                
                                // Each item is logged right after its script succeeds and before
                                // the next script runs, so a failure stops the loop with the
                                // earlier items already executed.
                                this.Novo(instrucao);

                            }
                            catch (Exception ex)
                            {
                                // The inner exception's message is used when there is one. The
                                // rethrown exception carries the version, that message and the
                                // script text, and the caught exception is not attached to it.
                                var e = ex.Message;
                                if (ex.InnerException != null)
                                {
                                    e = ex.InnerException.Message;
                                    throw new Exception(String.Format("VERSAO =>  {0} \n ERRO => {1} \n SCRIPT => {2}", item.Versao, e, item.Script));
                                }
                                throw new Exception(String.Format("VERSAO =>  {0} \n ERRO => {1} \n SCRIPT => {2}", item.Versao, e, item.Script));
                            }

                            versaoAtual = item.Versao;
                        }
                    }

                    cnn.Close();
                }
            }
        }
        public void ExecultaPrioridades(string conexao,List<AtualizacaoPDV.AtualizacaoItem> itens, int versaoAtual)
        {
            using (SqlConnection cnn = new SqlConnection(conexao))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cnn.Open();

                    // Unlike in AtualizaBanco, versaoAtual does not filter items here and nothing
                    // is logged. The first failing script stops the loop with the same wrapped
                    // error.
                    foreach (var item in itens.OrderBy(x => x.Versao))
                    {
                        try
                        {                            
                            var sql = item.Script;
                            cmd.Connection = cnn;
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();                           

                        }
                        catch (Exception ex)
                        {
                            var e = ex.Message;
                            if (ex.InnerException != null)
                            {
                                e = ex.InnerException.Message;
                                throw new Exception(String.Format("VERSAO =>  {0} \n ERRO => {1} \n SCRIPT => {2}", item.Versao, e, item.Script));
                            }
                            throw new Exception(String.Format("VERSAO =>  {0} \n ERRO => {1} \n SCRIPT => {2}", item.Versao, e, item.Script));
                        }

                        versaoAtual = item.Versao;
                    }
                    cnn.Close();
                }
            }
        }
        public Infra.Resource.GenericSimpleResult AtualizarBancoDeDados(string connectionString)
        {
            var gsr = new Infra.Resource.GenericSimpleResult();

            try
            {                
                var uiltimoExecutado = UltimaInstrucaoExecutada();
                int? versao = 0;
                if (uiltimoExecutado != null)
                    versao = uiltimoExecutado.Versao;

                var atualizacao = new AtualizacaoPDV();
                var ultimoItem = atualizacao.itens.LastOrDefault();
                // The update runs when the list's last item is newer than the logged version; that
                // item is the last in list order, not necessarily the highest Versao. It also runs
                // when the list is empty, in which case AtualizaBanco executes nothing and success
                // is still reported. Otherwise gsr is returned without Success or Message set
                // here.
                if (ultimoItem == null || ultimoItem.Versao > versao)
                {
                    AtualizaBanco(connectionString, atualizacao.itens, versao.Value);
                    // Message carries the version that is now highest in the log.
                    gsr.Message = VersaoAtual().ToString();
                    gsr.Success = true;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the wrapped script error, becomes the message, and
                // Success is left unset.
                gsr.Message = Infra.Resource.InnerException.Exception(e,false);
            }

            return gsr;
        }
    }
}
