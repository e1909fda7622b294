/*
 * Holds the user-facing Portuguese message texts as public constants. They fall into loose groups:
 * empty required fields, length limits, records not found, status conflicts (for atendimentos,
 * balanços, cotações, pedidos and solicitações), address and CPF/CNPJ checks, and success notices
 * that say whether a PDV update was sent. Every member is a const string. Each value is fixed at
 * compile time and copied into any assembly that references it, so an edited text reaches a
 * consumer only after that consumer is rebuilt. No member refers to another, and the class
 * formats, localizes and checks nothing.
 */
namespace Infra.Information
{
    /// <summary>
    /// As a static class it can't be instantiated or inherited, so members are read as
    /// ConstantesMensagens.NAME. Because they are const, they also work in attribute arguments and
    /// switch case labels. Many names differ from others only by accented letters (NÃO and NAO, É
    /// and E, JÁ and JA). C# treats these as separate identifiers, so each name must be typed
    /// exactly as declared.
    /// </summary>
    public static class ConstantesMensagens
    {

        #region REQUIRED VALIDATIONS
        /// <summary>
        /// Each value in this region follows the pattern "Campo &lt;field&gt; Obrigatório", with
        /// the one exception of CAMPO_NOME_OBRIGATORIO. Code or tests that match these texts by
        /// pattern should allow for that exception.
        /// </summary>
        public const string CAMPO_ADMINISTRADORA_OBRIGATORIO = "Campo Administradora Obrigatório";
        public const string CAMPO_COLABORADOR_OBRIGATORIO = "Campo Colaborador Obrigatório";
        public const string CAMPO_DESCRICAO_OBRIGATORIO = "Campo Descrição Obrigatório";
        public const string CAMPO_ESTABELECIMENTO_OBRIGATORIO = "Campo Estabelecimento Obrigatório";
        public const string CAMPO_CODIGO_OBRIGATORIO = "Campo Código Obrigatório";
        /// <summary>
        /// The "Atenção: " prefix is part of the stored value. Exact-text comparisons or displays
        /// that add their own prefix must account for it. VOCE_NAO_TEM_AUTORIZACAO_PARA_ESSA_ACAO
        /// and REGISTRO_NÃO_ENCONTRADO carry the same prefix, while their neighbours do not.
        /// </summary>
        public const string CAMPO_NOME_OBRIGATORIO = "Atenção: Campo Nome Obrigatório";
        public const string CAMPO_USUARIO_OBRIGATORIO = "Campo Usuário Obrigatório";
        public const string CAMPO_SENHA_OBRIGATORIO = "Campo Senha Obrigatório";
        public const string CAMPO_FORMA_PAGAMENTO_OBRIGATORIO = "Campo Forma de Pagamento Obrigatório";
        public const string CAMPO_NATUREZA_OPERACAO_OBRIGATORIO = "Campo Natureza da Operação Obrigatório";
        public const string CAMPO_FINALIDADE_OBRIGATORIO = "Campo Finalidade Obrigatório";
        public const string CAMPO_SUBSTITUICAO_TRIBUTARIA_OBRIGATORIO = "Campo Substituição Tributária Obrigatório";
        public const string CAMPO_TRIBUTO_OBRIGATORIO = "Campo Tributo Obrigatório";
        public const string CAMPO_PRECO_OBRIGATORIO = "Campo Preço Obrigatório";
        public const string CAMPO_INICIO_OBRIGATORIO = "Campo Inicio Obrigatório";
        public const string CAMPO_TERMINO_OBRIGATORIO = "Campo Término Obrigatório";
        /// <summary>
        /// The plain counter message and the three numbered ones below are independent constants.
        /// Their texts differ only by the trailing digit, so changing one leaves the others
        /// untouched.
        /// </summary>
        public const string CAMPO_CONTADOR_OBRIGATORIO = "Campo Contador Obrigatório";
        public const string CAMPO_TIPO_OBRIGATORIO = "Campo Tipo Obrigatório";
        public const string CAMPO_COMPETENCIA_OBRIGATORIO = "Campo Competência Obrigatório";
        public const string CAMPO_ESPECIE_OBRIGATORIO = "Campo Espécie Obrigatório";
        public const string CAMPO_IMPRESSORA_OBRIGATORIO = "Campo Impressora Obrigatório";
        public const string CAMPO_TIPO_ATENDIMENTO_OBRIGATORIO = "Campo Tipo de Atendimento Obrigatório";
        public const string CAMPO_AMBIENTE_OBRIGATORIO = "Campo Ambiente Obrigatório";
        public const string CAMPO_SETOR_OBRIGATORIO = "Campo Setor Obrigatório";
        public const string CAMPO_MOTIVO_OBRIGATORIO = "Campo Motivo Obrigatório";
        public const string CAMPO_EMISSAO_OBRIGATORIO = "Campo Emissão Obrigatório";
        public const string CAMPO_RESPONSAVEL_OBRIGATORIO = "Campo Responsável Obrigatório";
        public const string CAMPO_CONTADOR_1_OBRIGATORIO = "Campo Contador 1 Obrigatório";
        public const string CAMPO_CONTADOR_2_OBRIGATORIO = "Campo Contador 2 Obrigatório";
        public const string CAMPO_CONTADOR_3_OBRIGATORIO = "Campo Contador 3 Obrigatório";
        public const string CAMPO_VALIDADE_OBRIGATORIO = "Campo Validade Obrigatório";
        /// <summary>
        /// Origin and destination come as matching pairs for both establishment and sector. Each
        /// side has its own constant, so a check can name which end of a transfer is missing.
        /// </summary>
        public const string CAMPO_ESTABELECIMENTO_ORIGEM_OBRIGATORIO = "Campo Estabelecimento Origem Obrigatório";
        public const string CAMPO_ESTABELECIMENTO_DESTINO_OBRIGATORIO = "Campo Estabelecimento Destino Obrigatório";
        public const string CAMPO_SETOR_ORIGEM_OBRIGATORIO = "Campo Setor Origem Obrigatório";
        public const string CAMPO_SETOR_DESTINO_OBRIGATORIO = "Campo Setor Destino Obrigatório";
        public const string CAMPO_SOLICITACAO_OBRIGATORIO = "Campo Solicitação Obrigatório";
        public const string CAMPO_PREVISAO_ENTREGA_OBRIGATORIO = "Campo Previsão Entrega Obrigatório";
        public const string CAMPO_MARKETPLACE_OBRIGATORIO = "Campo MarketPlace Obrigatório";
        public const string CAMPO_BAIRRO_OBRIGATORIO = "Campo Bairro Obrigatório";
        public const string CAMPO_NOME_SITE_OBRIGATORIO = "Campo Nome do Site Obrigatório";
        public const string CAMPO_UNIDADE_MEDIDA_OBRIGATORIO = "Campo Unidade de Medida Obrigatório";
        public const string CAMPO_AREA_OBRIGATORIO = "Campo Área Obrigatório";
        public const string CAMPO_PRIORIDADE_OBRIGATORIO = "Campo Prioridade Obrigatório";
        public const string CAMPO_PREVISAO_CONCLUSAO_OBRIGATORIO = "Campo Previsão Conclusão Obrigatório";
        public const string CAMPO_OBSERVACAO_OBRIGATORIO = "Campo Observação Obrigatório";
        #endregion

