using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// ICMS payment obligation kinds, each with Portuguese display text in a Description attribute.
    /// Values run 0 to 6 and then 90, with one member at 999, so declaration order does not follow
    /// numeric order.
    /// </summary>
    public enum IcmsRecolher
    {
        [Description("ICMS a recolher")]
        ICMSaRecolher = 0,

        [Description("ICMS da substituição tributária pelas entradas")]
        ICMSdaSubstituicaoTributariaPelasEntradas = 1,

        [Description("ICMS da substituição tributária pelas saídas para o Estado")]
        ICMSdaSubstituicaoTributariaPelasSaidasParaoEstado = 2,

        /// <summary>
        /// Declared between 2 and 3 but numbered 999. Sorting by value puts it after
        /// OutrasObrigacoesdoICMS at 90, and casting 999 yields this member.
        /// </summary>
        [Description("ICMS da substituição tributária pelas saídas para outro Estado")]
        ICMSdaSubstituicaoTributariaPelasSaidasParaOutroEstado = 999,

        [Description("Antecipação do diferencial de alíquotas do ICMS")]
        AntecipacaodoDiferencialdeAliquotasdoICMS = 3,

        [Description("Antecipação do ICMS da importação")]
        AntecipacaodoICMSdaImportacao = 4,

        [Description("Antecipação tributária")]
        AntecipacaoTributaria = 5,

        [Description("ICMS resultante da alíquota adicional dos itens incluídos no Fundo de Combate à Pobreza")]
        ICMSResultantedaAliquotaAdicionalDosItensIncluidosNoFundoDeCombateaPobreza = 6,

        [Description("Outras obrigações do ICMS")]
        OutrasObrigacoesdoICMS = 90
    }
}
