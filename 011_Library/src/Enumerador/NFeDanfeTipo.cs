/*
 * Internal numbered print layout choices, from portrait (1) to electronic message (5).
 */
namespace Library.Enumerador
{
    internal enum NFeDanfeTipo
    {
        tiRetrato = 1,
        tiPaisagem = 2,
        tiSimplificado = 3,
        tiNFCe = 4,
        tiMsgEletronica = 5,
    }
}
