/*
 * Maps a bank's carteira codes to display text. BancoBase holds the dictionary and its lookup, and
 * each subclass fills the dictionary in its constructor with that bank's codes. Callers pick a
 * subclass, then pass a code to GetDescricao.
 */
using System.Collections.Generic;

namespace Enumerador.Financeiro.Boleto
{
    public class BancoBase
    {
        /// <summary>
        /// The setter is public, so callers can replace the map; each subclass constructor assigns
        /// it, and a plain BancoBase leaves it null.
        /// </summary>
        public Dictionary<string, string> Carteiras { get; set; }

        /// <summary>
        /// Uses the dictionary indexer, so a code the bank does not list throws
        /// KeyNotFoundException instead of returning null; keys match exactly, so "9" does not find
        /// "09".
        /// </summary>
        public string GetDescricao(string carteira)
        {
            return Carteiras[carteira];
        }
    }

    public class BancoBradesco : BancoBase
    {
        public BancoBradesco()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { "09", "Carteira 09" }
            };
        }
    }

    public class BancoBrasil : BancoBase
    {
        public BancoBrasil()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { "11", "Carteira 11 (Variação 019)" },
                { "17", "Carteira 17 (Variações 019 027)" }
            };
        }
    }

    public class BancoCaixa : BancoBase
    {
        public BancoCaixa()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { "RG", "Carteira SIG14" }
            };
        }
    }

    public class BancoDesconhecido : BancoBase
    {
        public BancoDesconhecido()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { string.Empty, string.Empty }
            };
        }
    }

    public class BancoItau : BancoBase
    {
        public BancoItau()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { "109", "Carteira 109" },
                { "112", "Carteira 112" }
            };
        }
    }

    public class BancoSantander : BancoBase
    {
        public BancoSantander()
        {
            this.Carteiras = new Dictionary<string, string>()
            {
                { "101", "Cobrança com registro (101)" }
            };
        }
    }
}
