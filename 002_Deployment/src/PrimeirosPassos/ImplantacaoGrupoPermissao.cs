/*
 * Defines four ordered lists of getting-started screens, one per product track: financial, fiscal,
 * movement with fiscal, and movement. Each constructor creates a Paginas helper and fills telas in
 * display order. It mixes entries built inline (Numero, Titulo, Descricao, Url, empty UrlHelp)
 * with entries returned by Paginas methods that take the step number. All lists open with the same
 * seven steps (company, collaborators, permission groups, users, permissions, logs, audit) and
 * then diverge by module. All the work happens in the constructors, so each new instance starts
 * with its complete list.
 */
using System.Collections.Generic;

namespace Deployment.PrimeirosPassos
{
    /// <summary>
    /// Financial track: 22 steps numbered 1 to 22 with no gaps, running from company setup through
    /// payables and receivables to commission closing.
    /// </summary>
    public class FinanceiroPaginas
    {
        /// <summary>
        /// Public and mutable. After construction, index i holds the step numbered i+1.
        /// </summary>
        public List<Tela> telas;
        public FinanceiroPaginas()
        {
            telas = new List<Tela>();
            var paginas = new Paginas();
            
            // The company step is built inline. Its description names only the basic company
            // fields, while the fiscal tracks use a longer text.
            Tela tela1 = new Tela();
            tela1.Numero = 1;
            tela1.Titulo = "Empresa";
            tela1.Descricao = "Nesse cadastro você vai informar CNPJ, IE, Endereço, Contatos, Emails e Logo.";
            tela1.Url = "Cadastro/Empresa";
            tela1.UrlHelp = "";
            telas.Add(tela1);

            // From here each call passes the next step number, keeping the numbering continuous
            // with the inline entries.
            telas.Add(paginas.Colaboradores(2));
            telas.Add(paginas.GrupoPermissoes(3));
            telas.Add(paginas.Usuarios(4));

            telas.Add(paginas.Permissoes(5));
            telas.Add(paginas.Logs(6));
            telas.Add(paginas.Auditoria(7));
            telas.Add(paginas.PlanoContas(8));
            telas.Add(paginas.CentroResultados(9));
            telas.Add(paginas.ContasFinanceiras(10));
            telas.Add(paginas.FormasPagamentos(11));
            
            // Participants are inlined as number 12, between payment forms (11) and the control
            // panel (13).
            Tela tela12 = new Tela();
            tela12.Numero = 12;
            tela12.Titulo = "Participantes";
            tela12.Descricao = "Cadastro de Clientes ,Fornecedores, Transportadoras, entre outros.";
            tela12.Url = "Cadastro/Participante";
            tela12.UrlHelp = "";
            telas.Add(tela12);

            telas.Add(paginas.PainelControle(13));
            telas.Add(paginas.ContasReceber(14));
            telas.Add(paginas.ContasPagar(15));
            telas.Add(paginas.Pagamentos(16));
            telas.Add(paginas.Negociacao(17));
            telas.Add(paginas.ContasPagarFixas(18));
            telas.Add(paginas.TransferenciasEntreContas(19));
            telas.Add(paginas.FluxoCaixa(20));

            // Commission setup is inline at 21, and its Url is written with a leading slash.
            var tela21 = new Tela();
            tela21.Numero = 21;
            tela21.Titulo = "Comissões";
            tela21.Descricao = "Configure como será implantado as comissões, a comissão pode ser configurada pela as seguintes situações: Contas a receber, Venda/Encomenda, Ordem de Serviço e Produtos/Serviços.";
            tela21.Url = "/Financeiro/Comissao";
            tela21.UrlHelp = "";
            telas.Add(tela21);

            // The list ends with commission closing as step 22.
            telas.Add(paginas.FechamentoComissaoMovimentacao(22));
        }
    }

