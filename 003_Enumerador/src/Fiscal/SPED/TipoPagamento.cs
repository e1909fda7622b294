namespace Enumerador.Fiscal.SPED
{
    public enum TipoPagamento
    {
        /// <summary>
        /// The implicit values match the inline codes. Nenhum, which follows them, takes the value
        /// 3.
        /// </summary>
        Vista,     //0 - À vista
        Prazo,       //1 - A prazo 
        SemPagamento,   //2 – Sem pagamento
        Nenhum
    }
}