        #region REQUIRED PROPERTIES
        /// <summary>
        /// The 80 lives only inside the message text. No numeric constant in this class holds the
        /// limit, so the number in these texts must be kept in step by hand with whatever length
        /// check reports them.
        /// </summary>
        public const string LIMITE_CAMPO_NOME_80_CARACTERES = "Limite do campo Nome é 80 caracteres";
        public const string LIMITE_CAMPO_RAZAO_SOCIAL_80_CARACTERES = "Limite do campo Razão Social é 80 caracteres";
        #endregion

        public const string VOCE_NAO_TEM_AUTORIZACAO_PARA_ESSA_ACAO = "Atenção: Você não tem autorização para esta ação";
        public const string JA_EXISTE_CODIGO_CADASTRADO = "Já existe código cadastrado";
        /// <summary>
        /// Unlike the constant above, this one carries no "Atenção: " prefix, even though both
        /// speak of missing authorization.
        /// </summary>
        public const string VOCE_NAO_TEM_AUTORIZACAO_PARA_FINALIZAR = "Você não tem autorização para finalizar";
        public const string NO_MÍNIMO_TEM_QUE_TER_UMA_UNIDADE_DE_MEDIDA = "No mínimo tem que ter uma unidade de medida";
        /// <summary>
        /// This pair, like the CFOP pair below, splits the exactly-one-principal rule into its two
        /// failure cases. Zero principals gets the "tem que ter" text. Two or more gets the "existe
        /// mais de um" text.
        /// </summary>
        public const string TEM_QUE_TER_UM_PRINCIPAL_NAS_MEDIDAS = "Tem que ter um Principal nas medidas";
        public const string EXISTE_MAIS_DE_UM_PRINCIPAL_NAS_MEDIDAS = "Existe mais de um Principal nas medidas";
        public const string TEM_QUE_TER_UM_PRINCIPAL_NOS_CFOPS = "Tem que ter um Principal nos CFOP's";
        public const string EXISTE_MAIS_DE_UM_PRINCIPAL_NOS_CFOPS = "Existe mais de um Principal nos CFOP's";
        public const string PREENCHA_TODOS_OS_SETORES_DE_SAÍDA = "Preencha todos os setores de saída";
        public const string SELECIONE_A_COLUNA_DA_GRADE_NO_GTIN = "Selecione a Coluna da Grade no GTIN";
        public const string SELECIONE_A_LINHA_DA_GRADE_NO_GTIN = "Selecione a linha da Grade no GTIN";
        public const string CONFIGURE_A_GRADE_QUE_DESEJA_PARA_ESSE_PRODUTO = "Configure a grade que deseja para esse produto";
        public const string PRODUTO_NÃO_ENCONTRADO_NA_MONTAGEM = "Produto não encontrado na Montagem";
        public const string PRODUTO_DO_TIPO_GRADE_NÃO_É_POSSÍVEL_SER_COLOCADO_NA_MONTAGEM = "Produto do tipo Grade não é possível ser colocado na Montagem";
        public const string PRODUTO_DO_TIPO_LOTE_NÃO_É_POSSÍVEL_SER_COLOCADO_NA_MONTAGEM = "Produto do tipo Lote não é possível ser colocado na Montagem";
        public const string PRODUTO_DO_TIPO_KIT_NÃO_É_POSSÍVEL_SER_COLOCADO_NA_MONTAGEM = "Produto do tipo Kit não é possível ser colocado na Montagem";
        /// <summary>
        /// The wording allows a factor only when it is above zero, and only when the measure is not
        /// principal. For example, 0.5 fits the rule, while 0 and -1 match this message.
        /// </summary>
        public const string FATOR_NÃO_PODE_SER_MENOR_OU_IGUAL_A_ZERO__QUANDO_A_MEDIDA_NÃO_FOR_PRINCIPAL = "Fator não pode ser menor ou igual a zero, quando a medida não for principal";
        public const string CEST_OBRIGATÓRIO_NO_PRODUTO = "CEST obrigatório no produto!";
        public const string NCM_OBRIGATÓRIO_NO_PRODUTO = "NCM obrigatório no produto!";
        public const string GRUPO_TRIBUTAÇÃO_OBRIGATÓRIO_NO_PRODUTO = "Grupo Tributação obrigatório no produto!";
        public const string PRODUTO_NÃO_ENCONTRADO = "Produto não encontrado";
        /// <summary>
        /// The value ends with a colon and no trailing space. Any product text appended to it
        /// follows the colon directly, with nothing in between.
        /// </summary>
        public const string ESTOQUE_NÃO_ENCONTRADO_DO_PRODUTO = "Estoque não encontrado do produto:";
        public const string EMISSÃO_NÃO_PODE_SER_MAIOR_ENTRADA_SAÍDA = "Emissão não pode ser maior Entrada/Saída";
        public const string NÃO_É_POSSÍVEL_SALVAR_DF_E_SEM_ITENS = "Não é possível salvar DF-e sem itens";
        public const string PARTICIPANTE_NÃO_ENCONTRADO = "Participante não encontrado";
        public const string PARTICIPANTE_NÃO_TEM_CPF_CADASTRADO = "Participante não tem CPF cadastrado";
        public const string PARTICIPANTE_NÃO_TEM_CNPJ_CADASTRADO = "Participante não tem CNPJ cadastrado";
        public const string OPERAÇÃO_NÃO_ENCONTRADA = "Operação não encontrada";
        public const string MODELO_DE_OPERAÇÃO_INVÁLIDA_PARA_DF_E = "Modelo de Operação inválida para DF-e";
        /// <summary>
        /// This text and NENHUM_DOCUMENTO_REFERÊNCIADO_PARA_A_DEVOLUÇÃO_DA_MERCADORIA differ by one
        /// accent in the last word. They are unequal strings, so exact comparisons treat them as
        /// different messages.
        /// </summary>
        public const string NENHUM_DOCUMENTO_REFERÊNCIADO_PARA_A_DEVOLUÇÃO_DA_MERCADÓRIA = "Nenhum documento referênciado para a devolução da mercadória";
        public const string FORMA_PAGAMENTO_NÃO_ENCONTRADO = "Forma Pagamento não encontrado";
        public const string O_NÚMERO_DO_DOCUMENTO_INFORMADO_NA_CHAVE_DA_NF_E_NÃO_CONFERE__COM_O_NÚMERO_DO_DOCUMENTO_INFORMADO_NO_DOCUMENTO_FISCAL = "O número do documento informado na chave da NF-e não confere  com o número do documento informado no documento fiscal.";
        public const string NENHUM_DOCUMENTO_REFERÊNCIADO_PARA_A_DEVOLUÇÃO_DA_MERCADORIA = "Nenhum documento referênciado para a devolução da mercadoria";
        public const string TRIBUTO_NÃO_ENCONTRADO = "Tributo não encontrado";
        /// <summary>
        /// The wording here rejects only a conclusion earlier than the start, so equal dates fit
        /// it. The end-date message below asks for the end to be greater, which excludes equal
        /// dates.
        /// </summary>
        public const string CAMPO_DATA_CONCLUSÃO_NÃO_PODE_SER_MENOR_QUE_DATA_INÍCIO = "Campo Data Conclusão não pode ser menor que Data Início";
        public const string É_OBRIGATÓRIO_NO_MÍNIMO_UM_USUÁRIO_COM_AUTORIZAÇÃO = "É obrigatório no mínimo um usuário com autorização";
        public const string OBRIGATÓRIO_NO_MÍNIMO_UMA_FÓRMULA = "Obrigatório no mínimo uma fórmula";
        public const string TIPO_DA_REGRA_TRIBUTAÇÃO_É_DIFERENTE_DO_TIPO_DA_OPERAÇÃO = "Tipo da Regra Tributação é diferente do Tipo da Operação";
        public const string A_DATA_DE_TÉRMINO_DEVE_SER_MAIOR_QUE_A_DATA_DE_INÍCIO_VERIFIQUE_ESTA_INFORMAÇÃO_E_DEPOIS_TENTE_NOVAMENTE = "A data de término deve ser maior que a data de início. Verifique esta informação e depois tente novamente.";
        /// <summary>
        /// Like the message above it, this one ends with a full stop. Most other values in the
        /// class have no closing punctuation.
        /// </summary>
        public const string OS_PERÍODO_SELECIONADO_ESTÃO_EM_MESES_DIFERENTES_VERIFIQUE_A_INFORMAÇÃO_E_DEPOIS_TENTE_NOVAMENTE = "Os período selecionado estão em meses diferentes. Verifique a informação e depois tente novamente.";
        /// <summary>
        /// This holds the same text as ATENDIMENTO_NAO_ENCONTRADO under a differently accented
        /// name. Both names compile, and changing one value leaves the other as it was.
        /// </summary>
        public const string ATENDIMENTO_NÃO_ENCONTRADO = "Atendimento não encontrado";
        public const string ATENDIMENTO_NAO_SE_ENCONTRA_ABERTO = "Atendimento não se encontra aberto";
        public const string UNIDADE_DE_MEDIDA_PRINCIPAL_NÃO_ENCONTRADO = "Unidade de Medida Principal não encontrado";
        public const string PREÇO_DO_PRODUTO_NÃO_ENCONTRADO = "Preço do produto não encontrado";

