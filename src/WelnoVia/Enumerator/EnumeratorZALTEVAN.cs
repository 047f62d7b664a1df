/*
 * Declares the enums the program uses for agent, user, campaign, segment and contact states, for
 * dialer, softphone and time-zone import options, for date formats and for numeric table codes.
 * Most enums carry LocalizedResource naming EvnoLorEnumResources, which is imported here, and tag
 * each member with a LocalizedDescription key, sometimes with a LocalizedName key as well. A few
 * use fixed System.ComponentModel.Description text or have no attributes. Many members have
 * hand-set numbers with gaps or out-of-order declarations, so the numeric value, not the position,
 * is what identifies a member. default(T) is whichever member equals 0, or an unnamed value when
 * no member does.
 */
using WelnoVia.ZALTEVAN.Resources;
using WelnoVia.Localization;

namespace WelnoVia.Enumerator
{
    /// <summary>
    /// Plain numbered date and time format choices with no display attributes.
    /// </summary>
    public enum EDateFormat
    {
        GeneralDate,
        LongDate,
        ShortDate,
        /// <summary>
        /// ShortTime is fixed at 4 and LongTime at 3, so declaration order differs from numeric
        /// order. The implicit members after IsoDateTime = 5 count on from there, giving
        /// MonthYearDate 6 through IsoLongTime 13.
        /// </summary>
        ShortTime = 4,
        LongTime = 3,
        IsoDateTime = 5,
        MonthYearDate,
        MonthNameYearDate,
        ShortDateLongTime,
        ShortDateShortTime,
        StringTime,
        IsoDate,
        IsoShortTime,
        IsoLongTime,
        /// <summary>
        /// IsoDateTimeFile restates 14 explicitly, so an implicit member inserted just above it
        /// would also take 14 and duplicate it.
        /// </summary>
        IsoDateTimeFile = 14,
        /// <summary>
        /// IsoMonthYearDate sits at 116, outside the contiguous 0 to 14 run; an implicit member
        /// declared after it would take 117.
        /// </summary>
        IsoMonthYearDate = 116
    }

    /// <summary>
    /// All is 0, so an unset field of this type means All.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EDialerCallType
    {
        [LocalizedDescription("EDialerCallType_All")] All = 0,
        [LocalizedDescription("EDialerCallType_LiveConnect")] LiveConnect = 1,
        [LocalizedDescription("EDialerCallType_Nuisance")] Nuisance = 2,
    }

    /// <summary>
    /// PlanAgente is 10 rather than 2, so a cast from any of 2 through 9 gives an unnamed value.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ELeyendaLista //asociado a los iconos de la lista
    {
        [LocalizedDescription("ELeyendaLista_NoPlanificado")] NoPlanificado = 0,
        [LocalizedDescription("ELeyendaLista_PlanSistema")] PlanSistema = 1,
        [LocalizedDescription("ELeyendaLista_PlanAgente")] PlanAgente = 10,
    }

    /// <summary>
    /// Values step by 16 from Desconectado (16) to Idle (160), with Null at 0 and Manager at 200
    /// off that step. Code that stores or compares these numbers depends on them, so new states
    /// should take unused numbers rather than shift existing ones.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EEstadoAgente //asociado a los iconos del estado del agente
    {
        [LocalizedDescription("EEstadoAgente_Null")] Null = 0,
        [LocalizedDescription("EEstadoAgente_Desconectado")] Desconectado = 16,
        [LocalizedDescription("EEstadoAgente_NoDisponible")] NoDisponible = 32,
        //No balancear en nuevas llamadas. Ej: Warp Up (post-llamada) o pausa
        [LocalizedDescription("EEstadoAgente_Disponible")] Disponible = 48,
        //Puede ser balanceado en cualquier momento. Lo está esperando
        [LocalizedDescription("EEstadoAgente_VistaPrevia")] VistaPrevia = 64,
        [LocalizedDescription("EEstadoAgente_EnLlamada")] EnLlamada = 80,
        //Está hablando con el cliente o la IA.
        [LocalizedDescription("EEstadoAgente_Hold")] Hold = 96,
        [LocalizedDescription("EEstadoAgente_TiempoAdmin")] TiempoAdmin = 112,
        //tiempo administrativo
        [LocalizedDescription("EEstadoAgente_Conectado")] Conectado = 128,
        [LocalizedDescription("EEstadoAgente_Inactivo")] Inactivo = 144,
        [LocalizedDescription("EEstadoAgente_Idle")] Idle = 160,
        /// <summary>
        /// The key for Manager reads ConnectedToManager rather than the member name. The key is a
        /// separate string argument, so renaming the member leaves it unchanged.
        /// </summary>
        [LocalizedDescription("EEstadoAgente_ConnectedToManager")] Manager = 200,
    }

