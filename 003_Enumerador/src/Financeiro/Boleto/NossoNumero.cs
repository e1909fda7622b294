/*
 * Formats an id into the nosso número for a given bank id and carteira. GetNossoNumero switches on
 * the bank id, then on the carteira, and left-pads the id with zeros to the width that pair needs.
 * Carteiras the listed banks do not support throw ApplicationException, and banks not listed get
 * the id back unchanged.
 */
using System;

namespace Enumerador.Financeiro.Boleto
{
    public class NossoNumero
    {
        /// <summary>
        /// PadLeft never truncates, so an id longer than the target width passes through at its own
        /// length; only the bank 104 branch checks the final length.
        /// </summary>
        public string GetNossoNumero(string pId, int pBancoId, string pCarteira)
        {
            string _retorno = "";
            switch (pBancoId)
            {
                case 1:
                    switch (pCarteira)
                    {
                        case "16":
                        case "18-019":
                            _retorno = pId.PadLeft(10, '0');
                            break;
                        case "17":
                            // Example: id "123" with carteira "17" becomes "00123".
                            _retorno = pId.PadLeft(5, '0');
                            break;
                        default:
                            throw new ApplicationException(string.Format("Carteira {0} não suportada.", pCarteira));
                    }
                    break;
                case 104:
                    //é um número definido pelo beneficiário, sequencial e sem identificação do dígito de controle.
                    //Pode ser utilizado um código numérico, até 15 dígitos, único por nosso número e por cobrança, sendo vedada a reprodução do código em outra cobrança, mesmo em se tratando do mesmo devedor.
                    if (pCarteira == "SR")
                    {
                        // The prefix "24" plus fifteen padded digits gives 17 characters, e.g.
                        // "123" becomes "24000000000000123"; an id longer than 15 characters makes
                        // the result longer, and the check below throws.
                        _retorno = string.Format("24{0}", pId.PadLeft(15, '0'));
                        if (!(_retorno.Length == 17)) throw new ApplicationException("Nosso número inválido.");
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Carteira {0} não suportada.", pCarteira));
                    }
                    break;
                // Pads to 12 for any carteira, with no carteira check.
                case 33:
                    _retorno = pId.PadLeft(12, '0');
                    break;
                case 237:
                    switch (pCarteira)
                    {
                        case "06":
                        case "09":
                            _retorno = pId.PadLeft(11, '0');
                            break;
                        default:
                            throw new ApplicationException(string.Format("Carteira {0} não suportada.", pCarteira));
                    }
                    break;
                case 341:
                    if (pCarteira == "175")
                    {
                        _retorno = pId.PadLeft(8, '0');
                    }
                    else if (pCarteira == "109")
                    {
                        // Returned as given, without padding.
                        _retorno = pId;
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Carteira {0} não suportada.", pCarteira));
                    }
                    break;
                default:
                    _retorno = pId;
                    break;
            }
            return _retorno;
        }
    }
}
