/*
 * Records time-clock punches for people of the logged-in user's company and reads the stored day
 * records back. RegistrarPonto reads the company's PainelControlePonto settings and decides whose
 * punch it is: the person with the given CPF when Modelo is 1, otherwise the user's own person. It
 * then checks photo and location as Solicitar requires, finds or creates the month's
 * JornadaTrabalho and today's JornadaTrabalhoItem, and fills the next empty time slot.
 * Notifications are sent only after the save, so their failures change the message but never undo
 * the punch. ObterRegistrosPorData and PontoDiario only read, the latter through raw SQL mapped
 * onto JornadaTrabalhoItemViewModel.
 */
using Infra.Resource;
using Integration.Message;
using Models.Configuracao;
using Models.dbo;
using Models.Ponto;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using ViewModels.Integration;
using ViewModels.Ponto;

namespace Repository.Ponto
{
    /// <summary>
    /// Repository for JornadaTrabalho built on GenericRepository; every query below goes through
    /// the inherited context field set from the EntitiesContext passed to the constructor.
    /// </summary>
    public class JornadaTrabalhoRepository : GenericRepository<JornadaTrabalho>
    {
        public JornadaTrabalhoRepository(Models.EntitiesContext context) : base(context)
        { }

        /// <summary>
        /// Returns the first day item for the user's person and company whose Dia falls on the
        /// date's calendar day, or null when none matches. usuario.PessoaID must have a value.
        /// </summary>
        public JornadaTrabalhoItem ObterRegistrosPorData(DateTime data, Models.Seguranca.Usuario usuario)
        {
            var dates = data.Date;

            // DbFunctions.TruncateTime lets Entity Framework translate the date-only comparison to
            // SQL, since DateTime.Date cannot be used inside a LINQ to Entities query.
            return context.JornadaTrabalhoItem.FirstOrDefault(w => w.JornadaTrabalho.EmpresaID == usuario.EmpresaID && w.JornadaTrabalho.PessoaID == usuario.PessoaID.Value && DbFunctions.TruncateTime(w.Dia) == dates);
        }

