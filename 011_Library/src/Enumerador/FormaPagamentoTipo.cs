/*
 * Payment method kinds numbered 0 to 8, from cash through cashback.
 */
namespace Library.Enumerador
{
    public enum FormaPagamentoTipo
    {
        Dinheiro = 0,
        Cartao = 1,
        Cheque = 2,
        Boleto = 3,
        Ticket = 4,
        Crediario = 5,
        ValeCredito = 6,
        CarteiraDigital = 7,
        Cashback = 8,
    }
}