        /// <summary>
        /// From here come three parallel sets of atendimento states: the atendimento itself, then
        /// its origin, then its destination. Each set covers not found, already cancelled, closed,
        /// reversed and deleted, so a check can report the exact state and which record it belongs
        /// to.
        /// </summary>
        public const string USUÁRIO_SEM_PERMISSÃO_PARA_CANCELAR_O_ATENDIMENTO = "Usuário sem permissão para cancelar o atendimento";
        public const string ATENDIMENTO_NAO_ENCONTRADO = "Atendimento não encontrado";
        public const string ATENDIMENTO_JÁ_SE_ENCONTRA_CANCELADO = "Atendimento já se encontra cancelado";
        public const string ATENDIMENTO_SE_ENCONTRA_ENCERRADO = "Atendimento se encontra encerrado";
        public const string ATENDIMENTO_SE_ENCONTRA_ESTORNADO = "Atendimento se encontra estornado";
        public const string ATENDIMENTO_SE_ENCONTRA_EXCLUÍDO = "Atendimento se encontra excluído";

        public const string ATENDIMENTO_ORIGEM_NAO_ENCONTRADO = "Atendimento origem não encontrado";
        /// <summary>
        /// The origin set spells this name with JA, while the destination set uses JÁ. Callers must
        /// use each spelling exactly as declared.
        /// </summary>
        public const string ATENDIMENTO_ORIGEM_JA_SE_ENCONTRA_CANCELADO = "Atendimento origem já se encontra cancelado";
        public const string ATENDIMENTO_ORIGEM_SE_ENCONTRA_ENCERRADO = "Atendimento origem se encontra encerrado";
        public const string ATENDIMENTO_ORIGEM_SE_ENCONTRA_ESTORNADO = "Atendimento origem se encontra estornado";
        public const string ATENDIMENTO_ORIGEM_SE_ENCONTRA_EXCLUÍDO = "Atendimento origem se encontra excluído";