        /// <summary>
        /// Returns a GenericSimpleResult whose Success is set to true only after the punch is
        /// saved. Message holds a validation text, a notification error raised after the save, or
        /// the text of a caught exception. Every validation return happens before anything is
        /// written.
        /// </summary>
        public GenericSimpleResult RegistrarPonto(RegistrarPontoViewModel ponto, Models.Seguranca.Usuario usuario)
        {
            GenericSimpleResult retorn = new GenericSimpleResult();

            try
            {
                // With no PainelControle row or no PainelControlePonto, modelo and solicitar stay
                // 0: the punch is for the user's own person and neither photo nor location is
                // required.
                var configuracoes = context.PainelControle.FirstOrDefault(f => f.EmpresaID == usuario.EmpresaID);

                byte modelo = 0;
                byte solicitar = 0;

                if (configuracoes != null && configuracoes.PainelControlePonto != null)
                {
                    modelo = configuracoes.PainelControlePonto.Modelo;
                    solicitar = configuracoes.PainelControlePonto.Solicitar;
                }

                // These defaults describe the logged-in user; the modelo 1 branch replaces them
                // with the person found by CPF. usuario.Pessoa must be loaded here.
                long pessoaID = usuario.PessoaID.Value;
                string pessoaNome = usuario.Pessoa.Nome;
                string departamentoNome = "";

                if (usuario.Pessoa.Departamento != null)
                {
                    departamentoNome = usuario.Pessoa.Departamento.Nome;
                }


                Pessoa pessoa = new Pessoa();
                Horario horario = null;

                // Modelo 1 punches for another person: the active collaborator of the same company
                // whose CPF equals ponto.CPF, who must have a Horario. Their department name is
                // used in the messages.
                if (modelo == 1)
                {
                    if (string.IsNullOrEmpty(ponto.CPF))
                    {
                        retorn.Message = "Informe o CPF";
                        return retorn;
                    }

                    pessoa = context.Pessoa.FirstOrDefault(f => f.Ativo && f.Colaborador && f.EmpresaID == usuario.EmpresaID && f.CPF == ponto.CPF);

                    if (pessoa == null)
                    {
                        retorn.Message = "Colaborador não encontrado";
                        return retorn;
                    }
                    pessoaID = pessoa.ID;
                    pessoaNome = pessoa.Nome;

                    if (!pessoa.HorarioID.HasValue)
                    {
                        retorn.Message = "Horário não vinculado ao colaborador";
                        return retorn;
                    }
                    horario = pessoa.Horario;

                    if (pessoa.Departamento != null)
                    {
                        departamentoNome = pessoa.Departamento.Nome;
                    }
                }
                else
                {
                    // The user's Pessoa is loaded again from the context, and this instance is the
                    // one whose PessoaContato receives the notification later. The schedule check
                    // and Horario come from usuario.Pessoa.
                    pessoa = context.Pessoa.FirstOrDefault(f => f.ID == usuario.PessoaID.Value);

                    if (!usuario.Pessoa.HorarioID.HasValue)
                    {
                        retorn.Message = "Horário não vinculado ao colaborador";
                        return retorn;
                    }
                    horario = usuario.Pessoa.Horario;
                }

                // Solicitar 1 requires a photo, 2 requires photo and location, 3 requires location
                // only; 0 or any other value requires neither.
                if (solicitar == 1 || solicitar == 2)
                {
                    if (string.IsNullOrEmpty(ponto.Imagem))
                    {
                        retorn.Message = "Capture a foto";
                        return retorn;
                    }
                }

                if (solicitar == 2 || solicitar == 3)
                {
                    // A coordinate of exactly 0 counts as missing, so a 0 on either axis rejects
                    // the punch.
                    if (ponto.Latitude == 0 || ponto.Longitude == 0)
                    {
                        retorn.Message = "Informe sua localização";
                        return retorn;
                    }
                }

                // Competencia is the first day of the current month. On 17 March 2024 it is
                // 1 March 2024. Each person has at most one JornadaTrabalho per company and Competencia.
                DateTime competencia = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                var jornadaTrabalho = context.JornadaTrabalho.FirstOrDefault(f => f.PessoaID == pessoaID && f.EmpresaID == usuario.EmpresaID && DbFunctions.TruncateTime(f.Competencia) == competencia);

                // The first punch of the month creates the header and saves at once so that its
                // generated ID exists before the item refers to it. HorarioID is set only here, so
                // a schedule change later in the month does not reach an existing header.
                if (jornadaTrabalho == null)
                {
                    jornadaTrabalho = new JornadaTrabalho();
                    jornadaTrabalho.GUID = Guid.NewGuid();
                    jornadaTrabalho.Inclusao = DateTime.Now;
                    jornadaTrabalho.Edicao = DateTime.Now;
                    jornadaTrabalho.EmpresaID = usuario.EmpresaID;
                    jornadaTrabalho.PessoaID = pessoaID;
                    jornadaTrabalho.PessoaNome = pessoaNome;
                    jornadaTrabalho.Competencia = competencia;
                    jornadaTrabalho.HorarioID = horario.ID;

                    context.JornadaTrabalho.Add(jornadaTrabalho);
                    context.SaveChangesBasic();
                }

                // Latitude -23.5 and Longitude -46.6 give "-23.5;-46.6"; double.ToString uses the
                // current culture, so the decimal separator follows the server's culture.
                string latLon = ponto.Latitude.ToString() + ";" + ponto.Longitude.ToString();
                // Formatting and reparsing drops the fractional seconds: a clock reading of
                // 08:05:30.750 becomes 08:05:30.
                TimeSpan pontoBatido = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));

                // This filters the header's JornadaTrabalhoItem collection with LINQ to Objects,
                // which is why Dia.Date can be used here without TruncateTime.
                var jornadaTrabalhoItem = jornadaTrabalho.JornadaTrabalhoItem.FirstOrDefault(f => f.Dia.Date == DateTime.Now.Date);

