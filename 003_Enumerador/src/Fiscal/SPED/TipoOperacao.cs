namespace Enumerador.Fiscal.SPED
{
    /* Tipo da Operação:
     * 	0 - Entrada / Aquisição 
     * 	1 - Saída / Prestação 
     */
    public enum TipoOperacao
    {
        /// <summary>
        /// The implicit values 0 and 1 match the codes in the comment above.
        /// </summary>
        EntradaAquisicao,
        SaidaPrestacao
    }
}
