/*
 * Reads Pessoa records through the Entity Framework context inherited from GenericRepository,
 * scoping every query to one EmpresaID. Single-record lookups return one entity or null through
 * FirstOrDefault, sometimes eager-loading related collections. List queries filter on role flags
 * (Colaborador, Vendedor, Cliente, Producao, Transportador, Entregador), mostly together with
 * Ativo and Status == 0. The ComboBox variants project people into small id/name objects for
 * selection lists; most call ToList before projecting, so the label and its final sort are
 * computed in memory on already loaded entities.
 */
using Models;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ViewModels.Componente;

namespace Repository.dbo
{
    public partial class PessoaRepository : GenericRepository<Pessoa>
    {
        /// <summary>
        /// The context handed to the base class is the one every query below reads through its
        /// context member.
        /// </summary>
        public PessoaRepository(EntitiesContext context)
            : base(context)
        {

        }

        public Pessoa ObterPorIdDetachado(long id, int empresaId)
        {
            // AsNoTracking returns a detached entity, so edits to it are not saved by the context
            // unless it is attached again; an id that exists under another EmpresaID also yields
            // null.
            return context.Pessoa.AsNoTracking().FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        public Pessoa ObterPorIdColaborador(long id, int empresaId)
        {
            // Loads the person together with contacts, addresses, department, role, attachments,
            // commissions and bank data in one query; the result is detached, so these collections
            // are already filled and do not rely on lazy loading.
            return context.Pessoa.Include(i => i.PessoaContato).Include(i => i.PessoaEndereco)
                .Include(i => i.Departamento).Include(i => i.Cargo).Include(i => i.PessoaAnexo)
                .Include(i => i.PessoaComissao).Include(i => i.PessoaEndereco).Include(i => i.PessoaBanco).AsNoTracking().
                FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        public Pessoa ObterPorIdDetachadoComContatoComEndereco(long id, int empresaId)
        {
            return context.Pessoa.Include(i => i.PessoaContato).Include(i => i.PessoaEndereco).AsNoTracking().
                FirstOrDefault(x => x.ID == id && x.EmpresaID == empresaId);
        }

        public IList<Pessoa> ObterTodosColaboradores(int empresaId)
        {
            // Filters on Status == 0 but not on Ativo, so inactive collaborators are returned too;
            // ObterTodosColaboradoresAtivos adds the Ativo check.
            return context.Pessoa.Where(x => x.Colaborador && x.EmpresaID == empresaId && x.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public IList<Pessoa> ObterTodosColaboradoresListagem(int empresaId)
        {
            return context.Pessoa.Include(i => i.Departamento).Include(i => i.Cargo).Where(x => x.Colaborador && x.EmpresaID == empresaId && x.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public IList<Pessoa> ObterTodosColaboradoresAtivos(int empresaId)
        {
            return context.Pessoa.Where(x => x.Colaborador && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosColaboradoresAtivoComboBox(int empresaId)
        {
            // ToList runs the SQL first; the projection and the OrderBy by ApelidoOuNome then run
            // in memory, so the list is sorted by that label rather than by Nome.
            return context.Pessoa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Colaborador && x.Ativo && x.Status == 0).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosColaboradoresDepartamentoAtivoComboBox(int empresaId)
        {
            // id2 carries the department for client-side grouping and falls back to 0 when
            // DepartamentoID is null, e.g. null gives 0 and 5 gives 5; the long ID is cast to int
            // for ComboBoxMedioID.
            return context.Pessoa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Colaborador && x.Ativo && x.Status == 0).ToList().
                Select(s => new ComboBoxMedioID() { id = (int)s.ID, nome = s.ApelidoOuNome, id2 = s.DepartamentoID == null ? 0 : s.DepartamentoID.Value }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosColaboradoresAtivoContendoNome(int empresaId, string nome)
        {
            // The substring test applies to Nome in the database, while the returned label is
            // ApelidoOuNome, so a match may show a different name from the one searched.
            return context.Pessoa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Nome.Contains(nome) && x.Colaborador && x.Ativo && x.Status == 0).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosColaboradoresAtivoPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            // A person linked to no establishment counts for every establishment; otherwise one
            // link must match. Example: links to 1 and 2 with estabelecimentoId 3 exclude the
            // person, while no links include them. With no ToList, the query runs only when the
            // result is enumerated, so the context must still be open then, and the label is Nome,
            // not ApelidoOuNome.
            return context.Pessoa.AsNoTracking().Where(x => x.EmpresaID == empresaId && x.Colaborador && x.Status == 0 && x.Ativo &&
                 (!x.PessoaEstabelecimento.Any() || x.PessoaEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Nome }).OrderBy(o => o.nome);
        }

        public IList<Pessoa> ObterTodosVendedores(int empresaId)
        {
            return context.Pessoa.Where(x => x.Vendedor && x.Ativo && x.EmpresaID == empresaId && x.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosVendedoresComboBox(int empresaId)
        {
            return context.Pessoa.AsNoTracking().Where(x => x.Vendedor && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public IList<Pessoa> ObterTodosVendedoresPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            // Same establishment rule as above, returning tracked entities ordered by Nome.
            return context.Pessoa.Where(w => w.Vendedor && w.EmpresaID == empresaId && w.Ativo && w.Status == 0 &&
            (!w.PessoaEstabelecimento.Any() ||
            w.PessoaEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosVendedoresPorEstabelecimentoComboBox(int empresaId, long estabelecimentoId)
        {
            // The SQL OrderBy by Nome is overridden by the in-memory OrderBy on the projected
            // ApelidoOuNome, which decides the final order.
            return context.Pessoa.Where(w => w.Vendedor && w.EmpresaID == empresaId && w.Ativo && w.Status == 0 &&
            (!w.PessoaEstabelecimento.Any() ||
            w.PessoaEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).OrderBy(o => o.Nome).ToList().
            Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosProducaoComboBox(int empresaId)
        {
            // The label joins code and name, e.g. Codigo "12" and name "X" give "12 - X"; sorting
            // is on this whole string, so it follows the code as text first.
            return context.Pessoa.AsNoTracking().Where(x => x.Producao && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.Codigo + " - " + s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public Pessoa ObterColaboradorPorCodigo(int empresaId, string codigo)
        {
            // If several active collaborators share the code, FirstOrDefault has no ordering, so
            // which one is returned is not fixed.
            return context.Pessoa.AsNoTracking().FirstOrDefault(x => x.Colaborador && x.Codigo == codigo && x.Ativo && x.EmpresaID == empresaId && x.Status == 0);
        }

        public IList<Pessoa> ObterTodosAtivos(int empresaId)
        {
            return context.Pessoa.Where(x => x.Ativo && x.EmpresaID == empresaId && x.Status == 0).ToList();
        }

        public IList<Pessoa> ObterTodosClientes(int empresaId)
        {
            return context.Pessoa.Where(x => x.EmpresaID == empresaId && x.Cliente && x.Ativo && x.Status == 0).ToList();
        }

        public IEnumerable<ComboBoxGrandeIDUpper> ObterTodosClientesComboBox(int empresaId)
        {
            // No Ativo filter here, so inactive clients appear; the projection to Nome runs in SQL
            // and is deferred until enumeration.
            return context.Pessoa.Where(x => x.EmpresaID == empresaId && x.Cliente && x.Status == 0).OrderBy(o => o.Nome).
                Select(s => new ComboBoxGrandeIDUpper() { ID = s.ID, Nome = s.Nome }).OrderBy(o => o.Nome);
        }

        public IList<Pessoa> ObterTodosClientesContendoCodigo(int empresaId, string codigo)
        {
            // Matches any client whose Codigo contains the given text as a substring, not only an
            // exact code.
            return context.Pessoa.Where(x => x.Cliente && x.EmpresaID == empresaId && x.Codigo.Contains(codigo) && x.Ativo && x.Status == 0).ToList();
        }

        public IList<Pessoa> ObterTodosClientesContendoNome(int empresaId, string nome)
        {
            return context.Pessoa.Where(x => x.Cliente && x.EmpresaID == empresaId && x.Nome.Contains(nome) && x.Ativo && x.Status == 0).ToList();
        }

        public IList<Pessoa> ObterTodosTransportadores(int empresaId)
        {
            return context.Pessoa.Where(x => x.Transportador && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosTransportadoresComboBox(int empresaId)
        {
            return context.Pessoa.Where(x => x.Transportador && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).OrderBy(o => o.Nome).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }

        public IList<Pessoa> ObterTodosEntregadoresAtivo(int empresaId, long estabelecimentoId)
        {
            // Unlike the ComboBox variant below, this list applies the establishment rule: people
            // with no establishment links are always included.
            return context.Pessoa.Where(x => x.Entregador && x.EmpresaID == empresaId && x.Ativo && x.Status == 0 &&
                 (!x.PessoaEstabelecimento.Any() || x.PessoaEstabelecimento.Any(a => a.EstabelecimentoID == estabelecimentoId))).OrderBy(o => o.Nome).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterTodosEntregadoresAtivoComboBox(int empresaId)
        {
            // Takes no establishment, so it returns every active delivery person of the company
            // regardless of links.
            return context.Pessoa.Where(x => x.Entregador && x.EmpresaID == empresaId && x.Ativo && x.Status == 0).OrderBy(o => o.Nome).ToList().
                Select(s => new ComboBoxGrandeID() { id = s.ID, nome = s.ApelidoOuNome }).OrderBy(o => o.nome);
        }
    }
}
