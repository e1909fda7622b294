/*
 * Declares TabelaField, which selects the TabelaAttribute property that
 * GenericEnum<T>.GetTabelaAttributeByField compares, and ContratoServicoTipoOcorrencia, whose
 * members carry display descriptions.
 */
using System.ComponentModel;

namespace Enumerador
{

    public enum TabelaField
    {
        Descricao,
        Codigo,
        Auxiliar,
        Conteudo
    }
    public enum ContratoServicoTipoOcorrencia
    {
        [Description("Adesão")]
        Adesao,
        [Description("Mensal")]
        Mensal,
        [Description("Trimestral")]
        Trimestral,
        [Description("Semestral")]
        Semestral,
        [Description("Anual")]
        Anual,
        [Description("Produto")]
        Produto
    }
}
