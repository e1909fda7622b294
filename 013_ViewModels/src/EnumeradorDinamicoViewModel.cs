/*
 * Turns an enum type name given as a string into one of a fixed set of enum types, then works with
 * that type through GenericEnum. Lista builds a new list of ComboBoxGrandeIDUpper items, each
 * copying one entry's ID and Name, sorted by Name. Valor passes a value to GetDescription for the
 * chosen type and returns the resulting string. Both methods test the same set of names in an
 * if/else-if chain and keep no state between calls. A name matching no branch falls through to a
 * fallback: an empty list from Lista and null from Valor.
 */
using Enumerador;
using Enumerador.dbo;
using Enumerador.Estoque;
using Enumerador.Financeiro;
using Enumerador.Gerencia;
using Enumerador.Movimentacao;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Componente;

namespace ViewModels
{
    /// <summary>
    /// Has no fields, so every call depends only on its arguments and on GenericEnum, and calls can
    /// come in any order.
    /// </summary>
    public static class EnumeradorDinamicoViewModel
    {

        /// <summary>
        /// Returns a newly built list of ID/Nome pairs for the enum whose simple type name equals
        /// enumerador. Each branch runs the same pipeline: EnumList for that type, an optional
        /// Where filter, OrderBy on Name, a projection into ComboBoxGrandeIDUpper, then ToList. The
        /// list is new on each call, so a caller may add, remove or reorder items without affecting
        /// later results.
        /// </summary>
        public static List<ComboBoxGrandeIDUpper> Lista(string enumerador)
        {

            // Matching uses string ==, which is ordinal and case-sensitive. "dispositivotipo" or
            // "DispositivoTipo " with a trailing space matches no branch and ends in the
            // empty-list fallback. A null enumerador makes every test false without throwing.
            if (enumerador == "DispositivoTipo")
            {
                // OrderBy is a stable sort on Name with the default string comparer. Entries with
                // equal Names keep the order EnumList gave them, and ID plays no part in the
                // ordering. Only ID and Name are copied into the new items.
                return GenericEnum<DispositivoTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "ContaSituacao")
            {
                // Each key string is exactly the simple name of the enum type used in its branch,
                // so callers pass the enum's type name as written in code.
                return GenericEnum<ContaSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "ContaTipo")
            {
                return GenericEnum<ContaTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "EstornoSituacao")
            {
                return GenericEnum<EstornoSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FormaPagamentoTipo")
            {
                return GenericEnum<FormaPagamentoTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "PlanoContaNatureza")
            {
                return GenericEnum<PlanoContaNatureza>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "TransferenciaContaNatureza")
            {
                return GenericEnum<TransferenciaContaNatureza>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "TransferenciaContaSituacao")
            {
                return GenericEnum<TransferenciaContaSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "AcertoAjusteSituacao")
            {
                // Like most branches, this one has no Where filter, so every entry EnumList
                // returns for the type appears in the sorted result.
                return GenericEnum<AcertoAjusteSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "BalancoSituacao")
            {
                return GenericEnum<BalancoSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "CotacaoCompraSituacao")
            {
                return GenericEnum<CotacaoCompraSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "CotacaoCompraTipo")
            {
                return GenericEnum<CotacaoCompraTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "EstoqueSituacao")
            {
                return GenericEnum<EstoqueSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "EstoqueTipo")
            {
                // The type is written with its full namespace, Enumerador.Estoque.EstoqueTipo, so
                // this branch binds to that type whatever else the using directives bring into
                // scope. Valor names it the same way, so both methods use the same type for the
                // key "EstoqueTipo".
                return GenericEnum<Enumerador.Estoque.EstoqueTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "PedidoCompraSituacao")
            {
                return GenericEnum<PedidoCompraSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "SolicitacaoCompraSituacao")
            {
                return GenericEnum<SolicitacaoCompraSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "TransferenciaEstoqueItemSituacao")
            {
                return GenericEnum<TransferenciaEstoqueItemSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "TipoLicenca")
            {
                return GenericEnum<TipoLicenca>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "AssinaturaOcorrenciaTipo")
            {
                return GenericEnum<AssinaturaOcorrenciaTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "LeadStatus")
            {
                return GenericEnum<LeadStatus>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "LeadTipo")
            {
                return GenericEnum<LeadTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "LeadDestino")
            {
                return GenericEnum<LeadDestino>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FluxoModelo")
            {
                return GenericEnum<FluxoModelo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FluxoPrioridade")
            {
                return GenericEnum<FluxoPrioridade>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FluxoTipo")
            {
                return GenericEnum<FluxoTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FluxoStatus")
            {
                // Supporting another enum needs a branch in this chain and one in Valor, with the
                // same key string. If either is missing, that name gets an empty list here or a
                // null description there.
                return GenericEnum<FluxoStatus>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "EncomendaStatus")
            {
                return GenericEnum<EncomendaStatus>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "FrenteCaixaTipo")
            {
                return GenericEnum<FrenteCaixaTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "ItemTipo")
            {
                return GenericEnum<ItemTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "MarketPlaceTipo")
            {
                // Entries with ID 6, 4 or 15 are dropped before sorting, and every other ID passes
                // through. For example, if EnumList yielded IDs 1, 4, 7 and 15, only 1 and 7 would
                // be kept and then ordered by Name. Valor has no such filter, so those three IDs
                // can still be described.
                return GenericEnum<MarketPlaceTipo>.EnumList().Where(w => w.ID != 6 && w.ID != 4 && w.ID != 15).OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();
            }
            else if (enumerador == "MovimentoNatureza")
            {
                return GenericEnum<MovimentoNatureza>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "MovimentoSituacao")
            {
                return GenericEnum<MovimentoSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "OrcamentoSituacao")
            {
                return GenericEnum<OrcamentoSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "ProdutoTipo")
            {
                return GenericEnum<ProdutoTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "RomaneioSituacao")
            {
                return GenericEnum<RomaneioSituacao>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "VendaModalidade")
            {
                // Unlike the MarketPlaceTipo branch, this filter names the IDs to keep: 0, 1, 2, 3
                // and 5. Any other ID, such as 4 or 6, is left out. A value added to
                // VendaModalidade with a new ID will not appear here unless it is added to this
                // condition. The order of the OR terms does not change the result.
                return GenericEnum<VendaModalidade>.EnumList().Where(w => w.ID == 0 || w.ID == 2 || w.ID == 3 || w.ID == 5 || w.ID == 1).OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();
            }
            else if (enumerador == "VendaSituacao")
            {
                // Removes IDs 5 and 4 and lists every other VendaSituacao entry. Valor still
                // describes those two IDs, so a stored 4 or 5 can be shown as text even though it
                // cannot be picked from this list.
                return GenericEnum<VendaSituacao>.EnumList().Where(w => w.ID != 5 && w.ID != 4).OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "DocumentoTipo")
            {
                return GenericEnum<DocumentoTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();

            }
            else if (enumerador == "PessoaTipo")
            {
                // This is the last name Lista recognizes; reaching the else below means none of
                // the equality tests matched.
                return GenericEnum<PessoaTipo>.EnumList().OrderBy(x => x.Name).Select(i => new ComboBoxGrandeIDUpper()
                {
                    ID = i.ID,
                    Nome = i.Name
                }).ToList();
            }
            else
            {
                // Unrecognized or null names return an empty list, not null, so callers can
                // enumerate the result without a null check. A misspelled key therefore shows up
                // as an empty list rather than an error.
                return new List<ComboBoxGrandeIDUpper>();
            }



        }

        /// <summary>
        /// Returns the text GenericEnum.GetDescription produces for valor under the enum type named
        /// by enumerador. valor is typed object, defaults to null and is forwarded unchanged, so
        /// GetDescription decides how a null, a number or an enum member is handled. No filtering
        /// happens here, so IDs that Lista hides for MarketPlaceTipo, VendaModalidade and
        /// VendaSituacao still get a description.
        /// </summary>
        public static string Valor(string enumerador, object valor = null)
        {
            // Keys are matched with the same ordinal, case-sensitive == as in Lista. They are
            // tested in a slightly different order, with MarketPlaceTipo after VendaSituacao here,
            // but this has no effect because each string can match at most one branch.
            if (enumerador == "DispositivoTipo")
            {
                return GenericEnum<DispositivoTipo>.GetDescription(valor);

            }
            else if (enumerador == "ContaSituacao")
            {
                return GenericEnum<ContaSituacao>.GetDescription(valor);

            }
            else if (enumerador == "ContaTipo")
            {
                return GenericEnum<ContaTipo>.GetDescription(valor);

            }
            else if (enumerador == "EstornoSituacao")
            {
                return GenericEnum<EstornoSituacao>.GetDescription(valor);

            }
            else if (enumerador == "FormaPagamentoTipo")
            {
                return GenericEnum<FormaPagamentoTipo>.GetDescription(valor);

            }
            else if (enumerador == "PlanoContaNatureza")
            {
                return GenericEnum<PlanoContaNatureza>.GetDescription(valor);

            }
            else if (enumerador == "TransferenciaContaNatureza")
            {
                return GenericEnum<TransferenciaContaNatureza>.GetDescription(valor);

            }
            else if (enumerador == "TransferenciaContaSituacao")
            {
                return GenericEnum<TransferenciaContaSituacao>.GetDescription(valor);

            }
            else if (enumerador == "AcertoAjusteSituacao")
            {
                return GenericEnum<AcertoAjusteSituacao>.GetDescription(valor);

            }
            else if (enumerador == "BalancoSituacao")
            {
                return GenericEnum<BalancoSituacao>.GetDescription(valor);

            }
            else if (enumerador == "CotacaoCompraSituacao")
            {
                return GenericEnum<CotacaoCompraSituacao>.GetDescription(valor);

            }
            else if (enumerador == "CotacaoCompraTipo")
            {
                return GenericEnum<CotacaoCompraTipo>.GetDescription(valor);

            }
            else if (enumerador == "EstoqueSituacao")
            {
                return GenericEnum<EstoqueSituacao>.GetDescription(valor);

            }
            else if (enumerador == "EstoqueTipo")
            {
                // Uses the same fully qualified EstoqueTipo as Lista, so a value and the list it
                // came from refer to the same type.
                return GenericEnum<Enumerador.Estoque.EstoqueTipo>.GetDescription(valor);

            }
            else if (enumerador == "PedidoCompraSituacao")
            {
                return GenericEnum<PedidoCompraSituacao>.GetDescription(valor);

            }
            else if (enumerador == "SolicitacaoCompraSituacao")
            {
                return GenericEnum<SolicitacaoCompraSituacao>.GetDescription(valor);

            }
            else if (enumerador == "TransferenciaEstoqueItemSituacao")
            {
                return GenericEnum<TransferenciaEstoqueItemSituacao>.GetDescription(valor);

            }
            else if (enumerador == "TipoLicenca")
            {
                return GenericEnum<TipoLicenca>.GetDescription(valor);

            }
            else if (enumerador == "AssinaturaOcorrenciaTipo")
            {
                return GenericEnum<AssinaturaOcorrenciaTipo>.GetDescription(valor);

            }
            else if (enumerador == "LeadStatus")
            {
                return GenericEnum<LeadStatus>.GetDescription(valor);

            }
            else if (enumerador == "LeadTipo")
            {
                return GenericEnum<LeadTipo>.GetDescription(valor);

            }
            else if (enumerador == "LeadDestino")
            {
                return GenericEnum<LeadDestino>.GetDescription(valor);

            }
            else if (enumerador == "FluxoModelo")
            {
                return GenericEnum<FluxoModelo>.GetDescription(valor);

            }
            else if (enumerador == "FluxoPrioridade")
            {
                return GenericEnum<FluxoPrioridade>.GetDescription(valor);

            }
            else if (enumerador == "FluxoTipo")
            {
                return GenericEnum<FluxoTipo>.GetDescription(valor);

            }
            else if (enumerador == "FluxoStatus")
            {
                return GenericEnum<FluxoStatus>.GetDescription(valor);

            }
            else if (enumerador == "EncomendaStatus")
            {
                return GenericEnum<EncomendaStatus>.GetDescription(valor);

            }
            else if (enumerador == "FrenteCaixaTipo")
            {
                return GenericEnum<FrenteCaixaTipo>.GetDescription(valor);

            }
            else if (enumerador == "ItemTipo")
            {
                return GenericEnum<ItemTipo>.GetDescription(valor);

            }
            else if (enumerador == "MovimentoNatureza")
            {
                return GenericEnum<MovimentoNatureza>.GetDescription(valor);

            }
            else if (enumerador == "MovimentoSituacao")
            {
                return GenericEnum<MovimentoSituacao>.GetDescription(valor);

            }
            else if (enumerador == "OrcamentoSituacao")
            {
                return GenericEnum<OrcamentoSituacao>.GetDescription(valor);

            }
            else if (enumerador == "ProdutoTipo")
            {
                return GenericEnum<ProdutoTipo>.GetDescription(valor);

            }
            else if (enumerador == "RomaneioSituacao")
            {
                return GenericEnum<RomaneioSituacao>.GetDescription(valor);

            }
            else if (enumerador == "VendaModalidade")
            {
                return GenericEnum<VendaModalidade>.GetDescription(valor);

            }
            else if (enumerador == "VendaSituacao")
            {
                return GenericEnum<VendaSituacao>.GetDescription(valor);

            }
            else if (enumerador == "MarketPlaceTipo")
            {
                // This is the only branch that passes a second argument, the string "Normal", to
                // GetDescription; every other type uses the one-argument call.
                return GenericEnum<MarketPlaceTipo>.GetDescription(valor, "Normal");

            }
            else if (enumerador == "DocumentoTipo")
            {
                return GenericEnum<DocumentoTipo>.GetDescription(valor);

            }
            else if (enumerador == "PessoaTipo")
            {
                return GenericEnum<PessoaTipo>.GetDescription(valor);

            }
            // Reached only when no branch matched, including a null enumerador. Callers of Valor
            // must be ready for null here, whereas Lista falls back to an empty list.
            return null;

        }

    }
}
