using System.Collections.Generic;

namespace ViewModels.PDV
{
    /// <summary>
    /// Carries the list of update scripts to be applied to a till database, one entry per version.
    /// </summary>
    public class AtualizacaoPDV
    {
        public List<AtualizacaoItem> itens { get; set; }

        public class AtualizacaoItem
        {
            /// <summary>
            /// Each item pairs a version number with the script for that version and a priority
            /// value.
            /// </summary>
            public int Versao { get; set; }
            public string Script { get; set; }
            public int Prioridade { get; set; }
        }
    }
}
