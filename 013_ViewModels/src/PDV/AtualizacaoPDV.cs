using System.Collections.Generic;
using System.IO;

namespace ViewModels.PDV
{
    /// <summary>
    /// Carries the list of update scripts to be applied to a till database, one entry per version.
    /// </summary>
    public class AtualizacaoPDV
    {
        /// <summary>
        /// Version 1 is the schema itself, 004_Models/sql/schema.sql (kept in this assembly), which
        /// records that version in Gerencia.Instrucoes when it is loaded; a database made from it
        /// runs none of these. Later scripts are added after it, in version order, since the
        /// callers take the last item as the newest; the schema file then records the new version.
        /// </summary>
        public AtualizacaoPDV()
        {
            itens = new List<AtualizacaoItem>
            {
                new AtualizacaoItem { Versao = 1, Script = Esquema, Prioridade = 0 },
            };
        }

        static readonly string Esquema = new StreamReader(typeof(AtualizacaoPDV).Assembly.GetManifestResourceStream("ViewModels.PDV.schema.sql")).ReadToEnd();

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
