using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>
    /// How a dashboard field is aggregated (Soma … Media) or, for a date, grouped (Data … Hora)
    /// (DashboardTabItemModelo.Agrupamento, DashboardTabItemCampo.AgruparTipo, DashboardTabItemCalculo.ModeloAgrupamento).
    /// </summary>
    public enum TipoCampoAgrupar
    {
        [Description("Soma")] Soma = 0,
        [Description("Contar")] Contar = 1,
        [Description("Mínimo")] Minimo = 2,
        [Description("Máximo")] Maximo = 3,
        [Description("Média")] Media = 4,
        [Description("Data")] Data = 5,
        [Description("Ano")] Ano = 6,
        [Description("Mês")] Mes = 7,
        [Description("Mês/Ano")] MesAno = 8,
        [Description("Dia")] Dia = 9,
        [Description("Dia Completo")] DiaCompleto = 10,
        [Description("Dia da Semana")] DiaSemana = 11,
        [Description("Hora")] Hora = 12,
        [Description("Área")] Area = 13,
        [Description("Diverso")] Diverso = 14,
    }
}
