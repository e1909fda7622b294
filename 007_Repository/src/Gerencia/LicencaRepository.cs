/*
 * Reads a company's open license (the one with no Conclusao) through the EF context and answers
 * questions about it: which modules are active now, which license period applies, and how many
 * units of each license type were granted. Most methods start from GetLicenca or from a Licenca
 * the caller passes in. They filter its LicencaModulo or LicencaPeriodo collections against the
 * current clock, then turn the result into a flag object, a semicolon string, a list of Modulo
 * rows or a summed count. GetModulosAtivosPorPeriodo is the shared filter behind the module
 * methods, and it adds an Admin entry whenever none is active. Every quantity method catches all
 * exceptions and returns 0, so a missing license, period or quantity row reads as zero.
 */
using Models.Gerencia;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Gerencia
{
    /// <summary>
    /// Repository for Licenca entities; the queries below use the context handed to the base class.
    /// </summary>
    public class LicencaRepository : GenericRepository<Licenca>
    {
        public LicencaRepository(Models.EntitiesContext context) : base(context) { }
        /// <summary>
        /// Returns the first license of the company whose Conclusao is null, or null when there is
        /// none. There is no OrderBy, so if several open licenses exist, which one comes back
        /// depends on query order. Callers that dereference the result without a licencaDefault
        /// throw NullReferenceException when it is null.
        /// </summary>
        public Licenca GetLicenca(int empresaId)
        {
            return context.Licenca.FirstOrDefault(x => x.EmpresaID == empresaId 
            && x.Conclusao == null);
        }
        /// <summary>
        /// Returns every module row of the license regardless of its dates, unlike
        /// GetModulosAtivosPorPeriodo. Passing licencaDefault skips the GetLicenca query when the
        /// caller already holds the license.
        /// </summary>
        public List<LicencaModulo> GetLicencasModulos(int empresaId, Licenca licencaDefault = null)
        {
            return (licencaDefault ?? GetLicenca(empresaId)).LicencaModulo.ToList();
        }
        /// <summary>
        /// Any exception, such as a null license, is swallowed and a freshly constructed
        /// ModulosAtivos is returned. On success, Administrativo is always true because the period
        /// filter inserts an Admin entry.
        /// </summary>
        public ModulosAtivos GetModulosAtivos(int empresaId, Licenca licencaDefault = null)
        {
            try
            {
                Licenca licenca = (licencaDefault ?? GetLicenca(empresaId));
                IEnumerable<LicencaModulo> licencaModulos = GetModulosAtivosPorPeriodo(licenca);
                return GetModulosObjeto(licencaModulos);
            }
            catch { }
            return new ModulosAtivos();
        }
        /// <summary>
        /// Sets one boolean per module by scanning the list once per flag; a flag is true if any
        /// row carries that ModuloID. Example: rows with ModuloID Admin and Fiscal give
        /// Administrativo = true and Fiscal = true, with every other flag false. If enumeration
        /// throws partway, flags already assigned keep their values and the rest keep their
        /// constructor defaults.
        /// </summary>
        public ModulosAtivos GetModulosObjeto(IEnumerable<LicencaModulo> licencaModulos)
        {
            ModulosAtivos modulos = new ModulosAtivos();
            try
            {
                modulos.Administrativo = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Admin);
                modulos.AeB = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.AeB);
                modulos.API = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.API);
                modulos.BI = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.BI);
                modulos.CallCenter = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.CallCenter);
                modulos.Cervejaria = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Cervejaria);
                modulos.Conciliacao = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Conciliacao);
                modulos.Contrato = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Contrato);
                modulos.CRM = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.CRM);
                modulos.Delivery = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Delivery);
                modulos.Estoque = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Estoque);
                modulos.Evento = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Evento);
                modulos.Financeiro = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Financeiro);
                modulos.Fiscal = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Fiscal);
                modulos.Gerenciador = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.GerenciadorEstabelecimento);
                modulos.Guardiao = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Guardiao);
                modulos.Manufatura = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Manufatura);
                modulos.Movimentacao = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Movimentacao);
                modulos.Patrimonio = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Patrimonio);
                modulos.Ponto = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Ponto);
                modulos.RH = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.RH);
                modulos.SPED = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.SPED);
                modulos.Smart = licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Smart);
            }
            catch { }
            return modulos;
        }
        /// <summary>
        /// Builds a semicolon-terminated list of active module IDs. It always starts with "1;", and
        /// Admin is not checked separately. The other IDs are appended in the fixed order of the
        /// checks below, not in row order. Example: with AeB and CRM active the result is "1;" then
        /// the AeB id, ";", the CRM id, ";". There is no try/catch here, so a null license throws
        /// to the caller.
        /// </summary>
        public string GetModulosAtivosComRetornoString(int empresaId, Licenca licencaDefault = null)
        {
            Licenca licenca = (licencaDefault ?? GetLicenca(empresaId));
            IEnumerable<LicencaModulo> modulos = GetModulosAtivosPorPeriodo(licenca);
            string modulosMarcados = "1" + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.AeB))
                modulosMarcados += ((byte)Modulo.AeB) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.API))
                modulosMarcados += ((byte)Modulo.API) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.BI))
                modulosMarcados += ((byte)Modulo.BI) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.CallCenter))
                modulosMarcados += ((byte)Modulo.CallCenter) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Cervejaria))
                modulosMarcados += ((byte)Modulo.Cervejaria) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Conciliacao))
                modulosMarcados += ((byte)Modulo.Conciliacao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Contrato))
                modulosMarcados += ((byte)Modulo.Contrato) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.CRM))
                modulosMarcados += ((byte)Modulo.CRM) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Delivery))
                modulosMarcados += ((byte)Modulo.Delivery) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Estoque))
                modulosMarcados += ((byte)Modulo.Estoque) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Evento))
                modulosMarcados += ((byte)Modulo.Evento) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Financeiro))
                modulosMarcados += ((byte)Modulo.Financeiro) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Fiscal))
                modulosMarcados += ((byte)Modulo.Fiscal) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.GerenciadorEstabelecimento))
                modulosMarcados += ((byte)Modulo.GerenciadorEstabelecimento) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Guardiao))
                modulosMarcados += ((byte)Modulo.Guardiao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Manufatura))
                modulosMarcados += ((byte)Modulo.Manufatura) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Movimentacao))
                modulosMarcados += ((byte)Modulo.Movimentacao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Patrimonio))
                modulosMarcados += ((byte)Modulo.Patrimonio) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Ponto))
                modulosMarcados += ((byte)Modulo.Ponto) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.RH))
                modulosMarcados += ((byte)Modulo.RH) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.SPED))
                modulosMarcados += ((byte)Modulo.SPED) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)Modulo.Smart))
                modulosMarcados += ((byte)Modulo.Smart) + ";";
            return modulosMarcados;
        }
        /// <summary>
        /// Loads the Modulo entity for each active module by key with Find, which looks first at
        /// entities the context already tracks. The list follows the order of these checks, which
        /// puts Smart before SPED, unlike the other two module methods. Admin is always included
        /// because the filter adds it. If Find matches no row it returns null, and that null is
        /// added to the list.
        /// </summary>
        public List<Modulo> ModulosAtivos(int empresaId, Licenca licencaDefault = null)
        {
            Licenca licenca = (licencaDefault ?? GetLicenca(empresaId));
            List<Modulo> modulos = new List<Modulo>();
            IEnumerable<LicencaModulo> licencaModulos = GetModulosAtivosPorPeriodo(licenca);
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Admin))
                modulos.Add(context.Modulo.Find((short)Models.Seguranca.Modulo.Admin));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.AeB))
                modulos.Add(context.Modulo.Find((short)Modulo.AeB));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.API))
                modulos.Add(context.Modulo.Find((short)Modulo.API));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.BI))
                modulos.Add(context.Modulo.Find((short)Modulo.BI));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.CallCenter))
                modulos.Add(context.Modulo.Find((short)Modulo.CallCenter));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Cervejaria))
                modulos.Add(context.Modulo.Find((short)Modulo.Cervejaria));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Conciliacao))
                modulos.Add(context.Modulo.Find((short)Modulo.Conciliacao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Contrato))
                modulos.Add(context.Modulo.Find((short)Modulo.Contrato));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.CRM))
                modulos.Add(context.Modulo.Find((short)Modulo.CRM));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Delivery))
                modulos.Add(context.Modulo.Find((short)Modulo.Delivery));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Estoque))
                modulos.Add(context.Modulo.Find((short)Modulo.Estoque));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Evento))
                modulos.Add(context.Modulo.Find((short)Modulo.Evento));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Financeiro))
                modulos.Add(context.Modulo.Find((short)Modulo.Financeiro));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Fiscal))
                modulos.Add(context.Modulo.Find((short)Modulo.Fiscal));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.GerenciadorEstabelecimento))
                modulos.Add(context.Modulo.Find((short)Modulo.GerenciadorEstabelecimento));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Guardiao))
                modulos.Add(context.Modulo.Find((short)Modulo.Guardiao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Manufatura))
                modulos.Add(context.Modulo.Find((short)Modulo.Manufatura));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Movimentacao))
                modulos.Add(context.Modulo.Find((short)Modulo.Movimentacao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Patrimonio))
                modulos.Add(context.Modulo.Find((short)Modulo.Patrimonio));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Ponto))
                modulos.Add(context.Modulo.Find((short)Modulo.Ponto));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.RH))
                modulos.Add(context.Modulo.Find((short)Modulo.RH));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.Smart))
                modulos.Add(context.Modulo.Find((short)Modulo.Smart));
            if (licencaModulos.Any(x => x.ModuloID == (byte)Modulo.SPED))
                modulos.Add(context.Modulo.Find((short)Modulo.SPED));
            return modulos;
        }
        /// <summary>
        /// A license with Tipo 0 gets the period with the highest ID, whatever its dates. Every
        /// other Tipo takes the first period that started before now and is either open or ends
        /// after now. The comparison uses the full DateTime.Now, so a Conclusao at midnight today
        /// already excludes the period. This overload returns null when nothing matches; the int
        /// overload throws instead.
        /// </summary>
        public LicencaPeriodo GetLicencaPeriodo(Licenca licenca)
        {
            // Se a licença for teste
            if (licenca.Tipo == 0)
                return licenca.LicencaPeriodo.OrderByDescending(x => x.ID).FirstOrDefault();
            else
                return licenca.LicencaPeriodo.FirstOrDefault(x => (x.Inicio < DateTime.Now && x.Conclusao == null) || (x.Inicio < DateTime.Now && x.Conclusao > DateTime.Now));
        }
        /// <summary>
        /// Fetches the license itself, so a company with no open license throws
        /// NullReferenceException here. Tipo 1 and 2 compare against DateTime.Now.Date, so a period
        /// whose Conclusao is today at midnight still counts. A Tipo other than 0, 1 or 2 matches
        /// no branch and returns the empty LicencaPeriodo created below instead of throwing.
        /// </summary>
        public LicencaPeriodo GetLicencaPeriodo(int empresaId)
        {
            Licenca licenca = GetLicenca(empresaId);
            LicencaPeriodo licencaPeriodo = new LicencaPeriodo();
            // Se a licença for teste
            if (licenca.Tipo == 0)
                licencaPeriodo = licenca.LicencaPeriodo.OrderByDescending(x => x.ID).FirstOrDefault();
            // Se não for uma licença de teste
            else if (licenca.Tipo == 1 || licenca.Tipo == 2)
                licencaPeriodo = licenca.LicencaPeriodo.FirstOrDefault(x => (DateTime.Now.Date >= x.Inicio && x.Conclusao == null) || (DateTime.Now.Date >= x.Inicio && DateTime.Now.Date <= x.Conclusao));
            // Only a null from one of the FirstOrDefault calls reaches this throw.
            if (licencaPeriodo == null)
                throw new Exception("Período de Licença não encontrado");
            return licencaPeriodo;
        }
        /// <summary>
        /// Ignores both Tipo and dates and picks the period with the highest ID. Quantity methods
        /// built on it can therefore read a period that has not started yet or has already ended.
        /// </summary>
        public LicencaPeriodo GetLicencaPeriodoRecente(int empresaId)
        {
            Licenca licenca = GetLicenca(empresaId);
            LicencaPeriodo licencaPeriodo = licenca.LicencaPeriodo.OrderByDescending(x => x.ID).FirstOrDefault();
            if (licencaPeriodo == null)
                throw new Exception("Período de Licença não encontrado");
            return licencaPeriodo;
        }
        /// <summary>
        /// Uses the date-based GetLicencaPeriodo and returns the Qtde of the first open
        /// UsuarioDesktop row, not a sum over several rows. The exception thrown when no row
        /// matches is caught just below, so every failure returns 0.
        /// </summary>
        public int GetUsuariosQtde(int empresaId)
        {
            try
            {
                LicencaPeriodo licencaPeriodo = GetLicencaPeriodo(empresaId);
                LicencaHistoricoQtde licencaHistoricoQtde = licencaPeriodo.LicencaHistoricoQtde.FirstOrDefault(x => x.LicencaTipoID == (int)LicencaTipo.UsuarioDesktop && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    throw new Exception("Quantidade de licença para usuário não encontrado");
                return licencaHistoricoQtde.Qtde;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Same path as GetUsuariosQtde, but for the Estabelecimento license type; any failure
        /// returns 0.
        /// </summary>
        public int GetEstabelecimentoQtde(int empresaId)
        {
            try
            {
                LicencaPeriodo licencaPeriodo = GetLicencaPeriodo(empresaId);
                LicencaHistoricoQtde licencaHistoricoQtde = licencaPeriodo.LicencaHistoricoQtde.FirstOrDefault(x => x.LicencaTipoID == (int)LicencaTipo.Estabelecimento && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    throw new Exception("Quantidade de licença para estabelecimento não encontrado");
                return licencaHistoricoQtde.Qtde;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums every open PDVDesktop and PDVMobile row of the date-based period. Example: open
        /// rows with Qtde 3 (desktop) and 2 (mobile) give 5. When no row matches, Sum over the
        /// empty sequence gives 0.
        /// </summary>
        public int GetPDVDesktopOuMobileQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodo(empresaId).LicencaHistoricoQtde.Where(x => (x.LicencaTipoID == (int)LicencaTipo.PDVDesktop || x.LicencaTipoID == (int)LicencaTipo.PDVMobile) && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Unlike GetPDVDesktopOuMobileQtde, this reads the most recent period by ID. Adding this
        /// result to GetPDVMobileQtde can therefore differ from the combined method when the newest
        /// period is not the current one.
        /// </summary>
        public int GetPDVDesktopQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.PDVDesktop && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums open PDVMobile rows of the most recent period by ID; failures return 0.
        /// </summary>
        public int GetPDVMobileQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.PDVMobile && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums open Balanca rows of the most recent period by ID; no license or no period returns
        /// 0.
        /// </summary>
        public int GetPDVBalancaQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.Balanca && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums open IntegradorIPOS rows of the most recent period by ID; failures return 0.
        /// </summary>
        public int GetPDVIntegradorQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.IntegradorIPOS && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums open AutoAtendimento rows of the most recent period by ID; failures return 0.
        /// </summary>
        public int GetPDVAutoAtendimentoQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.AutoAtendimento && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Sums open IStock rows of the most recent period by ID; failures return 0.
        /// </summary>
        public int GetIStockQtde(int empresaId)
        {
            try
            {
                IEnumerable<LicencaHistoricoQtde> licencaHistoricoQtde = GetLicencaPeriodoRecente(empresaId).LicencaHistoricoQtde.Where(x => x.LicencaTipoID == (int)LicencaTipo.IStock && x.Conclusao == null);
                if (licencaHistoricoQtde == null)
                    return 0;
                return licencaHistoricoQtde.Sum(s => s.Qtde);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Keeps modules with Inicio &lt;= now and with Conclusao either null or &gt;= now.
        /// Example: a module started yesterday and ending tomorrow is kept, and one that ended an
        /// hour ago is dropped. If Admin is not among them, a new, unsaved LicencaModulo with only
        /// ModuloID set is appended, so every caller sees Admin as active. A null licenca throws
        /// NullReferenceException.
        /// </summary>
        public IEnumerable<LicencaModulo> GetModulosAtivosPorPeriodo(Licenca licenca)
        {
            // ToList turns the result into a list so the Admin entry can be added, and so later
            // Any calls reuse this single evaluation instead of re-running the filter.
            List<LicencaModulo> modulosAtivos = licenca.LicencaModulo.Where(x => x.Inicio <= DateTime.Now && (x.Conclusao == null || x.Conclusao.Value >= DateTime.Now)).ToList();

            // The Admin check compares against the int value of the enum while the inserted entry
            // uses its short value; both are the same number.
            if (!modulosAtivos.Any(a => a.ModuloID == (int)Modulo.Admin))
            {
                LicencaModulo admin = new LicencaModulo();
                admin.ModuloID = (short)Modulo.Admin;
                modulosAtivos.Add(admin);
            }


            return modulosAtivos;
        }


    }
}
