/*
 * Simulates a marine radar display. Each physics step sweeps the antenna bearing dir_atual,
 * spherecasts a fan of rays from the ship, and paints echoes, sea clutter and rain specks into the
 * Color32 buffer saida, which is cleared in ten-degree steps. A background thread (thread_img)
 * blends saida into a persistence buffer so echoes fade over the chosen trail time, and
 * FixedUpdate uploads that thread's output to the texture on the fundo renderer. Start reads
 * config.txt and version.txt, builds the buffers, starts the thread and then applies colour, trail
 * and range. The public methods are UI handlers that change range, trails, colours, orientation
 * and off-centring, and write settings back to those text files. When usarVarreduraV2 is set, the
 * sweep is handed to PolarRadarSweep, which writes into the same saida buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Threading;
using System;
using Biblioteca_VDE;
using System.Net;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Looks up TCP_Client, Server, Geolocalidade_Script, AIS_Script, Gerador_NMEA, Lines_Control,
/// Radar_Offcenter_Script and others on its own GameObject through GetComponent, so those
/// components are expected to sit alongside it.
/// </summary>
public class Raycast_Radar_Script : MonoBehaviour {
    [Header("Opções de Varredura")]
    public bool usarVarreduraV2 = false;
    private PolarRadarSweep polarSweep;

    public Int32 ganho_radar = 30;
    /// <summary>
    /// thread_img sizes all of its buffers at 720×540 whatever these fields hold, and update_img
    /// uploads the thread's array into a texture of img_x×img_y, so the two sizes have to match.
    /// </summary>
    public int img_x = 720;
    public int img_y = 540;
    public GameObject navio;

    /// <summary>
    /// With the default 120, the bearing advances 120 × deltaTime per FixedUpdate, so a full turn
    /// takes 3 seconds.
    /// </summary>
    public int graus_por_segundo = 120;
    float shift;
    public Camera main_camera;


    /// <summary>
    /// Current antenna bearing in degrees, kept in 0..360 by the wrap after each advance. The V2
    /// path sets it from the value ExecuteSweep returns.
    /// </summary>
    float dir_atual;
    /// <summary>
    /// Frame buffer written by the sweep. cores_atuais.init hands this same array to the worker
    /// thread, so the thread reads every pixel written here directly.
    /// </summary>
    Color32[] saida;
    /// <summary>
    /// Receives cores_atuais.saida each FixedUpdate, and update_img uploads it.
    /// </summary>
    Color32[] cores_novas;

    /// <summary>
    /// Reference size of canvas_1 in canvas units. Hit points are mapped from the range
    /// -resolucao/2..+resolucao/2 onto 0..img, so canvas x = 0 lands on pixel img_x/2.
    /// </summary>
    int resolucao_x = 1600;
    int resolucao_y = 1200;

    public Canvas canvas_1;
    Vector3 dir;
    public GameObject reference;
    public GameObject stand_by_txt;
    public MeshRenderer fundo;

    public float vel_offset = 0.1f;
    /// <summary>
    /// Colour painted for every echo. Start calls trocar_cor_radar once, so with cor_atual_radar
    /// starting at 0 the display opens in yellow.
    /// </summary>
    public Color32 cor_radar = new Color32(0, 190, 0, 255);
    /// <summary>
    /// Offset of the previous spherecast hit. A new hit within 3 units of it is counted as the same
    /// echo and is not drawn again.
    /// </summary>
    private Vector3 hit_anterior = new Vector3(0, 0, 0);
    private Color32 verde = new Color32(0, 255, 0, 255);
    private Color32 vermelho = new Color32(255, 0, 0, 255);
    private Color32 amarelo = new Color32(255, 255, 0, 255);
    private Color32 cor_fundo_azul = new Color32(16, 0, 102, 255);
    private Color32 cor_fundo_preto = new Color32(0, 0, 0, 255);
    private Color32 cor_fundo_verde = new Color32(0, 61, 28, 255);
    /// <summary>
    /// A/C Sea slider value, stored through alterar_erro. The V1 clutter divides it by
    /// acSeaSliderMax and the V2 path divides it by 10000; a higher value means less sea clutter in
    /// both.
    /// </summary>
    public int erro_prob = 5000;

    /// <summary>
    /// Slider A/C Sea do radar V1. Suporta até 10000.
    /// Valor default 10000 corresponde ao slider máximo.
    /// </summary>
    [Header("A/C Sea Response (V1)")]
    [Tooltip("Valor máximo do slider A/C Sea (erro_prob). Default 10000.")]
    public float acSeaSliderMax = 10000f;

    /// <summary>
    /// Expoente da curva de resposta do A/C Sea.
    /// - 1 = linear (slider 2500 = 50% do máximo)
    /// - 4 = curva recomendada (slider 2500 ≈ 32%)
    /// - 6+ = curva muito agressiva
    /// Range razoável: 2 a 6.
    /// </summary>
    [Tooltip("Expoente da curva A/C Sea (V1). 1 = linear (comportamento antigo), 4 = padrão recomendado, 6+ = muito agressivo. Em 25% do slider com expoente 4 o clutter cai para ~32% do máximo.")]
    [Range(1f, 8f)]
    public float acSeaResponseExponent = 4f;

    /// <summary>
    /// Threshold base do sea clutter.
    /// threshold = base * ganho_fator * f_AcSea * f_close
    /// Aumentar valor → mais clutter; diminuir → menos clutter.
    /// </summary>
    [Tooltip("Threshold base do sea clutter (V1). Maior = mais clutter denso quando A/C Sea = 0. Default 6000 (mantém intensidade do código original).")]
    public float seaClutterBaseThreshold = 6000f;

    /// <summary>
    /// Raio (em metros) dentro do qual o efeito adensador do ganho (f_close) é forte.
    /// Além desse raio, ganho continua atuando só de forma linear.
    /// </summary>
    [Tooltip("Raio (em metros) onde o ganho gera bônus de densidade extra de clutter. Além desse raio, ganho atua só de forma linear. Default: 1500.")]
    public float acSeaCloseRadius = 1500f;

    /// <summary>
    /// Quanto o ganho alto adensa o clutter perto do centro (f_close).
    /// Modelo: f_close = 1 + max(0, ganho_fator/8 - 1) * (1 - distance/closeRadius)² * closeGanhoFactor
    /// 0 = só linear; 2 = bonus moderado; 4 = bonus forte.
    /// </summary>
    [Tooltip("Quanto o ganho alto adensa o clutter perto do centro. 0 = só efeito linear (sem bônus de proximidade), 2 = bônus moderado, 4 = bônus forte. Modulado por (ganho_fator/8 - 1), só atua acima do ganho nominal.")]
    [Range(0f, 4f)]
    public float acSeaGanhoCloseFactor = 2f;

    /// <summary>
    /// Each entry equals the range_atual_txt label set in alterar_range times 926; for example,
    /// label "1" gives 926. The entry is used as the camera's orthographicSize, as the cursor
    /// circle radius and as the true-motion limit.
    /// </summary>
    public float[] range_list = {115f, //115m
                           231f, //231m
                           463f, //463m
                           694f, //694m
                           926f, //926m
                           1389f, //1389m
                           2778f, //2778m
                           5556f,//5556m
                            11112f, //11112m
                            22224f}; // 22224m
    /// <summary>
    /// Trail times in seconds, indexed by trail_indice. The persistence thread dims pixels one step
    /// every trail_time/255 seconds; with 60 that is about every 0.235 s, so a full-intensity pixel
    /// fades out in about a minute.
    /// </summary>
    float[] trail_list = { 15, 30, 60, 120, 240, 600, 1200, 1800 };
    int trail_indice = 1;
    /// <summary>
    /// Index into range_list, clamped to 0..9 by alterar_range. It also shrinks echoes at long
    /// ranges through the divisor range_atual/2+1.
    /// </summary>
    public int range_atual = 3;
    /// <summary>
    /// While true, FixedUpdate shows the stand-by text and returns early. Nothing is swept or
    /// uploaded, so the picture stays frozen.
    /// </summary>
    public bool stand_by = true;
    /// <summary>
    /// Half-width in pixels of the box painted around each echo, and a multiplier of the
    /// sea-clutter threshold. It is also the divisor in 255 / ganho_fator, so a value of 0 throws
    /// when an echo is drawn.
    /// </summary>
    public int ganho_fator = 8;
    float fator_escala = 1;
    string ip_radar = "";
    /// <summary>
    /// Persistence worker. Its alterar_cores loop runs on atualizar_cor from Start until OnDestroy
    /// clears its rodando flag.
    /// </summary>
    thread_img cores_atuais;
    Thread atualizar_cor;
    int ultima_conta;
    /// <summary>
    /// Display orientation: 0 N-UP, 1 H-UP, 2 H-ST, 3 C-UP. set_headup cycles through these values
    /// and ligar_true_motion forces 0.
    /// </summary>
    public int headUp;
    /// <summary>
    /// Current off-centre shift of the display centre in world units, rotated by the camera yaw
    /// wherever it is applied.
    /// </summary>
    public float offset_img_x;
    public float offset_img_y;
    /// <summary>
    /// Off-centre shift as recorded by novo_centro at range index offcenter_inicial. alterar_range
    /// and true motion rescale it by the ratio of the current range to that range.
    /// </summary>
    public float offset_img_x_base;
    public float offset_img_y_base;
    public GameObject carta_nautica;
    public GameObject camera_carta;
    public GameObject canvas_inicial;
    public int cor_atual_radar;
    public int cor_atual_fundo;
    public float ajuste_carta_x;
    public float ajuste_carta_y;
    float passo = 0.3f;
    public TextMeshProUGUI range_atual_txt;
    public TextMeshProUGUI trail_atual_txt;
    public TextMeshProUGUI head_up_txt;
    public TextMeshProUGUI mouse_brg_txt;
    public TextMeshProUGUI mouse_dist_txt;
    public TextMeshProUGUI mouse_lat;
    public TextMeshProUGUI mouse_long;
    public TextMeshProUGUI mouse_relative_txt;
    public TextMeshProUGUI hdg_txt;
    public TextMeshProUGUI spd_txt;
    public TextMeshProUGUI cog_txt;
    public TextMeshProUGUI sog_txt;
    public TextMeshProUGUI lat_txt;
    public TextMeshProUGUI long_txt;
    public TextMeshProUGUI texto_vteste;
    public TextMeshProUGUI true_motion_txt;
    public TextMeshProUGUI mac_atual;
    int altura_radar = 10;

    bool mouse_relative;
    public bool offcenter_on;
    public TMP_InputField ip_input;
    public TMP_InputField porta_input;

    public TMP_InputField ganho_input;
    public TMP_InputField passo_input;
    public TMP_InputField altura_input;
    public TMP_InputField ip_wave_input;
    public TMP_InputField port_wave_input;

    DateTime start_time;
    public bool true_motion;
    public bool true_anterior;
    public bool clicou_offcenter;
    public bool offcenter_stern;
    /// <summary>
    /// Camera position captured when true motion or off-centring is set. True motion measures the
    /// ship's drift from this point.
    /// </summary>
    Vector3 true_reference;
    public bool versao_validada;
    public GameObject fundo_fator_escala;
    public GameObject racon_visual;
    public GameObject tela_inicial_mac;
    float lat_graus_atual;
    float long_graus_atual;
    public float lat_base;
    public float long_base;
    public Texture2D cursor_tex;
    /// <summary>
    /// Range index at which the base offsets were recorded, used as the denominator when rescaling
    /// them.
    /// </summary>
    int offcenter_inicial;
    public TextMeshProUGUI tcperror_txt;
    /// <summary>
    /// Set when the connection-error screen is reopened, so iniciar reconnects both sockets instead
    /// of only enabling the client.
    /// </summary>
    bool reconexao;
    int verificador;
    int headup_anterior;
    /// <summary>
    /// Time of the last racon hit or of the last fade step applied to the racon lines.
    /// </summary>
    DateTime tempo_racon_hit;
    Vector3 racon_base;
    LineRenderer[] racon_linhas;
    public Toggle modo_simulacao;
    bool ip_anterior;
    public GameObject canvas_simulacao;
    public int pingos_max = 200;
    float offset_dist_radar;
    /// <summary>
    /// Objects tagged Ship_Echo. Start disables their grandparent, and gerar_ship_echo paints them
    /// only while ship_echo[0]'s parent is active.
    /// </summary>
    GameObject[] ship_echo;
    public float waves = 1;
    public Image brilho_img;
    public TMP_Dropdown versao;
    public Slider ganho_slider;
    string[] version;
    bool alterou_cor;
    int contador_alterar_cor;
    /// <summary>
    /// Rain level set by selecionar_chuva. At 0 it makes pingos_max 0, so no rain specks are drawn.
    /// </summary>
    public float chuva_selecionada;
    public float cluter_rain_float;
    /// <summary>
    /// Rain specks drawn in the current vertical pass. It is reset to 0 after each pass, which caps
    /// the specks per pass.
    /// </summary>
    int pingos;
    Geolocalidade_Script gps_scripts;

    void Start() {
        // Forces a 1200×900 fullscreen window before anything else is set up.
        Screen.SetResolution(1200, 900, true);
        gps_scripts = GetComponent<Geolocalidade_Script>();
        ship_echo = GameObject.FindGameObjectsWithTag("Ship_Echo");
        // An empty tag search makes this index throw, so at least one Ship_Echo object must exist
        // in the scene.
        ship_echo[0].transform.parent.transform.parent.gameObject.SetActive(false);

        fundo_fator_escala.SetActive(false);
        string[] texto_readed = Biblioteca_Utilidades.abrir_txt("config.txt");
        if (!(texto_readed[0].Contains("IP"))) {
            GetComponent<TCP_Client>().config_ip(texto_readed[0].Split(';')[0]);
            GetComponent<TCP_Client>().config_port(texto_readed[1].Split(';')[0]);
            // The wave host and port are optional second fields. Any parse error is swallowed,
            // leaving the wave client's own values untouched.
            if (texto_readed[0].Split(';').Length > 1) {
                try {
                    GetComponent<Geolocalidade_Script>().chuva_wave.Host = texto_readed[0].Split(';')[1];
                    GetComponent<Geolocalidade_Script>().chuva_wave.Port = int.Parse(texto_readed[1].Split(';')[1]);
                    ip_wave_input.text = texto_readed[0].Split(';')[1];
                    port_wave_input.text = texto_readed[1].Split(';')[1];
                }
                catch { }
            }
          
            GetComponent<Geolocalidade_Script>().seletor_localidade.value = int.Parse(texto_readed[2]);
            GetComponent<Geolocalidade_Script>().alterar_localidade(int.Parse(texto_readed[2]));
            // float.Parse follows the current culture. Both branches rewrite the decimal mark to
            // the one verificar_separador selects, a comma when it returns true and a point
            // otherwise, so "1.5" and "1,5" both read as 1.5.
            if (Biblioteca_Utilidades.verificar_separador()) {
                fator_escala = float.Parse(texto_readed[3].Replace(".", ","));
            }
            else {
                fator_escala = float.Parse(texto_readed[3].Replace(",", "."));
            }

            ip_input.text = texto_readed[0].Split(';')[0];
            porta_input.text = texto_readed[1].Split(';')[0];
        }
        else {
            GetComponent<TCP_Client>().config_ip(texto_readed[0]);
            GetComponent<TCP_Client>().config_port("5555");

            GetComponent<Geolocalidade_Script>().seletor_localidade.value = 0;
            GetComponent<Geolocalidade_Script>().alterar_localidade(0);
            if (Biblioteca_Utilidades.verificar_separador()) {
                fator_escala = float.Parse(texto_readed[3].Replace(".", ","));
            }
            else {
                fator_escala = float.Parse(texto_readed[3].Replace(",", "."));
            }
        }



        version = Biblioteca_Utilidades.abrir_txt("version.txt");
        if (Biblioteca_Utilidades.verificar_separador()) {
            ganho_radar = int.Parse(version[0].Replace(".", ","));
            passo = float.Parse(version[1].Replace(".", ","));
            versao.value = int.Parse(version[2].Replace(".", ","));
            altura_radar = int.Parse(version[3].Replace(".", ","));
            ganho_input.text = ganho_radar.ToString();
            passo_input.text = passo.ToString();
            altura_input.text = altura_radar.ToString();
        }
        else {
            ganho_radar = int.Parse(version[0].Replace(",", "."));
            passo = float.Parse(version[1].Replace(",", "."));
            versao.value = int.Parse(version[2].Replace(",", "."));
            altura_radar = int.Parse(version[3].Replace(",", "."));
            ganho_input.text = ganho_radar.ToString();
            passo_input.text = passo.ToString();
            altura_input.text = altura_radar.ToString();
        }
        // Version 0 uses a gain slider of 0..16 starting at 8, and version 1 uses 0..8 starting at
        // 2. alterar_versao repeats this when the dropdown changes.
        if (versao.value == 0) {
            ganho_slider.maxValue = 16;
            ganho_slider.value = 8;
        }
        else {
            ganho_slider.maxValue = 8;
            ganho_slider.value = 2;
        }
        if (version.Length>6) {
            if (version[6].Contains("COM")) {
                GetComponent<Serial_Thread>().porta = version[6];
                GetComponent<Serial_Thread>().enabled = true;
                GetComponent<Teclado_Furuno>().enabled = true;
            } 
        }


        // saida must exist before resetar_matriz clears it and before init hands it to the thread.
        // The thread starts only after init, so its first pass already reads the live buffer.
        saida = new Color32[img_x * img_y];
        resetar_matriz();
        resolucao_x = 1600;
        resolucao_y = 1200;
        tex = new Texture2D(img_x, img_y);
        fundo.material.mainTexture = tex;
        cores_atuais = new thread_img();
        cores_atuais.resertar();
        racon_visual.SetActive(false);
        racon_base = racon_visual.transform.position;
        racon_linhas = racon_visual.GetComponentsInChildren<LineRenderer>();
        cores_atuais.init(saida);
        // The thread is started once here. OnDestroy stops it, including when reset_radar reloads
        // the scene.
        atualizar_cor = new Thread(cores_atuais.alterar_cores);
        atualizar_cor.Start();
        // The inspector offsets become the base values that later range changes rescale.
        offset_img_x_base = offset_img_x;
        offset_img_y_base = offset_img_y;
        // Start of the 600-second trial countdown and of the 5-second grace period before the
        // connection-error screen.
        start_time = DateTime.Now;

        // Without a validated MAC, the MAC screen shows this machine's address and iniciar is not
        // called here.
        versao_validada = GetComponent<MACValidator>().ValidarMAC();
        if (versao_validada) {
            iniciar();
        }
        else {
            tela_inicial_mac.SetActive(true);
            mac_atual.text = GetComponent<MACValidator>().ObterMACAddress();
        }

        // These run in order. trocar_cor_radar advances one colour step, setar_trail(-1) moves
        // index 1 to 0 (shown as OFF, though trail_time becomes trail_list[0] = 15), and
        // alterar_range(0) applies the label and camera size of the current range.
        trocar_cor_radar();
        trocar_cor_background();
        setar_trail(-1);
        navio.GetComponent<Ship_Script>().anterar_tempo_vel(5);
        alterar_range(0);

        // Inicializa o sistema de varredura polar
        polarSweep = GetComponent<PolarRadarSweep>();
        // polarSweep is still null when alterar_range(0) runs above, so that first call skips the
        // pattern rebuild.
        if (polarSweep == null) {
            polarSweep = gameObject.AddComponent<PolarRadarSweep>();
        }
    }

    private void Update() {
        // Shift+A shows or hides the scale-factor panel.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.A)) {
            fundo_fator_escala.SetActive(!fundo_fator_escala.activeSelf);
        }
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.P)) {
            usarVarreduraV2 = !usarVarreduraV2;
        }
        // While off-centre mode is on, novo_centro runs every frame so the centre follows the
        // mouse. A click, or clicou_offcenter set elsewhere, sets it one last time and leaves the
        // mode.
        if (offcenter_on) {
            novo_centro();
            if (Input.GetMouseButtonDown(0) || clicou_offcenter) {
                novo_centro();
                clicou_offcenter = false;
                offcenter_on = false;
            }
        }
    }

    void FixedUpdate() {
        List<GameObject> alvo_list = GetComponent<AIS_Script>().alvo_list;
        List<GameObject> navios_npc = GetComponent<Geolocalidade_Script>().navios_npc;
        // Cosine and sine of the camera yaw rotate the screen-space offsets into world x/z. With
        // yaw 0, offset_img_x adds to x and offset_img_y adds to z.
        float cos_graus = Mathf.Cos(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);
        float sin_graus = Mathf.Sin(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);

        Vector3 mouse_world_pos;

        if (racon_visual.activeSelf) {
           
            // Keeps the racon graphic on the display centre, using the same rotated offset as the
            // reference placement further down.
            racon_visual.transform.position = new Vector3(racon_base.x + offset_img_x * cos_graus + offset_img_y * sin_graus, 10f, racon_base.z + offset_img_y * cos_graus + offset_img_x * -sin_graus);
         
            // Intensity is the larger of the red and green channels of the first line's end
            // colour.
            float led_intensidade = racon_linhas[0].endColor.r;

            if (racon_linhas[0].endColor.g > led_intensidade) {
                led_intensidade = racon_linhas[0].endColor.g;
            }
            // Each time trail_time/255 seconds pass, red, green and alpha drop by 1/255; with the
            // 30-second trail this is about every 0.118 s. Blue is left unchanged.
            if (DateTime.Now.Subtract(tempo_racon_hit).TotalSeconds > trail_list[trail_indice] / 255) {
                Color led_color = racon_linhas[0].endColor;
                led_color = new Color(led_color.r - 1 / 255f, led_color.g - 1 / 255f, led_color.b, led_color.a - 1 / 255f);
                for (int i = 0; i < racon_linhas.Length; i++) {
                    racon_linhas[i].SetColors(led_color, led_color);
                }
                tempo_racon_hit = DateTime.Now;
            }
            // These bounds are 186/255 and 180/255, the same band the persistence thread checks.
            // The colour set here equals the thread's (93,127,182) divided by 255, so the racon
            // fades like the pixel trails do.
            if (led_intensidade < 0.7294118f && led_intensidade > 0.7058824f && racon_linhas[0].endColor.b==0) {
                for (int i = 0; i < racon_linhas.Length; i++) {
                    racon_linhas[i].SetColors(new Color(0.3647059f, 0.49803922f, 0.7137255f), new Color(0.3647059f, 0.49803922f, 0.7137255f));
                }
            }

        }

		// The trial allows 600 seconds. The label shows the minutes left, and the application
		// quits once the remainder turns negative.
		if (!versao_validada) {
			texto_vteste.text = "Versão de Teste - Tempo Restante: " + ((600.0f - DateTime.Now.Subtract(start_time).TotalSeconds) / 60).ToString("#0") + " Min...";
			if ((600.0f - DateTime.Now.Subtract(start_time).TotalSeconds) / 60 < 0) {
				Application.Quit();
			}
		}
		else {
			texto_vteste.gameObject.SetActive(false);

		}
		// With no client connection, no simulation and the start screen hidden, the start screen
		// and the TCP error reopen after 5 seconds, and reconexao is set for iniciar.
		if (!GetComponent<TCP_Client>().usando_cliente && !modo_simulacao.isOn && !canvas_inicial.activeSelf) {
            if (DateTime.Now.Subtract(start_time).TotalSeconds > 5) {

               
                canvas_inicial.SetActive(true);
                tcperror_txt.gameObject.SetActive(true);
                reconexao = true;
            }
        }

        // Once the client connects, a local server is started on port 54341 together with the NMEA
        // generator. The address kept is the last one whose text has none of the letters a–f; a
        // dotted IPv4 address never has them. Index 0 is used when none qualifies.
        if (GetComponent<TCP_Client>().usando_cliente && !GetComponent<Server>().enabled) {
            IPAddress[] ipv4Addresses = Dns.GetHostAddresses(Dns.GetHostName());
            int indice_ip = 0;
            for (int i = 0; i < ipv4Addresses.Length; i++) {
                if (!(ipv4Addresses[i].ToString().ToLower().Contains("a") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("b") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("c") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("d") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("e") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("f"))) {
                    indice_ip = i;
                }
            }
            GetComponent<Server>().ipAdress = (ipv4Addresses[indice_ip]).ToString();
            GetComponent<Server>().port = 54341;
            GetComponent<Server>().enabled = true;
            GetComponent<Server>().start_server();
            GetComponent<Gerador_NMEA>().enabled = true;
            
        }


        // Losing the client outside simulation shuts the server and the NMEA generator down again.
        if (!GetComponent<TCP_Client>().usando_cliente && GetComponent<Server>().enabled && !modo_simulacao.isOn) {
            GetComponent<Server>().fechar_servidor();
            GetComponent<Server>().enabled = false;
            GetComponent<Gerador_NMEA>().enabled = false;
        }
        //modo simulacao
        if (modo_simulacao.isOn && canvas_inicial.activeSelf) {
            if (porta_input.text == "" && ip_input.text == "") {
                porta_input.text = "5555";

            }
            ip_anterior = true;
            IPAddress[] ipv4Addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (ip_radar == "") {
                ip_radar = ip_input.text;
            }
            int indice_ip = 0;
            for (int i = 0; i < ipv4Addresses.Length; i++) {
                if (!(ipv4Addresses[i].ToString().ToLower().Contains("a") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("b") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("c") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("d") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("e") ||
                    ipv4Addresses[i].ToString().ToLower().Contains("f"))) {
                    indice_ip = i;
                }
            }
            ip_input.text = ipv4Addresses[indice_ip].ToString();
        } else if (canvas_inicial.activeSelf && ip_anterior) {
            ip_input.text = ip_radar;
            ip_anterior = false;
        }

        // Everything below this point, including the sweep and the texture upload, runs only when
        // the radar is out of stand-by.
        if (stand_by) {
            stand_by_txt.SetActive(true);
            return;
        } else {
            stand_by_txt.SetActive(false);
        }
		mouse_world_pos = main_camera.ScreenToWorldPoint(Input.mousePosition);
        mouse_world_pos = new Vector3(mouse_world_pos.x, 0, mouse_world_pos.z);
		// Places the reference at the display centre (ship position plus rotated offset) and aims
		// it at the mouse, so its yaw is the true bearing of the cursor.
		reference.transform.position = new Vector3(navio.transform.position.x + offset_img_x * cos_graus + offset_img_y * sin_graus, 0, navio.transform.position.z + offset_img_y * cos_graus + offset_img_x * -sin_graus);
        reference.transform.LookAt(mouse_world_pos);

		// Relative bearing subtracts the heading and adds 360 when the difference is not positive.
		// For example, a bearing of 10 with heading 350 gives -340, shown as 020.0.
		if (!mouse_relative) {
            mouse_brg_txt.text = reference.transform.eulerAngles.y.ToString("#0.0").Replace(",", ".") + "º";
        }
        else {
            if (reference.transform.eulerAngles.y - navio.GetComponent<Ship_Script>().hdg > 0) {
                mouse_brg_txt.text = (reference.transform.eulerAngles.y - navio.GetComponent<Ship_Script>().hdg).ToString("#000.0").Replace(",", ".") + "º";
            } else {
                mouse_brg_txt.text = (360 + reference.transform.eulerAngles.y - navio.GetComponent<Ship_Script>().hdg).ToString("#000.0").Replace(",", ".") + "º";
            }
        }
        // World distance divided by 1852 gives the label. Below 1 it shows three decimals,
        // otherwise two.
        float dist_mouse = Vector3.Distance(reference.transform.position, mouse_world_pos);
        if (dist_mouse / 1852f < 1) {
            mouse_dist_txt.text = ((dist_mouse / 1852f)).ToString("#0.000").Replace(",", ".");
        }
        else {
            mouse_dist_txt.text = ((dist_mouse / 1852f)).ToString("#0.00").Replace(",", ".");
        }
        // The custom cursor appears only inside the current range circle. With an offset, the
        // distance is measured after the same rotated offset is added to the mouse point.
        if (offset_img_x == 0 && offset_img_y == 0) {
			if (dist_mouse < range_list[range_atual] && !GetComponent<Ajuste_Simulacao>().canvas_editando.activeSelf) {
                Cursor.SetCursor(cursor_tex, new Vector2(7, 7), CursorMode.Auto);
            } else {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }
        else {
            dist_mouse = Vector3.Distance(reference.transform.position, new Vector3(mouse_world_pos.x + offset_img_x * cos_graus + offset_img_y * sin_graus, 0, mouse_world_pos.z + offset_img_y * cos_graus + offset_img_x * -sin_graus));
            if (dist_mouse < range_list[range_atual]) {
                Cursor.SetCursor(cursor_tex, new Vector2(6.5f, 6.5f), CursorMode.Auto);
            }
            else {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }


        // Until a fix sets pos_gps it keeps its (-1,-1,-1) default: the ship then has no offset from it.
        bool sem_gps = gps_scripts.pos_gps == new Vector3(-1, -1, -1);
        // Ship displacement from the GPS position, taken away from the mouse point so the
        // converted latitude and longitude are measured from the GPS position.
        float navio_x = sem_gps ? 0 : navio.transform.position.x - gps_scripts.pos_gps.x;
        float navio_z = sem_gps ? 0 : navio.transform.position.z - gps_scripts.pos_gps.z;
        // Removes the off-centre offset and that displacement before converting. Element 1 of the
        // result holds "lat,long", and the minus signs are stripped for display.
        string[] lat_long_mouse = Biblioteca_Utilidades.converter_xz_Lat_Long(new Vector3(mouse_world_pos.x - offset_img_x * cos_graus - offset_img_y * sin_graus-navio_x, 0, mouse_world_pos.z - offset_img_y * cos_graus - offset_img_x * -sin_graus-navio_z), GetComponent<Geolocalidade_Script>().x_origem, GetComponent<Geolocalidade_Script>().z_origem, lat_base, long_base, GetComponent<Geolocalidade_Script>().seletor_localidade.value);
        mouse_lat.text = lat_long_mouse[1].Split(',')[0].Replace("-", "");
        mouse_long.text = lat_long_mouse[1].Split(',')[1].Replace("-", "");

        hdg_txt.text = (navio.GetComponent<Ship_Script>().hdg).ToString("#000.0").Replace(",", ".");

        cog_txt.text = (navio.GetComponent<Ship_Script>().cog).ToString("#000.0").Replace(",", ".");
        sog_txt.text = (navio.GetComponent<Ship_Script>().sog).ToString("#0.00").Replace(",", ".");
		// Speed through the water is taken as sog × cos(|hdg − cog|). For example, heading 10,
		// course 40 and 10 knots give about 8.66.
		spd_txt.text = (Mathf.Cos(Mathf.Abs(navio.GetComponent<Ship_Script>().hdg - navio.GetComponent<Ship_Script>().cog) * Mathf.PI / 180) * navio.GetComponent<Ship_Script>().sog).ToString("#0.00").Replace(",", ".");


        string[] lat_long_navio = { "", "" };
        // The GPS position is used once a fix has set it; before that, the ship's scene position.
        if (!sem_gps) {
            lat_long_navio = Biblioteca_Utilidades.converter_xz_Lat_Long(gps_scripts.pos_gps, GetComponent<Geolocalidade_Script>().x_origem, GetComponent<Geolocalidade_Script>().z_origem, lat_base, long_base, GetComponent<Geolocalidade_Script>().seletor_localidade.value);
        } else {
            lat_long_navio = Biblioteca_Utilidades.converter_xz_Lat_Long(navio.transform.position, GetComponent<Geolocalidade_Script>().x_origem, GetComponent<Geolocalidade_Script>().z_origem, lat_base, long_base, GetComponent<Geolocalidade_Script>().seletor_localidade.value);
        }
		
        lat_txt.text = lat_long_navio[1].Split(',')[0].Replace("-", "");
        long_txt.text = lat_long_navio[1].Split(',')[1].Replace("-", "");



        if (headUp == 1) {
            head_up_txt.text = "H-UP";
        }
        else if (headUp == 0) {
            head_up_txt.text = "N-UP";
        }
        else if (headUp == 3) {
            head_up_txt.text = "C-UP";
        }
        else if (headUp == 2) {
            head_up_txt.text = "H-ST";
        }


        // In true motion, the offset follows the ship's drift from true_reference plus the
        // rescaled base offset, but only while the ship stays within 70% of the range; at range
        // 926 that is 648.2. Beyond that, the offset stops updating.
        if (true_motion) {
            true_motion_txt.text = "TM (R)";
            float distance_original = Vector3.Distance(new Vector3(navio.transform.position.x + (int)(offset_img_x_base * range_list[range_atual] / range_list[offcenter_inicial]), 0,
                    navio.transform.position.z + (int)(offset_img_y_base * range_list[range_atual] / range_list[offcenter_inicial])), true_reference);
            if (distance_original <= range_list[range_atual] * 0.7f) {
                offset_img_x = navio.transform.position.x - true_reference.x + (int)(offset_img_x_base * range_list[range_atual] / range_list[offcenter_inicial]);
                offset_img_y = navio.transform.position.z - true_reference.z + (int)(offset_img_y_base * range_list[range_atual] / range_list[offcenter_inicial]);
                // In H-UP and C-UP, the drift length is split between x and y by sin² and cos² of
                // the camera yaw minus the heading.
                if (headUp != 2 && headUp != 0) {

                    offset_img_y = Mathf.Sqrt(offset_img_y * offset_img_y + offset_img_x * offset_img_x);
                    offset_img_x = 0;
                    float sen_proa = Mathf.Sin((main_camera.transform.eulerAngles.y - navio.GetComponent<Ship_Script>().hdg) * Mathf.PI / 180);
                    float cos_proa = Mathf.Cos((main_camera.transform.eulerAngles.y - navio.GetComponent<Ship_Script>().hdg) * Mathf.PI / 180);
					offset_img_x = offset_img_y * sen_proa * sen_proa;
					offset_img_y = offset_img_y * cos_proa * cos_proa;
				}
			}
        }
        else {
            true_motion_txt.text = "RM (T)";
            // Leaving true motion zeroes the offsets once, on the frame where true_anterior still
            // holds the old value.
            if (true_anterior != true_motion) {
                offset_img_x = 0;
				offset_img_y = 0;
			}
        }
        true_anterior = true_motion;
 

        cores_atuais.init(saida);
        // A change of fundo's scale means existing pixels no longer match world positions, so both
        // buffers and the racon are cleared. The comparison runs before the new scale is set
        // below, so the clear happens on the frame after the zoom.
        if (fundo.transform.localScale != escala_anterior) {
            resetar_matriz();
            cores_atuais.resertar();
            racon_visual.SetActive(false);
            escala_anterior = fundo.transform.localScale;
        }

        // Scale follows the zoom: height is orthographicSize/5 and width is 4/3 of that times
        // fator_escala. At range 926 that gives 185.2 high and 246.9 × fator_escala wide.
        fundo.transform.localScale = new Vector3(main_camera.orthographicSize / 5 * 4/3 * fator_escala, main_camera.orthographicSize / 5, main_camera.orthographicSize / 5 * fator_escala);

        // Keeps the chart camera at the same zoom as the radar camera.
        camera_carta.GetComponent<Camera>().orthographicSize = main_camera.orthographicSize;

        // Usa o método espelhado da V2 quando habilitado (utiliza polarSweep para gerar varredura)
        if (usarVarreduraV2) {
            // Atualiza parâmetros do polarSweep conforme sliders
            polarSweep.SetGain(ganho_fator / 64f);
            // A/C Sea (V1) segue a mesma semântica da V2: (1 - erro_prob / 10000). Slider realmente cobre 0..10000.
            polarSweep.SetSeaClutter(1f - erro_prob / 10000f);
            // The rain level is passed to V2 only when the serial keyboard panel is enabled, as a
            // fraction of its slider maximum.
            Teclado_Furuno tecladoV2 = GetComponent<Teclado_Furuno>();
            if (tecladoV2 != null && tecladoV2.enabled && tecladoV2.rain != null) {
                polarSweep.SetRainAntiClutter(tecladoV2.rain.value / tecladoV2.rain.maxValue);
            }

            // Executa a varredura (V2) usando a mesma saida e parâmetros de tamanho
            dir_atual = polarSweep.ExecuteSweep(saida, img_x, img_y, cor_radar);

            gerar_ship_echo();

            // Clears saida whenever the bearing lands in the first degree of a ten-degree sector.
            // With a step of a few degrees per frame, only some sectors trigger it. The
            // persistence thread keeps the faded trails.
            if (dir_atual % 10 < (1)) {
                resetar_matriz();
            }
        }
        else {
        // V1 path. The pitch, dir.x, starts at -ganho_radar/2; dir.y carries the bearing.
        dir = new Vector3(-ganho_radar / (2), dir_atual, 0);

        reference.transform.position = new Vector3(navio.transform.position.x, altura_radar, navio.transform.position.z);

        // Pixel indices painted for the last echo. A new hit on any of them or their four
        // neighbours is skipped, and the list is cleared when a hit lands elsewhere.
        List<int> pos_ja_mapeadas = new List<int>();
        float dist_clutter;
        float hit_prob;
        int variacoes = 0;
        RaycastHit hit;
        Vector3 hitpos;

        // The cast mask excludes layer 8, so the rays never stop on objects in that layer.
        int ship_layer = 1 << 8;
		Vector3 angulo = main_camera.transform.eulerAngles;
		gerar_ship_echo();
		// Despite its name, vertical_var is added to the yaw. The values 0, 0.39, … 1.95 give six
		// bearings across about 2°, each swept by a full pitch fan.
		for (float vertical_var = 0; vertical_var<=2; vertical_var+=0.39f) {
			variacoes = 0;
			dir = new Vector3(-ganho_radar / (2), dir_atual + vertical_var, 0);

			// Beam bearing relative to the camera. The test y·cos_1 ≥ −x·sin_1 − 1 keeps only
			// pixels on the beam's far side of the hit, with one pixel of slack, so echo blobs
			// grow away from the ship.
			float cos_1 = Mathf.Cos((dir_atual + vertical_var - main_camera.transform.eulerAngles.y) * 0.0174533f);
			float sin_1 = Mathf.Sin((dir_atual + vertical_var - main_camera.transform.eulerAngles.y) * 0.0174533f);
			while (dir.x < (ganho_radar / 2)) {
				bool ja_mapeado = false;
				// After more than ten repeated hits, the pitch also jumps by ganho_radar/10
				// (integer division; 30 gives 3) to move past the repeating echo.
				if (variacoes > 10) {
					dir.x += (ganho_radar / 10);
				}

				reference.transform.eulerAngles = dir;
				// Sphere of radius 0.5 cast from antenna height along the current pitch and yaw,
				// out to 50000 units.
				if (Physics.SphereCast(new Vector3(navio.transform.position.x, altura_radar, navio.transform.position.z), 0.5f, reference.transform.forward, out hit, 50000, ~ship_layer)) {
					// A hit whose offset lies within 3 units of the previous one counts as the
					// same echo.
					if (Vector3.Distance(transform.TransformDirection(reference.transform.forward) * (hit.distance + offset_dist_radar), hit_anterior) < 3) {
						ja_mapeado = true;
						variacoes += 1;
					}
					hit_anterior = transform.TransformDirection(reference.transform.forward) * (hit.distance + offset_dist_radar);
					// Hits on layer 15 are never drawn, although they still update hit_anterior.
					if (!ja_mapeado && hit.transform.gameObject.layer != 15) {
                        hitpos = transform.TransformDirection(reference.transform.forward) * (hit.distance + offset_dist_radar);
                        
						// Any NPC ship within 300 units of the hit refreshes the last-hit time of
						// its AIS target.
						if (navios_npc.Count > 0) {
							for (int j = 0; j < navios_npc.Count; j++) {
								if (Vector3.Distance(new Vector3(hitpos.x + this.main_camera.transform.position.x, 0, hitpos.z + this.main_camera.transform.position.z), navios_npc[j].transform.position) < 300) {
									for (int i = 0; i < alvo_list.Count; i++) {
										if (alvo_list[i].GetComponent<Click_Alvo_Script>().navio_relacionado == navios_npc[j]) {
											alvo_list[i].GetComponent<Click_Alvo_Script>().tempo_ultimo_hit = DateTime.Now;
										}
									}
								}
							}
						}

						reference.transform.position = new Vector3(hitpos.x + this.main_camera.transform.position.x, 0, hitpos.z + this.main_camera.transform.position.z);
						// The off-centre offset, rotated by the camera yaw, moves the hit to where
						// the shifted display shows it.
						hitpos = new Vector3(hitpos.x + this.main_camera.transform.position.x + offset_img_x * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_y * Mathf.Sin(angulo.y * Mathf.Deg2Rad), 0, hitpos.z + this.main_camera.transform.position.z + offset_img_y * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_x * -Mathf.Sin(angulo.y * Mathf.Deg2Rad));
						// Turns the racon graphic to point away from the ship (yaw + 180 after
						// looking at it), tints it in the current radar colour and restarts its
						// fade timer.
						if (hit.collider.tag == "Racon") {
							reference.transform.LookAt(navio.transform.position);
                            racon_visual.SetActive(true);
							racon_visual.transform.eulerAngles = new Vector3(0, reference.transform.eulerAngles.y + 180, 0);
							tempo_racon_hit = DateTime.Now;
							for (int k = 0; k < racon_linhas.Length; k++) {
                                if (cor_atual_radar == 0) {
                                    racon_linhas[k].SetColors(new Color(0, 1, 0), new Color(0, 1, 0));
                                }
                                else if (cor_atual_radar == 1) {
                                    racon_linhas[k].SetColors(new Color(1, 1, 0), new Color(1, 1, 0));
                                }
                                else if (cor_atual_radar == 2) {
                                    racon_linhas[k].SetColors(new Color(1, 0, 0), new Color(1, 0, 0));
                                }
                            }
							
						}
						// A SART gets the same outward rotation applied to its parent, and all of
						// its lines are tinted and switched on.
						if (hit.collider.tag == "SART") {
							SART_Script sart_script = hit.collider.GetComponentInChildren<SART_Script>();
							reference.transform.LookAt(navio.transform.position);
							hit.collider.gameObject.transform.parent.transform.eulerAngles = new Vector3(0, reference.transform.eulerAngles.y + 180, 0);
							for (int k = 0; k < sart_script.linhas.Length; k++) {
								if (cor_atual_radar==0) {
                                    sart_script.linhas[k].SetColors(new Color(0, 1, 0), new Color(0, 1, 0));
                                }
                                else if (cor_atual_radar==1) {
                                    sart_script.linhas[k].SetColors(new Color(1, 1, 0), new Color(1, 1, 0));
                                }
                                else if (cor_atual_radar == 2) {
                                    sart_script.linhas[k].SetColors(new Color(1, 0, 0), new Color(1, 0, 0));
                                }
                                sart_script.linhas[k].gameObject.SetActive(true);
							}
						}

						// World point to viewport (0..1), then to centre-origin canvas units, then
						// to pixels through map.
						Vector2 ViewPortPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(hitpos);
						RectTransform UI_Element = canvas_1.GetComponent<RectTransform>();
						Vector2 proportionalPosition = new Vector2(ViewPortPoint.x * UI_Element.sizeDelta.x - UI_Element.sizeDelta.x * 0.5f, ViewPortPoint.y * UI_Element.sizeDelta.y - UI_Element.sizeDelta.y * 0.5f);
						// Converts canvas coordinates (the 1600×1200 reference) into image pixels.
						// Canvas x = 0 maps to img_x/2, i.e. 360 with the default 720.
						int hit_x = (int)Biblioteca_Utilidades.map(proportionalPosition.x, -resolucao_x / 2, resolucao_x / 2, 0, img_x);
						int hit_y = (int)Biblioteca_Utilidades.map(proportionalPosition.y, -resolucao_y / 2, resolucao_y / 2, 0, img_y);
						if (pos_ja_mapeadas.Contains(hit_x + (hit_y) * img_x) ||
							pos_ja_mapeadas.Contains(hit_x + (hit_y + 1) * img_x) ||
							pos_ja_mapeadas.Contains(hit_x + (hit_y - 1) * img_x) ||
							pos_ja_mapeadas.Contains(hit_x + 1 + (hit_y) * img_x) ||
							pos_ja_mapeadas.Contains(hit_x - 1 + (hit_y) * img_x)) {
							ja_mapeado = true;
						}
						else {
							pos_ja_mapeadas.Clear();
						}
						
						// Keeps a 2-pixel margin and paints a box of (2·ganho_fator+1)² pixels;
						// ganho_fator 8 gives 17×17 = 289 candidates.
						if (!ja_mapeado && hit_x > 2 && hit_y > 2 && hit_x < img_x - 2 && hit_y < img_y - 2) {
							for (int x = -ganho_fator; x <= ganho_fator; x++) {
								for (int y = -ganho_fator; y <= ganho_fator; y++) {
									if (hit_x + x + (hit_y + y) * img_x < saida.Length && hit_x + x + (hit_y + y) * img_x >= 0) {
										// This condition is false only at the centre, which gets
										// full alpha. Elsewhere, in version 1 only, alpha grows by
										// (255/g)·clamp(g − (|x|·|sin| + |y|·|cos|)) of the camera
										// yaw. With g = 8 and yaw 0, pixel (3,0) adds 248 and
										// (0,3) adds 155.
										if (Mathf.Abs(x) > 0 || Mathf.Abs(y) > 0 || (Mathf.Abs(x) + Mathf.Abs(y)) >= 2) {
                                        if (y * cos_1 >= -x * sin_1 - 1 && versao.value == 1) {
												saida[hit_x + x + (hit_y + y) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, (byte)(Mathf.Clamp(saida[hit_x + x + (hit_y + y) * img_x].a + (255 / ganho_fator) * Mathf.Clamp(ganho_fator - (Mathf.Abs(Mathf.Abs(x) * Mathf.Abs(sin_graus) + Mathf.Abs(y) * Mathf.Abs(cos_graus))), 0, 255), 0, 255)));
											}

										} else {
											saida[hit_x + x + (hit_y + y) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, 255);
										}
										pos_ja_mapeadas.Add(hit_x + x + (hit_y + y) * img_x);
									}
									// Version 0 does not paint the box itself. It skews each (x,y)
									// into (x2,y2) and divides by range_atual/2+1 (2 at range 3, 5
									// at range 9), so echoes shrink at longer ranges. The sign of
									// sin·cos selects the skew's mirror image.
									if (versao.value == 0) {
									int x2 = 0;
									int y2 = 0;
									if (sin_1*cos_1>0) {
											x2 = (int)((y + x * Mathf.Abs(sin_1)) / (range_atual / 2 + 1));
											y2 = (int)((x + y * Mathf.Abs(cos_1)) / (range_atual / 2 + 1));

										} 
											else {
											x2 = (int)((y - x * Mathf.Abs(sin_1)) / (range_atual / 2 + 1));
											y2 = (int)((x - y * Mathf.Abs(cos_1)) / (range_atual / 2 + 1));
										}
										if (hit_x + x2 + (hit_y + y2) * img_x < saida.Length && hit_x + x2 + (hit_y + y2) * img_x >= 0) {
											if (Mathf.Abs(x2) > 0 || Mathf.Abs(y2) > 0 || (Mathf.Abs(x2) + Mathf.Abs(y2)) >= 2) {
                                                if (y2 * cos_1 >= -x2 * sin_1 - 1)
                                                {
													saida[hit_x + x2 + (hit_y + y2) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, (byte)(Mathf.Clamp(saida[hit_x + x2 + (hit_y + y2) * img_x].a + (255 / ganho_fator) * Mathf.Clamp(ganho_fator - (Mathf.Abs(Mathf.Abs(x2) * Mathf.Abs(sin_graus) + Mathf.Abs(y2) * Mathf.Abs(cos_graus))), 0, 255), 0, 255)));
												}
											} 
											pos_ja_mapeadas.Add(hit_x + x2 + (hit_y + y2) * img_x);
										}
									}
								}
							}
						}
					}
				}
				// Sea clutter draws one random distance per cast. Random.Range with ints excludes
				// the maximum, giving 20..2999.
				dist_clutter = UnityEngine.Random.Range(20, 3000);
				hitpos = transform.TransformDirection(reference.transform.forward) * dist_clutter;

				//Add some noise
				hit_prob = UnityEngine.Random.Range(1f, ((10000f) / (waves + 0.001f)));
				hit_prob *= (dist_clutter);
				float erro_prob_normalizado = Mathf.Clamp01(erro_prob / acSeaSliderMax);
				float f_AcSea = Mathf.Pow(1f - erro_prob_normalizado, acSeaResponseExponent);
				float f_dist = Mathf.Clamp01(1f - dist_clutter / acSeaCloseRadius);
				float f_ganho = Mathf.Max(0f, ganho_fator / 8f - 1f);
				// Only gains above 8 add the near-range bonus. At gain 16, f_ganho is 1: distance
				// 0 gives 1 + 2 = 3, and half of acSeaCloseRadius gives 1.5.
				float f_close = 1f + f_ganho * f_dist * f_dist * acSeaGanhoCloseFactor;
				// With the defaults (erro_prob 5000 of 10000, exponent 4, gain 8), f_AcSea =
				// 0.0625 and f_close = 1, so threshold = 6000·8·0.0625 = 3000. At distance 100 the
				// draw must fall below 30, roughly 0.3%.
				float threshold = seaClutterBaseThreshold * ganho_fator * f_AcSea * f_close;
				if (hit_prob < threshold) {
					hitpos = new Vector3(hitpos.x + this.main_camera.transform.position.x + offset_img_x * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_y * Mathf.Sin(angulo.y * Mathf.Deg2Rad), 0, hitpos.z + this.main_camera.transform.position.z + offset_img_y * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_x * -Mathf.Sin(angulo.y * Mathf.Deg2Rad));
					Vector2 ViewPortPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(hitpos);
					RectTransform UI_Element = canvas_1.GetComponent<RectTransform>();
					Vector2 proportionalPosition = new Vector2(ViewPortPoint.x * UI_Element.sizeDelta.x - UI_Element.sizeDelta.x * 0.5f, ViewPortPoint.y * UI_Element.sizeDelta.y - UI_Element.sizeDelta.y * 0.5f);
					int hit_x = (int)Biblioteca_Utilidades.map(proportionalPosition.x, -resolucao_x / 2, resolucao_x / 2, 0, img_x);
					int hit_y = (int)Biblioteca_Utilidades.map(proportionalPosition.y, -resolucao_y / 2, resolucao_y / 2, 0, img_y);
					// A clutter speck is a five-pixel plus sign, inside the same 2-pixel margin.
					if (hit_x > 2 && hit_y > 2 && hit_x < img_x - 2 && hit_y < img_y - 2) {
						saida[hit_x + hit_y * img_x] = cor_radar;
						saida[hit_x + 1 + hit_y * img_x] = cor_radar;
						saida[hit_x - 1 + hit_y * img_x] = cor_radar;
						saida[hit_x + (hit_y + 1) * img_x] = cor_radar;
						saida[hit_x + (hit_y - 1) * img_x] = cor_radar;
					}
				}

				Vector3 hitpos2;
				// Rain specks fall anywhere out to 500 beyond the current range.
				float additional_dist = UnityEngine.Random.Range(20f, range_list[range_atual] + 500);
				hitpos2 = transform.TransformDirection(reference.transform.forward) * additional_dist;


				float densidade_erro = UnityEngine.Random.Range(additional_dist / (1 + chuva_selecionada * 5), additional_dist * 1 + 500) * cluter_rain_float;
				// The per-pass cap is pingos_max·(chuva·3)/10. For example, a level of 2 gives
				// pingos_max 40 and at most 24 specks per pass; level 0 gives none.
				pingos_max = (int)(chuva_selecionada * 20f);
				if (chuva_selecionada > 0) {
					densidade_erro = densidade_erro / chuva_selecionada;
				}

				if (densidade_erro * (cluter_rain_float / (1 + chuva_selecionada / 2)) < (additional_dist * (1 + chuva_selecionada)) && pingos < pingos_max * (chuva_selecionada * 3) / 10) {
					pingos += 1;

					hitpos2 = new Vector3(hitpos2.x + this.main_camera.transform.position.x + offset_img_x * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_y * Mathf.Sin(angulo.y * Mathf.Deg2Rad), 0, hitpos2.z + this.main_camera.transform.position.z + offset_img_y * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_x * -Mathf.Sin(angulo.y * Mathf.Deg2Rad));
					Vector2 ViewPortPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(hitpos2);
					RectTransform UI_Element = canvas_1.GetComponent<RectTransform>();
					Vector2 proportionalPosition = new Vector2(ViewPortPoint.x * UI_Element.sizeDelta.x - UI_Element.sizeDelta.x * 0.5f, ViewPortPoint.y * UI_Element.sizeDelta.y - UI_Element.sizeDelta.y * 0.5f);
					int hit_x = (int)Biblioteca_Utilidades.map(proportionalPosition.x, -resolucao_x / 2, resolucao_x / 2, 0, img_x);
					int hit_y = (int)Biblioteca_Utilidades.map(proportionalPosition.y, -resolucao_y / 2, resolucao_y / 2, 0, img_y);
					if (hit_x > 2 && hit_y > 2 && hit_x < img_x - 2 && hit_y < img_y - 2) {
						saida[hit_x + hit_y * img_x] = cor_radar;
						saida[hit_x + 1 + hit_y * img_x] = cor_radar;
						saida[hit_x - 1 + hit_y * img_x] = cor_radar;
						saida[hit_x + (hit_y + 1) * img_x] = cor_radar;
						saida[hit_x + (hit_y - 1) * img_x] = cor_radar;
					}
				}
				// Moves to the next pitch step at the same bearing.
				dir = new Vector3(dir.x + (passo), dir_atual + vertical_var, dir.z);
			}
			// After the fan, one more cast is made at pitch 0 from sea level (y = 0). It is
			// painted with the same box rules but without the duplicate check.
			reference.transform.eulerAngles = new Vector3(0, dir.y, dir.z);
		
			if (Physics.SphereCast(new Vector3(navio.transform.position.x, 0, navio.transform.position.z), 0.5f, reference.transform.forward, out hit, 50000, ~ship_layer)) {
				hitpos = transform.TransformDirection(reference.transform.forward) * (hit.distance + offset_dist_radar);
				hitpos = new Vector3(hitpos.x + this.main_camera.transform.position.x + offset_img_x * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_y * Mathf.Sin(angulo.y * Mathf.Deg2Rad), 0, hitpos.z + this.main_camera.transform.position.z + offset_img_y * Mathf.Cos(angulo.y * Mathf.Deg2Rad) + offset_img_x * -Mathf.Sin(angulo.y * Mathf.Deg2Rad));
				Vector2 ViewPortPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(hitpos);
				RectTransform UI_Element = canvas_1.GetComponent<RectTransform>();
				Vector2 proportionalPosition = new Vector2(ViewPortPoint.x * UI_Element.sizeDelta.x - UI_Element.sizeDelta.x * 0.5f, ViewPortPoint.y * UI_Element.sizeDelta.y - UI_Element.sizeDelta.y * 0.5f);
				int hit_x = (int)Biblioteca_Utilidades.map(proportionalPosition.x, -resolucao_x / 2, resolucao_x / 2, 0, img_x);
				int hit_y = (int)Biblioteca_Utilidades.map(proportionalPosition.y, -resolucao_y / 2, resolucao_y / 2, 0, img_y);
				if (hit_x > 2 && hit_y > 2 && hit_x < img_x - 2 && hit_y < img_y - 2) {
					for (int x = -ganho_fator; x <= ganho_fator; x++) {
						for (int y = -ganho_fator; y <= ganho_fator; y++) {
							if (hit_x + x + (hit_y + y) * img_x < saida.Length && hit_x + x + (hit_y + y) * img_x >= 0) {
								if (Mathf.Abs(x) > 0 || Mathf.Abs(y) > 0 || (Mathf.Abs(x) + Mathf.Abs(y)) >= 2) {
                                    if (y * cos_1 >= -x * sin_1 - 1 && versao.value == 1) {
										saida[hit_x + x + (hit_y + y) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, (byte)(Mathf.Clamp(saida[hit_x + x + (hit_y + y) * img_x].a + (255 / ganho_fator) * Mathf.Clamp(ganho_fator - (Mathf.Abs(Mathf.Abs(x) * Mathf.Abs(sin_graus) + Mathf.Abs(y) * Mathf.Abs(cos_graus))), 0, 255), 0, 255)));
									}
								} else {
										saida[hit_x + x  + (hit_y + y)  * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, 255);
									}
								pos_ja_mapeadas.Add(hit_x + x + (hit_y + y) * img_x);
							}
							if (versao.value == 0)
							{
								int x2 = 0;
								int y2 = 0;
								if (sin_1 * cos_1 > 0)
								{
									x2 = (int)((y + x * Mathf.Abs(sin_1)) / (range_atual / 2 + 1));
									y2 = (int)((x + y * Mathf.Abs(cos_1)) / (range_atual / 2 + 1));

								}
								else
								{
									x2 = (int)((y - x * Mathf.Abs(sin_1)) / (range_atual / 2 + 1));
									y2 = (int)((x - y * Mathf.Abs(cos_1)) / (range_atual / 2 + 1));
								}
								if (hit_x + x2 + (hit_y + y2) * img_x < saida.Length && hit_x + x2 + (hit_y + y2) * img_x >= 0)
								{
									if (Mathf.Abs(x2) > 0 || Mathf.Abs(y2) > 0 || (Mathf.Abs(x2) + Mathf.Abs(y2)) >= 2) {
                                        if (y2 * cos_1 >= -x2 * sin_1 - 1) {
											saida[hit_x + x2 + (hit_y + y2) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, (byte)(Mathf.Clamp(saida[hit_x + x2 + (hit_y + y2) * img_x].a + (255 / ganho_fator) * Mathf.Clamp(ganho_fator - (Mathf.Abs(Mathf.Abs(x2) * Mathf.Abs(sin_graus) + Mathf.Abs(y2) * Mathf.Abs(cos_graus))), 0, 255), 0, 255)));
										}
									}
									pos_ja_mapeadas.Add(hit_x + x2 + (hit_y + y2) * img_x);
								}
							}
						}

					}
				}
			}
			// Resets the rain count so each of the six bearing passes gets its own cap.
			pingos = 0;
			}
			// Restores the camera rotation captured before the loop.
			main_camera.transform.eulerAngles = angulo;

			// Advances the bearing by degrees per second times the frame step and wraps it above
			// 360.
			dir_atual += graus_por_segundo * Time.deltaTime;
        if (dir_atual > 360) {
            dir_atual -= 360;
        }

        if (dir_atual % 10 < (1)) {
            resetar_matriz();
        }
        }
        // Takes the thread's latest blended frame for upload; the raw saida is never shown
        // directly.
        cores_novas = cores_atuais.saida;

        update_img();
    }

    /// <summary>
    /// Scatters random blotches, with a higher chance near the image centre: 20% within 50 pixels
    /// on both axes, 10% within 100 and 5% within 200.
    /// </summary>
    void adicionar_echo_aleatorio() {

        int prob = UnityEngine.Random.Range(0, 100);
        int x = UnityEngine.Random.Range(0, img_x);
        int y = UnityEngine.Random.Range(0, img_y);
        int aumento = 50;
        for (int i = 0; i < 1000; i++) {
            int prob2 = UnityEngine.Random.Range(0, 100);
            // The 2-pixel margin lets every blotch, up to two pixels from its centre, stay inside
            // the buffer.
            x = UnityEngine.Random.Range(2, img_x - 2);
            y = UnityEngine.Random.Range(2, img_y - 2);
            if (Mathf.Abs(x - img_x / 2) < 50 && Mathf.Abs(y - img_y / 2) < 50) {
                aumento = 20;
            }
            else if (Mathf.Abs(x - img_x / 2) < 100 && Mathf.Abs(y - img_y / 2) < 100) {
                aumento = 10;
            }
            else if (Mathf.Abs(x - img_x / 2) < 200 && Mathf.Abs(y - img_y / 2) < 200) {
                aumento = 5;
            }
            if (prob2 < aumento) {
                saida[x + y * img_x] = cor_radar;
                saida[x + 1 + y * img_x] = cor_radar;
                saida[x - 1 + y * img_x] = cor_radar;
                saida[x + (y + 1) * img_x] = cor_radar;
                saida[x + (y - 1) * img_x] = cor_radar;

                saida[x + 1 + (y + 1) * img_x] = cor_radar;
                saida[x - 1 + (y + 1) * img_x] = cor_radar;
                saida[x + 1 + (y - 1) * img_x] = cor_radar;
                saida[x - 1 + (y - 1) * img_x] = cor_radar;

                saida[x - 2 + (y) * img_x] = cor_radar;
                saida[x + 2 + (y) * img_x] = cor_radar;
                saida[x + (y + 2) * img_x] = cor_radar;
                saida[x + (y - 2) * img_x] = cor_radar;

                saida[x + 1 + (y + 2) * img_x] = cor_radar;
                saida[x + 1 + (y - 2) * img_x] = cor_radar;
                saida[x + 2 + (y + 1) * img_x] = cor_radar;
                saida[x + 2 + (y - 1) * img_x] = cor_radar;
            }
        }

    }

    public Texture2D tex;

    /// <summary>
    /// Clears the sweep buffer to transparent black. The thread adds nothing for such pixels, so
    /// after a clear only the decaying trails remain.
    /// </summary>
    void resetar_matriz() {
        for (int y = 0; y < img_y; y++) {
            for (int x = 0; x < img_x; x++) {
                saida[x + y * img_x] = new Color32(0, 0, 0, 0);
            }
        }

    }
    Vector3 escala_anterior;
    /// <summary>
    /// SetPixels32 needs an array of exactly the texture's size, and Apply sends it to the GPU.
    /// </summary>
    void update_img() {
        tex.SetPixels32(cores_novas);
        tex.Apply();

        fundo.material.mainTexture = tex;
    }

    /// <summary>
    /// With the chart camera on, the main camera clears only depth so the chart shows beneath the
    /// radar image.
    /// </summary>
    public void ligar_carta() {
        if (camera_carta.activeSelf) {
            camera_carta.SetActive(false);
            main_camera.clearFlags = CameraClearFlags.SolidColor;
        }
        else {
            camera_carta.SetActive(true);
            main_camera.clearFlags = CameraClearFlags.Depth;
        }
    }

    /// <summary>
    /// Cycles 0 → 1 → 2 → 3 → 0. Entering C-UP flags the ship's first course-up frame, every change
    /// wipes the trails, and any mode other than N-UP turns true motion off.
    /// </summary>
    public void set_headup() {
        headUp += 1;
        if (headUp > 3) {
            headUp = 0;
        }
        if (headUp == 3) {
            navio.GetComponent<Ship_Script>().primeira_cup = true;
        }
        cores_atuais.resertar();
        racon_visual.SetActive(false);
        if (headUp != 0) {
            true_motion = false;
        }
    }

    /// <summary>
    /// Cycles green (0) → yellow (1) → red (2) → green, and tints the racon lines to match. The
    /// display is wiped because the persistence buffer would otherwise keep old-colour pixels.
    /// </summary>
    public void trocar_cor_radar() {
        if (cor_atual_radar == 0) {
            cor_radar = amarelo;
            cor_atual_radar = 1;
            for (int i = 0; i < racon_linhas.Length; i++) {
                racon_linhas[i].SetColors(new Color(1, 1, 0), new Color(1, 1, 0));
            }
        }
        else  if (cor_atual_radar == 1){
            cor_radar = vermelho;
            cor_atual_radar = 2;
            for (int i = 0; i < racon_linhas.Length; i++) {
                racon_linhas[i].SetColors(new Color(1, 0, 0), new Color(1, 0, 0));
            }
        }
        else if (cor_atual_radar == 2) {
            cor_radar = verde;
            cor_atual_radar = 0;
            for (int i = 0; i < racon_linhas.Length; i++) {
                racon_linhas[i].SetColors(new Color(0, 1, 0), new Color(0, 1, 0));
            }
        }
        resetar_visual();

        cores_atuais.resertar();
        racon_visual.SetActive(false);
    }

    /// <summary>
    /// Cycles the camera background blue (1) → green (2) → black (0) → blue.
    /// </summary>
    public void trocar_cor_background() {
        if (cor_atual_fundo == 0) {
            main_camera.backgroundColor = cor_fundo_azul;
            cor_atual_fundo = 1;
        }
        else if (cor_atual_fundo == 1){
            main_camera.backgroundColor = cor_fundo_verde;
            cor_atual_fundo = 2;
        }
        else if (cor_atual_fundo == 2) {
            main_camera.backgroundColor = cor_fundo_preto;
            cor_atual_fundo = 0;
        }
    }

    public void alterar_erro(float valor) {
        erro_prob = (int)valor;
    }

    /// <summary>
    /// The slider value is truncated to an int before it sizes echoes and scales clutter.
    /// </summary>
    public void alterar_ganho(float valor) {
        ganho_fator = (int)valor;
    }

    /// <summary>
    /// valor is a step, not an index, and the result is clamped to 0..9. The offsets are rescaled
    /// by the range ratio: a base of 200 set at index 4 (926) becomes 300 at index 5 (1389).
    /// </summary>
    public void alterar_range(int valor) {
        range_atual += valor;
        if (range_atual < 0) {
            range_atual = 0;
        }
        if (range_atual > 9) {
            range_atual = 9;
        }
        if (range_atual == 0) {
            range_atual_txt.text = "0.125";
        }
        if (range_atual==1) {
            range_atual_txt.text = "0.25";
        }
        if (range_atual==2) {
            range_atual_txt.text = "0.5";
        }
        if (range_atual == 3) {
          range_atual_txt.text = "0.75";
        }
        if (range_atual == 4) {
            range_atual_txt.text = "1";
        }
        if (range_atual == 5) {
            range_atual_txt.text = "1.5";
        }
        if (range_atual == 6) {
            range_atual_txt.text = "3";
        }
        if (range_atual==7) {
            range_atual_txt.text = "6";
        }
        if (range_atual == 8) {
            range_atual_txt.text = "12";
        }
        if (range_atual == 9) {
            range_atual_txt.text = "24";
        }

        main_camera.orthographicSize = range_list[range_atual];
        offset_img_x = (int)((offset_img_x_base * range_list[range_atual]) / range_list[offcenter_inicial]);
        offset_img_y = (int)((offset_img_y_base * range_list[range_atual]) / range_list[offcenter_inicial]);
        // Off-centre markers and range lines are rebuilt for the new radius, and the racon is
        // hidden.
        GetComponent<Radar_Offcenter_Script>().desligar_angulos();
        GetComponent<Lines_Control>().alterar_raio();
        GetComponent<Radar_Offcenter_Script>().pre_marcadores();
        racon_visual.SetActive(false);

        // Recalcula padrões via polarSweep se já estiver pronto
        if (polarSweep != null && usarVarreduraV2) {
            polarSweep.RecalculateAntennaPattern();
        }
    }

    /// <summary>
    /// valor is a step. Below 0 the index clamps to 0, and above 6 it wraps to 0, so stepping up
    /// from "10 min" gives "OFF".
    /// </summary>
    public void setar_trail(int valor) {
        trail_indice += valor;
        if (trail_indice < 0) {
            trail_indice = 0;
        }
        if (trail_indice > 6) {
            trail_indice = 0;
        }
        if (trail_indice == 0) {
            trail_atual_txt.text = "OFF";
        }
        if (trail_indice == 1) {
            trail_atual_txt.text = "15s";
        }
        if (trail_indice == 2) {
            trail_atual_txt.text = "30s";
        }
        if (trail_indice == 3) {
            trail_atual_txt.text = "1 min";
        }
        if (trail_indice == 4) {
            trail_atual_txt.text = "2 min";
        }
        if (trail_indice == 5) {
            trail_atual_txt.text = "5 min";
        }
        if (trail_indice == 6) {
            trail_atual_txt.text = "10 min";
        }
        if (trail_indice == 7) {
            trail_atual_txt.text = "15 min";
        }
        // The thread reads trail_time on every pass, so a new setting takes effect on the next
        // pass.
        cores_atuais.trail_time = trail_list[trail_indice];
    }

    public void relative_true() {
        mouse_relative = !mouse_relative;
        if (mouse_relative) {
            mouse_relative_txt.text = "R";
        }
        else {
            mouse_relative_txt.text = "T";
        }
    }

    /// <summary>
    /// The camera is pointed straight down for a moment so ScreenToWorldPoint ignores the display
    /// rotation. A point beyond 70% of the range is pulled back to 60% along the same direction.
    /// </summary>
    public void novo_centro() {
        Vector3 angulo = main_camera.transform.eulerAngles;
        main_camera.transform.eulerAngles = new Vector3(90, 0, 0);

        Vector3 new_ref = main_camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, main_camera.nearClipPlane));
        new_ref = new Vector3(new_ref.x, 0, new_ref.z);
        Vector3 centro = new Vector3(main_camera.transform.position.x, 0, main_camera.transform.position.z);
        float distance_original = Vector3.Distance(new_ref, centro);

        if (distance_original>range_list[range_atual]*0.7f) {
            reference.transform.position = centro;
            reference.transform.LookAt(new_ref);
            reference.transform.Translate(0, 0, range_list[range_atual] * 0.6f);
            new_ref = reference.transform.position;
        }

        // Stern mode points the reference at the bow line's end, moves 50000 units backwards to
        // get a far point astern, then places the centre 60% of the range toward it.
        if (offcenter_stern) {
            reference.transform.position = centro;
            reference.transform.LookAt(GetComponent<Lines_Control>().linha_proa.GetPosition(1));
            reference.transform.Translate(0, 0, -50000);
            new_ref = reference.transform.position;

            reference.transform.position = centro;
            reference.transform.LookAt(new_ref);
            reference.transform.Translate(0, 0, range_list[range_atual] * 0.6f);
            new_ref = reference.transform.position;

            offcenter_stern = false;
        }

        // Records the new offset both as current and as base at this range, and resets
        // true_reference, before restoring the camera angle and clearing the display.
        offset_img_x_base = new_ref.x - main_camera.transform.position.x;
        offset_img_y_base = new_ref.z - main_camera.transform.position.z;
        offset_img_x = new_ref.x - main_camera.transform.position.x;
        offset_img_y = new_ref.z - main_camera.transform.position.z;
        
        offcenter_inicial = range_atual;
        GetComponent<Lines_Control>().alterar_raio();
        GetComponent<Radar_Offcenter_Script>().pre_marcadores();
        true_reference = main_camera.transform.position;
        main_camera.transform.eulerAngles = angulo;
        cores_atuais.resertar();
        racon_visual.SetActive(false);
        resetar_matriz();
    }

    /// <summary>
    /// Puts the display centre back on the ship and rebuilds the lines and markers. The caller
    /// clears the buffers.
    /// </summary>
    void resetar_centro() {
        offset_img_x_base = 0;
        offset_img_y_base = 0;
        offset_img_x = 0;
        offset_img_y = 0;
        fundo.transform.localPosition = new Vector3(offset_img_x, offset_img_y, fundo.transform.localPosition.z);
        GetComponent<Lines_Control>().alterar_raio();
        GetComponent<Radar_Offcenter_Script>().pre_marcadores();
    }

    /// <summary>
    /// false returns to the centred view at once. true only arms the mode, and the mouse picks the
    /// centre in Update.
    /// </summary>
    public void iniciar_offcenter(bool valor) {
        if (!valor) {
            cores_atuais.resertar();
            racon_visual.SetActive(false);
            resetar_matriz();
            resetar_centro();
            true_reference = main_camera.transform.position;
        }
        else {
            offcenter_on = true;
        }
    }
    /// <summary>
    /// Hides the start screen. In real mode it enables the TCP client and reconnects both sockets
    /// after a lost connection; in simulation it starts the local server on the typed address and
    /// port instead.
    /// </summary>
    public void iniciar() {
        canvas_inicial.SetActive(false);
        if (!modo_simulacao.isOn) {
            GetComponent<TCP_Client>().enabled = true;
            if (reconexao) {
                GetComponent<TCP_Client>().setupSocket();
                GetComponent<Geolocalidade_Script>().chuva_wave.setupSocket();
            }



            string[] texto_readed = Biblioteca_Utilidades.abrir_txt("config.txt");
            texto_readed[0] = GetComponent<TCP_Client>().Host + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Host;
            texto_readed[1] = GetComponent<TCP_Client>().Port.ToString() + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Port.ToString();
            texto_readed[2] = GetComponent<Geolocalidade_Script>().seletor_localidade.value.ToString();
            texto_readed[3] = fator_escala.ToString();
            if (GetComponent<Geolocalidade_Script>().chuva_wave.Host!="") {
                GetComponent<Geolocalidade_Script>().chuva_wave.enabled = true;
            }
            System.IO.File.WriteAllLines("config.txt", texto_readed);
        }
        else {
            GetComponent<Server>().enabled = true;
            canvas_simulacao.SetActive(true);
            GetComponent<Server>().ipAdress = ip_input.text;
            // int.Parse throws on an empty or non-numeric port, and the server start below is then
            // skipped.
            GetComponent<Server>().port = int.Parse(porta_input.text);
            GetComponent<Server>().start_server();
            GetComponent<Gerador_NMEA>().enabled = true;
            GetComponent<Geolocalidade_Script>().seletor_localidade.value = 0;
            GetComponent<Geolocalidade_Script>().alterar_localidade(0);

        }


      
    }
    public void ligar_standby() {
        stand_by = !stand_by;
    }

    public void ligar_true_motion() {
        true_motion = !true_motion;
        true_reference = main_camera.transform.position;
        headUp = 0;
    }

    public void ajustar_fator_escala(string fator) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            fator_escala = float.Parse(fator.Replace(".", ","));
        }
        else {
            fator_escala = float.Parse(fator.Replace(",", "."));
        }

        string[] texto_readed = Biblioteca_Utilidades.abrir_txt("config.txt");
        texto_readed[0] = GetComponent<TCP_Client>().Host + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Host;
        texto_readed[1] = GetComponent<TCP_Client>().Port.ToString() + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Port.ToString();
        texto_readed[2] = GetComponent<Geolocalidade_Script>().seletor_localidade.value.ToString();
        texto_readed[3] = fator_escala.ToString();
        System.IO.File.WriteAllLines("config.txt", texto_readed);
    }
    /// <summary>
    /// Updates the latitude and every config line that contains the selected location's name: the
    /// text after ':' becomes "long,lat" with points, for example "Name:10.5,20.25". The location
    /// is then reloaded.
    /// </summary>
    public void setar_lat_base(string valor) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            lat_base = float.Parse(valor.Replace(".", ","));
        }
        else {
            lat_base = float.Parse(valor.Replace(",", "."));
        }
        GetComponent<Geolocalidade_Script>().lat_base = lat_base;

        string[] texto_readed = Biblioteca_Utilidades.abrir_txt("config.txt");
        texto_readed[0] = GetComponent<TCP_Client>().Host + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Host;
        texto_readed[1] = GetComponent<TCP_Client>().Port.ToString() + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Port.ToString();
        texto_readed[2] = GetComponent<Geolocalidade_Script>().seletor_localidade.value.ToString();
        texto_readed[3] = fator_escala.ToString();
        for (int i = 0; i < texto_readed.Length; i++) {
            if (texto_readed[i].Contains(GetComponent<Geolocalidade_Script>().seletor_localidade.options[GetComponent<Geolocalidade_Script>().seletor_localidade.value].text)) {
                texto_readed[i] = texto_readed[i].Split(':')[0] + ":" + long_base.ToString().Replace(",", ".") + "," + lat_base.ToString().Replace(",", ".");
            }
        }
        System.IO.File.WriteAllLines("config.txt", texto_readed);
        GetComponent<Geolocalidade_Script>().alterar_localidade(GetComponent<Geolocalidade_Script>().seletor_localidade.value);
    }
    /// <summary>
    /// Same as setar_lat_base, but it changes the longitude and pushes both base values to
    /// Geolocalidade_Script.
    /// </summary>
    public void setar_long_base(string valor) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            long_base = float.Parse(valor.Replace(".", ","));
        }
        else {
            long_base = float.Parse(valor.Replace(",", "."));
        }
        GetComponent<Geolocalidade_Script>().lat_base = lat_base;
        GetComponent<Geolocalidade_Script>().long_base = long_base;

        string[] texto_readed = Biblioteca_Utilidades.abrir_txt("config.txt");
        texto_readed[0] = GetComponent<TCP_Client>().Host + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Host;
        texto_readed[1] = GetComponent<TCP_Client>().Port.ToString() + ";" + GetComponent<Geolocalidade_Script>().chuva_wave.Port.ToString();
        texto_readed[2] = GetComponent<Geolocalidade_Script>().seletor_localidade.value.ToString();
        texto_readed[3] = fator_escala.ToString();
        for (int i = 0; i < texto_readed.Length; i++) {
            if (texto_readed[i].Contains(GetComponent<Geolocalidade_Script>().seletor_localidade.options[GetComponent<Geolocalidade_Script>().seletor_localidade.value].text)) {
                texto_readed[i] = texto_readed[i].Split(':')[0] + ":" + long_base.ToString().Replace(",", ".") + "," + lat_base.ToString().Replace(",", ".");
            }
        }
        System.IO.File.WriteAllLines("config.txt", texto_readed);
        GetComponent<Geolocalidade_Script>().alterar_localidade(GetComponent<Geolocalidade_Script>().seletor_localidade.value);
    }

    /// <summary>
    /// Reloading scene 0 destroys this component, and OnDestroy stops the worker thread.
    /// </summary>
    public void reset_radar() {
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Paints a blob at each Ship_Echo object's pixel, over ±ganho_fator/2 shrunk by the range
    /// divisor. Because each object looks at the ship, cos_1 and sin_1 point toward it and the
    /// half-plane test keeps the blob on the ship's side.
    /// </summary>
    public void gerar_ship_echo() {
      
        // Only ship_echo[0]'s parent is checked, and that gates all of them.
        if (!ship_echo[0].transform.parent.gameObject.activeSelf) {
            return;
        }
		RectTransform UI_Element = canvas_1.GetComponent<RectTransform>();
		Vector2 ViewPortPoint;
		
		float cos_graus = Mathf.Cos(main_camera.transform.eulerAngles.y * 0.0174533f);
		float sin_graus = Mathf.Sin(main_camera.transform.eulerAngles.y * 0.0174533f);
		for (int i = 0; i < ship_echo.Length; i++) {
		
			ship_echo[i].transform.LookAt(navio.transform.position);
			float dir_ship_echo = ship_echo[i].transform.eulerAngles.y;
			float cos_1 = Mathf.Cos((dir_ship_echo - main_camera.transform.eulerAngles.y) * 0.0174533f);
			float sin_1 = Mathf.Sin((dir_ship_echo - main_camera.transform.eulerAngles.y) * 0.0174533f);
		
			ViewPortPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(ship_echo[i].transform.position);
			
			Vector2 proportionalPosition = new Vector2(ViewPortPoint.x * UI_Element.sizeDelta.x - UI_Element.sizeDelta.x * 0.5f, ViewPortPoint.y * UI_Element.sizeDelta.y - UI_Element.sizeDelta.y * 0.5f);
			int hit_x = (int)Biblioteca_Utilidades.map(proportionalPosition.x, -resolucao_x / 2, resolucao_x / 2, 0, img_x);
			int hit_y = (int)Biblioteca_Utilidades.map(proportionalPosition.y, -resolucao_y / 2, resolucao_y / 2, 0, img_y);

			if (hit_x > 2 && hit_y > 2 && hit_x < img_x - 2 && hit_y < img_y - 2) {
				for (int x = -ganho_fator / 2; x <= ganho_fator / 2; x++) {
					for (int y = -ganho_fator / 2; y <= ganho_fator / 2; y++) {
						int x2 = x / (range_atual / 2 + 1);
						int y2 = y / (range_atual / 2 + 1);
						if (hit_x + x2 + (hit_y + y2) * img_x < saida.Length && hit_x + x2 + (hit_y + y2) * img_x >= 0) {
							if (Mathf.Abs(x2) > 0 || Mathf.Abs(y2) > 0 || (Mathf.Abs(x2) + Mathf.Abs(y2)) >= 2) {
                                if (y2 * cos_1 >= -x2 * sin_1 - 1)
                                {
									saida[hit_x + x2 + (hit_y + y2) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, (byte)(Mathf.Clamp(saida[hit_x + x2 + (hit_y + y2) * img_x].a + (255 / ganho_fator) * Mathf.Clamp(ganho_fator - (Mathf.Abs(Mathf.Abs(x2) * Mathf.Abs(sin_graus) + Mathf.Abs(y2) * Mathf.Abs(cos_graus))), 0, 255), 0, 255)));
								}
							} else {
								saida[hit_x + x2 + (hit_y + y2) * img_x] = new Color32(cor_radar.r, cor_radar.g, cor_radar.b, 255);
							}
						}
					}
				}
			}
		}
	}
    public void resetar_visual() {
        resetar_matriz();
        cores_atuais.resertar();
    }
    
    /// <summary>
    /// Overlay alpha is (200 − valor)/255: 200 gives a transparent overlay and 0 about 78% black.
    /// </summary>
    public void alterar_brilho(float valor) {
        brilho_img.color = new Color(0,0,0, (200- valor)/255);
    }

    #region Alterar Conf
    public void alterar_passo(string valor) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            valor = valor.Replace(".", ",");
        }
        else {
            valor = valor.Replace(",", ".");
        }
        passo = float.Parse(valor);
        version = Biblioteca_Utilidades.abrir_txt("version.txt");
        version[1] = (passo).ToString();
        System.IO.File.WriteAllLines("version.txt", version);
    }

    public void alterar_ganho_y(string valor) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            valor = valor.Replace(".", ",");
        }
        else {
            valor = valor.Replace(",", ".");
        }
        ganho_radar = int.Parse(valor);
        version = Biblioteca_Utilidades.abrir_txt("version.txt");
        version[0] = (ganho_radar).ToString();
        System.IO.File.WriteAllLines("version.txt", version);
    }
    public void alterar_versao(int valor) {
        if (versao.value == 0) {
            ganho_slider.maxValue = 16;
            ganho_slider.value = 8;
        }
        else {
            ganho_slider.maxValue = 8;
            ganho_slider.value = 2;
        }
        version = Biblioteca_Utilidades.abrir_txt("version.txt");
        version[2] = (versao.value).ToString();
        System.IO.File.WriteAllLines("version.txt", version);
    }
    public void alterar_altura(string valor) {
        if (Biblioteca_Utilidades.verificar_separador()) {
            valor = valor.Replace(".", ",");
        }
        else {
            valor = valor.Replace(",", ".");
        }
        altura_radar = int.Parse(valor);
        version = Biblioteca_Utilidades.abrir_txt("version.txt");
        version[3] = (altura_radar).ToString();
        System.IO.File.WriteAllLines("version.txt", version);
    }

    public void selecionar_chuva(int valor) {
        chuva_selecionada = valor;
    }

    public void cluter_rain(float valor) {
        cluter_rain_float = valor;
    }
    #endregion
    /// <summary>
    /// Shuts the local server down when the application exits.
    /// </summary>
    private void OnApplicationQuit() {
        GetComponent<Server>().fechar_servidor();
    }

    /// <summary>
    /// Stops the persistence thread, so a reloaded scene (reset_radar) does not leave it running.
    /// </summary>
    private void OnDestroy() {
        cores_atuais.rodando = false;
    }

    // Processa hit de Racon/SART detectado pela varredura V2 — chama a mesma lógica da V1 usada no
    // loop de raycast cilíndrico (alinhamento com a proa + ativação do sinal visual do antirradar).
    public void ProcessarRaconSart(RaycastHit hit, Vector3 hitWorld) {
        // Places the reference at the hit and aims it at the ship, so its yaw + 180 points away
        // from the ship.
        reference.transform.position = hitWorld;
        reference.transform.LookAt(navio.transform.position);

        if (hit.collider.tag == "Racon") {
            racon_visual.SetActive(true);
            racon_visual.transform.eulerAngles = new Vector3(0, reference.transform.eulerAngles.y + 180, 0);
            tempo_racon_hit = DateTime.Now;
            for (int k = 0; k < racon_linhas.Length; k++) {
                if (cor_atual_radar == 0) {
                    racon_linhas[k].SetColors(new Color(0, 1, 0), new Color(0, 1, 0));
                }
                else if (cor_atual_radar == 1) {
                    racon_linhas[k].SetColors(new Color(1, 1, 0), new Color(1, 1, 0));
                }
                else if (cor_atual_radar == 2) {
                    racon_linhas[k].SetColors(new Color(1, 0, 0), new Color(1, 0, 0));
                }
            }
        }
        else if (hit.collider.tag == "SART") {
            SART_Script sart_script = hit.collider.GetComponentInChildren<SART_Script>();
            hit.collider.gameObject.transform.parent.transform.eulerAngles = new Vector3(0, reference.transform.eulerAngles.y + 180, 0);
            for (int k = 0; k < sart_script.linhas.Length; k++) {
                if (cor_atual_radar == 0) {
                    sart_script.linhas[k].SetColors(new Color(0, 1, 0), new Color(0, 1, 0));
                }
                else if (cor_atual_radar == 1) {
                    sart_script.linhas[k].SetColors(new Color(1, 1, 0), new Color(1, 1, 0));
                }
                else if (cor_atual_radar == 2) {
                    sart_script.linhas[k].SetColors(new Color(1, 0, 0), new Color(1, 0, 0));
                }
                sart_script.linhas[k].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Persistence stage shared with the main thread. It reads the main saida through cores_novas
    /// and publishes its blend through its own saida. The 720×540 size is fixed here.
    /// </summary>
    [Serializable]
    class thread_img {
        /// <summary>
        /// Kept picture from the previous pass. After the first pass it becomes the same array as
        /// saida.
        /// </summary>
        Color32[] cores = new Color32[720 * 540];
        Color32[] cores_novas = new Color32[720 * 540];
        public float trail_time = 60;
        public volatile bool rodando = true;
        public Color32[] saida = new Color32[720 * 540];
        bool rodada;
        /// <summary>
        /// Stores a reference to the caller's buffer, so each later pass reads the sweep's pixels
        /// directly.
        /// </summary>
        public void init(Color32[] cor) {
            cores_novas = cor;
        }

        /// <summary>
        /// Clears both the output and the kept picture, which erases all trails. After the first
        /// pass these are the same array.
        /// </summary>
        public void resertar() {
            for (int y = 0; y < 540; y++) {
                for (int x = 0; x < 720; x++) {
                    saida[x + y * 720] = new Color32(0, 0, 0, 0);
                    cores[x + y * 720] = new Color32(0, 0, 0, 0);
                }
            }
        }

        public static List<T> removeDuplicates<T>(List<T> list) {
            return list.Distinct().ToList();
        }

        /// <summary>
        /// Runs on its own thread until rodando is cleared, and merges each new frame into the
        /// persistence buffer.
        /// Each pass adds the new frame's colour to the kept colour, saturating at 255, and keeps
        /// the larger alpha. Pixels fade by one step per channel each time a 1/255 share of
        /// trail_time has passed. Any exception thrown during a pass is swallowed and the loop
        /// starts the next pass.
        /// </summary>
        public void alterar_cores() {
            DateTime ultima_troca = DateTime.Now;
            DateTime troca_dark = DateTime.Now;
            float ultimo_trocado = 0;
            float total_troca_dark = 0;
            while (rodando) {
                try {
                    // Colours add and alpha keeps the larger value, so repeated hits brighten a
                    // pixel until it saturates at 255.
                    for (int i = 0; i < 720 * 540; i++) {
                        float r = cores[i].r + cores_novas[i].r;
                        float g = cores[i].g + cores_novas[i].g;
                        float b = cores[i].b + cores_novas[i].b;
                        float a = cores_novas[i].a;
                        if (cores[i].a > cores_novas[i].a) {
                            a = cores[i].a;

                        }
                        // Pixels black in both buffers are skipped and keep their current output.
                        if (!(g == 0 && b == 0 && r == 0)) {
                            if (r > 255) {
                                r = 255;
                            }
                            if (g > 255) {
                                g = 255;
                            }
                            if (b > 255) {
                                b = 255;
                            }
                            if (a > 255) {
                                a = 255;
                            }
                            float maior_cor = 0;
                            if (r > g) {
                                maior_cor = r;
                            }
                            else {
                                maior_cor = g;
                            }
                            // A pixel whose brighter red/green channel lies strictly between 180
                            // and 186 with no blue becomes (93,127,182) for trails of 30 s or
                            // more, and black for shorter ones.
                            if (trail_time >= 30) {
                                if (maior_cor < 186 && maior_cor > 180 && b == 0) {
                                    r = 93;
                                    g = 127;
                                    b = 182;
                                }
                            }
                            else {
                                if (maior_cor < 186 && maior_cor > 180 && b == 0) {
                                    r = 0;
                                    g = 0;
                                    b = 0;
                                }
                            }
                           
                            // Pixels above 186 get an extra step of dimming every 30/255 seconds
                            // (about 0.118 s), so fresh echoes dim faster at first.
                            if (maior_cor > 186 && total_troca_dark > 30f / 255f) {
                                r -= 1f;
                                g -= 1f;
                                b -= 1f;
                            }

                            // Normal fade: one step per channel once trail_time/255 seconds have
                            // passed since the last fade pass.
                            if (ultimo_trocado > trail_time / 255) {
                                r -= 1f;
                                g -= 1f;
                                b -= 1f;
                            }

                            if (r < 0) {
                                r = 0;
                            }
                            if (g < 0) {
                                g = 0;
                            }
                            if (b < 0) {
                                b = 0;
                            }
                            byte r_final = System.Convert.ToByte(r);
                            byte g_final = System.Convert.ToByte(g);
                            byte b_final = System.Convert.ToByte(b);
                            // A pixel with all channels below 40 gets alpha 0, so it is hidden
                            // before it reaches black.
                            if (r_final < 40 && b_final < 40 && g_final < 40) {
                                saida[i] = new Color32(r_final, g_final, b_final, 0);
                            }
                            else {
                                saida[i] = new Color32(r_final, g_final, b_final, System.Convert.ToByte(a));

                            }
                        }
                    }

                    // A timer restarts only after a pass that applied its step, so each fade step
                    // is measured from the last pass that used it.
                    if (ultimo_trocado > trail_time / 255) {
                        ultima_troca = DateTime.Now;
                    }
                    if (total_troca_dark > 30f / 255f) {
                        troca_dark = DateTime.Now;
                    }

                    ultimo_trocado = (float)DateTime.Now.Subtract(ultima_troca).TotalSeconds;
                    total_troca_dark = (float)DateTime.Now.Subtract(troca_dark).TotalSeconds;

                   
                    // From here on cores and saida are the same array, so the next pass adds the
                    // new frame onto what it just published.
                    cores = saida;
                }
                catch (Exception) {
                }
            }
        }
    }

}
