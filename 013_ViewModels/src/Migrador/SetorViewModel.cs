/*
 * Describes a sector to import: code, description, acronym and an optional unit.
 */
namespace ViewModels.Migrador
{
    public class SetorViewModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public long? Unidade { get; set; }
    }
}
