/*
 * A node in a tree: each node lists its sub-nodes in children, created empty, and turns the Ativo
 * flag into Sim or Não for display.
 */
using System.Collections.Generic;

namespace ViewModels.Patrimonio
{
    public class PatrimonioAmbienteViewModel
    {
        public PatrimonioAmbienteViewModel()
        {
            children = new List<PatrimonioAmbienteViewModel>();
        }

        public long ID { get; set; }
        public bool Ativo { get; set; }
        public string Nome { get; set; }
        public string EstabelecimentoNome { get; set; }
        public long? PlanoContaOrigemID { get; set; }

        /// <summary>
        /// Each child is the same type, so the tree can nest to any depth.
        /// </summary>
        public List<PatrimonioAmbienteViewModel> children { get; set; }

        public string AtivoFormatado
        {
            get
            {
                if (!this.Ativo)
                {
                    return "Não";
                }
                else
                {
                    return "Sim";
                }
            }
        }
    }
}
