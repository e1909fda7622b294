/*
 * General registry enumerations: certificates, contacts, dependents, documents, addresses,
 * notification time units, goal projections, system modules, person attributes, sex, marital
 * status and schooling. Each member has an explicit number and a Description holding its display
 * text. Many types start at 1, so their default 0 names no member; the projection types and the
 * two Pessoa types that start at 0 default to their first member.
 */
using System.ComponentModel;

namespace Enumerador.dbo
{
    #region Enum Certificado

    /// <summary>
    /// Only one member, numbered 1. An unset value of 0 therefore matches nothing.
    /// </summary>
    public enum CertificadoTipo
    {
        [Description("A1")] A1 = 1,
    }

    #endregion Enum Certificado

    #region Contato

    public enum ContatoTipo
    {
        [Description("Telefone")] Telefone = 1,
        [Description("Celular")] Celular = 2,
        [Description("Email")] Email = 3,
        [Description("Fax")] Fax = 4,
        [Description("Outros")] Outros = 5,
        [Description("Whatsapp")] Whatsapp = 6,
    }

    #endregion Contato

    #region Dependente

    /// <summary>
    /// Value 1 is skipped: Conjuge is 0 and the list resumes at 2, so an integer 1 cast to this
    /// type is undefined.
    /// </summary>
    public enum DependenteTipo
    {
        [Description("Cônjuge")] Conjuge = 0,
        [Description("Companheiro(a) com o(a) qual tenha filho ou viva há mais de 5 (cinco) anos")] Companheiro_a_com_o_a_qual_tenha_filho_ou_viva_ha_mais_de_5_cinco_anos = 2,
        [Description("Filho(a) ou enteado(a) até 21 (vinte e um) anos")] Filho_a_ou_enteado_a_ate_21_vinte_e_um_anos = 3,
        [Description("Filho(a) ou enteado(a) universitário(a) ou cursando escola técnica de 2º grau, até 24 (vinte e quatro) anos")] Filho_a_ou_enteado_a_universitario_a_ou_cursando_escola_tecnica_de_2_grau_ate_24_vinte_e_quatro_anos = 4,
        [Description("Filho(a) ou enteado(a) em qualquer idade, quando incapacitado física e/ou mentalmente para o trabalho")] Filho_a_ou_enteado_a_em_qualquer_idade_quando_incapacitado_fisica_e_ou_mentalmente_para_o_trabalho = 5,
        [Description("Irmão(a), neto(a) ou bisneto(a) sem arrimo dos pais, do(a) qual detenha a guarda judicial, até 21 (vinte e um) anos")] Irmao_a_neto_a_ou_bisneto_a_sem_arrimo_dos_pais_do_a_qual_detenha_a_guarda_judicial_ate_21_vinte_e_um_anos = 6,
    }

    #endregion Dependente

    #region Documentos

    /// <summary>
    /// Shares names with TipoDocumento but not all numbers: CPF is 2 in both, but CNPJ is 4 here
    /// and 1 there. Casting between the two types therefore turns a CNPJ into a PIS.
    /// </summary>
    public enum DocumentoTipo
    {
        [Description("PIS")] PIS = 1,
        [Description("CPF")] CPF = 2,
        [Description("RG")] RG = 3,
        [Description("CNPJ")] CNPJ = 4,
        [Description("IE")] IE = 5,
    }

    #endregion Documentos

    #region Endereço

    public enum EnderecoTipo
    {
        [Description("Principal")] Principal = 1,
        [Description("Entrega")] Entrega = 2,
        [Description("Correspodência")] Correspodencia = 3,
        [Description("Cobrança")] Cobranca = 4,
        [Description("Comercial")] Comercial = 5,
        [Description("Entrega e Comercial")] EntregaComercial = 6,
    }

    #endregion Endereço

    #region Eventos Notificacao

    /// <summary>
    /// Units go from shortest to longest as the value rises from 1 to 4.
    /// </summary>
    public enum EventoNotificacaoTipo
    {
        [Description("Minuto(s)")] Minuto = 1,
        [Description("Hora(s)")] Hora = 2,
        [Description("Dia(s)")] Dia = 3,
        [Description("Semana(s)")] Semana = 4,
    }

    #endregion Eventos Notificacao

    #region Meta Projeção

    /// <summary>
    /// The four projection enums start at 0, so an unset field defaults to their first member, here
    /// Dias.
    /// </summary>
    public enum MetaProjecaoDetalhar
    {
        [Description("Dias")] Dias = 0,
        [Description("Dia da Semana")] DiaDaSemana = 1,
        [Description("Período")] Periodo = 2,
        [Description("Competência")] Competencia = 3,
        [Description("Mensal com Filtro por Dia")] MensalFiltroDia = 4,
    }

    public enum MetaProjecaoFiltro
    {
        [Description("Faturamento")] Faturamento = 0,
        [Description("Marketplace")] Marketplace = 1,
        [Description("Atendimento")] Atendimento = 2,
        [Description("Ticket Médio")] Ticket_Medio = 3,
        [Description("Peso")] Peso = 4,
    }

    public enum MetaProjecaoGrupo
    {
        [Description("Venda")] Venda = 0,
        [Description("Plano de Conta")] PlanoConta = 1,
    }

    public enum MetaProjecaoSubGrupo
    {
        [Description("Por Estabelecimento")] PorEstabelecimento = 0,
        [Description("Por Modalidade")] PorModalidade = 1,
        [Description("Geral")] Geral = 2,
    }

