/*
 * Holds an id, a token string and dataCadastro, which is kept as unparsed text.
 */
namespace ViewModels.Integration
{
    public class BWSUploadViewModel
    {
        public int id { get; set; }
        public string token { get; set; }
        public string dataCadastro { get; set; }
    }
}
