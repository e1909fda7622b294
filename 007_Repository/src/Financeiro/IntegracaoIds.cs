/*
 * Pairs a long ID with a decimal Valor as plain settable properties.
 */
namespace Repository.Financeiro
{
    public class IntegracaoIds
    {
        public long ID { get; set; }
        public decimal Valor { get; set; }
    }
}