    /// <summary>
    /// Uses the same 16-step numbers as EEstadoAgente with other meanings: 48 is Una here but
    /// Disponible there. A cast between the two enums therefore does not carry a state across by
    /// name.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EEstadoAgenteTransSegregadas
    {
        [LocalizedDescription("EEstadoAgenteTransSegregadas_Null")] Null = 0,
        [LocalizedDescription("EEstadoAgenteTransSegregadas_Disponible")] Disponible = 32, //Disponible
        [LocalizedDescription("EEstadoAgenteTransSegregadas_una")] Una = 48, //1 transacción
        [LocalizedDescription("EEstadoAgenteTransSegregadas_dos")] Dos = 64, //2 transacciones
        [LocalizedDescription("EEstadoAgenteTransSegregadas_tres")] Tres = 80, //3 transacciones
        [LocalizedDescription("EEstadoAgenteTransSegregadas_masdetres")] Masdetres = 96, //>3 transacciones
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EEstadoUsuario
    {
        [LocalizedDescription("EEstadoUsuario_Null")] Null = 0,
        [LocalizedDescription("EEstadoUsuario_Habilitado")] Habilitado = 1,
        [LocalizedDescription("EEstadoUsuario_Deshabilitado")] Deshabilitado = 2,
        [LocalizedDescription("EEstadoUsuario_Borrado")] Borrado = 3,
    }

    /// <summary>
    /// Has no localization attributes, and its members take implicit values 0 to 3 in declaration
    /// order, so reordering them changes their numbers.
    /// </summary>
    public enum EFilterGroup //Define las Secciones ZALTEVAN que pueden requerir filtrar usuarios por Grupo , Perfil o estado de Habilitado
    {
        SupCustomers, //Seguimiento de Clientes
        RepReports, //Consulta de Informes
        InfCustomer, //Consulta de info de Cliente
        ChangeTimeRange, //Cambio Masivo de Rango de Zona Horaria
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EModoMarcacion
    {
        [LocalizedDescription("EModoMarcacion_Null")] Null = 0,
        [LocalizedDescription("EModoMarcacion_VistaPrevia")] VistaPrevia = 1,
        [LocalizedDescription("EModoMarcacion_VistaPreviaAuto")] VistaPreviaAuto = 2,
        [LocalizedDescription("EModoMarcacion_Progresivo")] Progresivo = 3,
        [LocalizedDescription("EModoMarcacion_Predictivo")] Predictivo = 4,
        /// <summary>
        /// No member has the value 5, so casting 5 gives an unnamed value that Enum.IsDefined
        /// reports as undefined.
        /// </summary>
        [LocalizedDescription("EModoMarcacion_SinAgente")] SinAgente = 6
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EModoSiguienteGestion
    {
        /// <summary>
        /// Agente is 0, so an unset field of this type means Agente.
        /// </summary>
        [LocalizedDescription("EModoSiguienteGestion_Agente")] Agente = 0,
        [LocalizedDescription("EModoSiguienteGestion_Sistema")] Sistema = 1,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EOptionAssignTZ //Opción de asignación de Zona Horaria Al importar un csv
    {
        /// <summary>
        /// None is 0 and is what an unset field holds; the keys use the TimeZoneOption_ prefix
        /// rather than the enum's name.
        /// </summary>
        [LocalizedDescription("TimeZoneOption_None")] None = 0,
        [LocalizedDescription("TimeZoneOption_TimeZoneConst")] TimeZoneConst = 1,
        [LocalizedDescription("TimeZoneOption_UseColumnFromFile")] UseColumnFromFile = 2,
        [LocalizedDescription("TimeZoneOption_UseTableColumn")] UseTableColumn = 3,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EOptionUnmatchedTZ
    {
        /// <summary>
        /// AssignConstTZ is 0, so a field of this type left unset means AssignConstTZ, not
        /// DoNothing.
        /// </summary>
        [LocalizedDescription("OptionUnmatchedTZ_AssignConstTZ")] AssignConstTZ = 0,
        [LocalizedDescription("OptionUnmatchedTZ_Discard")] Discard = 1,
        [LocalizedDescription("OptionUnmatchedTZ_NoTimeZone")] NoTimeZone = 2,
        [LocalizedDescription("OptionUnmatchedTZ_DoNothing")] DoNothing = 3,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ESentidoContacto
    {
        [LocalizedDescription("ESentidoContacto_Desconocido")] Desconocido = 0,
        [LocalizedDescription("ESentidoContacto_Entrada")] Entrada = 1,
        [LocalizedDescription("ESentidoContacto_Salida")] Salida = 2,
        [LocalizedDescription("ESentidoContacto_Presencial")] Presencial = 3,
    }

    /// <summary>
    /// Text here comes from fixed System.ComponentModel.Description strings rather than resource
    /// keys. Values skip 2, and Privado (4) is declared before Desconocido (3).
    /// </summary>
    public enum ETipoContacto
    {
        [System.ComponentModel.Description("Agente-Agente")] Agente = 0,
        [System.ComponentModel.Description("Agente-Sujeto")] Sujeto = 1,
        [System.ComponentModel.Description("Agente-Privado")] Privado = 4,
        [System.ComponentModel.Description("Desconocido")] Desconocido = 3,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ETipoLocalizador
    {
        [LocalizedDescription("ETipoLocalizador_Desconocido")] Desconocido = 0,
        [LocalizedDescription("ETipoLocalizador_Fijo")] Fijo = 1,
        [LocalizedDescription("ETipoLocalizador_Movil")] Movil = 2,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ETipoVistaDashboard
    {
        [LocalizedDescription("ETipoVistaDashboard_Servicio")] Servicio = 0,
        /// <summary>
        /// The member name Campaña contains ñ, while its key spells it Campanya; Enum.Parse on the
        /// text Campanya would not find this member.
        /// </summary>
        [LocalizedDescription("ETipoVistaDashboard_Campanya")] Campaña = 1,
        [LocalizedDescription("ETipoVistaDashboard_Agente")] Agente = 2,
    }

    /// <summary>
    /// Each member carries three texts: a LocalizedDescription key, a LocalizedName key with the
    /// same string, and a fixed System.ComponentModel.Description. Editing one does not update the
    /// others.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EUnassignedRegistersStrategy //Estrategia para los registros que no casan con ninguna regla (sin el tiempo)
    {
        [LocalizedDescription("UnassignedRegistersStrategy_NoProcess")]
        [LocalizedName("UnassignedRegistersStrategy_NoProcess")]
        [System.ComponentModel.Description("No tratar")]
        NoProcess = 0, //No tratar 
        [LocalizedDescription("UnassignedRegistersStrategy_ProcessWithoutSkill")]
        [LocalizedName("UnassignedRegistersStrategy_ProcessWithoutSkill")]
        [System.ComponentModel.Description("Tratar sin skill")]
        ProcessWithoutSkill = 1, //Tratar sin skill
        [LocalizedDescription("UnassignedRegistersStrategy_ProcessWithSkill")]
        [LocalizedName("UnassignedRegistersStrategy_ProcessWithSkill")]
        [System.ComponentModel.Description("Tratar con skill")]
        ProcessWithSkill = 2, //Tratar con skill
        [LocalizedDescription("UnassignedRegistersStrategy_NoSkill")]
        [LocalizedName("UnassignedRegistersStrategy_NoSkill")]
        [System.ComponentModel.Description("No Skill Assigned")]
        NoSkill = 3, //No skill para el path
    }

    /// <summary>
    /// Values start at 1, so default(ETransportType) is 0, which matches no member. Each member has
    /// separate Name and Description keys.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ETransportType
    {
        [LocalizedName("ETransportType_Name_UDP")]
        [LocalizedDescription("ETransportType_Description_UDP")]
        UDP = 1,
        [LocalizedName("ETransportType_Name_TCP")]
        [LocalizedDescription("ETransportType_Description_TCP")]
        TCP = 2,
        [LocalizedName("ETransportType_Name_TLS")]
        [LocalizedDescription("ETransportType_Description_TLS")]
        TLS = 3,
    }

    /// <summary>
    /// Values are 0 and 2 with nothing at 1. The keys call RTP Disabled and SRTP Mandatory, which
    /// differs from the member names.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ESoftphoneUseSrtp
    {
        [LocalizedName("ESoftphoneUseSrtp_Name_Disabled")]
        [LocalizedDescription("ESoftphoneUseSrtp_Description_Disabled")]
        RTP = 0,
        [LocalizedName("ESoftphoneUseSrtp_Name_Mandatory")]
        [LocalizedDescription("ESoftphoneUseSrtp_Description_Mandatory")]
        SRTP = 2,
    }

    /// <summary>
    /// Codecs run 1 to 8 with no member at 0, so an unset field of this type holds an unnamed
    /// value.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ESoftphoneAudioCodec
    {
        [LocalizedName("ESoftphoneAudioCodec_Name_Gsm")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Gsm")]
        Gsm = 1,
        [LocalizedName("ESoftphoneAudioCodec_Name_Ulaw")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Ulaw")]
        Ulaw = 2,
        [LocalizedName("ESoftphoneAudioCodec_Name_Alaw")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Alaw")]
        Alaw = 3,
        [LocalizedName("ESoftphoneAudioCodec_Name_Ilbc")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Ilbc")]
        Ilbc = 4,
        [LocalizedName("ESoftphoneAudioCodec_Name_Speex8")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Speex8")]
        Speex8 = 5,
        [LocalizedName("ESoftphoneAudioCodec_Name_Speex16")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Speex16")]
        Speex16 = 6,
        [LocalizedName("ESoftphoneAudioCodec_Name_G722")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_G722")]
        G722 = 7,
        [LocalizedName("ESoftphoneAudioCodec_Name_Opus")]
        [LocalizedDescription("ESoftphoneAudioCodec_Description_Opus")]
        Opus = 8
    }

    /// <summary>
    /// MarcadaParaBorrar is 9, leaving 5 to 8 unused, and its key ends in MarcadaParaSerEliminada
    /// rather than the member name.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EEstadoCampanya
    {
        [LocalizedDescription("EEstadoCampanya_Pausada")] Pausada = 0,
        [LocalizedDescription("EEstadoCampanya_Activa")] Activa = 1,
        [LocalizedDescription("EEstadoCampanya_CuotaMaxima")] CuotaMaxima = 2,
        [LocalizedDescription("EEstadoCampanya_FueraDeCalendario")] FueraDeCalendario = 3,
        [LocalizedDescription("EEstadoCampanya_DialerTooManyErrors")] DialerTooManyErrors = 4,
        [LocalizedDescription("EEstadoCampanya_MarcadaParaSerEliminada")] MarcadaParaBorrar = 9
    }

    /// <summary>
    /// Si is 0, so an unset value of this type means Si. The keys spell the prefix
    /// EnableDialpadType_ while the type is named EnableDialPpadType.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EnableDialPpadType
    {
        [LocalizedDescription("EnableDialpadType_Si")] Si = 0,
        [LocalizedDescription("EnableDialpadType_No")] No = 1,
        [LocalizedDescription("EnableDialpadType_SoloEnGestion")] SoloEnGestion = 2
    }

    /// <summary>
    /// Enumerador consistente con la tabla de Motivos de Pausa y Clases de Puesto
    /// Si códigos en el cliente, solo añadir valores, no cambiar existentes!!
    /// Si nuevos códigos en la BdD, añadir e insert los datos exactamente iguales 
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EClaseAltaFinal //clases filtradas por planificada o no planificada y de outlink y sin outlink
    {
        /// <summary>
        /// Members run 0 to 6 in steps of one, and each key is the enum name followed by the member
        /// name.
        /// </summary>
        [LocalizedDescription("EClaseAltaFinal_NoLlamarMasAlTelefono")] NoLlamarMasAlTelefono = 0, //No volver a llamar al teléfono
        [LocalizedDescription("EClaseAltaFinal_NoLlamarMasAlRegistro")] NoLlamarMasAlRegistro = 1, //No volver a llamar al registro
        [LocalizedDescription("EClaseAltaFinal_LLamarEnNMinutos")] LLamarEnNMinutos = 2, //Llamar en n minutos
        [LocalizedDescription("EClaseAltaFinal_PlanificadaPorAgente")] PlanificadaPorAgente = 3, //Planificada por el agente
        [LocalizedDescription("EClaseAltaFinal_PasarANoPlanificada")] PasarANoPlanificada = 4, //Pasar a no planificada
        [LocalizedDescription("EClaseAltaFinal_LlamarManyana")] LlamarManyana = 5, //Llamar mañana
        [LocalizedDescription("EClaseAltaFinal_NoHacerNada")] NoHacerNada = 6, //No hacer nada
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EClaseAsignacionRegFinal //asignacion reglas, filtradas como tipo de tarea = No planificada
    {
        [LocalizedDescription("EClaseAsignacionRegFinal_AlGrupo")] AlGrupo = 0, //Al grupo
        [LocalizedDescription("EClaseAsignacionRegFinal_AlAgente")] AlAgente = 1, //Al agente
        [LocalizedDescription("EClaseAsignacionRegFinal_PorDefecto")] PorDefecto = 2, //Por defecto
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EClaseContactadoFinal //filtrado por sentido contacto salida
    {
        [LocalizedDescription("EClaseContactadoFinal_No")] No = 0, //No
        [LocalizedDescription("EClaseContactadoFinal_CUNegativo")] CUNegativo = 1, //Contacto útil negativo
        [LocalizedDescription("EClaseContactadoFinal_CUPositivo")] CUPositivo = 2, //Contacto útil positivo
        [LocalizedDescription("EClaseContactadoFinal_CNU")] CNU = 3, //Contacto no útil
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EClaseLlamadaFinal
    {
        [LocalizedDescription("EClaseLlamadaFinal_Actual")] Actual = 0, //Dial actual
        [LocalizedDescription("EClaseLlamadaFinal_Principal")] Principal = 1, //Dial principal
        [LocalizedDescription("EClaseLlamadaFinal_SiguienteInmediatamente")] SiguienteInmediatamente = 2, //Siguiente inmediatamente
        [LocalizedDescription("EClaseLlamadaFinal_Siguiente")] Siguiente = 3, //Siguiente
    }

    /// <summary>
    /// Unknown is -1 and Agente is 0, so default(ETipoAgente) is Agente, not Unknown. The rest
    /// count on implicitly as Supervisor 1, Vru 2, Marcador 3, Comercial 4 and Administrador 5.
    /// Inserting a member among them would renumber every member after it.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ETipoAgente
    {
        [LocalizedDescription("TipoAgente_Unknown")] Unknown = -1,
        [LocalizedDescription("TipoAgente_Agente")] Agente = 0,
        [LocalizedDescription("TipoAgente_Supervisor")] Supervisor,
        [LocalizedDescription("TipoAgente_Vru")] Vru,
        [LocalizedDescription("TipoAgente_Marcador")] Marcador,
        [LocalizedDescription("TipoAgente_Comercial")] Comercial,
        [LocalizedDescription("TipoAgente_Administrador")] Administrador,
    }

    /// <summary>
    /// Numeric codes with no display attributes. Values are sparse: 0 to 4, then 9, 10, 15 and
    /// others up to 66, then a separate 201 to 206 block. Each number is set by hand and cannot be
    /// inferred from position.
    /// </summary>
    public enum MaxTablas
    {
        Usuario = 0,
        Supervidor = 1,
        Agente = 2,
        SesionAgente = 3,
        ParticipacionAgente = 4,
        Campaign = 9,
        Customer = 10,
        OportPart = 15,
        Servicio = 18,
        GruposFinal = 37,
        ClasePuesto = 38,
        Segments = 39,
        TbTareas = 49,
        MotivoPausa = 52,
        TbRouteStrategy = 54,
        TbSkill = 55,
        TbDBRConnector = 56,
        TbSchedule = 58,
        /// <summary>
        /// TbScheduleCondition shares 58 with TbSchedule, so the two compare equal. A switch cannot
        /// have case labels for both, and converting 58 back to a name may return either.
        /// </summary>
        TbScheduleCondition = 58,
        OutBoundSkillsSet = 63,
        OutBoundSkillsMapping = 64,
        TimeZoneShift = 65,
        ImportEvents = 66,
        Listas = 201,
        Estados = 202,
        Finishes = 203,
        CamposVariables = 204,
        CSV = 205,
        Canales = 206,
    }

    /// <summary>
    /// Has no display attributes, unlike most enums here; values run 0 to 2.
    /// </summary>
    public enum TwitterResponseType
    {
        Retweet = 0,
        Response = 1,
        DirectMessage = 2
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ModoBoost
    {
        [LocalizedDescription("ModoBoost_SiguienteLlamada")] SiguienteLlamada = 0,
        [LocalizedDescription("ModoBoost_Permanente")] Permanente = 1,
    }

    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum QueueSelectionPolicyType //tipos de políticas para seleccionar qué llamada se pasa a un agente en caso de que este sea virtual o sin interacción
    {
        [LocalizedDescription("QueueSelectionPolicyType_PorAntiguedadEnCola")] PorAntiguedadEnCola = 0, //Selecciona la llamada más antigua de la cola
        [LocalizedDescription("QueueSelectionPolicyType_PorObjetivoDeServicio")] PorObjetivoDeServicio = 1,
        //Selecciona la llamada que afectará más negativamente a los objetivos de servicio en caso de ser desviada
    }

    /// <summary>
    /// Values are grouped in hundreds: 0 for Disponible, 100 to 103 for the paused and removed
    /// states, 200 for EnCurso, 300 for Finalizado, and 400 to 401 for the two cache states. The
    /// gaps leave room to add a member inside its block without renumbering.
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum EstadosCliente
    {
        [LocalizedDescription("EstadosCliente_Disponible")] Disponible = 0,
        [LocalizedDescription("EstadosCliente_Pausado")] Pausado = 100,
        [LocalizedDescription("EstadosCliente_BajaSistema")] BajaSistema = 101,
        [LocalizedDescription("EstadosCliente_BajaPlanificacionDiaria")] BajaPlanificacionDiaria = 102,
        [LocalizedDescription("EstadosCliente_BajaManual")] BajaManual = 103,
        [LocalizedDescription("EstadosCliente_EnCurso")] EnCurso = 200,
        [LocalizedDescription("EstadosCliente_Finalizado")] Finalizado = 300,
        [LocalizedDescription("EstadosCliente_CacheProgresivo")] CacheProgresivo = 400,
        [LocalizedDescription("EstadosCliente_CacheVistaPrevia")] CacheVistaPrevia = 401
    }

    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum OrigenTransaccion
    {
        /// <summary>
        /// Undefined is 0, so an unset field of this type means Undefined.
        /// </summary>
        [LocalizedDescription("OrigenTransaccion_Undefined")] Undefined = 0,
        [LocalizedDescription("OrigenTransaccion_InboundSwitch")] InboundSwitch = 1,
        [LocalizedDescription("OrigenTransaccion_InboundDbr")] InboundDbr = 2,
        [LocalizedDescription("OrigenTransaccion_Presencial")] Presencial = 3,
        [LocalizedDescription("OrigenTransaccion_VistaPrevia")] VistaPrevia = 4,
        [LocalizedDescription("OrigenTransaccion_Marcador")] Marcador = 5,
        [LocalizedDescription("OrigenTransaccion_ReQueue")] ReQueue = 6
    }

    /// <summary>
    /// Values start at 1, so 0 is not a named segment type and default(ETipoSegmento) holds an
    /// unnamed value.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum ETipoSegmento
    {
        [LocalizedDescription("ETipoSegmento_Estatico")] Estatico = 1, //Antiguamente se llamaba Fijo
        [LocalizedDescription("ETipoSegmento_Dinamico")] Dinamico = 2,
    }

    /// <summary>
    /// None takes 0 implicitly and carries no attributes. Every other member has a localized key, a
    /// fixed Description and an OrderUI string.
    /// </summary>
    [LocalizedResource(typeof (EvnoLorEnumResources))]
    public enum EEstadoSegmento
    {
        None,
        [LocalizedDescription("EEstadoSegmento_Activo")]
        [System.ComponentModel.Description("Activo")]
        [OrderUI("01")]
        Activo = 1,
        [LocalizedDescription("EEstadoSegmento_Pausado")]
        [System.ComponentModel.Description("Pausado")]
        [OrderUI("03")]
        Pausado = 2,
        [LocalizedDescription("EEstadoSegmento_Borrado")]
        [System.ComponentModel.Description("Borrado")]
        [OrderUI("04")]
        Borrado = 3,
        [LocalizedDescription("EEstadoSegmento_PauCuotaMaxima")]
        [System.ComponentModel.Description("Pausado Cuota Max")]
        [OrderUI("05")]
        CuotaMaxima = 4,
        [LocalizedDescription("EEstadoSegmento_PauTimeout")]
        [System.ComponentModel.Description("Pausado Timeout")]
        [OrderUI("06")]
        PausadoTimeout = 5,
        [LocalizedDescription("EEstadoSegmento_PauError")]
        [System.ComponentModel.Description("Pausado error")]
        [OrderUI("07")]
        PausadoError = 6,
        /// <summary>
        /// OrderUI puts ActivoPA second ("02"), right after Activo, although its value 7 is last.
        /// The order strings are two-digit and zero-padded, so comparing them as text gives the
        /// same order as comparing them as numbers.
        /// </summary>
        [LocalizedDescription("EEstadoSegmento_ActivoPA")]
        [System.ComponentModel.Description("Activo PA")]
        [OrderUI("02")]
        ActivoPA = 7, // Activo Fuera de Calendario
    }
}
