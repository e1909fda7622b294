/*
 * Checks Infra's input helpers: CPF and CNPJ digits and masks, cleanup of typed values, Condicao's
 * date filter SQL, and Arquivo's icon by extension.
 */
using System;
using Infra.Resource;
using Infra.Security;
using Infra.Validation;
using Xunit;

namespace Enterprise.Tests.Infra
{
    public class ValidacaoConsultaTests
    {
        [Fact]
        public void Cpf_e_cnpj_conferem_os_digitos_verificadores()
        {
            // A wrong last digit fails, as do all-equal digits and a ten-digit number.
            Assert.True(DocumentoValidacao.ValidaCPF("529.982.247-25"));
            Assert.False(DocumentoValidacao.ValidaCPF("529.982.247-24"));
            Assert.False(DocumentoValidacao.ValidaCPF("111.111.111-11"));
            Assert.False(DocumentoValidacao.ValidaCPF("5299822472"));

            // The CNPJ check works the same way, and null gives false.
            Assert.True(DocumentoValidacao.ValidaCNPJ("11.222.333/0001-81"));
            Assert.False(DocumentoValidacao.ValidaCNPJ("11.222.333/0001-80"));
            Assert.False(DocumentoValidacao.ValidaCNPJ(null));
        }

        [Fact]
        public void Formatar_poe_a_mascara_pelo_tamanho_e_deixa_o_resto_como_veio()
        {
            // 11 digits get the CPF mask and 14 the CNPJ mask. Other lengths come back unchanged,
            // and null comes back as null.
            Assert.Equal("529.982.247-25", DocumentoValidacao.FormatarCpfCnpj("52998224725"));
            Assert.Equal("11.222.333/0001-81", DocumentoValidacao.FormatarCpfCnpj("11222333000181"));
            Assert.Equal("123", DocumentoValidacao.FormatarCpfCnpj("123"));
            Assert.Null(DocumentoValidacao.FormatarCpfCnpj(null));
        }

        [Fact]
        public void Valor_digitado_perde_aspas_espacos_separadores_e_comentarios()
        {
            // Quotes, semicolons and spaces go, and "--" becomes one hyphen. The hyphens and slash
            // of an order code stay.
            var limpo = SQLInjection.GetValor("12'; DROP TABLE x--");

            Assert.Equal("12DROPTABLEx-", limpo);
            Assert.Equal("PED-2024/01", SQLInjection.GetValor("PED-2024/01"));
            Assert.Null(SQLInjection.GetValor(null));
        }

        [Fact]
        public void Filtro_de_data_cobre_os_dias_inteiros_e_o_outro_valor_testa_vazio()
        {
            // The start's time is dropped and the end is set to 23:59:59, so both whole days are
            // covered. Dates are written month-day-year.
            var sql = Condicao.GetWhereDataFiltro("M.Emissao", new DateTime(2024, 3, 1, 15, 30, 0), new DateTime(2024, 3, 31));

            Assert.Equal(" M.Emissao BETWEEN '03-01-2024 00:00:00' AND '03-31-2024 23:59:59'", sql);
            // 0 tests for NULL and 1 for NOT NULL.
            Assert.Equal(" M.Conclusao IS NULL", Condicao.GetWhereDataFiltroOutroValor(0, "M.Conclusao"));
            Assert.Equal(" M.Conclusao IS NOT NULL", Condicao.GetWhereDataFiltroOutroValor(1, "M.Conclusao"));
        }

        [Fact]
        public void Icone_do_anexo_pela_extensao()
        {
            // Matching ignores case and also takes a full file name. Null gives the generic icon.
            Assert.Equal("fa fa-file-pdf-o", Arquivo.GetIcon(".PDF"));
            Assert.Equal("fa fa-file-excel-o", Arquivo.GetIcon("planilha.xlsx"));
            Assert.Equal("fa fa-file-o", Arquivo.GetIcon(null));
        }
    }
}
