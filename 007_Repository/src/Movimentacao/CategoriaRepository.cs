/*
 * Reads and writes Categoria rows for one company at a time: lookups, a combo-box list, code
 * generation, saving with validation and permission checks, a most-ordered ranking built with raw
 * SQL, soft deletion with an audit entry, and a JSON-ready projection. Nearly every query is
 * scoped by EmpresaID, and most keep only rows with Status 0. Excluir sets Status to 1, so a
 * deleted row drops out of those queries. Salvar relies on ObterProximoCodigo to fill blank codes
 * and on ExisteCodigo to keep codes unique. All work goes through the EntitiesContext given to the
 * constructor, which is also handed to AutorizacaoRepository and AuditoriaRepository.
 */
using Infra;
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;
using ViewModels.Migrador;

namespace Repository.Movimentacao
{
    /// <summary>
    /// Novo, ObterPorId and the base Excluir that is overridden here come from
    /// GenericRepository&lt;Categoria&gt;.
    /// </summary>
    public class CategoriaRepository : GenericRepository<Models.Movimentacao.Categoria>
    {
        #region Métodos
        /// <summary>
        /// This same context instance is passed on to AutorizacaoRepository in Salvar and to
        /// AuditoriaRepository in Excluir.
        /// </summary>
        public CategoriaRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns, as a string, the highest numeric Codigo among the company's Status 0 categories
        /// plus one. All matching rows are loaded, and the maximum is then taken in memory.
        /// Example: codes "3", "9" and "12" give 12, so "13" is returned. With no rows, the result
        /// is "1". A code that is not an integer makes Convert.ToInt32 throw, and Salvar turns that
        /// into its own error message.
        /// </summary>
        public string ObterProximoCodigo(int empresaId)
        {
            var codigoList = context.Categoria.Where(x => x.EmpresaID.Equals(empresaId) && x.Status.Equals(0)).ToList();

            // Any() is checked first because Max on an empty sequence throws.
            var resultado = codigoList.Any() ? codigoList.Max(x => Convert.ToInt32(x.Codigo)) : 0;

            return (resultado + 1).ToString();
        }

        /// <summary>
        /// Only Status 0 categories are listed, so rows marked deleted by Excluir are left out.
        /// </summary>
        public List<Categoria> ObterTodos(int empresaId)
        {
            return context.Categoria.Where(w => w.EmpresaID == empresaId && w.Status == 0).ToList();
        }

        /// <summary>
        /// Returns the first active category of the company with exactly this code, or null.
        /// </summary>
        public Categoria ObterPorCodigo(int empresaId, string codigo)
        {
            return context.Categoria.FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo && f.Status == 0);
        }

        /// <summary>
        /// Unlike the other lookups, this one has no Status filter, so a category already marked
        /// deleted is still found by its GUID.
        /// </summary>
        public Categoria ObterPorGuid(int empresaId, Guid guid)
        {
            return context.Categoria.FirstOrDefault(f => f.EmpresaID == empresaId && f.GUID == guid);
        }

