/*
 * Repository for tax situation codes (CST) that returns them filtered by type and regime, or by
 * type and the direction of a given operation. For IPI, PIS and COFINS the direction comes from
 * the Operacao loaded by id, and the codes are split by numeric range after loading. The range
 * filters convert each code with Convert.ToInt16 in memory, so they require numeric Codigo values.
 */
using Models.Fiscal;
using Models.Sped;
using Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Sped
{
    public class SituacaoTributariaRepository : GenericRepository<SituacaoTributaria>
    {
        public SituacaoTributariaRepository(Models.EntitiesContext context) : base(context)
        {

        }

        /// <summary>
        /// Both type and regime must match exactly.
        /// </summary>
        public IList<SituacaoTributaria> ObterPorTipoRegime(Byte tipo, Byte regime)
        {
            return context.SituacaoTributaria.Where(w => w.Tipo == tipo && (w.Regime == regime)).ToList();
        }

        /// <summary>
        /// The operation is loaded on every call, although only the IPI, PIS and COFINS branches
        /// read its Tipo. A tipo outside the four handled values leaves the list empty.
        /// </summary>
        public IList<SituacaoTributaria> ObterSituacaoTributariaPorTipo(byte tipo, int operacaoId)
        {
            OperacaoRepository operacaoRepository = new OperacaoRepository(context);
            Operacao operacao = operacaoRepository.ObterPorId(operacaoId);
            List<SituacaoTributaria> lista = new List<SituacaoTributaria>();

            switch (tipo)
            {
                case (byte)Enumerador.Fiscal.CstTipo.ICMS:
                    lista = context.SituacaoTributaria.Where(x => x.Tipo == (byte)Enumerador.Fiscal.CstTipo.ICMS).ToList();
                    break;
                case (byte)Enumerador.Fiscal.CstTipo.IPI:
                    // The type filter runs in the database, and the numeric range filter below is
                    // applied to the loaded list.
                    lista = context.SituacaoTributaria.Where(x => x.Tipo == (byte)Enumerador.Fiscal.CstTipo.IPI).ToList();
                    if (operacao.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Saida)
                    {
                        // Codigo is parsed as a number on every row, so a non-numeric code throws
                        // here. For IPI, outgoing uses 50–99 and incoming uses 00–49.
                        lista = lista.Where(x => Convert.ToInt16(x.Codigo) >= 50 && Convert.ToInt16(x.Codigo) <= 99).ToList();
                    }
                    else
                    {
                        // Every operation type other than Saida falls here. For example, a code
                        // "07" is kept and "50" is dropped.
                        lista = lista.Where(x => Convert.ToInt16(x.Codigo) >= 00 && Convert.ToInt16(x.Codigo) <= 49).ToList();
                    }
                    break;
                case (byte)Enumerador.Fiscal.CstTipo.PIS:
                    lista = context.SituacaoTributaria.Where(x => x.Tipo == (byte)Enumerador.Fiscal.CstTipo.PIS).ToList();
                    if (operacao.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Saida)
                    {
                        // PIS and COFINS reverse the IPI split: outgoing uses 00–49 and incoming
                        // uses 50–99. Code 99 is also kept for outgoing operations, so it appears
                        // in both directions.
                        lista = lista.Where(x => (Convert.ToInt16(x.Codigo) >= 00 && Convert.ToInt16(x.Codigo) <= 49) || x.Codigo == "99").ToList();
                    }
                    else
                    {
                        lista = lista.Where(x => Convert.ToInt16(x.Codigo) >= 50 && Convert.ToInt16(x.Codigo) <= 99).ToList();
                    }
                    break;
                case (byte)Enumerador.Fiscal.CstTipo.COFINS:
                    lista = context.SituacaoTributaria.Where(x => x.Tipo == (byte)Enumerador.Fiscal.CstTipo.COFINS).ToList();
                    // Uses the same ranges as PIS, including keeping "99" on outgoing operations.
                    if (operacao.Tipo == (int)Enumerador.Fiscal.OperacaoTipo.Saida)
                    {
                        lista = lista.Where(x => (Convert.ToInt16(x.Codigo) >= 00 && Convert.ToInt16(x.Codigo) <= 49) || x.Codigo == "99").ToList();
                    }
                    else
                    {
                        lista = lista.Where(x => Convert.ToInt16(x.Codigo) >= 50 && Convert.ToInt16(x.Codigo) <= 99).ToList();
                    }
                    break;
            }

            return lista;
        }
    }
}
