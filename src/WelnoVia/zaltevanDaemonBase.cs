/*
 * Runs a derived daemon as a Windows service driven by a timer, one cycle per Elapsed event.
 * OnStart names the service, sets up the event log tracer and starts a one-second timer. Each
 * cycle first rebuilds configuration from the registry key RUTA_BASE_REGISTRY plus the daemon name
 * and from the XML file that key names, which also resets the timer interval and recreates the
 * database and SMTP objects. It then calls the overridable DaemonRun, mails the stored admin
 * subject and body when DaemonRun returns false and the period has passed, and runs
 * DaemonMaintenance when it is due. OnStop, OnPause and OnContinue coordinate with a running cycle
 * through m_bDetenido and a lock on the timer.
 */
using System;
using System.Timers;
using System.ServiceProcess;

using Evolution;
using WelnoVia.Net;

namespace WelnoVia 
{
	public abstract class zaltevanDaemonBase : ServiceBase
	{
		/// <summary>
		/// Created in OnStart and also used as the lock object shared by the cycle's finally block,
		/// OnStop and OnPause.
		/// </summary>
		private System.Timers.Timer tmCiclo;
		// Set by OnStop and OnPause, cleared by OnContinue: a cycle then ending leaves the timer off.
		private volatile bool m_bDetenido;

		// Parámetros utilizados para asentar información diversa por mail
		private string		_szSubjectMailAdmin;
		private string		_szBodyMailAdmin;
		/// <summary>
		/// Earliest moment maintenance may run: OnStart sets it to the start time, and each
		/// maintenance that returns true moves it forward exactly one day.
		/// </summary>
		private DateTime	_dtMaintenance;

		// Determina cada cuanto tiempo debe enviarse el último mail al admin con el contenido de _szSubjectMailAdmin y _szBodyMailAdmin
		private TimeSpan	_tsPeriodicidadMailAdmin;
		/// <summary>
		/// Time the last admin mail was handled; the next one is due at this value plus
		/// _tsPeriodicidadMailAdmin.
		/// </summary>
		private DateTime	_dtLastMailAdmin;
		
		// Parámetros de configuración
		private zaltevanXML							_zaltevanXML			= null;
		private zaltevanRegistry						_zaltevanRegistry	= null;
		private zaltevanSmtp							_zaltevanSmtp		= null;
		private zaltevanDatabase						_zaltevanDatabase	= null;
		private WelnoVia.zaltevanBase				_zaltevanBase		= null;

		/// <summary>
		/// Config appends the daemon name to this path, so a daemon named "Mail" reads its settings
		/// from software\zaltevan\Daemons\Mail.
		/// </summary>
		private const string RUTA_BASE_REGISTRY = "software\\zaltevan\\Daemons\\";

		/// <summary>
		/// Each daemon overrides this; with the empty default, Config throws on every cycle and the
		/// cycle only logs the error.
		/// </summary>
		protected virtual	string		m_szDaemonName	{ get { return ""; }}

		protected string				m_szSubjectMailAdmin	{get{return _szSubjectMailAdmin;}	set{_szSubjectMailAdmin = value  ;}}
		protected string				m_szBodyMailAdmin		{get{return _szBodyMailAdmin;}		set{_szBodyMailAdmin = value ;}}
		protected DateTime				m_dtMaintenance			{get{return _dtMaintenance;}		set{_dtMaintenance = (DateTime)value;}}
		private	DateTime				m_dtLastMailAdmin		{get{return _dtLastMailAdmin;}		set{_dtLastMailAdmin = (DateTime)value;}}

