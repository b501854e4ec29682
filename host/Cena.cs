using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A cena do radar montada em código, no lugar da cena da Unity: objetos, prefabs, campos e os eventos
/// que o Inspector ligaria. Tudo nasce sob um objeto inativo e é ligado no fim (a Unity roda Awake na ativação).
/// </summary>
public static class Cena
{
    // As 16 localidades de Geolocalidade_Script.descobrir_localidade, na ordem dela
    static readonly string[] localidades = { "Rio de Janeiro", "Amazonas", "Santarém", "Trombetas", "Itacoatiara", "Munguba", "Santana", "Açu", "Sepetiba", "São Luís", "São Sebastião", "Paraná do Mocambo", "Macaco Prego", "Chibatão", "Coari", "Óbidos" };

    static Transform raiz;

    /// <summary>Pasta de trabalho com cópias dos arquivos de dados (só as que faltam); vira a pasta corrente.</summary>
    public static void Pasta(string pasta)
    {
        Directory.CreateDirectory(pasta);
        foreach (string arquivo in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "dados")))
        {
            string copia = Path.Combine(pasta, Path.GetFileName(arquivo));
            if (!File.Exists(copia)) File.Copy(arquivo, copia);
        }
        Directory.SetCurrentDirectory(pasta);
    }

    /// <summary>Monta a cena e a liga; SceneManager.LoadScene(0) a monta de novo. Devolve o Manager.</summary>
    public static GameObject Montar()
    {
        HostLoop.LoadSceneHandler = cena => Montar();
        raiz = new GameObject("Cena").transform;
        raiz.gameObject.SetActive(false);

        // O Manager guarda todos os scripts que se acham por GetComponent nele mesmo
        GameObject m = Novo("Manager", null, typeof(Raycast_Radar_Script), typeof(Geolocalidade_Script), typeof(AIS_Script), typeof(Lines_Control),
            typeof(Radar_Offcenter_Script), typeof(Ajuste_Simulacao), typeof(Gerador_NMEA), typeof(TCP_Client), typeof(Server), typeof(Multiplayer_script),
            typeof(Modo_Noturno), typeof(MACValidator), typeof(MACAddressEncryption), typeof(TemporalValidator), typeof(InfoMac), typeof(PolarRadarSweep),
            typeof(Teclado_Furuno), typeof(Serial_Thread), typeof(DisplayManager));
        m.tag = "Manager";
        Raycast_Radar_Script r = m.GetComponent<Raycast_Radar_Script>();
        Geolocalidade_Script g = m.GetComponent<Geolocalidade_Script>();
        AIS_Script ais = m.GetComponent<AIS_Script>();
        Lines_Control lc = m.GetComponent<Lines_Control>();
        Radar_Offcenter_Script ro = m.GetComponent<Radar_Offcenter_Script>();
        Ajuste_Simulacao a = m.GetComponent<Ajuste_Simulacao>();
        Teclado_Furuno t = m.GetComponent<Teclado_Furuno>();
        TCP_Client tcp = m.GetComponent<TCP_Client>();
        // Esperam ser ligados por quem os chama (iniciar, o cliente conectado, "Multiplayer_On", a porta do teclado)
        foreach (Behaviour b in new Behaviour[] { tcp, m.GetComponent<Server>(), m.GetComponent<Gerador_NMEA>(), m.GetComponent<Multiplayer_script>(), t, m.GetComponent<Serial_Thread>() })
            b.enabled = false;
        m.GetComponent<MACValidator>().urlBase = ServidorLicenca.Iniciar();

        // Navio próprio (colisor na camada 8, que as varreduras pulam) com a câmera do radar em cima, olhando para baixo
        GameObject navio = Casco(Novo("Navio", null, typeof(Ship_Script), typeof(BoxCollider)), 20, 90);
        navio.layer = 8;
        Ship_Script proprio = navio.GetComponent<Ship_Script>();
        proprio.nome = "NAVIO PROPRIO";
        proprio.mmsi_txt = "710000000";
        proprio.comprimento = 90;
        proprio.largura = 20;
        Camera cam = Novo("Camera", navio.transform, typeof(Camera)).GetComponent<Camera>();
        cam.transform.localPosition = new Vector3(0, 100, 0);
        cam.transform.localEulerAngles = new Vector3(90, 0, 0);
        r.fundo = Novo("fundo", cam.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        r.fundo.transform.localPosition = new Vector3(0, 0, 50);
        r.navio = g.navio = ais.ownship = lc.ownship_real = navio;
        r.main_camera = ais.main_camera = cam;
        g.main_camera = ro.main_camera = cam.gameObject;

        // Linhas que seguem o navio: anéis (sob "Aneis", desenhados no espaço local), linha de proa
        Transform aneis = Novo("Aneis", navio.transform).transform;
        lc.aneis = new LineRenderer[6];
        for (int i = 0; i < 6; i++) (lc.aneis[i] = Linha("anel", aneis, 0, false)).gameObject.SetActive(false);   // Start os liga
        lc.linha_proa = Linha("linha_proa", navio.transform, 2, false);
        lc.onwship_reference = Novo("onwship_reference", navio.transform);
        // Eco do navio próprio: pontos com pai e avô (Start desliga o avô), no lugar do navio na imagem
        Transform eco = Novo("Eco", Novo("Ecos", lc.onwship_reference.transform).transform).transform;
        for (int i = -1; i <= 1; i++) Marcado("Ship_Echo", eco).transform.localPosition = new Vector3(0, 0, 20 * i);
        // EBL/VRM no espaço local de uma referência fora do navio: Lines_Control gira o deslocamento dela e põe a
        // posição do navio nos pontos (e move o transform de cada linha para o ponto fora do centro)
        lc.ebl_vrm_reference = Novo("ebl_vrm_reference", null);
        Transform ev = lc.ebl_vrm_reference.transform;
        lc.ebl1 = Linha("ebl1", ev, 0, false); lc.ebl2 = Linha("ebl2", ev, 0, false);
        lc.vrm1 = Linha("vrm1", ev, 2, false); lc.vrm2 = Linha("vrm2", ev, 2, false);
        lc.ebl1_center = Linha("ebl1_center", ev, 5, false); lc.ebl2_center = Linha("ebl2_center", ev, 5, false);

        // Escala de marcações: raios nivelados a 6000 m acima do centro acham a faixa do anel (camada 8)
        ro.referencia = Novo("referencia", navio.transform);
        ro.referencia_circular = Linha("referencia_circular", m.transform, 0);
        ro.referencia_circular.widthMultiplier = 20000;
        ro.referencia_circular.gameObject.AddComponent<MeshCollider>();
        ro.referencia_circular.gameObject.layer = 8;
        ro.marcador_p = ro.marcador_m = ro.marcador_g = Prefab(Marcado("Img_Interface", null, typeof(RectTransform), typeof(Image)));
        ro.radar_parent = Novo("radar_parent", m.transform, typeof(RectTransform));
        for (int i = 0; i < 36; i++) Marcado("Texto_Radar", ro.radar_parent.transform, typeof(RectTransform), typeof(TextMeshProUGUI));
        Marcado("Texto_verde", m.transform, typeof(RectTransform), typeof(TextMeshProUGUI));

        GameObject canvas = Novo("canvas_1", null, typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1600, 1200);
        r.canvas_1 = ro.canvas_1 = canvas.GetComponent<Canvas>();

        // Câmera das cartas do editor (DragMap), a da sobreposição no radar (anda com a câmera do radar) e as
        // cartas em branco; o Modo_Noturno liga e desliga o conjunto
        Camera carta = Novo("camera_carta", null, typeof(Camera), typeof(DragMap)).GetComponent<Camera>();
        carta.transform.position = new Vector3(0, 1000, 0);
        carta.transform.eulerAngles = new Vector3(90, 0, 0);
        a.camera_carta = carta.gameObject;
        r.camera_carta = Novo("camera_carta_radar", cam.transform, typeof(Camera));
        GameObject cartas = Novo("Cartas", null);
        m.GetComponent<Modo_Noturno>().cartas = new[] { cartas };
        foreach (FieldInfo f in typeof(Geolocalidade_Script).GetFields())
            if (f.Name.StartsWith("carta") && f.FieldType == typeof(GameObject)) f.SetValue(g, Novo(f.Name, cartas.transform));

        g.chuva_wave = Novo("chuva_wave", null, typeof(TCP_Client)).GetComponent<TCP_Client>();
        g.chuva_wave.enabled = false;
        g.contorno_navio = Novo("contorno_navio", null, typeof(MeshRenderer));
        g.navio_pequeno = new Material();
        g.navio_grande = new Material();
        Racon_Script racon = Novo("Racon", null, typeof(Racon_Script)).GetComponent<Racon_Script>();
        racon.transform.position = new Vector3(800, 0, -800);
        racon.racon = Marcado("Racon", racon.transform, typeof(SphereCollider));
        racon.racon.GetComponent<SphereCollider>().radius = 5;
        r.racon_visual = Novo("racon_visual", null);
        for (int i = 0; i < 3; i++) Linha("linha", r.racon_visual.transform, 2);
        Novo("Movimento_teste", null, typeof(Movimento_teste));

        // Prefabs: navio NPC (criar_npc escala a largura por 45 e o comprimento por 315), SART, marcas, rota, botão
        GameObject npc = Casco(Novo("navio_prefab", null, typeof(Ship_Script), typeof(BoxCollider)), 45, 315);
        npc.GetComponent<Ship_Script>().vel_line_ais = Linha("vel_line_ais", npc.transform, 2);
        g.navio_prefab = Prefab(npc);
        GameObject sart = Novo("SART", null);
        SART_Script s = Marcado("SART", sart.transform, typeof(SphereCollider), typeof(SART_Script)).GetComponent<SART_Script>();
        s.linhas = new LineRenderer[12];
        for (int i = 0; i < 12; i++) (s.linhas[i] = Linha("linha", s.transform, 2)).gameObject.SetActive(false);
        g.sart_prefab = Prefab(sart);
        ais.ais_prefab = Marcador("ais_prefab");
        ais.click_prefab = Marcador("click_prefab");
        GameObject rota = Novo("rota_prefab", null);
        Novo("numero", rota.transform, typeof(TextMeshPro));
        Linha("linha", rota.transform, 2);
        a.rota_prefab = Prefab(rota);
        GameObject botao = Novo("button_prefab", null, typeof(RectTransform), typeof(Button_Script));
        botao.GetComponent<Button_Script>().texto = Novo("texto", botao.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        botao.AddComponent<Button>().onClick.AddListener(botao.GetComponent<Button_Script>().click_navio);
        a.button_prefab = Prefab(botao);

        // Widgets que dois campos nomeiam: o mesmo objeto para ambos
        t.ganho = r.ganho_slider = Novo("ganho", m.transform, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
        a.localidade_Dropdown = g.seletor_localidade = Novo("seletor_localidade", m.transform, typeof(RectTransform), typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        a.canvas_add_navio = a.painel_npc = Novo("painel_npc", m.transform);
        r.canvas_simulacao = a.canvas_editando = Novo("canvas_editando", m.transform);
        m.GetComponent<MACAddressEncryption>().tela_inicial = r.tela_inicial_mac = Novo("tela_inicial_mac", m.transform);
        g.alarme_GNSS = Novo("alarme_GNSS", m.transform, typeof(AudioSource));
        foreach (MonoBehaviour c in m.GetComponentsInChildren<MonoBehaviour>(true)) Preencher(c, true);
        foreach (MonoBehaviour c in new MonoBehaviour[] { g.chuva_wave, ais.ais_prefab.GetComponent<Click_Alvo_Script>(), ais.click_prefab.GetComponent<Click_Alvo_Script>() })
            Preencher(c, false);

        // Opções dos dropdowns e faixas dos sliders
        g.seletor_localidade.AddOptions(new List<string>(localidades));
        r.versao.AddOptions(new List<string> { "0", "1" });
        t.vector_time.AddOptions(new List<string> { "30 s", "1 min", "3 min", "6 min", "12 min", "15 min", "30 min" });
        t.vector_time.value = 5;
        t.sea.maxValue = r.acSeaSliderMax;
        t.sea.value = r.erro_prob;
        t.rain.maxValue = 10;
        t.brill.maxValue = 200;
        t.brill.value = 200;
        a.cog_ownship_slider.maxValue = 360;
        a.sog_ownship_slider.maxValue = 30;

        // Os eventos do Inspector: cada widget ao handler que o seu propósito nomeia
        r.ganho_slider.onValueChanged.AddListener(r.alterar_ganho);
        t.sea.onValueChanged.AddListener(r.alterar_erro);
        t.rain.onValueChanged.AddListener(r.cluter_rain);
        t.brill.onValueChanged.AddListener(r.alterar_brilho);
        t.offcenter.onValueChanged.AddListener(r.iniciar_offcenter);
        t.vector_time.onValueChanged.AddListener(proprio.anterar_tempo_vel);
        r.versao.onValueChanged.AddListener(r.alterar_versao);
        g.seletor_localidade.onValueChanged.AddListener(g.alterar_localidade);
        g.carta_toggle.onValueChanged.AddListener(m.GetComponent<Modo_Noturno>().ligar_carta);
        a.cog_ownship_slider.onValueChanged.AddListener(a.set_onwship_cog);
        a.sog_ownship_slider.onValueChanged.AddListener(a.set_onwship_sog);
        // Com "seguir COG" o Update reescreve o campo da proa, e a proa segue o texto
        a.hdg_input_ownship.onValueChanged.AddListener(a.set_onwship_hdg);
        r.ip_input.onEndEdit.AddListener(tcp.config_ip);
        r.porta_input.onEndEdit.AddListener(tcp.config_port);
        r.ip_wave_input.onEndEdit.AddListener(g.chuva_wave.config_ip);
        r.port_wave_input.onEndEdit.AddListener(g.chuva_wave.config_port);
        r.ganho_input.onEndEdit.AddListener(r.alterar_ganho_y);
        r.passo_input.onEndEdit.AddListener(r.alterar_passo);
        r.altura_input.onEndEdit.AddListener(r.alterar_altura);
        g.latbase_input.onEndEdit.AddListener(r.setar_lat_base);
        g.longbase_input.onEndEdit.AddListener(r.setar_long_base);
        g.pos_antena_x_input.onEndEdit.AddListener(g.setar_pos_antena_x);
        g.pos_antena_z_input.onEndEdit.AddListener(g.setar_pos_antena_z);
        g.loa_input.onEndEdit.AddListener(g.set_ownship_loa);
        g.beam_input.onEndEdit.AddListener(g.set_ownship_beam);
        a.current_spd_input.onEndEdit.AddListener(a.set_current_spd);
        a.current_dir_input.onEndEdit.AddListener(a.set_current_dir);

        // Painéis, janelas e linhas que abrem só quando chamados
        foreach (GameObject o in new[] { lc.ebl1.gameObject, lc.ebl2.gameObject, lc.vrm1.gameObject, lc.vrm2.gameObject, r.tela_inicial_mac, r.canvas_simulacao, r.camera_carta, a.camera_carta, cartas, a.painel_npc, a.painel_rota, a.canvas_rota, a.finalizar_rota, a.interface_sim,
            m.GetComponent<Multiplayer_script>().msg_multiplayer, g.alarme_GNSS, g.but_alarm_ack, m.GetComponent<DisplayManager>().janela_screen })
            o.SetActive(false);
        raiz.gameObject.SetActive(true);
        return m;
    }

    static GameObject Novo(string nome, Transform pai, params Type[] tipos)
    {
        GameObject go = new GameObject(nome);
        go.transform.SetParent(pai ?? raiz, false);
        foreach (Type t in tipos) go.AddComponent(t);
        return go;
    }

    static GameObject Marcado(string tag, Transform pai, params Type[] tipos)
    {
        GameObject go = Novo(tag, pai, tipos);
        go.tag = tag;
        return go;
    }

    static LineRenderer Linha(string nome, Transform pai, int pontos, bool mundo = true)
    {
        LineRenderer l = Novo(nome, pai, typeof(LineRenderer)).GetComponent<LineRenderer>();
        l.positionCount = pontos;
        l.useWorldSpace = mundo;
        return l;
    }

    static GameObject Casco(GameObject navio, float largura, float comprimento)
    {
        BoxCollider b = navio.GetComponent<BoxCollider>();
        b.size = new Vector3(largura, 20, comprimento);
        b.center = new Vector3(0, 10, 0);
        return navio;
    }

    static GameObject Marcador(string nome)
    {
        GameObject p = Novo(nome, null, typeof(RectTransform), typeof(Image), typeof(Click_Alvo_Script));
        Click_Alvo_Script c = p.GetComponent<Click_Alvo_Script>();
        c.nome_txt = Novo("nome_txt", p.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        c.marca_ativo = Novo("marca_ativo", p.transform, typeof(RectTransform), typeof(Image));
        // O símbolo de cada estado e o botão que seleciona a marca (preenche a tabela)
        c.aquisicao = new Sprite { name = "aquisicao" };
        c.valido = new Sprite { name = "valido" };
        ((RectTransform)p.transform).sizeDelta = new Vector2(30, 30);
        p.AddComponent<Button>().onClick.AddListener(c.preencher_tabela);
        return Prefab(p);
    }

    static GameObject Prefab(GameObject go)
    {
        go.SetActive(false);
        HostLoop.MakePrefab(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Como o serializador da Unity: textos vazios e listas vazias; com objetos, cada campo de objeto ou
    /// widget ainda vazio ganha um novo, filho do dono (os textos marcados "Texto_Not" para o modo noturno).
    /// </summary>
    static void Preencher(MonoBehaviour c, bool objetos)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type t = f.FieldType;
            if (f.DeclaringType.Namespace != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
            if (t == typeof(string)) f.SetValue(c, "");
            else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
            else if (objetos && t == typeof(GameObject)) f.SetValue(c, Novo(f.Name, c.transform));
            else if (objetos && typeof(Component).IsAssignableFrom(t))
            {
                GameObject go = Novo(f.Name, c.transform, typeof(UIBehaviour).IsAssignableFrom(t) ? typeof(RectTransform) : typeof(Transform), t);
                if (typeof(TMP_Text).IsAssignableFrom(t)) go.tag = "Texto_Not";
                f.SetValue(c, go.GetComponent(t));
            }
        }
    }
}
