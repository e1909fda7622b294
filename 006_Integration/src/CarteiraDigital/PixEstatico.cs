using Infra.Resource;
using System.Text;

namespace Integration.CarteiraDigital
{
	/// <summary>
	/// Builds a static instant-payment payload as ID, two-digit length, value fields, ending with a
	/// CRC over everything before it.
	/// </summary>
	public class PixEstatico
	{
		//obrigatório	Payload Format Indicator.
		private const string ID_00 = "000201";

		//obrigatório	Define que a transação é do tipo PIX (br.gov.bcb.pix).
		private const string ID_26 = "26";

		//obrigatório	Merchant Category Code - MCC (ISO 18245).
		private const string ID_52 = "52040000";

		//obrigatório	986 Código numérico da moeda (ISO4217). 986 = Real
		private const string ID_53 = "5303986";

		//Valor da Transação.
		private const string ID_54 = "54";

		//obrigatório	Default = *BR* Código do país com 2 caracteres (ISO3166-1 alpha 2).
		private const string ID_58 = "5802BR";

		//obrigatório tamanho: 25	Nome do beneficiário.
		private const string ID_59 = "59";

		//obrigatório tamanho: 15	Local da transação (cidade).
		private const string ID_60 = "6006Brasil";

		//obrigatório	Identificador da transação/pedido. Deve derivar do número do pedido no sistema de origem para facilitar a conciliação entre a transação e o pedido.
		private const string ID_62 = "62";

		//obrigatório	Campo verificador do tipo Cyclic Redundancy Check.
		private const string ID_63 = "6304";

		private string _chave { get; set; }
		private string _recebedor { get; set; }
		private string _id { get; set; }
		private decimal _valor { get; set; }

		public PixEstatico(string chave, string recebedor, string id, decimal valor)
		{
			_chave = chave;
			_recebedor = recebedor;
			_id = id;
			_valor = valor;
		}

		public string GerarPayload()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(ID_00);

			// Merchant account template: the length is computed from the GUI plus key subfield.
			string colChave = GetColunas(_chave);
			string conta = "0014BR.GOV.BCB.PIX" + "01" + colChave + _chave;
			sb.Append(ID_26 + GetColunas(conta) + conta);

			sb.Append(ID_52);

			sb.Append(ID_53);

			string valor = Texto.GetValorFormatadoAmericao(_valor);
			string colValor = GetColunas(valor);
			sb.Append(ID_54 + colValor + valor);

			sb.Append(ID_58);

			_recebedor = Caracteres.RemoverAcentos(_recebedor);
			string colRecebedor = GetColunas(_recebedor);
			sb.Append(ID_59 + colRecebedor + _recebedor);

			sb.Append(ID_60);

			_id = GetCaracteresId(_id);
			string referencia = _id + "***";
			string colId = GetColunas(referencia);

			// The reference label subfield 05 carries the id followed by "***", and the field
			// length counts the whole subfield.
			string adicional = "05" + colId + referencia;
			sb.Append(ID_62 + GetColunas(adicional) + adicional);

			// The CRC is computed over the text including "6304", as the checksum field requires.
			sb.Append(ID_63);

			string crc = Crc16.ComputeCRC(sb.ToString());
			sb.Append(crc);

			return sb.ToString();
		}

		/// <summary>
		/// Two-digit length prefix, e.g. a 7-character value gives "07"; lengths over 99 would give
		/// three digits.
		/// </summary>
		private string GetColunas(string campo)
		{
			int colunas = campo.Length;
			if (colunas < 10)
			{
				return "0" + colunas.ToString();
			}
			else
			{
				return colunas.ToString();
			}
		}

		/// <summary>
		/// Keeps the first four characters before the first dash; throws when that part is shorter
		/// than four.
		/// </summary>
		private string GetCaracteresId(string id)
		{
			string[] traco = id.Split('-');
			return traco[0].Substring(0, 4);
		}
	}
}
