/*
 * Two string holders: one wraps a column list text, the other groups a table name with three text
 * fragments.
 */
namespace ViewModels.PDV
{
    public class CamposBancoOrigem
    {
        public string ColunasBancoOrigem { get; set; }
    }

    public class TabelasInsert
    {
        public string Tabela { get; set; }
        public string scriptJOIN { get; set; }
        public string camposDinamico { get; set; }
        public string scriptAND { get; set; }
    }
}