		/// <summary>
		/// While no mail has been recorded, setting the period back-dates the last mail by one
		/// period so the first mail is due at once: a period of 01:00 set at 10:00 makes the last
		/// mail 09:00 and the due time 10:00.
		/// </summary>
		protected TimeSpan				m_tsPeriodicidadMailAdmin	{get{return _tsPeriodicidadMailAdmin;}	set{_tsPeriodicidadMailAdmin = (TimeSpan)value; if(m_dtLastMailAdmin == DateTime.MinValue) m_dtLastMailAdmin = DateTime.Now - value;}}
		protected zaltevanXML				m_zaltevanXML				{get{return _zaltevanXML;}				set{_zaltevanXML = value;}}
		protected zaltevanRegistry			m_zaltevanRegistry			{set{_zaltevanRegistry = value;}       get{return _zaltevanRegistry;}}
		protected zaltevanSmtp				m_zaltevanSmtp				{get{return _zaltevanSmtp;}				set{_zaltevanSmtp = value;}}
		protected zaltevanDatabase			m_zaltevanDatabase			{get{return _zaltevanDatabase;}			set{_zaltevanDatabase = value;}}
		protected WelnoVia.zaltevanBase		m_zaltevanBase				{get{return _zaltevanBase;}				set{_zaltevanBase = value;}}
		public zaltevanDaemonBase()
		{
			try
			{
				this.CanPauseAndContinue		= true;
				this.CanHandleSessionChangeEvent= true;
				this.CanShutdown				= true;
				this.CanStop					= true;

				m_szSubjectMailAdmin			= "";
				m_szBodyMailAdmin				= "";
				// A zero period means the admin mail is due on every cycle in which DaemonRun
				// returns false, until a derived class sets a longer one.
				m_tsPeriodicidadMailAdmin		= TimeSpan.Parse("00:00:00");

				// The logger name is the runtime type name without the "ZALTEVAN." prefix, so each
				// derived daemon logs under its own name.
				this.m_zaltevanBase = new WelnoVia.zaltevanBase(this.GetType().ToString().Replace("ZALTEVAN.", ""));

			}
			catch(Exception ex)
			{
				m_zaltevanBase.Error(ex.Message);
			}
		}

		/// <summary>
		/// Configuration is not read here but at the start of every cycle. Any failure in naming,
		/// tracing or timer setup is wrapped in zaltevanException and rethrown to the service host.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{

				m_zaltevanBase.Debug(string.Format("Iniciando servicio [{0}]",this.m_szDaemonName));

				// The service name always starts with "Daemon": "DaemonMail" is used as is, "Mail"
				// becomes "DaemonMail", and an empty name gives just "Daemon".
				if(this.m_szDaemonName.Length >= "Daemon".Length  && this.m_szDaemonName.Substring(0, "Daemon".Length) == "Daemon")
				{
					this.ServiceName = this.m_szDaemonName;
				}
				else
				{
					this.ServiceName = "Daemon" + this.m_szDaemonName;
				}

				if(this.m_szDaemonName.Length > 0)
				{
					zaltevanTracer.removeAllTracers();

					using(zaltevanTracerToEventLog zaltevanTracerELog = new zaltevanTracerToEventLog(this.m_szDaemonName))
					{
						zaltevanTracer.addTracer(zaltevanTracerELog);
					}
				}

				this.EventLog.Source	= this.ServiceName;
				this.EventLog.Log		= "Application";

				m_dtMaintenance	    = DateTime.Now;
				// Resetting to MinValue makes MinValue plus the period lie in the past, so the
				// first admin mail is due on the first cycle whose DaemonRun returns false.
				m_dtLastMailAdmin	= DateTime.MinValue;
				tmCiclo = new System.Timers.Timer();
				tmCiclo.Elapsed		+= new ElapsedEventHandler(tmCiclo_Elapsed);
				// This 1000 ms only governs the first tick; from then on Config sets the interval
				// from DaemonInterval in the XML.
				tmCiclo.Interval	= 1000;
				tmCiclo.Enabled		= true;

				// A Win32Exception from the event log write is swallowed so a logging problem does
				// not abort the start; any other exception is rethrown and wrapped below.
				try{EventLog.WriteEntry(string.Format("OnStart[{0}]", this.ServiceName), System.Diagnostics.EventLogEntryType.Information);}
				catch(System.ComponentModel.Win32Exception){}
				catch{throw;}

