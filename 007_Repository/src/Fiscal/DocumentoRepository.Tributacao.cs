/*
 * Builds the tax view model for one product line of a fiscal document, for a given customer,
 * operation and logged-in user. GetTributacao works on a temporary DocumentoItem. It fills in the
 * price, then either runs the formula rules of FormulaTributoRepository (the smart path) or reads
 * the product's own ItemTributo records, and picks a CFOP. When the operation has Tipo 2, the
 * model is neither "59" nor "65", and the customer's address UFID differs from the
 * establishment's, OperacaoInterestadualRepository then adjusts the item and its ICMS entry. Last,
 * the tax fields of ItemTributacaoViewModel are copied from the smart result, the product setting
 * or a zero default, and price, NCM and Cest data are added.
 */
using Enumerador;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Sped;
using Repository.Sped;
using System;
using System.Linq;
using ViewModels.Fiscal;
using ViewModels.Movimentacao;
using Enumerador.Fiscal;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        /// <summary>
        /// Returns the tax preview for one product line; nothing is saved, and documentoItem exists
        /// only to carry the values the rule and interstate steps write into it. precoTotal and
        /// preco use -1 to mean "not supplied", and quantidade defaults to 1. Throws on several
        /// missing setups: a product without a price table when no total is given, a missing ICMS
        /// rule outside the CodigoModeloNFCe model, an establishment without a municipality, or a
        /// missing CFOP for the needed prefix.
        /// </summary>
        public ItemTributacaoViewModel GetTributacao(bool tributacaoInteligente, Models.Movimentacao.Item produto, Models.dbo.Pessoa pessoa, Models.Fiscal.Operacao operacao, Models.Seguranca.Usuario usuario, decimal quantidade = 1, decimal precoTotal = -1, decimal preco = -1)
        {

            // Assigned only when no total is given, from the first ItemPreco row. With several
            // price rows, which one is taken depends on the collection's order.
            Models.Movimentacao.ItemPreco itemPreco;
            // All three helper repositories are built on this repository's own context, so any
            // entities they load or change share its tracking.
            FormulaTributoRepository FormulaTributoRepository = new FormulaTributoRepository(context);
            OperacaoInterestadualRepository operacaoInterestadualRepository = new OperacaoInterestadualRepository(context);
            CFOPRepository cfopRepository = new CFOPRepository(context);

            // Placeholders for the smart path, one per tax type. The smart branch replaces them
            // with FirstOrDefault results, which can be null when the rule produced no entry of
            // that type. On the other path they stay as these empty objects, and ICMS is still
            // passed by ref to the interstate step.
            DocumentoItemTributo tributacaoInteligente_tributacaoICMS = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoCOFINS = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoIPI = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoPIS = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoISS = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoIR = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoINSS = new DocumentoItemTributo();
            DocumentoItemTributo tributacaoInteligente_tributacaoCSLL = new DocumentoItemTributo();

            // Placeholders for the product's own tax setup. Only the non-smart branch replaces
            // them. On the smart path they stay as empty, non-null ItemTributo objects, so a
            // view-model fallback to them reads that empty object's values rather than the literal
            // default after it.
            ItemTributo produtoTributacao_tributacaoICMS = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoCOFINS = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoIPI = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoPIS = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoISS = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoIR = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoINSS = new ItemTributo();
            ItemTributo produtoTributacao_tributacaoCSLL = new ItemTributo();

            // Starts as an empty, non-null CFOP, so when no branch replaces it the view model
            // takes CFOPCodigo and CFOPID from this empty instance rather than from the "" and 0
            // fallbacks. Those fallbacks are used only if a lookup returns null.
            CFOP cfop = new CFOP();

            // Stock row for the user's establishment only. When there is none, the view model
            // shows "0" as stock instead of failing.
            ItemEstoque itemEstoque = produto.ItemEstoque.FirstOrDefault(x => x.EstabelecimentoID == usuario.EstabelecimentoID);
            Models.Fiscal.DocumentoItem documentoItem = new DocumentoItem();

            // -1 is the "no total supplied" sentinel. In that case the price comes from the
            // product's first price row, and a product with no price rows makes the whole call
            // fail.
            if (precoTotal == -1)
            {
                itemPreco = produto.ItemPreco.FirstOrDefault();
                if (itemPreco == null)
                    throw new Exception(string.Format("Produto {0} está sem tabela de preço", produto.CodigoNome));

                // The table price goes into PrecoTotal, not Preco, so the unit price later is
                // derived from the total and the quantity. On the smart path the quantity is set
                // below, so the total is the table price times that quantity.
                documentoItem.PrecoTotal = tributacaoInteligente ? itemPreco.Preco * quantidade : itemPreco.Preco;
            }
            else
            {
                // With a caller total, Preco is set only when preco is positive. For example,
                // precoTotal 100 with preco left at -1 keeps Preco unset, so the display step
                // later derives the unit price from the total.
                documentoItem.PrecoTotal = precoTotal;
                if (preco > 0)
                    documentoItem.Preco = preco;
            }

            // Prefers the commercial address and falls back to the first one. With no addresses at
            // all it is null, and then every interstate test below is false, so the sale is
            // treated as within the state.
            Models.dbo.PessoaEndereco pessoaEndereco = pessoa.PessoaEndereco.FirstOrDefault(x => x.Tipo == (short)Enumerador.dbo.EnderecoTipo.Comercial);
            if (pessoaEndereco == null)
            {
                pessoaEndereco = pessoa.PessoaEndereco.FirstOrDefault();
            }

            // Smart path: the tax entries and the CFOP come from the formula rules, not from the
            // product record.
            if (tributacaoInteligente)
            {

                // Sets the quantity only when nothing has filled it yet. It happens before
                // AplicarRegra, so the rule sees the same quantity that was used for PrecoTotal
                // above.
                if (documentoItem.Quantidade == 0)
                    documentoItem.Quantidade = quantidade;

                // Copied before the rule runs, so the formula can use the product's fixed tax
                // base. It also changes how the unit price is shown at the end.
                documentoItem.ValorPautaFiscal = produto.ValorPautaFiscal;

                // The parameter set is built from product, customer, operation and user, then
                // applied to documentoItem by ref. The later steps read DocumentoItemTributo,
                // CFOPID and RegraTributacao from documentoItem, so this call must come before
                // them.
                ParametroFormulaViewModel ParametroFormulaViewModel = FormulaTributoRepository.GetFormulaViewModel(produto, pessoa, operacao, usuario);
                FormulaTributoRepository.AplicarRegra(ParametroFormulaViewModel, usuario, ref documentoItem);

                // Takes the first entry of each tax type among those the rule produced. Duplicates
                // of a type after the first are ignored, and a missing type leaves null, which the
                // view model turns into zero or empty defaults.
                tributacaoInteligente_tributacaoICMS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.ICMS);
                tributacaoInteligente_tributacaoCOFINS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.COFINS);
                tributacaoInteligente_tributacaoIPI = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.IPI);
                tributacaoInteligente_tributacaoPIS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.PIS);
                tributacaoInteligente_tributacaoISS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.ISS);
                tributacaoInteligente_tributacaoIR = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.IR);
                tributacaoInteligente_tributacaoINSS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.INSS);
                tributacaoInteligente_tributacaoCSLL = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.CSLL);

                // For the model held in CodigoModeloNFCe, an ICMS rule is optional and no CFOP is
                // chosen, so cfop stays the empty instance.
                var CodigoModeloNFCe = "54";

                // For every other model the ICMS entry is required, because its FormulaTributoID
                // feeds the CFOP lookup below. Without this check that lookup would dereference
                // null.
                if (tributacaoInteligente_tributacaoICMS == null && operacao.Modelo != CodigoModeloNFCe)
                    throw new Exception("Não foi possível calcular, porque não foi encontrado a regra fiscal do ICMS");

                if (operacao.Modelo != CodigoModeloNFCe)
                {
                    // CFOP candidates linked to the ICMS formula. They are used only when the
                    // customer's address is in a different UFID from the establishment's.
                    var cfopCodigos = FormulaTributoRepository.ObterCFOPs(tributacaoInteligente_tributacaoICMS.FormulaTributoID);
                    // Checked after ObterCFOPs but before the UFID comparison, which needs the
                    // establishment's municipality.
                    if (usuario.Estabelecimento.Municipio == null)
                        throw new Exception("Municipio do estabelecimento não encontrado");

                    // Interstate case: the model is neither "59" nor "65", the customer has an
                    // address, and its municipality's UFID differs from the establishment's.
                    // Otherwise the CFOP chosen by the rule is used.
                    if ((operacao.Modelo != "59" && operacao.Modelo != "65") && pessoaEndereco != null && pessoaEndereco.Municipio.UFID != usuario.Estabelecimento.Municipio.UFID)
                    {

                        // Entrada operations take the first formula CFOP whose code starts with
                        // "2". All other types take one starting with "6". With several matches,
                        // the first in the returned order wins.
                        if (operacao.Tipo == (byte)Enumerador.Fiscal.OperacaoTipo.Entrada)
                        {
                            // StartsWith on Codigo means a CFOP with a null code would fail here
                            // instead of being skipped.
                            cfop = cfopCodigos.FirstOrDefault(x => x.Codigo.StartsWith("2"));
                            if (cfop == null)
                            {
                                throw new Exception("Não existe CFOP interestadual na Formula.");
                            }
                        }
                        else
                        {
                            // Same selection for non-Entrada operations, using the "6" prefix. A
                            // formula with only "5"-prefixed codes, for example, fails here with
                            // the interstate CFOP message.
                            cfop = cfopCodigos.FirstOrDefault(x => x.Codigo.StartsWith("6"));
                            if (cfop == null)
                            {
                                throw new Exception("Não existe CFOP interestadual na Formula.");
                            }

                        }

                    }
                    else
                    {
                        // Within the same state, or for models "59" and "65", the CFOPID that
                        // AplicarRegra wrote into documentoItem is loaded by ID.
                        cfop = cfopRepository.ObterPorId(documentoItem.CFOPID);
                    }
                }

            }
            else
            {
                // Product path: each tax type comes from the product's own ItemTributo rows, first
                // match per type. These carry rates and settings but no computed bases or values.
                produtoTributacao_tributacaoICMS = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.ICMS);
                produtoTributacao_tributacaoCOFINS = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.COFINS);
                produtoTributacao_tributacaoIPI = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.IPI);
                produtoTributacao_tributacaoPIS = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.PIS);
                produtoTributacao_tributacaoISS = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.ISS);
                produtoTributacao_tributacaoIR = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.IR);
                produtoTributacao_tributacaoINSS = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.INSS);
                produtoTributacao_tributacaoCSLL = produto.ItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.CSLL);

                if (produtoTributacao_tributacaoICMS != null)
                {
                    // Only the ICMS setup carries the CFOP here, and only a row marked Principal
                    // is used. Without one, cfop stays the empty instance.
                    var itemTributoCFOPN = produtoTributacao_tributacaoICMS.ItemTributoCFOP.FirstOrDefault(x => x.Principal);
                    if (itemTributoCFOPN != null)
                        cfop = itemTributoCFOPN.CFOP;
                }
            }

            // First interstate adjustment: model neither "59" nor "65", operation Tipo 2, customer
            // without IE, address in another UFID, and establishment Regime other than 2. The
            // final argument is false. It runs on both paths, and on the product path the ICMS
            // entry passed by ref is the empty placeholder.
            if (operacao.Modelo != "59" && operacao.Modelo != "65" && (operacao.Tipo == 2 && pessoa.IE == null) && pessoaEndereco != null && pessoaEndereco.Municipio.UFID != usuario.Estabelecimento.Municipio.UFID && usuario.Estabelecimento.Regime != 2)
            {
                operacaoInterestadualRepository.AplicarOperaccaoInterestadual(usuario.Estabelecimento.Municipio.UFID, pessoaEndereco.Municipio.UFID, usuario, ref documentoItem, ref tributacaoInteligente_tributacaoICMS, false);
            }

            // Second interstate adjustment, for a customer with an IE. The Regime test does not
            // apply here and the final argument is true. Because IE is either null or not, at most
            // one of the two adjustments runs per call.
            if (operacao.Modelo != "59" && operacao.Modelo != "65" && (operacao.Tipo == 2 && pessoa.IE != null) && pessoaEndereco != null && pessoaEndereco.Municipio.UFID != usuario.Estabelecimento.Municipio.UFID)
            {
                operacaoInterestadualRepository.AplicarOperaccaoInterestadual(usuario.Estabelecimento.Municipio.UFID, pessoaEndereco.Municipio.UFID, usuario, ref documentoItem, ref tributacaoInteligente_tributacaoICMS, true);
            }

            // Each tax field takes the smart entry's value when the smart path ran and found that
            // tax type, otherwise the product's setting, otherwise zero or empty. Computed amounts
            // (bases, values, ST amounts, FCP, IDs) come only from the smart entry. For example, a
            // product-path ICMS rate of 18 gives ICMSAliquota 18 but ICMSValor 0. Service codes
            // are filled only when a smart ISS entry exists, and the interstate destination fields
            // are read from documentoItem.
            ItemTributacaoViewModel itemViewModel = new ItemTributacaoViewModel()
            {
                TributoAutomatico = tributacaoInteligente,
                ItemID = produto.ID,
                Codigo = produto.Codigo,
                ItemNome = produto.Descricao,
                ServicoDiscriminacao = produto.ServicoDiscriminacao,
                NCMID = produto.NCMID,
                Quantidade = quantidade,
                Estoque = (itemEstoque == null) ? "0" : itemEstoque.Qtde.ToString("N"),
                CFOPCodigo = (cfop != null) ? cfop.Codigo : "",
                CFOPID = (cfop != null) ? cfop.ID : 0,
                Frete = 0,
                Seguro = 0,
                DescontoValor = 0,
                OutrasDespesasValor = 0,
                RegraTributacaoID = documentoItem.RegraTributacaoID,
                RegraTributacaoNome = (documentoItem.RegraTributacao != null) ? documentoItem.RegraTributacao.Nome : "",

                ICMSID = 0,
                ICMSOrigem = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.Origem : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.Origem : (byte?)0,
                ICMSCST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.CST : (produtoTributacao_tributacaoICMS != null && produtoTributacao_tributacaoICMS.SituacaoTributaria != null) ? produtoTributacao_tributacaoICMS.SituacaoTributaria.Codigo : "",
                ICMSModalidadeDeterminacaoBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.Modalidade : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.Modalidade : 0,
                ICMSBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.BaseCalculo : (decimal)0,
                ICMSAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.Aliquota : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.Aliquota : (decimal)0,
                ICMSValor = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.Valor : (decimal)0,
                ICMSReducaoBase = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.ReducaoBase : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.ReducaoBase : (decimal)0,

                ICMSModalidadeDeterminacaoBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.STModalidade : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.STModalidade : (byte)0,
                ICMSReducaoBCST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.STReducaoBase : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.STReducaoBase : (decimal)0,
                ICMSMargemValorAdicionalST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.STMVA : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.STMVA : (decimal)0,
                ICMSBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.STBaseCalculo : (decimal)0,
                ICMSAliquotaST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.STAliquota : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.STAliquota : (decimal)0,
                ICMSValorST = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.ValorST : (decimal)0,
                ICMSTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.TributoID : (int?)null,
                ICMSTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.TributoTipo : (produtoTributacao_tributacaoICMS != null) ? produtoTributacao_tributacaoICMS.TributoTipo : (byte)TributoTipo.ICMS,
                ICMSFCPBase = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.ICMSFCPBase : (decimal)0,
                ICMSFCPAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.ICMSFCPAliquota : (decimal)0,
                ICMSFCPValor = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.ICMSFCPValor : (decimal)0,
                MotivoDesoneracaoICMS = (tributacaoInteligente && tributacaoInteligente_tributacaoICMS != null) ? tributacaoInteligente_tributacaoICMS.MotivoDesoneracaoICMS : (byte)0,

                COFINSID = 0,
                COFINSCST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.CST : (produtoTributacao_tributacaoCOFINS != null && produtoTributacao_tributacaoCOFINS.SituacaoTributaria != null) ? produtoTributacao_tributacaoCOFINS.SituacaoTributaria.Codigo : "",
                COFINSTipoCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.Tipo : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.Tipo : 0,
                COFINSBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.BaseCalculo : (decimal)0,
                COFINSAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.Aliquota : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.Aliquota : (decimal)0,
                COFINSValor = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.Valor : (decimal)0,
                COFINSTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.TributoID : (int?)null,
                COFINSTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.TributoTipo : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.TributoTipo : (byte)TributoTipo.COFINS,
                COFINSModalidadeDeterminacaoBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.STModalidade : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.STModalidade : (byte)0,
                COFINSReducaoBCST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.STReducaoBase : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.STReducaoBase : (decimal)0,
                COFINSMargemValorAdicionalST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.STMVA : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.STMVA : (decimal)0,
                COFINSBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.STBaseCalculo : (decimal)0,
                COFINSAliquotaST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.STAliquota : (produtoTributacao_tributacaoCOFINS != null) ? produtoTributacao_tributacaoCOFINS.STAliquota : (decimal)0,
                COFINSValorST = (tributacaoInteligente && tributacaoInteligente_tributacaoCOFINS != null) ? tributacaoInteligente_tributacaoCOFINS.ValorST : (decimal)0,

                IPIID = 0,
                IPICST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.CST : (produtoTributacao_tributacaoIPI != null && produtoTributacao_tributacaoIPI.SituacaoTributaria != null) ? produtoTributacao_tributacaoIPI.SituacaoTributaria.Codigo : "",
                IPIClasseEnquadamento = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.ClasseEnquadamento : "0",
                IPICodigoEnquadramento = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.CodigoEnquadramento : (short)0,
                IPITipoCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.Tipo : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.Tipo : 0,
                IPIBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.BaseCalculo : (decimal)0,
                IPIAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.Aliquota : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.Aliquota : (decimal)0,
                IPIValor = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.Valor : (decimal)0,
                IPITributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.TributoID : (int?)null,
                IPITributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.TributoTipo : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.TributoTipo : (byte)TributoTipo.IPI,
                IPIModalidadeDeterminacaoBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.STModalidade : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.STModalidade : (byte)0,
                IPIReducaoBCST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.STReducaoBase : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.STReducaoBase : (decimal)0,
                IPIMargemValorAdicionalST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.STMVA : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.STMVA : (decimal)0,
                IPIBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.STBaseCalculo : (decimal)0,
                IPIAliquotaST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.STAliquota : (produtoTributacao_tributacaoIPI != null) ? produtoTributacao_tributacaoIPI.STAliquota : (decimal)0,
                IPIValorST = (tributacaoInteligente && tributacaoInteligente_tributacaoIPI != null) ? tributacaoInteligente_tributacaoIPI.ValorST : (decimal)0,

                PISID = 0,
                PISCST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.CST : (produtoTributacao_tributacaoPIS != null && produtoTributacao_tributacaoPIS.SituacaoTributaria != null) ? produtoTributacao_tributacaoPIS.SituacaoTributaria.Codigo : "",
                PISTipoCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.Tipo : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.Tipo : 0,
                PISBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.BaseCalculo : 0,
                PISAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.Aliquota : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.Aliquota : (decimal)0,
                PISValor = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.Valor : 0,
                PISTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.TributoID : (int?)null,
                PISTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.TributoTipo : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.TributoTipo : (byte)TributoTipo.PIS,
                PISModalidadeDeterminacaoBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.STModalidade : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.STModalidade : (byte)0,
                PISReducaoBCST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.STReducaoBase : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.STReducaoBase : (decimal)0,
                PISMargemValorAdicionalST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.STMVA : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.STMVA : (decimal)0,
                PISBaseCalculoST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.STBaseCalculo : (decimal)0,
                PISAliquotaST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.STAliquota : (produtoTributacao_tributacaoPIS != null) ? produtoTributacao_tributacaoPIS.STAliquota : (decimal)0,
                PISValorST = (tributacaoInteligente && tributacaoInteligente_tributacaoPIS != null) ? tributacaoInteligente_tributacaoPIS.ValorST : (decimal)0,

                ISSID = 0,
                ISSBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? tributacaoInteligente_tributacaoISS.BaseCalculo : (decimal)0,
                ISSAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? tributacaoInteligente_tributacaoISS.Aliquota : (produtoTributacao_tributacaoISS != null) ? produtoTributacao_tributacaoISS.Aliquota : (decimal)0,
                ISSValor = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? tributacaoInteligente_tributacaoISS.Valor : (decimal)0,
                ISSTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? tributacaoInteligente_tributacaoISS.TributoID : (int?)null,
                ISSTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? tributacaoInteligente_tributacaoISS.TributoTipo : (produtoTributacao_tributacaoISS != null) ? produtoTributacao_tributacaoISS.TributoTipo : (byte)TributoTipo.ISS,
                ServicoCodigo = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? produto.ServicoCodigo : "",
                ServicoCodigoTributacao = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? produto.ServicoCodigoTributacao : "",
                ServicoDescricao = (tributacaoInteligente && tributacaoInteligente_tributacaoISS != null) ? produto.ServicoDiscriminacao : "",

                IRID = 0,
                IRBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoIR != null) ? tributacaoInteligente_tributacaoIR.BaseCalculo : (decimal)0,
                IRAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoIR != null) ? tributacaoInteligente_tributacaoIR.Aliquota : (produtoTributacao_tributacaoIR != null) ? produtoTributacao_tributacaoIR.Aliquota : (decimal)0,
                IRValor = (tributacaoInteligente && tributacaoInteligente_tributacaoIR != null) ? tributacaoInteligente_tributacaoIR.Valor : (decimal)0,
                IRTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoIR != null) ? tributacaoInteligente_tributacaoIR.TributoID : (int?)null,
                IRTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoIR != null) ? tributacaoInteligente_tributacaoIR.TributoTipo : (produtoTributacao_tributacaoIR != null) ? produtoTributacao_tributacaoIR.TributoTipo : (byte)TributoTipo.IR,

                INSSID = 0,
                INSSBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoINSS != null) ? tributacaoInteligente_tributacaoINSS.BaseCalculo : (decimal)0,
                INSSAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoINSS != null) ? tributacaoInteligente_tributacaoINSS.Aliquota : (produtoTributacao_tributacaoINSS != null) ? produtoTributacao_tributacaoINSS.Aliquota : (decimal)0,
                INSSValor = (tributacaoInteligente && tributacaoInteligente_tributacaoINSS != null) ? tributacaoInteligente_tributacaoINSS.Valor : (decimal)0,
                INSSTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoINSS != null) ? tributacaoInteligente_tributacaoINSS.TributoID : (int?)null,
                INSSTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoINSS != null) ? tributacaoInteligente_tributacaoINSS.TributoTipo : (produtoTributacao_tributacaoINSS != null) ? produtoTributacao_tributacaoINSS.TributoTipo : (byte)TributoTipo.INSS,

                CSLLID = 0,
                CSLLBaseCalculo = (tributacaoInteligente && tributacaoInteligente_tributacaoCSLL != null) ? tributacaoInteligente_tributacaoCSLL.BaseCalculo : (decimal)0,
                CSLLAliquota = (tributacaoInteligente && tributacaoInteligente_tributacaoCSLL != null) ? tributacaoInteligente_tributacaoCSLL.Aliquota : (produtoTributacao_tributacaoCSLL != null) ? produtoTributacao_tributacaoCSLL.Aliquota : (decimal)0,
                CSLLValor = (tributacaoInteligente && tributacaoInteligente_tributacaoCSLL != null) ? tributacaoInteligente_tributacaoCSLL.Valor : (decimal)0,
                CSLLTributoID = (tributacaoInteligente && tributacaoInteligente_tributacaoCSLL != null) ? tributacaoInteligente_tributacaoCSLL.TributoID : (int?)null,
                CSLLTributoTipo = (tributacaoInteligente && tributacaoInteligente_tributacaoCSLL != null) ? tributacaoInteligente_tributacaoCSLL.TributoTipo : (produtoTributacao_tributacaoCSLL != null) ? produtoTributacao_tributacaoCSLL.TributoTipo : (byte)TributoTipo.CSLL,

                PercFCPUFDestino = documentoItem.PercFCPUFDestino,
                BaseCalculoUFDestinatario = documentoItem.BaseCalculoUFDestinatario,
                AliquotaIntUFDestinatario = documentoItem.AliquotaIntUFDestinatario,
                AliquotaInterestadual = documentoItem.AliquotaInterestadual,
                PercProvisorio = documentoItem.PercProvisorio,
                ValorICMSUFDestinatario = documentoItem.ValorICMSUFDestinatario,
                ValorICMSUFRemetente = documentoItem.ValorICMSUFRemetente,
                ValorICMSFCPUFDestino = documentoItem.ValorICMSFCPUFDestino,
                ValorPautaFiscal = documentoItem.ValorPautaFiscal,
            };

            // NCM text is added only for a non-zero NCMID. The loaded navigation is used first,
            // and the database is queried only when it is not loaded.
            if (produto.NCMID != null && produto.NCMID != 0)
            {
                NCM ncm = produto.NCM;
                if (ncm == null)
                {
                    // AsNoTracking keeps this read-only lookup out of the shared context's change
                    // tracking.
                    ncm = context.NCM.AsNoTracking().FirstOrDefault(f => f.ID == produto.NCMID.Value);
                }

                itemViewModel.NCMCodigo = ncm.Codigo;
                itemViewModel.NCMNome = ncm.Nome;
            }

            // Unit price and subtotal are formatted with "N", so their text follows the current
            // culture.
            if (documentoItem.PrecoTotal > 0)
            {
                // The unit price is derived from the total when no explicit Preco was set, or when
                // a fixed tax base exists. For example, PrecoTotal 30 and Quantidade 3 give Preco
                // 10. SubTotal is not set in this branch.
                if ((documentoItem.Preco == 0 && documentoItem.Quantidade > 0) || documentoItem.ValorPautaFiscal > 0)
                {
                    var x = documentoItem.PrecoTotal / documentoItem.Quantidade;
                    itemViewModel.Preco = x.ToString("N");
                }
                else if (documentoItem.Preco > 0)
                {
                    itemViewModel.Preco = documentoItem.Preco.ToString("N");
                    var x = documentoItem.Preco * documentoItem.Quantidade;
                    itemViewModel.SubTotal = x.ToString("N");
                }
                else
                {
                    // With no quantity and no unit price, the total is shown both as the unit
                    // price and as the subtotal.
                    itemViewModel.Preco = documentoItem.PrecoTotal.ToString("N");
                    itemViewModel.SubTotal = documentoItem.PrecoTotal.ToString("N");
                }
            }
            else
            {
                // A zero or negative total falls back to the first price row, shown as both unit
                // price and subtotal, without multiplying by the quantity. If there are no price
                // rows, both fields stay unset.
                var itemPrecoSom = produto.ItemPreco.FirstOrDefault();
                if (itemPrecoSom != null)
                {
                    itemViewModel.Preco = itemPrecoSom.Preco.ToString("N");
                    itemViewModel.SubTotal = itemPrecoSom.Preco.ToString("N");
                }
            }

            // Any exception while reading the Cest data is swallowed, so the view model is still
            // returned with CestCodigo and CestNome unset.
            try
            {
                // Both the ID and the loaded navigation must be present. A Cest that is not loaded
                // is not fetched from the database, unlike the NCM above.
                if (produto.CestID != null && produto.Cest != null)
                {
                    itemViewModel.CestCodigo = produto.Cest.Codigo;
                    itemViewModel.CestNome = produto.Cest.Descricao;
                }
            }
            catch
            {
            }

            // Only the view model leaves the method. documentoItem and the placeholder tax objects
            // go out of scope here.
            return itemViewModel;
        }
    }

}
