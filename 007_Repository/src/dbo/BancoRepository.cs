/*
 * Answers bank lookups: finds one Banco by its code, builds sorted id/text combo items from every
 * bank, and maps a bank number or code to a carteira list held by a per-bank class. The carteira
 * methods never touch the database. They pick BancoBrasil, BancoCaixa, BancoSantander,
 * BancoBradesco, BancoItau or BancoDesconhecido, and any unmatched value gets BancoDesconhecido.
 */
using Enumerador.Financeiro.Boleto;
using Infra.Resource;
using Models;
using Models.dbo;
using ViewModels.Componente;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Repository.dbo
{
    public class BancoRepository : GenericRepository<Banco>
    {
        public BancoRepository(EntitiesContext context) : base(context)
        {
        }

        /// <summary>
        /// Matches the code either as given or with one leading zero added when it is two
        /// characters long, so "33" finds a row stored as "33" or "033". codigo must not be null,
        /// since its Length is read first.
        /// </summary>
        public Banco ObterPorCodigo(string codigo)
        {
            string codigoComZero = codigo;
            if (codigoComZero.Length == 2)
            {
                codigoComZero = "0" + codigoComZero;
            }
            return this.context.Banco.FirstOrDefault(f => f.Codigo == codigo || f.Codigo == codigoComZero);
        }

        public IEnumerable<ComboBoxMedioID> ObterTodosComboBox()
        {
            // The query stays deferred and runs against the context only when enumerated. Items
            // sort by the joined "code - name" text as strings, so "104" comes before "237", and
            // "33" comes after both.
            return this.context.Banco.Select(s => new ComboBoxMedioID()
            {
                id = s.ID,
                nome = s.Codigo + " - " + s.Nome
            })
            .OrderBy(o => o.nome);
        }

        /// <summary>
        /// Each call builds a new per-bank object and copies its Carteiras into a list of anonymous
        /// { id, text } objects. The int cases use the same numbers as the string cases in
        /// GetCarteirasPorCodigo.
        /// </summary>
        public IEnumerable GetCarteiras(int bancoID)
        {
            switch (bancoID)
            {
                case 1:
                    return (from c in new BancoBrasil().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case 104:
                    return (from c in new BancoCaixa().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case 33:
                    return (from c in new BancoSantander().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case 237:
                    return (from c in new BancoBradesco().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case 341:
                    return (from c in new BancoItau().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                default:
                    return (from c in new BancoDesconhecido().Carteiras select new { id = c.Key, text = c.Value }).ToList();
            }
        }

        /// <summary>
        /// Matching is exact string equality, so a padded code such as "033" misses case "33" and
        /// gets the BancoDesconhecido list.
        /// </summary>
        public IEnumerable GetCarteirasPorCodigo(string bancoCodigo)
        {
            switch (bancoCodigo)
            {
                case "1":
                    return (from c in new BancoBrasil().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case "104":
                    return (from c in new BancoCaixa().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case "33":
                    return (from c in new BancoSantander().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case "237":
                    return (from c in new BancoBradesco().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                case "341":
                    return (from c in new BancoItau().Carteiras select new { id = c.Key, text = c.Value }).ToList();
                default:
                    return (from c in new BancoDesconhecido().Carteiras select new { id = c.Key, text = c.Value }).ToList();
            }
        }

        public string GetCarteiraNome(int bancoID, string carteira)
        {
            switch (bancoID)
            {
                case 1:
                    return (new BancoBrasil()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
                case 104:
                    return (new BancoCaixa()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
                case 33:
                    return (new BancoSantander()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
                case 237:
                    return (new BancoBradesco()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
                case 341:
                    return (new BancoItau()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
                default:
                    return (new BancoDesconhecido()).Carteiras.FirstOrDefault(x => x.Key == carteira).Value;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base GetJson only when called through a
        /// BancoRepository reference. The result is a deferred sequence over the given list.
        /// </summary>
        public new object GetJson(List<Banco> objetos)
        {
            return objetos.Select(i => new { i.ID, i.GUID, i.Codigo, i.Nome, i.Sigla});
        }
    }
}
