namespace ViewModels.Movimentacao
{
    /// <summary>
    /// One town of a state in the public IBGE towns list; codigo_ibge is its official code.
    /// </summary>
    public class MunicipioViewModel
    {
        public string nome { get; set; }
        public string codigo_ibge { get; set; }
    }
}
