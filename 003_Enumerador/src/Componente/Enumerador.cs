/*
 * Defines the option sets used by UI components: alert and flash kinds, button sizes, colors,
 * relative date ranges, icons, layouts, input masks, data types, orientation and grid sizes. Some
 * enums fix each value and label with Description attributes. Others, such as Icon, Mascara,
 * TipoFlash and TipoInput, rely on implicit numbering, where a member's value is its position
 * counted from 0. For those, inserting or reordering members shifts every later value, so any
 * number held outside the code would then map to a different member.
 */
using System;
using System.ComponentModel;

namespace Enumerador.Componente
{
    public enum Alerta
    {
        [Description("Erro")]
        Erro = 0,
        [Description("Alert")]
        Alert = 1,
        [Description("Sucesso")]
        Sucesso = 2,
        [Description("Mensagem")]
        Mensagem = 3,
        /// <summary>
        /// Aviso is 5 and nothing uses 4, so casting 4 yields an unnamed value.
        /// </summary>
        [Description("Aviso")]
        Aviso = 5,
    }

    public enum ButtonTamanho
    {
        /// <summary>
        /// Neither this enum nor CorTipo has Description attributes, so the member name is the only
        /// text these enums carry.
        /// </summary>
        ExtraSmall = 0,
        Small = 1,
        Default = 2,
        Large = 3
    }

    public enum CorTipo
    {
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a name; ToString returns "default"
        /// without the @, and the other members are lowercase too.
        /// </summary>
        @default = 0,
        primary = 1,
        info = 2,
        succcess = 3,
        warning = 4,
        white = 5
    }

    public enum DataTipo
    {
        /// <summary>
        /// Values are explicit and run without gaps from 0 to 40, so a new range takes 41. They are
        /// not ordered by time: for example, Ontem is 14 while DiaAnterior is 5.
        /// </summary>
        [Description("Hoje")]
        Hoje = 0,

        [Description("Semana Atual")]
        SemanaAtual = 1,

        [Description("Mês Atual")]
        MesAtual = 2,

        [Description("Semestre Atual")]
        SemestreAtual = 3,

        [Description("Ano Atual")]
        AnoAtual = 4,

        [Description("Dia Anterior")]
        DiaAnterior = 5,

        [Description("Semana Anterior")]
        SemanaAnterior = 6,

        [Description("Mês Anterior")]
        MesAnterior = 7,

        [Description("Semestre Anterior")]
        SemestreAnterior = 8,

        [Description("Ano Anterior")]
        AnoAnterior = 9,

        /// <summary>
        /// Forward-looking entries are scattered: Amanha is 10, ProximoMes through ProximoSemestre
        /// are 11 to 13, and DepoisDeAmanha is 27.
        /// </summary>
        [Description("Amanhã")]
        Amanha = 10,

        [Description("Próximo Mês")]
        ProximoMes = 11,

        [Description("Próximo Ano")]
        ProximoAno = 12,

        [Description("Próximo Semestre")]
        ProximoSemestre = 13,

        [Description("Ontem")]
        Ontem = 14,

        [Description("Antes de Ontem")]
        AntesDeOntem = 15,

        [Description("Primeiro Dia do Mês")]
        PrimeiroDiaDoMes = 16,

        [Description("Primeiro Dia da Semana")]
        PrimeiroDiaDaSemana = 17,

        [Description("Último Dia do Mês")]
        UltimoDiaDoMes = 18,

        [Description("Último Dia da Semana")]
        UltimoDiaDaSemana = 19,

        [Description("Mês Ano Passado")]
        MesAnoPassado = 20,

        [Description("Mês Próximo Ano")]
        MesProximoAno = 21,

        /// <summary>
        /// Entries 22 to 25 run from or to a month or week boundary; for example,
        /// PrimeiroDiaDoMesEAteOntem spans from the first of the month through yesterday, per its
        /// label.
        /// </summary>
        [Description("Primeiro Dia do Mês e Até Ontem")]
        PrimeiroDiaDoMesEAteOntem = 22,

        [Description("Primeiro Dia do Mês e Até Hoje")]
        PrimeiroDiaDoMesEAteHoje = 23,

        [Description("Hoje e Até último Dia do Mês")]
        HojeAteUltimoDiaDoMes = 24,

        [Description("Hoje e Até Último Dia da Semana")]
        HojeAteUltimoDiaDaSemana = 25,

        [Description("Último Dia do Mês Anterior")]
        UltimoDiaDoMesAnterior = 26,

        [Description("Depois de amanhã")]
        DepoisDeAmanha = 27,

        /// <summary>
        /// The rolling ranges step down from 12 months at 28 to 2 months at 34, then from 20 days
        /// at 35 to 7 days at 38.
        /// </summary>
        [Description("Últimos 12 meses")]
        Ultimos12Meses = 28,

