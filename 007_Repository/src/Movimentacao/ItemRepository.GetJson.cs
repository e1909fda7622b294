/*
 * Turns a list of Item entities into anonymous objects that a serializer can write out as JSON.
 * Each item's own fields are copied across, and each related entity is reduced to its GUID as a
 * string or to a small nested object. Each child collection is projected the same way, one level
 * or more deep. The whole result is a deferred LINQ query, so related entities are read and image
 * conversion runs only when the caller enumerates it, not when GetJson returns. The only state
 * shared between calls is the constant fallback image.
 */
using Infra;
using Models;
using Models.Movimentacao;
using Repository.Seguranca;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Repository.Movimentacao
{
    public partial class ItemRepository : GenericRepository<Item>
    {
        /// <summary>
        /// Base64 text returned as Imagem whenever an item has no image of its own. It is emitted
        /// exactly as stored, with no call to ImageToBase64, so changing this value changes every
        /// such item's output.
        /// </summary>
        private const string ImagemProdutoDefault = "iVBORw0KGgoAAAANSUhEUgAAAQQAAADCCAMAAACYEEwlAAAARVBMVEX////W1tampqajo6Pb29vT09Ph4eH8/Pzw8PDZ2dne3t74+Pi2trbo6OjQ0ND5+fnm5ubBwcGsrKzKysqvr6++vr61tbW9JYJMAAANT0lEQVR4nO1daYOrKgytVQSlLl1m/v9Pfa6tJGFRAe28e77duTOKh+SQhO1y+Yd/OBj8g6ObEh9cSlG1ZZ6VWTEgK8s8b4WQzdFNiwHORZVnCavrBKP/KctaIf+wXXBZ5QljjPj8JeqasSyv/iITsiotHw+pSErxl3joXKDzgFUcTOgM4ujG+4HsGNiMzjPE1/PAq2yTCSg8lOLoz9gDmW/zAsRDVn3r2CkyahzcSEPSfiENvKPAixV80H6bOIjSjyMswYqvokEUvq1g5qH9ltBB5v60AKJOqm+ggVdhjGAGK84/YArHyGhIIbr0cUIx/MyRh/zcA0XT2j+k+42izCvRJ87NXE5oGtn9oEswCycazmwMorBwwLq0qOpTZZ1j846MNkssosLq8xqDxQy6PMBxjGs6Imwp9zlHS2nMEliWi1W91+feBoNgdRvqQ3ZAmBhIynUMjJDm7Ks8nUu0hl7LNlcFuGhN1J5LH7mhbLSzQNRUBhrOxEKjVbE69yBgQhtBsPMIg9T2VOlJw7UhGMv9vGA3BC0HvRp6ewevNCEIy04hjzoOPMf4PKdtoS5OkFHRQyMLkPTKkjSGE7BA54wsCxLQ6RLUgz1C0M2qAr1OE5Vmh9oCqQeBzGBERdasjlRH0g4CB/WSDBqOswVJ9AoLHsU1OcECKwO/VQdOjo0RUtyKePFRURNVBIrjnJQU1aHE2Ag6eInTFEF1wAHZlKaMFKlDJJFMFNGLTZpgOZotNJgFlkQeIqSh5BOJBcIjIoujae0NiyRRhEdEFUdqqD6DR9QRZUGTMRzPAosXOXL7NFGkMQJ1RixXpDJaXPaJFC/gMSqSQ0j85gbVO1icVUbIMVkW47UXjvVIXjiKnSJFTThujVKARvMAdR+vcjxgRGGB4zJLBIfAYjRRjyuAUViQSKUjZNXI/sp5VEKrdOJMjWBZCG4KWBU/r0QeEWfAQnJUhH4jNL7ld2JdYFWEPS0cdkvo4ha0PXVEIiZIYiw2Q9YZOG6EWgz975gxAqlRUFNAQwP6xEPGCA4r0EFNARgCVcY4RB1h+FwHNAUUqhPvwrGjloVGVG2WZWW7f18HNMCApgAVgQxL3GJHLpL77+N6TdP0er0+bs99i7eRnwYzBfgmXVSCy05Vo/aMYLfr8PUzOi4ed8NEtigT84IPyHywShtcRKVN2CzqKO4TA+kb479+dWFO/ehZMgWgrh20G+DDDLUsHEF/WJD3yQbS133Gz2P60YP0sOf0vyYWoPkFCtlhoGSyOIKF0dZ5cp0pWP5985z94gd7s5j/72aQuwZaXxhpBBGz0eB06sjvsxI8wMdOvU0ZQ6n7GwUgWg0zSsI1apYSjiZeSOZefcLHv94imYD/Kt4Savow2L4g0ggrizamNeqYTN4A28hv70+FBGVOlgBVIcSsHKiqMVLIq+Q5CN3QWKLuOPx4HApg7MB/PkNmersv8fv+j+kHT3K4BKFciFwSWBtRMGmSxzzijV2m8YihY9Ma/vXbHZSxcx4/wc+vN/x+OBMQoMIEvQH1RftadOXDVHcs+l95gQcUy9jJjvR6R/IP4hj//gBrzEh2cjUCHG2hRHWoav7g9Ka0MX+s4uCKHnBBdQX/mVtjcbgWdGQ6KjkRQfc/7tUxfTyzctwGViY/6+xgYgHaApAt7+MD8Aa4LEeijpxtwaQLpN+vYAEOsyCcY77jJYs3PPFX6NSxXo6UOwHska8cxVcCKC/0BmwIV5s6JsRfrAUyBZtw7QNYxo1Ki2S/6mzBHwsP0EwwO+a59g6eDodgwhsGFqzquBMptEggCn4nhdXeRJOtN833zCxo8ojdLKDgG5DgN1KwPPxX20qjOmZ7WUihSQKj8xopgGQdhrxaS9Cr4yite3UBWQJY8etVGYGvoSxaT8I1fWnU8cPCxjCBIsHW0D0AuoiszEDCO2qCJIxPqdo2L56g7LqdBDgv6VMZQdUGBSEmErTquHyMbJ+PLZEzTmFUp/OpjKAb0aONJGjVUQ25ePlaTQMmQZ368VpTAM1HMbmZBIs6Ll6z1howCWpU53PhVKO2Hc9xWUhwZkHcV1YVLCT4HB6kbeCxkdCxMLiQURcG1KtYwCSA/vIYOIPqHbYxKwmzLqC1ZqjyUa5hAZMAij8eN44Km9rYSdDGC5iFXSRcgpEAwoRNJEwsEJk1fNyKlIIgQX2+xzEShAn4wS4kuLOgyUkdSVBcNxgJRBXXiYS3OkISIAvNrysLBAltKBJssZIrCbfpcbaRsvJHgrdoCSgusRTGjYR3SdAaL7iGCwQJVhE/loRPRdAaNQlvJHgLGSEJ+DfcLOHzodzmEY7zEF9HQvqz/AuLOsK5nD9DghrCauqOE8ga/h8gQV1c0BA7hpa/4OYPX0fCL9BTszq6pRDfRkJ6R3+Fd+58WBDWBx5MwqYhMmXoscSJbW8W5Mv6xLgkACnfSAKxcASPlG8WuHYqYx0J/uprPsJmeiUmWsXxbrVb/BUvbPaSQGmWo2rV8eQk+LQEvUdsJSFYPaGlWrmWBE3NU6eObCsJql35I8FLeU27og5vO3ZmIWZ5zUOhFS9c/EATOzqwYC20elzmvb/kDvMnteEadbSzQJTc1XVFHkvuoJhfrp586QFXbxpZGD3COgkRc/IFTMNhR3PKIg3BG3EcwcjCahLUwrjX8wvAqmE04e1Egl4U9COlxRaIWelwE7K7puZnwDQSsABJqB10AZNQhgoT9i3S+LTYuOyco3NZmN0W8CINm83uwI7lOosW/xrfofWINSSEXK6zfeGW0mRLm3TqaFgQhRZuqQ31u6QVGCp0Ncd5h4c5dEH7vidd0LOASAi5hA/ojfNiTthmXF1SgE+JsURNcRdzWpb1OpJgdQhciTezAEmA2z78LuuFOwkAxa4kXK+WjavEiUEmj4AkAEnwvMAb7CSAQYg7CcYNz5e1LEASAm99AXYKHu9OwvVqaRmOFwwsABICb/qwbP9ZQwLaAAuA8wh91ARIgLu5fW//MW8EW0MCuSd8+v7hsbrZWoIFQILZXD3A6G6rSLimD/LUAd6+0l+aBV28oJIAz1Dwf5gLPHdO+Qzn9TUfGuB1ODL7uaZdaN0/F3kE0+iCSkLwzaHmnZfrLGFo/vW2uAdDZPfHdJzGq6FY0KijUsKOsE0YLqJXKivu680WH9B99evn/nz+/C53PKRDBQqfgErqgrIHCm5WC3GAgunogGo9B28m4E6HaaWfU/VVyUsjHB1gPESCO02fuhKjUUdsC8okL2xfmGMZTceJOE2VrGQBOgTWBWXdB6h+BTqKD563pRwMs3Z8MLMwVqaROoKRUjEEeLBMoDuBYFCqmIK4+mWh/wRLxU1NzGH+GerEN3jYlDJIiy17mAwsDB5hGiPUjdJQETxn0YsXwY5R9Ff8+DSGURfw/VezR6QPNQWBHRTutFpgcvC2mfb+AKeh7ME0UsIenmZrn6ruoTv6wp1FaD2KUFZl5gvFEA02+MYj6vsgVyFPpXQ4lNI3dBG0gpiHUuIzkmOcPaoZKZe/AoeRsOdXQ6EKf1C0vgb9AZrUDmkItiOLA4G40kP5SiRVeO2AX6BMP8aRxGZdQHM2wW9mMx1jHg666usAdDJueOtE/hflmhVd7Hg55EB7HDZGObufS83cFHGVcYzboNCNL92IFePAdloXjrnkgsrzZRyPoHThoOtOCG0MfqHCCHzzkkCjY6SLb+Aa6oGFKHdQESMlMo5o188TUp1HYQGrI2pIvNvh8LVokW4vtbEQ8Vo06tQkFuNKD/qyzGUrot6biXvkwCtDP4h7jyxxaWasm2wNt/PFvlGYuJoukkfwQnNza/TrU+mLdCPFKRqPiH+RLn17aOhEfgQRL/SIFSEoIEio48Rr6I6+JGqEsASckRptMnx/8DNds665Vzk0Cw3lh3AKJCIEbk3nEmHlUeJkMolU2dGAvGecZQFlGt9fO7wxyl2tOmguVw4lUhKXUI62gx5kzyR1mDG7qmnOD7WDHqQuJCxA5RFPUY+vKg7nQKMLvZ/6HSaIuyin9xzsCyM0usCS3J9PcEEOCodr4gd0vNDDFw2CFsQDYyQMXPufUfugQWcFp+LgQh2++kYJVzGvQ0MlCjMHh+RMWnBcgf4gqzabg4BrkRSci4OLbqiceqwzhw36JStjXbU8iSQuITODMXQqnq/jQVY5nlVYIHCKshlUsWnJA3P1i0a0GbM87HSuMEMv43PT66SshOS6GVzOG9kRkJhsaqAzP6ErzGgsxjB8QZIUZV4JIWTT8AlN9/FCVHlmqCUvcFozGCHMsyMKF0lRvBctzj9ywZnNYASn80pvYBEKeB4gc03G64OCJM7khgcIQwD5P6Hg0id9pbOHu1NQ7LuFPD64s0I649soGCCsSyr+PAU9pDnydUYXap5+VDSgqXTlEHcGkvwrBkUjZLVDHViRi2/1AxVcbLSHP8PAhMZcG0Co6201iLODDyWC2hZOsrrLufMqyirZY8B5nyrSVHQ/rDsPaMUf/v4lmj5vLvMyKwZkZVnm3deLfTXZ7wT/4Oim/MM/DPgPXeGpmiPwNl8AAAAASUVORK5CYII=";

        /// <summary>
        /// Returns object, so callers can only serialize or reflect over it. The property names of
        /// the anonymous types below become the output keys, so renaming any of them changes the
        /// contract with whatever consumes the result. A null objetos makes Select throw
        /// ArgumentNullException, and an empty list gives an empty sequence. empresaGuid is used
        /// only to resolve image files. Optional relations such as GrupoTributacao, NCM, NBS, Cest,
        /// Categoria, Cor, Fabricante, Marca, Secao, SubCategoria, Tamanho, GeneroFiscal and Grade
        /// are null-checked. A missing one yields "" for its GUID or Codigo field, and null for the
        /// nested NCM, NBS and Cest objects. An item whose Imagem is null, empty or exactly
        /// "produtodefault.png" gets ImagemProdutoDefault. Any other file name is passed with
        /// empresaGuid to Infra.Resource.Imagem.ImageToBase64, once per item, at enumeration time.
        /// </summary>
        public object GetJson(List<Item> objetos, string empresaGuid)
           => objetos.Select(i => new
                     {
                         i.ID
                         , i.Codigo
                         , i.GUID
                         , i.EmpresaID
                         , i.Status
                         , i.Nome
                         , i.Tipo
                         , i.QuantidadeFracionada
                         , i.ProduzidoHora
                         , i.Lote
                         , i.Balanca
                         , i.EditarPreco
                         , i.Comissionado

                         , i.GrupoTributacaoID
                         , i.GrupoTributacaoNome
                         , GrupoTributacaoGUID = i.GrupoTributacao != null ? i.GrupoTributacao.GUID.ToString() : ""

                         , i.Descricao
                         , Imagem = string.IsNullOrEmpty(i.Imagem) || i.Imagem == "produtodefault.png" ? ImagemProdutoDefault : Infra.Resource.Imagem.ImageToBase64(empresaGuid, i.Imagem)
                         , i.ProdutoTipo

                         , i.NCMID
                         , NCM = i.NCM != null ? new { i.NCM.Codigo, i.NCM.ID, i.NCM.Nome } : null
                         , i.NCMNome
                         , NCMCodigo = i.NCM != null ? i.NCM.Codigo : ""

                         , i.NBSID
                         , i.NBSNome
                         , NBSGUID = i.NBS != null ? i.NBS.GUID.ToString() : ""
                         , NBS = i.NBS != null ? new { i.NBS.Codigo, i.NBS.ID, i.NBS.Nome } : null

                         , i.Genero
                         , i.GeneroFiscalID
                         , i.GeneroFiscalNome
                         , GeneroFiscalGUID = i.GeneroFiscal != null ? i.GeneroFiscal.GUID.ToString() : ""

                         , i.Custo
                         , i.LucroReal
                         , i.LucroPercentual


                         , i.DisponivelParaVenda
                         , i.Minimo
                         , i.Maximo
                         , i.PesoLiquido
                         , i.PesoBruto
                         , i.Altura
                         , i.Largura
                         , i.Comprimento
                         , i.Cubagem
                         , i.CestID
                         , CestCodigo = i.Cest != null ? i.Cest.Codigo : ""
                         , CestDescricao = i.Cest != null ? i.Cest.Descricao : ""
                         , CestGUID = i.Cest != null ? i.Cest.GUID.ToString() : ""
                         , Cest = i.Cest != null ? new { i.Cest.Codigo, i.Cest.ID, i.Cest.Descricao } : null
                         , i.CategoriaID
                         , CategoriaGUID = i.Categoria != null ? i.Categoria.GUID.ToString() : ""
                         , i.CategoriaNome
                         , i.CorID
                         , i.CorNome
                         , CorGUID = i.Cor != null ? i.Cor.GUID.ToString() : ""
                         , i.FabricanteID
                         , i.FabricanteNome
                         , FabricanteGUID = i.Fabricante != null ? i.Fabricante.GUID.ToString() : ""
                         , i.MarcaID
                         , i.MarcaNome
                         , MarcaGUID = i.Marca != null ? i.Marca.GUID.ToString() : ""
                         , i.SecaoID
                         , i.SecaoNome
                         , SecaoGUID = i.Secao != null ? i.Secao.GUID.ToString() : ""
                         , i.SubCategoriaID
                         , i.SubCategoriaNome
                         , SubCategoriaGUID = i.SubCategoria != null ? i.SubCategoria.GUID.ToString() : ""
                         , i.TamanhoID
                         , i.TamanhoNome
                         , TamanhoGUID = i.Tamanho != null ? i.Tamanho.GUID.ToString() : ""
                         , i.NacionalFederal
                         , i.ImportadosFederal
                         , i.Estadual
                         , i.Municipal
                         , i.TributacaoInteligente
                         , i.ModoPreparo
                         , i.Observacao
                         , i.TipoProducao
                         , i.GradeID
                         , GradeGUID = i.Grade != null ? i.Grade.GUID.ToString() : ""
                         , i.Ativo

                         , i.ServicoCodigo
                         , i.ServicoCodigoTributacao
                         , i.ServicoDiscriminacao
                         , i.ServicoAliquotaISS
                         , i.ServicoAliquotaPIS
                         , i.ServicoAliquotaINSS
                         , i.ServicoAliquotaCSLL
                         , i.ServicoAliquotaCOFINS
                         , i.ServicoAliquotaIR

                         , i.TempoPreparo
                         , i.APartirDe
                         , i.ImprimirProdutoMontagemSeparado
                         , i.ImprimirProdutoMontagemSeparadoDiferenca

                         , i.EstoqueTipo

                         , ItemComplemento = (from x in i.ItemComplemento
                                              select new
                                              {
                                                  // Each complement group carries its own ID, its
                                                  // parent ItemID and its ordering and quantity limits
                                                  // (Sequencia, QtdeMinima, QtdeMaxima). Under it sits
                                                  // the list of products that may be chosen in that
                                                  // group. The from/select here is itself deferred, so
                                                  // nothing under ItemComplemento is read until the
                                                  // serializer walks into it. If i.ItemComplemento is
                                                  // null, that enumeration throws instead of producing
                                                  // an empty list.
                                                  x.ID
                                                  , x.ItemID
                                                  , x.GUID

                                                  , x.Ativo
                                                  , x.Descricao
                                                  , x.Nome
                                                  , x.Obrigatorio
                                                  , x.QtdeMaxima
                                                  , x.QtdeMinima
                                                  , x.Sequencia

                                                  , x.Status

                                                  , x.EtapaObrigatoriaNaoNoIPOS
                                                  , x.NaoMostrarValorClienteFinal

                                                  , ItemComplementoProduto = (from y in x.ItemComplementoProduto
                                                                              select new
                                                                              {
                                                                                  // One selectable product inside a complement group.
                                                                                  // ItemID and ItemGUID both identify the product it
                                                                                  // points to. ItemGUID reads y.Item directly, so
                                                                                  // every ItemComplementoProduto needs its Item
                                                                                  // present when enumerated. EstoqueFator and Preco
                                                                                  // are copied unchanged. The two inner queries are
                                                                                  // not wrapped in parentheses, but that changes
                                                                                  // nothing: they are still lazy sequences nested in
                                                                                  // the anonymous object.
                                                                                  y.ID
                                                                                  , y.ItemComplementoID
                                                                                  , y.GUID
                                                                                  , y.NomeExibir
                                                                                  , y.Preco
                                                                                  , EstoqueFator = y.EstoqueFator
                                                                                  , ItemID = y.ItemID
                                                                                  , y.Status
                                                                                  , ItemGUID = y.Item.GUID.ToString()
                                                                                  , ItemComplementoProdutoEstabelecimento = from z in y.ItemComplementoProdutoEstabelecimento
                                                                                                                            select new
                                                                                                                            {
                                                                                                                                // Per-establishment settings for this complement
                                                                                                                                // product: a Pausar flag and an
                                                                                                                                // establishment-specific Preco. EstabelecimentoGUID
                                                                                                                                // dereferences z.Estabelecimento with no null check,
                                                                                                                                // so each row must have its Estabelecimento present.
                                                                                                                                z.ID
                                                                                                                                , z.GUID
                                                                                                                                , EstabelecimentoGUID = z.Estabelecimento.GUID.ToString()
                                                                                                                                , z.Pausar
                                                                                                                                , z.Preco
                                                                                                                            }
                                                                                  , ItemComplementoProdutoSubItem = from z in y.ItemComplementoProdutoSubItem
                                                                                                                    select new
                                                                                                                    {
                                                                                                                        // Sub-items consumed when the complement product is
                                                                                                                        // chosen, each with a QtdeSaida amount and its own
                                                                                                                        // NomeExibir. The referenced item is exposed only by
                                                                                                                        // GUID, which requires z.Item to be present for
                                                                                                                        // every row.
                                                                                                                        z.ID
                                                                                                                        , z.GUID
                                                                                                                        , ItemGUID = z.Item.GUID.ToString()
                                                                                                                        , QtdeSaida = z.QtdeSaida
                                                                                                                        , z.Status
                                                                                                                        , NomeExibir = z.NomeExibir
                                                                                                                    }

                                                                              })
                                              })


                         , ItemComposicao = (from x in i.ItemComposicao
                                             select new
                                             {
                                                 // Composition rows list the component products of
                                                 // this item with Qtde, unit Custo and CustoTotal,
                                                 // all copied as stored and not recomputed here.
                                                 // ProdutoGUID is taken as the GUID value without
                                                 // ToString, unlike the other GUID fields in this
                                                 // method, so how it is written depends on the
                                                 // serializer. x.Produto must be present for each
                                                 // row.
                                                 x.ID
                                                  ,
                                                 x.ItemID
                                                  , x.GUID

                                                  , x.Custo
                                                  , x.Qtde
                                                  , x.CustoTotal

                                                  , x.ImprimirProducao

                                                  , x.ProdutoID
                                                  , ProdutoGUID = x.Produto.GUID
                                             })

                         , ItemPreco = (from x in i.ItemPreco
                                        select new
                                        {
                                            // Price entries of the item. PrecoFormatado uses the
                                            // standard "N" numeric format, which adds group
                                            // separators and, by default, the culture's number of
                                            // decimals under the current thread culture. For
                                            // example, 1234.5 becomes "1,234.50" under en-US and
                                            // "1.234,50" under pt-BR. PrecoGUID is read through
                                            // the Preco1 navigation, which must be present. Lucro,
                                            // LucroReal and PrecoMinimo are passed through as
                                            // stored.
                                            x.ID
                                                 ,
                                            x.ItemID
                                                 , x.GUID
                                                 , x.Preco
                                                 , x.Lucro
                                                 , x.LucroReal
                                                 , PrecoFormatado = x.Preco.ToString("N")
                                                 , x.PrecoID
                                                 , PrecoGUID = x.Preco1.GUID.ToString()
                                            , x.PrecoMinimo
                                        })

                         , ItemMedida = (from x in i.ItemMedida
                                         select new
                                         {
                                             // Units of measure attached to the item, with a
                                             // Principal flag and a conversion Fator. The unit's
                                             // Nome is exposed under the key MedidaUnidadeMedida,
                                             // and its GUID is exposed alongside MedidaID. Both
                                             // read x.Medida directly, so each row needs its
                                             // Medida present.
                                             x.ID
                                                  ,
                                             x.ItemID
                                                  , x.GUID
                                                  , x.Principal
                                                  , x.MedidaID
                                                  , MedidaUnidadeMedida = x.Medida.Nome
                                                  , x.Fator
                                                  , MedidaGUID = x.Medida.GUID.ToString()
                                         })

                         , ItemFornecedor = (from x in i.ItemFornecedor
                                             select new
                                             {
                                                 // Supplier links of the item, each with the
                                                 // supplier's own Referencia code for it.
                                                 // FornecedorGUID requires x.Fornecedor to be present
                                                 // on every row.
                                                 x.ID
                                                  ,
                                                 x.ItemID
                                                  , x.GUID
                                                  , x.FornecedorID
                                                  , x.Referencia
                                                  , FornecedorGUID = x.Fornecedor.GUID.ToString()
                                             })

                         , ItemGrade = (from x in i.ItemGrade
                                        select new
                                        {
                                            // Grid stock rows: a quantity per row and column
                                            // combination, establishment and sector. Linha,
                                            // Coluna, Estabelecimento and Setor are all
                                            // dereferenced without checks, so a row missing any of
                                            // them fails during enumeration while the rest of the
                                            // output is being written.
                                            x.ID
                                                 , x.ItemID
                                                 , x.GUID
                                                 , x.ColunaID
                                                 , x.EstabelecimentoID
                                                 , x.LinhaID
                                                 , x.Qtde
                                                  , x.SetorID


                                                  , LinhaGUID = x.Linha.GUID.ToString()
                                                  , ColunaGUID = x.Coluna.GUID.ToString()
                                                  , EstabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                                                  , SetorGUID = x.Setor.GUID.ToString()

                                        })

                         , ItemGTIN = from x in i.ItemGTIN
                                      select new
                                      {
                                          // Barcode entries of the item. Unlike most child rows
                                          // here, the grid row and column references are optional.
                                          // A GTIN not tied to a grid cell gets "" for
                                          // GradeItemLinhaGUID and GradeItemColunaGUID, not null.
                                          // Principal and Tipo are copied unchanged.
                                          x.ID
                                                  , x.ItemID
                                                  , x.GUID

                                                  , x.Codigo
                                                  , x.Principal
                                                  , x.Tipo

                                                  , GradeItemLinhaGUID = x.GradeItemLinha != null ? x.GradeItemLinha.GUID.ToString() : ""
                                                  , GradeItemColunaGUID = x.GradeItemColuna != null ? x.GradeItemColuna.GUID.ToString() : ""
                                      }
                         , ItemLote = (from x in i.ItemLote
                                       select new
                                       {
                                           // Lot and serial rows per establishment and sector.
                                           // DataVencimentoFormatado is taken from the entity
                                           // already formatted, so its format is decided there and
                                           // not in this projection. EstabelecimentoGUID and
                                           // SetorGUID require both relations to be present.
                                           x.ID
                                                  ,
                                           x.ItemID
                                                  , x.GUID
                                                  , x.EstabelecimentoID
                                                  , x.Fabricacao
                                                  , x.Lote
                                                  , x.Qtde
                                                  , x.Serie
                                                  , x.SetorID
                                                  , DataVencimentoFormatado = x.DataVencimentoFormatado
                                                  , EstabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                                                  , SetorGUID = x.Setor.GUID.ToString()
                                       })

                         , ItemSetorSaida = (from x in i.ItemSetorSaida
                                             select new
                                             {
                                                 // Output sector per establishment for this item,
                                                 // exposed both as IDs and as GUIDs. Both
                                                 // Estabelecimento and Setor must be present on each
                                                 // row for the GUID reads to succeed.
                                                 x.ID
                                                  ,
                                                 x.ItemID
                                                  , x.GUID
                                                  , x.EstabelecimentoID
                                                  , x.SetorID
                                                  , EstabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                                                  , SetorGUID = x.Setor.GUID.ToString()
                                             })


                         , ItemTributo = (from x in i.ItemTributo
                                          select new
                                          {
                                              // Tax rules of the item, including the ST fields,
                                              // copied as stored. SituacaoTributaria is optional
                                              // and yields "" when absent. Its key is spelled
                                              // SituacaTributariaGUID, and consumers see that
                                              // exact spelling. Each tax row nests its CFOP links,
                                              // which are again a deferred sequence.
                                              x.ID
                                                  ,
                                              x.ItemID
                                                  , x.GUID

                                                  , x.Aliquota
                                                  , x.Modalidade
                                                  , x.Origem
                                                  , x.ReducaoBase
                                                  , x.STAliquota
                                                  , x.STMVA
                                                  , x.STModalidade
                                                  , x.STReducaoBase
                                                  , x.STSomarIPIBase
                                                  , x.STTipo
                                                  , x.SituacaoTributariaID
                                                  , SituacaTributariaGUID = x.SituacaoTributaria != null ? x.SituacaoTributaria.GUID.ToString() : ""
                                                  , x.Tipo
                                                  , x.TributoTipo

                                                  , ItemTributoCFOP = from y in x.ItemTributoCFOP
                                                                      select new
                                                                      {
                                                                          // CFOP links of one tax rule, with a Principal flag.
                                                                          // CFOPGUID reads y.CFOP directly, so each link needs
                                                                          // its CFOP present. The CFOP's Codigo, ID and Nome
                                                                          // are also nested as a small object under the key
                                                                          // CFOP.
                                                                          y.ID
                                                                                  ,
                                                                          y.ItemTributoID
                                                                                  , y.GUID

                                                                                  , y.CFOPID
                                                                                  , y.Principal
                                                                                  , CFOPGUID = y.CFOP.GUID.ToString()
                                                                                  , CFOP = y.CFOP != null ? new { y.CFOP.Codigo, y.CFOP.ID, y.CFOP.Nome } : null

                                                                      }
                                          })

                         , ItemTara = from x in i.ItemTara
                                      select new
                                      {
                                          // Tare entries of the item. x.Tara.Nome produces a
                                          // property named simply Nome, because an anonymous type
                                          // takes the last member name. TaraGUID and Nome both
                                          // require x.Tara to be present.
                                          x.ID
                                                  ,
                                          x.ItemID
                                                  , x.GUID

                                                  , x.TaraID
                                                  , x.Tara.Nome
                                                  , TaraGUID = x.Tara.GUID.ToString()
                                      }

                         , ItemAmbienteImpressao = from x in i.ItemAmbienteImpressao
                                                   select new
                                                   {
                                                       // Print routing rows: for each establishment and
                                                       // sector, which printer and which environment
                                                       // receive this item, with QtdeVias copies and a
                                                       // Modalidade. Estabelecimento, Setor, Impressora and
                                                       // Ambiente are each dereferenced, so all four must
                                                       // be present on every row.
                                                       x.ID
                                                  ,
                                                       x.ItemID
                                                  , x.GUID

                                                  , x.EstabelecimentoID
                                                  , x.SetorID
                                                  , EstabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                                                  , SetorGUID = x.Setor.GUID.ToString()
                                                  , ImpressoraGUID = x.Impressora.GUID.ToString()
                                                  , AmbienteGUID = x.Ambiente.GUID.ToString()
                                                  , x.QtdeVias
                                                  , x.Modalidade
                                                   }
                         , ItemEstabelecimento = from x in i.ItemEstabelecimento
                                                 select new
                                                 {
                                                     // Establishments the item is linked to, exposed by
                                                     // ID and by GUID. Like the other child collections,
                                                     // this one is enumerated only when the result is
                                                     // serialized, and it needs each row's
                                                     // Estabelecimento present.
                                                     x.ID
                                                  ,
                                                     x.ItemID
                                                  , x.GUID

                                                  , x.EstabelecimentoID
                                                  , EstabelecimentoGUID = x.Estabelecimento.GUID.ToString()
                                                 }
                     });


    }
}
