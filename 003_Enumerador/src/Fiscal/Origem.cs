using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Goods origin codes numbered 0 to 7. Each value is the code that its own description and the
	/// other members' descriptions refer to; for example, member 0 excludes codes 3, 4, 5 and 8.
	/// Member names spell out the description with underscores. There is no member 8, so casting 8
	/// here gives an unnamed value.
	/// </summary>
	public enum Origem
	{
        [Description("Nacional, exceto as indicadas nos códigos 3,4,5 E 8")]
        Nacional_exceto_as_indicadas_nos_códigos_3_4_5_E_8 = 0,

        [Description("Estrangeira – importação direta, exceto a indicada no código 6;")]
        Estrangeira_importacao_direta_exceto_a_indicada_no_codigo_6 = 1,

        [Description("Estrangeira – adquirida no mercado interno, exceto a indicada no código 7;")]
        Estrangeira_adquirida_no_mercado_interno_exceto_a_indicada_no_codigo_7 = 2,

        /// <summary>
        /// Pairs with the member at 5: import content above 40% is 3, and at or below 40% is 5.
        /// </summary>
        [Description("Nacional, mercadoria ou bem com conteúdo de importação superior a 40%")]
        Nacional_mercadoria_ou_bem_com_conteudo_de_importacao_superior_a_40 = 3,

        [Description("Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes")]
        Nacional_cuja_producao_tenha_sido_feita_em_conformidade_com_os_processos_produtivos_basicos_de_que_tratam_as_legislacoes_citadas_nos_Ajustes = 4,

        [Description("Nacional, mercadoria ou bem com conteúdo de importação inferior ou igual a 40%;")]
        Nacional_mercadoria_ou_bem_com_conteudo_de_importacao_inferior_ou_igual_a_40 = 5,

        [Description("Estrangeira – importação direta, sem similar nacional, constante em lista da CAMEX e gás natural")]
        Estrangeira_importacao_direta_sem_similar_nacional_constante_em_lista_da_CAMEX_e_gas_natural = 6,

        /// <summary>
        /// Mirrors code 6 for goods bought on the domestic market rather than imported directly,
        /// just as 2 mirrors 1.
        /// </summary>
        [Description("Estrangeira – adquirida no mercado interno, sem similar nacional, constante em lista de resolução do CAMEX e gás natural.")]
        Estrangeira_adquirida_no_mercado_interno_sem_similar_nacional_constante_em_lista_de_resolucao_do_CAMEX_e_gas_natural = 7,
    }
}