        public const string ATENDIMENTO_DESTINO_NAO_ENCONTRADO = "Atendimento destino não encontrado";
        public const string ATENDIMENTO_DESTINO_JÁ_SE_ENCONTRA_CANCELADO = "Atendimento destino já se encontra cancelado";
        public const string ATENDIMENTO_DESTINO_SE_ENCONTRA_ENCERRADO = "Atendimento destino se encontra encerrado";
        public const string ATENDIMENTO_DESTINO_SE_ENCONTRA_ESTORNADO = "Atendimento destino se encontra estornado";
        public const string ATENDIMENTO_DESTINO_SE_ENCONTRA_EXCLUÍDO = "Atendimento destino se encontra excluído";
        /// <summary>
        /// The SMTP, port and address messages are separate, so each missing email setting can be
        /// reported on its own.
        /// </summary>
        public const string CONFIGURE_O_SMTP_DO_EMAIL = "Configure o SMTP do Email";
        public const string CONFIGURE_A_PORTA_DO_EMAIL = "Configure a Porta do Email";
        public const string CONFIGURE_O_EMAIL = "Configure o Email";
        public const string CONFIGURE_O_SERVIDOR_DE_SINCRONIZAÇÃO_DO_PDV_CAIXA = "Configure o servidor de sincronização do PDV/Caixa";
        /// <summary>
        /// It carries the same "Atenção: " prefix as CAMPO_NOME_OBRIGATORIO, while most other
        /// not-found messages here have none.
        /// </summary>
        public const string REGISTRO_NÃO_ENCONTRADO = "Atenção: Registro não encontrado";

