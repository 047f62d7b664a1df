/*
 * Processes pending outgoing messages of one type on each cycle through stored procedures.
 * DaemonRun fetches pending messages with sp_GetMessages, passes each row to the overridable
 * enviaMensaje, and records the result with sp_ActualizaMessage, rescheduling failures TRETRY
 * minutes ahead. It then reads the pending bulk-send logs, finalises those whose sent and failed
 * counts cover their input count, mails a completion notice for each, and re-marks the unfinished
 * ones with sp_LogMasivosRemarcaPendientes. Daily maintenance runs sp_MantinenceMailSMS and mails
 * the admin the rows it returns. Both notices go through the base SendMailAdmin by overwriting the
 * shared admin subject and body.
 */
using System;
using System.Timers;
using System.ServiceProcess;
using System.Data;

using Evolution;
using WelnoVia.Net;

namespace WelnoVia 
{
	/// <summary>
	/// Concrete daemons supply m_szDaemonName and enviaMensaje, and may override the message type
	/// and id column name.
	/// </summary>
	public abstract class zaltevanDaemonMasivos : zaltevanDaemonBase
	{
		protected virtual string m_szDMMsgIdName			{get{return "IdEnvioMensaje";}}
		protected virtual string m_szDMType					{get{return "tipo_mensaje";}}

		public zaltevanDaemonMasivos()
		{
		}

