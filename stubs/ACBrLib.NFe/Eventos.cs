// Stand-in for ACBrLib.NFe's events (not served by any package registry): the NF-e events this
// program loads with CarregarEvento before EnviarEvento. Only the members it sets.
using System;

namespace ACBrLib.NFe
{
    /// <summary>NF-e event codes (tpEvento).</summary>
    public enum TipoEventoNFe
    {
        teCCe = 110110,
        teCancelamento = 110111,
        teManifDestConfirmacao = 210200,
        teManifDestCiencia = 210210,
        teManifDestDesconhecimento = 210220,
        teManifDestOperNaoRealizada = 210240
    }

    public abstract class EventoNFeBase
    {
        public int cOrgao { get; set; }
        public string CNPJ { get; set; }
        public string chNFe { get; set; }
        public DateTime dhEvento { get; set; }
        public int nSeqEvento { get; set; }
        public string versaoEvento { get; set; }

        public abstract TipoEventoNFe tpEvento { get; }
        public abstract string descEvento { get; }
        /// <summary>Text the event carries besides its description (correction or justification).</summary>
        internal virtual string Texto => null;
    }

    /// <summary>Correction letter.</summary>
    public class EventoCCe : EventoNFeBase
    {
        public string xCorrecao { get; set; }
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teCCe;
        public override string descEvento => "Carta de Correcao";
        internal override string Texto => xCorrecao;
    }

    public class EventoManifDestConfirmacao : EventoNFeBase
    {
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teManifDestConfirmacao;
        public override string descEvento => "Confirmacao da Operacao";
    }

    public class EventoManifDestCiencia : EventoNFeBase
    {
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teManifDestCiencia;
        public override string descEvento => "Ciencia da Operacao";
    }

    public class EventoManifDestDesconhecimento : EventoNFeBase
    {
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teManifDestDesconhecimento;
        public override string descEvento => "Desconhecimento da Operacao";
    }

    public class EventoManifDestOperNaoRealizada : EventoNFeBase
    {
        public string xJust { get; set; }
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teManifDestOperNaoRealizada;
        public override string descEvento => "Operacao nao Realizada";
        internal override string Texto => xJust;
    }

    /// <summary>Cancellation, loaded by ACBrNFe.Cancelar itself.</summary>
    internal class EventoCancNFe : EventoNFeBase
    {
        public string nProt { get; set; }
        public string xJust { get; set; }
        public override TipoEventoNFe tpEvento => TipoEventoNFe.teCancelamento;
        public override string descEvento => "Cancelamento";
        internal override string Texto => xJust;
    }
}
