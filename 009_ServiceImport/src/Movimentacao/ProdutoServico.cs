/*
 * Copies product records from a remote server into the local Entity Framework context and applies
 * stock movements to local balances. Sincroniza pages through REST endpoints or takes a given
 * list, upserts each Item by GUID with its fields, references and child collections, saves it,
 * then revisits composite product types for add-ons and compositions. BuscaOuCriacaoPorGuid
 * fetches one product through SincronizaPorGuid and feeds it to Sincroniza, so referenced products
 * that are missing locally are pulled on demand, recursively. AtualizaEstoque and
 * AtualizaEstoqueMovimentacoes update ItemEstoque quantities and Estoque movements with one save
 * per batch, and AtualizaEstoque then reports receipt through ConfirmaRecebimento.
 */
using Infra.Resource;
using Models.dbo;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Pdv;
using Models.Seguranca;
using Models.Sped;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using ViewModels.Estoque;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Relies on the inherited _context, _caminhoServidor, _guid and _token set through the
    /// BaseServico constructor. Every REST call here builds its URL from _caminhoServidor and sends
    /// _token as a bearer Authorization header. Every lookup service this class creates receives
    /// the same four values, so the records those services read and insert belong to this same
    /// context and unit of work.
    /// </summary>
    public class ProdutoServico : BaseServico
    {
        /// <summary>
        /// Static, so one value is shared by every instance and thread. Sincroniza sets it to the
        /// 1-based position of the product being processed within the current page. It restarts at
        /// 1 on each page, and a nested Sincroniza started through BuscaOuCriacaoPorGuid overwrites
        /// it.
        /// </summary>
        public static int Actual;
        /// <summary>
        /// Static count, set once per Sincroniza call from the size of the list passed in, before
        /// any page is fetched. When the caller passes an empty list and pages come from the
        /// server, it is set to 0. Nested Sincroniza calls for referenced products reset it to the
        /// size of their own list.
        /// </summary>
        public static int Alls;
        public static bool IsImporting;
        /// <summary>
        /// Receives the context by ref but hands it to the base constructor by value, so this
        /// constructor never changes the caller's variable. It forwards the same arguments as the
        /// overload below.
        /// </summary>
        public ProdutoServico(ref Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token) { }

        public ProdutoServico(Models.EntitiesContext context, string caminhoServidor, string guid, string token)
            : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Upserts products into the local database. With an empty retornoObjetos it asks the
        /// server for the total, fetches pages of quantidadeRegistrosPorRequisicao items and
        /// processes each one. With a non-empty list it processes only that list, as a single page.
        /// ultimosProdutos switches to the endpoint for changed products, and json is used only to
        /// enrich error messages. Each product is saved on its own, so a failure stops the run but
        /// leaves earlier products stored.
        /// </summary>
        public void Sincroniza(Empresa empresa, List<Item> retornoObjetos, int quantidadeRegistrosPorRequisicao = 1, bool ultimosProdutos = false, string json = "")
        {
            // Holds the code and name of the product about to be saved. It is set just before each
            // Save, so the generic catch names the product whose save failed. When a lookup step
            // of the next product throws, it still names the previous product, and it is empty if
            // no product has been reached yet.
            string produtoAtual = "";

            try
            {
                int totalPaginas = 1;
                // The total is only needed when pages will be fetched. A caller-supplied list
                // skips this request and leaves totalPaginas at 1.
                if (!retornoObjetos.Any())
                {
                    RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaProduto/GetTodosTotais?guid=" + _guid);
                    RestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                    int totalRegistros = 0;
                    IRestResponse response = restClient.Execute(request);
                    // The body is expected to be the bare number. Convert.ToInt32 throws
                    // FormatException on anything else, and that exception ends in the generic
                    // catch. A non-200 status aborts before any product is touched.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        totalRegistros = Convert.ToInt32(response.Content);
                    else
                        throw new Exception(response.StatusDescription + " - " + response.Content);
                    // Ceiling division of records by page size. Example: 25 records at 10 per page
                    // gives 25/10 = 2, and 2*10 is not 25, so the result is 3 pages. 30 records
                    // gives 3 with no increment. The page size must be positive: with 0, the
                    // division throws whenever there is at least one record.
                    totalPaginas = totalRegistros > quantidadeRegistrosPorRequisicao ? totalRegistros / quantidadeRegistrosPorRequisicao : 1;
                    if (totalPaginas * quantidadeRegistrosPorRequisicao != totalRegistros)
                        ++totalPaginas;
                }
                Alls = retornoObjetos.Count;
                // GetTodosLoteAlterados is used when only changed products are wanted. Both
                // endpoints take the same guid, skip and take parameters.
                string metodo = "GetTodosLote";
                if (ultimosProdutos)
                    metodo = "GetTodosLoteAlterados";
                // Each iteration processes one page. retornoObjetos is emptied at the end of the
                // loop body, and that is what makes the next iteration fetch the next page. For a
                // caller-supplied list totalPaginas is 1, so only that list is processed.
                for (int pagina = 1; pagina <= totalPaginas; ++pagina)
                {
                    if (!retornoObjetos.Any())
                    {
                        // Offset of the first record on this page. For example, page 3 at 10 per
                        // page requests skip=20 and take=10.
                        int skip = (pagina - 1) * quantidadeRegistrosPorRequisicao;
                        string parameter = string.Format("guid={0}&skip={1}&take={2}", _guid, skip, quantidadeRegistrosPorRequisicao);
                        RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaProduto/" + metodo + "?" + parameter);
                        RestRequest request = new RestRequest(Method.GET);
                        request.AddHeader("Content-Type", "application/json");
                        request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                        IRestResponse response = restClient.Execute(request);
                        // The fetched page replaces retornoObjetos. The same variable therefore
                        // serves as the caller's list or as the fetched page, for both the first
                        // pass and the second pass below.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            retornoObjetos = JsonConvert.DeserializeObject<List<Item>>(response.Content);
                        else
                            throw new Exception(response.StatusDescription + " - " + response.Content);
                    }
                    int contador = 1;
                    foreach (Item retornoObjeto in retornoObjetos)
                    {
                        Actual = contador;
                        Guid produtoGuid = Guid.Parse(retornoObjeto.GUID.ToString());
                        // Existing products are matched by GUID only. A new Item stays detached
                        // while its fields and children are filled. It is added to the context
                        // only at the end of this iteration, where ID == 0 marks it as new.
                        Item objetoExiste = this._context.Item.FirstOrDefault(x => x.GUID == produtoGuid);
                        if (objetoExiste == null)
                            objetoExiste = new Item();
                        // Dates arrive as text and are parsed with the current culture by
                        // Convert.ToDateTime. A null string gives DateTime.MinValue, and
                        // unparsable text throws into the generic catch.
                        objetoExiste.Edicao = Convert.ToDateTime(retornoObjeto.EdicaoFormatado);
                        objetoExiste.Status = retornoObjeto.Status;
                        objetoExiste.Nome = retornoObjeto.Nome;
                        objetoExiste.Codigo = retornoObjeto.Codigo;
                        // The local company's ID is stamped on every product, whatever the server
                        // sent.
                        objetoExiste.EmpresaID = empresa.ID;
                        objetoExiste.Ativo = retornoObjeto.Ativo;
                        objetoExiste.Tipo = retornoObjeto.Tipo;
                        objetoExiste.Descricao = retornoObjeto.Descricao;
                        objetoExiste.Imagem = retornoObjeto.Imagem;
                        objetoExiste.ProdutoTipo = retornoObjeto.ProdutoTipo;
                        objetoExiste.Genero = retornoObjeto.Genero;
                        objetoExiste.QuantidadeFracionada = retornoObjeto.QuantidadeFracionada;
                        objetoExiste.Comissionado = retornoObjeto.Comissionado;
                        objetoExiste.Lote = retornoObjeto.Lote;
                        // Scale use is only kept for products sold in fractional quantities.
                        // Otherwise Balanca is forced to false, even when the server has it set.
                        if (objetoExiste.QuantidadeFracionada)
                            objetoExiste.Balanca = retornoObjeto.Balanca;
                        else
                            objetoExiste.Balanca = false;
                        objetoExiste.EditarPreco = retornoObjeto.EditarPreco;
                        // Reference pattern repeated below. A non-empty GUID is resolved through
                        // the matching service's BuscaOuCriacaoPorGuid, which may create the
                        // record. A null result leaves the product's previous ID and name as they
                        // were, and an empty GUID clears both. Guid.Parse throws FormatException
                        // on malformed text, which aborts the run through the generic catch.
                        if (!String.IsNullOrEmpty(retornoObjeto.GrupoTributacaoGuid))
                        {
                            Guid guidGrupoTributacao = Guid.Parse(retornoObjeto.GrupoTributacaoGuid);

                            // A new service instance is built for each product on the same
                            // context, so anything it creates is part of the same unit of work as
                            // this product.
                            var grupoTributacaoServico = new Fiscal.GrupoTributacaoServico(_context, _caminhoServidor, _guid, _token);

                            GrupoTributacao grupoTributacao = grupoTributacaoServico.BuscaOuCriacaoPorGuid(empresa, guidGrupoTributacao);
                            if (grupoTributacao != null)
                            {
                                objetoExiste.GrupoTributacaoID = grupoTributacao.ID;
                                objetoExiste.GrupoTributacaoNome = grupoTributacao.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.GrupoTributacaoID = null;
                            objetoExiste.GrupoTributacaoNome = "";
                        }
                        // NCM is matched by its code rather than by GUID. The found or created
                        // entity is stored back on retornoObjeto.NCM, and the Cest block below
                        // reads it for the Cest's NCM code.
                        if (!String.IsNullOrEmpty(retornoObjeto.NCMCodigo))
                        {
                            retornoObjeto.NCM = _context.NCM.FirstOrDefault(x => x.Codigo == retornoObjeto.NCMCodigo);
                            if (retornoObjeto.NCM != null)
                            {
                                objetoExiste.NCMID = retornoObjeto.NCM.ID;
                                objetoExiste.NCMNome = retornoObjeto.NCM.Nome;
                            }
                            else
                            {
                                // A missing NCM is created locally with a freshly generated GUID
                                // and saved at once, so that its database ID exists before it is
                                // linked. That SaveChanges call writes everything the context
                                // already tracks, including the edits made so far to an existing
                                // product.
                                retornoObjeto.NCM = new NCM();
                                retornoObjeto.NCM.Inclusao = DateTime.Now;
                                retornoObjeto.NCM.Edicao = DateTime.Now;
                                retornoObjeto.NCM.GUID = Guid.NewGuid();
                                retornoObjeto.NCM.Codigo = retornoObjeto.NCMCodigo;
                                retornoObjeto.NCM.Nome = retornoObjeto.NCMNome;
                                this._context.NCM.Add(retornoObjeto.NCM);
                                ((System.Data.Entity.DbContext)_context).SaveChanges();
                                objetoExiste.NCMID = retornoObjeto.NCM.ID;
                                objetoExiste.NCMNome = retornoObjeto.NCM.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.NCMID = null;
                            objetoExiste.NCMNome = "";
                        }
                        // NBS is matched by GUID. When it is absent locally, it is created with
                        // the server's GUID and name and the product's NCM code, and it is saved
                        // immediately so that its ID exists before it is linked.
                        if (!string.IsNullOrEmpty(retornoObjeto.NBSGuid))
                        {
                            Guid nbsGuid = Guid.Parse(retornoObjeto.NBSGuid);
                            var nbs = _context.NBS.FirstOrDefault(x => x.GUID == nbsGuid);

                            if (nbs != null)
                            {
                                objetoExiste.NBSID = nbs.ID;
                                objetoExiste.NBSNome = nbs.Nome;
                            }
                            else
                            {
                                nbs = new NBS();
                                nbs.Inclusao = DateTime.Now;
                                nbs.Edicao = DateTime.Now;
                                nbs.GUID = Guid.Parse(retornoObjeto.NBSGuid);
                                nbs.Codigo = retornoObjeto.NCMCodigo;
                                nbs.Nome = retornoObjeto.NBSNome;
                                _context.NBS.Add(nbs);

                                ((System.Data.Entity.DbContext)_context).SaveChanges();

                                objetoExiste.NBSID = nbs.ID;
                                objetoExiste.NBSNome = nbs.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.NBSID = null;
                            objetoExiste.NBSNome = "";
                        }
                        // Fiscal genre is only looked up locally and is never created. A GUID with
                        // no local match leaves the previous values.
                        if (!string.IsNullOrEmpty(retornoObjeto.GeneroFiscalGuid))
                        {
                            Guid generoFiscalGuid = Guid.Parse(retornoObjeto.GeneroFiscalGuid);
                            var generoFiscal = _context.GeneroFiscal.FirstOrDefault(x => x.GUID == generoFiscalGuid);

                            if (generoFiscal != null)
                            {
                                objetoExiste.GeneroFiscalID = generoFiscal.ID;
                                objetoExiste.GeneroFiscalNome = generoFiscal.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.GeneroFiscalID = null;
                            objetoExiste.GeneroFiscalNome = "";
                        }
                        objetoExiste.Custo = retornoObjeto.Custo;
                        objetoExiste.LucroReal = retornoObjeto.LucroReal;
                        objetoExiste.LucroPercentual = retornoObjeto.LucroPercentual;
                        objetoExiste.DisponivelParaVenda = retornoObjeto.DisponivelParaVenda;
                        objetoExiste.Minimo = retornoObjeto.Minimo;
                        objetoExiste.Maximo = retornoObjeto.Maximo;
                        objetoExiste.PesoLiquido = retornoObjeto.PesoLiquido;
                        objetoExiste.PesoBruto = retornoObjeto.PesoBruto;
                        objetoExiste.Altura = retornoObjeto.Altura;
                        objetoExiste.Largura = retornoObjeto.Largura;
                        objetoExiste.Comprimento = retornoObjeto.Comprimento;
                        objetoExiste.Cubagem = retornoObjeto.Cubagem;
                        objetoExiste.ImprimirProdutoMontagemSeparado = retornoObjeto.ImprimirProdutoMontagemSeparado;
                        objetoExiste.ImprimirProdutoMontagemSeparadoDiferenca = retornoObjeto.ImprimirProdutoMontagemSeparadoDiferenca;
                        // Cest is matched by GUID. If it is missing, it is created only when the
                        // server also sent a code. Its NCM field takes the code of the NCM
                        // resolved above, or NENHUM when the product has none. A GUID with no
                        // local match and no code leaves the previous values.
                        if (!string.IsNullOrEmpty(retornoObjeto.CestGuid))
                        {
                            Guid cestGuid = Guid.Parse(retornoObjeto.CestGuid);
                            var cest = _context.Cest.FirstOrDefault(x => x.GUID == cestGuid);

                            if (cest != null)
                            {
                                objetoExiste.CestID = cest.ID;
                                objetoExiste.CestNome = cest.Descricao;
                            }
                            else if (!string.IsNullOrEmpty(retornoObjeto.CestCodigo))
                            {
                                cest = new Cest();
                                cest.GUID = Guid.Parse(retornoObjeto.CestGuid);
                                cest.Codigo = retornoObjeto.CestCodigo;
                                cest.Descricao = retornoObjeto.CestNome;
                                cest.NCM = retornoObjeto.NCM != null ? retornoObjeto.NCM.Codigo : "NENHUM";

                                _context.Cest.Add(cest);

                                ((System.Data.Entity.DbContext)_context).SaveChanges();

                                objetoExiste.CestID = cest.ID;
                                objetoExiste.CestNome = cest.Descricao;
                            }
                        }
                        else
                        {
                            objetoExiste.CestID = null;
                            objetoExiste.CestNome = "";
                        }
                        // Category, color, manufacturer, brand, section, subcategory and size all
                        // follow the reference pattern above, each through its own service.
                        if (!string.IsNullOrEmpty(retornoObjeto.CategoriaGuid))
                        {
                            Guid guidCategoria = Guid.Parse(retornoObjeto.CategoriaGuid);
                            CategoriaServico categoriaServico = new CategoriaServico(_context, _caminhoServidor, _guid, _token);
                            
                            Categoria categoria = categoriaServico.BuscaOuCriacaoPorGuid(empresa, guidCategoria);
                            if (categoria != null)
                            {
                                objetoExiste.CategoriaID = categoria.ID;
                                objetoExiste.CategoriaNome = categoria.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.CategoriaID = null;
                            objetoExiste.CategoriaNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.CorGuid))
                        {
                            Guid guidCor = Guid.Parse(retornoObjeto.CorGuid);
                            CorServico corServico = new CorServico(_context, _caminhoServidor, _guid, _token);
                            
                            Cor cor = corServico.BuscaOuCriacaoPorGuid(empresa, guidCor);
                            if (cor != null)
                            {
                                objetoExiste.CorID = cor.ID;
                                objetoExiste.CorNome = cor.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.CorID = null;
                            objetoExiste.CorNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.FabricanteGuid))
                        {
                            Guid guidFabricante = Guid.Parse(retornoObjeto.FabricanteGuid);
                            FabricanteServico fabricanteServico = new FabricanteServico(_context, _caminhoServidor, _guid, _token);

                            Fabricante fabricante = fabricanteServico.BuscaOuCriacaoPorGuid(empresa, guidFabricante);                            
                            if (fabricante != null)
                            {
                                objetoExiste.FabricanteID = fabricante.ID;
                                objetoExiste.FabricanteNome = fabricante.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.FabricanteID = null;
                            objetoExiste.FabricanteNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.MarcaGuid))
                        {
                            Guid guidMarca = Guid.Parse(retornoObjeto.MarcaGuid);
                            MarcaServico markaServico = new MarcaServico(_context, _caminhoServidor, _guid, _token);

                            Marca marca = markaServico.BuscaOuCriacaoPorGuid(empresa, guidMarca);
                            if (marca != null)
                            {
                                objetoExiste.MarcaID = marca.ID;
                                objetoExiste.MarcaNome = marca.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.MarcaID = null;
                            objetoExiste.MarcaNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.SecaoGuid))
                        {
                            Guid guidSecao = Guid.Parse(retornoObjeto.SecaoGuid);

                            SecaoServico secaoServico = new SecaoServico(_context, _caminhoServidor, _guid, _token);

                            Secao secao = secaoServico.BuscaOuCriacaoPorGuid(empresa, guidSecao);
                            if (secao != null)
                            {
                                objetoExiste.SecaoID = secao.ID;
                                objetoExiste.SecaoNome = secao.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.SecaoID = null;
                            objetoExiste.SecaoNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.SubCategoriaGuid))
                        {
                            Guid guidSubCategoria = Guid.Parse(retornoObjeto.SubCategoriaGuid);
                            SubCategoriaServico subCategoriaServico = new SubCategoriaServico(_context, _caminhoServidor, _guid, _token);

                            SubCategoria subCategoria = subCategoriaServico.BuscaOuCriacaoPorGuid(empresa, guidSubCategoria);
                            if (subCategoria != null)
                            {
                                objetoExiste.SubCategoriaID = subCategoria.ID;
                                objetoExiste.SubCategoriaNome = subCategoria.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.SubCategoriaID = null;
                            objetoExiste.SubCategoriaNome = "";
                        }
                        if (!string.IsNullOrEmpty(retornoObjeto.TamanhoGuid))
                        {
                            Guid guidTamanho = Guid.Parse(retornoObjeto.TamanhoGuid);
                            TamanhoServico tamanhoServico = new TamanhoServico(_context, _caminhoServidor, _guid, _token);                            
                            Tamanho tamanho = tamanhoServico.BuscaOuCriacaoPorGuid(empresa, guidTamanho);
                            if (tamanho != null)
                            {
                                objetoExiste.TamanhoID = tamanho.ID;
                                objetoExiste.TamanhoNome = tamanho.Nome;
                            }
                        }
                        else
                        {
                            objetoExiste.TamanhoID = null;
                            objetoExiste.TamanhoNome = "";
                        }
                        // Grade stores only its ID on the product; there is no name field to fill
                        // or clear.
                        if (!string.IsNullOrEmpty(retornoObjeto.GradeGuid))
                        {
                            Guid guidGrade = Guid.Parse(retornoObjeto.GradeGuid);
                            GradeServico gradeServico = new GradeServico(_context, _caminhoServidor, _guid, _token);
                            Grade grade = gradeServico.BuscaOuCriacaoPorGuid(empresa, guidGrade);
                            if (grade != null)
                                objetoExiste.GradeID = grade.ID;
                        }
                        else
                            objetoExiste.GradeID = null;
                        objetoExiste.NacionalFederal = retornoObjeto.NacionalFederal;
                        objetoExiste.ImportadosFederal = retornoObjeto.ImportadosFederal;
                        objetoExiste.Estadual = retornoObjeto.Estadual;
                        objetoExiste.Municipal = retornoObjeto.Municipal;
                        objetoExiste.TributacaoInteligente = retornoObjeto.TributacaoInteligente;
                        objetoExiste.ModoPreparo = retornoObjeto.ModoPreparo;
                        objetoExiste.Observacao = retornoObjeto.Observacao;
                        objetoExiste.TipoProducao = retornoObjeto.TipoProducao;
                        objetoExiste.ServicoCodigo = retornoObjeto.ServicoCodigo;
                        objetoExiste.ServicoCodigoTributacao = retornoObjeto.ServicoCodigoTributacao;
                        objetoExiste.ServicoDiscriminacao = retornoObjeto.ServicoDiscriminacao;
                        objetoExiste.ServicoAliquotaISS = retornoObjeto.ServicoAliquotaISS;
                        objetoExiste.ServicoAliquotaPIS = retornoObjeto.ServicoAliquotaPIS;
                        objetoExiste.ServicoAliquotaINSS = retornoObjeto.ServicoAliquotaINSS;
                        objetoExiste.ServicoAliquotaCSLL = retornoObjeto.ServicoAliquotaCSLL;
                        objetoExiste.ServicoAliquotaCOFINS = retornoObjeto.ServicoAliquotaCOFINS;
                        objetoExiste.ServicoAliquotaIR = retornoObjeto.ServicoAliquotaIR;
                        objetoExiste.TempoPreparo = retornoObjeto.TempoPreparo;
                        objetoExiste.EstoqueTipo = retornoObjeto.EstoqueTipo;
                        // Child collections are mirrored by GUID in two steps. First, rows whose
                        // GUID the server no longer sends are deleted through the context. Then
                        // incoming rows are matched by GUID and updated or added. The removal loop
                        // runs from the last index down, so the indexes still to be visited stay
                        // valid if a removal shrinks the collection.
                        for (int i = objetoExiste.ItemEstoque.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemEstoque.All(x => x.GUID != objetoExiste.ItemEstoque.ElementAt(i).GUID))
                                this._context.ItemEstoque.Remove(objetoExiste.ItemEstoque.ElementAt(i));
                        }
                        // Only stock rows missing locally are created. Rows already present are
                        // not touched here, keeping their establishment, sector and quantities.
                        // Qtde and Qtde1 are changed by the stock movement methods below.
                        foreach (ItemEstoque itemEstoque in retornoObjeto.ItemEstoque)
                        {
                            ItemEstoque itemEstoqueExiste = objetoExiste.ItemEstoque.FirstOrDefault(x => x.GUID == itemEstoque.GUID);
                            if (itemEstoqueExiste == null)
                            {
                                itemEstoqueExiste = new ItemEstoque();
                                itemEstoqueExiste.GUID = itemEstoque.GUID;
                                Guid estabelecimentoGuid = Guid.Parse(itemEstoque.EstabelecimentoGuid);

                                var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);

                                Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);                                
                                if (estabelecimento != null)
                                    itemEstoqueExiste.EstabelecimentoID = estabelecimento.ID;
                                // A missing establishment aborts the whole run with this message.
                                // Products saved earlier in this call stay saved, because each one
                                // was saved individually.
                                if (estabelecimento == null)
                                    throw new Exception("Problema ao sincronizar produto, por favor sincronize os estabelecimentos antes");
                                Guid setorGuid = Guid.Parse(itemEstoque.SetorGuid);
                                Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                                Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);                                
                                if (setor != null)
                                    itemEstoqueExiste.SetorID = setor.ID;
                                // The new row is added only when its sector resolved to a stored
                                // record with a database ID. Otherwise it is dropped without
                                // error, and the establishment ID already set on it goes nowhere.
                                if (itemEstoqueExiste.ID == 0 && setor != null && setor.ID != 0)
                                    objetoExiste.ItemEstoque.Add(itemEstoqueExiste);
                            }
                        }
                        if (objetoExiste.ItemPreco.Any())
                        {
                            for (int i = objetoExiste.ItemPreco.Count - 1; i >= 0; --i)
                            {
                                if (retornoObjeto.ItemPreco.All(x => x.GUID != objetoExiste.ItemPreco.ElementAt(i).GUID))
                                    this._context.ItemPreco.Remove(objetoExiste.ItemPreco.ElementAt(i));
                            }
                        }
                        // Prices are updated in place. A new price row is attached only when its
                        // Preco resolves, while an existing one keeps its old PrecoID if the
                        // lookup returns null.
                        foreach (ItemPreco itemPreco in retornoObjeto.ItemPreco)
                        {
                            ItemPreco itemPrecoViewModel = objetoExiste.ItemPreco.FirstOrDefault(x => x.GUID == itemPreco.GUID);
                            if (itemPrecoViewModel == null)
                                itemPrecoViewModel = new ItemPreco();
                            itemPrecoViewModel.GUID = itemPreco.GUID;
                            itemPrecoViewModel.Preco = itemPreco.Preco;
                            itemPrecoViewModel.LucroReal = itemPreco.LucroReal;
                            itemPrecoViewModel.Lucro = itemPreco.Lucro;
                            itemPrecoViewModel.PrecoMinimo = itemPreco.PrecoMinimo;
                            Guid precoGuid = Guid.Parse(itemPreco.PrecoGuid);
                            PrecoServico precoServico = new PrecoServico(_context, _caminhoServidor, _guid, _token);

                            Preco preco = precoServico.BuscaOuCriacaoPorGuid(empresa, precoGuid);                            
                            if (preco != null)
                                itemPrecoViewModel.PrecoID = preco.ID;
                            if (itemPrecoViewModel.ID == 0 && preco != null)
                                objetoExiste.ItemPreco.Add(itemPrecoViewModel);
                        }
                        for (int i = objetoExiste.ItemMedida.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemMedida.All(x => x.GUID != objetoExiste.ItemMedida.ElementAt(i).GUID))
                                this._context.ItemMedida.Remove(objetoExiste.ItemMedida.ElementAt(i));
                        }
                        foreach (ItemMedida itemMedida in retornoObjeto.ItemMedida)
                        {
                            ItemMedida itemMedidaExiste = objetoExiste.ItemMedida.FirstOrDefault(x => x.GUID == itemMedida.GUID);
                            if (itemMedidaExiste == null)
                            {
                                itemMedidaExiste = new ItemMedida();
                                itemMedidaExiste.GUID = itemMedida.GUID;
                            }
                            // A unit becomes principal only if the server marks it so and no other
                            // unit on the product, compared by GUID, is already principal. Order
                            // matters. With local A principal and incoming A not principal
                            // followed by B principal, A is cleared first and B becomes principal.
                            // With incoming B followed by A, both end false, because A still
                            // counted as principal when B was checked.
                            itemMedidaExiste.Principal = itemMedida.Principal && !objetoExiste.ItemMedida.Any(x => x.GUID != itemMedida.GUID && x.Principal) && itemMedida.Principal;
                            itemMedidaExiste.Fator = itemMedida.Fator;
                            Guid medidaGuid = Guid.Parse(itemMedida.MedidaGuid);
                            MedidaServico medidaServico = new MedidaServico(_context, _caminhoServidor, _guid, _token);
                            
                            Medida medida = medidaServico.BuscaOuCriacaoPorGuid(empresa, medidaGuid);
                            if (medida != null)
                                itemMedidaExiste.MedidaID = medida.ID;
                            if (itemMedidaExiste.ID == 0 && medida != null)
                                objetoExiste.ItemMedida.Add(itemMedidaExiste);
                        }
                        for (int i = objetoExiste.ItemFornecedor.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemFornecedor.All(x => x.GUID != objetoExiste.ItemFornecedor.ElementAt(i).GUID))
                                this._context.ItemFornecedor.Remove(objetoExiste.ItemFornecedor.ElementAt(i));
                        }
                        // The supplier is resolved first. If no person comes back, the entry is
                        // skipped entirely, so an existing supplier row keeps its old reference
                        // and is neither updated nor added.
                        foreach (ItemFornecedor itemFornecedor in retornoObjeto.ItemFornecedor)
                        {
                            Guid fornecedorGuid = Guid.Parse(itemFornecedor.FornecedorGuid);
                            var participanteServico = new Cadastro.ParticipanteServico(_context, _caminhoServidor, _guid, _token);
                            Pessoa pessoa = participanteServico.BuscaOuCriacaoPorGuid(empresa, fornecedorGuid);
                            
                            if (pessoa != null)
                            {
                                ItemFornecedor itemFornecedorViewModel = objetoExiste.ItemFornecedor.FirstOrDefault(x => x.GUID == itemFornecedor.GUID);
                                if (itemFornecedorViewModel == null)
                                    itemFornecedorViewModel = new ItemFornecedor();
                                itemFornecedorViewModel.GUID = itemFornecedor.GUID;
                                itemFornecedorViewModel.Referencia = itemFornecedor.Referencia;
                                itemFornecedorViewModel.FornecedorID = pessoa.ID;
                                if (itemFornecedorViewModel.ID == 0)
                                    objetoExiste.ItemFornecedor.Add(itemFornecedorViewModel);
                            }
                        }
                        for (int i = objetoExiste.ItemGrade.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemGrade.All(x => x.GUID != objetoExiste.ItemGrade.ElementAt(i).GUID))
                                this._context.ItemGrade.Remove(objetoExiste.ItemGrade.ElementAt(i));
                        }
                        // Grid quantities are matched by GUID. Row and column are looked up
                        // locally by GUID and are never created. The entry is attached as new even
                        // when row, column, establishment or sector fails to resolve, and any such
                        // ID stays at its prior or default value.
                        foreach (ItemGrade itemGrade in retornoObjeto.ItemGrade)
                        {
                            ItemGrade itemGradeViewModel = objetoExiste.ItemGrade.FirstOrDefault(x => x.GUID == itemGrade.GUID);
                            if (itemGradeViewModel == null)
                                itemGradeViewModel = new ItemGrade();
                            itemGradeViewModel.GUID = itemGrade.GUID;
                            itemGradeViewModel.Qtde = itemGrade.Qtde;
                            Guid linhaGuid = Guid.Parse(itemGrade.LinhaGuid);
                            GradeItem gradeItem = this._context.GradeItem.FirstOrDefault(x => x.GUID == linhaGuid);
                            if (gradeItem != null)
                                itemGradeViewModel.LinhaID = gradeItem.ID;
                            Guid colunaGuid = Guid.Parse(itemGrade.ColunaGuid);
                            GradeItem coluna = this._context.GradeItem.FirstOrDefault(x => x.GUID == colunaGuid);
                            if (coluna != null)
                                itemGradeViewModel.ColunaID = coluna.ID;
                            Guid itemEstoqueGuid = Guid.Parse(itemGrade.EstabelecimentoGuid);
                            var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);


                            Estabelecimento estalec = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemEstoqueGuid);
                            if (estalec != null)
                                itemGradeViewModel.EstabelecimentoID = estalec.ID;
                            Guid setorGuid = Guid.Parse(itemGrade.SetorGuid);
                            Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                            Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);
                            if (setor != null)
                                itemGradeViewModel.SetorID = setor.ID;
                            if (itemGradeViewModel.ID == 0)
                                objetoExiste.ItemGrade.Add(itemGradeViewModel);
                        }
                        for (int i = objetoExiste.ItemGTIN.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemGTIN.All(x => x.GUID != objetoExiste.ItemGTIN.ElementAt(i).GUID))
                                this._context.ItemGTIN.Remove(objetoExiste.ItemGTIN.ElementAt(i));
                        }
                        foreach (ItemGTIN itemGtin in retornoObjeto.ItemGTIN)
                        {
                            ItemGTIN itemGtinViewModel = objetoExiste.ItemGTIN.FirstOrDefault(x => x.GUID == itemGtin.GUID);
                            if (itemGtinViewModel == null)
                                itemGtinViewModel = new ItemGTIN();
                            itemGtinViewModel.GUID = itemGtin.GUID;
                            itemGtinViewModel.Principal = itemGtin.Principal;
                            itemGtinViewModel.Codigo = itemGtin.Codigo;
                            itemGtinViewModel.Tipo = itemGtin.Tipo;
                            // A barcode may be tied to a grid row and column. Blank GUIDs, or
                            // GUIDs with no local GradeItem, leave those IDs as they were.
                            if (!string.IsNullOrEmpty(itemGtin.GradeItemLinhaGuid))
                            {
                                Guid itemLinhaGuid = Guid.Parse(itemGtin.GradeItemLinhaGuid);

                                GradeItem gradeItemLinhaGtin = this._context.GradeItem.FirstOrDefault(x => x.GUID == itemLinhaGuid);
                                if (gradeItemLinhaGtin != null)
                                    itemGtinViewModel.GradeItemLinhaID = gradeItemLinhaGtin.ID;
                            }
                            if (!string.IsNullOrEmpty(itemGtin.GradeItemColunaGuid))
                            {
                                Guid itemColunaGuid = Guid.Parse(itemGtin.GradeItemColunaGuid);
                                GradeItem gradeItemColunaGtin = this._context.GradeItem.FirstOrDefault(x => x.GUID == itemColunaGuid);
                                if (gradeItemColunaGtin != null)
                                    itemGtinViewModel.GradeItemColunaID = gradeItemColunaGtin.ID;
                            }
                            if (itemGtinViewModel.ID == 0)
                                objetoExiste.ItemGTIN.Add(itemGtinViewModel);
                        }                        
                        for (int i = objetoExiste.ItemLote.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemLote.All(x => x.GUID != objetoExiste.ItemLote.ElementAt(i).GUID))
                                this._context.ItemLote.Remove(objetoExiste.ItemLote.ElementAt(i));
                        }
                        foreach (ItemLote itemLote in retornoObjeto.ItemLote)
                        {
                            ItemLote itemLoteViewModel = objetoExiste.ItemLote.FirstOrDefault(x => x.GUID == itemLote.GUID);
                            if (itemLoteViewModel == null)
                                itemLoteViewModel = new ItemLote();
                            itemLoteViewModel.GUID = itemLote.GUID;
                            itemLoteViewModel.Fabricacao = itemLote.Fabricacao;
                            itemLoteViewModel.Lote = itemLote.Lote;
                            itemLoteViewModel.Qtde = itemLote.Qtde;
                            itemLoteViewModel.Serie = itemLote.Serie;
                            // Blank expiry text clears the date; any other text is parsed with the
                            // current culture.
                            if (!string.IsNullOrEmpty(itemLote.DataVencimentoFormatado))
                                itemLoteViewModel.DataVencimento = new DateTime?(Convert.ToDateTime(itemLote.DataVencimentoFormatado));
                            else
                                itemLoteViewModel.DataVencimento = null;
                            Guid itemEstoqueGuid = Guid.Parse(itemLote.EstabelecimentoGuid);
                            var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                            Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemEstoqueGuid);
                            
                            if (estabelecimento != null)
                                itemLoteViewModel.EstabelecimentoID = estabelecimento.ID;
                            Guid setorGuid = Guid.Parse(itemLote.SetorGuid);
                            Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                            Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);                            
                            if (setor != null)
                                itemLoteViewModel.SetorID = setor.ID;
                            if (itemLoteViewModel.ID == 0)
                                objetoExiste.ItemLote.Add(itemLoteViewModel);
                        }
                        for (int i = objetoExiste.ItemSetorSaida.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemSetorSaida.All(x => x.GUID != objetoExiste.ItemSetorSaida.ElementAt(i).GUID))
                                this._context.ItemSetorSaida.Remove(objetoExiste.ItemSetorSaida.ElementAt(i));
                        }
                        // Exit sectors are attached as new only when the sector resolves, unlike
                        // the lot rows above.
                        foreach (ItemSetorSaida itemSetorSaida in retornoObjeto.ItemSetorSaida)
                        {
                            ItemSetorSaida itemSetorSaidaViewModel = objetoExiste.ItemSetorSaida.FirstOrDefault(x => x.GUID == itemSetorSaida.GUID);
                            if (itemSetorSaidaViewModel == null)
                                itemSetorSaidaViewModel = new ItemSetorSaida();
                            itemSetorSaidaViewModel.GUID = itemSetorSaida.GUID;
                            Guid itemEstoqueGuid = Guid.Parse(itemSetorSaida.EstabelecimentoGuid);
                            var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);

                            Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemEstoqueGuid);                            
                            if (estabelecimento != null)
                                itemSetorSaidaViewModel.EstabelecimentoID = estabelecimento.ID;
                            Guid setorGuid = Guid.Parse(itemSetorSaida.SetorGuid);
                            Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                            Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);                            
                            if (setor != null)
                                itemSetorSaidaViewModel.SetorID = setor.ID;
                            if (itemSetorSaidaViewModel.ID == 0 && setor != null)
                                objetoExiste.ItemSetorSaida.Add(itemSetorSaidaViewModel);
                        }
                        for (int i = objetoExiste.ItemTributo.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemTributo.All(x => x.GUID != objetoExiste.ItemTributo.ElementAt(i).GUID))
                                this._context.ItemTributo.Remove(objetoExiste.ItemTributo.ElementAt(i));
                        }
                        // Tax rows are mirrored by GUID, but their CFOP children are only updated
                        // or added here. CFOP rows that the server drops stay attached.
                        foreach (ItemTributo itemTributo in retornoObjeto.ItemTributo)
                        {
                            ItemTributo itemTributoViewModel = objetoExiste.ItemTributo.FirstOrDefault(x => x.GUID == itemTributo.GUID);
                            if (itemTributoViewModel == null)
                                itemTributoViewModel = new ItemTributo();
                            itemTributoViewModel.GUID = itemTributo.GUID;
                            itemTributoViewModel.Aliquota = itemTributo.Aliquota;
                            itemTributoViewModel.Modalidade = itemTributo.Modalidade;
                            itemTributoViewModel.Origem = itemTributo.Origem;
                            itemTributoViewModel.ReducaoBase = itemTributo.ReducaoBase;
                            itemTributoViewModel.STAliquota = itemTributo.STAliquota;
                            itemTributoViewModel.STMVA = itemTributo.STMVA;
                            itemTributoViewModel.STModalidade = itemTributo.STModalidade;
                            itemTributoViewModel.STReducaoBase = itemTributo.STReducaoBase;
                            itemTributoViewModel.STSomarIPIBase = itemTributo.STSomarIPIBase;
                            itemTributoViewModel.STTipo = itemTributo.STTipo;
                            itemTributoViewModel.Tipo = itemTributo.Tipo;
                            itemTributoViewModel.TributoTipo = itemTributo.TributoTipo;
                            Guid guidSituacaoTributaria = Guid.Parse(itemTributo.SituacaoTributariaGuid);
                            // The tax situation is only looked up locally. A missing one leaves
                            // SituacaoTributariaID as it was.
                            SituacaoTributaria situacaoTributaria = this._context.SituacaoTributaria.FirstOrDefault(x => x.GUID == guidSituacaoTributaria);
                            if (situacaoTributaria != null)
                                itemTributoViewModel.SituacaoTributariaID = situacaoTributaria.ID;
                            foreach (ItemTributoCFOP itemTributoCFOP in itemTributo.ItemTributoCFOP)
                            {
                                ItemTributoCFOP itemTributoCfopViewModel = itemTributoViewModel.ItemTributoCFOP.FirstOrDefault(x => x.GUID == itemTributoCFOP.GUID);
                                if (itemTributoCfopViewModel == null)
                                    itemTributoCfopViewModel = new ItemTributoCFOP();
                                itemTributoCfopViewModel.GUID = itemTributoCFOP.GUID;
                                itemTributoCfopViewModel.Principal = itemTributoCFOP.Principal;
                                Guid guidCfop = Guid.Parse(itemTributoCFOP.CfopGuid);
                                // CFOP is matched by GUID. When it is missing and the server
                                // embedded a CFOP object, a local CFOP is created by copying the
                                // server's ID, code and name, and it is saved at once. With
                                // neither, CFOPID keeps its previous value.
                                CFOP cfop = this._context.CFOP.FirstOrDefault(x => x.GUID == guidCfop);
                                if (cfop != null)
                                    itemTributoCfopViewModel.CFOPID = cfop.ID;
                                else if (itemTributoCFOP.CFOP != null)
                                {
                                    cfop = new CFOP();
                                    cfop.ID = itemTributoCFOP.CFOP.ID;
                                    cfop.Codigo = itemTributoCFOP.CFOP.Codigo;
                                    cfop.Nome = itemTributoCFOP.CFOP.Nome;
                                    this._context.CFOP.Add(cfop);
                                    ((System.Data.Entity.DbContext)_context).SaveChanges();
                                    itemTributoCfopViewModel.CFOPID = cfop.ID;
                                }
                                if (itemTributoCfopViewModel.ID == 0)
                                    itemTributoViewModel.ItemTributoCFOP.Add(itemTributoCfopViewModel);
                            }
                            if (itemTributoViewModel.ID == 0)
                                objetoExiste.ItemTributo.Add(itemTributoViewModel);
                        }
                        for (int i = objetoExiste.ItemTara.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemTara.All(x => x.GUID != objetoExiste.ItemTara.ElementAt(i).GUID))
                                this._context.ItemTara.Remove(objetoExiste.ItemTara.ElementAt(i));
                        }
                        // Every tare must resolve. A null result aborts the run with a message
                        // asking for the units of measure to be synchronized first.
                        foreach (ItemTara itemTara in retornoObjeto.ItemTara)
                        {
                            ItemTara itemTaraViewModel = objetoExiste.ItemTara.FirstOrDefault(x => x.GUID == itemTara.GUID);
                            if (itemTaraViewModel == null)
                                itemTaraViewModel = new ItemTara();
                            itemTaraViewModel.GUID = itemTara.GUID;
                            Guid taraGuid = Guid.Parse(itemTara.TaraGuid);
                            TaraServico taraServico = new TaraServico(_context, _caminhoServidor, _guid, _token);

                            Tara tara = taraServico.BuscaOuCriacaoPorGuid(empresa, taraGuid);                            
                            if (tara != null)
                                itemTaraViewModel.TaraID = tara.ID;
                            if (tara == null)
                                throw new Exception("Problema ao sincronizar produto, por favor sincronize as unidades de medidas antes");
                            if (itemTaraViewModel.ID == 0)
                                objetoExiste.ItemTara.Add(itemTaraViewModel);
                        }
                        for (int i = objetoExiste.ItemAmbienteImpressao.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemAmbienteImpressao.All(x => x.GUID != objetoExiste.ItemAmbienteImpressao.ElementAt(i).GUID))
                                this._context.ItemAmbienteImpressao.Remove(objetoExiste.ItemAmbienteImpressao.ElementAt(i));
                        }
                        // Print settings resolve four references, establishment, sector,
                        // environment and printer, each through its own service. The entry is
                        // attached as new whether or not those references resolve.
                        foreach (ItemAmbienteImpressao itemAmbienteImpressao in retornoObjeto.ItemAmbienteImpressao)
                        {
                            ItemAmbienteImpressao itemAmbienteImpressaoViewModel = objetoExiste.ItemAmbienteImpressao.FirstOrDefault(x => x.GUID == itemAmbienteImpressao.GUID);
                            if (itemAmbienteImpressaoViewModel == null)
                                itemAmbienteImpressaoViewModel = new ItemAmbienteImpressao();
                            itemAmbienteImpressaoViewModel.GUID = itemAmbienteImpressao.GUID;
                            itemAmbienteImpressaoViewModel.QtdeVias = itemAmbienteImpressao.QtdeVias;
                            Guid estabelecimentoGuid = Guid.Parse(itemAmbienteImpressao.EstabelecimentoGuid);
                            var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);

                            Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, estabelecimentoGuid);                            
                            if (estabelecimento != null)
                                itemAmbienteImpressaoViewModel.EstabelecimentoID = estabelecimento.ID;
                            Guid setorGuid = Guid.Parse(itemAmbienteImpressao.SetorGuid);
                            Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                            Models.Estoque.Setor setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);                            
                            if (setor != null)
                                itemAmbienteImpressaoViewModel.SetorID = setor.ID;
                            Guid ambienteGuid = Guid.Parse(itemAmbienteImpressao.AmbienteGuid);
                            Aeb.AmbienteServico ambienteServico = new Aeb.AmbienteServico(_context, _caminhoServidor, _guid, _token);

                            var ambiente = ambienteServico.BuscaOuCriacaoPorGuid(empresa, ambienteGuid);                            
                            if (ambiente != null)
                                itemAmbienteImpressaoViewModel.AmbienteID = ambiente.ID;
                            Guid impressoraGuid = Guid.Parse(itemAmbienteImpressao.ImpressoraGuid);
                            Configuracao.ImpressoraServico impressoraServico = new Configuracao.ImpressoraServico(_context, _caminhoServidor, _guid, _token);

                            var impressora = impressoraServico.BuscaOuCriacaoPorGuid(empresa, impressoraGuid);                            
                            if (impressora != null)
                                itemAmbienteImpressaoViewModel.ImpressoraID = impressora.ID;
                            itemAmbienteImpressaoViewModel.Modalidade = itemAmbienteImpressao.Modalidade;
                            if (itemAmbienteImpressaoViewModel.ID == 0)
                                objetoExiste.ItemAmbienteImpressao.Add(itemAmbienteImpressaoViewModel);
                        }
                        for (int i = objetoExiste.ItemEstabelecimento.Count - 1; i >= 0; --i)
                        {
                            if (retornoObjeto.ItemEstabelecimento.All(x => x.GUID != objetoExiste.ItemEstabelecimento.ElementAt(i).GUID))
                                this._context.ItemEstabelecimento.Remove(objetoExiste.ItemEstabelecimento.ElementAt(i));
                        }
                        // Establishment links hold only the resolved establishment ID; an
                        // unresolved one leaves it at its prior or default value.
                        foreach (ItemEstabelecimento itemEstabelecimento in retornoObjeto.ItemEstabelecimento)
                        {
                            ItemEstabelecimento itemEstabelecimentoViewModel = objetoExiste.ItemEstabelecimento.FirstOrDefault(x => x.GUID == itemEstabelecimento.GUID);
                            if (itemEstabelecimentoViewModel == null)
                                itemEstabelecimentoViewModel = new ItemEstabelecimento();
                            itemEstabelecimentoViewModel.GUID = itemEstabelecimento.GUID;
                            Guid itemEstoqueGuid = Guid.Parse(itemEstabelecimento.EstabelecimentoGuid);
                            var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);

                            Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemEstoqueGuid);                            
                            if (estabelecimento != null)
                                itemEstabelecimentoViewModel.EstabelecimentoID = estabelecimento.ID;
                            if (itemEstabelecimentoViewModel.ID == 0)
                                objetoExiste.ItemEstabelecimento.Add(itemEstabelecimentoViewModel);
                        }
                        // For ProdutoTipo 1 or 4, every composition row is deleted here. The
                        // second pass below rebuilds compositions only for types 5 to 8, so these
                        // two types end with none.
                        if (objetoExiste.ProdutoTipo == 1 || objetoExiste.ProdutoTipo == 4)
                        {
                            for (int i = objetoExiste.ItemComposicao.Count - 1; i >= 0; --i)
                                this._context.ItemComposicao.Remove(objetoExiste.ItemComposicao.ElementAt(i));
                        }
                        // A new product gets its inclusion date and GUID only here, so an existing
                        // product keeps its original inclusion date. The new product is added to
                        // the context just before the save.
                        if (objetoExiste.ID == 0)
                        {
                            objetoExiste.Inclusao = Convert.ToDateTime(retornoObjeto.InclusaoFormatado);
                            objetoExiste.GUID = retornoObjeto.GUID;
                            this._context.Item.Add(objetoExiste);
                        }
                        // Set before saving, so that a failing Save is reported under this
                        // product.
                        produtoAtual = "Código: " + objetoExiste.Codigo + " Descrição: " + objetoExiste.Nome;
                        // One save per product, so a later failure leaves this product stored.
                        // Add-ons and compositions are not touched in this loop; they wait for the
                        // second pass.
                        this._context.Save();
                        ++contador;
                    }

                    // Second pass over the same page, for product types 5, 6, 7 and 8. It runs
                    // after every product of the page was saved, so add-ons and compositions that
                    // point at products from the same page find them locally. Others are pulled
                    // from the server through BuscaOuCriacaoPorGuid. ToList takes a snapshot of
                    // the filtered items before the loop starts.
                    foreach (Item item in retornoObjetos.Where(x => x.ProdutoTipo == 7 || x.ProdutoTipo == 5 || x.ProdutoTipo == 6 || x.ProdutoTipo == 8).ToList())
                    {
                        Guid produtoGuid = Guid.Parse(item.GUID.ToString());
                        Item objetoExiste = this._context.Item.FirstOrDefault(x => x.GUID == produtoGuid);
                        // Normally found, because the first pass saved it. A new Item created here
                        // gets only its GUID before it is added below.
                        if (objetoExiste == null)
                            objetoExiste = new Item();
                        // Add-ons, their products and sub-items that the server no longer sends
                        // are not deleted. They are marked with Status Excluido, so their rows, and
                        // anything that points at them, stay in place.
                        for (int i = objetoExiste.ItemComplemento.Count - 1; i >= 0; --i)
                        {
                            if (item.ItemComplemento.All(x => x.GUID != objetoExiste.ItemComplemento.ElementAt(i).GUID))
                                objetoExiste.ItemComplemento.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                        }
                        // Add-ons are upserted by GUID together with their products, and those
                        // products' sub-items and per-establishment prices, in that nesting.
                        foreach (ItemComplemento itemComplemento in item.ItemComplemento)
                        {
                            ItemComplemento itemComplementoViewModel = objetoExiste.ItemComplemento.FirstOrDefault(x => x.GUID == itemComplemento.GUID);
                            if (itemComplementoViewModel == null)
                            {
                                itemComplementoViewModel = new ItemComplemento();
                                itemComplementoViewModel.GUID = itemComplemento.GUID;
                            }
                            // Status comes from the server, so an add-on marked Excluido earlier
                            // is revived when the server sends it again.
                            itemComplementoViewModel.Status = itemComplemento.Status;
                            itemComplementoViewModel.Ativo = itemComplemento.Ativo;
                            itemComplementoViewModel.Descricao = itemComplemento.Descricao;
                            itemComplementoViewModel.Nome = itemComplemento.Nome;
                            itemComplementoViewModel.Obrigatorio = itemComplemento.Obrigatorio;
                            itemComplementoViewModel.QtdeMaxima = itemComplemento.QtdeMaxima;
                            itemComplementoViewModel.QtdeMinima = itemComplemento.QtdeMinima;
                            itemComplementoViewModel.Fracionar = itemComplemento.Fracionar;
                            itemComplementoViewModel.QtdePartes = itemComplemento.QtdePartes;
                            itemComplementoViewModel.Sequencia = itemComplemento.Sequencia;
                            itemComplementoViewModel.EtapaObrigatoriaNaoNoIPOS = itemComplemento.EtapaObrigatoriaNaoNoIPOS;
                            itemComplementoViewModel.NaoMostrarValorClienteFinal = itemComplemento.NaoMostrarValorClienteFinal;
                            for (int i = itemComplementoViewModel.ItemComplementoProduto.Count - 1; i >= 0; --i)
                            {
                                if (itemComplemento.ItemComplementoProduto.All(x => x.GUID != itemComplementoViewModel.ItemComplementoProduto.ElementAt(i).GUID))
                                    itemComplementoViewModel.ItemComplementoProduto.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                            }
                            foreach (ItemComplementoProduto itemComplementoProduto in itemComplemento.ItemComplementoProduto)
                            {
                                ItemComplementoProduto complementoProdutoViewModel = itemComplementoViewModel.ItemComplementoProduto.FirstOrDefault(x => x.GUID == itemComplementoProduto.GUID);
                                if (complementoProdutoViewModel == null)
                                {
                                    complementoProdutoViewModel = new ItemComplementoProduto();
                                    complementoProdutoViewModel.GUID = itemComplementoProduto.GUID;
                                }
                                complementoProdutoViewModel.Status = itemComplementoProduto.Status;
                                complementoProdutoViewModel.NomeExibir = itemComplementoProduto.NomeExibir;
                                complementoProdutoViewModel.Preco = itemComplementoProduto.Preco;
                                complementoProdutoViewModel.EstoqueFator = itemComplementoProduto.EstoqueFator;
                                Guid complementoItemGuid = Guid.Parse(itemComplementoProduto.ItemGuid);
                                // Resolving the referenced product can fetch it from the server
                                // and run Sincroniza for it, reusing this context and the static
                                // progress fields. A null result leaves ItemID unchanged, but the
                                // row is still attached.
                                Item itemExiste = BuscaOuCriacaoPorGuid(empresa, complementoItemGuid);
                                if (itemExiste != null)
                                    complementoProdutoViewModel.ItemID = itemExiste.ID;
                                for (int i = complementoProdutoViewModel.ItemComplementoProdutoSubItem.Count - 1; i >= 0; --i)
                                {
                                    if (itemComplementoProduto.ItemComplementoProdutoSubItem.All(x => x.GUID != complementoProdutoViewModel.ItemComplementoProdutoSubItem.ElementAt(i).GUID))
                                        complementoProdutoViewModel.ItemComplementoProdutoSubItem.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                                }
                                foreach (ItemComplementoProdutoSubItem complementoProdutoSubItem in itemComplementoProduto.ItemComplementoProdutoSubItem)
                                {
                                    ItemComplementoProdutoSubItem subItemViewModel = complementoProdutoViewModel.ItemComplementoProdutoSubItem.FirstOrDefault(x => x.GUID == complementoProdutoSubItem.GUID);
                                    if (subItemViewModel == null)
                                    {
                                        subItemViewModel = new ItemComplementoProdutoSubItem();
                                        subItemViewModel.GUID = complementoProdutoSubItem.GUID;
                                    }
                                    Guid itemGuid = Guid.Parse(complementoProdutoSubItem.ItemGuid);
                                    Item itemSubItemExiste = BuscaOuCriacaoPorGuid(empresa, itemGuid);
                                    if (itemSubItemExiste != null)
                                        subItemViewModel.ItemID = itemSubItemExiste.ID;
                                    subItemViewModel.Status = complementoProdutoSubItem.Status;
                                    // A blank display name falls back to the referenced product's
                                    // name. When that product was not found, the previous name
                                    // stays.
                                    if (String.IsNullOrEmpty(complementoProdutoSubItem.NomeExibir))
                                    {
                                        if (itemSubItemExiste != null)
                                            subItemViewModel.NomeExibir = itemSubItemExiste.Nome;
                                    }
                                    else
                                        subItemViewModel.NomeExibir = complementoProdutoSubItem.NomeExibir;
                                    subItemViewModel.QtdeSaida = complementoProdutoSubItem.QtdeSaida;
                                    if (subItemViewModel.ID == 0)
                                        complementoProdutoViewModel.ItemComplementoProdutoSubItem.Add(subItemViewModel);
                                }
                                // Per-establishment prices of an add-on product are deleted
                                // outright when the server no longer sends them. The add-on levels
                                // above are only marked Excluido instead.
                                for (int i = complementoProdutoViewModel.ItemComplementoProdutoEstabelecimento.Count - 1; i >= 0; --i)
                                {
                                    if (itemComplementoProduto.ItemComplementoProdutoEstabelecimento.All(x => x.GUID != complementoProdutoViewModel.ItemComplementoProdutoEstabelecimento.ElementAt(i).GUID))
                                        this._context.ItemComplementoProdutoEstabelecimento.Remove(complementoProdutoViewModel.ItemComplementoProdutoEstabelecimento.ElementAt(i));
                                }
                                foreach (ItemComplementoProdutoEstabelecimento complementoProdutoEstabelecimento in itemComplementoProduto.ItemComplementoProdutoEstabelecimento)
                                {
                                    ItemComplementoProdutoEstabelecimento estabelecimentoViewModel = complementoProdutoViewModel.ItemComplementoProdutoEstabelecimento.FirstOrDefault(x => x.GUID == complementoProdutoEstabelecimento.GUID);
                                    if (estabelecimentoViewModel == null)
                                    {
                                        estabelecimentoViewModel = new ItemComplementoProdutoEstabelecimento();
                                        estabelecimentoViewModel.GUID = complementoProdutoEstabelecimento.GUID;
                                    }
                                    Guid itemEstoqueGuid = Guid.Parse(complementoProdutoEstabelecimento.EstabelecimentoGuid);
                                    var empresaServico = new Configuracao.EmpresaServico(_context, _caminhoServidor, _guid, _token);
                                    Estabelecimento estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, itemEstoqueGuid);
                                    if (estabelecimento != null)
                                        estabelecimentoViewModel.EstabelecimentoID = estabelecimento.ID;
                                    estabelecimentoViewModel.Preco = complementoProdutoEstabelecimento.Preco;
                                    estabelecimentoViewModel.Pausar = complementoProdutoEstabelecimento.Pausar;
                                    if (estabelecimentoViewModel.ID == 0)
                                        complementoProdutoViewModel.ItemComplementoProdutoEstabelecimento.Add(estabelecimentoViewModel);
                                }
                                if (complementoProdutoViewModel.ID == 0)
                                    itemComplementoViewModel.ItemComplementoProduto.Add(complementoProdutoViewModel);
                            }
                            if (itemComplementoViewModel.ID == 0)
                                objetoExiste.ItemComplemento.Add(itemComplementoViewModel);
                        }

                        // Composition rows are mirrored by GUID. New ones are attached only when
                        // the component product resolves, and an existing row whose product does
                        // not resolve keeps its old ProdutoID.
                        for (int i = objetoExiste.ItemComposicao.Count - 1; i >= 0; --i)
                        {
                            if (item.ItemComposicao.All(x => x.GUID != objetoExiste.ItemComposicao.ElementAt(i).GUID))
                                this._context.ItemComposicao.Remove(objetoExiste.ItemComposicao.ElementAt(i));
                        }
                        foreach (ItemComposicao itemComposicao in item.ItemComposicao)
                        {
                            ItemComposicao itemComposicaoViewModel = objetoExiste.ItemComposicao.FirstOrDefault(x => x.GUID == itemComposicao.GUID);
                            if (itemComposicaoViewModel == null)
                                itemComposicaoViewModel = new ItemComposicao();
                            itemComposicaoViewModel.GUID = itemComposicao.GUID;
                            itemComposicaoViewModel.Custo = itemComposicao.Custo;
                            itemComposicaoViewModel.Qtde = itemComposicao.Qtde;
                            itemComposicaoViewModel.CustoTotal = itemComposicao.CustoTotal;
                            itemComposicaoViewModel.ImprimirProducao = itemComposicao.ImprimirProducao;
                            Guid composicaoProdutoGuid = Guid.Parse(itemComposicao.ProdutoGuid);
                            Item itemExiste = BuscaOuCriacaoPorGuid(empresa, composicaoProdutoGuid);                            
                            if (itemExiste != null)
                            {
                                itemComposicaoViewModel.ProdutoID = itemExiste.ID;
                                if (itemComposicaoViewModel.ID == 0)
                                    objetoExiste.ItemComposicao.Add(itemComposicaoViewModel);
                            }
                        }
                        // Created here only when the first pass did not store the product. Apart
                        // from the children rebuilt above, no fields are copied from the server in
                        // this pass.
                        if (objetoExiste.ID == 0)
                        {
                            objetoExiste.GUID = item.GUID;
                            this._context.Item.Add(objetoExiste);
                        }
                        // A second save for each composite product, after its add-ons and
                        // compositions are rebuilt.
                        this._context.Save();
                    }
                    // Clearing the list makes the next page iteration fetch from the server. For a
                    // caller-supplied list the loop ends here anyway.
                    retornoObjetos = new List<Item>();
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Each exception is rethrown as a plain Exception that carries only text, so
                // callers lose the original type and stack. SQL and Entity Framework failures
                // attach the json argument, while the last handler attaches produtoAtual instead.
                // C# requires the specific handlers to come before catch (Exception).
                throw new Exception("Produto :" + ex.Message + " json: " + json);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                throw new Exception("Produto :" + InnerException.Exception((System.Exception)ex, false) + " json: " + json);
            }
            catch (DbUpdateException ex)
            {
                throw new Exception("Produto :" + InnerException.Exception((System.Exception)ex, false) + " json: " + json);
            }
            catch (Exception ex)
            {
                throw new Exception("Produto :" + produtoAtual + " Erro: " + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Fetches the product list for one GUID from the server without storing anything. The
        /// deserialized list is returned as it came, and BuscaOuCriacaoPorGuid passes it on to
        /// Sincroniza. Any failure, including a non-200 status, is rethrown with the prefix Produto
        /// (Sincroniza).
        /// </summary>
        public List<Item> SincronizaPorGuid(Empresa empresa, string guidProduto)
        {
            try
            {
                string parameter = string.Format("guid={0}&guidProduto={1}", _guid, guidProduto);
                RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaProduto/GetPorGuid?" + parameter);
                RestRequest request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                var response = restClient.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<List<Item>>(response.Content);
                throw new Exception(response.StatusDescription + " - " + response.Content);
            }
            catch (Exception ex)
            {
                throw new Exception("Produto (Sincroniza):" + InnerException.Exception(ex, false));
            }
        }

        /// <summary>
        /// Applies a batch of stock movements for one destination. For each entry it makes sure the
        /// product exists locally, fetching and synchronizing it when missing. It requires a local
        /// establishment, finds or creates the sector, adjusts the ItemEstoque balance for that
        /// product, establishment and sector, and records the Estoque movement by GUID. Everything
        /// is saved once at the end, and receipt is then confirmed. estabelecimentoID is only
        /// passed on to the confirmation log.
        /// </summary>
        public void AtualizaEstoque(List<AtualizarEstoqueViewModel> estoques, string destinoGuid, long estabelecimentoID)
        {
            try
            {
                // The first company in the local database is used for every lookup-or-create call
                // and for the confirmation log.
                Empresa empresa = _context.Empresa.FirstOrDefault();
                foreach (AtualizarEstoqueViewModel item in estoques)
                {
                    Guid itemGuid = Guid.Parse(item.ItemGuid);
                    Guid estabelecimentoGuid = Guid.Parse(item.EstabelecimentoGuid);
                    Guid setorGuid = Guid.Parse(item.SetorGuid);

                    // Read without tracking, because only the ID is needed.
                    Item produto = this._context.Item.AsNoTracking().FirstOrDefault(f => f.GUID == itemGuid);
                    if (produto == null)
                    {
                        string parameter = string.Format("guid={0}&guidProduto={1}", _guid, itemGuid);
                        RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaProduto/GetPorGuid?" + parameter);
                        RestRequest request = new RestRequest(Method.GET);
                        request.AddHeader("Content-Type", "application/json");
                        request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                        IRestResponse response = restClient.Execute(request);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            List<Item> retorno = JsonConvert.DeserializeObject<List<Item>>(response.Content);
                            // The missing product is synchronized and read back only when a local
                            // company exists.
                            if (empresa != null)
                            {
                                if (retorno.Any())
                                    Sincroniza(empresa, retorno);
                                // The missing product has just been synchronised, so it is read
                                // back and this entry carries on.
                                produto = this._context.Item.AsNoTracking().FirstOrDefault(f => f.GUID == itemGuid);
                                if (produto == null)
                                    throw new Exception("Produto não encontrado: " + itemGuid);
                            }
                        }
                        else
                        {
                            throw new Exception(response.StatusDescription + " - " + response.Content);
                        }
                    }

                    // Establishments are never created here. A missing one aborts the whole batch
                    // before the final save.
                    Estabelecimento estabelecimento = this._context.Estabelecimento.AsNoTracking().FirstOrDefault(f => f.GUID == estabelecimentoGuid);
                    if (estabelecimento == null)
                        throw new Exception("Estabelecimento não encontrada!");

                    Models.Estoque.Setor setor = this._context.Setor.AsNoTracking().FirstOrDefault(f => f.GUID == setorGuid);
                    // A missing sector is looked up or created through SetorServico; if the result
                    // is still null, the batch is aborted.
                    if (setor == null)
                    {
                        Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                        setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);
                        if (setor == null)
                            throw new Exception("Setor não encontrada!");
                    }

                    // Local is checked first because earlier entries of this batch may have added
                    // a balance row that is not saved yet. A database query alone would miss that
                    // row, and a second row would be created for the same product, establishment
                    // and sector.
                    var itemEstoque = this._context.ItemEstoque.Local.FirstOrDefault(f => f.ItemID == produto.ID && f.EstabelecimentoID == estabelecimento.ID && f.SetorID == setor.ID) ?? this._context.ItemEstoque.FirstOrDefault(f => f.ItemID == produto.ID && f.EstabelecimentoID == estabelecimento.ID && f.SetorID == setor.ID);

                    if (itemEstoque == null)
                    {
                        itemEstoque = new ItemEstoque();
                        itemEstoque.Inclusao = DateTime.Now;
                        itemEstoque.Edicao = DateTime.Now;
                        itemEstoque.GUID = Guid.NewGuid();
                        itemEstoque.ItemID = produto.ID;
                        itemEstoque.SetorID = setor.ID;
                        itemEstoque.EstabelecimentoID = estabelecimento.ID;
                    }

                    // Local function that captures itemEstoque and item, so the call inside the
                    // server re-read below changes the same balance row. Natureza 1 adds
                    // Quantidade to both Qtde and Qtde1, and -1 subtracts it from both. Any other
                    // value, including 0, changes nothing. Example: Qtde 10, Quantidade 3 and
                    // natureza -1 give 7.
                    void AplicaNatureza(short natureza)
                    {
                        if (natureza == 1)
                        {
                            itemEstoque.Qtde += item.Quantidade;
                            itemEstoque.Qtde1 += item.Quantidade;
                        }
                        else if (natureza == -1)
                        {
                            itemEstoque.Qtde -= item.Quantidade;
                            itemEstoque.Qtde1 -= item.Quantidade;
                        }
                    }
                    // The balance is adjusted with the incoming nature first. A 0 nature leaves it
                    // unchanged at this point.
                    AplicaNatureza(item.Natureza);

                    if (itemEstoque.ID == 0)
                    {
                        this._context.ItemEstoque.Add(itemEstoque);
                    }

                    // Movements are matched by GUID. The fields below are set only for a new
                    // movement. An existing movement only has its transaction GUIDs, Situacao and
                    // Edicao refreshed.
                    var estoque = this._context.Estoque.FirstOrDefault(e => e.GUID == item.Guid);
                    if (estoque == null)
                    {
                        estoque = new Models.Movimentacao.Estoque();
                        estoque.EmpresaID = estabelecimento.EmpresaID;
                        estoque.EstabelecimentoID = estabelecimento.ID;
                        estoque.GUID = item.Guid;

                        // A zero nature or a midnight timestamp is treated as incomplete data. The
                        // movement is then re-read from the server, and its nature and emission
                        // date replace the incoming ones before the record is stored. When the
                        // original nature was 0, the stock quantity is adjusted with the corrected one.
                        if (item.Natureza == 0 || item.Emissao.Contains("00:00"))
                        {
                            // Asks the server for this one movement by its GUID, together with the
                            // establishment's company GUID and its own GUID. The midnight test
                            // above is a substring match, so any emission text containing 00:00,
                            // such as a time of 14:00:00, also triggers this request.
                            string parameter = string.Format("guidEmpresa={0}&guidEstabelecimento={1}&guid={2}", estabelecimento.Empresa.GUID.ToString(), estabelecimento.GUID.ToString(), item.Guid);
                            RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaEstoque/ObterPorGuid?" + parameter);
                            RestRequest request = new RestRequest(Method.GET);
                            request.AddHeader("Content-Type", "application/json");
                            request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                            IRestResponse response = restClient.Execute(request);
                            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                GenericResult<List<AtualizarEstoqueViewModelResult>> movimentacoes = JsonConvert.DeserializeObject<GenericResult<List<AtualizarEstoqueViewModelResult>>>(response.Content);
                                // Only the first returned movement is used. When the result is
                                // unsuccessful or empty, the incoming nature and emission are
                                // kept, so a 0 nature stays 0 and the balance is left unchanged.
                                if (movimentacoes.Success && movimentacoes.Result.Any())
                                {
                                    var movimentacao = movimentacoes.Result[0];
                                    if (item.Natureza == 0)
                                        AplicaNatureza(movimentacao.Natureza);
                                    item.Natureza = movimentacao.Natureza;
                                    item.Emissao = movimentacao.Emissao;
                                }
                            }
                            else
                            {
                                throw new Exception(response.StatusDescription + " - " + response.Content);
                            }
                        }

                        estoque.Natureza = item.Natureza;
                        estoque.ItemID = produto.ID;
                        estoque.Qde = item.Quantidade;
                        estoque.Fator = item.Fator;
                        // Parsed with the current culture. Empty text throws FormatException, and
                        // a null gives DateTime.MinValue.
                        estoque.Emissao = Convert.ToDateTime(item.Emissao);
                        estoque.Inclusao = DateTime.Now;
                        estoque.SetorID = setor.ID;
                        estoque.Tipo = item.Tipo;

                        // The grid row and column must already exist locally. A missing one aborts
                        // the batch before the single save below.
                        if (!String.IsNullOrEmpty(item.LinhaGuid))
                        {
                            Guid linhaGuid = Guid.Parse(item.LinhaGuid);
                            var linha = this._context.GradeItem.AsNoTracking().FirstOrDefault(f => f.GUID == linhaGuid);
                            if (linha == null)
                                throw new Exception("Linha da grade não encontrada!");

                            estoque.LinhaID = linha.ID;
                        }

                        if (!String.IsNullOrEmpty(item.ColunaGuid))
                        {
                            Guid colunaGuid = Guid.Parse(item.ColunaGuid);
                            var coluna = this._context.GradeItem.AsNoTracking().FirstOrDefault(f => f.GUID == colunaGuid);
                            if (coluna == null)
                                throw new Exception("Coluna da grade não encontrada!");

                            estoque.ColunaID = coluna.ID;
                        }

                        estoque.Lote = item.Lote;
                        estoque.Fabricacao = item.Fabricacao;
                        estoque.Serie = item.Serie;

                        if (!String.IsNullOrEmpty(item.DataVencimento))
                        {
                            estoque.Vencimento = Convert.ToDateTime(item.DataVencimento);
                        }
                    }

                    if (!string.IsNullOrEmpty(item.TransacaoGuid))
                    {
                        estoque.TransacaoGUID = Guid.Parse(item.TransacaoGuid);
                    }

                    if (!string.IsNullOrEmpty(item.TransacaoPaiGuid))
                    {
                        estoque.TransacaoPaiGUID = Guid.Parse(item.TransacaoPaiGuid);
                    }

                    estoque.Situacao = item.Situacao;

                    estoque.Edicao = DateTime.Now;

                    if (estoque.ID == 0)
                        this._context.Estoque.Add(estoque);
                }

                // One save for the whole batch. An exception in any entry jumps to the catch
                // before this line, so this call does not write the batch's balance changes or
                // movements.
                _context.SaveChangesBasic();
                // Receipt is confirmed only after the save succeeded. Failures inside the
                // confirmation are logged rather than thrown.
                ConfirmaRecebimento(estoques, destinoGuid, estabelecimentoID, empresa);
            }
            catch (Exception ex)
            {
                throw new Exception("Produto :" + InnerException.Exception(ex, true));
            }
        }

        /// <summary>
        /// Tells the server that a batch arrived and logs the outcome. The batch is identified by
        /// the TransacaoPaiGuid of its first entry. An empty list or a blank parent transaction
        /// returns without any request or log. The server reply or any exception becomes a
        /// SincronizadorLog row with Situacao Ok or Erro, so the error path does not rethrow unless
        /// the logging itself fails.
        /// </summary>
        private void ConfirmaRecebimento(List<AtualizarEstoqueViewModel> estoques, string destinoGuid, long estabelecimentoID, Empresa empresa)
        {
            try
            {
                if (estoques == null || !estoques.Any())
                    return;

                // FirstOrDefault cannot return null here, because the list was checked for entries
                // just above.
                string transacaoPaiGuid = estoques.FirstOrDefault().TransacaoPaiGuid;

                if (String.IsNullOrEmpty(transacaoPaiGuid))
                    return;

                // empresa carries the service's own _guid, destino the caller's destination GUID,
                // and transacao the parent transaction.
                string parameter = string.Format("empresa={0}&destino={1}&transacao={2}", _guid, destinoGuid, transacaoPaiGuid);

                RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaMensageiro/SalvarMensageiroConfirmacao?" + parameter);
                RestRequest request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", string.Format("bearer {0}", _token));

                IRestResponse response = restClient.Execute(request);

                GenericSimpleResult simpleResult = new GenericSimpleResult();
                // Only a 200 reply is deserialized. Otherwise the status and body become the log
                // message, and the result keeps whatever Success a newly constructed
                // GenericSimpleResult has.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    simpleResult = JsonConvert.DeserializeObject<GenericSimpleResult>(response.Content);
                }
                else
                {
                    simpleResult.Message = response.StatusDescription + " - " + response.Content;
                }

                // Registrando LOG
                SincronizadorLog log = new SincronizadorLog();
                // The log uses the local company passed in and the caller's establishment ID.
                log.EmpresaID = empresa.ID;
                log.EstabelecimentoID = estabelecimentoID;

                if (simpleResult.Success)
                {
                    log.Situacao = (byte)Enumerador.Pdv.SincronizadorLogSituacao.Ok;
                    log.Mensagem = "Confirmado o recebimento da mensagem: " + transacaoPaiGuid;
                }
                else
                {
                    log.Mensagem = simpleResult.Message;
                    log.Situacao = (byte)Enumerador.Pdv.SincronizadorLogSituacao.Erro;
                }

                _context.SincronizadorLog.Add(log);
                // Saved through the SaveChanges overload that takes a Usuario, given a freshly
                // constructed instance.
                _context.SaveChanges(new Usuario());
            }
            catch (Exception ex)
            {
                // Registrando LOG
                SincronizadorLog log = new SincronizadorLog();
                log.EmpresaID = empresa.ID;
                log.EstabelecimentoID = estabelecimentoID;
                log.Mensagem = ex.Message;
                log.Situacao = (byte)Enumerador.Pdv.SincronizadorLogSituacao.Erro;

                _context.SincronizadorLog.Add(log);
                _context.SaveChanges(new Usuario());
            }
        }

        /// <summary>
        /// Applies stock movements for one given establishment. A null list makes it fetch that
        /// establishment's movements from the server, while an empty list fetches nothing and just
        /// saves. Unlike AtualizaEstoque, missing products are resolved through
        /// BuscaOuCriacaoPorGuid, zero natures are not re-read, inclusion dates come from the
        /// server, and no receipt is confirmed.
        /// </summary>
        public void AtualizaEstoqueMovimentacoes(List<AtualizarEstoqueViewModelResult> estoques, Estabelecimento estabelecimento)
        {
            try
            {
                Empresa empresa = _context.Empresa.FirstOrDefault();

                if (estoques == null)
                {
                    // Same endpoint as the single-movement re-read in AtualizaEstoque, but without
                    // a movement GUID. The company parameter here is the service's own _guid.
                    string parameter = string.Format("guidEmpresa={0}&guidEstabelecimento={1}", _guid, estabelecimento.GUID.ToString());
                    RestClient restClient = new RestClient(_caminhoServidor + "/api/SincronizaEstoque/ObterPorGuid?" + parameter);
                    RestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", string.Format("bearer {0}", _token));
                    IRestResponse response = restClient.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        GenericResult<List<AtualizarEstoqueViewModelResult>> movimentacoes = JsonConvert.DeserializeObject<GenericResult<List<AtualizarEstoqueViewModelResult>>>(response.Content);
                        // An unsuccessful result throws with the server's message. The outer catch
                        // wraps it again, so the prefix appears twice in the final message.
                        if (movimentacoes.Success)
                            estoques = movimentacoes.Result;
                        else
                          throw new Exception("Produto Atualiza estoque: " + movimentacoes.Message);
                    }
                    else
                    {
                        throw new Exception("Produto Atualiza estoque: " + response.StatusDescription + " - " + response.Content);
                    }
                }

                foreach (AtualizarEstoqueViewModelResult item in estoques)
                {
                    Guid itemGuid = Guid.Parse(item.ItemGuid);
                    Guid setorGuid = Guid.Parse(item.SetorGuid);

                    // Read without tracking. When the product is missing, BuscaOuCriacaoPorGuid
                    // fetches and synchronizes it, and a null result after that aborts the batch.
                    Item produto = this._context.Item.AsNoTracking().FirstOrDefault(f => f.GUID == itemGuid);
                    if (produto == null)
                    {
                        produto = BuscaOuCriacaoPorGuid(empresa, itemGuid);

                        if (produto == null)
                            throw new Exception("Produto não encontrado: " + itemGuid);
                    }

                    Models.Estoque.Setor setor = this._context.Setor.AsNoTracking().FirstOrDefault(f => f.GUID == setorGuid);
                    if (setor == null)
                    {
                        Estoque.SetorServico setorServico = new Estoque.SetorServico(_context, _caminhoServidor, _guid, _token);

                        setor = setorServico.BuscaOuCriacaoPorGuid(empresa, setorGuid);
                        if (setor == null)
                            throw new Exception("Setor não encontrada!");
                    }

                    // Local is checked before the database for the same reason as in
                    // AtualizaEstoque: a balance row added for an earlier entry may not be saved
                    // yet.
                    var itemEstoque = this._context.ItemEstoque.Local.FirstOrDefault(f => f.ItemID == produto.ID && f.EstabelecimentoID == estabelecimento.ID && f.SetorID == setor.ID) ?? this._context.ItemEstoque.FirstOrDefault(f => f.ItemID == produto.ID && f.EstabelecimentoID == estabelecimento.ID && f.SetorID == setor.ID);

                    if (itemEstoque == null)
                    {
                        itemEstoque = new ItemEstoque();
                        itemEstoque.Inclusao = DateTime.Now;
                        itemEstoque.Edicao = DateTime.Now;
                        itemEstoque.GUID = Guid.NewGuid();
                        itemEstoque.ItemID = produto.ID;
                        itemEstoque.SetorID = setor.ID;
                        itemEstoque.EstabelecimentoID = estabelecimento.ID;
                    }

                    // Same rule as AplicaNatureza: 1 adds, -1 subtracts, and any other value
                    // leaves Qtde and Qtde1 unchanged.
                    if (item.Natureza == 1)
                    {
                        itemEstoque.Qtde += item.Quantidade;
                        itemEstoque.Qtde1 += item.Quantidade;
                    }
                    else if (item.Natureza == -1)
                    {
                        itemEstoque.Qtde -= item.Quantidade;
                        itemEstoque.Qtde1 -= item.Quantidade;
                    }

                    if (itemEstoque.ID == 0)
                    {
                        this._context.ItemEstoque.Add(itemEstoque);
                    }

                    // Here the movement GUID arrives as text and is parsed. Guid.Parse throws on
                    // malformed text, which aborts the batch.
                    Guid guid = Guid.Parse(item.Guid);
                    var estoque = this._context.Estoque.FirstOrDefault(e => e.GUID == guid);
                    if (estoque == null)
                    {
                        estoque = new Models.Movimentacao.Estoque();
                        estoque.EmpresaID = estabelecimento.EmpresaID;
                        estoque.EstabelecimentoID = estabelecimento.ID;
                        estoque.GUID = guid;
                        estoque.Natureza = item.Natureza;
                        estoque.ItemID = produto.ID;
                        estoque.Qde = item.Quantidade;
                        estoque.Fator = item.Fator;
                        estoque.Situacao = item.Situacao;
                        estoque.Tipo = item.Tipo;

                        estoque.Edicao = DateTime.Now;
                        estoque.Emissao = Convert.ToDateTime(item.Emissao);
                        // The inclusion date is taken from the server rather than set to the
                        // current time.
                        estoque.Inclusao = Convert.ToDateTime(item.Inclusao);
                        estoque.SetorID = setor.ID;
                        if (!string.IsNullOrEmpty(item.TransacaoGUID))
                        {
                            estoque.TransacaoGUID = Guid.Parse(item.TransacaoGUID);
                        }

                        if (!String.IsNullOrEmpty(item.LinhaGuid))
                        {
                            Guid linhaGuid = Guid.Parse(item.LinhaGuid);
                            var linha = this._context.GradeItem.AsNoTracking().FirstOrDefault(f => f.GUID == linhaGuid);
                            if (linha == null)
                                throw new Exception("Linha da grade não encontrada!");

                            estoque.LinhaID = linha.ID;
                        }

                        if (!String.IsNullOrEmpty(item.ColunaGuid))
                        {
                            Guid colunaGuid = Guid.Parse(item.ColunaGuid);
                            var coluna = this._context.GradeItem.AsNoTracking().FirstOrDefault(f => f.GUID == colunaGuid);
                            if (coluna == null)
                                throw new Exception("Coluna da grade não encontrada!");

                            estoque.ColunaID = coluna.ID;
                        }

                        estoque.Lote = item.Lote;
                        estoque.Fabricacao = item.Fabricacao;
                        estoque.Serie = item.Serie;

                        if (!String.IsNullOrEmpty(item.DataVencimento))
                        {
                            estoque.Vencimento = Convert.ToDateTime(item.DataVencimento);
                        }
                    }

                    // Type, situation and edit time are refreshed for existing movements too. All
                    // other fields are written only when the movement is created.
                    estoque.Tipo = item.Tipo;
                    estoque.Situacao = item.Situacao;
                    estoque.Edicao = DateTime.Now;

                    if (estoque.ID == 0)
                        this._context.Estoque.Add(estoque);
                }

                // A single save for the whole batch, as in AtualizaEstoque.
                _context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception("Produto Atualiza estoque: " + InnerException.Exception(ex, true) );
            }
        }

        /// <summary>
        /// Returns the local product with this GUID, fetching and synchronizing it from the server
        /// when it is missing. It returns null when the server sends nothing or the sync does not
        /// store the product. Recursion through Sincroniza ends on cycles: if A is composed of B
        /// and B of A, syncing A saves A in the first pass. A's second pass then pulls B, and B's
        /// second pass, if any, finds A locally.
        /// </summary>
        public Item BuscaOuCriacaoPorGuid(Empresa empresa, Guid guid)
        {
            Item produto = _context.Item.FirstOrDefault(x => x.GUID == guid);

            if (produto != null)
                return produto;

            // The returned list is passed to Sincroniza as a single page, so any entries besides
            // the requested GUID are synchronized too.
            List<Item> produtos = SincronizaPorGuid(empresa, guid.ToString());
            //Criação da entidade em caso de não encontrar
            if (produtos.Any())
                Sincroniza(empresa, produtos.ToList());

            // Queried again so that the caller gets the tracked entity that Sincroniza stored, or
            // null.
            return _context.Item.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
