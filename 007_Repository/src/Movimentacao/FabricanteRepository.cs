/*
 * Manages manufacturer records, each scoped to a company by EmpresaID. Lookups and the combo-box
 * list filter by company. Salvar validates the name, fills a blank code with the next numeric one,
 * and checks code uniqueness with ExisteCodigo. It then inserts through Novo or updates the stored
 * record, all inside one database transaction. Validation problems come back as a message string,
 * and an empty string means the save succeeded.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Movimentacao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ViewModels.Componente;
using ViewModels.Fiscal;
using ViewModels.Movimentacao;

namespace Repository.Movimentacao
{
    public class FabricanteRepository : GenericRepository<Models.Movimentacao.Fabricante>
    {


        public FabricanteRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// ToList loads the company's rows first, so the TryParse lambda runs in memory on each
        /// loaded code.
        /// </summary>
        public int ObterProximoCodigo(int empresaId)
        {
            // Codes are stored as strings but read as integers here: a company whose codes are "3"
            // and "12" gets 13, and a company with none gets 1. Any code that is not a whole
            // number is counted as 0.
            return Convert.ToInt32(ObterTodos()
                .Any(x => x.EmpresaID == empresaId) ? ObterTodos()
                .Where(x => x.EmpresaID == empresaId)
                .ToList()
                .Max(x => { int n; return int.TryParse(x.Codigo, out n) ? n : 0; }) + 1 : 1);
        }

        public Fabricante ObterPorCodigo(int empresaId, string codigo)
        {
            // Codigo must match exactly, and the result is null when no record matches.
            return context.Fabricante
            .FirstOrDefault(f => f.EmpresaID == empresaId && f.Codigo == codigo);

        }

        /// <summary>
        /// Metodo para verificar se Nome do Fabricante já existe na Empresa
        /// </summary>
        public Fabricante ObterPorNome(int empresaId, string nome)
        {
            // Both sides are lowered, so "ACME" and "acme" count as the same name within one
            // company.
            return context.Fabricante
                .FirstOrDefault(f => f.EmpresaID == empresaId && f.Nome.ToLower() == nome.ToLower());
        }

        /// <summary>
        /// Método para listar Todas as marcas em combobox de acordo com 
        /// a empresa que se encontra no momento
        /// </summary>
        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox(int empresaId)
        {
            // Builds an id/name pair per company record, sorted alphabetically by name.
            return context.Fabricante
               .Where(w => w.EmpresaID == empresaId)
               .Select(s => new ComboBoxMedioID { id = s.ID, nome = s.Nome })
               .OrderBy(o => o.nome);
        }


        public string Salvar(Fabricante fabricante, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    if (string.IsNullOrEmpty(fabricante.Nome))
                        return "Campo Nome Obrigatório";

                    // A name of exactly 80 characters is accepted, and 81 is rejected.
                    if (fabricante.Nome.Length > 80)
                        return "Limite do campo Nome é 80 caracteres";

                    // The code is filled in before the branch, so both new and edited records
                    // always get one.
                    if (string.IsNullOrEmpty(fabricante.Codigo))
                        fabricante.Codigo = ObterProximoCodigo(usuario.EmpresaID).ToString();

                    // An ID of 0 marks a record not yet stored.
                    if (fabricante.ID == 0)
                    {
                        if (ExisteCodigo(fabricante.Codigo, fabricante.GUID, usuario.EmpresaID))
                            return "Já existe código cadastrado";

                        Novo(fabricante, usuario);
                    }
                    else
                    {
                        var marca = ObterPorId(fabricante.ID);

                        // Uniqueness is checked only when the code changes, so re-saving a record
                        // with its own code is not rejected.
                        if (marca.Codigo != fabricante.Codigo)
                        {
                            if (ExisteCodigo(fabricante.Codigo, fabricante.GUID, usuario.EmpresaID))
                                return "Já existe código cadastrado";
                        }

                        // Only Codigo and Nome are copied onto the loaded entity, and other
                        // incoming fields are ignored.
                        marca.Codigo = fabricante.Codigo;
                        marca.Nome = fabricante.Nome;
                        context.SaveChanges(usuario);
                    }

                    // Commit is reached only after every check passes, and early returns leave the
                    // transaction uncommitted.
                    transaction.Commit();

                    return "";
                }
                catch (Exception err)
                {
                    throw new Exception(InnerException.Exception(err, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }

        }

        public object GetJson(List<Fabricante> objetos)
        {
            // Projects each record to an anonymous object holding just these fields.
            return objetos.Select(i => new { i.ID, i.GUID, i.Codigo, i.InclusaoFormatado, i.EdicaoFormatado, i.EmpresaID, i.Nome });
        }
    }
}
