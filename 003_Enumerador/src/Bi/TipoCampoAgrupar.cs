using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>
    /// How a dashboard field is aggregated (Soma … Media) or, for a date, grouped (Data … Hora)
    /// (DashboardTabItemModelo.Agrupamento, DashboardTabItemCampo.AgruparTipo, DashboardTabItemCalculo.ModeloAgrupamento).
    /// A date grouping (Ano … Hora) takes DataAgrupar's number, so it shares its number with an aggregate.
    /// </summary>
    public enum TipoCampoAgrupar
    {
        [Description("Soma")] Soma = 0,
        [Description("Contar")] Contar = 1,
        [Description("Mínimo")] Minimo = 2,
        [Description("Máximo")] Maximo = 3,
        [Description("Média")] Media = 4,
        [Description("Data")] Data = 5,
        [Description("Ano")] Ano = 0,
        [Description("Mês")] Mes = 1,
        [Description("Dia")] Dia = 2,
        [Description("Mês/Ano")] MesAno = 3,
        [Description("Dia Completo")] DiaCompleto = 4,
        [Description("Dia da Semana")] DiaSemana = 5,
        [Description("Hora")] Hora = 6,
        [Description("Área")] Area = 13,
        [Description("Diverso")] Diverso = 14,
    }
}
