/*
 * Carries one grid cell quantity for a movement item, addressed by row and column GUID strings.
 */
namespace ViewModels.Movimentacao
{
    public class MovimentoItemGradeViewModel
    {
        public string GUID { get; set; }
        public string LinhaGUID { get; set; }
        public string ColunaGUID { get; set; }
        public decimal Qtde { get; set; }
    }
}
