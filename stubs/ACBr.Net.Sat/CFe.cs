// Stand-in for ACBr.Net.Sat's CFe (not served): reads from a CF-e-SAT XML the fields the project
// uses (key, issue date and time, total, recipient).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ACBr.Net.DFe.Core.Document;

namespace ACBr.Net.Sat
{
    public class CFe : DFeDocument<CFe>
    {
        public CFeInfo InfCFe { get; set; } = new CFeInfo();

        /// <summary>
        /// Only the Id attribute, dEmi with hEmi, vCFe and the CNPJ, CPF and xNome of dest are read
        /// here, whereas ACBr.Net.Sat's CFe deserializes the whole CF-e into its object model.
        /// </summary>
        protected override void Ler(XElement root)
        {
            var inf = Filho(root, "infCFe") ?? throw new FormatException("infCFe não encontrado");
            InfCFe.Id = (string)inf.Attribute("Id");

            var ide = Filho(inf, "ide");
            var data = Texto(ide, "dEmi");
            var hora = Texto(ide, "hEmi");
            if (!string.IsNullOrEmpty(data))
                InfCFe.Ide.DhEmissao = DateTime.ParseExact(data + (string.IsNullOrEmpty(hora) ? "000000" : hora),
                    "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

            var total = Texto(Filho(inf, "total"), "vCFe");
            if (!string.IsNullOrEmpty(total))
                InfCFe.Total.VCFe = decimal.Parse(total, CultureInfo.InvariantCulture);

            var dest = Filho(inf, "dest");
            if (dest != null && dest.HasElements)
                InfCFe.Dest = new CFeDest
                {
                    CNPJ = Texto(dest, "CNPJ"),
                    CPF = Texto(dest, "CPF"),
                    Nome = Texto(dest, "xNome")
                };
        }

        private static XElement Filho(XElement pai, string nome)
        {
            return pai?.Elements().FirstOrDefault(e => e.Name.LocalName == nome);
        }

        private static string Texto(XElement pai, string nome)
        {
            return Filho(pai, nome)?.Value;
        }
    }

    public class CFeInfo
    {
        public string Id { get; set; }
        public CFeIde Ide { get; set; } = new CFeIde();
        public CFeDest Dest { get; set; }
        public CFeTotal Total { get; set; } = new CFeTotal();
    }

    public class CFeIde
    {
        public DateTime? DhEmissao { get; set; }
    }

    public class CFeDest
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string Nome { get; set; }
    }

    public class CFeTotal
    {
        public decimal VCFe { get; set; }
    }
}
