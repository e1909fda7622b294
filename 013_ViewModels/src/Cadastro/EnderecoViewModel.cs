/*
 * Address data carrier whose coordinates are kept as strings. Completo is set on its own and is
 * not built from the other fields.
 */
namespace ViewModels.Cadastro
{
    public class EnderecoViewModel
    {
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        public string Municipio { get; set; }
        public string UF { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public string Completo { get; set; }
    }
}