    #endregion Meta Projeção

    #region Modulo

    /// <summary>
    /// Numbered 1 to 26 with no gaps. AeB carries the text A&amp;B because &amp; cannot appear in
    /// an identifier.
    /// </summary>
    public enum ModuloID
    {
        [Description("Administrativo")] Administrativo = 1,
        [Description("Imobiliária")] Imobiliaria = 2,
        [Description("Concilição")] Conciliacao = 3,
        [Description("Financeiro")] Financeiro = 4,
        [Description("Movimentação")] Movimentacao = 5,
        [Description("CRM")] CRM = 6,
        [Description("Contrato")] Contrato = 7,
        [Description("Ponto")] Ponto = 8,
        [Description("Delivery")] Delivery = 9,
        [Description("Estoque")] Estoque = 10,
        [Description("Contabil")] Contabil = 11,
        [Description("RH")] RH = 12,
        [Description("Fiscal")] Fiscal = 13,
        [Description("SPED")] SPED = 14,
        [Description("BI")] BI = 15,
        [Description("A&B")] AeB = 16,
        [Description("Gerenciador")] Gerenciador = 17,
        [Description("Manufatura")] Manufatura = 18,
        [Description("PCP")] PCP = 19,
        [Description("Call Center")] CallCenter = 20,
        [Description("Smart")] Smart = 21,
        [Description("Patrimônio")] Patrimonio = 22,
        [Description("Cervejaria")] Cervejaria = 23,
        [Description("Evento")] Evento = 24,
        [Description("API")] API = 25,
        [Description("Guardião")] Guardiao = 26,
    }

    #endregion Modulo
    #region Pessoa

    /// <summary>
    /// Somar is 0, so a credit entry with no type set is treated as an addition.
    /// </summary>
    public enum PessoaCreditoTipo
    {
        [Description("Somar")] Somar = 0,
        [Description("Subtrair")] Subtrair = 1,
    }

    public enum PessoaFormaPagamentoTipo
    {
        [Description("Compra")] Compra = 0,
        [Description("Venda")] Venda = 1,
        [Description("Crédito de Cliente")] CreditoCliente = 2,
        [Description("Usar Crédito de Fornecedor")] UsarCreditoFornecedor = 3,
    }

    public enum PessoaOrigem
    {
        [Description("Nacional")] Nacional = 1,
        [Description("Estrangeira")] Estrangeira = 2,
    }

    public enum PessoaTipo
    {
        [Description("Física")] Fisica = 1,
        [Description("Juridica")] Juridica = 2,
    }

    #endregion Pessoa

    #region Sexo

    public enum Sexo
    {
        [Description("Masculino")] Masculino = 1,
        [Description("Feminino")] Feminino = 2,
        [Description("Outro")] Outro = 3,
    }

    #endregion Sexo

    #region Estado Civil

    public enum EstadoCivil
    {
        [Description("Solteiro")] Solteiro = 1,
        [Description("Casado")] Casado = 2,
        [Description("Divorciado")] Divorciado = 3,
        [Description("Separado")] Separado = 4,
        [Description("Viúvo")] Viuvo = 5,
    }

    #endregion Estado Civil

    #region Tipo Documento

    /// <summary>
    /// The reverse of DocumentoTipo for CNPJ: here CNPJ is 1 and CPF is 2.
    /// </summary>
    public enum TipoDocumento
    {
        [Description("CNPJ")] CNPJ = 1,
        [Description("CPF")] CPF = 2,
    }

    #endregion Tipo Documento

    #region Escolaridade

    /// <summary>
    /// Values rise from 1 to 12 in the order the levels are listed. The member for value 3 starts
    /// with Quinto because an identifier cannot begin with a digit.
    /// </summary>
    public enum Escolaridade
    {
        [Description("Analfabeto, inclusive o que, embora tenha recebido instrução, não se alfabetizou")] Analfabeto_inclusive_o_que_embora_tenha_recebido_instrucao_nao_se_alfabetizou = 1,
        [Description("Até o 5º ano incompleto do Ensino Fundamental (antiga 4ª série) ou que se tenha alfabetizado sem ter frequentado escola regular")] Ate_o_5_ano_incompleto_do_Ensino_Fundamental_antiga_4_serie_ou_que_se_tenha_alfabetizado_sem_ter_frequentado_escola_regular = 2,
        [Description("5º ano completo do Ensino Fundamental")] Quinto_ano_completo_do_Ensino_Fundamental = 3,
        [Description("Do 6º ao 9º ano do Ensino Fundamental incompleto (antiga 5ª a 8ª série)")] Do_6_ao_9_ano_do_Ensino_Fundamental_incompleto_antiga_5_a_8_serie = 4,
        [Description("Ensino Fundamental Completo")] Ensino_Fundamental_Completo = 5,
        [Description("Ensino Médio incompleto")] Ensino_Medio_incompleto = 6,
        [Description("Ensino Médio completo")] Ensino_Medio_completo = 7,
        [Description("Educação Superior incompleta")] Educacao_Superior_incompleta = 8,
        [Description("Educação Superior completa")] Educacao_Superior_completa = 9,
        [Description("Pós-Graduação completa")] Pos_Graduacao_completa = 10,
        [Description("Mestrado completo")] Mestrado_completo = 11,
        [Description("Doutorado completo")] Doutorado_completo = 12,
    }

    #endregion Escolaridade
}
