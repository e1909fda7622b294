/*
 * Manages Tarefas. It offers a listing that hides two Status values, a Salvar for creating or
 * editing a task's text and people, and two methods that change Status alone: AlterarStatus looks
 * the task up by GUID and Arquivar by ID. Salvar never writes Status, so status changes go only
 * through those two methods. Each writer returns a GenericSimpleResult that carries the exception
 * text on failure.
 */
using Infra.Resource;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Gerencia
{
    public class TarefasRepository : GenericRepository<Models.Gerencia.Tarefas>
    {
        public TarefasRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// Excludes Status 3 and tasks archived by Arquivar (Status 5).
        /// </summary>
        public List<Models.Gerencia.Tarefas> GetDadosSemArquivado()
        {
            // Runs on the injected context and orders the newest ID first; there is no try/catch,
            // so query errors reach the caller.
            return context.Tarefas.Where(w => w.Status != 3 && w.Status != 5).OrderByDescending(o => o.ID).ToList();
        }

        public GenericSimpleResult Salvar(Models.Gerencia.Tarefas model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                if (string.IsNullOrEmpty(model.Titulo)) { result.Message = "Campo Título Obrigatório"; return result; }

                if (model.ID == 0)
                {
                    // PessoaID.Value throws when the user has no person, and the catch turns that
                    // into the result message; the creator also becomes the attendant when none
                    // was chosen.
                    model.PessoaCriadoID = usuario.PessoaID.Value;
                    if (!model.PessoaAtendenteID.HasValue)
                        model.PessoaAtendenteID = usuario.PessoaID.Value;
                    model.EmpresaID = usuario.EmpresaID;
                    model.Inclusao = DateTime.Now;
                    model.Edicao = DateTime.Now;
                    model.GUID = Guid.NewGuid();
                    context.Tarefas.Add(model);
                }
                else
                {
                    // An update rewrites Titulo, Descricao and the attendant and client IDs,
                    // clearing the IDs when the model sends null; the creator, company and Status
                    // keep their stored values.
                    var entity = ObterPorId(model.ID);

                    entity.Edicao = DateTime.Now;
                    entity.Titulo = model.Titulo;
                    entity.Descricao = model.Descricao;
                    entity.PessoaAtendenteID = model.PessoaAtendenteID.HasValue ? model.PessoaAtendenteID : null;
                    entity.PessoaClienteID = model.PessoaClienteID.HasValue ? model.PessoaClienteID : null;
                }

                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }

        public GenericSimpleResult AlterarStatus(Models.Gerencia.Tarefas model, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // The task is matched by GUID, not ID; if none matches, the assignment below
                // throws and the result carries that message instead of success.
                var entity = context.Tarefas.FirstOrDefault(f => f.GUID == model.GUID);

                entity.Edicao = DateTime.Now;
                entity.Status = model.Status;

                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }

        public GenericSimpleResult Arquivar(long id, Usuario usuario)
        {
            var result = new GenericSimpleResult();
            try
            {
                // Status 5 is one of the values GetDadosSemArquivado leaves out; a missing ID ends
                // in the catch block.
                var entity = context.Tarefas.FirstOrDefault(f => f.ID == id);

                entity.Status = 5;
                entity.Edicao = DateTime.Now;

                context.SaveChangesBasic();
                result.Success = true;
            }
            catch (Exception ex) { result.Message = Infra.Resource.InnerException.Exception(ex, true); }
            return result;
        }
    }
}