        [Description("Últimos 10 meses")]
        Ultimos10Meses = 29,

        [Description("Últimos 8 meses")]
        Ultimos8Meses = 30,

        [Description("Últimos 6 meses")]
        Ultimos6Meses = 31,

        [Description("Últimos 4 meses")]
        Ultimos4Meses = 32,

        [Description("Últimos 3 meses")]
        Ultimos3Meses = 33,

        [Description("Últimos 2 meses")]
        Ultimos2Meses = 34,

        [Description("Últimos 20 dias")]
        Ultimos20Dias = 35,

        [Description("Últimos 15 dias")]
        Ultimos15Dias = 36,

        [Description("Últimos 10 dias")]
        Ultimos10Dias = 37,

        [Description("Últimos 7 dias")]
        Ultimos7Dias = 38,

        [Description("Até Hoje")]
        AteHoje = 39,

        [Description("Até Ontem")]
        AteOntem = 40,
    }

    public enum DispositivoVisualizarCategorias
    {
        [Description("Topo")]
        Topo = 0,
        [Description("Esquerdo")]
        Esquerdo = 1,
    }

    public enum Icon
    {
        /// <summary>
        /// Values come from position alone (adjust = 0, asterisk = 1, ban_circle = 2), so an
        /// insertion anywhere renumbers every member after it; ToString returns the name as
        /// written, underscores included.
        /// </summary>
        adjust,
        asterisk,
        ban_circle,
        bar_chart,
        barcode,
        beer,
        bell,
        bell_alt,
        bolt,
        book,
        bookmark,
        bookmark_empty,
        briefcase,
        bullhorn,
        calendar,
        camera,
        camera_retro,
        certificate,
        check,
        check_empty,
        cloud,
        cloud_download,
        cloud_upload,
        coffee,
        cog,
        cogs,
        comment,
        comment_alt,
        comments,
        comments_alt,
        credit_card,
        dashboard,
        desktop,
        download,
        download_alt,
        edit,
        envelope,
        envelope_alt,
        exchange,
        exclamation_sign,
        external_link,
        eye_close,
        eye_open,
        facetime_video,
        fighter_jet,
        film,
        filter,
        fire,
        flag,
        folder_close,
        folder_open,
        folder_close_alt,
        folder_open_alt,
        food,
        gift,
        glass,
        globe,
        group,
        hdd,
        headphones,
        heart,
        heart_empty,
        home,
        inbox,
        info_sign,
        key,
        leaf,
        laptop,
        legal,
        lemon,
        lightbulb,
        unlock,
        magic,
        magnet,
        map_marker,
        minus,
        minus_sign,
        mobile_phone,
        money,
        move,
        music,
        off,
        ok,
        ok_circle,
        ok_sign,
        pencil,
        picture,
        plane,
        plus,
        plus_sign,
        print,
        pushpin,
        qrcode,
        question_sign,
        quote_left,
        quote_right,
        random,
        refresh,
        remove,
        remove_circle,
        remove_sign,
        reorder,
        reply,
        resize_horizontal,
        resize_vertical,
        retweet,
        road,
        rss,
        screenshot,
        search,
        share,
        share_alt,
        shopping_cart,
        signal,
        signin,
        signout,
        sitemap,
        sort,
        sort_down,
        sort_up,
        spinner,
        star,
        star_empty,
        star_half,
        tablet,
        tag,
        tags,
        tasks,
        thumbs_down,
        thumbs_up,
        time,
        tint,
        trash,
        trophy,
        truck,
        umbrella,
        upload,
        upload_alt,
        user,
        volume_off,
        volume_down,
        volume_up,
        warning_sign,
        wrench,
        zoom_in,
        zoom_out,
        file,
        file_alt,
        cut,
        copy,
        paste,
        save,
        undo,
        repeat,
        text_height,
        text_width,
        align_left,
        align_center,
        align_right,
        align_justify,
        indent_left,
        indent_right,
        font,
        bold,
        italic,
        strikethrough,
        underline,
        link,
        paper_clip,
        columns,
        table,
        th_large,
        th,
        th_list,
        list,
        list_ol,
        list_ul,
        list_alt,
        angle_left,
        angle_right,
        angle_up,
        angle_down,
        arrow_down,
        arrow_left,
        arrow_right,
        arrow_up,
        caret_down,
        caret_left,
        caret_right,
        caret_up,
        chevron_down,
        chevron_left,
        chevron_right,
        chevron_up,
        circle_arrow_down,
        circle_arrow_left,
        circle_arrow_right,
        circle_arrow_up,
        double_angle_left,
        double_angle_right,
        double_angle_up,
        double_angle_down,
        hand_down,
        hand_left,
        hand_right,
        hand_up,
        circle,
        circle_blank,
        play_circle,
        play,
        pause,
        stop,
        step_backward,
        fast_backward,
        backward,
        forward,
        fast_forward,
        step_forward,
        eject,
        fullscreen,
        resize_full,
        resize_small,
        phone,
        phone_sign,
        facebook,
        facebook_sign,
        twitter,
        twitter_sign,
        github,
        github_alt,
        github_sign,
        linkedin,
        linkedin_sign,
        pinterest,
        pinterest_sign,
        google_plus,
        google_plus_sign,
        sign_blank,
        ambulance,
        beaker,
        h_sign,
        hospital,
        medkit,
        plus_sign_alt,
        stethoscope,
        user_md
    }

