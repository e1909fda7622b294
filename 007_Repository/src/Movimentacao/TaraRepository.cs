/*
 * Persists and lists Tara records (a name plus a Peso value) scoped by company. Unlike the sibling
 * repositories, Salvar reports every failure, including a missing permission or a missing row, by
 * throwing, and it returns nothing on success. There is no code generation, no name validation and
 * no uniqueness check. The combo-box methods feed selection lists, one of which appends the
 * formatted weight to each label.
 */
using Models;
using Models.Movimentacao;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Dynamic;
using System.Data.Entity;
using Infra.Resource;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class TaraRepository : GenericRepository<Tara>
    {
        public TaraRepository(EntitiesContext context) : base(context) { }
        
        /// <summary>
        /// Labels show the name only, and the sequence is ordered by name when it is enumerated.
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            return context.Tara.Where(w => w.EmpresaID == empresaId).Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComPesoComboBox(int empresaId)
        {
            // ToList runs before the projection because String.Format cannot be translated into a
            // database query. The format gives group separators and three decimals in the current
            // culture, so with comma grouping a Peso of 1234.5 shows as "1,234.500".
            return context.Tara.Where(w => w.EmpresaID == empresaId).ToList().Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome + " - " + String.Format("{0:#,0.000}", s.Peso) }).OrderBy(o => o.nome);
        }

        /// <summary>
        /// Callers must catch exceptions, because every outcome other than success arrives as an
        /// exception, not as a return value.
        /// </summary>
        public void Salvar(Tara tara, Usuario usuario, bool contrato = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepository = new AutorizacaoRepository(context);

                    if (tara.ID == 0)
                    {
                        // This exception is caught by the catch below and rethrown wrapped, so the
                        // caller sees the message from InnerException.Exception.
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Tara/Novo", ""))
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        this.Novo(tara, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/Tara/Editar", "")) 
                            throw new Exception("Atenção: Você não tem autorização para esta ação");

                        // An edit loads the stored row and requires it to belong to the user's
                        // company.
                        var model = this.ObterPorId(tara.ID);

                        if (model == null || model.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // Only Nome and Peso are copied onto the loaded row.
                        model.Nome = tara.Nome;
                        model.Peso = tara.Peso;

                        context.SaveChanges(usuario);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Every error, including the permission and not-found exceptions thrown above,
                    // leaves through this wrap.
                    throw new Exception(InnerException.Exception(ex));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Projects the rows for serialization, with the GUID turned into a string and no code or
        /// company field.
        /// </summary>
        public object GetJson(List<Tara> objetos, string empresaGuid)
        {
            return objetos.Select(i => new
            {
                i.ID,
                GUID = i.GUID.ToString(),
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.Peso,
                i.Nome
            });
        }
    }
}
