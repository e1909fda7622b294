/*
 * Runs two read-only raw SQL queries against the fiscal tables, each filtered by company and
 * establishment, and maps the result columns by name onto view models through Entity Framework's
 * SqlQuery. The first returns the highest NF number for each model and series pair. The second
 * builds an event timeline for one access key by merging rows from three tables. Both run when
 * ToList is called and return an empty list when nothing matches.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using ViewModels.Fiscal;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        /// <summary>
        /// Only documents with Situacao 4 or 5 count, and each Modelo/Serie pair gives one row. For
        /// example, the rows (55,1,10), (55,1,12) and (65,2,3) yield (55,1,12) and (65,2,3).
        /// </summary>
        public List<DocumentoUltimasNotasPorSerieViewModel> GetNotasPorSerieNumero(int empresaId, long estabelecimentoId)
        {
            var query = @"SELECT
                            Modelo,
                            Serie,
	                        Max(NF) Numero
                        FROM
                            Fiscal.Documento
                        WHERE
                            EmpresaID = @empresaId
                            AND EstabelecimentoID = @estabelecimentoId
                            AND (Situacao = 4 OR Situacao = 5)
                        GROUP BY
                            Modelo, Serie";

            // The aliases Modelo, Serie and Numero must match the view model's property names, or
            // those properties stay unset.
            return context.Database.SqlQuery<DocumentoUltimasNotasPorSerieViewModel>(query,
                    new SqlParameter("@empresaId", empresaId),
                    new SqlParameter("@estabelecimentoId", estabelecimentoId))
                .ToList();
        }

        public List<DocumentoEventosViewModel> GetEventosDFe(int empresaId, long estabelecimentoId, string chave)
        {

            // In a UNION ALL the first SELECT names the columns, so every branch must keep the
            // same column order and compatible types. The Documento branch reuses Inclusao as
            // Autorizacao so it can sort with the others. The ManifestoLog branch groups identical
            // motive, protocol, response time and XML into one row carrying the latest Inclusao.
            // Rows are ordered by Autorizacao.
            var query = @"SELECT Evento, Inclusao, Autorizacao, Protocolo, XML
                                    FROM
                                    (
	                                    SELECT 
		                                    'Autorização de Uso ' Evento,
		                                    M.Inclusao Inclusao,
		                                    M.Autorizacao Autorizacao,
		                                    M.Protocolo,
                                            M.XMLDocumentoAutorizado XML
	                                    from 
		                                    Fiscal.Manifesto M 
	                                    where 
		                                    M.chave = @chave
		                                    AND M.EmpresaID = @empresaId
		                                    AND M.EstabelecimentoID = @estabelecimentoId
	                                    UNION ALL
	                                    SELECT 
		                                    'Entrada ERP LanroVia ' Evento, 
		                                    D.Inclusao Inclusao,
		                                    --D.MovimentoFiscal Autorizacao,
		                                    D.Inclusao Autorizacao,
		                                    D.Protocolo,
                                            D.XMLDocumentoAutorizado XML
	                                    FROM 
		                                    Fiscal.Documento D
	                                    WHERE 
		                                    D.Chave = @chave
		                                    AND D.EmpresaID = @empresaId
		                                    AND D.EstabelecimentoID = @estabelecimentoId

	                                    UNION ALL
	                                    SELECT 
		                                    ML.xMotivo, 
		                                    MAX(ML.Inclusao),
		                                    ML.dhResp,
		                                    ML.Protocolo,
                                            ML.XML
	                                    FROM 
		                                    Fiscal.ManifestoLog ML 
	                                    WHERE 
		                                    ML.chave = @chave
		                                    AND ML.EmpresaID = @empresaId
		                                    AND ML.EstabelecimentoID = @estabelecimentoId
	                                    GROUP BY ML.xMotivo,  ML.Protocolo,  ML.dhResp, ML.XML
                                    ) X
                                    ORDER BY X.Autorizacao";

            // A null chave becomes an empty string because SqlClient treats a null parameter value
            // as not supplied, which would make the query fail.
            return context.Database.SqlQuery<DocumentoEventosViewModel>(query,
                    new SqlParameter("@chave", chave ?? string.Empty),
                    new SqlParameter("@empresaId", empresaId),
                    new SqlParameter("@estabelecimentoId", estabelecimentoId))
                .ToList();
        }
    }
}
