/*
 * Payment direction codes: debit is 0 and credit is 1.
 */
namespace Library.Enumerador
{
    public enum FormaPagamentoOperacao
    {
        Debito = 0,
        Credito = 1
    }
}
