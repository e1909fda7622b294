/*
 * Declares the option sets for BiTipo items: chart and value formats, aggregations, date grouping,
 * filters, comparisons and the alert rules of a dashboard tab item. All members except those of
 * CorTipo carry a DescriptionAttribute with display text for GenericEnum<T>. Values are implicit
 * and zero-based unless assigned, and GraficoTipo and FiltroTipo assign some explicitly.
 */
using System.ComponentModel;

namespace Enumerador.Bi
{
    public enum BiTipo
    {
        [Description("Dashboard")]
        Dashboard,
        [Description("Pivot")]
        Pivot,
        [Description("Relatório")]
        Relatorio
    }

    /// <summary>
    /// Members take 0 to 11 in declared order, and the blank lines between groups have no effect on
    /// the numbering; ObterQuantidadesDiasMesAteHoje is therefore 4.
    /// </summary>
    public enum Funcoes
    {
        [Description("Obter Quantidades de dias no mês")]
        ObterQuantidadesDiasMes,
        [Description("Obter Quantidades de dias na semana")]
        ObterQuantidadesDiasSemana,
        [Description("Obter Quantidades de dias no semestre")]
        ObterQuantidadesDiasSemestre,
        [Description("Obter Quantidades de dias no ano")]
        ObterQuantidadesDiasAno,

        [Description("Obter Quantidades de dias no mês até hoje")]
        ObterQuantidadesDiasMesAteHoje,
        [Description("Obter Quantidades de dias no ano até hoje")]
        ObterQuantidadesDiasAnoAteHoje,
        [Description("Obter Quantidades de dias na semana até hoje")]
        ObterQuantidadesDiasSemanaAteHoje,
        [Description("Obter Quantidades de dias no semestre até hoje")]
        ObterQuantidadesDiasSemestreAteHoje,

        [Description("Obter Quantidades de dias no mês anterior")]
        ObterQuantidadesDiasMesAnterior,

        [Description("Obter Quantidades de dias do período informado")]
        ObterQuantidadesDiasDoPeriodoInformado,

        [Description("Obter Quantidades de dias corrente do período informado")]
        ObterQuantidadesDiasCorrenteDoPeriodoInformado,

        [Description("Obter Quantidades de meses do período informado")]
        ObterQuantidadesMesesDoPeriodoInformado
    }

    public enum AlertaTipo
    {
        [Description("Erro")]
        Erro,
        [Description("Aviso")]
        Aviso,
        [Description("Sucesso")]
        Sucesso,
        [Description("Informativo")]
        Informativo
    }

    /// <summary>
    /// The descriptions are comparison operator symbols rather than words, so GetDescription on
    /// Diferente (5) yields "&lt;&gt;".
    /// </summary>
    public enum CondicaoTipo
    {
        [Description("=")]
        Igual,
        [Description(">")]
        Maior,
        [Description(">=")]
        MaiorIgual,
        [Description("<")]
        Menor,
        [Description("<=")]
        MenorIgual,
        [Description("<>")]
        Diferente
    }

    /// <summary>
    /// DataAgrupar and DataFormato share names such as Ano, Mes, Dia and MesAno but number them
    /// differently: Ano is 0 here and 5 in DataFormato, so a value cannot be cast from one enum to
    /// the other.
    /// </summary>
    public enum DataAgrupar
    {
        [Description("Ano")]
        Ano,
        [Description("Mês")]
        Mes,
        [Description("Dia")]
        Dia,
        [Description("Mês-Ano")]
        MesAno,
        [Description("Dia-Mês-Ano")]
        DiaMesAno,
        [Description("Dia Semana")]
        DiaSemana,
        [Description("Hora")]
        Hora,
        [Description("Dia-Mês-Ano-Hora")]
        DiaMesAnoHora
    }

    public enum DataFormato
    {
        [Description("Data Curta")]
        DataCurta,
        [Description("Data Longa")]
        DataLonga,
        [Description("Data e Hora")]
        DataHora,
        [Description("Dia")]
        Dia,
        [Description("Mês")]
        Mes,
        [Description("Ano")]
        Ano,
        [Description("Mês e Ano")]
        MesAno
    }

    public enum DecimalFormato
    {
        [Description("Número")]
        Numero,
        [Description("Moeda")]
        Moeda,
        [Description("Percentual")]
        Percentual
    }

    public enum CampoModelo
    {
        [Description("Normal")]
        Normal,
        [Description("Calculável")]
        Calculavel,
        [Description("Enumerador")]
        Enumerador
    }

    /// <summary>
    /// Nenhum is last, so its value is 5 rather than 0, and an Agregar field left at its default
    /// reads as Somatorio.
    /// </summary>
    public enum Agregar
    {
        [Description("Somatório")]
        Somatorio,
        [Description("Contagem")]
        Contagem,
        [Description("Mínimo")]
        Minimo,
        [Description("Máximo")]
        Maximo,
        [Description("Média")]
        Media,
        [Description("Nenhum")]
        Nenhum
    }

