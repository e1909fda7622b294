/*
 * Validates the barcodes (ItemGTIN) attached to a product. Each code's length must match its
 * declared GTIN type and each GTIN code must then pass a check-digit test, while a reference code
 * only has to be non-empty. ValidaDados walks the codes in order and stops at the first failure;
 * ValidarGtin computes the check digit and chooses its method from the code's length.
 */
using Infra.Resource;
using Models.Movimentacao;
using ItemGTINTipo = Enumerador.Fiscal.Gtin;
using System;

namespace Business.Movimentacao
{
    public class ItemBusiness
    {
        /// <summary>
        /// Success is true only when every code passes, and an item with no codes passes. There is
        /// no try/catch here, so a non-digit character, which makes Convert.ToByte throw, reaches
        /// the caller as an exception.
        /// </summary>
        public static GenericSimpleResult ValidaDados(Models.Movimentacao.Item produto)
        {
            GenericSimpleResult result = new GenericSimpleResult();
            // ValidarGtin is an instance method, so one instance is created for the whole loop.
            ItemBusiness itemBusiness = new ItemBusiness();

            #region Barra
            foreach (var gtin in produto.ItemGTIN)
            {
                var tipo = gtin.Tipo;
                var codigo = gtin.Codigo;

                // For each numbered type, a code of the wrong length fails with a message saying
                // whether it is too long or too short; for example, a 13-character code declared
                // as GTIN-12 is too long. A code of the right length goes on to the check-digit
                // test below.
                if (tipo == (byte)ItemGTINTipo.GTIN12 && codigo.Length != 12)
                {
                    if (codigo.Length > 12)
                    {
                        result.Message = "Quantidade de caracteres maior que o tipo GTIN-12";
                        return result;
                    }
                    else if (codigo.Length < 12)
                    {
                        result.Message = "Quantidade de caracteres menor que o tipo GTIN-12";
                        return result;
                    }
                }
                else if (tipo == (byte)ItemGTINTipo.GTIN13 && codigo.Length != 13)
                {
                    if (codigo.Length > 13)
                    {
                        result.Message = "Quantidade de caracteres maior que o tipo GTIN-13";
                        return result;
                    }
                    else if (codigo.Length < 13)
                    {
                        result.Message = "Quantidade de caracteres menor que o tipo GTIN-13";
                        return result;
                    }
                }
                else if (tipo == (byte)ItemGTINTipo.GTIN14 && codigo.Length != 14)
                {
                    if (codigo.Length > 14)
                    {
                        result.Message = "Quantidade de caracteres maior que o tipo GTIN-14";
                        return result;
                    }
                    else if (codigo.Length < 14)
                    {
                        result.Message = "Quantidade de caracteres menor que o tipo GTIN-14";
                        return result;
                    }
                }
                else if (tipo == (byte)ItemGTINTipo.GTIN8 && codigo.Length != 8)
                {
                    if (codigo.Length > 8)
                    {
                        result.Message = "Quantidade de caracteres maior que o tipo GTIN-8";
                        return result;
                    }
                    else if (codigo.Length < 8)
                    {
                        result.Message = "Quantidade de caracteres menor que o tipo GTIN-8";
                        return result;
                    }
                }
                else if (tipo == (byte)ItemGTINTipo.Referencia && string.IsNullOrEmpty(codigo))
                {
                    result.Message = "O código do tipo Referência não pode ser vazio";
                    return result;
                }

                // Runs for every numbered GTIN entry, including types whose length check passed, so
                // length and check digit are both required; a reference code is taken as it is.
                bool isValido = tipo == (byte)ItemGTINTipo.Referencia || itemBusiness.ValidarGtin(codigo, tipo);
                if (!isValido)
                {
                    result.Message = "codigo " + codigo + " invalido";
                    return result;
                }
            }
            #endregion

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Chooses the method by the length of codigo, not by tipo; tipo matters only when the
        /// length is none of 8, 12, 13 or 14. codigo must not be null.
        /// </summary>
        public bool ValidarGtin(string codigo, int tipo)
        {
            // For 13 digits, the first 12 are weighted 1 at odd and 3 at even 1-based positions,
            // and the check digit is what brings the sum up to the next multiple of ten. For
            // 400638133393, the odd digits give 4+0+3+1+3+9 = 20 and the even digits give
            // (0+6+8+3+3+3)×3 = 69, so the sum is 89, the next ten is 90 and the digit is 1.
            if (codigo.Length == 13)
            {
                var baseGTIN = codigo.Substring(0, 12);
                var digitoVerificador = Convert.ToByte(codigo.Substring(codigo.Length - 1));
                byte calculo = 0;
                short totalSomaValor = 0;
                byte proximaDezena;
                byte digitoCalculado;

                for (byte i = 0; i < 12; i++)
                {
                    if ((i + 1) % 2 != 0)
                    {
                        calculo = Convert.ToByte(baseGTIN.Substring(i, 1));
                    }
                    else
                    {
                        calculo = Convert.ToByte(Convert.ToByte(baseGTIN.Substring(i, 1)) * 3);
                    }
                    totalSomaValor = (short)(totalSomaValor + calculo);
                }

                // Always moves up to the next multiple of ten, so a sum already on a multiple
                // gives a gap of 10, which the next line maps to 0. For example, a sum of 90 gives
                // 100, a gap of 10 and a digit of 0.
                proximaDezena = (byte)((Convert.ToInt16(totalSomaValor / 10) + 1) * 10);
                digitoCalculado = (byte)(proximaDezena - totalSomaValor == 10 ? 0 : proximaDezena - totalSomaValor);

                if (digitoVerificador == digitoCalculado)
                {
                    return true;
                }

                return false;
            }
            else if (codigo.Length == 12)
            {
                byte digitoVerificador = Convert.ToByte(codigo.Substring(codigo.Length - 1));
                string baseGTIN = codigo.Substring(0, 11);

                byte soma = 0;
                for (int i = 0; i < 11; i++)
                {
                    byte algarismo = Convert.ToByte(baseGTIN.Substring(i, 1));

                    if (i % 2 == 0)
                        soma += (byte)(algarismo * 3);
                    else
                        soma += algarismo;
                }
                byte digitoCalculado = (byte)((10 - (soma % 10)) % 10);

                return digitoVerificador == digitoCalculado;
            }
            else if (codigo.Length == 14)
            {
                byte digitoVerificador = Convert.ToByte(codigo.Substring(codigo.Length - 1));
                string baseGTIN = codigo.Substring(0, 13);

                byte soma = 0;
                for (int i = 0; i < 13; i++)
                {
                    byte algarismo = Convert.ToByte(baseGTIN.Substring(i, 1));

                    if (i % 2 == 0)
                        soma += (byte)(algarismo * 3);
                    else
                        soma += algarismo;
                }
                byte digitoCalculado = (byte)((10 - (soma % 10)) % 10);

                return digitoVerificador == digitoCalculado;
            }
            else if (codigo.Length == 8)
            {
                byte digitoVerificador = Convert.ToByte(codigo.Substring(codigo.Length - 1));
                string baseGTIN = codigo.Substring(0, 7);

                byte soma = 0;
                for (int i = 0; i < 7; i++)
                {
                    byte algarismo = Convert.ToByte(baseGTIN.Substring(i, 1));

                    if (i % 2 == 0)
                        soma += (byte)(algarismo * 3);
                    else
                        soma += algarismo;
                }
                byte digitoCalculado = (byte)((10 - (soma % 10)) % 10);

                return digitoVerificador == digitoCalculado;
            }
            else if (tipo == (byte)ItemGTINTipo.Referencia)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
