/*
 * Enumerations for inventory records: who owns an item and who holds it, and the motive for taking
 * an inventory. Each member has a fixed number and its display text in a Description attribute.
 */
using System.ComponentModel;

namespace Enumerador.Sped
{
    public enum IndicadorPropriedade
    {
        [Description("Item de propriedade do informante e em seu poder")] ItemDePropriedadeDoInformanteEemSeuPoder = 0,
        [Description("Item de propriedade do informante em posse de terceiros")] ItemDePropriedadeDoInformanteEmPosseDeTerceiros = 1,
        [Description("Item de propriedade de terceiros em posse do informante")] ItemDePropriedadeDeTerceirosEmPosseDoInformante = 2,
    }

    /// <summary>
    /// Numbering starts at 1, so the default 0 is not a motive and Enum.IsDefined rejects it.
    /// </summary>
    public enum InventarioMotivo
    {
        [Description("No final no período")] NoFinalNoPeriodo = 1,
        [Description("Na mudança de forma de tributação da mercadoria (ICMS)")] NaMudancadeFormaDeTributacaoDaMercadoriaICMS = 2,
        [Description("Na solicitação da baixa cadastral, paralisação temporária e outras situações")] NaSolicitacaoDaBaixaCadastralParalisacaoTemporariaEOutrasSituacoes = 3,
        [Description("Na alteração de regime de pagamento – condição do contribuinte")] NaAlteracaoDeRegimeDePagamentoCondicaoDoContribuinte = 4,
        [Description(" Por determinação dos fiscos")] PorDeterminacaoDosFiscos = 5,
    }
}
