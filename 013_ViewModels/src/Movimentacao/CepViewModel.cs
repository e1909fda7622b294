namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Postal code answer of the public CEP service (v2); names as in its JSON.
    /// </summary>
    public class CepViewModel
    {
        public string cep { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        public string neighborhood { get; set; }
        public string street { get; set; }
    }
}
