/*
 * Enumerations for auditing. AuditoriaCampoTipo lists kinds of audited field and has no
 * Description attributes, while AuditoriaTipo lists the actions an audit entry records and labels
 * each member with one. All values are explicit, so declaration order carries no meaning.
 */
using System.ComponentModel;

namespace Enumerador.Seguranca
{
    /// <summary>
    /// SincronizacaoCPF_CNPJ is 28 although it is declared before Inclusao at 22. Bij at 27 and
    /// that member at 28 are the two highest values.
    /// </summary>
    public enum AuditoriaCampoTipo
    {
        Normal = 0,
        Logico = 1,
        Data = 2,
        Hora = 3,
        DataCompleta = 4,
        HoraCompleta = 5,
        Enumerador = 6,
        Moeda = 7,
        Percentual = 8,
        Query = 9,
        Decimal = 10,
        Nunca = 11,
        Seleciona = 12,
        Ativo = 13,
        Igualitario = 14,
        Alteração = 15,
        IgnorarSeDFE = 16,
        EdicaoRelatorio = 17,
        Descricao = 18,
        Lista = 19,
        KeyToValue = 20,
        SincronizacaoCPF = 21,
        SincronizacaoCPF_CNPJ = 28,
        Inclusao = 22,
        GenericSemCopy = 23,
        Exclusão = 24,
        EnumTabelaReferenciada = 25,
        Numeros = 26,
        Bij = 27,
        // Other names the models give to the kinds above.
        Nenhum = Normal,
        Booleano = Logico,
        BOOLEANO = Logico,
        Boolean = Logico,
        Boleano = Logico,
        Bolleando = Logico,
        Binario = Logico,
        DataHora = DataCompleta,
        DATAHORA = DataCompleta,
        DateTime = DataCompleta,
        Enum = Enumerador,
        ENUM = Enumerador,
        Enumeracao = Enumerador,
        EnumDescription = Enumerador,
        SelectListItemEnum = Enumerador,
        Monetario = Moeda,
        Currency = Moeda,
        Valor = Moeda,
        Double = Decimal,
        Decimal2Casas = Decimal,
        Realtorio = EdicaoRelatorio,
        NaoAuditar = Nunca,
        IgnorarSempre = Nunca,
        DoNotTrackAnyTime = Nunca,
    }

    public enum AuditoriaTipo
    {
        [Description("Inclusão")] Inclusao = 1,
        [Description("Edição")] Edicao = 2,
        [Description("Exclusão")] Exclusao = 3,
        [Description("Cancelamento")] Cancelamento = 4,
        [Description("Pagamento")] Pagamento = 5,
        [Description("Estorno")] Estorno = 6,
        [Description("Autorizado")] Autorizado = 7,
        [Description("Relatório")] Relatorio = 8,
        [Description("Ativar")] Ativar = 9,
        [Description("Desativar")] Desativar = 10,
        [Description("Transferência")] Transferencia = 11,
        [Description("Desconto")] Desconto = 12,
        [Description("Acréscimo")] Acrescimo = 13,
        [Description("Agrupar")] Agrupar = 14,
        [Description("Permissão concedida")] PermissaoConcedida = 15,
        [Description("Negociada")] Negociada = 16,
        /// <summary>
        /// Recuperacao (17) is declared after BloqueioDesbloqueio (18); only the explicit numbers
        /// matter.
        /// </summary>
        [Description("Bloqueio/Desbloqueio")] BloqueioDesbloqueio = 18,
        [Description("Recuperação")] Recuperacao = 17,
    }
}