				m_zaltevanBase.Info(string.Format("OnStart[{0}]. Iniciado timer (1000ms).", this.ServiceName));
			}
			catch(Exception ex)
			{
				throw new zaltevanException("zaltevanDaemonBase - OnStart()", ex);
			}

		}

		/// <summary>
		/// Config must run first because it recreates the XML, database and SMTP objects that
		/// DaemonRun, SendMailAdmin and maintenance use. An exception skips the rest of this cycle
		/// only, and the next tick starts over from Config.
		/// </summary>
		private void tmCiclo_Elapsed(object sender, ElapsedEventArgs e)
		{
			m_zaltevanBase.Info(string.Format("Iniciado ciclo de {0}.", this.ServiceName));

			// The timer is disabled while a cycle runs so cycles never overlap, and the finally
			// block re-enables it even after an exception, unless the service was stopped or paused.
			tmCiclo.Enabled = false;

			try
			{
				if(Config() == true)
				{
					// Only a false result from DaemonRun leads to the admin mail; a daemon whose
					// DaemonRun returns true never sends it from here.
					if(DaemonRun() == false)
					{
						// Comprobamos si el tiempo de envío de un informe del daemon ya ha pasado
						if((m_dtLastMailAdmin + m_tsPeriodicidadMailAdmin) <= DateTime.Now)
						{
							m_zaltevanBase.Trace(string.Format("Próximo envío de mail superado [ {0} ].", m_dtLastMailAdmin + m_tsPeriodicidadMailAdmin));
							// Si se ha superado lanzaremos m_szSubjectMailAdmin y m_szBodyMailAdmin
							SendMailAdmin();
							// The timestamp advances whenever SendMailAdmin returns, even with
							// false; if it throws, the timestamp stays and the mail is tried again
							// next cycle.
							m_dtLastMailAdmin=DateTime.Now;
						}
						else
							m_zaltevanBase.Trace(string.Format("Próximo envío de mail al admin [ {0} ].", m_dtLastMailAdmin + m_tsPeriodicidadMailAdmin));
					}

					// Short-circuit: DaemonMaintenance runs only when due, and the date moves one
					// day only if it returns true. Example with MaintenanceTime 03:00: started at
					// 02:00, the check fails until 03:00, maintenance runs then and the next date
					// is tomorrow 02:00, so it runs daily at 03:00; started at 10:00, it runs on
					// the first cycle and again each day from 10:00.
					if(EjecutarDaemonMaintenance() && DaemonMaintenance())
						m_dtMaintenance = m_dtMaintenance.AddDays(1);
				}
			}
			catch(Exception ex)
			{
				// No sirve de nada relanzar la excepción pq el timer esta en lazo para siempre
				m_zaltevanBase.Error(string.Format("zaltevanDaemonBase - tmCiclo_Elapsed() : {0} : {1}", this.ServiceName, ex.Message));
			}
			finally
			{
				m_zaltevanBase.Info(string.Format("Finalizado ciclo de {0}.", this.ServiceName));

				// A stop or pause during the cycle keeps the timer off.
				lock (tmCiclo)
				{
					tmCiclo.Enabled = !m_bDetenido;
				}
			}
		}

		/// <summary>
		/// Either returns true or throws zaltevanException. Every call disposes and recreates the
		/// registry, XML, database and SMTP objects, so references to them from an earlier cycle
		/// must not be kept.
		/// </summary>
		private bool Config()
		{
			bool bRet = false;

			try
			{
				if(this.m_szDaemonName.Length > 0)
				{
					if(m_zaltevanRegistry!=null)
						m_zaltevanRegistry.Dispose();

					m_zaltevanRegistry =  new zaltevanRegistry(string.Format("{0}{1}", RUTA_BASE_REGISTRY, this.m_szDaemonName));

					zaltevanTracer.removeAllTracers();

					using(zaltevanTracerToEventLog zaltevanTracerELog = new zaltevanTracerToEventLog(this.m_szDaemonName))
					{
						zaltevanTracer.addTracer(zaltevanTracerELog);
					}

					// File tracing needs WriteToFile to be exactly "1"; Convert.ToInt32 throws on
					// non-numeric FileBytes or MaxFiles, failing the whole cycle.
					if(m_zaltevanRegistry["WriteToFile"] == "1")
					{
						zaltevanTracer.addTracer(new zaltevanTracerToRotateFiles(m_zaltevanRegistry["LogsFile"], Convert.ToInt32(m_zaltevanRegistry["FileBytes"]), Convert.ToInt32(m_zaltevanRegistry["MaxFiles"])));
					}

					string szRutaXML = m_zaltevanRegistry["XMLFile"];
					if(szRutaXML.Length > 0)
					{
						if(m_zaltevanXML != null)
							m_zaltevanXML.Dispose();

						m_zaltevanXML = new zaltevanXML(szRutaXML);

						// Timer.Interval is in milliseconds, and a value of zero or less makes the
						// setter throw; the new interval takes effect when the finally block
						// re-enables the timer.
						tmCiclo.Interval	= Convert.ToInt32(m_zaltevanXML["DaemonInterval"]);

						if(m_zaltevanDatabase != null)
							m_zaltevanDatabase.Dispose();

						m_zaltevanDatabase = new zaltevanDatabase(m_zaltevanXML["EvolutionServer"], m_zaltevanXML["EvolutionDatabase"], m_zaltevanXML["EvolutionUserName"], m_zaltevanXML["EvolutionPassword"]);

						if(m_zaltevanSmtp != null)
							m_zaltevanSmtp.Dispose();

						m_zaltevanSmtp		= new zaltevanSmtp(m_zaltevanXML["SMTPServer"], m_zaltevanXML["SMTPLogin"], m_zaltevanXML["SMTPPassword"]);

						bRet = true;
						m_zaltevanBase.Trace(string.Format("zaltevanDaemonBase - Config() completado.", ""));
					}
					else
					{
						throw new Exception(string.Format("zaltevanDaemonBase - Config() no completado. szRutaXML.Length <= 0.", ""));
					}
				}
				else
				{
					throw new Exception(string.Format("zaltevanDaemonBase - Config() no completado. m_szDaemonName.Length <= 0.", ""));
				}
			}
			catch(Exception e)
			{
				throw new zaltevanException("zaltevanDaemonBase - Config()", e);

			}
			return bRet;
		}

		/// <summary>
		/// Sends only when subject and body are both non-empty and the registry value SMTPSendMail
		/// is "1"; otherwise it logs a warning and returns false without throwing. Recipients and
		/// sender are read from the XML on each call, and the result is whatever SendMail returns.
		/// </summary>
		protected bool SendMailAdmin()
		{
			bool bRet = false;

			try
			{
				// Envío del mail al admin
				if(this.m_szSubjectMailAdmin.Length>0 && this.m_szBodyMailAdmin.Length>0 && this.m_zaltevanRegistry["SMTPSendMail"] == "1")
				{
					this.m_zaltevanSmtp.m_sSubject	= this.m_szSubjectMailAdmin;
					this.m_zaltevanSmtp.m_sContent	= this.m_szBodyMailAdmin;
					// Correo lo mandamos a todos los que haya detallados en SMTPEmailAdmin, evitar que el admin tenga que ir al detalle
					this.m_zaltevanSmtp.m_sToMail	= m_zaltevanXML["SMTPEmailAdmin"];
					this.m_zaltevanSmtp.m_sFromName	= m_zaltevanXML["SMTPFromName"];
					this.m_zaltevanSmtp.m_sFromMail	= m_zaltevanXML["SMTPFromMail"];

					bRet = this.m_zaltevanSmtp.SendMail();

					m_zaltevanBase.Trace(string.Format("zaltevanDaemonBase - SendMailAdmin() completado.", ""));

				}
				else
				{
					try{EventLog.WriteEntry(string.Format("zaltevanDaemonBase - SendMailAdmin() no completado. " +
						"m_szSubjectMailAdmin.Length <= 0 || m_szBodyMailAdmin.Length <= 0 || m_zaltevanRegistry[\"SMTPSendEmail\"] != \"1\".", ""), System.Diagnostics.EventLogEntryType.Warning);}
					catch(System.ComponentModel.Win32Exception){}
					catch{throw;}
					// No lanzamos una exception, devolvemos false y permitimos proseguir el programa sin mail

					m_zaltevanBase.Warning(string.Format("zaltevanDaemonBase - SendMailAdmin() no completado. m_szSubjectMailAdmin.Length <= 0 || m_szBodyMailAdmin.Length <= 0 || m_zaltevanRegistry[\"SMTPSendEmail\"] != \"1\".", ""));

				}
			}
			catch(Exception e)
			{
				throw new zaltevanException("zaltevanDaemonBase - SendMailAdmin()", e);

			}

			return bRet;
		}

		/// <summary>
		/// The default returns false, so a daemon that does not override this reaches the admin
		/// mail check on every cycle.
		/// </summary>
		protected virtual bool DaemonRun()
		{
			bool bRet = false;
			return bRet;
		}

		/// <summary>
		/// Due only once m_dtMaintenance has passed and the time of day has reached
		/// MaintenanceTime. An empty MaintenanceTime disables maintenance, and text TimeSpan.Parse
		/// rejects throws, failing the cycle.
		/// </summary>
		private bool EjecutarDaemonMaintenance()
		{
			bool bRet = false;
			try
			{
				if (DateTime.Compare(m_dtMaintenance, DateTime.Now) <= 0)
				{
					string szMaintenanceTime = m_zaltevanXML["MaintenanceTime"];
					if(szMaintenanceTime != "")
					{
						TimeSpan tsMaintenanceTime	 = TimeSpan.Parse(szMaintenanceTime);
						// The current time is rounded to minutes through its HH:mm text, so
						// with a MaintenanceTime of 03:00 it becomes due from 03:00 onward.
						TimeSpan tsCurrentTimeTime	 = TimeSpan.Parse(DateTime.Now.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture));
						if(TimeSpan.Compare(tsMaintenanceTime, tsCurrentTimeTime) <= 0)
							bRet = true;
					}
				}
			}
			catch(Exception e)
			{
				throw new zaltevanException("zaltevanDaemonBase - EjecutarDaemonMaintenance()", e);
			}
			
			m_zaltevanBase.Trace(string.Format("zaltevanDaemonBase - EjecutarDaemonMaintenance() completado. bRet = {0}", bRet));

			return bRet;
		}

		/// <summary>
		/// Returning false leaves m_dtMaintenance unchanged, so once due the check repeats on every
		/// cycle.
		/// </summary>
		protected virtual bool DaemonMaintenance()
		{
			bool bRet=false;

			return bRet;
		}


		/// <summary>
		/// Setting the flag and disabling the timer under the lock means a cycle that finishes
		/// afterwards leaves the timer off; the configuration objects, logger and tracers are
		/// released afterwards.
		/// </summary>
		protected override void OnStop()
		{
			lock (tmCiclo)
			{
				m_bDetenido = true;
				tmCiclo.Enabled = false;
			}

			try{EventLog.WriteEntry(string.Format("OnStop[{0}]", this.ServiceName), System.Diagnostics.EventLogEntryType.Information);}
			catch(System.ComponentModel.Win32Exception){}
			catch{throw;}

			m_zaltevanBase.Info(string.Format("OnStop[{0}].", this.ServiceName));

			if(m_zaltevanXML !=null)
				m_zaltevanXML.Dispose();

			if(m_zaltevanRegistry!=null)
				m_zaltevanRegistry.Dispose();

			if(m_zaltevanSmtp!=null)
				m_zaltevanSmtp.Dispose();

			if(m_zaltevanDatabase!=null)
				m_zaltevanDatabase.Dispose();

			// The logger is disposed only after its final Info call above.
			if(m_zaltevanBase!=null)
				m_zaltevanBase.Dispose();

			zaltevanTracer.removeAllTracers();
		}

		/// <summary>
		/// Stops the timer like OnStop but keeps all objects, so OnContinue can resume cycles.
		/// </summary>
		protected override void OnPause()
		{
			lock (tmCiclo)
			{
				m_bDetenido = true;
				tmCiclo.Enabled = false;
			}

			try{EventLog.WriteEntry(string.Format("OnPause[{0}]", this.ServiceName), System.Diagnostics.EventLogEntryType.Information);}
			catch(System.ComponentModel.Win32Exception){}
			catch{throw;}

			m_zaltevanBase.Info(string.Format("OnPause[{0}].", this.ServiceName));
		}

		/// <summary>
		/// Clearing the flag and re-enabling the timer lets the next tick, one interval later, run
		/// a cycle with freshly read configuration.
		/// </summary>
		protected override void OnContinue() 
		{
			m_bDetenido = false;
			tmCiclo.Enabled = true;

			try{EventLog.WriteEntry(string.Format("OnContinue[{0}]", this.ServiceName), System.Diagnostics.EventLogEntryType.Information);}
			catch(System.ComponentModel.Win32Exception){}
			catch{throw;}

			m_zaltevanBase.Info(string.Format("OnContinue[{0}].", this.ServiceName));
		}
	}
}
