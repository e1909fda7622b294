using System.ComponentModel;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Substitution-tax base modes numbered 0 to 5, each with Description text.
    /// </summary>
    public enum ModalidadeSubstituicaoTributaria
    {
        [Description("Preço tabelado ou máximo sugerido")]
        PreçoTabeladoOuMaximoSugerido = 0,

        [Description("Lista Negativa (valor)")]
        ListaNegativaValor = 1,

        [Description("Lista Positiva (valor)")]
        ListaPositivaValor = 2,

        [Description("Lista Neutra (valor)")]
        ListaNeutraValor = 3,

        /// <summary>
        /// Shares the name MargemValorAgregado with Modalidade but is 4 here, not 0. Casting a
        /// value by number between the two enums gives a different member.
        /// </summary>
        [Description("Margem Valor Agregado (%)")]
        MargemValorAgregado = 4,

        [Description("Pauta (valor)")]
        PautaValor = 5
    }
}
