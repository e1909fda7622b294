/*
 * Builds and queries reconciliation entries (Conferencia) for a financial account. CarregarDados
 * only fills an unsaved object from its arguments: it stamps the current clock time and stores the
 * generic id in the foreign key that matches the entry type. The three queries filter by company
 * and account. The last two also filter by a date range, and the last one loads payment, reversal
 * and user data and limits the final day of the range by time of day.
 */
using Infra.Resource;
using Models;
using Models.Financeiro;
using Models.Seguranca;
using Repository.dbo;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Models.Fiscal;
using NFe.Classes;
using Infra.Extensions;
using Enumerador.Financeiro;

namespace Repository.Financeiro
{
    public class ConferenciaRepository : GenericRepository<Conferencia>
    {
        public ConferenciaRepository(EntitiesContext context) : base(context) { }

        public Conferencia CarregarDados(int contaFinanceiraID, byte tipo, decimal valor, long id, string historico, Usuario usuario, DateTime data)
        {
            var conferencia = new Conferencia();
            conferencia.Data = data;
            // Hora comes from the current local clock, independent of the data argument.
            conferencia.Hora = TimeSpan.Parse(DateTime.Now.ToLongTimeString());
            conferencia.EmpresaID = usuario.EmpresaID;
            conferencia.ContaFinanceiraID = contaFinanceiraID;
            conferencia.UsuarioID = usuario.Id;
            conferencia.Valor = valor;
            conferencia.Tipo = tipo;
            conferencia.Historico = historico;
            // For types not listed in these branches, all four foreign keys stay unset and id is
            // ignored.
            if (tipo == (byte)TipoConferenciaEnumerador.Pagamento || tipo == (byte)TipoConferenciaEnumerador.Suprimento_Pagamento)
            {
                conferencia.PagamentoID = id;
            }
            else if (tipo == (byte)TipoConferenciaEnumerador.Estorno || tipo == (byte)TipoConferenciaEnumerador.Estorno_Suprimento)
            {
                conferencia.EstornoID = id;
            }
            else if (tipo == (byte)TipoConferenciaEnumerador.Transferencia_Entre_Contas_Recebimento || tipo == (byte)TipoConferenciaEnumerador.Transferencia_Entre_Contas_Pagamento)
            {
                conferencia.TransferenciaContaID = id;
            }
            else if (tipo == (byte)TipoConferenciaEnumerador.Suprimento_Caixa)
            {
                conferencia.CaixaID = id;
            }

            return conferencia;
        }

        public List<Conferencia> ObterTodosPorContaFinanceira(int contaFinanceiraId, int empresaId)
        {
            return context.Conferencia.Where(x => x.ContaFinanceiraID == contaFinanceiraId && x.EmpresaID == empresaId).ToList();
        }
        public List<Conferencia> ObterTodosPorContaFinanceiraPorPeriodo(int contaFinanceiraId, int empresaId, DateTime inicio, DateTime fim)
        {
            // Compares only the date parts of inicio and fim, so both boundary days are included
            // whole.
            return context.Conferencia.Where(x => x.EmpresaID == empresaId && x.ContaFinanceiraID == contaFinanceiraId && x.Data >= inicio.Date && x.Data <= fim.Date).ToList();
        }
        public List<Conferencia> ObterTodosPorContaFinanceiraPorPeriodoIncludes(int contaFinanceiraId, int empresaId, DateTime inicio, DateTime fim)
        {
            // Unlike the previous query, inicio and fim keep their time parts. On fim's own date
            // an entry must also have Hora at or before fim's time of day, while earlier dates
            // pass whole.
            return context.Conferencia
                .Include(i => i.Pagamento.PagamentoItem.Select(s => s.Conta.Pessoa))
                .Include(i => i.Estorno)
                .Include(i => i.Usuario)
                .Include(i => i.Usuario.Pessoa)
                .Where(x => x.EmpresaID == empresaId && x.ContaFinanceiraID == contaFinanceiraId && x.Data >= inicio && x.Data <= fim && (x.Data < fim.Date || x.Hora <= fim.TimeOfDay)).ToList();
        }
    }
}
