/*
 * Holds a date-time string with person and movement IDs.
 */
namespace ViewModels.Movimentacao
{
    public class RomaneioViewModel
    {
        public string DataHora { get; set; }
        public long PessoaId { get; set; }
        public long MovimentoId { get; set; }
    }
}