    /// <summary>
    /// The first three members take 0, 1 and 2, and lineCharts and pieCharts are pinned to 4 and 6,
    /// so 3 and 5 name no member and GetDescription returns an empty string for them.
    /// </summary>
    public enum GraficoTipo
    {
        /// <summary>
        /// An identifier cannot start with a digit, hence the leading underscore; the description
        /// still shows "3D".
        /// </summary>
        [Description("3D")]
        _3dCharts,
        [Description("Área")]
        areaCharts,
        [Description("Coluna e Barra")]
        columnAndBarCharts,
        [Description("Linhas")]
        lineCharts = 4,
        [Description("Pizza")]
        pieCharts = 6
    }

    public enum CorTipo
    {
        @default,
        primary,
        info,
        succcess,
        warning,
        white
    }

    /// <summary>
    /// Numbering matches DataEscolhido (Fixo 0, second member 1, Outros 2), but the second
    /// identifier is spelled Dinâmico here and Dinamico there, so mapping between the two works by
    /// number and not by name.
    /// </summary>
    public enum PeriodoEscolhido
    {
        [Description("Fixo")]
        Fixo,
        [Description("Dinâmico")]
        Dinâmico,
        [Description("Outros")]
        Outros
    }

    public enum DataEscolhido
    {
        [Description("Fixo")]
        Fixo,
        [Description("Dinâmico")]
        Dinamico,
        [Description("Outros")]
        Outros
    }

    public enum DataEscolhidoValor
    {
        [Description("Nulo/Vázio")]
        NuloValor,
        [Description("Não é Nulo/Vázio")]
        NaoNuloValor
    }

    public enum DashboardResultadoTipo
    {
        [Description("Normal")]
        Normal,
        [Description("Comparativo")]
        Comparativo,
        [Description("Select Personalizado")]
        SelectPersonalizado
    }

    /// <summary>
    /// Numbering starts at 1, so default(FiltroTipo), which is 0, names no member, and
    /// GetDescription returns an empty string for an unset field.
    /// </summary>
    public enum FiltroTipo
    {
        [Description("Moeda")]
        Moeda = 1,
        [Description("Número")]
        Numero = 2,
        [Description("Data")]
        Data = 3,
        [Description("Texto")]
        Texto = 4,
        [Description("Período")]
        Periodo = 5,
        [Description("DropDown")]
        DropDown = 6,
        [Description("Mês")]
        Mes = 7,
        [Description("Hora")]
        Hora = 8,
        [Description("Lógico")]
        Logico = 9
    }

    /// <summary>
    /// Members run 0 to 9; ÉDiferenteDe keeps its accented letter, which C# allows in identifiers.
    /// </summary>
    public enum ComparacaoTipo
    {
        [Description("Contém")]
        Contem,
        [Description("Não Contém")]
        NaoContem,
        [Description("Igual a")]
        IgualA,
        [Description("É diferente de")]
        ÉDiferenteDe,
        [Description("Maior que")]
        MaiorQue,
        [Description("Menor que")]
        MenorQue,
        [Description("Maior que ou igual a")]
        MaiorQueOuIgualA,
        [Description("Menor que ou igual a")]
        MenorQueOuIgualA,
        [Description("Vázio (Nulo)")]
        VazioNulo,
        [Description("Não é Vázio (Nulo)")]
        NaoEVazioNulo
    }

    public enum DashboardTabItemModeloTipo
    {
        [Description("Valor")]
        Valor,
        [Description("Argumento")]
        Argumento,
        [Description("Categoria")]
        Categoria,
        [Description("Meta")]
        Meta
    }

    public enum DashboardTabItemCalculoTipo
    {
        [Description("Campo")]
        Campo,
        [Description("Operação")]
        Operacao,
        [Description("Função")]
        Funcao
    }

    public enum DashboardTabItemAlertaTipo
    {
        [Description("Etiqueta")]
        Etiqueta,
        [Description("Colorir cor de fundo")]
        ColorirCorFundo,
        [Description("Colorir cor do texto")]
        ColorirCorTexto,
        [Description("Barra")]
        Barra
    }

    public enum DashboardTabItemAlertaRegraInicio
    {
        [Description("é maior que")]
        EMaiorQue,
        [Description("é maior que ou igual a")]
        EMaiorQueOuIgualA,
        [Description("é")]
        E,
        [Description("é negativo")]
        ENegativo
    }

    public enum DashboardTabItemAlertaRegraFim
    {
        [Description("é menor que")]
        EMenorQue,
        [Description("é menor que ou igual a")]
        EMenorQueOuIgualA,
        [Description("infinito")]
        Infinito
    }

    public enum DashboardTabItemAlertaBarraMinima
    {
        [Description("Menor Valor")]
        MenorValor,
        [Description("Valor")]
        Valor
    }

    public enum DashboardTabItemAlertaBarraMaxima
    {
        [Description("Maior Valor")]
        MaiorValor,
        [Description("Valor")]
        Valor
    }
}
