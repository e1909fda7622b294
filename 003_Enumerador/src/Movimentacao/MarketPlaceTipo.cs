using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	/// <summary>
	/// Every value from 0 to 39 is explicit and contiguous, so a new marketplace takes 40.
	/// </summary>
	public enum MarketPlaceTipo : int
	{
		[Description("Ifood")]
		Ifood = 0,
		/// <summary>
		/// These are platforms and services spelled as in their labels; the names stay as they
		/// stand.
		/// </summary>
		[Description("iPOS Call Center")]
		iPOSCallCenter = 1,
		[Description("TorritecGO")]
		TorritecGO = 2,
		[Description("Super Menu")]
		SuperMenu = 3,
		[Description("Logaroo")]
		Logaroo = 4,
		[Description("PedZap")]
		PedZap = 5,
		[Description("iCard - Cardápio Digital")]
		iCardDigital = 6,
		[Description("Anota Ai")]
		AnotaAi = 7,
		[Description("Meu Cardápio Ai")]
		MeuCardapioAi = 8,
		[Description("OnPedido")]
		OnPedido = 9,
		[Description("Rappi")]
		Rappi = 10,
		[Description("Delivery App")]
		DeliveryApp = 11,
		[Description("Delivery Direto")]
		DeliveryDireto = 12,
		[Description("IDelivery")]
		IDelivery = 13,
		[Description("Aipedi")]
		Aipedi = 14,
		[Description("AtivMob")]
		AtivMob = 15,
		[Description("Accon")]
		Accon = 16,
		[Description("GoomerGO")]
		GoomerGO = 17,
		[Description("Uber Eats")]
		UberEats = 18,
		[Description("Aiqfome")]
		Aiqfome = 19,
		[Description("Epadoca")]
		Epadoca = 20,
		/// <summary>
		/// From 21 on, values keep counting by one, and indentation varies without any effect.
		/// </summary>
		[Description("Nivel CashBack")]
		NivelCashBack = 21,
        [Description("B2Food")]
        B2Food = 22,
        [Description("Bigdim")]
        Bigdim = 23,
        [Description("Americanas")]
        Americanas = 24,
        [Description("Jota Já")]
        JotaJa = 25,
        [Description("Servit")]
        Servit = 26,
        [Description("CRM Bônus")]
        CRMBonus = 27,
        [Description("Cresce Vendas")]
        CresceVendas = 28,
        [Description("Quero Delivery")]
        QueroDelivery = 29,
        [Description("Foody Delivery")]
        FoodyDelivery = 30,
        [Description("Falaê")]
        Falae = 31,
        [Description("Woocommerce")]
        Woocommerce = 32,
        [Description("Mercadoo")]
        Mercadoo = 33,
		/// <summary>
		/// Members 34 to 36 continue the same explicit sequence.
		/// </summary>
		[Description("PixCommerce")]
		PixCommerce = 34,
		[Description("MultiPedidos")]
		MultiPedidos = 35,
		[Description("Tem Entrega")]
		TemEntrega = 36,
        [Description("Simbora")]
        Simbora = 37,
        [Description("Clube de Pontos")]
        ClubePontos = 38,
        [Description("Eu Falo")]
        EuFalo = 39,
		[Description("Neem O")]
		NeemO = 44,
        [Description("PDV")]
        Pdv = 69,
        [Description("Zé Delivery")]
        Zedelivery = 70,
        [Description("Keeta")]
        Keeta = 71,
        [Description("Loggi Food")]
        LoggiFood = 72,
        [Description("Nota Fiscal de Serviço")]
        NotaFiscalServico = 73,
    }
}