    /// <summary>
    /// Fiscal track: 21 entries whose numbers run 1 to 7, then jump to 12 and continue to 25.
    /// </summary>
    public class FiscalPaginas
    {
        /// <summary>
        /// From index 7 on, Numero is the index plus 5: telas[7] is step 12 and telas[20] is step
        /// 25.
        /// </summary>
        public List<Tela> telas;
        public FiscalPaginas()
        {
            telas = new List<Tela>();
            var paginas = new Paginas();
            Tela tela1 = new Tela();
            tela1.Numero = 1;
            tela1.Titulo = "Empresa";
            // This company description adds certificate and fiscal information to the fields named
            // in the financial track.
            tela1.Descricao = "Nesse cadastro você vai informar CNPJ, IE, Endereço, Contatos, Emails,Logo, Informações de certificado e Informações Fiscais.";
            tela1.Url = "Cadastro/Empresa";
            tela1.UrlHelp = "";
            telas.Add(tela1);
            telas.Add(paginas.Colaboradores(2));
            telas.Add(paginas.GrupoPermissoes(3));
            telas.Add(paginas.Usuarios(4));
            telas.Add(paginas.Permissoes(5));
            telas.Add(paginas.Logs(6));
            telas.Add(paginas.Auditoria(7));

            // Numbers 8 to 11 are skipped, so the eighth entry carries Numero 12.
            Tela tela12 = new Tela();
            tela12.Numero = 12;
            tela12.Titulo = "Participantes";
            tela12.Descricao = "Cadastro de Clientes ,Fornecedores, Transportadoras, entre outros.";
            tela12.Url = "Cadastro/Participante";
            tela12.UrlHelp = "";
            telas.Add(tela12);

            telas.Add(paginas.PainelControle(13));

            // Operation is written inline at 14 with a text about outbound document types. The
            // movement tracks call paginas.Operacao instead.
            Tela tela14 = new Tela();
            tela14.Numero = 14;
            tela14.Titulo = "Operação";
            tela14.Descricao = "Cadastro para informar quais tipos de Saída, como por exemplo: NF-e, NFS-e, entre outros.";
            tela14.Url = "Movimentacao/Operacao";
            tela14.UrlHelp = "";
            telas.Add(tela14);

            telas.Add(paginas.TabelasDePrecos(15));

            // Product and tax setup follows in order: sectors, units, grids, tax groups, taxes,
            // formulas, rules, interstate operations and products.
            telas.Add(paginas.Setores(16));
            telas.Add(paginas.Medidas(17));
            telas.Add(paginas.GradeProdutos(18));
            telas.Add(paginas.GrupoTributacao(19));
            telas.Add(paginas.Tributos(20));
            telas.Add(paginas.FormulaTributo(21));
            telas.Add(paginas.RegraTributacao(22));
            telas.Add(paginas.OperacoesInterestadual(23));
            telas.Add(paginas.Produtos(24));
            // The fiscal list closes with DFe as number 25.
            telas.Add(paginas.DFe(25));
        }
    }