        public const string OBRIGATÓRIO_NO_MÍNIMO_UM_COLABORADOR = "Obrigatório no mínimo um colaborador";
        public const string SÓ_É_PERMITIDO_UM_PRINCIPAL_NA_EQUIPE = "Só é permitido um principal na equipe";
        public const string CONFIGURAÇÃO_NÃO_ENCONTRADA = "Configuração não encontrada";

        /// <summary>
        /// Several values from here on write "minimo" without an accent, while others in the class
        /// write "mínimo". Text-based matching must take both spellings into account.
        /// </summary>
        public const string OBRIGATÓRIO_NO_MINIMO_UM_ENDEREÇO = "Obrigatório no minimo um endereço";
        public const string DIGITE_O_CPF = "Digite o CPF";
        public const string CPF_INVÁLIDO = "CPF inválido";
        public const string DIGITE_O_CNPJ = "Digite o CNPJ";
        public const string CNPJ_INVÁLIDO = "CNPJ inválido";
        public const string OBRIGATÓRIO_NO_MINIMO_UM_NÚMERO_DE_CELULAR_NA_ABA_DE_CONTATOS = "Obrigatório no minimo um número de celular na aba de contatos";
        public const string OBRIGATÓRIO_NO_MINIMO_UM_EMAIL_NA_ABA_DE_CONTATOS = "Obrigatório no minimo um email na aba de contatos";
        public const string OBRIGATÓRIO_NO_MINIMO_UM_NÚMERO_DE_TELEFONE_NA_ABA_DE_CONTATOS = "Obrigatório no minimo um número de telefone na aba de contatos";
        public const string JÁ_EXISTE_CADASTRO_COM_ESSE_CPF = "Já existe cadastro com esse CPF";
        public const string JÁ_EXISTE_CADASTRO_COM_ESSE_RG = "Já existe cadastro com esse RG";
        public const string JÁ_EXISTE_CADASTRO_COM_ESSE_CNPJ = "Já existe cadastro com esse CNPJ";
        /// <summary>
        /// The same four address texts appear again below under unaccented names
        /// (CEP_OBRIGATORIO_NO_ENDERECO and the rest). Each pair holds equal strings but is kept as
        /// two independent constants.
        /// </summary>
        public const string CEP_OBRIGATÓRIO_NO_ENDEREÇO = "CEP obrigatório no endereço!";
        public const string BAIRRO_OBRIGATÓRIO_NO_ENDEREÇO = "Bairro obrigatório no endereço!";
        public const string LOGRADOURO_OBRIGATÓRIO_NO_ENDEREÇO = "Logradouro obrigatório no endereço!";
        public const string MUNICIPIO_CE_OBRIGATÓRIO_NO_ENDEREÇO = "Municipio/CE obrigatório no endereço!";

