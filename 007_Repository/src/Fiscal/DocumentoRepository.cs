/*
 * Reads fiscal Documento records through the Entity Framework context passed to GenericRepository,
 * and every query except the lookups by ID or GUID is limited to one company and establishment.
 * The lookups differ only in eager loading or change tracking. The period searches turn two dates
 * into inclusive whole-day bounds on the emission or entry/exit date, with an optional model
 * filter. The XML manager search builds raw SQL text and runs it through Database.SqlQuery. Two
 * existence checks and a number list cover contingency and third-party documents.
 */
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using ViewModels;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        public DocumentoRepository(EntitiesContext context)
            : base(context)
        {
        }
        /// <summary>
        /// Eager-loads the party, the items with their Item and tax rows, the movements and the
        /// payment forms in one query, so these navigations are filled in on return; yields null
        /// when no ID matches.
        /// </summary>
        public Documento ObterPorIdComInclude(long id)
        {
            return context.Documento.Include(i => i.Pessoa).Include(i => i.DocumentoItem).Include(i => i.DocumentoItem.Select(s => s.Item))
                .Include(i => i.DocumentoItem.Select(s => s.DocumentoItemTributo)).Include(i => i.DocumentoMovimento).Include(i => i.DocumentoFormaPagamento)
                .FirstOrDefault(f => f.ID == id);
        }
        /// <summary>
        /// The entity comes back untracked, so edits to it are not saved by SaveChanges unless it
        /// is attached to the context again.
        /// </summary>
        public Documento ObterPorIdComAsNoTracking(long id)
        {
            return context.Documento.AsNoTracking().FirstOrDefault(f => f.ID == id);
        }
        public Documento ObterPorGuidComAsNoTracking(Guid guid)
        {
            return context.Documento.AsNoTracking().FirstOrDefault(f => f.GUID == guid);
        }
        /// <summary>
        /// Returns only rows with TipoEmissao 0 whose Emission falls in the widened range; an empty
        /// list when nothing matches.
        /// </summary>
        public List<Documento> GetDFEPeriodoPorEmissao(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            // Strips the time and rebuilds the range as the whole first day through 23:59:59.997
            // of the last day, without depending on the current culture.
            var dataInicio = inicio.Date;
            var datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            // Both bounds are inclusive, so a document at exactly midnight of the first day or at
            // 23:59:59.997 of the last day is included.
            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.TipoEmissao == 0 && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0).ToList();
        }
        /// <summary>
        /// Same range and TipoEmissao 0 filter as GetDFEPeriodoPorEmissao, narrowed to one exact
        /// Modelo string.
        /// </summary>
        public List<Documento> GetDFEPeriodoPorEmissaoModelo(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId, string modelo)
        {
            var dataInicio = inicio.Date;
            var datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.TipoEmissao == 0 && x.Emissao.CompareTo(dataInicio) >= 0 && x.Emissao.CompareTo(datafim) <= 0 && x.Modelo == modelo).ToList();
        }

        /// <summary>
        /// Same as GetDFEPeriodoPorEmissao but the range applies to EntradaSaida, so a document is
        /// picked by its entry/exit date rather than its emission date.
        /// </summary>
        public List<Documento> GetDFEPeriodoPorEntradaSaida(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = inicio.Date;
            var datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.TipoEmissao == 0 && x.EntradaSaida.CompareTo(dataInicio) >= 0 && x.EntradaSaida.CompareTo(datafim) <= 0).ToList();
        }
        /// <summary>
        /// Entry/exit-date range narrowed to one exact Modelo string.
        /// </summary>
        public List<Documento> GetDFEPeriodoPorEntradaSaidaModelo(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId, string modelo)
        {
            var dataInicio = inicio.Date;
            var datafim = fim.Date.AddDays(1).AddMilliseconds(-3);

            return context.Documento.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.TipoEmissao == 0 && x.EntradaSaida.CompareTo(dataInicio) >= 0 && x.EntradaSaida.CompareTo(datafim) <= 0 && x.Modelo == modelo).ToList();
        }

        /// <summary>
        /// True as soon as one document has Situacao 6 and a Contigencia flag that is set and true;
        /// a null flag counts as false.
        /// </summary>
        public Boolean TemDocumentosEmContingencia(int empresaId, long estabelecimentoId)
        {
            return context.Documento.AsNoTracking().Any(a => a.EmpresaID == empresaId && a.EstabelecimentoID == estabelecimentoId && a.Situacao == 6 && a.Contigencia != null && a.Contigencia.Value);
        }

        /// <summary>
        /// Lists the NF numbers from inicio to fim inclusive for Situacao 5 contingency documents
        /// of one model and series; rows with a null NF are skipped, and the result is empty if
        /// inicio exceeds fim.
        /// </summary>
        public List<Int64> GetNumeroEmContingenciaCancelados(int empresaId, long estabelecimentoId, string modelo, string serie, Int64 inicio, Int64 fim)
        {
            return context.Documento.AsNoTracking().Where(w => w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId && w.Situacao == 5 && w.Contigencia != null && w.Contigencia.Value && w.Modelo == modelo && w.Serie == serie && w.NF != null && w.NF.Value >= inicio && w.NF.Value <= fim).Select(s => s.NF.Value).ToList();
        }

        public List<Documento> GetDFEGerenciadorXMLPesquisa(DateTime inicio, DateTime fim, Usuario usuario, string chave)
        {
            // The dates are formatted in ISO 8601 and spliced into the SQL text as literals, so
            // the server reads them the same whatever its date format setting. The 23:59:59.997
            // end is the last instant a SQL datetime can store before midnight, which makes
            // BETWEEN cover the whole final day.
            var dataInicio = Convert.ToDateTime(inicio).ToString("yyyy-MM-dd'T'00':'00':'00'.'000", CultureInfo.InvariantCulture);
            var datafim = Convert.ToDateTime(fim).ToString("yyyy-MM-dd'T'23':'59':'59'.'997", CultureInfo.InvariantCulture);
            // Only the optional key goes in as a parameter; the dates, enum codes and user IDs are
            // written into the SQL text.
            var parametros = new List<object>();

            var condicao = string.Format("D.MovimentoFiscal BETWEEN '{0}' AND '{1}' ", dataInicio, datafim);
            // The enum values are cast to byte so they print as their numeric codes in the SQL.
            condicao += string.Format(" AND D.Modelo = {0} ", (byte)Models.Fiscal.Documento.eModeloDocumento.modelo55);
            condicao += string.Format(" AND D.TipoEmissao = {0} ", (byte)Models.Fiscal.Documento.eEmissao.Normal);
            condicao += string.Format(" AND D.Situacao NOT IN ({0}, {1})", (byte)Models.Fiscal.Documento.eStatusDocumento.Digitacao, (byte)Models.Fiscal.Documento.eStatusDocumento.Rejeitado);
            if (!string.IsNullOrEmpty(chave))
            {
                // The key comes from the caller, so it is bound as @chave and not spliced into the
                // text.
                condicao += " AND D.Chave = @chave ";
                parametros.Add(new SqlParameter("@chave", chave));
            }

            // EmpresaID and EstabelecimentoID are taken from the user and formatted as plain
            // numbers, and rows are sorted by series and then by number.
            var sql = string.Format(@"SELECT
	                                    D.ID, D.Chave, D.NF, D.Serie, D.TotalNota, D.XMLDocumentoAutorizado, *
                                    FROM
	                                    Fiscal.Documento D
                                    WHERE
	                                    D.EmpresaID = {0} AND D.EstabelecimentoID = {1} AND {2}
                                    ORDER BY
                                        D.Serie, D.NF", usuario.EmpresaID, usuario.EstabelecimentoID, condicao);

            // Database.SqlQuery materializes Documento objects that the context does not track.
            return context.Database.SqlQuery<Documento>(sql, parametros.ToArray()).ToList();


        }

        /// <summary>
        /// True when a document from this participant with the same model, series and number exists
        /// with Terceiros emission type and Situacao 4.
        /// </summary>
        public bool ExisteDocumentoTerceiros(int empresaId, long estabelecimentoId, long participanteId, string modelo, string serie, int numero)
        {
            return context.Documento.Any(d => d.EmpresaID == empresaId && d.EstabelecimentoID == estabelecimentoId && d.PessoaID == participanteId && d.Modelo == modelo
                                              && d.Serie == serie && d.NF == numero && d.TipoEmissao == (byte) Models.Fiscal.Documento.eEmissao.Terceiros
                                              && d.Situacao == 4);
        }
    }
}
