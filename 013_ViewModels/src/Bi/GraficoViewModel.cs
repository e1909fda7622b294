namespace ViewModels.Bi
{
    /// <summary>A point of a dashboard chart as its SQL returns it (columns named as the properties).</summary>
    public class GraficoViewModel
    {
        public string Nome { get; set; }
        public string Categoria { get; set; }
        public byte TipoByte { get; set; }
        public decimal EixoY1 { get; set; }
        public int EixoYInteiro1 { get; set; }
    }
}