    public enum LayoutTipo
    {
        /// <summary>
        /// Names start with an underscore because an identifier cannot begin with a digit or
        /// contain / or :; the Description keeps the readable form, e.g. _100_50_50 reads
        /// "100:50/50". Numbering starts at 1, so 0 names no layout.
        /// </summary>
        [Description("50/50")]
        _50_50 = 1,
        [Description("30/70")]
        _30_70 = 2,
        [Description("100:33,33/33,33/33,33")]
        _100_33_33_33 = 3,
        [Description("100:50/50")]
        _100_50_50 = 4,
        [Description("100:50/50:100")]
        _100_50_50_100 = 5,
        [Description("20/80:20/40:40")]
        _20_80_20_40_40 = 6,
    }

    public enum Mascara
    {
        /// <summary>
        /// Implicitly numbered from Nenhum = 0 to AutoComplete = 13; Hidden, Desabilitado and
        /// AutoComplete sit among the formatting masks in the same sequence.
        /// </summary>
        Nenhum,
        Numero,
        Moeda,
        Telefone,
        Cpf,
        Rg,
        Data,
        Hora,
        Cnpj,
        Cep,
        Hidden,
        Email,
        Desabilitado,
        AutoComplete
    }

    /// <summary>
    /// Shares its numbers with Alerta (0 to 3 and 5, with 4 unused), but the first and third labels
    /// differ: ErroAoSalvar and SalvoComSucesso instead of Erro and Sucesso.
    /// </summary>
    public enum Mensagem
    {
        [Description("Erro ao Salvar")]
        ErroAoSalvar = 0,
        [Description("Alert")]
        Alert = 1,
        [Description("Salvo com Sucesso")]
        SalvoComSucesso = 2,
        [Description("Mensagem")]
        Mensagem = 3,
        [Description("Aviso")]
        Aviso = 5,
    }

    public enum ObjetoTipo
    {
        /// <summary>
        /// Descriptions name the storage width of the numeric kinds: long for Numero, Int for
        /// NumeroMedio, Smallint for NumeroPequeno and EnumeradorPequeno, and Byte for
        /// NumeroMuitoPequeno and EnumeradorMuitoPequeno.
        /// </summary>
        [Description("Lista")]
        Lista = 0,
        [Description("Decimal")]
        Decimal = 1,
        [Description("Número (long)")]
        Numero = 2,
        [Description("Data")]
        Data = 3,
        [Description("Texto")]
        Texto = 4,
        [Description("Período")]
        Periodo = 5,
        [Description("Número Médio (Int)")]
        NumeroMedio = 6,
        [Description("Hora")]
        Hora = 7,
        [Description("Lógico")]
        Logico = 8,
        [Description("Data e Hora")]
        DataHora = 9,
        [Description("Número Pequeno (Smallint)")]
        NumeroPequeno = 10,
        [Description("Número Muito Pequeno (Byte)")]
        NumeroMuitoPequeno = 11,
        [Description("Enumerador (Smallint)")]
        EnumeradorPequeno = 12,
        [Description("Enumerador Muito Pequeno (Byte)")]
        EnumeradorMuitoPequeno = 13,
    }

    public enum OrientacaoTela
    {
        /// <summary>
        /// With Retrato at 0, an unset orientation reads as portrait.
        /// </summary>
        [Description("Retrato")]
        Retrato = 0,
        [Description("Paisagem")]
        Paisagem = 1,
    }

    public enum Tamanho
    {
        /// <summary>
        /// Only Um is set; the rest count up from it, so Dois is 2 and Doze is 12, each value equal
        /// to the number its name spells.
        /// </summary>
        Um = 1,
        Dois,
        Tres,
        Quatro,
        Cinco,
        Seis,
        Sete,
        Oito,
        Nove,
        Dez,
        Onze,
        Doze
    }

    public enum TipoFlash
    {
        /// <summary>
        /// Implicit values give Sucesso 0, Erro 1, Aviso 2 and Informacao 3, which do not line up
        /// with Alerta, where Erro is 0 and Sucesso is 2.
        /// </summary>
        Sucesso,
        Erro,
        Aviso,
        Informacao
    }

    public enum TipoInput
    {
        /// <summary>
        /// Text is 0 and Password is 1, by position.
        /// </summary>
        Text,
        Password
    }
}
