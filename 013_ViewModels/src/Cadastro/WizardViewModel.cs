using System;
using System.Collections.Generic;

namespace ViewModels.Cadastro
{
    /// <summary>
    /// The answers of the first-use wizard (EmpresaRepository.Wizard): company and establishment data,
    /// certificate, fiscal devices and printer, and the lists of default registers to create, each
    /// item marked Selecionado when chosen.
    /// </summary>
    public class WizardViewModel
    {
        public WizardViewModel()
        {
            CentroResultado = new List<WizardItemViewModel>();
            ContaFinanceira = new List<WizardItemViewModel>();
            FormaPagamento = new List<WizardItemViewModel>();
            FrenteCaixa = new List<WizardItemViewModel>();
            GrupoPermissao = new List<WizardItemViewModel>();
            Medida = new List<WizardItemViewModel>();
            NaturezaOperacao = new List<WizardItemViewModel>();
            Operacao = new List<WizardItemViewModel>();
            PlanoConta1 = new List<WizardItemViewModel>();
            PlanoConta2 = new List<WizardItemViewModel>();
            RegraTributacao = new List<WizardItemViewModel>();
            Setor = new List<WizardItemViewModel>();
            TabelaPreco = new List<WizardItemViewModel>();
        }

        public List<WizardItemViewModel> CentroResultado { get; set; }
        public string CNPJBase { get; set; }
        public string Codigo { get; set; }
        public List<WizardItemViewModel> ContaFinanceira { get; set; }
        public bool EquipamentoCFe { get; set; }
        public byte EquipamentoCFeAmbiente { get; set; }
        public string EquipamentoCFeAssinatura { get; set; }
        public string EquipamentoCFeCaminhoDLL { get; set; }
        public string EquipamentoCFeCaminhoLog { get; set; }
        public string EquipamentoCFeCodigoAtivacao { get; set; }
        public string EquipamentoCFeMFEIntegradorInput { get; set; }
        public string EquipamentoCFeMFEIntegradorOutput { get; set; }
        public int EquipamentoCFeMFEIntegradorTimeout { get; set; }
        public byte EquipamentoCFeModelo { get; set; }
        public string EquipamentoCFeNumeroSerial { get; set; }
        public int EquipamentoCFePaginaDeCodigo { get; set; }
        public bool EquipamentoCFeUTF8 { get; set; }
        public decimal EquipamentoCFeVersaoDadosEntrada { get; set; }
        public bool EquipamentoPOS { get; set; }
        public string EquipamentoPOSChaveRequisicao { get; set; }
        public string EquipamentoPOSEstabelecimento { get; set; }
        public string EquipamentoPOSNome { get; set; }
        public string EquipamentoPOSSerialPOS { get; set; }
        public string EstabelecimentoBairro { get; set; }
        public string EstabelecimentoCEP { get; set; }
        public bool EstabelecimentoCertificadoDigital { get; set; }
        public string EstabelecimentoCertificadoEmissao { get; set; }
        public string EstabelecimentoCertificadoNumero { get; set; }
        public string EstabelecimentoCertificadoSenha { get; set; }
        public string EstabelecimentoCertificadoVencimento { get; set; }
        public string EstabelecimentoChaveAcessoValidador { get; set; }
        public string EstabelecimentoCNPJ { get; set; }
        public string EstabelecimentoCodigo { get; set; }
        public string EstabelecimentoComplemento { get; set; }
        public bool EstabelecimentoContribuinteICMS { get; set; }
        public bool EstabelecimentoContribuinteIPI { get; set; }
        public bool EstabelecimentoContribuinteISS { get; set; }
        public byte? EstabelecimentoDanfeTipo { get; set; }
        public byte? EstabelecimentoFormaEmissao { get; set; }
        public bool EstabelecimentoHistorico { get; set; }
        public string EstabelecimentoInicio { get; set; }
        public string EstabelecimentoLogradouro { get; set; }
        public int EstabelecimentoMunicipioId { get; set; }
        public string EstabelecimentoNome { get; set; }
        public string EstabelecimentoNumero { get; set; }
        public byte EstabelecimentoRegime { get; set; }
        public byte? EstabelecimentoWebServiceAguardar { get; set; }
        public byte? EstabelecimentoWebServiceTentativas { get; set; }
        public byte? EstabelecimentoWebServiceUF { get; set; }
        public bool Fiscal { get; set; }
        public List<WizardItemViewModel> FormaPagamento { get; set; }
        public List<WizardItemViewModel> FrenteCaixa { get; set; }
        public List<WizardItemViewModel> GrupoPermissao { get; set; }
        public bool Impressora { get; set; }
        public string ImpressoraCaminho { get; set; }
        public string ImpressoraCodigo { get; set; }
        public byte ImpressoraColunas { get; set; }
        public byte ImpressoraEspacoLinhas { get; set; }
        public bool ImpressoraItemUmaLinha { get; set; }
        public byte ImpressoraLinhasPular { get; set; }
        public byte ImpressoraModelo { get; set; }
        public string ImpressoraNome { get; set; }
        public List<WizardItemViewModel> Medida { get; set; }
        public bool Movimentacao { get; set; }
        public bool MultiEmpresa { get; set; }
        public List<WizardItemViewModel> NaturezaOperacao { get; set; }
        public string Nome { get; set; }
        public List<WizardItemViewModel> Operacao { get; set; }
        public Guid PainelControlePlanoContaGuid { get; set; }
        public string PainelControleRabbit { get; set; }
        public Guid PainelControleSetorGuid { get; set; }
        public Guid PainelControleTabelaPrecoGuid { get; set; }
        public bool PainelControleVenderEstoqueNegativo { get; set; }
        public bool ParticipanteConsumidorFinal { get; set; }
        public List<WizardItemViewModel> PlanoConta1 { get; set; }
        public List<WizardItemViewModel> PlanoConta2 { get; set; }
        public int PlanoContaTipo { get; set; }
        public string RazaoSocial { get; set; }
        public List<WizardItemViewModel> RegraTributacao { get; set; }
        public List<WizardItemViewModel> Setor { get; set; }
        public List<WizardItemViewModel> TabelaPreco { get; set; }
    }
}
