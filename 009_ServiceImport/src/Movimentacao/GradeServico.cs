/*
 * Copies product grids and their grid items from the server into the local database, matching by
 * GUID. Sincroniza updates each grid and reconciles its items, and saves after each grid.
 * BuscaOuCriacaoPorGuid returns a local grid, importing just that one when it is missing.
 */
using Infra.Resource;
using Models;
using Models.Movimentacao;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceImport.Movimentacao
{
    /// <summary>
    /// Holds the same context and connection data as the other sync services through BaseServico.
    /// </summary>
    public class GradeServico : BaseServico
    {
        public GradeServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public GradeServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        /// <summary>
        /// Upserts the given grids, or every grid on the server when the list is empty. Each grid
        /// is saved right after it is processed.
        /// </summary>
        public void Sincroniza(Models.dbo.Empresa empresa, List<Grade> retornoObjetos)
        {
            try
            {
                // A failed request raises the server message, which the catch block then prefixes
                // with "Grade: ".
                if (!retornoObjetos.Any())
                {
                    var resultadoApi = ObterDados("/api/SincronizaGrade/GetTodos?guid=");
                    if (resultadoApi.Success)
                        retornoObjetos = JsonConvert.DeserializeObject<List<Grade>>(resultadoApi.Message);
                    else
                        throw new Exception(resultadoApi.Message);
                }

                foreach (var item in retornoObjetos)
                {
                    // The GUID is sent through its string form and parsed again. An unreadable
                    // value throws and ends the run.
                    var guid = Guid.Parse(item.GUID.ToString());
                    var objetoExiste = _context.Grade.FirstOrDefault(x => x.GUID == guid);
                    if (objetoExiste == null)
                        objetoExiste = new Grade();

                    // Edicao and Nome are always overwritten from the server. Inclusao is only set
                    // for new grids, further down.
                    objetoExiste.Edicao = Convert.ToDateTime(item.EdicaoFormatado);
                    objetoExiste.Nome = item.Nome;
                    objetoExiste.EmpresaID = empresa.ID;

                    // Items are matched here by GUID, as below. Local items whose GUID is not
                    // in the server list are marked Excluido instead of being deleted.
                    for (var i = objetoExiste.GradeItem.Count - 1; i >= 0; i--)
                    {
                        // Marked items stay in the collection and are still saved with the grid.
                        if (item.GradeItem.All(x => x.GUID != objetoExiste.GradeItem.ElementAt(i).GUID))
                            objetoExiste.GradeItem.ElementAt(i).Status = (byte)Enumerador.Geral.StatusCadastro.Excluido;
                    }
                    foreach (var gradeItem in item.GradeItem)
                    {
                        // A server item with no local match by GUID becomes a new GradeItem.
                        var gradeItemAtualizado = objetoExiste.GradeItem.FirstOrDefault(x => x.GUID == gradeItem.GUID);
                        if (gradeItemAtualizado == null)
                            gradeItemAtualizado = new GradeItem();

                        gradeItemAtualizado.GUID = gradeItem.GUID;
                        gradeItemAtualizado.Nome = gradeItem.Nome;
                        gradeItemAtualizado.Sequencia = gradeItem.Sequencia;
                        gradeItemAtualizado.Tipo = gradeItem.Tipo;
                        // Status is copied from the server, so an item the server sends again
                        // takes the server's status.
                        gradeItemAtualizado.Status = gradeItem.Status;


                        // A new item, with ID 0, is attached to the grid. Tracked items need no
                        // add.
                        if (gradeItemAtualizado.ID == 0)
                            objetoExiste.GradeItem.Add(gradeItemAtualizado);
                    }

                    // Only a new grid gets Inclusao and GUID and is added to the context. An
                    // existing grid keeps its original Inclusao.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(item.InclusaoFormatado);
                        objetoExiste.GUID = item.GUID;
                        _context.Grade.Add(objetoExiste);

                    }
                    // Saving per grid means the next lookup by GUID sees grids inserted earlier in
                    // this run.
                    _context.Save();

                }
            }
            catch (Exception e)
            {
                throw new Exception("Grade: " + InnerException.Exception(e));                
            }
        }

        /// <summary>
        /// Imoprta localmente caso nao exista na base local
        /// </summary>
        /// <param name="empresa"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public Grade BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            // A grid that is already stored is returned without contacting the server.
            var objeto = _context.Grade.FirstOrDefault(x => x.GUID == guid);
            if (objeto != null)
                return objeto;

            // Asks the server for just this grid's GUID within the company.
            var json = ObterPorGuid("SincronizaGrade", empresa.GUID, guid);
            var objetos = JsonConvert.DeserializeObject<List<Grade>>(json);
            // An empty server reply would make Sincroniza download every grid.
            if (!objetos.Any())
                return null;
            // Re-reads the grid after the sync so the caller gets the stored entity.
            Sincroniza(empresa, objetos.ToList());
            return _context.Grade.FirstOrDefault(x => x.GUID == guid);
        }
    }
}
