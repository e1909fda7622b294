/*
 * Wraps a list of Localizacao; the constructor creates the list empty, so callers can Add to it at
 * once.
 */
using System.Collections.Generic;

namespace Models.Movimentacao
{
    public class LocalizacaoList
    {
        public LocalizacaoList()
        {
            Localizacoes = new List<Localizacao>();
        }

        public List<Localizacao> Localizacoes { get; set; }
    }
}
