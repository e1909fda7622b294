using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Models.Fiscal;
using Models.Movimentacao;

namespace Repository.Fiscal
{
    /// <summary>
    /// The documents of a tax bookkeeping (SPED) period and what its registers list from them:
    /// participants, units, products and complementary information.
    /// </summary>
    public partial class DocumentoRepository
    {
        /// <summary>
        /// Entries of the period by their entry date and exits by their issue date, of the company
        /// and establishment, once authorized (situation 4 or above), with items, taxes and payment
        /// forms loaded.
        /// </summary>
        public IQueryable<Documento> GetPeriodoPorMovimentoFiscalSPED(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = inicio.Date;
            var dataFim = fim.Date.AddDays(1);
            return DocumentosSPED(empresaId, estabelecimentoId)
                .Where(x => (x.Natureza == 0 && x.EntradaSaida >= dataInicio && x.EntradaSaida < dataFim)
                         || (x.Natureza != 0 && x.Emissao >= dataInicio && x.Emissao < dataFim));
        }

        public IQueryable<Documento> GetPeriodoPorMovimentoFiscalSPEDEntrada(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = inicio.Date;
            var dataFim = fim.Date.AddDays(1);
            return DocumentosSPED(empresaId, estabelecimentoId).Where(x => x.Natureza == 0 && x.EntradaSaida >= dataInicio && x.EntradaSaida < dataFim);
        }

        public IQueryable<Documento> GetPeriodoPorEmissaoSPEDSaida(DateTime inicio, DateTime fim, int empresaId, long estabelecimentoId)
        {
            var dataInicio = inicio.Date;
            var dataFim = fim.Date.AddDays(1);
            return DocumentosSPED(empresaId, estabelecimentoId).Where(x => x.Natureza != 0 && x.Emissao >= dataInicio && x.Emissao < dataFim);
        }

        private IQueryable<Documento> DocumentosSPED(int empresaId, long estabelecimentoId)
        {
            return context.Documento
                .Include(i => i.Pessoa)
                .Include(i => i.DocumentoItem.Select(s => s.DocumentoItemTributo))
                .Include(i => i.DocumentoFormaPagamento)
                .Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Situacao >= 4);
        }

        /// <summary>The participants of the documents (0150), each once.</summary>
        public IEnumerable<Models.dbo.Pessoa> GetPessoaPorEmissao(List<Documento> documentos)
        {
            return documentos.Where(w => w.Pessoa != null).Select(s => s.Pessoa).GroupBy(g => g.ID).Select(s => s.First());
        }

        /// <summary>The units of the documents' items (0190), each once.</summary>
        public List<Medida> GetMedidaPorEmissao(List<Documento> documentos)
        {
            return documentos.SelectMany(s => s.DocumentoItem).Where(w => w.Medida != null).Select(s => s.Medida).GroupBy(g => g.ID).Select(s => s.First()).ToList();
        }

        /// <summary>The products of the documents' items (0200), each once.</summary>
        public List<Item> GetItemPorEmissao(List<Documento> documentos)
        {
            return documentos.SelectMany(s => s.DocumentoItem).Where(w => w.Item != null).Select(s => s.Item).GroupBy(g => g.ID).Select(s => s.First()).ToList();
        }

        /// <summary>The complementary information texts of the documents (0450) that have a text.</summary>
        public List<DocumentoInformacaoComplementar> GetInfoComplementarPorEmissao(List<Documento> documentos)
        {
            return documentos.Where(w => w.DocumentoInformacaoComplementar != null).SelectMany(s => s.DocumentoInformacaoComplementar).Where(w => !string.IsNullOrWhiteSpace(w.Texto)).ToList();
        }
    }
}
