/*
 * Holds configuration option sets for version updates, sync scope, device models and themes,
 * downloads, log kinds, printer encoding and model, POS and other integrations, messaging,
 * notifications, service-order kanban and return valuation. Each member has an explicit value and
 * a Description label. Several enums have a single member at 0, so 0 is their only named value.
 */
using System.ComponentModel;

namespace Enumerador.Configuracao
{
    public enum AtualizarVersaoTipo
    {
        [Description("Internet")]
        Internet = 0,
        [Description("Arquivo")]
        Arquivo = 1,
    }

    public enum CaixaSincronizacaoRabbitPor
    {
        [Description("Estabelecimento")]
        Estabelecimento = 0,

        [Description("FrenteCaixa")]
        FrenteCaixa = 1,
    }

    public enum DispositivoEquipamento
    {
        /// <summary>
        /// Celular and Tablet, at 0 and 1, are generic kinds; values 2 to 8 name specific equipment
        /// through their labels.
        /// </summary>
        [Description("Celular")]
        Celular = 0,

        [Description("Tablet")]
        Tablet = 1,

        [Description("Elgin Pay")]
        ElginPlay = 2,

        [Description("Elgin M10")]
        ElginM10 = 3,

        [Description("Gertec GPOS700")]
        GertecGPOS700 = 4,

        [Description("Sunmi D2 Mini")]
        SunmiD2Mini = 5,

        [Description("Stone")]
        Stone = 6,

        [Description("GetNet")]
        GetNet = 7,

        [Description("PagSeguro")]
        PagSeguro = 8,
    }

    public enum DispositivoTema
    {
        [Description("Green")]
        Green = 0,
        [Description("Red")]
        Red = 1,
        [Description("Rosa")]
        Rosa = 2,
        [Description("YellowBlack")]
        YellowBlack = 3,
    }

    public enum DownloadTipo
    {
        [Description("PDV")]
        PDV = 0,
        [Description("Sincronizador")]
        Sincronizador = 1,
        [Description("API")]
        API = 2,
    }

    public enum EventoLogTipo
    {
        /// <summary>
        /// EventoLogTipo, MensageriaIntegrador and MensageriaTipo each hold one member at 0, so the
        /// default of each enum is that member.
        /// </summary>
        [Description("PDV")]
        PDV = 0,
    }

    public enum ImpressoraFormato
    {
        /// <summary>
        /// Identifiers cannot start with a digit, so numeric formats take a leading underscore and
        /// the Description carries the plain digits. The enum values, 1 to 6, are not those digits,
        /// so _850 is 2.
        /// </summary>
        [Description("None")]
        None = 0,
        [Description("437")]
        _437 = 1,
        [Description("850")]
        _850 = 2,
        [Description("852")]
        _852 = 3,
        [Description("860")]
        _860 = 4,
        [Description("UTF8")]
        UTF8 = 5,
        [Description("1252")]
        _1252 = 6,
    }

    public enum ImpressoraModelo
    {
        /// <summary>
        /// Texto is 0, so an unset model reads as Texto rather than any named model.
        /// </summary>
        [Description("Texto")]
        Texto = 0,
        [Description("Epson")]
        Epson = 1,
        [Description("Bematech")]
        Bematech = 2,
        [Description("Daruma")]
        Daruma = 3,
        [Description("Elgin")]
        Elgin = 4,
        [Description("Diebold")]
        Diebold = 5,
    }

    public enum IntegracaoPOSTipo
    {
        [Description("Stone")]
        Stone = 0,
        [Description("Cielo")]
        Cielo = 1,
    }

    /// <summary>
    /// Shares its name with Enumerador.CRM.IntegracaoTipo but not its members, so having both
    /// namespaces in one using scope makes the short name ambiguous.
    /// </summary>
    public enum IntegracaoTipo
    {
        [Description("Boa Vista")]
        BoaVista = 0,
        [Description("Statix")]
        Statix = 1,
        [Description("Conciliador BR")]
        ConciliadorBR = 2,
        [Description("Concil")]
        Concil = 3,
    }

    public enum MensageriaIntegrador
    {
        [Description("BWS")]
        BWS = 0,
    }

    public enum MensageriaTipo
    {
        [Description("Whatsapp")]
        Whatsapp = 0,
    }

    public enum MensageriaWhatsappModelo
    {
        [Description("Todos")]
        Todos = 0,
        [Description("Setor Compra")]
        SetorCompra = 1,
    }

    public enum NotificacaoTipo
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Banner")]
        Banner = 1,
        [Description("Artigo")]
        Artigo = 2,
        [Description("Erro/Bug")]
        ErroNug = 3,
        [Description("Melhoria")]
        Melhoria = 4,
        [Description("Atualização de Software")]
        AtualizacaoSoftware = 5,
        [Description("Chamar Página")]
        ChamarPagina = 6,
        [Description("Cobrança")]
        Cobranca = 7,
        /// <summary>
        /// Normal and NormalHtml are 0 and 8, so the two Normal kinds are not adjacent in numeric
        /// order.
        /// </summary>
        [Description("Normal - Html")]
        NormalHtml = 8,
    }

    public enum OrdemServicoKanbanProcesso
    {
        [Description("Por Ordem de serviço")]
        PorOrdemServico = 0,
        [Description("Por Serviço")]
        PorServico = 1,
    }

    public enum TrocaDevolucaoValorPor
    {
        /// <summary>
        /// ValorTotal is 0 and therefore the default choice.
        /// </summary>
        [Description("Valor Total")]
        ValorTotal = 0,
        [Description("Valor Bruto")]
        ValorBruto = 1,
    }
}
