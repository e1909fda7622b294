/*
 * Holds the data of one payment entry and the result returned after a payment is handled, as plain
 * settable properties with no logic of their own. The only set-up is that CriadoAgora starts false
 * and ImpressaoProducao starts as an empty list. Every other reference property starts null, and
 * every value property starts at its type's default, until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using ViewModels.Fiscal;

namespace ViewModels.Movimentacao
{
    public class PagamentoFormaViewModel
    {
        public long ID { get; set; }
        public Guid GUID { get; set; }
        /// <summary>
        /// GUIDString is stored apart from GUID, and nothing in this class derives one from the
        /// other, so code that changes GUID must also update GUIDString if both are read.
        /// </summary>
        public string GUIDString { get; set; }
        public long CaixaAdiantamentoID { get; set; }
        public Guid CaixaAdiantamentoGUID { get; set; }
        public bool CriadoAgora { get; set; } = false;
        public int FormaPagamentoId { get; set; }
        public string FormaPagamentoNome { get; set; }
        public int CondicaoPagamentoId { get; set; }
        public string CondicaoPagamentoNome { get; set; }
        public decimal Valor { get; set; }
        public string Descricao { get; set; }
        public bool TEF { get; set; }
        public bool Pago { get; set; }
        /// <summary>
        /// These are byte-sized, so each count or code is limited to 0 through 255; assigning a
        /// larger int needs an explicit cast, which wraps in an unchecked context and throws in a
        /// checked one.
        /// </summary>
        public byte QtdeParcelas { get; set; }
        public byte Tipo { get; set; }
        public byte Operadora { get; set; }
        public string Identificacao { get; set; }
        public string IdentificadorCliente { get; set; }
        public string RedeAdquirente { get; set; }
        public string CodigoAutorizacao { get; set; }
        /// <summary>
        /// Receipt date and time are held in two nullable fields; null means the value was never
        /// set, and combining them into one instant is left to whoever reads them.
        /// </summary>
        public DateTime? DataComprovante { get; set; }
        public TimeSpan? HoraComprovante { get; set; }
        public DateTime? DataPreDatado { get; set; }
        public string NSUOriginal { get; set; }
        public string NSUCancelamento { get; set; }

        #region PoS

        public DateTime? DataHoraRedeOriginal { get; set; }
        public string CodigoControle { get; set; }
        /// <summary>
        /// The PoS block uses nullable types (byte?, bool?, DateTime?), so an unset field stays
        /// distinguishable from zero or false.
        /// </summary>
        public byte? Operacao { get; set; }
        public string NumeroCartao { get; set; }
        public byte? TipoFinanciamento { get; set; }
        public string NomeCartaoOuAdministradora { get; set; }
        public string NumeroLogicoTerminal { get; set; }
        public string CodigoEstabelecimento { get; set; }
        public byte? ViasComprovante { get; set; }
        public string TipoCartao { get; set; }
        public string ViaEstabelecimento { get; set; }
        public string ViaCliente { get; set; }
        public string ViaUnica { get; set; }
        public string ViaReduzida { get; set; }
        public bool? Cancelado { get; set; }
        public string CanceladoViaEstabelecimento { get; set; }
        public string CanceladoViaCliente { get; set; }
        public string CanceladoViaUnica { get; set; }
        public string CanceladoViaReduzida { get; set; }
        public string CanceladoCodigoAutorizacao { get; set; }

        #endregion
        public byte SincronizacaoStatus { get; set; }
        public long? SincronizacaoID { get; set; }
        public byte FormaPagamentoTipo { get; set; }
        public byte FormaPagamentoOperacao { get; set; }
        public byte FormaPagamentoFintech { get; set; }
        public string InclusaoFormatado { get; set; }

        public string JSONPagamento { get; set; }
        public string JSONAutorizado { get; set; }
        public string JSONCancelado { get; set; }
        
        /// <summary>
        /// These API strings sit beside the typed DataComprovante, HoraComprovante, DataPreDatado
        /// and DataHoraRedeOriginal values but are not converted to or from them here, so the two
        /// forms can disagree unless the code filling them keeps them aligned.
        /// </summary>
        public string DataComprovanteAPI { get; set; }
        public string HoraComprovanteAPI { get; set; }
        public string DataPreDatadoAPI { get; set; }
        public string DataHoraRedeOriginalAPI { get; set; }
    }

    public class PagamentoRetornoViewModel
    {
        public PagamentoRetornoViewModel()
        {
            // Creating the list up front lets callers Add print lines at once without a null
            // check; XML, Modelo, DFe and the other strings stay null until set.
            ImpressaoProducao = new List<string>();
        }

        public string XML { get; set; }
        public string Modelo { get; set; }
        public DFeXmlViewModel DFe { get; set; }
        public string NumeroAtendimento { get; set; }
        public string MensagemRodape { get; set; }
        public List<string> ImpressaoProducao { get; set; }
    }
}
