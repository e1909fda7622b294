namespace ViewModels.Bi
{
    /// <summary>The values of a widget's three title lines as its SQL returns them (decimal sums or whole counts).</summary>
    public class WidgetViewModel
    {
        public decimal Titulo1Valor { get; set; }
        public int Titulo1ValorInteiro { get; set; }
        public decimal Titulo2Valor { get; set; }
        public int Titulo2ValorInteiro { get; set; }
        public decimal Titulo3Valor { get; set; }
        public int Titulo3ValorInteiro { get; set; }
    }
}
