/*
 * Validates an incoming product, service or asset and then either inserts it or updates the stored
 * record, always for the user's company. Validation runs first and depends on Tipo and
 * ProdutoTipo: it rejects incomplete data and replaces child lists the chosen type does not use,
 * so later steps see them as empty. On insert, the item is authorized, checked for a duplicate
 * code, passed to Novo, and audited with a full field list. On edit, the stored entity is loaded
 * and diffed against the input for the audit; then its scalar fields are copied, each child
 * collection is reconciled by ID, and SaveChanges runs before the audit row is written. Everything
 * shares the repository's context and one transaction, which is committed only after all of these
 * steps succeed.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Movimentacao;
using Models.Configuracao;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Configuracao;
using Repository.dbo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Estoque;
using ViewModels.Movimentacao;
using static Repository.Seguranca.AuditoriaRepository;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Models.Movimentacao.Item>
    {
        /// <summary>
        /// Validates and saves a product, service or asset. When ID is 0 the record is inserted;
        /// otherwise the stored entity is loaded, its child collections are reconciled and the
        /// changes are audited. Everything runs inside one database transaction, so any exception
        /// leaves nothing written.
        /// </summary>
        public void Salvar(Models.Movimentacao.Item item, Models.Seguranca.Usuario usuario)
        {
            // The audit rows and the cost update go through the same context, so they commit or
            // roll back together with the item.
            using (var transaction = context.Database.BeginTransaction())
            {
                // Every rule below reports failure by throwing, so the first broken rule stops the
                // save. Nothing after it runs, including later validations whose messages the
                // caller then never sees. A caller fixing errors one at a time may therefore get a
                // new message on each attempt.
                try
                {
                    #region Validação
                    // Nome is required for every Tipo, so this check comes before any
                    // type-specific rule.
                    if (string.IsNullOrEmpty(item.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }

                    // An empty image falls back to the default file name, so an item is never
                    // stored without one.
                    if (string.IsNullOrEmpty(item.Imagem))
                    {
                        item.Imagem = "produtodefault.png";
                    }

                    #region Produto

                    #region Servicó
                    // Tipo 1 is the product branch. The asset branch below compares Tipo with
                    // (byte)Enumerador.Movimentacao.ProdutoTipo.Imobilizado.
                    if (item.Tipo == 1)
                    {
                        // Descricao is required only in the Tipo 1 branch. Services and assets can
                        // be saved with an empty description, because no other branch checks it.
                        if (string.IsNullOrEmpty(item.Descricao))
                        {
                            throw new Exception("Campo Descrição Obrigatório");
                        }

                        // A ProdutoTipo of 0 is rejected before any rule that is selected by
                        // ProdutoTipo runs. The list clearing, the recipe checks and the fiscal
                        // checks below all assume a type has been chosen.
                        if (item.ProdutoTipo == 0)
                        {
                            throw new Exception("Informe o Tipo do produto");
                        }

                        // At least one unit of measure is required here, because a principal unit
                        // is looked for below.
                        if (!item.ItemMedida.Any())
                        {
                            throw new Exception("No mínimo tem que ter uma unidade de medida");
                        }

                        // A blank code gets the next sequential number for this company and Tipo.
                        if (string.IsNullOrEmpty(item.Codigo))
                        {
                            try
                            {
                                // The number is generated before the duplicate-code check further
                                // down, so a generated code is still checked against existing
                                // ones.
                                item.Codigo = GetProximoCodigo(usuario.EmpresaID,item.Tipo).ToString();

                            }
                            catch
                            {
                                // If code generation fails for any reason, the failure is replaced
                                // by a message asking the user to type the code by hand.
                                throw new Exception("Erro ao gerar código automático do produto, por favor verifique se foi criado anteriormente produto com código com letras. Caso tenha, então digite o código do produto.");
                            }
                        }
                        // Exactly one unit must be marked Principal. None and more than one are
                        // both rejected.
                        var medidaPrincipal = item.ItemMedida.FirstOrDefault(x => x.Principal);
                        // The FirstOrDefault result is used only for the null test, and the count
                        // below then catches duplicates. For example, two units both marked
                        // Principal pass the null test and fail the count. A single principal unit
                        // among five passes both.
                        if (medidaPrincipal == null)
                        {
                            throw new Exception("Tem que ter um Principal nas medidas");
                        }
                        else
                        {
                            if (item.ItemMedida.Where(x => x.Principal).Count() > 1)
                            {
                                throw new Exception("Existe mais de um Principal nas medidas");
                            }
                        }

                        // CFOP rules apply only when automatic taxation is off. A null flag counts
                        // as off.
                        if (item.TributacaoInteligente == null || !item.TributacaoInteligente.Value)
                        {
                            // Only the incoming ItemTributo list is checked here. Stored tax lines
                            // are not consulted during validation, so a line the caller left out
                            // is simply not validated.
                            foreach (var tributo in item.ItemTributo)
                            {
                                if (tributo.TributoTipo == (byte)TributoTipo.ICMS)
                                {

                                    // Every ICMS tax line needs exactly one principal CFOP. Other
                                    // tax types are not checked here.
                                    var cfopPrincipal = tributo.ItemTributoCFOP.FirstOrDefault(x => x.Principal);
                                    if (cfopPrincipal == null)
                                    {
                                        throw new Exception("Tem que ter um Principal nos CFOP's");
                                    }
                                    else
                                    {
                                        if (tributo.ItemTributoCFOP.Count(x => x.Principal) > 1)
                                        {
                                            throw new Exception("Existe mais de um Principal nos CFOP's");
                                        }
                                    }
                                }
                            }
                        }

                        //Setor de Saída
                        if (!item.DisponivelParaVenda)
                        {
                            //Se for novo limpar a lista
                            if (item.ID == 0)
                            {
                                // For a new item that is not for sale, these product types start
                                // with no exit sectors. For other types each given sector must
                                // still be filled in.
                                if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Revenda || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Kit || item.ProdutoTipo == (byte)ProdutoTipo.Montagem || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao)
                                {
                                    // Replacing the list drops whatever sectors the caller sent,
                                    // so they are neither validated nor inserted. On edit the list
                                    // is left as sent at this point. The not-for-sale rule for
                                    // edits is applied later, where the stored DisponivelParaVenda
                                    // flag is available.
                                    item.ItemSetorSaida = new List<ItemSetorSaida>();
                                }
                                else
                                {
                                    // An item being edited while not for sale skips both this
                                    // check and the reset above. Its sectors are checked later
                                    // during reconciliation, where a SetorID of 0 throws for every
                                    // row that is matched or newly added.
                                    foreach (var s in item.ItemSetorSaida)
                                    {
                                        if (s.SetorID == 0)
                                        {
                                            throw new Exception("Preencha todos os setores de saída");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When the item is for sale, every exit sector row needs a SetorID
                            // other than zero.
                            foreach (var s in item.ItemSetorSaida)
                            {
                                if (s.SetorID == 0)
                                {
                                    throw new Exception("Preencha todos os setores de saída");
                                }
                            }
                        }


                        //Apenas 1 Principal do GTIN
                        var principalGTIN = false;
                        // Each GTIN needs both grid coordinates or neither. A GTIN tied to a unit
                        // needs a non-zero factor, and at most one GTIN may be principal.
                        foreach (var g in item.ItemGTIN)
                        {
                            //Se a grade da coluna ou da linha for selecionada então as duas tem que ser selecionadas
                            if (g.GradeItemColunaID != null || g.GradeItemLinhaID != null)
                            {
                                // Reaching this point means at least one of the pair is set, so a
                                // single null means the pair is half-filled. For example, a GTIN
                                // with a column but no line throws the line message below, and one
                                // with a line but no column throws the column message.
                                if (g.GradeItemColunaID == null)
                                {
                                    throw new Exception("Selecione a Coluna da Grade no GTIN");
                                }
                                if (g.GradeItemLinhaID == null)
                                {
                                    throw new Exception("Selecione a linha da Grade no GTIN");
                                }
                            }
                            else
                            {
                                // Both IDs are set to null explicitly so that a half-filled pair
                                // is never kept.
                                g.GradeItemColunaID = null;
                                g.GradeItemLinhaID = null;
                            }

                            #region Fator Gtin

                            //Se escolheu uma medida
                            if (g.MedidaID != null && g.Fator == 0)
                            {
                                // The factor rule applies only to a GTIN tied to a unit. A GTIN
                                // with MedidaID null may keep a factor of 0. The GTIN's code is
                                // put in the message so the caller can tell which row failed.
                                throw new Exception("Fator do GTIN " + g.Codigo + " não pode ser igual a zero");
                            }
                            #endregion

                            // The flag remembers whether a principal GTIN has already been seen,
                            // so a second principal throws as soon as it is reached.
                            if (g.Principal)
                            {
                                if (principalGTIN)
                                {
                                    throw new Exception("Existe mais de um Principal nos gtins");
                                }

                                principalGTIN = true;
                            }
                        }

                        #region Outros Tipos
                        // Each product type keeps only the child lists it uses. The others are
                        // reset to empty so stale data from a previous type is not saved.
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Revenda || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Insumo || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Consumo || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Embalagem)
                        {
                            // For these simple types, composition, complements, grid rows and lots
                            // are all dropped, and the grid reference is cleared. The lists are
                            // replaced on the incoming item itself, so the audit and the
                            // reconciliation further down see them as empty.
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemComposicao = new List<ItemComposicao>();
                            item.ItemGrade = new List<ItemGrade>();
                            item.ItemLote = new List<ItemLote>();
                            // Clearing GradeID here means the edit copy further down stores null
                            // for it, because that copy treats null and 0 alike.
                            item.GradeID = null;
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Kit)
                        {
                            // Production and kit products keep their composition, which is checked
                            // for self-reference further down. They lose complements, grid rows
                            // and lots.
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemGrade = new List<ItemGrade>();
                            item.ItemLote = new List<ItemLote>();
                            item.GradeID = null;
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                        {
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemComposicao = new List<ItemComposicao>();
                            // A grid product keeps its ItemGrade rows and GradeID. On edit, the
                            // missing grid cells are generated further down from the grid's lines
                            // and columns.
                            item.ItemLote = new List<ItemLote>();

                            // A grid product needs a grid. Both null and 0 count as no grid.
                            if (item.GradeID == null || item.GradeID == 0)
                            {
                                throw new Exception("Configure a grade que deseja para esse produto");
                            }
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Lote)
                        {
                            // A lot product keeps its lots and drops composition, complements and
                            // grid, including GradeID.
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemComposicao = new List<ItemComposicao>();
                            item.ItemGrade = new List<ItemGrade>();
                            item.GradeID = null;
                        }
                        else if (item.ProdutoTipo == (byte)ProdutoTipo.Montagem)
                        {
                            // An assembly keeps its complements and composition but no grid or
                            // lots.
                            item.ItemGrade = new List<ItemGrade>();
                            item.ItemLote = new List<ItemLote>();
                            item.GradeID = null;

                            #region Valida se a montagem está com itens do ipos inválidos

                            // Every complement needs at least one product. Each product must exist
                            // in the same company, have a non-zero stock factor, and not be a
                            // grid, lot, kit or assembly product, or the item itself.
                            foreach (var c in item.ItemComplemento)
                            {
                                if (!c.ItemComplementoProduto.Any())
                                {
                                    throw new Exception("Complemento " + c.Nome + " não contém nenhum item incluido");
                                }

                                // Each listed product is read without tracking, so these lookups
                                // do not attach extra entities to the shared context, and
                                // SaveChanges will not write them later.
                                foreach (var complementoItem in c.ItemComplementoProduto)
                                {
                                    // The company filter keeps products of other companies from
                                    // being added.
                                    var produto = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == complementoItem.ItemID && f.EmpresaID == usuario.EmpresaID);

                                    // A null result covers both an unknown ItemID and a product
                                    // that belongs to another company. Both get the same message.
                                    if (produto == null)
                                    {
                                        throw new Exception("Produto não encontrado na Montagem");
                                    }
                                    if (complementoItem.EstoqueFator == 0)
                                    {
                                        throw new Exception("Fator estoque não pode ser igual a zero.");
                                    }
                                    // The type rules use the stored product's ProdutoTipo, not any
                                    // value sent with the complement, so they follow the product's
                                    // saved type.
                                    if (produto.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                                    {
                                        throw new Exception("Produto do tipo Grade não é possível ser colocado na Montagem");
                                    }
                                    if (produto.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Lote)
                                    {
                                        throw new Exception("Produto do tipo Lote não é possível ser colocado na Montagem");
                                    }
                                    if (produto.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Kit)
                                    {
                                        throw new Exception("Produto do tipo Kit não é possível ser colocado na Montagem");
                                    }
                                    if (produto.ProdutoTipo == (byte)ProdutoTipo.Montagem)
                                    {
                                        throw new Exception("Produto do tipo montagem não é possível ser colocado na Montagem");
                                    }
                                    // On insert item.ID is 0, and a row with ItemID 0 has already
                                    // failed the lookup above. This test can therefore only fire
                                    // on an edit.
                                    if (item.ID == complementoItem.ItemID)
                                    {
                                        throw new Exception(string.Format("Produto {0} não pode está dentro do mesmo produto", item.Nome));
                                    }
                                }
                            }

                            #endregion
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                        {

                            // An extra is forced to not-for-sale and loses its print settings.
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemGrade = new List<ItemGrade>();
                            item.GradeID = null;
                            // Print routes are cleared as well, so the print validation further
                            // down finds nothing to check for an extra.
                            item.ItemAmbienteImpressao = new List<ItemAmbienteImpressao>();
                            // This runs after the exit-sector checks above, which used the
                            // caller's flag. The price handling on insert and the edit
                            // reconciliation further down both see false.
                            item.DisponivelParaVenda = false;
                        }
                        else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao)
                        {
                            item.ItemComplemento = new List<ItemComplemento>();
                            item.ItemComplementoProduto = new List<ItemComplementoProduto>();
                            item.ItemGrade = new List<ItemGrade>();
                            item.GradeID = null;
                            // Rendimento cannot be zero for a composition product.
                            if (item.Rendimento == 0)
                            {
                                throw new Exception("Rendimento não pode ser igual a zero");
                            }
                        }
                        #endregion


                        #region Valida se a receita está com itens do ipos inválidos

                        // This rejects self-reference up to three levels deep: the item, its
                        // components, and their components. For example, if A contains B, B
                        // contains C, and C contains A, saving A fails. Deeper cycles are not
                        // checked.
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Kit || item.ProdutoTipo == (byte)ProdutoTipo.Montagem || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                        {
                            foreach (var itemComposicao in item.ItemComposicao)
                            {
                                if (item.ID == itemComposicao.ProdutoID)
                                {
                                    throw new Exception(string.Format("Produto {0} não pode está dentro do mesmo produto", item.Nome));
                                }
                                // Components not found in this company are skipped silently here.
                                var produtoComposicao = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == itemComposicao.ProdutoID && f.EmpresaID == usuario.EmpresaID);

                                if (produtoComposicao != null)
                                {
                                    // Only a montagem component is refused here. The complement
                                    // check above is stricter and also refuses grid, lot and kit
                                    // products.
                                    if (produtoComposicao.ProdutoTipo == (byte)ProdutoTipo.Montagem)
                                    {
                                        throw new Exception(string.Format("Produto {0} montagem, não pode está dentro desse produto", produtoComposicao.Nome));
                                    }

                                    foreach (var subItemComposicao in produtoComposicao.ItemComposicao)
                                    {
                                        if (item.ID == subItemComposicao.ProdutoID)
                                        {
                                            throw new Exception(string.Format("Produto {0} não pode está dentro do mesmo produto", item.Nome));
                                        }
                                        // Each grandchild is loaded in the same way: filtered by
                                        // the user's company and read without tracking.
                                        var subproduto = context.Item.AsNoTracking().FirstOrDefault(f => f.ID == subItemComposicao.ProdutoID && f.EmpresaID == usuario.EmpresaID);

                                        if (subproduto != null)
                                        {
                                            foreach (var composicao in subproduto.ItemComposicao)
                                            {
                                                if (item.ID == composicao.ProdutoID)
                                                {
                                                    // The message names the component whose own
                                                    // composition contains the item being saved, read
                                                    // through composicao.Item.
                                                    throw new Exception(string.Format("Produto {0} não pode está dentro do mesmo produto, consta esse produto na composição: {1}", item.Nome, composicao.Item.Nome));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        // The fiscal requirements come from the company's control panel. If there
                        // is no panel or no fiscal part, none of these checks is enforced.
                        var paramsPainelAdm = context.PainelControle.Include("PainelControleFiscal").FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);

                        #region Validação Fiscal do Produto

                        // Each flag is checked on its own and in order. For example, with all
                        // three flags set, an item missing both CEST and NCM reports only CEST,
                        // because that is the first check reached.
                        if (paramsPainelAdm != null && paramsPainelAdm.PainelControleFiscal != null)
                        {
                            //Valida se CEST é obrigatório pela parametrização do PDV
                            if (paramsPainelAdm.PainelControleFiscal.ProdutoCESTObrigatorio)
                                if (item.CestID == null || item.CestID == 0)
                                    throw new Exception("CEST obrigatório no produto!");

                            //Valida se NCM é obrigatório pela parametrização do PDV
                            if (paramsPainelAdm.PainelControleFiscal.ProdutoNCMObrigatorio)
                                if (item.NCMID == null || item.NCMID == 0)
                                    throw new Exception("NCM obrigatório no produto!");

                            //Valida se Grupo Tributação é obrigatório pela parametrização do PainelControle
                            if (paramsPainelAdm.PainelControleFiscal.ProdutoGrupoTributacaoObrigatorio)
                                if (item.GrupoTributacaoID == null || item.GrupoTributacaoID == 0)
                                    throw new Exception("Grupo Tributação obrigatório no produto!");
                        }
                        #endregion

                        #region Impressão
                        // Each print route needs every field filled in, at least one copy, and a
                        // sector that belongs to both the company and the chosen establishment.
                        foreach (var itemAmbienteImpressora in item.ItemAmbienteImpressao)
                        {
                            // The field checks run in a fixed order and stop at the first zero. A
                            // row missing both establishment and printer reports only the
                            // establishment.
                            if (itemAmbienteImpressora.EstabelecimentoID == 0)
                            {
                                throw new Exception("Campo Estabelecimento Obrigatório");
                            }
                            if (itemAmbienteImpressora.AmbienteID == 0)
                            {
                                throw new Exception("Campo Ambiente Obrigatório");
                            }
                            if (itemAmbienteImpressora.SetorID == 0)
                            {
                                throw new Exception("Campo Setor Obrigatório");
                            }
                            if (itemAmbienteImpressora.ImpressoraID == 0)
                            {
                                throw new Exception("Campo Impressora Obrigatório");
                            }
                            if (itemAmbienteImpressora.QtdeVias == 0)
                            {
                                throw new Exception("Qtde. de Vias não pode ser igual a zero");
                            }
                            // Unlike the product lookups above, this query has no AsNoTracking, so
                            // the sector it returns is attached to the shared context.
                            var setor = context.Setor.FirstOrDefault(f => f.ID == itemAmbienteImpressora.SetorID && f.EmpresaID == usuario.EmpresaID);

                            if (setor == null)
                            {
                                throw new Exception("Setor não encontrado para essa empresa");
                            }


                            // When the sector belongs to a different establishment, the message
                            // names the establishment if it can be found for this company.
                            if (setor.EstabelecimentoID != itemAmbienteImpressora.EstabelecimentoID)
                            {
                                var estabelecimentoImpressao = context.Estabelecimento.FirstOrDefault(f => f.ID == itemAmbienteImpressora.EstabelecimentoID && f.EmpresaID == usuario.EmpresaID);
                                if (estabelecimentoImpressao == null)
                                {
                                    throw new Exception("Setor " + setor.Nome + " não faz parte do estabelecimento selecionado");
                                }
                                throw new Exception("Setor " + setor.Nome + " não faz parte do estabelecimento " + estabelecimentoImpressao.Nome);
                            }
                        }
                        #endregion
                    }
                    #endregion

                    #region Bem
                    else if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Imobilizado)
                    {

                        // An asset has either a place or a person, depending on where it is
                        // located. The unused reference is cleared. A move (Mudanca) requires
                        // both.
                        if (item.Localizacao == (int)Enumerador.Patrimonio.BemLocalizacao.Ambiente)
                        {
                            // Any Localizacao value other than these four is accepted without
                            // checking or clearing either reference.
                            if (item.BemAmbienteID == null || item.BemAmbienteID == 0)
                            {
                                throw new Exception("Campo ambiente obrigatório");
                            }
                            item.BemPessoaID = null;
                        }
                        else if (item.Localizacao == (int)Enumerador.Patrimonio.BemLocalizacao.Cliente)
                        {
                            if (item.BemPessoaID == null || item.BemPessoaID == 0)
                            {
                                throw new Exception("Campo cliente obrigatório");
                            }
                            item.BemAmbienteID = null;
                        }
                        else if (item.Localizacao == (int)Enumerador.Patrimonio.BemLocalizacao.Colaborador)
                        {
                            if (item.BemPessoaID == null || item.BemPessoaID == 0)
                            {
                                throw new Exception("Campo colaborador obrigatório");
                            }
                            item.BemAmbienteID = null;
                        }
                        else if (item.Localizacao == (int)Enumerador.Patrimonio.BemLocalizacao.Mudanca)
                        {
                            // Mudanca keeps both references and clears neither. The ambiente is
                            // checked first, so when both are missing only the ambiente message is
                            // shown.
                            if (item.BemAmbienteID == null || item.BemAmbienteID == 0)
                            {
                                throw new Exception("Campo ambiente obrigatório");
                            }
                            else if (item.BemPessoaID == null || item.BemPessoaID == 0)
                            {
                                throw new Exception("Campo colaborador obrigatório");
                            }
                        }
                    }
                    #endregion

                    #region Medida

                    // A non-principal unit needs a non-zero factor. Every unit needs a MedidaID.
                    if (item.ItemMedida.Any())
                    {
                        // This block runs for every Tipo, not only products. A service or asset
                        // may therefore have no units, but any unit it does have must be complete.
                        foreach (var itemMedida in item.ItemMedida)
                        {
                            // The principal unit is exempt because its factor is forced to 0
                            // before it is stored, both on insert and on edit.
                            if (!itemMedida.Principal && itemMedida.Fator == 0)
                            {
                                throw new Exception("Fator não pode ser menor ou igual a zero, quando a medida não for principal");
                            }
                            // A row with MedidaID 0 is rejected whatever its Principal flag is.
                            if (itemMedida.MedidaID == 0)
                            {
                                throw new Exception("Selecione a medida");
                            }
                        }

                    }
                    #endregion

                    #endregion

                    #endregion

                    // The permission route checked depends on Tipo and on whether the item is new
                    // or being edited.
                    var autorizacaoRepository = new Repository.Seguranca.AutorizacaoRepository(context);
                    var auth = false;

                    // The audit repository and the builder are shared by both paths. The insert
                    // path builds a complete list with begin and end markers. The edit path
                    // collects diff fragments, which are wrapped in brackets at the end.
                    var auditoriaRepository = new Repository.Seguranca.AuditoriaRepository(context);
                    var registroLog = new StringBuilder();
                    // The same menu link is recorded in both audits, whatever the Tipo.
                    var menuLink = "/Movimentacao/Produto";

                    // An ID of 0 selects the insert path. Any other ID is treated as an edit of a
                    // stored item.
                    if (item.ID == 0)
                    {
                        // For a new sellable product, the minimum price may not exceed the price.
                        // For example, a minimum of 12.00 with a price of 10.00 is rejected. A
                        // product not for sale is saved without prices.
                        if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Servico)
                        {

                            // Prices are handled before authorization, so a price error on a
                            // sellable product is reported before the permission check runs.
                            if (!item.DisponivelParaVenda)
                            {
                                // The collection is replaced, so any prices sent with a
                                // not-for-sale product are neither inserted nor audited.
                                item.ItemPreco = new Collection<ItemPreco>();
                            }
                            else
                            {
                                foreach (var itemPreco in item.ItemPreco)
                                {
                                    if (itemPreco.PrecoMinimo > itemPreco.Preco)
                                    {
                                        throw new Exception(string.Format("Preço minimo: {0} não pode ser maior que o preço: {1}", itemPreco.PrecoMinimo.ToString("N"), itemPreco.Preco.ToString("N")));
                                    }
                                }
                            }

                            // Autorizar receives the user's permission group and the route of the
                            // matching new-record screen. A false result stops the save below,
                            // before anything is inserted.
                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Produto/Novo");
                        }
                        else if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Imobilizado)
                        {
                            // A new asset or service has ProdutoTipo forced to ProdutoServico.
                            item.ProdutoTipo = (byte)Enumerador.Movimentacao.ProdutoTipo.Servico;

                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/Bem/Novo");
                        }
                        else
                        {
                            // The final else takes every remaining Tipo and authorizes it against
                            // the service route.
                            item.ProdutoTipo = (byte)Enumerador.Movimentacao.ProdutoTipo.Servico;
                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Servico/Novo");
                        }

                        if (!auth)
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The duplicate-code check is scoped by company and Tipo and receives the
                        // item's GUID.
                        if (ExisteCodigo(item.Codigo, item.GUID, usuario.EmpresaID, item.Tipo))
                        {
                            throw new Exception("Já existe código cadastrado");
                        }

                        foreach (var itemMedida in item.ItemMedida)
                        {

                            // The principal unit always stores a factor of 0. Factors are only
                            // meaningful for the other units.
                            if (itemMedida.Principal)
                            {
                                itemMedida.Fator = 0;
                            }
                        }

                        // Novo runs before the audit is built, so item.ID passed to CriarAuditoria
                        // below is the ID assigned by Novo.
                        Novo(item, usuario);

                        #region Auditoria
                        // The first field opens the JSON list and the call at the end closes it,
                        // so the begin and end flags must stay on the first and last entries.
                        registroLog.Append(auditoriaRepository.CriarCampoJsonInicioOuFim(true, false, "Ativo", "", item.Ativo ? "Sim" : "Não"));
                        // Every entry after the opening one is appended with a leading comma that
                        // separates it from the previous JSON field. Only the opening entry has
                        // none.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Disponível para venda", "", item.DisponivelParaVenda ? "Sim" : "Não"));
                        // Codigo is logged after any automatic numbering above, so a generated
                        // code appears in the audit.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Código", "", item.Codigo));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Nome", "", item.Nome));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Descrição", "", item.Descricao));
                        // ProdutoTipo is logged by its enum description rather than its number.
                        // For assets and services this is the value forced just above.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Tipo", "", GenericEnum<Enumerador.Movimentacao.ProdutoTipo>.GetDescription(item.ProdutoTipo)));


                        // Kit is not in this list, so a kit's components are not written to the
                        // insert audit, even though a kit keeps its composition.
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao || item.ProdutoTipo == (byte)ProdutoTipo.Montagem || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                        {
                            foreach (var itemComposicao in item.ItemComposicao)
                            {
                                // Each component produces four entries. They use the code and name
                                // sent by the caller, not values read from the database.
                                registroLog.Append("," + auditoriaRepository.CriarCampoJson("Item Composição", "", itemComposicao.ProdutoCodigo + " - " + itemComposicao.ProdutoNome));
                                registroLog.Append("," + auditoriaRepository.CriarCampoJson("Item Composição - Quantidade", "", itemComposicao.Qtde.ToString("N")));
                                registroLog.Append("," + auditoriaRepository.CriarCampoJson("Item Composição - Total Custo", "", itemComposicao.CustoTotal.ToString("N")));
                                registroLog.Append("," + auditoriaRepository.CriarCampoJson("Item Composição - Imprimir Produção", "", itemComposicao.ImprimirProducao ? "Sim" : "Não"));
                            }
                        }

                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Quantidade Fracionada", "", item.QuantidadeFracionada ? "Sim" : "Não"));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Apara", "", item.Apara ? "Sim" : "Não"));

                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Editar preço", "", (item.EditarPreco ? "Sim" : "Não")));
                        // Comissionado is compared with true, so a null value is logged as Não.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Comissionado", "", (item.Comissionado == true ? "Sim" : "Não")));


                        // Numbers use the N format, which groups thousands and shows two decimals
                        // in the current culture. For example, under an English culture 1234.5
                        // becomes 1,234.50.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Limite Mínimo", "", item.Minimo.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Limite Máximo", "", item.Maximo.ToString("N")));

                        // Weights use N4, so they keep four decimals. For example, 0.25 is logged
                        // as 0.2500 under an English culture.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Peso Líquido", "", item.PesoLiquido.ToString("N4")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Peso Bruto", "", item.PesoBruto.ToString("N4")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Altura", "", item.Altura.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Largura", "", item.Largura.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Comprimento", "", item.Comprimento.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Cubagem", "", item.Cubagem.ToString("N")));

                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Observação", "", item.Observacao));

                        // When the sellable flag was off on the product branch, ItemPreco was
                        // replaced with an empty collection above, so no price entries are written
                        // here.
                        foreach (var itemPreco in item.ItemPreco)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Preço - " + itemPreco.PrecoNome, "", itemPreco.Preco.ToString("N")));
                        }

                        foreach (var itemMedida in item.ItemMedida)
                        {
                            // The principal unit's label gets " (Principal)" appended. Its logged
                            // factor is the 0 set just before Novo.
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Medida - " + itemMedida.MedidaNome + (itemMedida.Principal ? " (Principal)" : ""), "", itemMedida.Fator.ToString("N4")));
                        }

                        foreach (var itemGTIN in item.ItemGTIN)
                        {
                            // Each GTIN writes five entries. The unit name is the one sent with
                            // the GTIN, and the type is logged by its Gtin enum description.
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("GTIN - Código", "", itemGTIN.Codigo));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("GTIN - Tipo", "", GenericEnum<Gtin>.GetDescription(itemGTIN.Tipo)));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("GTIN - Medida", "", itemGTIN.MedidaNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("GTIN - Fator", "", itemGTIN.Fator.ToString("N4")));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("GTIN - Principal", "", itemGTIN.Principal ? "Sim" : "Não"));
                        }

                        // Suppliers are logged by the code, name, unit and reference sent with
                        // each row.
                        foreach (var itemFornecedor in item.ItemFornecedor)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Fornecedor", "", itemFornecedor.FornecedorCodigo + " - " + itemFornecedor.FornecedorNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Fornecedor - Medida", "", itemFornecedor.MedidaNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Fornecedor - Referência", "", itemFornecedor.Referencia));
                        }

                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Tipo controle de estoque", "", GenericEnum<ItemEstoqueTipo>.GetDescription(item.EstoqueTipo)));



                        // Each exit sector is logged under a label that includes its establishment
                        // name, with the sector name as the value.
                        foreach (var setorSaida in item.ItemSetorSaida)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Setor Saída - " + setorSaida.EstabelecimentoNome, "", setorSaida.SetorNome));
                        }

                        // Each print route writes five entries. QtdeVias uses plain ToString,
                        // without thousands grouping.
                        foreach (var impressoes in item.ItemAmbienteImpressao)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impressões - Estabelecimento", "", impressoes.EstabelecimentoNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impressões - Ambiente", "", impressoes.AmbienteNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impressões - Setor", "", impressoes.SetorNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impressões - Impressora", "", impressoes.ImpressoraNome));
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impressões - Qtde. Vias", "", impressoes.QtdeVias.ToString()));
                        }

                        foreach (var itemEstabelecimento in item.ItemEstabelecimento)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Estabelecimento", "", itemEstabelecimento.EstabelecimentoNome));
                        }
                        // Optional fields are logged only when present. A null value here, or an
                        // empty text below, adds no entry.
                        if (item.Validade != null)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Validade", "", item.Validade.ToString()));

                        }
                        if (item.TempoPreparo != null)
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Tempo Preparo", "", item.TempoPreparo.ToString()));
                        }

                        if (!string.IsNullOrEmpty(item.InformacaoIngrediente))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Informação Ingrediente", "", item.InformacaoIngrediente));
                        }
                        if (!string.IsNullOrEmpty(item.InformacaoNutricional))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Informação Nutricional", "", item.InformacaoNutricional));
                        }
                        if (!string.IsNullOrEmpty(item.InformacaoAlergico))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Informação Alérgico", "", item.InformacaoAlergico));
                        }


                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Tributação Inteligente", "", item.TributacaoInteligente == true ? "Sim" : "Não"));
                        // Fiscal references are logged by the names sent with the item, and only
                        // when those names are not empty.
                        if (!string.IsNullOrEmpty(item.NCMNome))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("NCM", "", item.NCMNome));
                        }
                        if (!string.IsNullOrEmpty(item.CestNome))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("CEST", "", item.CestNome));
                        }
                        if (!string.IsNullOrEmpty(item.GeneroFiscalNome))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Gênero Fiscal", "", item.GeneroFiscalNome));
                        }
                        if (!string.IsNullOrEmpty(item.GrupoTributacaoNome))
                        {
                            registroLog.Append("," + auditoriaRepository.CriarCampoJson("Grupo Tributação", "", item.GrupoTributacaoNome));
                        }
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Valor pauta Fiscal", "", item.ValorPautaFiscal.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impostos - Nacional Federal", "", item.NacionalFederal.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impostos - Importados Federal", "", item.ImportadosFederal.ToString("N")));
                        registroLog.Append("," + auditoriaRepository.CriarCampoJson("Impostos - Estadual", "", item.Estadual.ToString("N")));
                        // This entry closes the JSON list, so it must stay last.
                        registroLog.Append("," + auditoriaRepository.CriarCampoJsonInicioOuFim(false, true, "Impostos - Municipal", "", item.Municipal.ToString("N")));

                        string auditoria = registroLog.ToString();

                        if (auditoria != string.Empty)
                        {
                            // Audit type 1 marks an insert. Type 2 is used for edits below.
                            var audit = auditoriaRepository.CriarAuditoria(1, "Produtos", menuLink, menuLink, item.ID.ToString(), auditoria, usuario);
                            auditoriaRepository.Salvar(audit, usuario);
                        }
                        #endregion
                    }
                    else
                    {
                        // If Tipo matches none of these, auth stays false and the edit is refused.
                        if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Servico)
                        {
                            // ProdutoTipo is not forced on edit, so an edited service or asset
                            // keeps the ProdutoTipo the caller sent.
                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Produto/Editar");
                        }
                        else if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Imobilizado)
                        {
                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Patrimonio/Bem/Editar");
                        }
                        else if (item.Tipo == (byte)ProdutoTipo.Servico)
                        {
                            auth = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Servico/Editar");
                        }

                        if (!auth)
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // An edit is only allowed on an entity of the user's own company. A
                        // missing entity and one from another company get the same message.
                        var entity = ObterPorId(item.ID);
                        if (entity == null || entity.EmpresaID != usuario.EmpresaID)
                        {
                            throw new Exception("Produto não encontrado para essa empresa");
                        }
                        // The duplicate check only runs when the code changes, so saving an item
                        // with its current code does not collide with itself.
                        if (entity.Codigo != item.Codigo)
                        {
                            if (ExisteCodigo(item.Codigo, item.GUID, usuario.EmpresaID, item.Tipo))
                            {
                                throw new Exception("Já existe código cadastrado");
                            }
                        }

                        #region Carrega Repositorios
                        // These repositories all receive the base context, so their lookups run on
                        // the open transaction and see the same tracked entities.
                        var estabelecimentoRepository = new Repository.dbo.EstabelecimentoRepository(base.context);
                        var setorRepository = new Repository.Estoque.SetorRepository(base.context);
                        var ambienteRepository = new Repository.Aeb.AmbienteRepository(base.context);
                        var impressoraRepository = new Repository.Configuracao.ImpressoraRepository(base.context);
                        var medidaRepository = new Repository.Movimentacao.MedidaRepository(base.context);
                        var pessoaRepository = new Repository.dbo.PessoaRepository(base.context);
                        #endregion

                        // The audit diff is built before any field is copied onto the entity, so
                        // it compares the old values with the new ones.
                        registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity, item));

                        #region ItemComposicao
                        // Child lists are paired by position, not by ID, for the audit log only.
                        // Display names are filled in on the stored rows so the log shows readable
                        // names. Extra rows on either side are logged as added or removed.
                        if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao || item.ProdutoTipo == (byte)ProdutoTipo.Montagem || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                        {
                            int entityCount = entity.ItemComposicao.Count();
                            int itemCount = item.ItemComposicao.Count();
                            // The three branches below differ only in how many positions are
                            // paired and whether trailing rows count as added or removed. For
                            // example, 3 stored rows and 5 incoming rows compare positions 0 to 2
                            // and log positions 3 and 4 as added.
                            if (entityCount < itemCount)
                            {
                                // ushort counters limit each list to 65535 rows for this pairing.
                                ushort i;
                                for (i = 0; i < entityCount; i++)
                                {
                                    ItemComposicao entityItemComposicao = entity.ItemComposicao.ElementAt(i);
                                    ItemComposicao itemItemComposicao = item.ItemComposicao.ElementAt(i);
                                    // When both sides point to the same product, the caller's code
                                    // and name are copied onto the stored row, so both sides of
                                    // the comparison carry the same display values.
                                    if (entityItemComposicao.ProdutoID == itemItemComposicao.ProdutoID)
                                    {
                                        entityItemComposicao.ProdutoCodigo = itemItemComposicao.ProdutoCodigo;
                                        entityItemComposicao.ProdutoNome = itemItemComposicao.ProdutoNome;
                                    }
                                    else
                                    {
                                        // When the pair refers to different products, the stored
                                        // row's own product is looked up to get its current code
                                        // and name.
                                        var produto = ObterPorId(entityItemComposicao.ProdutoID);
                                        entityItemComposicao.ProdutoCodigo = produto.Codigo;
                                        entityItemComposicao.ProdutoNome = produto.Nome;
                                    }
                                    // The label for each pair uses the incoming product code, so a
                                    // replaced component is listed under its new code.
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemComposicao, itemItemComposicao, "Cód. " + itemItemComposicao.ProdutoCodigo));
                                }
                                ushort itemCount1;
                                for (itemCount1 = (ushort)entityCount; itemCount1 < itemCount; itemCount1++)
                                {
                                    // Trailing incoming rows have no stored counterpart, so each
                                    // is logged in full as an addition, labelled with its code and
                                    // " - Adicionado".
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(item.ItemComposicao.ElementAt(itemCount1), "Cód. " + item.ItemComposicao.ElementAt(itemCount1).ProdutoCodigo + " - Adicionado", true, false));
                                }
                            }
                            else if (entityCount > itemCount)
                            {
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemComposicao entityItemComposicao = entity.ItemComposicao.ElementAt(i);
                                    ItemComposicao itemItemComposicao = item.ItemComposicao.ElementAt(i);
                                    if (entityItemComposicao.ProdutoID == itemItemComposicao.ProdutoID)
                                    {
                                        entityItemComposicao.ProdutoCodigo = itemItemComposicao.ProdutoCodigo;
                                        entityItemComposicao.ProdutoNome = itemItemComposicao.ProdutoNome;
                                    }
                                    else
                                    {
                                        var produto = ObterPorId(entityItemComposicao.ProdutoID);
                                        entityItemComposicao.ProdutoCodigo = produto.Codigo;
                                        entityItemComposicao.ProdutoNome = produto.Nome;
                                    }
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemComposicao, itemItemComposicao, "Cód. " + itemItemComposicao.ProdutoCodigo));
                                }
                                ushort itemCount1;
                                // Trailing stored rows are absent from the input. Each is looked
                                // up again to get its current code and name before it is logged as
                                // removed.
                                for (itemCount1 = (ushort)itemCount; itemCount1 < entityCount; itemCount1++)
                                {
                                    ItemComposicao entityItemComposicao = entity.ItemComposicao.ElementAt(itemCount1);
                                    var produto = ObterPorId(entityItemComposicao.ProdutoID);
                                    entityItemComposicao.ProdutoCodigo = produto.Codigo;
                                    entityItemComposicao.ProdutoNome = produto.Nome;
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemComposicao, "Cód. " + entityItemComposicao.ProdutoCodigo + " - Removido", false, false));
                                }
                            }
                            else
                            {
                                // With equal counts no row is reported as added or removed, even
                                // if a component was swapped. A swap shows only as a changed pair.
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemComposicao entityItemComposicao = entity.ItemComposicao.ElementAt(i);
                                    ItemComposicao itemItemComposicao = item.ItemComposicao.ElementAt(i);
                                    if (entityItemComposicao.ProdutoID == itemItemComposicao.ProdutoID)
                                    {
                                        entityItemComposicao.ProdutoCodigo = itemItemComposicao.ProdutoCodigo;
                                        entityItemComposicao.ProdutoNome = itemItemComposicao.ProdutoNome;
                                    }
                                    else
                                    {
                                        var produto = ObterPorId(entityItemComposicao.ProdutoID);
                                        entityItemComposicao.ProdutoCodigo = produto.Codigo;
                                        entityItemComposicao.ProdutoNome = produto.Nome;
                                    }
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemComposicao, itemItemComposicao, "Cód. " + itemItemComposicao.ProdutoCodigo));
                                }
                            }
                        }
                        #endregion

                        #region ItemPreco
                        // Prices and exit sectors are diffed for the audit only when the item is
                        // for sale.
                        if (item.DisponivelParaVenda)
                        {
                            int entityCount = entity.ItemPreco.Count();
                            int itemCount = item.ItemPreco.Count();
                            // Price pairs are labelled with the incoming row's PrecoNome, both for
                            // compared entries and for added entries.
                            if (entityCount < itemCount)
                            {
                                ushort i;
                                for (i = 0; i < entityCount; i++)
                                {
                                    ItemPreco itemItemPreco = item.ItemPreco.ElementAt(i);
                                    ItemPreco entityItemPreco = entity.ItemPreco.ElementAt(i);
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemPreco, itemItemPreco, itemItemPreco.PrecoNome));
                                }
                                ushort itemCount1;
                                for (itemCount1 = (ushort)entityCount; itemCount1 < itemCount; itemCount1++)
                                {
                                    ItemPreco itemItemPreco = item.ItemPreco.ElementAt(itemCount1);
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemPreco, itemItemPreco.PrecoNome, true, false));
                                }
                            }
                            else if (entityCount > itemCount)
                            {
                                // In this branch the stored prices beyond the incoming count add
                                // no audit entry. Only the paired positions are compared.
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemPreco itemItemPreco = item.ItemPreco.ElementAt(i);
                                    ItemPreco entityItemPreco = entity.ItemPreco.ElementAt(i);
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemPreco, itemItemPreco, itemItemPreco.PrecoNome));
                                }
                            }
                            else
                            {
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemPreco itemItemPreco = item.ItemPreco.ElementAt(i);
                                    ItemPreco entityItemPreco = entity.ItemPreco.ElementAt(i);
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemPreco, itemItemPreco, itemItemPreco.PrecoNome));
                                }
                            }

                            #region ItemSetorSaida
                            // Exit sectors reuse the two count variables from the price pairing,
                            // reset from their own collections.
                            entityCount = entity.ItemSetorSaida.Count();
                            itemCount = item.ItemSetorSaida.Count();

                            if (entityCount < itemCount)
                            {
                                ushort i;
                                for (i = 0; i < entityCount; i++)
                                {
                                    ItemSetorSaida entityItemSetorSaida = entity.ItemSetorSaida.ElementAt(i);
                                    ItemSetorSaida itemItemSetorSaida = item.ItemSetorSaida.ElementAt(i);
                                    // A matching SetorID copies the incoming name. Otherwise the
                                    // stored sector is looked up, and its name is used only if the
                                    // sector is found.
                                    if (entityItemSetorSaida.SetorID == itemItemSetorSaida.SetorID)
                                    {
                                        entityItemSetorSaida.SetorNome = itemItemSetorSaida.SetorNome;
                                    }
                                    else
                                    {
                                        var setor = setorRepository.ObterPorId(entityItemSetorSaida.SetorID);
                                        if (setor != null)
                                        {
                                            entityItemSetorSaida.SetorNome = setor.Nome;
                                        }
                                    }
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemSetorSaida, itemItemSetorSaida, itemItemSetorSaida.EstabelecimentoNome));
                                }
                                ushort itemCount1;
                                for (itemCount1 = (ushort)entityCount; itemCount1 < itemCount; itemCount1++)
                                {
                                    ItemSetorSaida itemItemSetorSaida = item.ItemSetorSaida.ElementAt(itemCount1);
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemSetorSaida, itemItemSetorSaida.EstabelecimentoNome, true, false));
                                }
                            }
                            else if (entityCount > itemCount)
                            {
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemSetorSaida entityItemSetorSaida = entity.ItemSetorSaida.ElementAt(i);
                                    ItemSetorSaida itemItemSetorSaida = item.ItemSetorSaida.ElementAt(i);
                                    if (entityItemSetorSaida.SetorID == itemItemSetorSaida.SetorID)
                                    {
                                        entityItemSetorSaida.SetorNome = itemItemSetorSaida.SetorNome;
                                    }
                                    else
                                    {
                                        var setor = setorRepository.ObterPorId(entityItemSetorSaida.SetorID);
                                        if (setor != null)
                                        {
                                            entityItemSetorSaida.SetorNome = setor.Nome;
                                        }
                                    }
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemSetorSaida, itemItemSetorSaida, itemItemSetorSaida.EstabelecimentoNome));
                                }
                                ushort itemCount1;
                                for (itemCount1 = (ushort)itemCount; itemCount1 < entityCount; itemCount1++)
                                {
                                    ItemSetorSaida entityItemSetorSaida = entity.ItemSetorSaida.ElementAt(itemCount1);
                                    // Removed stored sectors are logged with the establishment
                                    // name they already carry. No lookup is made.
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemSetorSaida, entityItemSetorSaida.EstabelecimentoNome, false, false));
                                }
                            }
                            else
                            {
                                ushort i;
                                for (i = 0; i < itemCount; i++)
                                {
                                    ItemSetorSaida entityItemSetorSaida = entity.ItemSetorSaida.ElementAt(i);
                                    ItemSetorSaida itemItemSetorSaida = item.ItemSetorSaida.ElementAt(i);
                                    if (entityItemSetorSaida.SetorID == itemItemSetorSaida.SetorID)
                                    {
                                        entityItemSetorSaida.SetorNome = itemItemSetorSaida.SetorNome;
                                    }
                                    else
                                    {
                                        var setor = setorRepository.ObterPorId(entityItemSetorSaida.SetorID);
                                        entityItemSetorSaida.SetorNome = setor.Nome;
                                    }
                                    registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemSetorSaida, itemItemSetorSaida, itemItemSetorSaida.EstabelecimentoNome));
                                }
                            }
                            #endregion
                        }
                        #endregion

                        #region ItemMedida
                        // Units are paired for the audit whatever the sellable flag is.
                        int entityItemMedidaCount = entity.ItemMedida.Count();
                        int itemItemMedidaCount = item.ItemMedida.Count();
                        if (entityItemMedidaCount < itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < entityItemMedidaCount; i++)
                            {
                                ItemMedida itemItemMedida = item.ItemMedida.ElementAt(i);
                                ItemMedida entityItemMedida = entity.ItemMedida.ElementAt(i);
                                if (itemItemMedida.MedidaID == entityItemMedida.MedidaID)
                                {
                                    entityItemMedida.MedidaNome = itemItemMedida.MedidaNome;
                                }
                                else
                                {
                                    // A unit whose ID changed gets the stored unit's name from
                                    // MedidaRepository. If none is found, the stored row keeps
                                    // whatever name it had.
                                    var medida = medidaRepository.ObterPorId(entityItemMedida.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemMedida.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemMedida, itemItemMedida, itemItemMedida.MedidaNome));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)entityItemMedidaCount; itemCount1 < itemItemMedidaCount; itemCount1++)
                            {
                                ItemMedida itemItemMedida = item.ItemMedida.ElementAt(itemCount1);
                                // Added units are labelled with their name followed by " -
                                // Adicionado".
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemMedida, itemItemMedida.MedidaNome + " - Adicionado", true, false));
                            }
                        }
                        else if (entityItemMedidaCount > itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemMedida itemItemMedida = item.ItemMedida.ElementAt(i);
                                ItemMedida entityItemMedida = entity.ItemMedida.ElementAt(i);
                                if (itemItemMedida.MedidaID == entityItemMedida.MedidaID)
                                {
                                    entityItemMedida.MedidaNome = itemItemMedida.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemMedida.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemMedida.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemMedida, itemItemMedida, itemItemMedida.MedidaNome));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)itemItemMedidaCount; itemCount1 < entityItemMedidaCount; itemCount1++)
                            {
                                ItemMedida entityItemMedida = entity.ItemMedida.ElementAt(itemCount1);
                                // A removed unit is logged only when its Medida can still be
                                // found. Otherwise the removal adds no audit entry.
                                var medida = medidaRepository.ObterPorId(entityItemMedida.MedidaID);
                                if (medida != null)
                                {
                                    entityItemMedida.MedidaNome = medida.Nome;
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemMedida, entityItemMedida.MedidaNome + " - Removido", false, false));
                                }
                            }
                        }
                        else
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemMedida itemItemMedida = item.ItemMedida.ElementAt(i);
                                ItemMedida entityItemMedida = entity.ItemMedida.ElementAt(i);
                                if (itemItemMedida.MedidaID == entityItemMedida.MedidaID)
                                {
                                    entityItemMedida.MedidaNome = itemItemMedida.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemMedida.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemMedida.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemMedida, itemItemMedida, itemItemMedida.MedidaNome));
                            }
                        }
                        #endregion

                        #region ItemGTIN
                        // The unit counters are reused for GTINs, suppliers, print routes and
                        // establishments. Each section resets them from its own collections first.
                        entityItemMedidaCount = entity.ItemGTIN.Count();
                        itemItemMedidaCount = item.ItemGTIN.Count();
                        if (entityItemMedidaCount < itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < entityItemMedidaCount; i++)
                            {
                                ItemGTIN itemItemGTIN = item.ItemGTIN.ElementAt(i);
                                ItemGTIN entityItemGTIN = entity.ItemGTIN.ElementAt(i);
                                if (itemItemGTIN.MedidaID == entityItemGTIN.MedidaID)
                                {
                                    entityItemGTIN.MedidaNome = itemItemGTIN.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemGTIN.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemGTIN.MedidaNome = medida.Nome;
                                    }
                                }
                                // GTIN pairs are compared without a label argument, and additions
                                // and removals are labelled only "Adicionado" or "Removido".
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemGTIN, itemItemGTIN));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)entityItemMedidaCount; itemCount1 < itemItemMedidaCount; itemCount1++)
                            {
                                ItemGTIN itemItemGTIN = item.ItemGTIN.ElementAt(itemCount1);
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemGTIN, "Adicionado", true, false));
                            }
                        }
                        else if (entityItemMedidaCount > itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemGTIN itemItemGTIN = item.ItemGTIN.ElementAt(i);
                                ItemGTIN entityItemGTIN = entity.ItemGTIN.ElementAt(i);
                                if (itemItemGTIN.MedidaID == entityItemGTIN.MedidaID)
                                {
                                    entityItemGTIN.MedidaNome = itemItemGTIN.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemGTIN.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemGTIN.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemGTIN, itemItemGTIN));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)itemItemMedidaCount; itemCount1 < entityItemMedidaCount; itemCount1++)
                            {
                                ItemGTIN entityItemGTIN = entity.ItemGTIN.ElementAt(itemCount1);
                                // As with units, a removed GTIN is logged only when a Medida is
                                // found for its MedidaID.
                                var medida = medidaRepository.ObterPorId(entityItemGTIN.MedidaID);
                                if (medida != null)
                                {
                                    entityItemGTIN.MedidaNome = medida.Nome;
                                    registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemGTIN, "Removido", false, false));
                                }
                            }
                        }
                        else
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemGTIN itemItemGTIN = item.ItemGTIN.ElementAt(i);
                                ItemGTIN entityItemGTIN = entity.ItemGTIN.ElementAt(i);
                                if (itemItemGTIN.MedidaID == entityItemGTIN.MedidaID)
                                {
                                    entityItemGTIN.MedidaNome = itemItemGTIN.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemGTIN.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemGTIN.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemGTIN, itemItemGTIN));
                            }
                        }
                        #endregion

                        #region ItemFornecedor
                        entityItemMedidaCount = entity.ItemFornecedor.Count();
                        itemItemMedidaCount = item.ItemFornecedor.Count();
                        if (entityItemMedidaCount < itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < entityItemMedidaCount; i++)
                            {
                                ItemFornecedor itemItemFornecedor = item.ItemFornecedor.ElementAt(i);
                                ItemFornecedor entityItemFornecedor = entity.ItemFornecedor.ElementAt(i);
                                // Supplier pairs refresh two kinds of display data: the supplier
                                // code and name from PessoaRepository, and the unit name from
                                // MedidaRepository.
                                if (itemItemFornecedor.FornecedorID == entityItemFornecedor.FornecedorID)
                                {
                                    entityItemFornecedor.FornecedorCodigo = itemItemFornecedor.FornecedorCodigo;
                                    entityItemFornecedor.FornecedorNome = itemItemFornecedor.FornecedorNome;
                                }
                                else
                                {
                                    var pessoa = pessoaRepository.ObterPorId(entityItemFornecedor.FornecedorID);
                                    entityItemFornecedor.FornecedorCodigo = pessoa.Codigo;
                                    entityItemFornecedor.FornecedorNome = pessoa.Nome;
                                }
                                // The unit name on a supplier row is refreshed separately from the
                                // supplier itself, since either can change on its own.
                                if (itemItemFornecedor.MedidaID == entityItemFornecedor.MedidaID)
                                {
                                    entityItemFornecedor.MedidaNome = itemItemFornecedor.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemFornecedor.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemFornecedor.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemFornecedor, itemItemFornecedor));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)entityItemMedidaCount; itemCount1 < itemItemMedidaCount; itemCount1++)
                            {
                                ItemFornecedor itemItemFornecedor = item.ItemFornecedor.ElementAt(itemCount1);
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemFornecedor, "Adicionado", true, false));
                            }
                        }
                        else if (entityItemMedidaCount > itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemFornecedor itemItemFornecedor = item.ItemFornecedor.ElementAt(i);
                                ItemFornecedor entityItemFornecedor = entity.ItemFornecedor.ElementAt(i);
                                if (itemItemFornecedor.FornecedorID == entityItemFornecedor.FornecedorID)
                                {
                                    entityItemFornecedor.FornecedorCodigo = itemItemFornecedor.FornecedorCodigo;
                                    entityItemFornecedor.FornecedorNome = itemItemFornecedor.FornecedorNome;
                                }
                                else
                                {
                                    var pessoa = pessoaRepository.ObterPorId(entityItemFornecedor.FornecedorID);
                                    entityItemFornecedor.FornecedorCodigo = pessoa.Codigo;
                                    entityItemFornecedor.FornecedorNome = pessoa.Nome;
                                }
                                if (itemItemFornecedor.MedidaID == entityItemFornecedor.MedidaID)
                                {
                                    entityItemFornecedor.MedidaNome = itemItemFornecedor.MedidaNome;
                                }
                                else
                                {
                                    var medida = medidaRepository.ObterPorId(entityItemFornecedor.MedidaID);
                                    if (medida != null)
                                    {
                                        entityItemFornecedor.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemFornecedor, itemItemFornecedor));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)itemItemMedidaCount; itemCount1 < entityItemMedidaCount; itemCount1++)
                            {
                                ItemFornecedor entityItemFornecedor = entity.ItemFornecedor.ElementAt(itemCount1);
                                // A removed supplier is logged whether or not its unit is found.
                                // Only the unit name depends on that lookup.
                                var pessoa = pessoaRepository.ObterPorId(entityItemFornecedor.FornecedorID);
                                entityItemFornecedor.FornecedorCodigo = pessoa.Codigo;
                                entityItemFornecedor.FornecedorNome = pessoa.Nome;
                                var medida = medidaRepository.ObterPorId(entityItemFornecedor.MedidaID);
                                if (medida != null)
                                {
                                    entityItemFornecedor.MedidaNome = medida.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemFornecedor, "Removido", false, false));
                            }
                        }
                        else
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemFornecedor itemItemFornecedor = item.ItemFornecedor.ElementAt(i);
                                ItemFornecedor entityItemFornecedor = entity.ItemFornecedor.ElementAt(i);
                                if (itemItemFornecedor.FornecedorID == entityItemFornecedor.FornecedorID)
                                {
                                    entityItemFornecedor.FornecedorCodigo = itemItemFornecedor.FornecedorCodigo;
                                    entityItemFornecedor.FornecedorNome = itemItemFornecedor.FornecedorNome;
                                }
                                else
                                {
                                    var pessoa = pessoaRepository.ObterPorId(entityItemFornecedor.FornecedorID);
                                    entityItemFornecedor.FornecedorCodigo = pessoa.Codigo;
                                    entityItemFornecedor.FornecedorNome = pessoa.Nome;
                                }
                                if (itemItemFornecedor.MedidaID == entityItemFornecedor.MedidaID)
                                {
                                    entityItemFornecedor.MedidaNome = itemItemFornecedor.MedidaNome;
                                }
                                else
                                {
                                    // Only this branch checks MedidaID for null before the lookup.
                                    if (entityItemFornecedor.MedidaID != null)
                                    {
                                        var medida = medidaRepository.ObterPorId(entityItemFornecedor.MedidaID.Value);
                                        entityItemFornecedor.MedidaNome = medida.Nome;
                                    }
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemFornecedor, itemItemFornecedor));
                            }
                        }
                        #endregion

                        #region ItemAmbienteImpressao

                        // Print routes refresh four names per pair: establishment, ambiente,
                        // sector and printer. Each name is copied from the input when the IDs
                        // match and looked up otherwise.
                        entityItemMedidaCount = entity.ItemAmbienteImpressao.Count();
                        itemItemMedidaCount = item.ItemAmbienteImpressao.Count();

                        if (entityItemMedidaCount < itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < entityItemMedidaCount; i++)
                            {
                                ItemAmbienteImpressao entityItemAmbienteImpressao = entity.ItemAmbienteImpressao.ElementAt(i);
                                ItemAmbienteImpressao itemItemAmbienteImpressao = item.ItemAmbienteImpressao.ElementAt(i);
                                if (entityItemAmbienteImpressao.EstabelecimentoID == itemItemAmbienteImpressao.EstabelecimentoID)
                                {
                                    entityItemAmbienteImpressao.EstabelecimentoNome = itemItemAmbienteImpressao.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemAmbienteImpressao.EstabelecimentoID);
                                    entityItemAmbienteImpressao.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                if (entityItemAmbienteImpressao.AmbienteID == itemItemAmbienteImpressao.AmbienteID)
                                {
                                    entityItemAmbienteImpressao.AmbienteNome = itemItemAmbienteImpressao.AmbienteNome;
                                }
                                else
                                {
                                    var ambiente = ambienteRepository.ObterPorId(entityItemAmbienteImpressao.AmbienteID);
                                    entityItemAmbienteImpressao.AmbienteNome = ambiente.Nome;
                                }
                                if (entityItemAmbienteImpressao.SetorID == itemItemAmbienteImpressao.SetorID)
                                {
                                    entityItemAmbienteImpressao.SetorNome = itemItemAmbienteImpressao.SetorNome;
                                }
                                else
                                {
                                    var setor = setorRepository.ObterPorId(entityItemAmbienteImpressao.SetorID);
                                    entityItemAmbienteImpressao.SetorNome = setor.Nome;
                                }
                                if (entityItemAmbienteImpressao.ImpressoraID == itemItemAmbienteImpressao.ImpressoraID)
                                {
                                    entityItemAmbienteImpressao.ImpressoraNome = itemItemAmbienteImpressao.ImpressoraNome;
                                }
                                else
                                {
                                    var impressora = impressoraRepository.ObterPorId(entityItemAmbienteImpressao.ImpressoraID);
                                    entityItemAmbienteImpressao.ImpressoraNome = impressora.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemAmbienteImpressao, itemItemAmbienteImpressao));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)entityItemMedidaCount; itemCount1 < itemItemMedidaCount; itemCount1++)
                            {
                                ItemAmbienteImpressao itemItemAmbienteImpressao = item.ItemAmbienteImpressao.ElementAt(itemCount1);
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemAmbienteImpressao, "Adicionado", true, false));
                            }
                        }
                        else if (entityItemMedidaCount > itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemAmbienteImpressao itemItemAmbienteImpressao = item.ItemAmbienteImpressao.ElementAt(i);
                                ItemAmbienteImpressao entityItemAmbienteImpressao = entity.ItemAmbienteImpressao.ElementAt(i);
                                if (entityItemAmbienteImpressao.EstabelecimentoID == itemItemAmbienteImpressao.EstabelecimentoID)
                                {
                                    entityItemAmbienteImpressao.EstabelecimentoNome = itemItemAmbienteImpressao.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemAmbienteImpressao.EstabelecimentoID);
                                    entityItemAmbienteImpressao.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                if (entityItemAmbienteImpressao.AmbienteID == itemItemAmbienteImpressao.AmbienteID)
                                {
                                    entityItemAmbienteImpressao.AmbienteNome = itemItemAmbienteImpressao.AmbienteNome;
                                }
                                else
                                {
                                    var ambiente = ambienteRepository.ObterPorId(entityItemAmbienteImpressao.AmbienteID);
                                    entityItemAmbienteImpressao.AmbienteNome = ambiente.Nome;
                                }
                                if (entityItemAmbienteImpressao.SetorID == itemItemAmbienteImpressao.SetorID)
                                {
                                    entityItemAmbienteImpressao.SetorNome = itemItemAmbienteImpressao.SetorNome;
                                }
                                else
                                {
                                    var setor = setorRepository.ObterPorId(entityItemAmbienteImpressao.SetorID);
                                    entityItemAmbienteImpressao.SetorNome = setor.Nome;
                                }
                                if (entityItemAmbienteImpressao.ImpressoraID == itemItemAmbienteImpressao.ImpressoraID)
                                {
                                    entityItemAmbienteImpressao.ImpressoraNome = itemItemAmbienteImpressao.ImpressoraNome;
                                }
                                else
                                {
                                    var impressora = impressoraRepository.ObterPorId(entityItemAmbienteImpressao.ImpressoraID);
                                    entityItemAmbienteImpressao.ImpressoraNome = impressora.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemAmbienteImpressao, itemItemAmbienteImpressao));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)itemItemMedidaCount; itemCount1 < entityItemMedidaCount; itemCount1++)
                            {
                                ItemAmbienteImpressao entityItemAmbienteImpressao = entity.ItemAmbienteImpressao.ElementAt(itemCount1);
                                // A removed print route has all four names looked up before it is
                                // logged as removed.
                                var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemAmbienteImpressao.EstabelecimentoID);
                                entityItemAmbienteImpressao.EstabelecimentoNome = estabelecimento.Nome;
                                var ambiente = ambienteRepository.ObterPorId(entityItemAmbienteImpressao.AmbienteID);
                                entityItemAmbienteImpressao.AmbienteNome = ambiente.Nome;
                                var setor = setorRepository.ObterPorId(entityItemAmbienteImpressao.SetorID);
                                entityItemAmbienteImpressao.SetorNome = setor.Nome;
                                var impressora = impressoraRepository.ObterPorId(entityItemAmbienteImpressao.ImpressoraID);
                                entityItemAmbienteImpressao.ImpressoraNome = impressora.Nome;
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemAmbienteImpressao, "Removido", false, false));
                            }
                        }
                        else
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemAmbienteImpressao itemItemAmbienteImpressao = item.ItemAmbienteImpressao.ElementAt(i);
                                ItemAmbienteImpressao entityItemAmbienteImpressao = entity.ItemAmbienteImpressao.ElementAt(i);
                                if (entityItemAmbienteImpressao.EstabelecimentoID == itemItemAmbienteImpressao.EstabelecimentoID)
                                {
                                    entityItemAmbienteImpressao.EstabelecimentoNome = itemItemAmbienteImpressao.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemAmbienteImpressao.EstabelecimentoID);
                                    entityItemAmbienteImpressao.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                if (entityItemAmbienteImpressao.AmbienteID == itemItemAmbienteImpressao.AmbienteID)
                                {
                                    entityItemAmbienteImpressao.AmbienteNome = itemItemAmbienteImpressao.AmbienteNome;
                                }
                                else
                                {
                                    var ambiente = ambienteRepository.ObterPorId(entityItemAmbienteImpressao.AmbienteID);
                                    entityItemAmbienteImpressao.AmbienteNome = ambiente.Nome;
                                }
                                if (entityItemAmbienteImpressao.SetorID == itemItemAmbienteImpressao.SetorID)
                                {
                                    entityItemAmbienteImpressao.SetorNome = itemItemAmbienteImpressao.SetorNome;
                                }
                                else
                                {
                                    var setor = setorRepository.ObterPorId(entityItemAmbienteImpressao.SetorID);
                                    entityItemAmbienteImpressao.SetorNome = setor.Nome;
                                }
                                if (entityItemAmbienteImpressao.ImpressoraID == itemItemAmbienteImpressao.ImpressoraID)
                                {
                                    entityItemAmbienteImpressao.ImpressoraNome = itemItemAmbienteImpressao.ImpressoraNome;
                                }
                                else
                                {
                                    var impressora = impressoraRepository.ObterPorId(entityItemAmbienteImpressao.ImpressoraID);
                                    entityItemAmbienteImpressao.ImpressoraNome = impressora.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entity.ItemAmbienteImpressao.ElementAt(i), itemItemAmbienteImpressao));
                            }
                        }
                        #endregion

                        #region ItemEstabelecimento
                        // Establishment links are paired the same way, refreshing only the
                        // establishment name.
                        entityItemMedidaCount = entity.ItemEstabelecimento.Count();
                        itemItemMedidaCount = item.ItemEstabelecimento.Count();
                        if (entityItemMedidaCount < itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < entityItemMedidaCount; i++)
                            {
                                ItemEstabelecimento itemItemEstabelecimento = item.ItemEstabelecimento.ElementAt(i);
                                ItemEstabelecimento entityItemEstabelecimento = entity.ItemEstabelecimento.ElementAt(i);
                                if (entityItemEstabelecimento.EstabelecimentoID == itemItemEstabelecimento.EstabelecimentoID)
                                {
                                    entityItemEstabelecimento.EstabelecimentoNome = itemItemEstabelecimento.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemEstabelecimento.EstabelecimentoID);
                                    entityItemEstabelecimento.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemEstabelecimento, itemItemEstabelecimento));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)entityItemMedidaCount; itemCount1 < itemItemMedidaCount; itemCount1++)
                            {
                                ItemEstabelecimento itemItemEstabelecimento = item.ItemEstabelecimento.ElementAt(itemCount1);
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(itemItemEstabelecimento, "Adicionado", true, false));
                            }
                        }
                        else if (entityItemMedidaCount > itemItemMedidaCount)
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemEstabelecimento itemItemEstabelecimento = item.ItemEstabelecimento.ElementAt(i);
                                ItemEstabelecimento entityItemEstabelecimento = entity.ItemEstabelecimento.ElementAt(i);
                                if (entityItemEstabelecimento.EstabelecimentoID == itemItemEstabelecimento.EstabelecimentoID)
                                {
                                    entityItemEstabelecimento.EstabelecimentoNome = itemItemEstabelecimento.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemEstabelecimento.EstabelecimentoID);
                                    entityItemEstabelecimento.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemEstabelecimento, itemItemEstabelecimento));
                            }
                            ushort itemCount1;
                            for (itemCount1 = (ushort)itemItemMedidaCount; itemCount1 < entityItemMedidaCount; itemCount1++)
                            {
                                ItemEstabelecimento entityItemEstabelecimento = entity.ItemEstabelecimento.ElementAt(itemCount1);
                                var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemEstabelecimento.EstabelecimentoID);
                                entityItemEstabelecimento.EstabelecimentoNome = estabelecimento.Nome;
                                // A removed establishment link is labelled "Removido" after its
                                // name is looked up.
                                registroLog.Append(auditoriaRepository.ValidarPropriedadesCriarCampoJson(entityItemEstabelecimento, "Removido", false, false));
                            }
                        }
                        else
                        {
                            ushort i;
                            for (i = 0; i < itemItemMedidaCount; i++)
                            {
                                ItemEstabelecimento itemItemEstabelecimento = item.ItemEstabelecimento.ElementAt(i);
                                ItemEstabelecimento entityItemEstabelecimento = entity.ItemEstabelecimento.ElementAt(i);
                                if (entityItemEstabelecimento.EstabelecimentoID == itemItemEstabelecimento.EstabelecimentoID)
                                {
                                    entityItemEstabelecimento.EstabelecimentoNome = itemItemEstabelecimento.EstabelecimentoNome;
                                }
                                else
                                {
                                    var estabelecimento = estabelecimentoRepository.ObterPorId(entityItemEstabelecimento.EstabelecimentoID);
                                    entityItemEstabelecimento.EstabelecimentoNome = estabelecimento.Nome;
                                }
                                registroLog.Append(auditoriaRepository.ComparaPropriedadesCriarCampoJson(entityItemEstabelecimento, itemItemEstabelecimento));
                            }
                        }
                        #endregion

                        // Scalar fields are copied only after the audit diff has been built.
                        entity.ProdutoTipo = item.ProdutoTipo;
                        entity.Ativo = item.Ativo;
                        entity.Codigo = item.Codigo;
                        entity.Nome = item.Nome;
                        // Custo is copied here for every Tipo. The asset and production branches
                        // below set the cost fields again.
                        entity.Custo = item.Custo;
                        entity.Descricao = item.Descricao;
                        // Imagem already holds the default file name if it arrived empty.
                        entity.Imagem = item.Imagem;
                        entity.QuantidadeFracionada = item.QuantidadeFracionada;
                        entity.Apara = item.Apara;

                        // These nullable fields keep their stored value when the incoming value is
                        // null. The ID/name blocks further down overwrite some of them again.
                        if (item.Genero != null)
                        {
                            entity.Genero = item.Genero.Value;
                        }
                        if (item.GeneroFiscalID != null)
                        {
                            entity.GeneroFiscalID = item.GeneroFiscalID.Value;
                        }
                        if (item.NCMID != null)
                        {
                            entity.NCMID = item.NCMID.Value;
                        }
                        if (item.GrupoTributacaoID != null)
                        {
                            entity.GrupoTributacaoID = item.GrupoTributacaoID.Value;
                        }
                        entity.ValorPautaFiscal = item.ValorPautaFiscal;
                        // TributacaoInteligente is copied as sent, including null. The tax-group
                        // and tax-line logic below reads it from item, not from the entity.
                        entity.TributacaoInteligente = item.TributacaoInteligente;
                        // Both sides of the condition yield item.Minimo, so the result is always
                        // item.Minimo.
                        entity.Minimo = item.Minimo != entity.Minimo ? item.Minimo : entity.Minimo;
                        entity.Maximo = item.Maximo;
                        entity.PesoBruto = item.PesoBruto;
                        entity.PesoLiquido = item.PesoLiquido;
                        entity.Altura = item.Altura;
                        entity.Largura = item.Largura;
                        entity.Comprimento = item.Comprimento;
                        entity.Cubagem = item.Cubagem;

                        #region Impostos
                        entity.NacionalFederal = item.NacionalFederal;
                        entity.ImportadosFederal = item.ImportadosFederal;
                        entity.Estadual = item.Estadual;
                        entity.Municipal = item.Municipal;
                        #endregion

                        // For each reference, an ID of null or 0 clears both the ID and its cached
                        // name, so they stay consistent with each other.
                        if (item.SecaoID != null && item.SecaoID != 0)
                        {
                            // The name is stored as sent by the caller and is not looked up, so it
                            // is only as current as the incoming item.
                            entity.SecaoID = item.SecaoID.Value;
                            entity.SecaoNome = item.SecaoNome;
                        }
                        else
                        {
                            entity.SecaoID = null;
                            // A cleared reference stores an empty string as its name, not null.
                            // The same holds for the other reference pairs below.
                            entity.SecaoNome = "";
                        }

                        if (item.CategoriaID != null && item.CategoriaID != 0)
                        {
                            entity.CategoriaID = item.CategoriaID.Value;
                            entity.CategoriaNome = item.CategoriaNome;

                        }
                        else
                        {
                            entity.CategoriaID = null;
                            entity.CategoriaNome = "";
                        }

                        if (item.SubCategoriaID != null && item.SubCategoriaID != 0)
                        {
                            entity.SubCategoriaID = item.SubCategoriaID.Value;
                            entity.SubCategoriaNome = item.SubCategoriaNome;
                        }
                        else
                        {
                            entity.SubCategoriaID = null;
                            entity.SubCategoriaNome = "";
                        }

                        if (item.MarcaID != null && item.MarcaID != 0)
                        {
                            entity.MarcaID = item.MarcaID.Value;
                            entity.MarcaNome = item.MarcaNome;
                        }
                        else
                        {
                            entity.MarcaID = null;
                            entity.MarcaNome = "";
                        }

                        if (item.CorID != null && item.CorID != 0)
                        {
                            entity.CorID = item.CorID.Value;
                            entity.CorNome = item.CorNome;
                        }
                        else
                        {
                            entity.CorID = null;
                            entity.CorNome = "";
                        }

                        if (item.TamanhoID != null && item.TamanhoID != 0)
                        {
                            entity.TamanhoID = item.TamanhoID.Value;
                            entity.TamanhoNome = item.TamanhoNome;
                        }
                        else
                        {
                            entity.TamanhoID = null;
                            entity.TamanhoNome = "";
                        }

                        if (item.FabricanteID != null && item.FabricanteID != 0)
                        {
                            entity.FabricanteID = item.FabricanteID.Value;
                            entity.FabricanteNome = item.FabricanteNome;
                        }
                        else
                        {
                            entity.FabricanteID = null;
                            entity.FabricanteNome = "";
                        }

                        if (item.NCMID != null && item.NCMID != 0)
                        {
                            entity.NCMID = item.NCMID.Value;
                            entity.NCMNome = item.NCMNome;
                        }
                        else
                        {
                            entity.NCMID = null;
                            entity.NCMNome = "";
                        }
                        if (item.CestID != null && item.CestID != 0)
                        {
                            entity.CestID = item.CestID.Value;
                            entity.CestNome = item.CestNome;
                        }
                        else
                        {
                            entity.CestID = null;
                            entity.CestNome = "";
                        }
                        // The tax group is kept only under automatic taxation. Otherwise it is
                        // cleared, even when one was sent.
                        if (item.TributacaoInteligente != null && item.TributacaoInteligente.Value)
                        {
                            if (item.GrupoTributacaoID != null && item.GrupoTributacaoID != 0)
                            {
                                entity.GrupoTributacaoID = item.GrupoTributacaoID.Value;
                                entity.GrupoTributacaoNome = item.GrupoTributacaoNome;
                            }
                            else
                            {
                                entity.GrupoTributacaoID = null;
                                entity.GrupoTributacaoNome = "";
                            }
                        }
                        else
                        {
                            entity.GrupoTributacaoID = null;
                            entity.GrupoTributacaoNome = "";
                        }
                        if (item.GeneroFiscalID != null && item.GeneroFiscalID != 0)
                        {
                            entity.GeneroFiscalID = item.GeneroFiscalID.Value;
                            entity.GeneroFiscalNome = item.GeneroFiscalNome;
                        }
                        else
                        {
                            entity.GeneroFiscalID = null;
                            entity.GeneroFiscalNome = "";
                        }
                        if (item.GradeID != null && item.GradeID != 0)
                        {
                            // GradeID has no cached name to clear alongside it.
                            entity.GradeID = item.GradeID.Value;
                        }
                        else
                        {
                            entity.GradeID = null;
                        }

                        if (item.TipoProducao != null)
                        {
                            entity.TipoProducao = item.TipoProducao.Value;
                        }
                        else
                        {
                            entity.TipoProducao = null;
                        }

                        entity.ModoPreparo = item.ModoPreparo;
                        entity.Observacao = item.Observacao;
                        entity.ProduzidoHora = item.ProduzidoHora;
                        entity.Balanca = item.Balanca;
                        entity.EditarPreco = item.EditarPreco;
                        entity.Comissionado = item.Comissionado;

                        entity.Validade = item.Validade;
                        entity.ValidadeTipo = item.ValidadeTipo;
                        entity.TempoPreparo = item.TempoPreparo;
                        entity.APartirDe = item.APartirDe;
                        entity.ImprimirProdutoMontagemSeparado = item.ImprimirProdutoMontagemSeparado;
                        entity.ImprimirProdutoMontagemSeparadoDiferenca = item.ImprimirProdutoMontagemSeparadoDiferenca;
                        // Lote is read from item again further down, to decide whether stored lots
                        // are kept.
                        entity.Lote = item.Lote;
                        entity.IdentificadorLote = item.IdentificadorLote;
                        entity.InformacaoAlergico = item.InformacaoAlergico;
                        entity.InformacaoIngrediente = item.InformacaoIngrediente;
                        entity.InformacaoNutricional = item.InformacaoNutricional;
                        entity.Serie = item.Serie;


                        #region Bem

                        // Asset fields are copied for every Tipo, so a product edit also stores
                        // whatever location and asset references the caller sent.
                        entity.Localizacao = item.Localizacao;
                        entity.BemTipo = item.BemTipo;
                        entity.Modelo = item.Modelo;
                        entity.BemEstabelecimentoID = item.BemEstabelecimentoID;
                        entity.BemPessoaID = item.BemPessoaID;
                        entity.BemAmbienteID = item.BemAmbienteID;

                        #endregion


                        // Rendimento is copied for every type, though only a composition product
                        // had it checked for zero.
                        entity.Rendimento = item.Rendimento;
                        // A null AtualizarCustoProdutoProducao is stored as false.
                        entity.AtualizarCustoProdutoProducao = item.AtualizarCustoProdutoProducao ?? false;

                        entity.TipoInventario = item.TipoInventario;

                        entity.EstoqueTipo = item.EstoqueTipo;

                        // An asset is always stored as active, and its three cost fields are all
                        // set from Custo.
                        if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Imobilizado)
                        {
                            entity.Codigo = item.Codigo;
                            // Status, Aquisicao and Garantia are copied only for assets. Codigo
                            // and Custo were already copied above and are set again with the same
                            // values.
                            entity.Status = item.Status;
                            entity.Ativo = true;
                            entity.Aquisicao = item.Aquisicao;
                            entity.Garantia = item.Garantia;

                            entity.Custo = item.Custo;
                            entity.CustoCompra = item.Custo;
                            entity.CustoTotal = item.Custo;
                        }
                        else if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Servico)
                        {
                            //Quando escolhe que não é Disponiv para venda vai limpar os setores de saída
                            //mesmo que estive preenchido
                            if (!item.DisponivelParaVenda && !entity.DisponivelParaVenda)
                            {
                                // When the item stays not-for-sale, incoming exit sectors are
                                // dropped, except for raw material (ProdutoMP). The reconciliation
                                // below then removes the stored ones.
                                if (item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Insumo)
                                {
                                    item.ItemSetorSaida = new Collection<ItemSetorSaida>();
                                }
                            }
                            else
                            {
                                // The minimum-price check runs on edit when the item is sellable
                                // now or was sellable before. Turning sales off on a sellable item
                                // therefore still validates the prices sent.
                                foreach (var itemPreco in item.ItemPreco)
                                {
                                    if (itemPreco.PrecoMinimo > itemPreco.Preco)
                                    {
                                        throw new Exception(string.Format("Preço minimo: {0} não pode ser maior que o preço: {1}", itemPreco.PrecoMinimo.ToString("N"), itemPreco.Preco.ToString("N")));
                                    }
                                }
                            }
                        }

                        // This assignment must follow the check above, which reads the stored flag
                        // to decide whether the item was sellable before.
                        entity.DisponivelParaVenda = item.DisponivelParaVenda;


                        #region ItemFornecedor

                        // Each child list is reconciled in the same way. Stored rows whose ID is
                        // absent from the input are removed first, going backwards so the indexes
                        // stay valid. Then rows with ID 0 are added and the others are updated in
                        // place. An incoming ID not found among the stored rows is ignored.
                        for (int i = entity.ItemFornecedor.Count - 1; i >= 0; i--)
                        {
                            // All returns true for an empty input list, so sending no suppliers
                            // removes every stored one. Removal goes through the context set,
                            // which marks the row for deletion when SaveChanges runs.
                            if (item.ItemFornecedor.All(x => x.ID != entity.ItemFornecedor.ElementAt(i).ID))
                            {
                                context.ItemFornecedor.Remove(entity.ItemFornecedor.ElementAt(i));
                            }
                        }

                        // For example, stored suppliers 4 and 7 with incoming rows 7 and 0 delete
                        // row 4, update row 7 in place and add one new row.
                        foreach (var itemFornecedor in item.ItemFornecedor)
                        {
                            var itemFornecedorTemp = itemFornecedor.ID == 0 ? new ItemFornecedor() : entity.ItemFornecedor.FirstOrDefault(x => x.ID == itemFornecedor.ID);

                            if (itemFornecedorTemp != null)
                            {
                                // item.ID is the ID the entity was fetched with, so new and
                                // updated rows both point to the stored item.
                                itemFornecedorTemp.ItemID = item.ID;
                                itemFornecedorTemp.FornecedorID = itemFornecedor.FornecedorID;
                                itemFornecedorTemp.Referencia = itemFornecedor.Referencia;
                                itemFornecedorTemp.MedidaID = itemFornecedor.MedidaID;

                                #region Preco diferencial

                                // Differential prices are reconciled only for an existing supplier
                                // row. A new row has none stored yet.
                                if (itemFornecedorTemp.ID > 0)
                                {
                                    for (int i = itemFornecedorTemp.ItemFornecedorPrecoDiferencial.Count - 1; i >= 0; i--)
                                    {
                                        if (itemFornecedor.ItemFornecedorPrecoDiferencial.All(x => x.ID != itemFornecedorTemp.ItemFornecedorPrecoDiferencial.ElementAt(i).ID))
                                        {
                                            context.ItemFornecedorPrecoDiferencial.Remove(itemFornecedorTemp.ItemFornecedorPrecoDiferencial.ElementAt(i));
                                        }
                                    }
                                }

                                foreach (var fornecedorPrecoDiferencial in itemFornecedor.ItemFornecedorPrecoDiferencial)
                                {
                                    // Each new differential price is added to the supplier row's
                                    // own collection, which ties it to that row. ItemFornecedorID
                                    // is copied from the supplier row's ID, which is still 0 when
                                    // that row is new.
                                    var temp = fornecedorPrecoDiferencial.ID == 0 ? new ItemFornecedorPrecoDiferencial() : itemFornecedorTemp.ItemFornecedorPrecoDiferencial.FirstOrDefault(x => x.ID == fornecedorPrecoDiferencial.ID);
                                    if (temp != null)
                                    {
                                        temp.ItemFornecedorID = itemFornecedorTemp.ID;
                                        temp.Valor = fornecedorPrecoDiferencial.Valor;
                                        temp.Inicio = fornecedorPrecoDiferencial.Inicio;
                                        temp.Fim = fornecedorPrecoDiferencial.Fim;
                                        if (fornecedorPrecoDiferencial.ID == 0)
                                        {
                                            itemFornecedorTemp.ItemFornecedorPrecoDiferencial.Add(temp);
                                        }
                                    }
                                }

                                #endregion

                                if (itemFornecedor.ID == 0)
                                {
                                    // A new supplier row is attached to the entity only after its
                                    // differential prices have been filled in.
                                    entity.ItemFornecedor.Add(itemFornecedorTemp);
                                }
                            }
                        }
                        #endregion

                        #region ItemGTIN

                        for (int i = entity.ItemGTIN.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemGTIN.All(x => x.ID != entity.ItemGTIN.ElementAt(i).ID))
                            {
                                context.ItemGTIN.Remove(entity.ItemGTIN.ElementAt(i));
                            }
                        }

                        foreach (var itemGTIN in item.ItemGTIN)
                        {
                            // GTINs use the same reconciliation. Their grid coordinates were
                            // already normalized to both-or-neither during validation.
                            var temp = itemGTIN.ID == 0 ? new ItemGTIN() : entity.ItemGTIN.FirstOrDefault(x => x.ID == itemGTIN.ID);

                            if (temp != null)
                            {
                                // The code, grid coordinates, unit and factor are stored as sent.
                                // A GTIN with no unit keeps its factor even when that factor is 0.
                                temp.ItemID = item.ID;
                                temp.Codigo = itemGTIN.Codigo;
                                temp.Tipo = itemGTIN.Tipo;
                                temp.Principal = itemGTIN.Principal;
                                temp.GradeItemColunaID = itemGTIN.GradeItemColunaID;
                                temp.GradeItemLinhaID = itemGTIN.GradeItemLinhaID;
                                temp.MedidaID = itemGTIN.MedidaID;
                                temp.Fator = itemGTIN.Fator;
                                if (itemGTIN.ID == 0)
                                {
                                    entity.ItemGTIN.Add(temp);
                                }
                            }


                        }
                        #endregion

                        #region ItemSetorSaida
                        for (int i = entity.ItemSetorSaida.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemSetorSaida.All(x => x.ID != entity.ItemSetorSaida.ElementAt(i).ID))
                            {
                                // Rows removed here include those dropped by the not-for-sale rule
                                // above, since item.ItemSetorSaida may have been replaced with an
                                // empty collection.
                                context.ItemSetorSaida.Remove(entity.ItemSetorSaida.ElementAt(i));
                            }
                        }

                        foreach (var itemSetorsaida in item.ItemSetorSaida)
                        {
                            var temp = itemSetorsaida.ID == 0 ? new ItemSetorSaida() : entity.ItemSetorSaida.FirstOrDefault(x => x.ID == itemSetorsaida.ID);

                            if (temp != null)
                            {
                                temp.ItemID = item.ID;
                                temp.EstabelecimentoID = itemSetorsaida.EstabelecimentoID;
                                temp.SetorID = itemSetorsaida.SetorID;
                                // This check runs after removals and earlier updates, but the
                                // transaction rolls everything back if it throws.
                                if (itemSetorsaida.SetorID == 0)
                                {
                                    throw new Exception("Selecione o Setor de Venda do estabelecimento");
                                }
                                if (itemSetorsaida.ID == 0)
                                {
                                    entity.ItemSetorSaida.Add(temp);
                                }
                            }
                        }

                        #endregion

                        #region ItemMedida
                        for (int i = entity.ItemMedida.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemMedida.All(x => x.ID != entity.ItemMedida.ElementAt(i).ID))
                            {
                                context.ItemMedida.Remove(entity.ItemMedida.ElementAt(i));
                            }
                        }

                        foreach (var itemMedida in item.ItemMedida)
                        {
                            // Units follow the same pattern. On the product branch, validation has
                            // already required exactly one principal unit.
                            var temp = itemMedida.ID == 0 ? new ItemMedida() : entity.ItemMedida.FirstOrDefault(x => x.ID == itemMedida.ID);

                            if (temp != null)
                            {
                                temp.ItemID = item.ID;
                                temp.MedidaID = itemMedida.MedidaID;
                                temp.Principal = itemMedida.Principal;

                                // The principal unit's factor is stored as 0, the same as on
                                // insert.
                                if (itemMedida.Principal)
                                {
                                    temp.Fator = 0;
                                }
                                else
                                {
                                    temp.Fator = itemMedida.Fator;
                                }

                                if (itemMedida.ID == 0)
                                {
                                    entity.ItemMedida.Add(temp);
                                }
                            }
                        }

                        #endregion

                        #region ItemPreco
                        for (int i = entity.ItemPreco.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemPreco.All(x => x.ID != entity.ItemPreco.ElementAt(i).ID))
                            {
                                // Sending no prices removes every stored price, and no history row
                                // records that removal.
                                context.ItemPreco.Remove(entity.ItemPreco.ElementAt(i));
                            }
                        }

                        foreach (var itemPreco in item.ItemPreco)
                        {
                            var temp = itemPreco.ID == 0 ? new ItemPreco() : entity.ItemPreco.FirstOrDefault(x => x.ID == itemPreco.ID);

                            if (temp != null)
                            {
                                // For a new price row, temp is a fresh ItemPreco, so the history
                                // check below compares the incoming values with whatever a new
                                // ItemPreco starts with. A new price that differs from those
                                // starting values also writes a history row.
                                temp.ItemID = item.ID;
                                temp.PrecoID = itemPreco.PrecoID;

                                temp.Lucro = itemPreco.Lucro;
                                temp.LucroReal = itemPreco.LucroReal;

                                // A history row is written only when the price or minimum price
                                // changes. It captures the old values before they are overwritten
                                // below, so it must come before those assignments.
                                if (temp.Preco != itemPreco.Preco || temp.PrecoMinimo != itemPreco.PrecoMinimo)
                                {
                                    //Registra Log quando o preço for editado
                                    entity.ItemPrecoHistorico.Add(new ItemPrecoHistorico()
                                    {
                                        GUID = Guid.NewGuid(),
                                        Inclusao = DateTime.Now,
                                        Edicao = DateTime.Now,
                                        ItemID = item.ID,
                                        PessoaID = usuario.PessoaID.Value,
                                        PrecoID = temp.PrecoID,

                                        Lucro = itemPreco.Lucro,
                                        LucroAnterior = temp.Lucro,
                                        LucroReal = itemPreco.LucroReal,
                                        LucroRealAnterior = temp.LucroReal,

                                        Preco = itemPreco.Preco,
                                        PrecoAnterior = temp.Preco,
                                        PrecoMinimo = itemPreco.PrecoMinimo,
                                        PrecoMinimoAnterior = temp.PrecoMinimo,
                                    });
                                }

                                temp.Preco = itemPreco.Preco;
                                temp.PrecoMinimo = itemPreco.PrecoMinimo;

                                if (itemPreco.ID == 0)
                                {
                                    entity.ItemPreco.Add(temp);
                                }
                            }
                        }

                        #endregion

                        #region ItemTributos

                        // With automatic taxation, every stored tax line and its CFOPs are
                        // deleted. CFOPs go first because they belong to their tax line.
                        if (item.TributacaoInteligente != null && item.TributacaoInteligente.Value)
                        {
                            for (int i = entity.ItemTributo.Count - 1; i >= 0; i--)
                            {
                                for (int j = entity.ItemTributo.ElementAt(i).ItemTributoCFOP.Count - 1; j >= 0; j--)
                                {
                                    context.ItemTributoCFOP.Remove(entity.ItemTributo.ElementAt(i).ItemTributoCFOP.ElementAt(j));
                                }
                                context.ItemTributo.Remove(entity.ItemTributo.ElementAt(i));
                            }
                        }
                        else
                        {

                            for (int i = entity.ItemTributo.Count - 1; i >= 0; i--)
                            {
                                if (item.ItemTributo.All(x => x.ID != entity.ItemTributo.ElementAt(i).ID))
                                {
                                    context.ItemTributo.Remove(entity.ItemTributo.ElementAt(i));
                                }
                            }

                            foreach (var itemTributo in item.ItemTributo)
                            {
                                var temp = itemTributo.ID == 0 ? new ItemTributo() : entity.ItemTributo.FirstOrDefault(x => x.ID == itemTributo.ID);

                                if (temp != null)
                                {
                                    temp.ItemID = item.ID;
                                    // A missing CST is caught only here, not in the validation
                                    // block. It is checked for every tax type, but only when
                                    // automatic taxation is off.
                                    if (itemTributo.SituacaoTributariaID == 0)
                                    {
                                        throw new Exception("Campo CST Obrigatório");
                                    }
                                    temp.SituacaoTributariaID = itemTributo.SituacaoTributariaID;
                                    temp.TributoTipo = itemTributo.TributoTipo;
                                    temp.Aliquota = itemTributo.Aliquota;
                                    temp.Tipo = itemTributo.Tipo;
                                    temp.ReducaoBase = itemTributo.ReducaoBase;

                                    temp.STAliquota = itemTributo.STAliquota;
                                    temp.STMVA = itemTributo.STMVA;
                                    temp.STModalidade = itemTributo.STModalidade;
                                    temp.STReducaoBase = itemTributo.STReducaoBase;

                                    // Only ICMS lines store Modalidade, STSomarIPIBase and CFOP
                                    // rows. Other lines keep whatever Modalidade they already had.
                                    if (itemTributo.TributoTipo == (byte)TributoTipo.ICMS)
                                    {
                                        if (itemTributo.Origem != null)
                                        {
                                            // A null Origem leaves the stored origin unchanged
                                            // rather than clearing it.
                                            temp.Origem = itemTributo.Origem.Value;
                                        }
                                        temp.Modalidade = itemTributo.Modalidade;
                                        temp.STSomarIPIBase = itemTributo.STSomarIPIBase;

                                        // CFOP rows are reconciled only for ICMS lines. Other tax
                                        // types keep no origin.
                                        for (int i = temp.ItemTributoCFOP.Count - 1; i >= 0; i--)
                                        {
                                            if (itemTributo.ItemTributoCFOP.All(x => x.ID != temp.ItemTributoCFOP.ElementAt(i).ID))
                                            {
                                                context.ItemTributoCFOP.Remove(temp.ItemTributoCFOP.ElementAt(i));
                                            }
                                        }

                                        foreach (var itemCFOP in itemTributo.ItemTributoCFOP)
                                        {
                                            var tempItemCFOP = itemCFOP.ID == 0 ? new ItemTributoCFOP() : temp.ItemTributoCFOP.FirstOrDefault(x => x.ID == itemCFOP.ID);

                                            if (tempItemCFOP != null)
                                            {
                                                // A new CFOP row takes temp.ID, which is 0 when the
                                                // tax line itself is new. Adding the row to temp's
                                                // collection ties it to that line.
                                                tempItemCFOP.ItemTributoID = temp.ID;
                                                // CFOPID 0 is rejected here. The validation block
                                                // only checked the principal flags.
                                                if (itemCFOP.CFOPID == 0)
                                                {
                                                    throw new Exception("Campo CFOP Obrigatório");
                                                }
                                                tempItemCFOP.CFOPID = itemCFOP.CFOPID;
                                                tempItemCFOP.Principal = itemCFOP.Principal;

                                                if (itemCFOP.ID == 0)
                                                {
                                                    temp.ItemTributoCFOP.Add(tempItemCFOP);
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        temp.Origem = null;

                                        // A non-ICMS line keeps no CFOP rows, even if the caller
                                        // sent some.
                                        for (int i = temp.ItemTributoCFOP.Count - 1; i >= 0; i--)
                                        {
                                            context.ItemTributoCFOP.Remove(temp.ItemTributoCFOP.ElementAt(i));
                                        }

                                    }

                                    if (itemTributo.ID == 0)
                                    {
                                        entity.ItemTributo.Add(temp);
                                    }
                                }
                            }
                        }

                        #endregion

                        #region ItemTara

                        //Se não é balança não pode ter tara
                        if (!entity.Balanca)
                        {
                            // entity.Balanca was set from item.Balanca above, so this follows the
                            // incoming scale flag. Turning the flag off deletes every stored tare,
                            // even when tares were sent. With the flag on, tares are reconciled by
                            // ID like the other lists.
                            for (int i = entity.ItemTara.Count - 1; i >= 0; i--)
                            {
                                context.ItemTara.Remove(entity.ItemTara.ElementAt(i));
                            }
                        }
                        else
                        {
                            for (int i = entity.ItemTara.Count - 1; i >= 0; i--)
                            {
                                if (item.ItemTara.All(x => x.ID != entity.ItemTara.ElementAt(i).ID))
                                {
                                    context.ItemTara.Remove(entity.ItemTara.ElementAt(i));
                                }
                            }

                            foreach (var itemTara in item.ItemTara)
                            {
                                var temp = itemTara.ID == 0 ? new ItemTara() : entity.ItemTara.FirstOrDefault(x => x.ID == itemTara.ID);

                                if (temp != null)
                                {
                                    temp.ItemID = item.ID;
                                    temp.TaraID = itemTara.TaraID;

                                    if (itemTara.ID == 0)
                                    {
                                        entity.ItemTara.Add(temp);
                                    }
                                }
                            }
                        }
                        #endregion

                        #region ItemAmbienteImpressao

                        // Print routes were validated against the company and establishment
                        // earlier, but only on the product branch. Other Tipos reach this
                        // reconciliation with their routes unchecked.
                        for (int i = entity.ItemAmbienteImpressao.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemAmbienteImpressao.All(x => x.ID != entity.ItemAmbienteImpressao.ElementAt(i).ID))
                            {
                                context.ItemAmbienteImpressao.Remove(entity.ItemAmbienteImpressao.ElementAt(i));
                            }
                        }
                        foreach (var itemAmbienteImpressora in item.ItemAmbienteImpressao)
                        {
                            var temp = itemAmbienteImpressora.ID == 0 ? new ItemAmbienteImpressao() : entity.ItemAmbienteImpressao.FirstOrDefault(x => x.ID == itemAmbienteImpressora.ID);

                            if (temp != null)
                            {
                                temp.ItemID = item.ID;
                                temp.EstabelecimentoID = itemAmbienteImpressora.EstabelecimentoID;
                                temp.SetorID = itemAmbienteImpressora.SetorID;
                                temp.AmbienteID = itemAmbienteImpressora.AmbienteID;
                                temp.ImpressoraID = itemAmbienteImpressora.ImpressoraID;
                                temp.QtdeVias = itemAmbienteImpressora.QtdeVias;
                                temp.Modalidade = itemAmbienteImpressora.Modalidade;
                                if (itemAmbienteImpressora.ID == 0)
                                {
                                    entity.ItemAmbienteImpressao.Add(temp);
                                }
                            }

                        }
                        #endregion




                        #region Apenas no Produto
                        // Only the Tipo that was authorized against the product route enters this
                        // block. Services and assets keep their stored composition, grid rows,
                        // lots and complements untouched.
                        if (item.Tipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Servico)
                        {
                            // A product outside the recipe-like types loses all composition rows.
                            // A non-grid product loses its grid rows. A product that neither has
                            // type lote nor uses lots loses its lots.
                            if (item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Producao && item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Kit && item.ProdutoTipo != (byte)ProdutoTipo.Montagem && item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao && item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Extra)
                            {
                                for (int i = entity.ItemComposicao.Count - 1; i >= 0; i--)
                                {
                                    context.ItemComposicao.Remove(entity.ItemComposicao.ElementAt(i));
                                }
                            }

                            if (item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                            {
                                //Remove grade que possa ter sido colocada anteriormente
                                for (int i = entity.ItemGrade.Count - 1; i >= 0; i--)
                                {
                                    context.ItemGrade.Remove(entity.ItemGrade.ElementAt(i));
                                }
                            }

                            if (item.ProdutoTipo != (byte)Enumerador.Movimentacao.ProdutoTipo.Lote && item.Lote == false)
                            {
                                for (int i = entity.ItemLote.Count - 1; i >= 0; i--)
                                {
                                    context.ItemLote.Remove(entity.ItemLote.ElementAt(i));
                                }
                            }

                            // These are the same five types whose composition is kept by the check
                            // at the top of this block.
                            if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Kit || item.ProdutoTipo == (byte)ProdutoTipo.Montagem || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Extra || item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Composicao)
                            {
                                // CustoTotal is first taken from the caller. AtualizaCustos below
                                // receives this value, and for a production product it is replaced
                                // by the summed cost at the end of this block.
                                entity.CustoTotal = item.CustoTotal;

                                #region ItemComposicao
                                // Costs are recalculated only when a component was removed or a
                                // quantity changed. A failed recalculation aborts the whole save.
                                bool atualizarCusto = false;
                                // A removed component sets atualizarCusto, as does a changed
                                // quantity below. A changed unit cost on its own does not.
                                for (int i = entity.ItemComposicao.Count - 1; i >= 0; i--)
                                {
                                    if (item.ItemComposicao.All(x => x.ID != entity.ItemComposicao.ElementAt(i).ID))
                                    {
                                        atualizarCusto = true;
                                        context.ItemComposicao.Remove(entity.ItemComposicao.ElementAt(i));
                                    }
                                }

                                foreach (var itemComposicao in item.ItemComposicao)
                                {
                                    var temp = itemComposicao.ID == 0 ? new ItemComposicao() : entity.ItemComposicao.FirstOrDefault(x => x.ID == itemComposicao.ID);

                                    // This creates a new row with a fresh GUID and timestamps. A
                                    // supplied ID that matches no stored row also ends up here.
                                    if (temp == null || temp.ID == 0)
                                    {
                                        temp = new ItemComposicao();
                                        temp.GUID = Guid.NewGuid();
                                        temp.Inclusao = DateTime.Now;
                                        temp.Edicao = DateTime.Now;
                                    }
                                    temp.ItemID = item.ID;
                                    temp.ProdutoID = itemComposicao.ProdutoID;

                                    // For a new row Qtde starts at its default, so a new component
                                    // whose quantity differs from that default also triggers the
                                    // cost update.
                                    if (temp.Qtde != itemComposicao.Qtde)
                                    {
                                        atualizarCusto = true;
                                    }
                                    temp.Qtde = itemComposicao.Qtde;

                                    // The unit and total cost of each component are stored as
                                    // sent. They are not recomputed from Qtde here.
                                    temp.Custo = itemComposicao.Custo;
                                    temp.CustoTotal = itemComposicao.CustoTotal;

                                    temp.ImprimirProducao = itemComposicao.ImprimirProducao;

                                    // Rows created in the null branch above are added only when
                                    // the incoming ID is 0. A fresh row built for a non-zero ID
                                    // that matched nothing is filled in but not added to the
                                    // collection.
                                    if (itemComposicao.ID == 0)
                                    {
                                        entity.ItemComposicao.Add(temp);
                                    }

                                }

                                if (atualizarCusto)
                                {
                                    // AtualizaCustos receives the entity ID and the total cost. It
                                    // runs before SaveChanges, while the changes above exist only
                                    // in the context. A result with Success false turns its
                                    // Message into the exception text.
                                    var result = AtualizaCustos(entity.ID, entity.CustoTotal);
                                    if (!result.Success)
                                    {
                                        throw new Exception(result.Message);
                                    }
                                }

                                #endregion
                            }
                            else if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Grade)
                            {
                                // For a grid product, every missing column×line cell is created
                                // once per establishment of the user's company and per sector of
                                // the company. For example, 3 columns × 2 lines × 2 establishments
                                // × 4 sectors creates 48 rows for a brand-new grid.
                                var IDs = usuario.Empresa.Estabelecimento.Select(x => x.ID);
                                // setores is a deferred query, so it runs again each time the
                                // inner loop enumerates it.
                                var setores = context.Setor.Where(x => x.EmpresaID == usuario.EmpresaID);


                                // Lines and columns are both read from the GradeItem rows of
                                // entity.Grade and are told apart by their Tipo.
                                foreach (var gradeLinha in entity.Grade.GradeItem.Where(x => x.Tipo == (byte)Enumerador.Movimentacao.GradeTipo.Linha))
                                {
                                    foreach (var gradeColuna in entity.Grade.GradeItem.Where(x => x.Tipo == (byte)Enumerador.Movimentacao.GradeTipo.Coluna))
                                    {
                                        // A cell counts as present when any ItemGrade row has that
                                        // column and line, whatever its establishment or sector.
                                        // For example, if cell C1/L1 exists for one establishment,
                                        // nothing is added for C1/L1 in the others.
                                        if (entity.ItemGrade.FirstOrDefault(x => x.ColunaID == gradeColuna.ID && x.LinhaID == gradeLinha.ID) == null)
                                        {
                                            // Establishments come from the usuario.Empresa object,
                                            // while sectors are queried from the context for the
                                            // user's company.
                                            foreach (var ID in IDs)
                                            {
                                                foreach (var setor in setores)
                                                {
                                                    // New cells are only added to the entity's
                                                    // collection. ItemID is entity.ID, since the entity
                                                    // already exists.
                                                    entity.ItemGrade.Add(new ItemGrade()
                                                    {
                                                        ItemID = entity.ID,
                                                        ColunaID = gradeColuna.ID,
                                                        LinhaID = gradeLinha.ID,
                                                        EstabelecimentoID = ID,
                                                        SetorID = setor.ID

                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            #region Montagem
                            if (item.ProdutoTipo == (byte)ProdutoTipo.Montagem)
                            {
                                #region ItemComplemento
                                // Complements and their products are marked Removido rather than
                                // deleted.
                                for (int i = entity.ItemComplemento.Count - 1; i >= 0; i--)
                                {
                                    if (item.ItemComplemento.All(x => x.ID != entity.ItemComplemento.ElementAt(i).ID))
                                    {
                                        // Setting Status on the tracked row makes SaveChanges
                                        // write an update instead of a delete, so the row stays in
                                        // the table.
                                        entity.ItemComplemento.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                                    }
                                }

                                // When a complement has no sequence, it gets its 1-based position
                                // in the incoming list.
                                byte index = 1;

                                foreach (var itemComplemento in item.ItemComplemento)
                                {
                                    var temp = itemComplemento.ID == 0 ? new ItemComplemento() : entity.ItemComplemento.FirstOrDefault(x => x.ID == itemComplemento.ID);
                                    if (temp != null)
                                    {
                                        temp.ItemID = item.ID;

                                        // index is incremented only for complements that were
                                        // found or created. For example, the third incoming
                                        // complement with Sequencia 0 gets 3 when the two before
                                        // it were processed.
                                        temp.Sequencia = itemComplemento.Sequencia == 0 ? index : itemComplemento.Sequencia;

                                        temp.Ativo = itemComplemento.Ativo;
                                        temp.Descricao = itemComplemento.Descricao;

                                        if (string.IsNullOrEmpty(itemComplemento.Nome))
                                        {
                                            throw new Exception("Campo Complemento Obrigatório");
                                        }

                                        temp.Nome = itemComplemento.Nome;
                                        temp.Obrigatorio = itemComplemento.Obrigatorio;
                                        temp.Fracionar = itemComplemento.Fracionar;
                                        temp.QtdePartes = itemComplemento.QtdePartes;
                                        temp.EtapaObrigatoriaNaoNoIPOS = itemComplemento.EtapaObrigatoriaNaoNoIPOS;
                                        // The flag to hide the value from the final customer only
                                        // holds when montagem items are printed separately.
                                        temp.NaoMostrarValorClienteFinal = item.ImprimirProdutoMontagemSeparado && itemComplemento.NaoMostrarValorClienteFinal;
                                        // A required complement gets at least 1 when the given
                                        // minimum is 0. When the complement is split into parts,
                                        // both bounds come from QtdePartes, and the minimum is 0
                                        // if the complement is optional.
                                        if (itemComplemento.Obrigatorio && itemComplemento.QtdeMinima == 0)
                                        {
                                            temp.QtdeMinima = 1;
                                        }
                                        else
                                        {
                                            temp.QtdeMinima = itemComplemento.QtdeMinima;
                                        }
                                        // QtdeMaxima is taken as sent unless Fracionar replaces
                                        // it. A required complement sent with minimum 0 and
                                        // maximum 0 becomes 1..0 and fails the check below.
                                        temp.QtdeMaxima = itemComplemento.QtdeMaxima;

                                        if (itemComplemento.Fracionar)
                                        {
                                            temp.QtdeMaxima = (short)itemComplemento.QtdePartes;
                                            if (itemComplemento.Obrigatorio)
                                            {
                                                temp.QtdeMinima = (short)itemComplemento.QtdePartes;
                                            }
                                            else
                                            {
                                                temp.QtdeMinima = 0;
                                            }
                                        }


                                        // This is checked after the split-into-parts override, so
                                        // for example 3 parts with Obrigatorio gives 3..3 and
                                        // passes.
                                        if (temp.QtdeMinima > temp.QtdeMaxima)
                                        {
                                            throw new Exception("Qtde. Minima não pode ser maior Qtde. Máxima do complemento :" + itemComplemento.Nome);
                                        }

                                        #region ItemComplementoProduto
                                        for (int i = temp.ItemComplementoProduto.Count - 1; i >= 0; i--)
                                        {
                                            if (itemComplemento.ItemComplementoProduto.All(x => x.ID != temp.ItemComplementoProduto.ElementAt(i).ID))
                                            {
                                                temp.ItemComplementoProduto.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                                            }
                                        }

                                        foreach (var itemComplementoProduto in itemComplemento.ItemComplementoProduto)
                                        {
                                            var tempItemComplementoProduto = itemComplementoProduto.ID == 0 ? new ItemComplementoProduto() : temp.ItemComplementoProduto.FirstOrDefault(x => x.ID == itemComplementoProduto.ID);

                                            if (tempItemComplementoProduto != null)
                                            {
                                                tempItemComplementoProduto.ItemComplementoID = temp.ID;
                                                // ItemID here is the product offered inside the
                                                // complement, the one looked up during validation,
                                                // not the item being saved.
                                                tempItemComplementoProduto.ItemID = itemComplementoProduto.ItemID;
                                                tempItemComplementoProduto.NomeExibir = itemComplementoProduto.NomeExibir;
                                                tempItemComplementoProduto.Descricao = itemComplementoProduto.Descricao;

                                                // NomeExibir is checked after it has been copied.
                                                // The message names the complement rather than the
                                                // product.
                                                if (string.IsNullOrEmpty(itemComplementoProduto.NomeExibir))
                                                {
                                                    throw new Exception("Campo Nome Exibir Obrigatório do complemento :" + temp.Nome);
                                                }

                                                // Price and stock factor are stored as sent. The
                                                // rule that the factor is not zero was checked
                                                // during validation for montagem products.
                                                tempItemComplementoProduto.Preco = itemComplementoProduto.Preco;

                                                tempItemComplementoProduto.EstoqueFator = itemComplementoProduto.EstoqueFator;

                                                #region ItemComplementoProdutoEstabelecimento
                                                // The per-establishment settings of a complement
                                                // product are deleted outright, unlike complements
                                                // and their products, which are only marked
                                                // Excluido.
                                                for (int i = tempItemComplementoProduto.ItemComplementoProdutoEstabelecimento.Count - 1; i >= 0; i--)
                                                {
                                                    if (itemComplementoProduto.ItemComplementoProdutoEstabelecimento.All(x => x.ID != tempItemComplementoProduto.ItemComplementoProdutoEstabelecimento.ElementAt(i).ID))
                                                    {
                                                        context.ItemComplementoProdutoEstabelecimento.Remove(tempItemComplementoProduto.ItemComplementoProdutoEstabelecimento.ElementAt(i));
                                                    }
                                                }
                                                foreach (var itemComplementoProdutoEstabelecimento in itemComplementoProduto.ItemComplementoProdutoEstabelecimento)
                                                {
                                                    var tempItemComplementoProdutoEstabelecimento = itemComplementoProdutoEstabelecimento.ID == 0 ? new ItemComplementoProdutoEstabelecimento() : tempItemComplementoProduto.ItemComplementoProdutoEstabelecimento.FirstOrDefault(x => x.ID == itemComplementoProdutoEstabelecimento.ID);
                                                    // Unlike the other lists, this and the sub-item list
                                                    // use the lookup result without a null check.
                                                    tempItemComplementoProdutoEstabelecimento.ItemComplementoProdutoID = tempItemComplementoProduto.ID;
                                                    tempItemComplementoProdutoEstabelecimento.EstabelecimentoID = itemComplementoProdutoEstabelecimento.EstabelecimentoID;
                                                    tempItemComplementoProdutoEstabelecimento.Pausar = itemComplementoProdutoEstabelecimento.Pausar;
                                                    tempItemComplementoProdutoEstabelecimento.Preco = itemComplementoProdutoEstabelecimento.Preco;

                                                    if (itemComplementoProdutoEstabelecimento.ID == 0)
                                                    {
                                                        tempItemComplementoProduto.ItemComplementoProdutoEstabelecimento.Add(tempItemComplementoProdutoEstabelecimento);
                                                    }
                                                }
                                                #endregion

                                                #region ItemComplementoProdutoSubItem
                                                for (int i = tempItemComplementoProduto.ItemComplementoProdutoSubItem.Count - 1; i >= 0; i--)
                                                {
                                                    if (itemComplementoProduto.ItemComplementoProdutoSubItem.All(x => x.ID != tempItemComplementoProduto.ItemComplementoProdutoSubItem.ElementAt(i).ID))
                                                    {
                                                        context.ItemComplementoProdutoSubItem.Remove(tempItemComplementoProduto.ItemComplementoProdutoSubItem.ElementAt(i));
                                                    }
                                                }
                                                foreach (var itemComplementoProdutoSubItem in itemComplementoProduto.ItemComplementoProdutoSubItem)
                                                {
                                                    var tempItemComplementoProdutoSubItem = itemComplementoProdutoSubItem.ID == 0 ? new ItemComplementoProdutoSubItem() : tempItemComplementoProduto.ItemComplementoProdutoSubItem.FirstOrDefault(x => x.ID == itemComplementoProdutoSubItem.ID);
                                                    // Each sub-item stores the product it points to, its
                                                    // display name and its exit quantity as sent. None
                                                    // of these fields is validated.
                                                    tempItemComplementoProdutoSubItem.ItemComplementoProdutoID = tempItemComplementoProduto.ID;
                                                    tempItemComplementoProdutoSubItem.ItemID = itemComplementoProdutoSubItem.ItemID;
                                                    tempItemComplementoProdutoSubItem.NomeExibir = itemComplementoProdutoSubItem.NomeExibir;
                                                    tempItemComplementoProdutoSubItem.QtdeSaida = itemComplementoProdutoSubItem.QtdeSaida;

                                                    if (itemComplementoProdutoSubItem.ID == 0)
                                                    {
                                                        tempItemComplementoProduto.ItemComplementoProdutoSubItem.Add(tempItemComplementoProdutoSubItem);
                                                    }
                                                }
                                                #endregion

                                                // The complement product is attached only after its
                                                // establishment and sub-item lists are filled in.
                                                if (itemComplementoProduto.ID == 0)
                                                {
                                                    temp.ItemComplementoProduto.Add(tempItemComplementoProduto);
                                                }
                                            }
                                        }
                                        #endregion

                                        // A new complement is attached last, after its products
                                        // are in place.
                                        if (itemComplemento.ID == 0)
                                        {
                                            entity.ItemComplemento.Add(temp);
                                        }

                                        index++;
                                    }
                                }
                                #endregion
                            }
                            #endregion

                            // A production product's cost is the sum of its components' total
                            // costs, after the composition has been reconciled. The purchase and
                            // total costs follow that value.
                            if (item.ProdutoTipo == (byte)Enumerador.Movimentacao.ProdutoTipo.Producao)
                            {
                                // For example, two components with CustoTotal 4.50 and 2.25 give
                                // Custo, CustoCompra and CustoTotal of 6.75. This replaces the
                                // CustoTotal copied from the caller above.
                                entity.Custo = entity.ItemComposicao.Sum(s => s.CustoTotal);
                                entity.CustoCompra = entity.Custo;
                                entity.CustoTotal = entity.Custo;
                            }
                        }
                        #endregion


                        #region ItemEstabelecimento
                        // Establishment links are reconciled for every Tipo, outside the
                        // product-only block.
                        for (int i = entity.ItemEstabelecimento.Count - 1; i >= 0; i--)
                        {
                            if (item.ItemEstabelecimento.All(x => x.ID != entity.ItemEstabelecimento.ElementAt(i).ID))
                            {
                                context.ItemEstabelecimento.Remove(entity.ItemEstabelecimento.ElementAt(i));
                            }
                        }

                        foreach (var itemEstabelecimento in item.ItemEstabelecimento)
                        {
                            var temp = itemEstabelecimento.ID == 0 ? new ItemEstabelecimento() : entity.ItemEstabelecimento.FirstOrDefault(x => x.ID == itemEstabelecimento.ID);

                            if (temp != null)
                            {
                                temp.ItemID = item.ID;
                                temp.EstabelecimentoID = itemEstabelecimento.EstabelecimentoID;

                                if (itemEstabelecimento.ID == 0)
                                {
                                    entity.ItemEstabelecimento.Add(temp);
                                }
                            }
                        }

                        #endregion

                        #region ItemEstoque

                        // Stock rows are touched only when AtualizaItemEstoque is set. Otherwise
                        // stored rows stay as they are.
                        if (item.AtualizaItemEstoque)
                        {
                            for (int i = entity.ItemEstoque.Count - 1; i >= 0; i--)
                            {
                                if (item.ItemEstoque.All(x => x.ID != entity.ItemEstoque.ElementAt(i).ID))
                                {
                                    context.ItemEstoque.Remove(entity.ItemEstoque.ElementAt(i));
                                }
                            }
                            //Vai salvando
                            foreach (var itemEstoque in item.ItemEstoque)
                            {
                                // When AtualizaItemEstoque is set, any stored stock row missing
                                // from the input is deleted above, so sending a partial list
                                // removes the rest.
                                var temp = itemEstoque.ID == 0 ? new ItemEstoque() : entity.ItemEstoque.FirstOrDefault(x => x.ID == itemEstoque.ID);

                                if (temp != null)
                                {
                                    temp.ItemID = item.ID;
                                    temp.EstabelecimentoID = itemEstoque.EstabelecimentoID;
                                    temp.SetorID = itemEstoque.SetorID;
                                    temp.EstoqueMaximo = itemEstoque.EstoqueMaximo;
                                    temp.EstoqueMinimo = itemEstoque.EstoqueMinimo;

                                    // Each stock row must keep the minimum no greater than the
                                    // maximum.
                                    if (temp.EstoqueMaximo < temp.EstoqueMinimo)
                                    {
                                        // Equal minimum and maximum pass. For example, a minimum
                                        // of 10 with a maximum of 5 throws.
                                        throw new Exception(string.Format("Estoque Mínimo não pode ser Maior que Estoque Máximo"));
                                    }

                                    if (itemEstoque.ID == 0)
                                    {
                                        entity.ItemEstoque.Add(temp);
                                    }
                                }
                            }
                        }

                        #endregion

                        // SaveChanges runs before the edit audit is written, so a failing save
                        // records no audit.
                        context.SaveChanges(usuario);

                        #region Auditoria
                        // On this path registroLog holds only the diff fragments from the compare
                        // and validate calls, with no begin or end markers.
                        string auditoria = registroLog.ToString();

                        // When the fragments add up to an empty string, no audit row is written.
                        if (auditoria != string.Empty)
                        {
                            // The diff fragments carry trailing commas. They are trimmed and
                            // wrapped in brackets to form a JSON array.
                            auditoria = "[" + auditoria.TrimEnd(',') + "]";



                            // The category and menu link match the insert audit. Only the audit
                            // type and the format of the text differ.
                            var audit = auditoriaRepository.CriarAuditoria(2, "Produtos", menuLink, menuLink, item.ID.ToString(), auditoria, usuario);

                            auditoriaRepository.Salvar(audit, usuario);
                        }
                        #endregion
                    }
                    // Commit comes only after every save and audit has succeeded.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Disposing an uncommitted transaction rolls it back. The rethrow keeps the
                    // original exception and its stack.
                    transaction.Dispose();
                    throw;
                }
            }
        }
    }
}