                // The day's first punch becomes Entrada with its photo and location. The planned
                // times for that weekday are copied from the Horario, so later schedule edits do
                // not change days already started.
                if (jornadaTrabalhoItem == null)
                {
                    jornadaTrabalhoItem = new JornadaTrabalhoItem();
                    jornadaTrabalhoItem.GUID = Guid.NewGuid();
                    jornadaTrabalhoItem.Inclusao = DateTime.Now;
                    jornadaTrabalhoItem.Edicao = DateTime.Now;
                    jornadaTrabalhoItem.JornadaTrabalhoID = jornadaTrabalho.ID;
                    jornadaTrabalhoItem.Dia = DateTime.Now;
                    jornadaTrabalhoItem.Entrada = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                    jornadaTrabalhoItem.DiaSemana = Infra.Resource.Data.ObterDiaSemana(DateTime.Now);

                    jornadaTrabalhoItem.EntradaImagem = ponto.Imagem;
                    jornadaTrabalhoItem.EntradaLatLon = latLon;

                    // DiaSemana 0 takes the Dom fields, 1 Seg, 2 Ter, 3 Qua, 4 Qui, 5 Sex and 6
                    // Sab; any other value leaves the four Jornada fields unset.
                    if (jornadaTrabalhoItem.DiaSemana == 0)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.DomEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.DomIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.DomRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.DomSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 1)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.SegEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.SegIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.SegRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.SegSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 2)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.TerEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.TerIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.TerRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.TerSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 3)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.QuaEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.QuaIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.QuaRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.QuaSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 4)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.QuiEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.QuiIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.QuiRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.QuiSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 5)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.SexEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.SexIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.SexRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.SexSaida;
                    }
                    else
                    if (jornadaTrabalhoItem.DiaSemana == 6)
                    {
                        jornadaTrabalhoItem.JornadaEntrada = horario.SabEntrada;
                        jornadaTrabalhoItem.JornadaIntervalo = horario.SabIntervalo;
                        jornadaTrabalhoItem.JornadaRetorno = horario.SabRetorno;
                        jornadaTrabalhoItem.JornadaSaida = horario.SabSaida;
                    }

                    // Adding through the navigation collection lets the SaveChangesBasic call
                    // below insert the item with its JornadaTrabalhoID.
                    jornadaTrabalho.JornadaTrabalhoItem.Add(jornadaTrabalhoItem);
                }
                else
                {
                    // Later punches fill the first empty slot in this order: Intervalo, Retorno,
                    // Saida, then the two overtime start and end pairs. With Entrada and Intervalo
                    // already set, a third punch goes into Retorno. Only the first three slots
                    // keep photo and location, and once all seven are filled a punch only updates
                    // Edicao.
                    jornadaTrabalhoItem.Edicao = DateTime.Now;

                    if (!jornadaTrabalhoItem.Intervalo.HasValue)
                    {
                        jornadaTrabalhoItem.Intervalo = pontoBatido;
                        jornadaTrabalhoItem.IntervaloImagem = ponto.Imagem;
                        jornadaTrabalhoItem.IntervaloLatLon = latLon;
                    }
                    else if (!jornadaTrabalhoItem.Retorno.HasValue)
                    {
                        jornadaTrabalhoItem.Retorno = pontoBatido;
                        jornadaTrabalhoItem.RetornoImagem = ponto.Imagem;
                        jornadaTrabalhoItem.RetornoLatLon = latLon;
                    }
                    else if (!jornadaTrabalhoItem.Saida.HasValue)
                    {
                        jornadaTrabalhoItem.Saida = pontoBatido;
                        jornadaTrabalhoItem.SaidaImagem = ponto.Imagem;
                        jornadaTrabalhoItem.SaidaLatLon = latLon;
                    }
                    else if (!jornadaTrabalhoItem.HoraExtraUmInicio.HasValue)
                    {
                        jornadaTrabalhoItem.HoraExtraUmInicio = pontoBatido;
                    }
                    else if (!jornadaTrabalhoItem.HoraExtraUmFim.HasValue)
                    {
                        jornadaTrabalhoItem.HoraExtraUmFim = pontoBatido;
                    }
                    else if (!jornadaTrabalhoItem.HoraExtraDoisInicio.HasValue)
                    {
                        jornadaTrabalhoItem.HoraExtraDoisInicio = pontoBatido;
                    }
                    else if (!jornadaTrabalhoItem.HoraExtraDoisFim.HasValue)
                    {
                        jornadaTrabalhoItem.HoraExtraDoisFim = pontoBatido;
                    }
                }

                // A single save covers both the new and the updated item; everything after this
                // point runs with the punch already stored.
                context.SaveChangesBasic();

                retorn.Success = true;


                var urlWhatsappEnvioApiBase = "http://203.0.113.10:3020";
                var usuarioWhatsappEnvioAPI = "WHATSAPP_API_USER";



                // TimeSpan's "hh" is the hours component, so a punch at 14:07:45 shows as "14:07".
                StringBuilder msg = new StringBuilder();
                msg.AppendLine("*PONTO BATIDO*");
                msg.AppendLine("Colaborador.: " + pessoaNome);
                msg.AppendLine("Departamento: " + departamentoNome);
                msg.AppendLine("Batido em...: " + pontoBatido.ToString("hh\\:mm"));

                BWSService bws = new BWSService();

                // Only the person's first contact with Tipo 2 is notified, using its Descricao
                // after Caracteres.RemoverCaracteresEspeciais. A failed send sets Message but
                // keeps Success true and carries on to the company notification.
                var celularSms = pessoa.PessoaContato.FirstOrDefault(f => f.Tipo == 2);

                if (celularSms != null)
                {
                    string telefones = Infra.Resource.Caracteres.RemoverCaracteresEspeciais(celularSms.Descricao, true);

                    var envio = bws.EnviarMensagem(urlWhatsappEnvioApiBase, usuarioWhatsappEnvioAPI, telefones, msg.ToString(), null);

                    if (!envio.Success)
                    {
                        retorn.Message = "Salvo com sucesso, Erro ao enviar pelo whatsapp do colaborador: " + envio.Message;
                    }
                }

                // Company notification runs only when EnviarPontoBatido has a value and it is
                // true. EnviarPontoBatidoTipo then chooses the channel, and
                // EnviarPontoBatidoDescricao is the destination for either one.
                if (configuracoes != null && configuracoes.PainelControlePonto != null && configuracoes.PainelControlePonto.EnviarPontoBatido.HasValue)
                {
                    if (configuracoes.PainelControlePonto.EnviarPontoBatido.Value)
                    {
                        if (configuracoes.PainelControlePonto.EnviarPontoBatidoTipo.Value == 0)
                        {
                            // Tipo 0 posts through DiscordService a variant of the text with
                            // double asterisks and a dashed closing line; its result is not
                            // checked.
                            StringBuilder msgIntegracao = new StringBuilder();
                            msgIntegracao.AppendLine("**PONTO BATIDO**");
                            msgIntegracao.AppendLine("Colaborador.: " + pessoaNome);
                            msgIntegracao.AppendLine("Departamento: " + departamentoNome);
                            msgIntegracao.AppendLine("Batido em...: " + pontoBatido.ToString("hh\\:mm"));
                            msgIntegracao.AppendLine("--------------------------------------------------------------------------");

                            DiscordService discordService = new DiscordService();

                            discordService.Enviar(configuracoes.PainelControlePonto.EnviarPontoBatidoDescricao, "https://cdn-icons-png.flaticon.com/512/390/390950.png", "PONTO ELETRÔNICO", msgIntegracao.ToString());
                        }
                        else if (configuracoes.PainelControlePonto.EnviarPontoBatidoTipo.Value == 1)
                        {
                            // Tipo 1 treats the description as ';'-separated numbers, so "A;B"
                            // sends the same msg twice. The first failed send returns at once with
                            // Message set, skipping the remaining numbers, while Success stays
                            // true.
                            var celulares = configuracoes.PainelControlePonto.EnviarPontoBatidoDescricao.Split(';');


                            foreach (var celular in celulares)
                            {
                                var envio = bws.EnviarMensagem(urlWhatsappEnvioApiBase, usuarioWhatsappEnvioAPI, celular, msg.ToString(), null);

                                if (!envio.Success)
                                {
                                    retorn.Message = "Salvo com sucesso, Erro ao enviar pelo whatsapp: " + envio.Message;
                                    return retorn;
                                }
                            }
                        }
                    }
                }






            }
            catch (Exception ex)
            {
                // Any exception ends here, including one thrown after the save; Success then keeps
                // the value it had, so a notification error can be reported alongside Success
                // true.
                retorn.Message = InnerException.Exception(ex, false);
            }

            return retorn;
        }

        /// <summary>
        /// Lists the stored items of one day for active collaborators of the user's company who
        /// have a Horario, ordered by name. Only filtros.Inicio is read, and it sets both ends of
        /// the range.
        /// </summary>
        public List<JornadaTrabalhoItemViewModel> PontoDiario(JornadaTrabalhoFiltroViewModel filtros, Models.Seguranca.Usuario usuario)
        {
            // Both bounds cover the same day, from midnight to 23:59:59.997, the last value an SQL
            // Server datetime can hold before the next midnight. The "/" in a custom format is the
            // current culture's date separator.
            string dataInicio = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 00:00:00.000");
            string dataFim = Convert.ToDateTime(filtros.Inicio).ToString("MM/dd/yyyy 23:59:59.997");

            string filtro = "";

            // A filter of 0 or less is ignored. CargoID 4 and DepartamentoID 2 give " AND
            // P.CargoID = 4 AND P.DepartamentoID = 2", which fills placeholder {3}.
            if (filtros.CargoID > 0)
            {
                filtro += string.Format(" AND P.CargoID = {0}", filtros.CargoID);
            }

            if (filtros.DepartamentoID > 0)
            {
                filtro += string.Format(" AND P.DepartamentoID = {0}", filtros.DepartamentoID);
            }

            if (filtros.HorarioID > 0)
            {
                filtro += string.Format(" AND P.HorarioID = {0}", filtros.HorarioID);
            }


            if (filtros.ColaboradorID > 0)
            {
                filtro += string.Format(" AND P.ID = {0}", filtros.ColaboradorID);
            }

            // Although the joins are LEFT JOINs, the JTI.Dia condition in WHERE drops every person
            // with no item on that day, so only people with a record appear.
            var query = string.Format(@"SELECT
	                                            P.ID PessoaID, P.Codigo PessoaCodigo, P.Nome PessoaNome,
                                                JTI.Observacao, JTI.DiaSemana,
	                                            JTI.JornadaEntrada, JTI.JornadaIntervalo, JTI.JornadaRetorno, JTI.JornadaSaida,
	                                            JTI.Entrada, JTI.EntradaImagem, JTI.EntradaLatLon, JTI.EntradaPonto, 
                                                JTI.Intervalo, JTI.IntervaloImagem, JTI.IntervaloLatLon, JTI.IntervaloPonto, 
                                                JTI.Retorno, JTI.RetornoImagem, JTI.RetornoLatLon, JTI.RetornoPonto,
	                                            JTI.Saida, JTI.SaidaImagem, JTI.SaidaLatLon, JTI.SaidaPonto, 
                                                JTI.HoraExtraUmInicio, JTI.HoraExtraUmFim, JTI.HoraExtraDoisInicio, JTI.HoraExtraDoisFim                                                
                                            FROM
	                                            Pessoa P
	                                            LEFT JOIN Ponto.JornadaTrabalho JT ON P.ID = JT.PessoaID
	                                            LEFT JOIN Ponto.JornadaTrabalhoItem JTI ON JT.ID = JTI.JornadaTrabalhoID
                                            WHERE                                                
	                                            P.EmpresaID = {0} AND P.Ativo = 1
	                                            AND P.Colaborador = 1
	                                            AND NOT P.HorarioID IS NULL
	                                            AND JTI.Dia BETWEEN '{1}' AND '{2}' 
                                                {3}
                                            ORDER BY
                                                P.Nome", usuario.EmpresaID, dataInicio, dataFim, filtro);

            // SqlQuery maps each result column to the JornadaTrabalhoItemViewModel property of the
            // same name.
            var resultado = context.Database.SqlQuery<JornadaTrabalhoItemViewModel>(query).ToList();

            return resultado;
        }
    }
}
