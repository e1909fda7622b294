/*
 * Numbers external sales channels, and each Description holds the display name with the spaces and
 * accents an identifier cannot carry. Every member states its value, so moving or sorting lines
 * changes no number. An integer outside the listed range still casts to the type, but ToString
 * then yields digits and no Description attribute is found.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	/// <summary>
	/// Every value from 0 to 74 is explicit and contiguous, so a new marketplace takes 75.
	/// </summary>
	public enum MarketPlaceTipo : int
	{
		/// <summary>
		/// Value 0 is the enum's default, so an unset field reads as this member; ConciliacaoTipo's
		/// only member is also 0 and has the same Description.
		/// </summary>
		[Description("Ifood")]
		Ifood = 0,
		[Description("iPOS Call Center")]
		iPOSCallCenter = 1,
		/// <summary>
		/// Value 2's Description text reappears as CupomTipo's only member and as
		/// MenuEstabelecimentoTipo's value 0, though the numbers differ.
		/// </summary>
		[Description("TorritecGO")]
		TorritecGO = 2,
		[Description("Super Menu")]
		SuperMenu = 3,
		[Description("Logaroo")]
		Logaroo = 4,
		[Description("PedZap")]
		PedZap = 5,
		/// <summary>
		/// The Description adds a suffix the identifier leaves out, so the display text and the
		/// member name differ here.
		/// </summary>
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
        /// <summary>
        /// The identifier drops the accent its Description keeps, as value 70 does too.
        /// </summary>
        [Description("Falaê")]
        Falae = 31,
        [Description("Woocommerce")]
        Woocommerce = 32,
        [Description("Mercadoo")]
        Mercadoo = 33,
		[Description("PixCommerce")]
		PixCommerce = 34,
		[Description("MultiPedidos")]
		MultiPedidos = 35,
		[Description("Tem Entrega")]
		TemEntrega = 36,
        [Description("Simbora")]
        Simbora = 37,
        /// <summary>
        /// Descriptions at 21, 27, 38, 40 and 41 speak of cashback, bonus, points or loyalty.
        /// </summary>
        [Description("Clube de Pontos")]
        ClubePontos = 38,
        [Description("Eu Falo")]
        EuFalo = 39,
		[Description("Cashback CPF")]
		CashbackCPF = 40,
		[Description("Fidelidade CCC CPF")]
		FidelidadeCCCCPF = 41,
		[Description("Aler")]
		Aler = 42,
		[Description("Pedix")]
		Pedix = 43,
		[Description("Neem O")]
		NeemO = 44,
		[Description("Quero Quero V3")]
		QueroQueroV3 = 45,
		/// <summary>
		/// Values 46, 47 and 48 share one prefix and differ only by the second word.
		/// </summary>
		[Description("Flip Delivery")]
		FlipDelivery = 46,
		[Description("Flip Truck")]
		FlipTruck = 47,
		[Description("Flip Bike")]
		FlipBike = 48,
		[Description("Zona Sul")]
		ZonaSul = 49,
		[Description("Ninja Pop")]
		NinjaPop = 50,
		[Description("CSCFood")]
		CSCFood = 51,
		[Description("Take Eat")]
		TakeEat = 52,
		[Description("Inhloga")]
		Inhloga = 53,
		[Description("So Cardapio")]
		SoCardapio = 54,
		[Description("Kerftta")]
		Kerftta = 55,
		[Description("CHCDelivery")]
		CHCDelivery = 56,
		[Description("Race Entrega")]
		RaceEntrega = 57,
		[Description("Consumato")]
		Consumato = 58,
		[Description("Clube Delivery")]
		ClubeDelivery = 59,
		[Description("Dijk Software")]
		DijkSoftware = 60,
		[Description("Saipos Delivery")]
		SaiposDelivery = 61,
		[Description("Sem Parar Delivery")]
		SemPararDelivery = 62,
		[Description("Tuamaeaguenta")]
		Tuamaeaguenta = 63,
		[Description("Olika")]
		Olika = 64,
		[Description("Dekko")]
		Dekko = 65,
		[Description("Zdrops")]
		Zdrops = 66,
		[Description("Lanro Via V3")]
		LanroViaV3 = 67,
		[Description("Easydrop")]
		Easydrop = 68,
        /// <summary>
        /// Value 69 displays "PDV" while the identifier is Pdv, and 73 and 74 use generic
        /// Portuguese terms rather than a channel name.
        /// </summary>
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
        [Description("Loja")]
        Loja = 74,
    }
}