        /// <summary>
        /// This differs from E_OBRIGATORIO_NO_MINIMO_UM_ITEM in "mínimo" versus "minimo". The two
        /// strings are not equal, even though their meaning matches.
        /// </summary>
        public const string É_OBRIGATÓRIO_NO_MÍNIMO_UM_ITEM = "É Obrigatório no mínimo um item";
        public const string NENHUM_PRODUTO_FOI_ADICIONADO = "Nenhum produto foi adicionado";

        /// <summary>
        /// The balanço messages pair each action (edit, delete, finalize) with a state rule (it
        /// must still be open). Deletion and finalization also get an authorization message;
        /// editing has no matching authorization constant here.
        /// </summary>
        public const string SÓ_PODE_EDITAR_UM_BALANÇO_CASO_ESTEJA_ABERTO = "Só pode editar um balanço caso esteja aberto";
        public const string VOCÊ_NÃO_TEM_AUTORIZAÇÃO_PARA_EXCLUIR_O_BALANÇO = "Você não tem autorização para excluir o balanço";
        public const string SÓ_PODE_EXCLUIR_UM_BALANÇO_CASO_ESTEJA_ABERTO = "Só pode excluir um balanço caso esteja aberto";
        public const string VOCÊ_NÃO_TEM_AUTORIZAÇÃO_PARA_FINALIZAR_O_BALANÇO = "Você não tem autorização para finalizar o balanço";
        public const string BALANÇO_NÃO_ENCONTRADO = "Balanço não encontrado";
        public const string SÓ_PODE_FINALIZAR_UM_BALANÇO_CASO_ESTEJA_ABERTO = "Só pode finalizar um balanço caso esteja aberto";

