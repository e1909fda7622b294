using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>
    /// Item.ProdutoTipo as the stock updates read it: 1 product, 4 seeds, 8 treated seeds, 9 treated and processed seeds; Lote and Grade keep their own balances, services and kits move their components.
    /// </summary>
    public enum ProdutoTipoEnum
    {
        [Description("Produto")] Produto = 1,
        [Description("Lote")] Lote = 2,
        [Description("Grade")] Grade = 3,
        [Description("Semente")] Semente = 4,
        [Description("Serviço")] Servico = 5,
        [Description("Kit")] Kit = 6,
        [Description("Kit Complementar")] KitComplementar = 7,
        [Description("Semente Beneficiada")] SementeBeneficiado = 8,
        [Description("Semente Beneficiada e Tratada")] SementeBeneficiadoTratado = 9,
        [Description("Granel/Barra")] GranelBarra = 10,
        [Description("Granel/Barra a Dividir")] GranelBarraDividir = 11,
        [Description("Farmácia")] Farmacia = 12,
        [Description("Plano Funerário")] PlanoFunerario = 13,
    }
}
