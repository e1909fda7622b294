using System.ComponentModel;

namespace Enumerador.Patrimonio
{
    /// <summary>
    /// Vendido is 0, so an unset reason reads as sold.
    /// </summary>
    public enum BemDesativarMotivo
    {
        [Description("Vendido")] Vendido = 0,
        [Description("Perdido")] Perdido = 1,
        [Description("Devolvido")] Devolvido = 2,
        [Description("Doação")] Doacao = 3,
        [Description("Sucata")] Sucata = 4,
    }

    public enum BemLocalizacao
    {
        [Description("Ambiente")] Ambiente = 0,
        [Description("Cliente")] Cliente = 1,
        [Description("Colaborador")] Colaborador = 2,
        [Description("Ambiente/Colaborador")] AmbienteColaborador = 3,
        [Description("Físico")] Fisico = 4,
        [Description("Mudança")] Mudanca = 5,
    }

    /// <summary>
    /// Tipo de Modelo de Bem do patrimônio.
    /// </summary>
    public enum BemModelo
    {
        /// <summary>
        /// Equipamentos físico que possuem controle de número de serie unico.
        /// </summary>
        /// <remarks>
        /// Exemplo de físico com número de serie: Computador.
        /// Só pode existir um equipamento unico.
        /// </remarks>
        [Description("Padrão")] Padrao = 0,

        /// <summary>
        /// Equipamentos físico sem controle de número de serie.
        /// </summary>
        /// <remarks>
        /// Exemplo de físico sem número de serie: Notebook da Samsung, Armário.
        /// </remarks>
        [Description("Barril")] Barril = 1,
    }

    /// <summary>
    /// 2 to 50 are unused: the maintenance and deactivation states start at 51, apart from Ativo
    /// and Excluido. A range check such as "value of 51 or more" covers every non-basic state.
    /// </summary>
    public enum BemStatus
    {
        [Description("Ativo")] Ativo = 0,
        [Description("Excluído")] Excluido = 1,
        [Description("Manutenção Corretiva")] ManutencaoCorretiva = 51,
        [Description("Manutenção Preventiva")] ManutencaoPreventiva = 52,
        [Description("Desativado")] Desativado = 53,
        /// <summary>
        /// Vendido exists both here (54) and in BemDesativarMotivo (0), with different numbers.
        /// </summary>
        [Description("Vendido")] Vendido = 54,
    }

    public enum BemTipo
    {
        [Description("Próprio")] Proprio = 0,
        [Description("Comodato")] Comodato = 1,
        [Description("Terceiros")] Terceiros = 2,
    }
}
