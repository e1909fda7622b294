using Models.Gerencia;
using Models.Seguranca;
using Enumerador.dbo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repository.Gerencia
{
    public class LicencaRepository : GenericRepository<Licenca>
    {
        public LicencaRepository(Models.EntitiesContext context) : base(context) { }
        /// <summary>
        /// The current licence is the company's one with no Conclusao. Returns null when none
        /// exists, and most callers here dereference the result without checking.
        /// </summary>
        public Licenca GetLicenca(int empresaId)
        {
            return context.Licenca.FirstOrDefault(x => x.EmpresaID == empresaId 
            && x.Conclusao == null);
        }
        /// <summary>
        /// Lists every module row of the licence, including expired or future ones. With no current
        /// licence this throws a NullReferenceException.
        /// </summary>
        public List<LicencaModulo> GetLicencasModulos(int empresaId, Licenca licencaDefault = null)
        {
            return (licencaDefault ?? GetLicenca(empresaId)).LicencaModulo.ToList();
        }
        /// <summary>
        /// Returns flags for the modules active today. Any failure, including a missing licence,
        /// yields an all-false ModulosAtivos rather than an exception.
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
        /// Each flag is true when at least one row has that module ID, so duplicate rows are
        /// harmless. If enumeration fails partway, the flags set so far are kept and the rest stay
        /// false.
        /// </summary>
        public ModulosAtivos GetModulosObjeto(IEnumerable<LicencaModulo> licencaModulos)
        {
            ModulosAtivos modulos = new ModulosAtivos();
            try
            {
                modulos.Administrativo = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Administrativo);
                modulos.AeB = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.AeB);
                modulos.API = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.API);
                modulos.BI = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.BI);
                modulos.CallCenter = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.CallCenter);
                modulos.Cervejaria = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Cervejaria);
                modulos.Conciliacao = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Conciliacao);
                modulos.Contrato = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Contrato);
                modulos.CRM = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.CRM);
                modulos.Delivery = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Delivery);
                modulos.Estoque = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Estoque);
                modulos.Evento = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Evento);
                modulos.Financeiro = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Financeiro);
                modulos.Fiscal = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Fiscal);
                modulos.Gerenciador = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Gerenciador);
                modulos.Guardiao = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Guardiao);
                modulos.Manufatura = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Manufatura);
                modulos.Movimentacao = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Movimentacao);
                modulos.Patrimonio = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Patrimonio);
                modulos.Ponto = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Ponto);
                modulos.RH = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.RH);
                modulos.SPED = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.SPED);
                modulos.Smart = licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Smart);
            }
            catch { }
            return modulos;
        }
        /// <summary>
        /// Builds a list of module codes, each followed by ";", in the order of the checks below,
        /// for example "1;" plus one code per active module. It always starts with "1;" and there
        /// is no Admin check, so that code appears only once. A missing licence throws here, unlike
        /// in GetModulosAtivos.
        /// </summary>
        public string GetModulosAtivosComRetornoString(int empresaId, Licenca licencaDefault = null)
        {
            Licenca licenca = (licencaDefault ?? GetLicenca(empresaId));
            IEnumerable<LicencaModulo> modulos = GetModulosAtivosPorPeriodo(licenca);
            string modulosMarcados = "1" + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.AeB))
                modulosMarcados += ((byte)ModuloID.AeB) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.API))
                modulosMarcados += ((byte)ModuloID.API) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.BI))
                modulosMarcados += ((byte)ModuloID.BI) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.CallCenter))
                modulosMarcados += ((byte)ModuloID.CallCenter) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Cervejaria))
                modulosMarcados += ((byte)ModuloID.Cervejaria) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Conciliacao))
                modulosMarcados += ((byte)ModuloID.Conciliacao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Contrato))
                modulosMarcados += ((byte)ModuloID.Contrato) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.CRM))
                modulosMarcados += ((byte)ModuloID.CRM) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Delivery))
                modulosMarcados += ((byte)ModuloID.Delivery) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Estoque))
                modulosMarcados += ((byte)ModuloID.Estoque) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Evento))
                modulosMarcados += ((byte)ModuloID.Evento) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Financeiro))
                modulosMarcados += ((byte)ModuloID.Financeiro) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Fiscal))
                modulosMarcados += ((byte)ModuloID.Fiscal) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Gerenciador))
                modulosMarcados += ((byte)ModuloID.Gerenciador) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Guardiao))
                modulosMarcados += ((byte)ModuloID.Guardiao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Manufatura))
                modulosMarcados += ((byte)ModuloID.Manufatura) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Movimentacao))
                modulosMarcados += ((byte)ModuloID.Movimentacao) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Patrimonio))
                modulosMarcados += ((byte)ModuloID.Patrimonio) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Ponto))
                modulosMarcados += ((byte)ModuloID.Ponto) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.RH))
                modulosMarcados += ((byte)ModuloID.RH) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.SPED))
                modulosMarcados += ((byte)ModuloID.SPED) + ";";
            if (modulos.Any(x => x.ModuloID == (byte)ModuloID.Smart))
                modulosMarcados += ((byte)ModuloID.Smart) + ";";
            return modulosMarcados;
        }
        /// <summary>
        /// Loads the Modulo entity for each active module. Admin always comes first because
        /// GetModulosAtivosPorPeriodo guarantees it, and Smart is checked before SPED here, unlike
        /// in the string version. If the Modulo table lacks an ID, Find returns null and that null
        /// is added to the list.
        /// </summary>
        public List<Modulo> ModulosAtivos(int empresaId, Licenca licencaDefault = null)
        {
            Licenca licenca = (licencaDefault ?? GetLicenca(empresaId));
            List<Modulo> modulos = new List<Modulo>();
            IEnumerable<LicencaModulo> licencaModulos = GetModulosAtivosPorPeriodo(licenca);
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Administrativo))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Administrativo));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.AeB))
                modulos.Add(context.Modulo.Find((byte)ModuloID.AeB));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.API))
                modulos.Add(context.Modulo.Find((byte)ModuloID.API));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.BI))
                modulos.Add(context.Modulo.Find((byte)ModuloID.BI));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.CallCenter))
                modulos.Add(context.Modulo.Find((byte)ModuloID.CallCenter));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Cervejaria))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Cervejaria));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Conciliacao))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Conciliacao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Contrato))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Contrato));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.CRM))
                modulos.Add(context.Modulo.Find((byte)ModuloID.CRM));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Delivery))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Delivery));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Estoque))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Estoque));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Evento))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Evento));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Financeiro))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Financeiro));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Fiscal))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Fiscal));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Gerenciador))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Gerenciador));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Guardiao))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Guardiao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Manufatura))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Manufatura));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Movimentacao))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Movimentacao));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Patrimonio))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Patrimonio));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Ponto))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Ponto));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.RH))
                modulos.Add(context.Modulo.Find((byte)ModuloID.RH));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.Smart))
                modulos.Add(context.Modulo.Find((byte)ModuloID.Smart));
            if (licencaModulos.Any(x => x.ModuloID == (byte)ModuloID.SPED))
                modulos.Add(context.Modulo.Find((byte)ModuloID.SPED));
            return modulos;
        }
        /// <summary>
        /// Tipo 0 takes the period with the highest ID regardless of dates. Other types take the
        /// first period that started before now and is open or ends after now. This overload
        /// compares with DateTime.Now including the time, and returns null rather than throwing
        /// when nothing matches.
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
        /// Unlike the overload that takes a Licenca, this one compares against today's date with
        /// inclusive bounds, so a period ending today still counts for the whole day. It throws
        /// when no period matches, and also when Tipo is neither 0, 1 nor 2, because the
        /// placeholder period is then replaced by nothing.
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
            if (licencaPeriodo == null)
                throw new Exception("Período de Licença não encontrado");
            return licencaPeriodo;
        }
        /// <summary>
        /// Ignores the period dates and always uses the period with the highest ID. The PDV, scale,
        /// integrator, kiosk and IStock counts read from this period, while users, sites and the
        /// combined PDV count read from the date-based GetLicencaPeriodo.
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
        /// Returns 0 when the licence, the period or an open UsuarioDesktop quantity row is
        /// missing, so callers can't tell "no licence" from "zero users". If several open rows
        /// exist, only the first is used.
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
        /// Same as GetUsuariosQtde, for the Estabelecimento type. Any failure becomes 0.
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
        /// Adds the desktop and mobile PDV counts of the date-matched period, so it can differ from
        /// GetPDVDesktopQtde plus GetPDVMobileQtde when the newest period is not the current one.
        /// For example, with 3 desktop and 2 mobile terminals it returns 5.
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
        /// Sums every open PDVDesktop row of the newest period. With no matching rows Sum returns
        /// 0, and any exception, such as a missing licence or period, also gives 0.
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
        /// Returns the modules whose Inicio is at or before now and whose Conclusao is null or at
        /// or after now. Admin is always present in the result: if the licence has no current Admin
        /// row, an unsaved LicencaModulo with only ModuloID set is appended, so callers always
        /// report Admin as active.
        /// </summary>
        public IEnumerable<LicencaModulo> GetModulosAtivosPorPeriodo(Licenca licenca)
        {
            List<LicencaModulo> modulosAtivos = licenca.LicencaModulo.Where(x => x.Inicio <= DateTime.Now && (x.Conclusao == null || x.Conclusao.Value >= DateTime.Now)).ToList();

            // The added Admin entry has default Inicio and Conclusao and no link to the licence;
            // it exists only in this returned list.
            if (!modulosAtivos.Any(a => a.ModuloID == (int)ModuloID.Administrativo))
            {
                LicencaModulo admin = new LicencaModulo();
                admin.ModuloID = (short)ModuloID.Administrativo;
                modulosAtivos.Add(admin);
            }


            return modulosAtivos;
        }


    }
}
