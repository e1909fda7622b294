/*
 * Lists count equipment models; the single member sits at 0.
 */
using System.ComponentModel;


namespace Enumerador.Movimentacao
{
    public enum IntegracaoContagemModeloEquipamento : int
    {
        [Description("Compex/Cipher")]
        CompexCipher = 0
    }
}
