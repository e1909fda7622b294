/*
 * Keeps per-person credit entries and computes their balance. New entries get a fresh GUID plus a
 * Hash made from it, and ValorCreditoAtual counts only entries whose decoded Hash still equals the
 * GUID.
 */
using Models;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using ViewModels.Componente;

namespace Repository.dbo
{
    public class PessoaCreditoRepository : GenericRepository<PessoaCredito>
    {
        public PessoaCreditoRepository(EntitiesContext context) : base(context) { }
        public List<PessoaCredito> ObterCreditoPorPessoa(long pessoaId, int empresaId)
        {
            // Matching the owning person's EmpresaID as well means a person ID from another
            // company returns no rows.
            var consulta = context.PessoaCredito.Where(w => w.PessoaID == pessoaId && w.Pessoa.EmpresaID == empresaId);
            return consulta.ToList();
        }
        public PessoaCredito CriarObjetoCredito()
        {
            var credito = new PessoaCredito
            {
                Inclusao = DateTime.Now,
                Edicao = DateTime.Now,
                GUID = Guid.NewGuid(),
            };
            // Hash is computed from GUID's string form, so GUID must be set first; ValidaCredito
            // decodes it back to compare.
            credito.Hash = Infra.Security.Cryptography.Codificar(credito.GUID.ToString());
            return credito;
        }
        public bool ValidaCredito(PessoaCredito pessoaCredito)
        {
            return pessoaCredito.GUID.ToString() == Infra.Security.Cryptography.Decodificar(pessoaCredito.Hash);
        }
        public decimal ValorCreditoAtual(List<PessoaCredito> creditos)
        {
            decimal ValorAtual = 0;
            foreach (PessoaCredito item in creditos)
            {
                if (this.ValidaCredito(item))
                {
                    // Tipo 0 adds and Tipo 1 subtracts; any other Tipo is ignored. E.g. valid
                    // entries of 100 (Tipo 0) and 30 (Tipo 1) give 70, and an empty list gives 0.
                    if (item.Tipo == 0)
                    {
                        ValorAtual = ValorAtual + item.Valor;
                    }
                    else if (item.Tipo == 1)
                    {
                        ValorAtual = ValorAtual - item.Valor;
                    }
                }
            }
            return ValorAtual;
        }
    }
}
