using Enumerador.Attributes;
using System.Diagnostics.CodeAnalysis;

namespace Enumerador.Fiscal
{
    /// <summary>
    /// Fiscal document models numbered 0 to 7. Each carries a Tabela attribute with three strings,
    /// such as "55", "Nota Fiscal Eletrônica" and "NF-e".
    /// </summary>
    public enum OperacaoModelo
    {
        [Tabela("0", "Normal", "Nenhum")]
        Normal = 0,
        [Tabela("01", "Nota Fiscal", "NF")]
        NotaFiscal = 1,
        [Tabela("54", "Nota Fiscal de Serviço Eletrônica", "NFS-e")]
        NotaFiscalServicoEletronica = 2,
        /// <summary>
        /// The enum value here is 3, not the "55" string in its attribute. Casting 55 to this enum
        /// gives an unnamed value rather than this member.
        /// </summary>
        [Tabela("55", "Nota Fiscal Eletrônica", "NF-e")]
        NotaFiscalEletronica = 3,
        [Tabela("57", "Conhecimento de Transporte Eletrônico – CT-e", "CT-e")]
        ConhecimentodeTransporteEletronicoCTe = 4,
        [Tabela("58", "Manifesto Eletrônico de Documentos Fiscais – MDF-e", "MDF-e")]
        ManifestoEletronicoDeDocumentosFiscais = 5,
        [Tabela("59", "Cupom Fiscal Eletrônico – CF-e", "CF-e")]
        CupomFiscalEletronicoCFe = 6,
        [Tabela("65", "Nota Fiscal Eletrônica ao Consumidor Final – NFC-e", "NFC-e")]
        NotaFiscalEletronicaaoConsumidorFinalNFCe = 7
    }
}
