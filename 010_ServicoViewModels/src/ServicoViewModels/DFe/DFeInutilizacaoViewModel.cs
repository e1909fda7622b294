/*
 * Carries the inputs for one Inutilizacao request through DFeViewModel.Inutilizacao, which the
 * DFeViewModel constructor leaves null until a caller assigns it.
 */
namespace ServicoViewModels.DFe
{
    public class DFeInutilizacaoViewModel
    {
        public long InutilizacaoID { get; set; }
        public int Ano {get; set;}
        public int Modelo {get; set;}
        public int Serie {get; set;}
        public int NumeroInicial {get; set;}
        public int NumeroFinal {get; set;}
        public string Justificativa { get; set; }
        public string CNPJ { get; set; }
    }
}
