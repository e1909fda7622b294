namespace Enumerador.Fiscal.SPED
{
    /// <summary>
    /// The inline codes rely on the implicit numbering from 0. Nenhum falls to 4, and no inline
    /// code is shown for it.
    /// </summary>
    public enum TipoFrete
    {
        PorContaTerceiros, //0 – Por conta de terceiros
        PorContaEmitente,  //1 - Por conta do emitente
        PorContaDestinatario, //2 - Por conta do destinatario
        SemCobrancaFrete,   //3 - SemCobrancaFrete
        Nenhum
    }
}
