using System;

namespace ViewModels.Fiscal
{
    /// <summary>
    /// Carries the keys for choosing a tax formula: the regime, operation and tax type, the
    /// recipient's place and tax group, the item's classification, and the issuing company and
    /// establishment.
    /// </summary>
    public class ParametroFormulaViewModel
    {
        /// <summary>
        /// Enum: Regime
        /// </summary>
        public byte Regime { get; set; }

        /// <summary>
        /// Operação
        /// </summary>
        public int OperacaoID { get; set; }

        /// <summary>
        /// Enum: ParametroTributoTipo
        /// </summary>
        public byte Tipo { get; set; }

        /// <summary>
        /// País do Destinatário
        /// </summary>
        public int PaisID { get; set; }

        /// <summary>
        /// UF do Destinatário
        /// </summary>
        public byte UFID { get; set; }

        /// <summary>
        /// Município do Destinatário
        /// </summary>
        public int MunicipioID { get; set; }

        /// <summary>
        /// Grupo de Tributação do Destinatário
        /// </summary>
        public int GrupoTributacaoID { get; set; }

        /// <summary>
        /// Item NCM
        /// </summary>
        public int NCMID { get; set; }

        /// <summary>
        /// Item NBS
        /// </summary>
        public int NBSID { get; set; }

        /// <summary>
        /// Item de Empresa Atual
        /// </summary>
        public long ItemID { get; set; }

        /// <summary>
        /// Empresa atual
        /// </summary>
        public int EmpresaID { get; set; }

        /// <summary>
        /// Estabelecimento da Empresa Atual
        /// </summary>
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// Estado do Estabelecimento da Empresa Atual
        /// </summary>
        public byte EstabelecimentoUFID { get; set; }
    }
}