        /// <summary>
        /// The cotação messages come in plural forms ("Cancelados", "Aprovados", ...) and singular
        /// forms further down. Each form is its own string, so the caller picks the one that fits
        /// how many records were checked.
        /// </summary>
        public const string NENHUMA_COTAÇÃO_DE_COMPRA_ENCONTRADO = "Nenhuma Cotação de Compra encontrado";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_CANCELADOS = "Existe Cotação de Compra Cancelados";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_APROVADOS = "Existe Cotação de Compra Aprovados";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_REJEITADOS = "Existe Cotação de Compra Rejeitados";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_FINALIZADOS = "Existe Cotação de Compra Finalizados";
        public const string COTAÇÃO_DE_COMPRA_CANCELADA = "Cotação de Compra Cancelada";
        /// <summary>
        /// These are the singular counterparts of the plural texts above. Note there is a plural
        /// for cancelled but no singular, only COTAÇÃO_DE_COMPRA_CANCELADA.
        /// </summary>
        public const string EXISTE_COTAÇÃO_DE_COMPRA_APROVADO = "Existe Cotação de Compra Aprovado";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_REJEITADO = "Existe Cotação de Compra Rejeitado";
        public const string EXISTE_COTAÇÃO_DE_COMPRA_FINALIZADO = "Existe Cotação de Compra Finalizado";
        public const string A_COTAÇÃO_DE_COMPRA_NÃO_ESTÁ_MAIS_COM_SITUAÇÃO_APROVADO = "A Cotação de Compra não está mais com situação Aprovado";
        public const string JÁ_FOI_ENVIADO_EMAIL_COM_A_COTAÇÃO_PARA_ESTE_FORNECEDOR = "Já foi enviado email com a cotação para este fornecedor";
        public const string COTAÇÃO_DE_COMPRA_NÃO_SE_ENCONTRA_MAIS_ABERTA = "Cotação de Compra não se encontra mais aberta";
        public const string COTAÇÃO_DE_COMPRA_SE_ENCONTRA_REJEITADO = "Cotação de Compra se encontra rejeitado";
        public const string COTAÇÃO_DE_COMPRA_SE_ENCONTRA_FINALIZADO = "Cotação de Compra se encontra finalizado";
        public const string COTAÇÃO_ITEM_DE_COMPRA_NÃO_ENCONTRADO = "Cotação/Item de Compra não encontrado";
        public const string COTAÇÃO_FORNECEDOR_DE_COMPRA_NÃO_ENCONTRADO = "Cotação/Fornecedor de Compra não encontrado";
        public const string COTAÇÃO_DE_COMPRA_NÃO_SE_ENCONTRA_FINALIZADO = "Cotação de Compra não se encontra finalizado";
        public const string NENHUM_ITEM_PARA_ESSE_FORNECEDOR_FOI_ENCONTRADO = "Nenhum item para esse fornecedor foi encontrado";

        /// <summary>
        /// Pedidos and solicitações each get the same four cases: none found, and some cancelled,
        /// rejected or used.
        /// </summary>
        public const string NENHUM_PEDIDO_ENCONTRADO = "Nenhum Pedido encontrado";
        public const string EXISTE_PEDIDOS_CANCELADO = "Existe Pedidos Cancelado";
        public const string EXISTE_PEDIDOS_REJEITADO = "Existe Pedidos Rejeitado";
        public const string EXISTE_PEDIDOS_UTILIZADO = "Existe Pedidos Utilizado";
        public const string NENHUM_SOLICITAÇÃO_ENCONTRADA = "Nenhum solicitação encontrada";
        public const string EXISTE_SOLICITAÇÕES_CANCELADAS = "Existe Solicitações Canceladas";
        public const string EXISTE_SOLICITAÇÕES_REJEITADAS = "Existe Solicitações Rejeitadas";
        public const string EXISTE_SOLICITAÇÕES_UTILIZADAS = "Existe Solicitações Utilizadas";
        public const string SOLICITANTE_NÃO_ENCONTRADO = "Solicitante não encontrado";

