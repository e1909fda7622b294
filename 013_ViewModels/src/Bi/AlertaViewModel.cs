namespace ViewModels.Bi
{
    /// <summary>How an alert rule marks a value in the grid: its kind, colour and cell template.</summary>
    public class AlertaViewModel
    {
        public byte Tipo { get; set; }
        public string Cor { get; set; }
        public string ColunaCor { get; set; }
        public string CellTemplate { get; set; }
    }
}