		/// <summary>
		/// Returns true or throws, never false, so the base cycle's periodic admin mail never fires
		/// for this daemon. The three stages run in order, each with its own indent and matching
		/// unindent; an exception in the first two ends the cycle before the later stages.
		/// </summary>
		protected override bool DaemonRun()
		{
			bool bRet = false;
			DataSet ds;
			DataSet ds2;

			try
			{
				m_zaltevanBase.Info("CONSULTA ENVIOS PENDIENTES");
				zaltevanTracer.indentAll();

				// In these parameter arrays the C_PARAMVALOR column receives the output value, so
				// row 2 holds @nRet after the call; -1 means the procedure failed.
				object[,] oParamSelect	=	new object[3,4];

				m_zaltevanDatabase.CargaParam(oParamSelect, 0, "@msgType", m_szDMType, System.Data.SqlDbType.VarChar);
				m_zaltevanDatabase.CargaParam(oParamSelect, 1, "@nInt", Convert.ToInt32(m_zaltevanXML["nIntentos"]), System.Data.SqlDbType.Int);
				m_zaltevanDatabase.CargaParam(oParamSelect, 2, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

				ds = m_zaltevanDatabase.getDataSet("sp_GetMessages", oParamSelect);
				if(oParamSelect[2, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
					throw new zaltevanException("Esta fallando el stored sp_GetMessages");

				// The logged count is the value the procedure left in @nRet, not the DataSet's row
				// count.
				m_zaltevanBase.Trace("Encontrados " + oParamSelect[2, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() + " registros." );
				
				// Mostramos el resultado de la consulta
				string szDetalle = "";
				int i=0;
				// The debug dump puts each column name directly before its value with no
				// separator, ends each value with a tab and each row with a newline; columns Id
				// and eTo with 5 and "a" give "Id5\teToa\t\n". A value containing a newline is cut
				// at the first one and marked "...". i is the column index, reset per row.
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					foreach (object ob in dr.ItemArray)
					{
						szDetalle += ds.Tables[0].Columns[i].ToString();
						// Si hay un mensaje en el rollo recortamos el mensaje
						if(ob.ToString().Contains("\n"))
							szDetalle+= ob.ToString().Substring(0, ob.ToString().IndexOf('\n'))+"...\t";
						else
							szDetalle+= ob.ToString()+"\t";

						i++;
					}
					i=0;
					szDetalle+="\n";
				}
				m_zaltevanBase.Debug("Detalles de la consulta:\n" + szDetalle);

			}
			catch(Exception e)
			{
				// Si no exceptuamos podemos dar falsa información al daemon
				throw new zaltevanException(m_szDaemonName + " - DaemonRun() Consultando Envios Pendientes", e);
			}
			finally
			{
				zaltevanTracer.unindentAll();
			}


			try
			{
				m_zaltevanBase.Info("REALIZA ENVIOS PENDIENTES Y ACTUALIZA EL ESTADO EN BASE DE DATOS");
				zaltevanTracer.indentAll();

				// Realización de envíos
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// A false result schedules a retry, but an exception from enviaMensaje aborts
					// the remaining rows and the cycle.
					bool bEnviado = this.enviaMensaje(dr);
					// Rows 2 and 3 are filled below by outcome, so all seven parameters are set
					// before the procedure runs.
					object[,] oParamUpdate		= new object[7,4];

					m_zaltevanDatabase.CargaParam(oParamUpdate, 0, "@msgType",			m_szDMType, System.Data.SqlDbType.VarChar); // tipo_mensaje = mail / sms
					m_zaltevanDatabase.CargaParam(oParamUpdate, 1, "@nIdEnvioMessage",	Convert.ToInt32(dr[m_szDMMsgIdName]), System.Data.SqlDbType.Int);
					m_zaltevanDatabase.CargaParam(oParamUpdate, 4, "@nIntentosMAX",		Convert.ToInt32(m_zaltevanXML["nIntentos"]), System.Data.SqlDbType.Int);
					int nidLog=-1;
					// A DBNull idLog becomes empty text and leaves -1; a row without an idLog
					// column throws.
					if( dr["idLog"]!=null && dr["idLog"].ToString() != "" ) nidLog=Convert.ToInt32(dr["idLog"]);
					m_zaltevanDatabase.CargaParam(oParamUpdate, 5, "@nidLog",			nidLog, System.Data.SqlDbType.Int);
					m_zaltevanDatabase.CargaParam(oParamUpdate, 6, "@nRet",				-1, System.Data.SqlDbType.Int, ParameterDirection.Output);

					if(bEnviado == true)
					{
						m_zaltevanDatabase.CargaParam(oParamUpdate, 2, "@nRespuestaEnvio", 1, System.Data.SqlDbType.Int);
						m_zaltevanDatabase.CargaParam(oParamUpdate, 3, "@FechaProgEnvio", DateTime.Now, System.Data.SqlDbType.DateTime);
						m_zaltevanBase.Trace("Se ha enviado mensaje con "+m_szDMMsgIdName+"=" + dr[m_szDMMsgIdName]);
					}
					else
					{						
						m_zaltevanDatabase.CargaParam(oParamUpdate, 2, "@nRespuestaEnvio", 0, System.Data.SqlDbType.Int);
						// TRETRY is read as minutes: "15" gives "00:15", so the message is retried
						// 15 minutes from now; "5:30" gives 5 minutes 30 seconds, and values above
						// 59 fail to parse and abort the stage.
						DateTime fMinutosError = DateTime.Now + TimeSpan.Parse("00:" + m_zaltevanXML["TRETRY"]);
						m_zaltevanDatabase.CargaParam(oParamUpdate, 3, "@FechaProgEnvio", fMinutosError, System.Data.SqlDbType.DateTime);
						m_zaltevanBase.Trace("No se ha podido enviar mensaje con "+m_szDMMsgIdName+"=" + dr[m_szDMMsgIdName]);
					}

					m_zaltevanDatabase.execStoredProcedure("sp_ActualizaMessage", oParamUpdate);
					if(oParamUpdate[6, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
						throw new zaltevanException("Esta fallando el stored sp_ActualizaMessage");

					// Any return code other than -1, 0, 1 or 2 is neither logged nor treated as an
					// error.
					switch (oParamUpdate[6, zaltevanDatabaseParamType.C_PARAMVALOR].ToString())
					{
						case "0": m_zaltevanBase.Trace("Marcado como pendiente de envio mensaje con "+m_szDMMsgIdName+"="+dr[m_szDMMsgIdName]); break;
						case "1": m_zaltevanBase.Trace("Marcado como enviado mensaje con "+m_szDMMsgIdName+"="+dr[m_szDMMsgIdName]); break;
						case "2": m_zaltevanBase.Warning("Marcado como ERRONEO mensaje con "+m_szDMMsgIdName+"="+dr[m_szDMMsgIdName]); break;
					}
				}
				
				bRet = true;
			}
			catch(Exception e)
			{
				// Si no exceptuamos podemos dar falsa información al daemon
				throw new zaltevanException(m_szDaemonName + " - DaemonRun() Enviando Mensaje", e);
			}
			finally
			{
				zaltevanTracer.unindentAll();
			}

			try
			{
				m_zaltevanBase.Info("Actualizamos logMasivos y en su caso eliminamos mensajes correspondientes.");
				zaltevanTracer.indentAll();

				// Actualiza logs y elimina todos los de los tipos correspondientes con idLog menor al que retorna
				object[,] oParamSelect	=	new object[1,4];

				// Seleccionamos los logs masivos que no estan finalizados y están pendientes de enviar.

				m_zaltevanDatabase.CargaParam(oParamSelect, 0, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

				ds = m_zaltevanDatabase.getDataSet("sp_GetLogMasivosPendientes", oParamSelect);
				if(oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
					throw new zaltevanException("Esta fallando el stored sp_GetLogMasivosPendientes");

				m_zaltevanBase.Trace("Encontrados " + oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() + " registros." );

				// Comprobación: si ds.Tables[0].Rows.Count es 0 simplemente no es entrará en la iteración

				if (Convert.ToInt32(oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR]) > 0)
				{
					// Tenemos que enviar mail de finalización de proceso
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						m_zaltevanBase.Trace("Tratando log masivo con idLog=" + dr["idLog"].ToString() );

						// A log is complete when nRegInput is at most the sum of SMS and email
						// sent and failed counts: 100 input with 60 emails sent and 40 failed
						// gives 100 <= 100 and is finalised; with 39 failed it waits. A DBNull
						// count throws and sends the stage to its catch.
						int nEnviados=0;
						nEnviados+=Convert.ToInt32(dr["nSMSEnviados"]);
						nEnviados+=Convert.ToInt32(dr["nSMSError"]);
						nEnviados+=Convert.ToInt32(dr["nEmailsEnviados"]);
						nEnviados+=Convert.ToInt32(dr["nEmailsError"]);

						if(Convert.ToInt32(dr["nRegInput"]) <= nEnviados)
						{
							// Ha acabado de tratarlos y tenemos que eliminar los logs y el log principal de arrastre
							m_zaltevanBase.Trace("Completado idLog=" + dr["idLog"].ToString() );

							oParamSelect	=	new object[3,4];

							m_zaltevanDatabase.CargaParam(oParamSelect, 0, "@idLog", Convert.ToInt32(dr["idLog"]), System.Data.SqlDbType.Int);
							// The output @FechaEnvio is copied into the row's FechaEnvio below so
							// the completion notice can report it.
							m_zaltevanDatabase.CargaParam(oParamSelect, 1, "@FechaEnvio", new DateTime(), System.Data.SqlDbType.DateTime, ParameterDirection.Output);
							m_zaltevanDatabase.CargaParam(oParamSelect, 2, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

							ds2 = m_zaltevanDatabase.getDataSet("sp_FinalizaLogMasivo", oParamSelect);
							if(oParamSelect[2, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
								throw new zaltevanException("Esta fallando el stored sp_FinalizaLogMasivo");

							m_zaltevanBase.Trace("Eliminados " + oParamSelect[2, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() + " registros." );

							dr["FechaEnvio"] = oParamSelect[1, zaltevanDatabaseParamType.C_PARAMVALOR].ToString();

							// Failures in the notice are caught inside enviaFinalizacionMasivo, so
							// they do not stop this loop; ds2's first table supplies the
							// failed-recipient lines.
							this.enviaFinalizacionMasivo(ds2, dr);

						}
						else
							m_zaltevanBase.Trace("No completado idLog=" + dr["idLog"].ToString() );
					}
				}
				else
					m_zaltevanBase.Trace("No hay logs masivos que tratar" );
				
				// Remarcamos los Envios no finalizados
				m_zaltevanBase.Trace("Devemos remarcar los envios masivos NO finalizados." );
				// Re-marking also runs in the catch below, so it is attempted whether or not
				// finalising succeeded; if it throws there, that exception propagates instead of
				// the wrapped original.
				oParamSelect	=	new object[1,4];
				m_zaltevanDatabase.CargaParam(oParamSelect, 0, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

				ds = m_zaltevanDatabase.getDataSet("sp_LogMasivosRemarcaPendientes", oParamSelect);
				if(oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
					throw new zaltevanException("Esta fallando el stored sp_LogMasivosRemarcaPendientes");

				m_zaltevanBase.Trace("Remarcados " + oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() + " envios masivos." );

			}
			catch(Exception e)
			{
				// Remarcamos los Envios no finalizados
				m_zaltevanBase.Trace("Hemos recibido excepción! Devemos remarcar los envios masivos NO finalizados." );
				object[,] oParamSelect	=	new object[1,4];
				m_zaltevanDatabase.CargaParam(oParamSelect, 0, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

				ds = m_zaltevanDatabase.getDataSet("sp_LogMasivosRemarcaPendientes", oParamSelect);
				if(oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() == "-1")
					throw new zaltevanException("Esta fallando el stored sp_LogMasivosRemarcaPendientes");

				m_zaltevanBase.Trace("Remarcados " + oParamSelect[0, zaltevanDatabaseParamType.C_PARAMVALOR].ToString() + " envios masivos." );

				throw new zaltevanException(m_szDaemonName + " - DaemonRun() Actualizamos logMasivos y en su caso eliminamos mails correspondientes", e);

			}
			finally
			{
				zaltevanTracer.unindentAll();
			}

			return bRet;
		}

		/// <summary>
		/// Returns true once sp_MantinenceMailSMS has run and its first table can be read, even
		/// when the admin mail fails, because enviaMarcadosConError only logs its own errors; the
		/// base cycle then moves the maintenance date forward.
		/// </summary>
		protected override bool DaemonMaintenance()
		{
			bool bRet=false;

			DataSet ds = null;

			// Eliminamos los mensajes antiguos
			try
			{

				object[,] oParam	=	new object[3,4];

				m_zaltevanDatabase.CargaParam(oParam, 0, "@msgType", m_szDMType, System.Data.SqlDbType.VarChar);
				m_zaltevanDatabase.CargaParam(oParam, 1, "@nDiasAntiguedad",	Convert.ToInt32(m_zaltevanXML["DiasAntiguedad"]), System.Data.SqlDbType.Int, ParameterDirection.Input);
				m_zaltevanDatabase.CargaParam(oParam, 2, "@nRet", -1, System.Data.SqlDbType.Int, ParameterDirection.Output);

				ds = m_zaltevanDatabase.getDataSet("sp_MantinenceMailSMS", oParam);
				m_zaltevanBase.Trace(string.Format("Eliminados {0} registros.", oParam[2, 2].ToString() ));
				bRet = true;
			}
			catch(Exception e)
			{
				throw new zaltevanException("DaemonMasivos - DaemonMaintenance() - sp_MantinenceMailSMS", e);
			}

			// Enviamos el informes con los mensajes marcados como erroneos para su posible reenvío o su eliminación en caso de que el envío ya se hubiese efectuado
			try
			{
				if(ds.Tables[0].Rows.Count > 0)
				{
					m_zaltevanBase.Trace("Se va a enviar un correo pq había mensajes marcados con error.");
					enviaMarcadosConError(ds);
				}
				else m_zaltevanBase.Trace("No se envía correo pq no hay mensajes marcados con error.");
			}
			catch(Exception e)
			{
				throw new zaltevanException("DaemonMasivos - DaemonMaintenance() - Enviar correo", e);
			}

			m_zaltevanBase.Trace(string.Format("DaemonMasivos - DaemonMaintenance() completado. bRet = {0}", bRet));

			return bRet;
		}


		/// <summary>
		/// The default reports every message as sent, so sp_ActualizaMessage records each one as
		/// sent although nothing is sent here.
		/// </summary>
		protected virtual bool enviaMensaje(DataRow dr)
		{
			return true;
		}

		/// <summary>
		/// Builds a plain-text completion notice from the log row and sends it through
		/// SendMailAdmin, overwriting the shared subject and body; for nTipo 3, 5 and 6 nothing is
		/// sent. Any failure, including SendMailAdmin returning false or a non-numeric nTipo, is
		/// only logged as a warning.
		/// </summary>
		protected void enviaFinalizacionMasivo(DataSet ds, DataRow dr)
		{
			try
			{
				// El Ds tendrá en este orden:

				// Tabla 1  [0] con totales del envío
				string szIdLog			= dr["idLog"].ToString();
				string szNTipo			= dr["nTipo"].ToString();
				string szIdCampanya		= dr["idCampanya"].ToString();
				string szNRegInput		= dr["nRegInput"].ToString();
				string szSMSEnviados	= dr["nSMSEnviados"].ToString();
				string szSMSError		= dr["nSMSError"].ToString();
				string szEmailsEnviados = dr["nEmailsEnviados"].ToString();
				string szEmailsError	= dr["nEmailsError"].ToString();
				string szFechaCarga		= dr["FechaCarga"].ToString();
				string szFechaEnvio		= dr["FechaEnvio"].ToString();

				// Parseamos las fechas con el formato especificado
				try{szFechaCarga		= DateTime.Parse(szFechaCarga).ToString("dd/MM/yyyy HH:mm");}
				catch{szFechaCarga		= dr["FechaCarga"].ToString();}

				try{szFechaEnvio		= DateTime.Parse(szFechaEnvio).ToString("dd/MM/yyyy HH:mm");}
				catch{szFechaEnvio		= dr["FechaEnvio"].ToString();}

				// Si el envio masivo es telefonico no se manda el mail pq no hubíera servicio en este daemon
				switch(Convert.ToInt32(dr["nTipo"]))
					{
					case 3:
					case 5:
					case 6:
						{
							this.m_zaltevanBase.Debug("El envio masivo es telefonico y no se va a mandar email" + szIdLog);
							break;
						}

						default:
							m_zaltevanBase.Debug("Preparando enviaFinalizacionMasivo " + szIdLog);

							// Componemos el mail
							m_szSubjectMailAdmin = "Aviso de Fin de Proceso Envios Masivos [id = " + szIdLog + "]";
							m_szBodyMailAdmin	 = "Aviso de Fin de Proceso Envios Masivos [id = " + szIdLog + "].\n";
							m_szBodyMailAdmin	 += "Carga: " + szFechaCarga + ".\n";
							m_szBodyMailAdmin	 += "Fin del envío: " + szFechaEnvio + ".\n";
							m_szBodyMailAdmin	 += "Tipo [" + szNTipo + "] de la campaña [" + szIdCampanya + "].\n";
							m_szBodyMailAdmin	 += "Total registros tratados: " + szNRegInput + ".\n";
							m_szBodyMailAdmin	 += "Total Mails Enviados:" + szEmailsEnviados + ".\nMails NO enviados:" + szEmailsError + ".\n";
							m_szBodyMailAdmin	 += "Total SMS Enviados:" + szSMSEnviados + ".\nSMS NO enviados:" + szSMSError + ".\n";

							if(ds.Tables[0].Rows.Count > 0) m_szBodyMailAdmin += "Detalles mensajes NO enviados:\n";

							// A detail line is added only when tipo is exactly "mail" or "sms";
							// other rows are skipped even though the header above was written.
							foreach (DataRow drDetalle in ds.Tables[0].Rows)
							{
								if(drDetalle["tipo"].ToString() == "mail") m_szBodyMailAdmin	 += "\tMail NO enviado a [" + drDetalle["eTo"].ToString() + "]\n";
								if(drDetalle["tipo"].ToString() == "sms") m_szBodyMailAdmin	 += "\tSMS NO enviado a [" + drDetalle["eTo"].ToString() + "]\n";
							}

							// Plain text is set before sending because the body is laid out with
							// newlines and tabs.
							m_zaltevanSmtp.m_bIsBodyHtml = false;
							if(this.SendMailAdmin())
							{
								m_zaltevanBase.Debug("Realizado enviaFinalizacionMasivo " + szIdLog);
							}
							else
								{
									throw new zaltevanException("El envio SendMailAdmin Falló.");
								}
							break;
					}
			}
			catch(Exception e)
			{
				//Si no se consigue enviar el mail sólo hacemos una advertencia
				m_zaltevanBase.Warning("enviaFinalizacionMasivo no se ha podido realizar. " + e.Message);
			}
		}

		/// <summary>
		/// Lists every row of the maintenance result in a plain-text admin mail and sends it
		/// through SendMailAdmin, overwriting the shared subject and body; failures are only logged
		/// as warnings.
		/// </summary>
		protected void enviaMarcadosConError(DataSet ds)
		{
			try
			{
				// El Ds tendrá en este orden:

				// Tabla 1  [0] con mensajes marcados como con error
				m_zaltevanBase.Debug("Preparando enviaMarcadosConError.");

				string szTipo;
				// Only "email" changes, to "emails"; any other type appears as is.
				if(m_szDMType == "email") szTipo = "emails"; else szTipo=m_szDMType;

				// Componemos el mail
				m_szSubjectMailAdmin = "Aviso de " + szTipo + " programados e inmediatos no enviados.";
				m_szBodyMailAdmin	 = "Aviso de " + szTipo + " programados e inmediatos no enviados.\n";
				m_szBodyMailAdmin	 += "Total Mensajes " + szTipo + " no enviados: " + ds.Tables[0].Rows.Count.ToString() + ".\n";
				
				if(ds.Tables[0].Rows.Count > 0) m_szBodyMailAdmin	 += "Los siguientes mensajes " + szTipo + " no han podido ser enviados:\n";

				string szFechaUltimoIntento;
				foreach (DataRow drDetalle in ds.Tables[0].Rows)
				{
					// The date shown is FechaProgEnvio reformatted; when it does not parse, the
					// row's raw FechaCarga text is shown in its place.
					szFechaUltimoIntento = drDetalle["FechaProgEnvio"].ToString();
					// Parseamos la fecha con el formato especificado
					try{szFechaUltimoIntento = DateTime.Parse(szFechaUltimoIntento).ToString("dd/MM/yyyy HH:mm");}
					catch{szFechaUltimoIntento = drDetalle["FechaCarga"].ToString();}

					if(drDetalle["tipo"].ToString() == "mail"){
						m_szBodyMailAdmin	 += "\tMail NO enviado a [" + drDetalle["eTo"].ToString() + "]. Fecha del último intento: " + szFechaUltimoIntento + ".\n";
						m_szBodyMailAdmin	 += "\t\tAsunto: " + drDetalle["sAsunto"].ToString() + ". \n";
						// Each newline in the body is followed by two tabs so a multi-line message
						// stays indented under its entry.
						m_szBodyMailAdmin	 += "\t\tMensaje: " + drDetalle["sBody"].ToString().Replace("\n", "\n\t\t") + ". \n";
					}
					if(drDetalle["tipo"].ToString() == "sms"){
						m_szBodyMailAdmin	 += "\tSMS NO enviado a [" + drDetalle["eTo"].ToString() + "]. Fecha del último intento: " + szFechaUltimoIntento + ".\n";
						m_szBodyMailAdmin	 += "\t\tMensaje: " + drDetalle["sBody"].ToString().Replace("\n", "\n\t\t") + ". \n";
					}
				}

				m_zaltevanSmtp.m_bIsBodyHtml = false;
				if(this.SendMailAdmin())
				{
					m_zaltevanBase.Debug("Realizado enviaMarcadosConError ");
				}
				else
				{
					throw new zaltevanException("El envio SendMailAdmin Falló.");
				}
			}
			catch(Exception e)
			{
				//Si no se consigue enviar el mail sólo hacemos una advertencia
				m_zaltevanBase.Warning("enviaMarcadosConError no se ha podido realizar. " + e.Message);
			}
		}
	}
}