        /// <summary>
        /// The same text serves any origin/destination pair, since the message does not say which
        /// kind of record was compared.
        /// </summary>
        public const string ORIGEM_E_DESTINO_NAO_PODEM_SER_IGUAIS = "Origem e Destino não podem ser iguais";


        public const string OBRIGATORIO_NO_MINIMO_UM_MENU = "Obrigatório no mínimo um menu";
        /// <summary>
        /// Its text concerns permission to set a participante up for crediário, even though the
        /// name resembles the general authorization constant.
        /// </summary>
        public const string VOCE_TEM_NAO_AUTORIZACAO_PARA_ESSA_ACAO_CREDIARIO = "Você não tem autorização para colocar o participante para crediário";

        /// <summary>
        /// The success notices come in pairs for save, cancel and finalize, split by whether the
        /// update reached the PDV ("enviado" versus "não enviado"). Plain SALVO_COM_SUCESSO does
        /// not mention the PDV at all.
        /// </summary>
        public const string SALVO_COM_SUCESSO = "Salvo com sucesso";
        public const string SALVO_COM_SUCESSO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Salvo com sucesso, enviado atualização para o PDV";
        public const string SALVO_COM_SUCESSO_NAO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Salvo com sucesso, não enviado atualização para o PDV";
        public const string CANCELADO_COM_SUCESSO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Cancelado com sucesso, enviado atualização para o PDV";
        public const string CANCELADO_COM_SUCESSO_NAO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Cancelado com sucesso, não enviado atualização para o PDV";
        public const string FINALIZADO_COM_SUCESSO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Finalizado com sucesso, enviado atualização para o PDV";
        public const string FINALIZADO_COM_SUCESSO_NAO_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Finalizado com sucesso, não enviado atualização para o PDV";
        /// <summary>
        /// This is a third save outcome, for when the PDV update is left to a job rather than sent
        /// or skipped. Its text says the update will be sent later.
        /// </summary>
        public const string SALVO_COM_SUCESSO_JOB_ENVIADO_ATUALIZACAO_PARA_O_PDV = "Salvo com sucesso, será enviado pelo JOB atualização para o PDV";

        public const string PARTICIPANTE_NAO_TEM_PERMISSAO_FORMA_PAGAMENTO_CREDIARIO = "Participante não tem permissão para fazer compra com forma de pagamento crediário";
        /// <summary>
        /// It has an accented É in the text but an unaccented E in the name, so it is a separate
        /// identifier from É_OBRIGATÓRIO_NO_MÍNIMO_UM_ITEM.
        /// </summary>
        public const string E_OBRIGATORIO_NO_MINIMO_UM_ITEM = "É Obrigatório no minimo um item";
        /// <summary>
        /// This is the only address message about a count rule rather than a missing field. Of all
        /// the values nearby, it alone ends with a full stop.
        /// </summary>
        public const string NAO_SE_PODE_CADASTRAR_DOIS_OU_MAIS_ENDERECOS_DO_TIPO_PRINCIPAL = "Não se pode cadastrar dois ou mais endereços do tipo principal.";
        public const string CEP_OBRIGATORIO_NO_ENDERECO = "CEP obrigatório no endereço!";
        public const string BAIRRO_OBRIGATORIO_NO_ENDERECO = "Bairro obrigatório no endereço!";
        public const string LOGRADOURO_OBRIGATORIO_NO_ENDERECO = "Logradouro obrigatório no endereço!";
        public const string MUNICIPIO_CE_OBRIGATORIO_NO_ENDERECO = "Municipio/CE obrigatório no endereço!";
        /// <summary>
        /// This is a generic text for a record still referenced elsewhere. It names neither the
        /// record nor the records that point to it.
        /// </summary>
        public const string CADASTRO_VINCULADO_EM_OUTROS_CADASTROS = "Cadastro vinculado em outros cadastros";
    }
}
