using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.dbo
{
    /// <summary>
    /// Filter of the "Meu LanroVia" dashboard: the company, its chosen establishments and the period.
    /// </summary>
    public class MeuLanroViaFiltroViewModel
    {
        public MeuLanroViaFiltroViewModel()
        {
            Estabelecimentos = new List<long>();
        }

        public int EmpresaID { get; set; }
        public List<long> Estabelecimentos { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }

        /// <summary>Start of the first day, as the queries' BETWEEN takes it.</summary>
        public string InicioDataFormatado { get; private set; }

        /// <summary>Last second of the last day, so the whole day counts.</summary>
        public string FimDataFormatado { get; private set; }

        /// <summary>
        /// Brings the period into the formats the queries read (a start after the end is swapped)
        /// and leaves each establishment once.
        /// </summary>
        public void Atualiza()
        {
            var inicio = Inicio.Date;
            var fim = Fim.Date;
            if (inicio > fim)
            {
                var troca = inicio;
                inicio = fim;
                fim = troca;
            }

            InicioDataFormatado = inicio.ToString("yyyy-MM-dd HH:mm:ss");
            FimDataFormatado = fim.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
            Estabelecimentos = (Estabelecimentos ?? new List<long>()).Distinct().ToList();
        }
    }
}
