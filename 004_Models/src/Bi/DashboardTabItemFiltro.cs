/*
 * Entity mapped to Bi.DashboardTabItemFiltro: the value an item supplies for one
 * DashboardResultadoFiltro, spread across typed columns from PeriodoInicio to Logico, plus
 * condition bytes. The unstored Filtro property turns that value into readable text by branching
 * on the linked DashboardResultadoFiltro.Tipo. Two name properties describe PeriodoEscolhido and
 * PeriodoTipo through GenericEnum.
 */
using Enumerador.Bi;
using Infra.Resource;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Bi
{
    [Table("Bi.DashboardTabItemFiltro")]
    public partial class DashboardTabItemFiltro
    {

        [System.ComponentModel.DataAnnotations.Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long DashboardTabItemID { get; set; }
        public long DashboardResultadoFiltroID { get; set; }
        public byte PeriodoEscolhido { get; set; }
        public byte PeriodoTipo { get; set; }
        public Nullable<System.DateTime> PeriodoInicio { get; set; }
        public Nullable<System.DateTime> PeriodoFim { get; set; }
        public byte TipoFiltro { get; set; }
        public decimal Moeda { get; set; }
        public long Numero { get; set; }
        public string Texto { get; set; }
        public string DropDown { get; set; }
        public byte Mes { get; set; }
        public bool Logico { get; set; }
        public byte Sequencia { get; set; }
        public byte TipoCondicao { get; set; }

        public virtual DashboardTabItem DashboardTabItem { get; set; }
        public virtual DashboardResultadoFiltro DashboardResultadoFiltro { get; set; }

        /// <summary>
        /// Both name properties map their stored byte to a GenericEnum description and are computed
        /// again on each read.
        /// </summary>
        [NotMapped]
        public string PeriodoEscolhidoNome { get { return Enumerador.GenericEnum<DataEscolhido>.GetDescription(PeriodoEscolhido); } }
        [NotMapped]
        public string PeriodoTipoNome { get { return Enumerador.GenericEnum<Enumerador.Componente.DataTipo>.GetDescription(PeriodoTipo); } }

        [NotMapped]
        public string Filtro
        {
            // Returns the empty string when DashboardResultadoFiltro is null, and also for any
            // Tipo other than 3, 4, 5, 6 and 9.
            get
            {
                string f = "";
                if (this.DashboardResultadoFiltro != null)
                {
                    if (this.DashboardResultadoFiltro.Tipo == 5) //Periodo
                    {
                        // When PeriodoEscolhido is 1, Data.ObterPeriodo recomputes the range from
                        // PeriodoTipo and writes it into PeriodoInicio and PeriodoFim. So reading
                        // Filtro changes those properties on the entity, and any dates already
                        // stored are replaced.
                        if (PeriodoEscolhido == 1)
                        {
                            DataPeriodo dp = Data.ObterPeriodo(PeriodoTipo);
                            PeriodoInicio = dp.Inicio;
                            PeriodoFim = dp.Fim;
                        }
                        // The period text needs both ends; if either is null it stays empty. Dates
                        // use ToShortDateString, so their form follows the current culture.
                        if (PeriodoInicio != null && PeriodoFim != null)
                        {
                            f = this.DashboardResultadoFiltro.NomeExibir + ": " + PeriodoInicio.Value.ToShortDateString() + " a " + PeriodoFim.Value.ToShortDateString();
                        }
                    }
                    else if (this.DashboardResultadoFiltro.Tipo == 3) //Data
                    {
                        if (PeriodoInicio != null)
                        {
                            // The date branch needs only PeriodoInicio and labels the comparison
                            // with Condicao.GetFiltroCondicao(TipoFiltro).
                            f = this.DashboardResultadoFiltro.NomeExibir + " " + Infra.Resource.Condicao.GetFiltroCondicao(TipoFiltro) + " " +
                                 PeriodoInicio.Value.ToShortDateString();
                        }
                    }
                    else if (this.DashboardResultadoFiltro.Tipo == 9) //Logico
                    {
                        // Logico prints as "Sim" or "Não".
                        string valor = Logico ? "Sim" : "Não";
                        f = this.DashboardResultadoFiltro.NomeExibir + ": " + valor;
                    }
                    else if (this.DashboardResultadoFiltro.Tipo == 4) //Texto
                    {
                        f = this.DashboardResultadoFiltro.NomeExibir + ": " + Texto;
                    }
                    else if (this.DashboardResultadoFiltro.Tipo == 6) //Numerico
                    {
                        // This branch describes TipoFiltro through ComparacaoTipo and prints
                        // Texto, not Numero or Moeda. For example, NomeExibir "Total" with Texto
                        // "10" gives "Total", then the description, then "10".
                        f = this.DashboardResultadoFiltro.NomeExibir + " " + Enumerador.GenericEnum<ComparacaoTipo>.GetDescription(TipoFiltro) + " " + Texto;
                    }
                }
                return f;
            }
        }

        [NotMapped]
        public string DashboardResultadoFiltroGUID { get; set; }
    }
}