        /// <summary>
        /// Both sides are lowered before comparing, so the name match ignores letter case. Returns
        /// null when nothing matches.
        /// </summary>
        public Categoria ObterPorNome(int empresaId, string nome)
        {
            return context.Categoria.FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower().Equals(nome.ToLower()) && f.Status == 0);
        }

        /// <summary>
        /// Builds id/name pairs for a drop-down, sorted by name. The query is deferred: it runs
        /// only when the caller enumerates the result, which must happen while the context is still
        /// usable.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return context.Categoria
                .Where(w => w.EmpresaID == empresaId && w.Status == 0)
                .Select(s => new ComboBoxMedioID()
                {
                    id = s.ID,
                    nome = s.Nome
                }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// True when some other Status 0 category of the same company already uses this code. The
        /// GUID condition leaves out the record being saved, so a record's own code never counts as
        /// a duplicate. AsNoTracking keeps the checked rows out of the change tracker.
        /// </summary>
        public bool ExisteCodigo(string codigo, Guid guid, int empresaID)
        {
            return context.Categoria.AsNoTracking().Any(a => a.EmpresaID == empresaID && a.Status == 0 && a.Codigo == codigo && a.GUID != guid);
        }

        /// <summary>
        /// Validates the input, fills a blank code, checks permission and uniqueness, then inserts
        /// or updates. Problems come back in result.Message, and early returns leave Success unset.
        /// Exceptions are caught and converted into that message, so callers get a result instead
        /// of an exception. The contrato flag only chooses which permission paths are checked.
        /// </summary>
        public GenericSimpleResult Salvar(Categoria categoria, Usuario usuario, bool contrato = false)
        {
            var result = new GenericSimpleResult();

            try
            {
                if (string.IsNullOrEmpty(categoria.Nome))
                {
                    result.Message = "Atenção: Campo Nome Obrigatório";
                    return result;
                }

                // These name checks run before anything touches the database. A name of exactly 80
                // characters passes, while 81 is rejected.
                if (categoria.Nome.Length > 80)
                {
                    result.Message = "Limite do campo Nome é 80 caracteres";
                    return result;
                }

                AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                // A blank code is generated before the insert/update split, so this also happens
                // when editing. The inner catch replaces any failure of ObterProximoCodigo, such
                // as an existing non-numeric code, with a message asking the user to change or
                // type the code. That new exception then lands in the outer catch.
                if (string.IsNullOrEmpty(categoria.Codigo))
                {
                    try
                    {
                        categoria.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();
                    }
                    catch
                    {
                        throw new Exception("Erro ao gerar código automático da categoria, por favor verifique se foi criado anteriormente categoria com código com letras. Caso tenha, então altere o código da categoria em questão ou insira manualmente o código.");
                    }
                }

                // An ID of 0 marks a category that is not stored yet.
                if (categoria.ID == 0)
                {
                    var autorizado = false;

                    if (!contrato)
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Categoria/Novo", "");
                    else
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoCategoria/Novo", "");

                    if (!autorizado)
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // The duplicate check runs before a new GUID is assigned, so it compares
                    // against whatever GUID the caller supplied.
                    if (ExisteCodigo(categoria.Codigo, categoria.GUID, usuario.EmpresaID))
                    {
                        result.Message = "Já existe código cadastrado";
                        return result;
                    }

                    // Creation and edit stamps start out equal. The GUID is always replaced here,
                    // whatever the caller set.
                    categoria.Inclusao = DateTime.Now;
                    categoria.Edicao = DateTime.Now;
                    categoria.GUID = Guid.NewGuid();

                    Novo(categoria, usuario);
                }
                else
                {
                    var autorizado = false;

                    if (!contrato)
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Categoria/Editar", "");
                    else
                        autorizado = autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Contratos/ContratoCategoria/Editar", "");

                    if (!autorizado)
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // Changes are applied to the stored entity rather than the incoming object, so
                    // only Edicao, Codigo, Nome and Imagem can change. Any other incoming fields
                    // are ignored.
                    var categoriaEP = ObterPorId(categoria.ID);

                    // Editing a category that belongs to another company is refused and reported
                    // as a permission failure.
                    if (categoriaEP.EmpresaID != usuario.EmpresaID)
                    {
                        result.Message = "Atenção: Você não tem autorização para esta ação";
                        return result;
                    }

                    // Uniqueness is only checked when the code actually changes, so saving with
                    // the same code skips the lookup.
                    if (categoriaEP.Codigo != categoria.Codigo && ExisteCodigo(categoria.Codigo, categoria.GUID, usuario.EmpresaID))
                    {
                        result.Message = "Já existe código cadastrado";
                        return result;
                    }

                    categoriaEP.Edicao = DateTime.Now;
                    categoriaEP.Codigo = categoria.Codigo;
                    categoriaEP.Nome = categoria.Nome;
                    categoriaEP.Imagem = categoria.Imagem;

                    // categoriaEP is tracked by the context, so saving writes the fields copied
                    // onto it above.
                    context.SaveChanges(usuario);
                }

                // Reached only when every check passed and the insert or update did not throw.
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Message = InnerException.Exception(ex);
            }

            return result;
        }

        /// <summary>
        /// Ranks the company's active categories by how many movement item rows from the last 30
        /// days reference items in them, highest count first. Only movements with Natureza -1 in
        /// the given establishment count. Both date bounds are formatted as yyyyMMdd and so carry
        /// only the day, not the time of day. The values are put into the SQL text with
        /// string.Format, and SqlQuery maps the returned rows onto CategoriaViewModel.
        /// </summary>
        public List<CategoriaViewModel> MaisPedidas(int empresaId, long estabelecimentoId)
        {
            DateTime dInicio = DateTime.Now.AddDays(-30);
            DateTime dFim = DateTime.Now;

            var query = string.Format(@"SELECT 
	                                        C.ID,
	                                        C.Nome,
	                                        COUNT(*)
                                        FROM 
	                                        Movimentacao.Movimento M
	                                        INNER JOIN Movimentacao.MovimentoItem MI ON M.ID = MI.MovimentoID
	                                        INNER JOIN Movimentacao.Item I ON I.ID = MI.ItemID
	                                        INNER JOIN Movimentacao.Categoria C ON C.ID = I.CategoriaID
                                        WHERE
	                                        M.EmpresaID = {0}
	                                        AND EstabelecimentoID = {1}
	                                        AND M.Natureza = -1
	                                        AND M.Emissao BETWEEN '{2}' AND '{3}'
                                            AND C.Status = 0
                                        GROUP BY C.ID, C.Nome
                                        ORDER BY COUNT(*) DESC", empresaId, estabelecimentoId, dInicio.ToString("yyyyMMdd"), dFim.ToString("yyyyMMdd"));

            return context.Database.SqlQuery<CategoriaViewModel>(query).ToList();
        }

        /// <summary>
        /// Soft-deletes a category. It refuses while any item or subcategory of the user's company
        /// still points to it. Otherwise it sets Status to 1, records an audit entry naming the
        /// category, and saves. Every failure, including those in-use checks, is rethrown as a new
        /// Exception whose message comes from InnerException.Exception.
        /// </summary>
        public override void Excluir(Categoria model, Usuario usuario)
        {
            try
            {
                // Only the first referencing item is fetched, and its name appears in the error
                // text. The subcategory check below works the same way.
                var itemUtilizaCategoria = context.Item.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.CategoriaID == model.ID);
                if (itemUtilizaCategoria != null)
                    throw new Exception("Produto " + itemUtilizaCategoria.Nome + " está utilizando essa categoria");

                var subUtilizaCategoria = context.SubCategoria.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID && f.CategoriaID == model.ID);
                if (subUtilizaCategoria != null)
                    throw new Exception("SubCategoria " + subUtilizaCategoria.Nome + " está utilizando essa categoria");

                // The row stays in the table; the Status 0 filters in the lookups hide it from now
                // on.
                model.Status = 1;

                //Salvar Auditoria
                var audFormName = "Movimentacao/Categoria";
                var auditoriaRepository = new AuditoriaRepository(context);
                // The audit detail is a JSON-like text listing Nome with an empty previous value
                // and the current name as the new value.
                var audit = auditoriaRepository.CriarAuditoria(3,
                                                                "Categoria",
                                                                audFormName,
                                                                audFormName,
                                                                model.ID.ToString(),
                                                                "[{'campo': 'Nome', 'anterior': '', 'atual': '" + model.Nome + "'}]",
                                                                usuario);
                auditoriaRepository.Salvar(audit, usuario);

                context.SaveChangesBasic();
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }
        }

        /// <summary>
        /// Projects categories into anonymous objects for JSON output, with GUID turned into text.
        /// When a category has no image, or uses produtodefault.png, the embedded constant string
        /// is returned as Imagem. Otherwise Imagem.ImageToBase64 is called with the company GUID,
        /// the file name and 1.
        /// </summary>
        public object GetJson(List<Categoria> objetos, string empresaGuid)
        {
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Codigo,
                i.Nome,
                i.Status,
                Imagem = (string.IsNullOrEmpty(i.Imagem) || i.Imagem == "produtodefault.png") ? "iVBORw0KGgoAAAANSUhEUgAAAQQAAADCCAMAAACYEEwlAAAARVBMVEX////W1tampqajo6Pb29vT09Ph4eH8/Pzw8PDZ2dne3t74+Pi2trbo6OjQ0ND5+fnm5ubBwcGsrKzKysqvr6++vr61tbW9JYJMAAANT0lEQVR4nO1daYOrKgytVQSlLl1m/v9Pfa6tJGFRAe28e77duTOKh+SQhO1y+Yd/OBj8g6ObEh9cSlG1ZZ6VWTEgK8s8b4WQzdFNiwHORZVnCavrBKP/KctaIf+wXXBZ5QljjPj8JeqasSyv/iITsiotHw+pSErxl3joXKDzgFUcTOgM4ujG+4HsGNiMzjPE1/PAq2yTCSg8lOLoz9gDmW/zAsRDVn3r2CkyahzcSEPSfiENvKPAixV80H6bOIjSjyMswYqvokEUvq1g5qH9ltBB5v60AKJOqm+ggVdhjGAGK84/YArHyGhIIbr0cUIx/MyRh/zcA0XT2j+k+42izCvRJ87NXE5oGtn9oEswCycazmwMorBwwLq0qOpTZZ1j846MNkssosLq8xqDxQy6PMBxjGs6Imwp9zlHS2nMEliWi1W91+feBoNgdRvqQ3ZAmBhIynUMjJDm7Ks8nUu0hl7LNlcFuGhN1J5LH7mhbLSzQNRUBhrOxEKjVbE69yBgQhtBsPMIg9T2VOlJw7UhGMv9vGA3BC0HvRp6ewevNCEIy04hjzoOPMf4PKdtoS5OkFHRQyMLkPTKkjSGE7BA54wsCxLQ6RLUgz1C0M2qAr1OE5Vmh9oCqQeBzGBERdasjlRH0g4CB/WSDBqOswVJ9AoLHsU1OcECKwO/VQdOjo0RUtyKePFRURNVBIrjnJQU1aHE2Ag6eInTFEF1wAHZlKaMFKlDJJFMFNGLTZpgOZotNJgFlkQeIqSh5BOJBcIjIoujae0NiyRRhEdEFUdqqD6DR9QRZUGTMRzPAosXOXL7NFGkMQJ1RixXpDJaXPaJFC/gMSqSQ0j85gbVO1icVUbIMVkW47UXjvVIXjiKnSJFTThujVKARvMAdR+vcjxgRGGB4zJLBIfAYjRRjyuAUViQSKUjZNXI/sp5VEKrdOJMjWBZCG4KWBU/r0QeEWfAQnJUhH4jNL7ld2JdYFWEPS0cdkvo4ha0PXVEIiZIYiw2Q9YZOG6EWgz975gxAqlRUFNAQwP6xEPGCA4r0EFNARgCVcY4RB1h+FwHNAUUqhPvwrGjloVGVG2WZWW7f18HNMCApgAVgQxL3GJHLpL77+N6TdP0er0+bs99i7eRnwYzBfgmXVSCy05Vo/aMYLfr8PUzOi4ed8NEtigT84IPyHywShtcRKVN2CzqKO4TA+kb479+dWFO/ehZMgWgrh20G+DDDLUsHEF/WJD3yQbS133Gz2P60YP0sOf0vyYWoPkFCtlhoGSyOIKF0dZ5cp0pWP5985z94gd7s5j/72aQuwZaXxhpBBGz0eB06sjvsxI8wMdOvU0ZQ6n7GwUgWg0zSsI1apYSjiZeSOZefcLHv94imYD/Kt4Savow2L4g0ggrizamNeqYTN4A28hv70+FBGVOlgBVIcSsHKiqMVLIq+Q5CN3QWKLuOPx4HApg7MB/PkNmersv8fv+j+kHT3K4BKFciFwSWBtRMGmSxzzijV2m8YihY9Ma/vXbHZSxcx4/wc+vN/x+OBMQoMIEvQH1RftadOXDVHcs+l95gQcUy9jJjvR6R/IP4hj//gBrzEh2cjUCHG2hRHWoav7g9Ka0MX+s4uCKHnBBdQX/mVtjcbgWdGQ6KjkRQfc/7tUxfTyzctwGViY/6+xgYgHaApAt7+MD8Aa4LEeijpxtwaQLpN+vYAEOsyCcY77jJYs3PPFX6NSxXo6UOwHska8cxVcCKC/0BmwIV5s6JsRfrAUyBZtw7QNYxo1Ki2S/6mzBHwsP0EwwO+a59g6eDodgwhsGFqzquBMptEggCn4nhdXeRJOtN833zCxo8ojdLKDgG5DgN1KwPPxX20qjOmZ7WUihSQKj8xopgGQdhrxaS9Cr4yite3UBWQJY8etVGYGvoSxaT8I1fWnU8cPCxjCBIsHW0D0AuoiszEDCO2qCJIxPqdo2L56g7LqdBDgv6VMZQdUGBSEmErTquHyMbJ+PLZEzTmFUp/OpjKAb0aONJGjVUQ25ePlaTQMmQZ368VpTAM1HMbmZBIs6Ll6z1howCWpU53PhVKO2Hc9xWUhwZkHcV1YVLCT4HB6kbeCxkdCxMLiQURcG1KtYwCSA/vIYOIPqHbYxKwmzLqC1ZqjyUa5hAZMAij8eN44Km9rYSdDGC5iFXSRcgpEAwoRNJEwsEJk1fNyKlIIgQX2+xzEShAn4wS4kuLOgyUkdSVBcNxgJRBXXiYS3OkISIAvNrysLBAltKBJssZIrCbfpcbaRsvJHgrdoCSgusRTGjYR3SdAaL7iGCwQJVhE/loRPRdAaNQlvJHgLGSEJ+DfcLOHzodzmEY7zEF9HQvqz/AuLOsK5nD9DghrCauqOE8ga/h8gQV1c0BA7hpa/4OYPX0fCL9BTszq6pRDfRkJ6R3+Fd+58WBDWBx5MwqYhMmXoscSJbW8W5Mv6xLgkACnfSAKxcASPlG8WuHYqYx0J/uprPsJmeiUmWsXxbrVb/BUvbPaSQGmWo2rV8eQk+LQEvUdsJSFYPaGlWrmWBE3NU6eObCsJql35I8FLeU27og5vO3ZmIWZ5zUOhFS9c/EATOzqwYC20elzmvb/kDvMnteEadbSzQJTc1XVFHkvuoJhfrp586QFXbxpZGD3COgkRc/IFTMNhR3PKIg3BG3EcwcjCahLUwrjX8wvAqmE04e1Egl4U9COlxRaIWelwE7K7puZnwDQSsABJqB10AZNQhgoT9i3S+LTYuOyco3NZmN0W8CINm83uwI7lOosW/xrfofWINSSEXK6zfeGW0mRLm3TqaFgQhRZuqQ31u6QVGCp0Ncd5h4c5dEH7vidd0LOASAi5hA/ojfNiTthmXF1SgE+JsURNcRdzWpb1OpJgdQhciTezAEmA2z78LuuFOwkAxa4kXK+WjavEiUEmj4AkAEnwvMAb7CSAQYg7CcYNz5e1LEASAm99AXYKHu9OwvVqaRmOFwwsABICb/qwbP9ZQwLaAAuA8wh91ARIgLu5fW//MW8EW0MCuSd8+v7hsbrZWoIFQILZXD3A6G6rSLimD/LUAd6+0l+aBV28oJIAz1Dwf5gLPHdO+Qzn9TUfGuB1ODL7uaZdaN0/F3kE0+iCSkLwzaHmnZfrLGFo/vW2uAdDZPfHdJzGq6FY0KijUsKOsE0YLqJXKivu680WH9B99evn/nz+/C53PKRDBQqfgErqgrIHCm5WC3GAgunogGo9B28m4E6HaaWfU/VVyUsjHB1gPESCO02fuhKjUUdsC8okL2xfmGMZTceJOE2VrGQBOgTWBWXdB6h+BTqKD563pRwMs3Z8MLMwVqaROoKRUjEEeLBMoDuBYFCqmIK4+mWh/wRLxU1NzGH+GerEN3jYlDJIiy17mAwsDB5hGiPUjdJQETxn0YsXwY5R9Ff8+DSGURfw/VezR6QPNQWBHRTutFpgcvC2mfb+AKeh7ME0UsIenmZrn6ruoTv6wp1FaD2KUFZl5gvFEA02+MYj6vsgVyFPpXQ4lNI3dBG0gpiHUuIzkmOcPaoZKZe/AoeRsOdXQ6EKf1C0vgb9AZrUDmkItiOLA4G40kP5SiRVeO2AX6BMP8aRxGZdQHM2wW9mMx1jHg666usAdDJueOtE/hflmhVd7Hg55EB7HDZGObufS83cFHGVcYzboNCNL92IFePAdloXjrnkgsrzZRyPoHThoOtOCG0MfqHCCHzzkkCjY6SLb+Aa6oGFKHdQESMlMo5o188TUp1HYQGrI2pIvNvh8LVokW4vtbEQ8Vo06tQkFuNKD/qyzGUrot6biXvkwCtDP4h7jyxxaWasm2wNt/PFvlGYuJoukkfwQnNza/TrU+mLdCPFKRqPiH+RLn17aOhEfgQRL/SIFSEoIEio48Rr6I6+JGqEsASckRptMnx/8DNds665Vzk0Cw3lh3AKJCIEbk3nEmHlUeJkMolU2dGAvGecZQFlGt9fO7wxyl2tOmguVw4lUhKXUI62gx5kzyR1mDG7qmnOD7WDHqQuJCxA5RFPUY+vKg7nQKMLvZ/6HSaIuyin9xzsCyM0usCS3J9PcEEOCodr4gd0vNDDFw2CFsQDYyQMXPufUfugQWcFp+LgQh2++kYJVzGvQ0MlCjMHh+RMWnBcgf4gqzabg4BrkRSci4OLbqiceqwzhw36JStjXbU8iSQuITODMXQqnq/jQVY5nlVYIHCKshlUsWnJA3P1i0a0GbM87HSuMEMv43PT66SshOS6GVzOG9kRkJhsaqAzP6ErzGgsxjB8QZIUZV4JIWTT8AlN9/FCVHlmqCUvcFozGCHMsyMKF0lRvBctzj9ywZnNYASn80pvYBEKeB4gc03G64OCJM7khgcIQwD5P6Hg0id9pbOHu1NQ7LuFPD64s0I649soGCCsSyr+PAU9pDnydUYXap5+VDSgqXTlEHcGkvwrBkUjZLVDHViRi2/1AxVcbLSHP8PAhMZcG0Co6201iLODDyWC2hZOsrrLufMqyirZY8B5nyrSVHQ/rDsPaMUf/v4lmj5vLvMyKwZkZVnm3deLfTXZ7wT/4Oim/MM/DPgPXeGpmiPwNl8AAAAASUVORK5CYII=" : Imagem.ImageToBase64(empresaGuid, i.Imagem, 1),
            });
        }

        #endregion
    }
}
