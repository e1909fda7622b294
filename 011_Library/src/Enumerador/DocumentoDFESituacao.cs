/*
 * Numbered lifecycle states of an electronic fiscal document, starting at 1.
 */
namespace Library.Enumerador
{
    public enum DocumentoDFESituacao
    {
        Pendente = 1,
        Aguardando = 2,
        Processando = 3,
        Autorizado = 4,
        Cancelado = 5,
        Contigencia = 6,
    }
}
