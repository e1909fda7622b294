/*
 * A plain record of an id, a name and a phone number.
 */
namespace ViewModels.PDV
{
    public class MalaDiretaViewModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
    }
}
