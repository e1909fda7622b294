/*
 * Display kinds numbered 0 to 9 in sequence, with Inicio and Teste set apart at 100 and 200.
 */
namespace ViewModels.PDV
{
    public enum DisplayTipo
    {
        Venda = 0,
        Encomenda = 1,
        MesaComanda = 2,
        Pagamento = 3,
        PagamentoCartao = 4,
        PagamentoQrCode = 5,
        PagamentoDinheiro = 6,
        Finalizado = 7,
        Montagem = 8,
        Mensagem = 9,
        Inicio = 100,
        Teste = 200
    }
}