    /// <summary>
    /// Movement-with-fiscal track: 47 steps numbered 1 to 47 with no gaps. It combines the
    /// financial steps, the tax setup and the stock, sales and cash steps.
    /// </summary>
    public class MovimentacaoFiscalPaginas
    {
        public List<Tela> telas;
        public MovimentacaoFiscalPaginas()
        {
            telas = new List<Tela>();
            var paginas = new Paginas();
            Tela tela1 = new Tela();
            tela1.Numero = 1;
            tela1.Titulo = "Empresa";
            tela1.Descricao = "Nesse cadastro você vai informar CNPJ, IE, Endereço, Contatos, Emails,Logo, Informações de certificado e Informações Fiscais.";
            tela1.Url = "Cadastro/Empresa";
            tela1.UrlHelp = "";
            telas.Add(tela1);
            telas.Add(paginas.Colaboradores(2));
            telas.Add(paginas.GrupoPermissoes(3));
            telas.Add(paginas.Usuarios(4));
            telas.Add(paginas.Permissoes(5));
            telas.Add(paginas.Logs(6));

            telas.Add(paginas.Auditoria(7));

            telas.Add(paginas.PlanoContas(8));
            telas.Add(paginas.CentroResultados(9));

            // Financial accounts and payment forms are inline here instead of coming from
            // paginas.ContasFinanceiras and FormasPagamentos. Their descriptions add notes on the
            // point-of-sale till account and on forms used in sales.
            Tela tela10 = new Tela();
            tela10.Numero = 10;
            tela10.Titulo = "Contas Financeiras";
            tela10.Descricao = "Nesse cadastro você informa suas contas, por exemplo: Cofre, Contas Bancárias, entre outros. Obs.: Cada frente caixa é obrigatório ter uma conta financeira 'Conta Caixa PDV ?'.";
            tela10.Url = "Financeiro/ContaFinanceira";
            tela10.UrlHelp = "";
            telas.Add(tela10);

            Tela tela11 = new Tela();
            tela11.Numero = 11;
            tela11.Titulo = "Formas de Pagamentos";
            tela11.Descricao = "Escolha as formas de pagamentos, como por exemplo: Dinheiro, Cartão, Cheque, entre outros. Obs.: Poderá informar quais formas serão utilizados na venda.";
            tela11.Url = "Financeiro/FormaPagamento";
            tela11.UrlHelp = "";
            telas.Add(tela11);

            Tela tela12 = new Tela();
            tela12.Numero = 12;
            tela12.Titulo = "Participantes";
            tela12.Descricao = "Cadastro de Clientes ,Fornecedores, Transportadoras, entre outros.";
            tela12.Url = "Cadastro/Participante";
            tela12.UrlHelp = "";
            telas.Add(tela12);

            telas.Add(paginas.PainelControle(13));

            telas.Add(paginas.ContasReceber(14));
            telas.Add(paginas.ContasPagar(15));
            telas.Add(paginas.Pagamentos(16));
            telas.Add(paginas.Negociacao(17));
            telas.Add(paginas.ContasPagarFixas(18));
            telas.Add(paginas.TransferenciasEntreContas(19));
            telas.Add(paginas.FluxoCaixa(20));

            // Operation comes from Paginas here, at 21.
            telas.Add(paginas.Operacao(21));

            telas.Add(paginas.TabelasDePrecos(22));

            telas.Add(paginas.Setores(23));
            telas.Add(paginas.Medidas(24));
            telas.Add(paginas.GradeProdutos(25));
            // These five tax steps, 26 to 30, are what this list has beyond MovimentacaoPaginas.
            telas.Add(paginas.GrupoTributacao(26));
            telas.Add(paginas.Tributos(27));
            telas.Add(paginas.FormulaTributo(28));
            telas.Add(paginas.RegraTributacao(29));
            telas.Add(paginas.OperacoesInterestadual(30));
            telas.Add(paginas.Produtos(31));

            // Stock steps 32 to 35 cover inventory count, purchases, adjustment and transfer.
            telas.Add(paginas.Balanco(32));
            telas.Add(paginas.Compras(33));
            telas.Add(paginas.AcertoJusteEstoque(34));
            telas.Add(paginas.TransferenciaEstoque(35));

            telas.Add(paginas.ComissaoMovimentacao(36));

            // Sales and cash steps follow, ending with commission closing at 47.
            telas.Add(paginas.Orcamentos(37));
            telas.Add(paginas.Vendas(38));
            telas.Add(paginas.Romaneio(39));
            telas.Add(paginas.Servicos(40));
            telas.Add(paginas.OrdemServico(41));
            telas.Add(paginas.Encomendas(42));
            telas.Add(paginas.FrenteCaixa(43));
            telas.Add(paginas.Caixa(44));
            telas.Add(paginas.GestaoCaixa(45));
            telas.Add(paginas.ConferenciaCaixa(46));
            telas.Add(paginas.FechamentoComissaoMovimentacao(47));
        }
    }

