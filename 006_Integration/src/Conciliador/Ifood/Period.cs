/*
 * Data holder for one period: competence, merchant, expected date and status, all as strings.
 */
namespace Integration.Conciliador.Ifood
{
    public class Period
    {
        public string competence { get; set; }
        public string merchantId { get; set; }
        public string expectedDate { get; set; }
        public string status { get; set; }
        public string periodId { get; set; }
    }
}
