/*
 * Carries a Modelo and Serie together with a start and an end NF number.
 */
namespace ViewModels.Fiscal
{
    public class DFEInutilizarViewModel
    {
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public long NFInicio { get; set; }
        public long NFFim { get; set; }
    }
}