    /// <summary>
    /// Movement track: 42 steps numbered 1 to 42. It has the same sequence as
    /// MovimentacaoFiscalPaginas minus the five tax steps, so every step after grids is 5 lower.
    /// </summary>
    public class MovimentacaoPaginas
    {
        public List<Tela> telas;
        public MovimentacaoPaginas()
        {
            telas = new List<Tela>();
            var paginas = new Paginas();

            Tela tela1 = new Tela();
            tela1.Numero = 1;
            tela1.Titulo = "Empresa";
            tela1.Descricao = "Nesse cadastro você vai informar CNPJ, IE, Endereço, Contatos, Emails e Logo.";
            tela1.Url = "Cadastro/Empresa";
            tela1.UrlHelp = "";
            telas.Add(tela1);
            telas.Add(paginas.Colaboradores(2));
            telas.Add(paginas.GrupoPermissoes(3));
            telas.Add(paginas.Usuarios(4));

            telas.Add(paginas.Permissoes(5));
            telas.Add(paginas.Logs(6));
            telas.Add(paginas.Auditoria(7));

            telas.Add(paginas.PlanoContas(8));
            telas.Add(paginas.CentroResultados(9));

            // As in the fiscal movement track, accounts and payment forms are inline with
            // point-of-sale notes.
            Tela tela10 = new Tela();
            tela10.Numero = 10;
            tela10.Titulo = "Contas Financeiras";
            tela10.Descricao = "Nesse cadastro você informa suas contas, por exemplo: Cofre, Contas Bancárias, entre outros. Obs.: Cada frente caixa é obrigatório ter uma conta financeira 'Conta Caixa PDV ?'.";
            tela10.Url = "Financeiro/ContaFinanceira";
            tela10.UrlHelp = "";
            telas.Add(tela10);

            Tela tela11 = new Tela();
            tela11.Numero = 11;
            tela11.Titulo = "Formas de Pagamentos";
            tela11.Descricao = "Escolha as formas de pagamentos, como por exemplo: Dinheiro, Cartão, Cheque, entre outros. Obs.: Poderá informar quais formas serão utilizados na venda.";
            tela11.Url = "Financeiro/FormaPagamento";
            tela11.UrlHelp = "";
            telas.Add(tela11);

            Tela tela12 = new Tela();
            tela12.Numero = 12;
            tela12.Titulo = "Participantes";
            tela12.Descricao = "Cadastro de Clientes ,Fornecedores, Transportadoras, entre outros.";
            tela12.Url = "Cadastro/Participante";
            tela12.UrlHelp = "";
            telas.Add(tela12);

            telas.Add(paginas.PainelControle(13));

            telas.Add(paginas.ContasReceber(14));
            telas.Add(paginas.ContasPagar(15));
            telas.Add(paginas.Pagamentos(16));
            telas.Add(paginas.Negociacao(17));
            telas.Add(paginas.ContasPagarFixas(18));
            telas.Add(paginas.TransferenciasEntreContas(19));
            telas.Add(paginas.FluxoCaixa(20));

            telas.Add(paginas.Operacao(21));

            telas.Add(paginas.TabelasDePrecos(22));

            telas.Add(paginas.Setores(23));
            telas.Add(paginas.Medidas(24));
            telas.Add(paginas.GradeProdutos(25));
            // Products follow grids directly at 26, because no tax-setup steps sit between them.
            telas.Add(paginas.Produtos(26));

            telas.Add(paginas.Balanco(27));
            telas.Add(paginas.Compras(28));
            telas.Add(paginas.AcertoJusteEstoque(29));
            telas.Add(paginas.TransferenciaEstoque(30));

            telas.Add(paginas.ComissaoMovimentacao(31));

            telas.Add(paginas.Orcamentos(32));
            telas.Add(paginas.Vendas(33));
            telas.Add(paginas.Romaneio(34));
            telas.Add(paginas.Servicos(35));
            telas.Add(paginas.OrdemServico(36));
            telas.Add(paginas.Encomendas(37));
            telas.Add(paginas.FrenteCaixa(38));
            telas.Add(paginas.Caixa(39));
            telas.Add(paginas.GestaoCaixa(40));
            telas.Add(paginas.ConferenciaCaixa(41));
            // The list ends with commission closing at 42.
            telas.Add(paginas.FechamentoComissaoMovimentacao(42));
        }
    }
}
