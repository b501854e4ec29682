/*
 * Reads navigation sentences once per frame, from the TCP client or, on a multiplayer server, from
 * the Server component's last message, and applies them to the own ship, to NPC target ships and
 * to SART beacons in a local x/z plane. Every coordinate goes through
 * Biblioteca_Utilidades.converter_graus_xz with the lat_base/long_base scale and is then shifted
 * by x_origem/z_origem, which alterar_localidade sets for the chosen chart; descobrir_localidade
 * picks that chart from the first fix. Update also places the own-ship outline, runs a 30-second
 * GNSS-loss alarm with acknowledgement, reads sea and rain settings from a second client and plays
 * a heading click. The public methods take input-field text to set antenna offsets and outline
 * size, and create, edit or clear NPC ships.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Biblioteca_VDE;

public class Geolocalidade_Script : MonoBehaviour {
    public GameObject navio;
    public GameObject carta_nautica_rio;
    public GameObject carta_nautica_amazonas;
    public GameObject navio_prefab;
    public GameObject carta_santarem;
    public GameObject carta_trombetas;
    public GameObject carta_itaocatiara;
    public GameObject carta_munguba;
    public GameObject carta_santana;
    public GameObject carta_acu;
    public GameObject carta_nautica_sepetiba;
    public GameObject carta_nautica_Sao_luiz;
    public GameObject carta_sao_sebastiao;
    public GameObject carta_parana_mocambo;
    public GameObject carta_macaco_prego;
    public GameObject carta_chibatao;
    public GameObject carta_coari;
    public GameObject carta_obidos;
    public GameObject contorno_navio;
    
    public GameObject main_camera;
    public GameObject sart_prefab;
    /// <summary>
    /// Source of incoming sentence text when this instance is not the multiplayer server; Update
    /// clears its msg after each handled batch.
    /// </summary>
    TCP_Client cliente_tcp;
    List<GameObject> ship_list = new List<GameObject>();
    float graus_W_AIS = 0;
    float graus_S_AIS = 0;

    /// <summary>
    /// Every target ship made from VDM or TMTGT sentences or by criar_npc. VDM lookups match on
    /// GameObject name, and resetar_radar expects the AIS list to hold an entry at each index of
    /// this list.
    /// </summary>
    public List<GameObject> navios_npc = new List<GameObject>();
    /// <summary>
    /// While true, the next decoded fix with a nonzero first coordinate calls descobrir_localidade
    /// to choose a chart. It is set true again when the own-ship position jumps more than 10000
    /// units between AIS fixes.
    /// </summary>
    public bool primeira_msg = true;
    /// <summary>
    /// Beacons created by TMTGT status 2; status 3 destroys those whose name equals the id field.
    /// </summary>
    public List<GameObject> SART_list = new List<GameObject>();

    /// <summary>
    /// Local x/z of the active chart's reference point. Every converted position subtracts these,
    /// so that point sits at world zero.
    /// </summary>
    public float x_origem;
    public float z_origem;
    /// <summary>
    /// msg_anterior keeps the last whole batch handled, so an unchanged buffer is not parsed twice;
    /// msg_atual is reused as the current sentence while a batch is split into lines.
    /// </summary>
    string msg_atual;
    string msg_anterior = "";

    /// <summary>
    /// True when the system decimal separator is a comma. Numeric text is rewritten to that
    /// separator before float.Parse, because float.Parse uses the current culture.
    /// </summary>
    bool usar_virgula;

    public TMP_Dropdown seletor_localidade;

    /// <summary>
    /// Each flag is set when its sentence (GGA/GLL, HDT, VTG) is handled and cleared by Update
    /// after 10 seconds without one. usando_hdt and usando_spd stop own-ship VDO reports from
    /// overwriting heading, speed and course while the dedicated sentences are live.
    /// </summary>
    public bool usando_gps;
    public bool usando_hdt;
    public bool usando_spd;

    /// <summary>
    /// Set by the own-ship TMTGT branch; this class only ever sets it true. While true, GGA, GLL
    /// and VDO fixes stop moving the ship, though GGA and GLL still refresh pos_gps.
    /// </summary>
    public bool usando_solrolio;

    /// <summary>
    /// tempo_gps is the time of the last GGA/GLL, or of the last standby frame, and drives the
    /// 30-second alarm; tempo_hdt and tempo_spd drive the 10-second flag expiry; tempo_alarm paces
    /// the blink.
    /// </summary>
    System.DateTime tempo_gps;
    System.DateTime tempo_hdt;
    System.DateTime tempo_spd;
    System.DateTime tempo_alarm;

    /// <summary>
    /// Scale factors passed to every converter_graus_xz call. alarm-independent: alterar_localidade
    /// loads them from config.txt or computes them from the chart latitude, then copies them to the
    /// radar script.
    /// </summary>
    public float lat_base;
    public float long_base;

    public TMP_InputField latbase_input;
    public TMP_InputField longbase_input;
    public TMP_InputField pos_antena_x_input;
    public TMP_InputField pos_antena_z_input;
    public TMP_InputField loa_input;
    public TMP_InputField beam_input;

    /// <summary>
    /// (-1,-1,-1) marks that no fix has been recorded yet; the VDO branch compares each new fix
    /// with pos_gps_anterior to detect jumps.
    /// </summary>
    public Vector3 pos_gps = new Vector3(-1,-1,-1);
    public Vector3 pos_gps_anterior = new Vector3(-1, -1, -1);
    /// <summary>
    /// Antenna offset from the ship reference, loaded from version.txt. A fix adds it rotated by
    /// heading to place the ship, and Update subtracts it rotated by heading to place the outline.
    /// </summary>
    float pos_antena_x;
    float pos_antena_z;

    System.DateTime ultima_msg_pos;

    public Toggle carta_toggle;

    public Material navio_pequeno;
    public Material navio_grande;
    Color branco_navio;
    Color preto_navio;
    /// <summary>
    /// mudou_escala asks Update to pick the outline material once. ativou_carta holds the
    /// chart-toggle state the outline colour was last set for; the size setters store its inverse
    /// to force a recolour.
    /// </summary>
    bool mudou_escala;
    bool ativou_carta;

    public AudioSource click_hdt;

    public Toggle sound_on;
    /// <summary>
    /// Whole-degree heading at the last click, used to detect a change of at least one degree
    /// boundary.
    /// </summary>
    float hdg_anterior;

    public TCP_Client chuva_wave;

    public GameObject alarme_GNSS;
    public GameObject but_alarm_ack;
    /// <summary>
    /// ack_alarm is set by the acknowledge button and cleared by a fresh fix. primeira_ais_alarm
    /// records that AIS was switched off by the alarm and must be switched back on once.
    /// </summary>
    bool ack_alarm;
    bool primeira_ais_alarm;
    Raycast_Radar_Script radar;

    void Start()
    {
        // These lookups expect TCP_Client and Raycast_Radar_Script on the same GameObject;
        // main_camera is replaced by the radar script's camera whatever the Inspector held.
        cliente_tcp = GetComponent<TCP_Client>();
        usar_virgula = Biblioteca_Utilidades.verificar_separador();
        main_camera = GetComponent<Raycast_Radar_Script>().main_camera.gameObject;
        radar = GetComponent<Raycast_Radar_Script>();

        // version.txt needs at least six lines; index 4 and 5 hold the antenna x and z offsets.
        // Example: "1.5" becomes "1,5" on a comma system before parsing, so the file can use
        // either separator.
        string[] valores = Biblioteca_Utilidades.abrir_txt("version.txt");

        if (usar_virgula)
        {
            pos_antena_x = float.Parse(valores[4].Replace(".", ","));
            pos_antena_z = float.Parse(valores[5].Replace(".", ","));
        }
        else
        {
            pos_antena_x = float.Parse(valores[4].Replace(",", "."));
            pos_antena_z = float.Parse(valores[5].Replace(",", "."));
        }

        // The input fields show the parsed offsets in the current culture's format.
        pos_antena_x_input.text = pos_antena_x.ToString();
        pos_antena_z_input.text = pos_antena_z.ToString();

        // Starting every timer at now means the GNSS alarm can only fire after 30 seconds without
        // a fix, not on the first frame.
        tempo_gps = tempo_hdt = tempo_spd = System.DateTime.Now;
        ultima_msg_pos = System.DateTime.Now;

        branco_navio = new Color(1,1,1);
        preto_navio = new Color(0, 0, 0);

        tempo_alarm = System.DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        float hdg = navio.GetComponent<Ship_Script>().hdg;
        
        contorno_navio.transform.eulerAngles = new Vector3(0,hdg + 180, 0);
        // Image offsets are rotated by the camera yaw below, so they move the outline in screen
        // directions rather than world axes.
        float offset_img_x = GetComponent<Raycast_Radar_Script>().offset_img_x;//o valor alterado pelo usuário, que altera a posição do contorno do
        float offset_img_y = GetComponent<Raycast_Radar_Script>().offset_img_y;//navio em relação ao zoom e à camera, de acordo com o que o usuário alterar

        // The start point of the bow line is taken as the ship's current image position for the
        // outline.
        float pos_atual_img_x = GetComponent<Lines_Control>().linha_proa.GetPosition(0).x;
        float pos_atual_img_y = GetComponent<Lines_Control>().linha_proa.GetPosition(0).z;

        // Heading cos/sin rotate the antenna offset into world axes; camera-yaw cos/sin rotate the
        // user's image offset.
        float cos_hdg = Mathf.Cos(hdg * Mathf.Deg2Rad);
        float sen_hdg = Mathf.Sin(hdg * Mathf.Deg2Rad);
        float cos_head = Mathf.Cos(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);
        float sen_head = Mathf.Sin(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);
        // x = ship x + bow x − (ax·cos h + az·sin h) + ox·cos c + oy·sin c, z built the same way,
        // y fixed at 2. Example: h = 90°, ax = 0, az = 10, no image offset: x moves by −10 and z
        // by 0, pulling the outline back from the antenna along the heading.
        contorno_navio.transform.position = new Vector3(navio.transform.position.x + pos_atual_img_x - (pos_antena_x * cos_hdg) - (pos_antena_z * sen_hdg) + offset_img_x * cos_head + offset_img_y * sen_head, 2, navio.transform.position.z + pos_atual_img_y - (pos_antena_z * cos_hdg) - (pos_antena_x * (-sen_hdg)) + offset_img_y * cos_head + offset_img_x * (-sen_head));

        // Material and colour updates only run while the outline is active; requests made while it
        // is hidden stay pending because the flags are not reset.
        if (contorno_navio.activeSelf)
        {
            MeshRenderer meshrender_contorno = contorno_navio.GetComponent<MeshRenderer>();
            if (mudou_escala)
            {
                // A length-to-beam scale ratio of 6 or more selects navio_grande. Example: LOA 200
                // and beam 30 give scales 20 and 3, ratio 6.67, so navio_grande; beam 40 gives
                // ratio 5, so navio_pequeno.
                if (contorno_navio.transform.localScale.z / contorno_navio.transform.localScale.x >= 6 && meshrender_contorno.material != navio_grande)
                {
                    meshrender_contorno.material = navio_grande;
                }
                else if (contorno_navio.transform.localScale.z / contorno_navio.transform.localScale.x < 6 && meshrender_contorno.material != navio_pequeno)
                {
                    meshrender_contorno.material = navio_pequeno;
                }
                mudou_escala = false;
            }
            // Runs only when the chart toggle differs from the state last applied: black outline
            // over a chart, white without one.
            if (ativou_carta != carta_toggle.isOn)
            {
                if (carta_toggle.isOn && meshrender_contorno.material.color != preto_navio)
                {
                    meshrender_contorno.material.color = preto_navio;
                }
                else if (!carta_toggle.isOn && meshrender_contorno.material.color != branco_navio)
                {
                    meshrender_contorno.material.color = branco_navio;
                }
                ativou_carta = carta_toggle.isOn;
            }
            
        }

        bool simulacao_on = GetComponent<Raycast_Radar_Script>().modo_simulacao.isOn;

        // Alarm holds when no GGA/GLL arrived for over 30 seconds, it is not acknowledged, the
        // radar is not in standby and simulation is off.
        if ((DateTime.Now.Subtract(tempo_gps).TotalSeconds > 30) && (!ack_alarm) && (!radar.stand_by) && (!simulacao_on))
        {
            // The sound is enabled on every alarm frame, so it resumes after an acknowledgement
            // ends if the fix is still missing.
            alarme_GNSS.GetComponentInChildren<AudioSource>().enabled = true;

            // Visibility toggles every 0.5 seconds, giving roughly one full blink per second.
            if (DateTime.Now.Subtract(tempo_alarm).TotalSeconds > 0.5)
            {
                if (alarme_GNSS.activeSelf)
                {
                    alarme_GNSS.SetActive(false);
                }
                else
                {
                    alarme_GNSS.SetActive(true);
                }
                tempo_alarm = System.DateTime.Now;
            }

            but_alarm_ack.SetActive(true);

            // Position and AIS readouts are blanked on every alarm frame, and the AIS table is
            // reset on each of those frames too.
            radar.lat_txt.text = "--";
            radar.long_txt.text = "--";
            radar.cog_txt.text = "--";
            radar.sog_txt.text = "--";
            radar.mouse_lat.text = "--";
            radar.mouse_long.text = "--";
            GetComponent<AIS_Script>().lat_target.text = "--";
            GetComponent<AIS_Script>().long_target.text = "--";
            GetComponent<AIS_Script>().ais_on = false;

            GetComponent<AIS_Script>().resetar_tabela_ais();
            // Remembers that AIS was switched off so the fresh-fix branch turns it back on exactly
            // once.
            primeira_ais_alarm = true;

        }
        else
        {
            but_alarm_ack.SetActive(false);

            // In standby the fix timer is kept current, so leaving standby gives a further 30
            // seconds before the alarm can fire.
            if (radar.stand_by)
            {
                tempo_gps = System.DateTime.Now;
            }

            // A fresh fix ends the alarm: the acknowledgement is cleared so a later loss alarms
            // again, and AIS is re-enabled once.
            if (DateTime.Now.Subtract(tempo_gps).TotalSeconds < 30)
            {
                ack_alarm = false;
                alarme_GNSS.SetActive(false);
                if (primeira_ais_alarm)
                {
                    GetComponent<AIS_Script>().ais_on = true;
                    primeira_ais_alarm = false;
                }
            }

            // Reached while the fix is stale after an acknowledgement: readouts stay blanked and
            // the alarm is shown steady with its sound off.
            if ((DateTime.Now.Subtract(tempo_gps).TotalSeconds > 30) && (!simulacao_on))
            {
                radar.lat_txt.text = "--";
                radar.long_txt.text = "--";
                radar.cog_txt.text = "--";
                radar.sog_txt.text = "--";
                radar.mouse_lat.text = "--";
                radar.mouse_long.text = "--";
                GetComponent<AIS_Script>().lat_target.text = "--";
                GetComponent<AIS_Script>().long_target.text = "--";

                if (ack_alarm)
                {
                    alarme_GNSS.SetActive(true);
                    alarme_GNSS.GetComponentInChildren<AudioSource>().enabled = false;
                    GetComponent<AIS_Script>().ais_on = false;
                }
                primeira_ais_alarm = true;
            }
        }

        // The multiplayer server reads what its Server component last received; every other
        // instance reads the TCP client.
        if (GetComponent<Multiplayer_script>().multiplayer_on && GetComponent<Multiplayer_script>().servidor)
        {
            msg_atual = GetComponent<Server>().ultima_msg;
        }
        else
        {
            msg_atual = cliente_tcp.msg;
        }




        // Each source flag lapses after 10 seconds without its sentence, letting own-ship AIS
        // values apply again.
        if (usando_gps)
        {
            if (DateTime.Now.Subtract(tempo_gps).TotalSeconds >= 10)
            {
                usando_gps = false;
            }
        }

        if (usando_hdt)
        {
            if (DateTime.Now.Subtract(tempo_hdt).TotalSeconds >= 10)
            {
                usando_hdt = false;
            }
        }

        if (usando_spd)
        {
            if (DateTime.Now.Subtract(tempo_spd).TotalSeconds >= 10)
            {
                usando_spd = false;
            }
        }

        // Only a non-empty buffer that differs from the last batch is parsed; the same text
        // arriving again is skipped because msg_anterior still holds it.
        if (msg_atual != msg_anterior && msg_atual != "")
        {
            // A buffer may carry several sentences separated by newlines; the full text is saved
            // first because msg_atual is overwritten per line.
            string[] linhas = msg_atual.Split('\n');
            string msg_completa = msg_atual;

            for (int i = 0; i < linhas.Length; i++)
            {
                msg_atual = linhas[i];

                // Each line has its own try, so a malformed line is logged and the following lines
                // still run.
                try
                {
                // A Multiplayer_On sentence turns multiplayer on for this instance; later lines in
                // the same batch already see it on.
                if (msg_atual.Contains("Multiplayer_On"))
                {
                    if (!GetComponent<Multiplayer_script>().multiplayer_on)
                    {
                        GetComponent<Multiplayer_script>().enabled = true;
                        GetComponent<Multiplayer_script>().multiplayer_on = true;
                    }
                }

                

                if (GetComponent<Multiplayer_script>().multiplayer_on)
                {
                    // In multiplayer the decoded first line's value is compared with mmsi_navio: a
                    // match is tagged VDO and handled as own ship, anything else VDM, so each
                    // instance treats its own vessel as own ship.
                    if(msg_atual.Contains("VDM") || msg_atual.Contains("VDO"))
                    {
                        if (Biblioteca_Utilidades.ResolverAISMsg(msg_atual.Split(',')[5]).Split('\n')[0].Split(':')[1] == GetComponent<Multiplayer_script>().mmsi_navio)
                        {
                            msg_atual = msg_atual.Replace("VDM", "VDO");
                        }
                        else
                        {
                            msg_atual = msg_atual.Replace("VDO", "VDM");
                        }
                    }

                    // Only the server applies MTPLAYER commands, split on ';': field 1 command,
                    // field 2 identifier, field 3 value. Example: "MTPLAYER;SOG;123456789;12.5"
                    // sets sog to 12.5 on each matching NPC.
                    if (msg_atual.Contains("MTPLAYER") && GetComponent<Multiplayer_script>().servidor)
                    {
                        string[] msg_separada = msg_atual.Split(';');
                        for (int j = 0; j < navios_npc.Count; j++)
                        {
                            // Containment in either direction matches, so one identifier can
                            // update several ships, and each match is changed.
                            if (navios_npc[j].GetComponent<Ship_Script>().mmsi_txt.Contains(msg_separada[2]) || msg_separada[2].Contains(navios_npc[j].GetComponent<Ship_Script>().mmsi_txt))
                            {
                                if (msg_separada[1].Contains("COG"))
                                {
                                    if (usar_virgula)
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().cog_comando = float.Parse(msg_separada[3].Replace(".", ","));
                                    }
                                    else
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().cog_comando = float.Parse(msg_separada[3].Replace(",", "."));
                                    }

                                }
                                else if (msg_separada[1].Contains("SOG"))
                                {
                                    if (usar_virgula)
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().sog = float.Parse(msg_separada[3].Replace(".", ","));
                                    }
                                    else
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().sog = float.Parse(msg_separada[3].Replace(",", "."));
                                    }
                                }
                                else if (msg_separada[1].Contains("HDG"))
                                {
                                    if (usar_virgula)
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().hdg = float.Parse(msg_separada[3].Replace(".", ","));
                                    }
                                    else
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().hdg = float.Parse(msg_separada[3].Replace(",", "."));
                                    }


                                }
                                else if (msg_separada[1].Contains("ROT"))
                                {
                                    if (usar_virgula)
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().rot = float.Parse(msg_separada[3].Replace(".", ","));
                                    }
                                    else
                                    {
                                        navios_npc[j].GetComponent<Ship_Script>().rot = float.Parse(msg_separada[3].Replace(",", "."));
                                    }
                                }
                                // Every matched command sets rota to −1, the same value criar_npc
                                // stores when no route option matches.
                                navios_npc[j].GetComponent<Ship_Script>().rota = -1;
                            }
                        }
                    }
                }

                // The own ship's AIS report: field 5 is decoded into "Label: value" lines read one
                // at a time.
                if (msg_atual.Contains("VDO"))
                {
                    string[] msg_ais = Biblioteca_Utilidades.ResolverAISMsg(msg_atual.Split(',')[5]).Split('\n');
                    Ship_Script propriedades_navio = navio.GetComponent<Ship_Script>();
                    float graus_W = 0;
                    float graus_S = 0;

                    for (int j = 0; j < msg_ais.Length; j++)
                    {
                        // SOG and COG from AIS apply only while no VTG arrived in the last 10
                        // seconds; the text after ':' up to 'K' or 'º' is parsed.
                        if (msg_ais[j].Contains("SOG"))
                        {
                            if (!usando_spd)
                            {
                                propriedades_navio.sog = float.Parse(msg_ais[j].Split(':')[1].Split('K')[0]);
                            }
                        }
                        else if (msg_ais[j].Contains("COG"))
                        {
                            if (!usando_spd)
                            {
                                propriedades_navio.cog_comando = float.Parse(msg_ais[j].Split(':')[1].Split('º')[0]);

                            }
                        }
                        else if (msg_ais[j].Contains("HDG"))
                        {
                            // AIS heading applies only while no HDT arrived in the last 10
                            // seconds.
                            if (!usando_hdt)
                            {
                                propriedades_navio.hdg = float.Parse(msg_ais[j].Split(':')[1].Split('º')[0]);

                            }
                        }
                        else if (msg_ais[j].Contains("Nome"))
                        {
                            propriedades_navio.nome = msg_ais[j].Split(':')[1].Trim();
                        }

                        else if (msg_ais[j].Contains("Graus Long"))
                        {
                            // Graus Long goes to graus_W and Graus Lat to graus_S, and they are
                            // passed to converter_graus_xz in that order.
                            graus_W = float.Parse(msg_ais[j].Split(':')[1]);
                        }
                        else if (msg_ais[j].Contains("Graus Lat"))
                        {
                            graus_S = float.Parse(msg_ais[j].Split(':')[1]);
                        }

                        // Checked on each decoded line, so the chart is chosen as soon as a
                        // nonzero graus_W is known.
                        if (primeira_msg && graus_W != 0)
                        {
                            descobrir_localidade(graus_W, graus_S);
                            primeira_msg = false;
                        }

                        // Once graus_W is nonzero the position is recomputed on each remaining
                        // line, so the last pass uses whichever graus_S has been read by then.
                        if (graus_W != 0)
                        {
                            float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W, graus_S, lat_base, long_base);
                            if (!usando_solrolio)
                            { 
                                // The chart origin is subtracted and the antenna offset, rotated
                                // by the heading read at the start of the frame, is added.
                                navio.transform.position = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                            }

                            pos_gps = navio.transform.position;
                            // The first fix only seeds pos_gps_anterior; afterwards a jump of more
                            // than 10000 units sets primeira_msg so the next fix picks a chart
                            // again.
                            if (pos_gps_anterior == new Vector3(-1,-1,-1))
                            {
                                pos_gps_anterior = pos_gps;
                            }
                            else
                            {
                                if (Vector3.Distance(pos_gps_anterior,pos_gps) > 10000)
                                {
                                    primeira_msg = true;
                                }
                            }
                            
                            pos_gps_anterior = pos_gps;
                            ultima_msg_pos = DateTime.Now;
                        }
                    }
                }



                else if(msg_atual.Contains("VDM"))
                {
                    string[] msg_ais;
                    // Field 1 is the fragment count. A one-part message decodes field 5 alone; a
                    // multi-part one is joined with the next line's field 5 only when this is
                    // fragment 1 and that line has more than five fields; otherwise msg_ais is
                    // null and nothing is applied.
                    if (msg_atual.Split(',')[1] == "1")
                    {

                        msg_ais = Biblioteca_Utilidades.ResolverAISMsg(msg_atual.Split(',')[5]).Split('\n');
                    }
                    else
                    {
                        if (linhas.Length > i+1)
                        {
                            if (msg_atual.Split(',')[2] == "1")
                            {
                                if (linhas[i + 1].Split(',').Length > 5)
                                {
                                    msg_ais = Biblioteca_Utilidades.ResolverAISMsg(msg_atual.Split(',')[5] + linhas[i + 1].Split(',')[5]).Split('\n');
                                }
                                else
                                {
                                    msg_ais = null;
                                }
                            }
                            else
                            {
                                msg_ais = null;
                            }
                        }
                        else
                        {
                            msg_ais = null;
                        }
                    }

                    if (msg_ais != null)
                    {
                        // Ships are matched by GameObject name, which is set to the first decoded
                        // line; if several match, the last one wins.
                        GameObject navio_procurado = null;
                        for (int j = 0; j < navios_npc.Count; j++)
                        {

                            if (navios_npc[j].name == msg_ais[0])
                            {
                                navio_procurado = navios_npc[j];
                            }
                        }
                        // A report whose second line contains CALL never creates a ship. Other
                        // reports create one at a default 90 by 20, scaled beam/45 and length/315:
                        // 0.444 by 0.286.
                        if (msg_ais.Length > 1 && navio_procurado == null && !msg_ais[1].Contains("CALL"))
                        {
                            navio_procurado = Instantiate(navio_prefab);
                            navios_npc.Add(navio_procurado);
                            navio_procurado.name = msg_ais[0];

                            float comp = 90;
                            float largu = 20;

                            navio_procurado.GetComponent<Ship_Script>().comprimento = comp;
                            navio_procurado.GetComponent<Ship_Script>().largura = largu;
                            navio_procurado.transform.localScale = new Vector3(largu / 45, 1, comp / 315);

                        }
                        // Reports without CALL carry movement: SOG, COG, HDG, MMSI and position
                        // are read from the decoded lines.
                        if (navio_procurado != null && !msg_ais[1].Contains("CALL"))
                        {
                            Ship_Script propriedades_navio = navio_procurado.GetComponent<Ship_Script>();
                            float graus_W = 0;
                            float graus_S = 0;
                            for (int j = 0; j < msg_ais.Length; j++)
                            {
                                if (msg_ais[j].Contains("SOG"))
                                {
                                    propriedades_navio.sog = float.Parse(msg_ais[j].Split(':')[1].Split('K')[0]);
                                }
                                else if (msg_ais[j].Contains("COG"))
                                {
                                    propriedades_navio.cog_comando = float.Parse(msg_ais[j].Split(':')[1].Split('º')[0]);
                                }
                                else if (msg_ais[j].Contains("HDG"))
                                {
                                    propriedades_navio.hdg = float.Parse(msg_ais[j].Split(':')[1].Split('º')[0]);
                                }
                                else if (msg_ais[j].Contains("Graus Long"))
                                {
                                    graus_W = float.Parse(msg_ais[j].Split(':')[1]);
                                }
                                else if (msg_ais[j].Contains("Graus Lat"))
                                {
                                    graus_S = float.Parse(msg_ais[j].Split(':')[1]);
                                }
                                else if (msg_ais[j].Contains("MMSI"))
                                {
                                    propriedades_navio.mmsi_txt = msg_ais[j].Split(':')[1];
                                }

                            }

                            // A zero in either coordinate is taken as no position, so the ship
                            // keeps its place.
                            if (graus_W != 0 && graus_S != 0)
                            {
                                float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W, graus_S, lat_base, long_base);
                                navio_procurado.transform.position = new Vector3(xz[0] - x_origem, navio_procurado.transform.position.y, xz[1] - z_origem);
                                ultima_msg_pos = DateTime.Now;
                                // The stored lat/long text is rebuilt from the new transform;
                                // entry 1 of the result is split on ',' into its two parts.
                                string[] lat_long = Biblioteca_Utilidades.converter_xz_Lat_Long(navio_procurado.transform.position, x_origem, z_origem, lat_base, long_base, seletor_localidade.value);
                                propriedades_navio.lat_txt = lat_long[1].Split(',')[0];
                                propriedades_navio.long_txt = lat_long[1].Split(',')[1];
                                // Any AIS list entry tied to this ship is flagged and refreshed at
                                // once so its panel shows the new values.
                                List<GameObject> ais_list = GetComponent<AIS_Script>().ais_list;
                                for (int j = 0; j < ais_list.Count; j++)
                                {
                                    if (ais_list[j].GetComponent<Click_Alvo_Script>().navio_relacionado == navio_procurado)
                                    {
                                        ais_list[j].GetComponent<Click_Alvo_Script>().att_ais = true;
                                        ais_list[j].GetComponent<Click_Alvo_Script>().att_ais_func();
                                    }
                                }

                            }
                        }
                        else if (navio_procurado != null)
                        {
                            float dimensao_comprimento = 0;
                            float dimensao_largura = 0;
                            Ship_Script propriedades_navio = navio_procurado.GetComponent<Ship_Script>();
                            for (int j = 0; j < msg_ais.Length; j++)
                            {
                                if (msg_ais[j].Contains("IMO"))
                                {
                                    // The name is taken from the text after the label of the decoded
                                    // line just before the IMO line, which relies on the decoder's line order.
                                    propriedades_navio.nome = msg_ais[j - 1].Split(':')[1].Trim();
                                }


                                // Length is the text after the second ':' up to 'B' plus the text
                                // after the third up to 'C'; beam is the fourth up to 'D' plus the
                                // fifth. Example: "100B", "20C", "10D", "12" give length 120 and
                                // beam 22.
                                if (msg_ais[j].Contains("Dimensões"))
                                {
                                    dimensao_comprimento = float.Parse(msg_ais[j].Split(':')[2].Split('B')[0]) + float.Parse(msg_ais[j].Split(':')[3].Split('C')[0]);
                                    dimensao_largura = float.Parse(msg_ais[j].Split(':')[4].Split('D')[0]) + float.Parse(msg_ais[j].Split(':')[5]);

                                }
                            }
                            // The model is rescaled only when both sums are nonzero.
                            if (dimensao_comprimento != 0 && dimensao_largura != 0)
                            {
                                navio_procurado.GetComponent<Ship_Script>().comprimento = dimensao_comprimento;
                                navio_procurado.GetComponent<Ship_Script>().largura = dimensao_largura;
                                navio_procurado.transform.localScale = new Vector3(dimensao_largura / 45, 1, dimensao_comprimento / 315);
                            }
                        }
                    }
                }



                else if (msg_atual.Contains("TMTGT"))
                {
                    // Fields used: 1 id, 2 own-ship flag, 3 length, 4 beam, 6 and 7 coordinates, 8
                    // heading, 9 course, 10 speed, 11 status before '*'.
                    string[] msg_sar = msg_atual.Split(',');

                    if (msg_sar != null)
                    {
                        // Status containing 2 creates a beacon and containing 3 removes one; 2 is
                        // tested first, so a status holding both digits creates.
                        if (msg_sar[11].Split("*")[0].Contains("2"))
                        {
                            for (int j = 0; j < msg_sar.Length; j++)
                            {
                                // On comma systems '.' becomes ',' in every field before any
                                // float.Parse.
                                if (Biblioteca_Utilidades.verificar_separador())
                                {
                                    msg_sar[j] = msg_sar[j].Replace(".", ",");
                                }
                            }

                            // Each status-2 sentence adds a new beacon, even when one with the
                            // same id already exists.
                            GameObject SART = Instantiate(sart_prefab);
                            SART.name = msg_sar[1];
                            SART_list.Add(SART);

                            float graus_W = 0;
                            float graus_S = 0;

                            for (int j = 0; j < msg_sar.Length; j++)
                            {
                                if (j == 6)
                                {
                                    graus_W = float.Parse(msg_sar[j]);
                                }
                                else if(j == 7)
                                {
                                    graus_S = float.Parse(msg_sar[j]);
                                }
                            }
                            if (graus_W != 0 && graus_S != 0)
                            {
                                float[] posicao = Biblioteca_Utilidades.converter_graus_xz(graus_W, graus_S, lat_base, long_base);
                                // Beacons are placed at height 5 in the chart's local frame.
                                SART.transform.position = new Vector3(posicao[0] - x_origem, 5, posicao[1] - z_origem);
                            }
                        }

                        else if (msg_sar[11].Split("*")[0].Contains("3"))
                        {
                            // Code 3 removes every beacon with this id. The loop runs backward, so
                            // a removal never skips the entry that follows.
                            for (int j = SART_list.Count - 1; j >= 0; j--)
                            {
                                if (SART_list[j].name == msg_sar[1])
                                {
                                    Destroy(SART_list[j]);
                                    SART_list.Remove(SART_list[j]);
                                }
                            }
                        }



                        else if (!msg_sar[2].Contains("True"))
                        {
                            // Any other status with field 2 not containing True is an NPC target,
                            // named "MMSI: <id> " with a trailing space so the lookup below finds
                            // it again.
                            for (int j = 0; j < msg_sar.Length; j++)
                            {
                                if (Biblioteca_Utilidades.verificar_separador())
                                {
                                    msg_sar[j] = msg_sar[j].Replace(".", ",");
                                }
                            }
                            GameObject navio_procurado = null;
                            for (int j = 0; j < navios_npc.Count; j++)
                            {

                                if (navios_npc[j].name == "MMSI: " + msg_sar[1] + " ")
                                {
                                    navio_procurado = navios_npc[j];
                                }
                            }
                            if (msg_sar.Length > 1 && navio_procurado == null)
                            {
                                navio_procurado = Instantiate(navio_prefab);
                                navios_npc.Add(navio_procurado);
                                navio_procurado.name = "MMSI: " + msg_sar[1] + " ";
                                navio_procurado.GetComponent<Ship_Script>().mmsi_txt = msg_sar[1];
                                // Length and beam come only from the first sentence for this id;
                                // later ones do not resize the ship.
                                float comp = float.Parse(msg_sar[3]);
                                float largu = float.Parse(msg_sar[4]);
                                navio_procurado.GetComponent<Ship_Script>().comprimento = comp;
                                navio_procurado.GetComponent<Ship_Script>().largura = largu;
                                navio_procurado.transform.localScale = new Vector3(largu / 45, 1, comp / 315);
                            }
                            if (navio_procurado != null)
                            {
                                Ship_Script propriedades_navio = navio_procurado.GetComponent<Ship_Script>();
                                float graus_W = 0;
                                float graus_S = 0;
                                // Index mapping: 10 speed, 9 course, 8 heading, 6 and 7 the
                                // coordinates passed to converter_graus_xz.
                                for (int j = 0; j < msg_sar.Length; j++)
                                {
                                    if (j == 10)
                                    {
                                        propriedades_navio.sog = float.Parse(msg_sar[j]);
                                    }
                                    else if (j == 9)
                                    {
                                        propriedades_navio.cog_comando = float.Parse(msg_sar[j]);
                                    }

                                    else if (j == 8)
                                    {
                                        propriedades_navio.hdg = float.Parse(msg_sar[j]);
                                    }
                                    else if (j == 6)
                                    {
                                        graus_W = float.Parse(msg_sar[j]);
                                    }
                                    else if (j == 7)
                                    {
                                        graus_S = float.Parse(msg_sar[j]);
                                    }

                                }

                                if (graus_W != 0 && graus_S != 0)
                                {
                                    float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W, graus_S, lat_base, long_base);
                                    navio_procurado.transform.position = new Vector3(xz[0] - x_origem, navio_procurado.transform.position.y, xz[1] - z_origem);
                                    ultima_msg_pos = DateTime.Now;
                                    string[] lat_long = Biblioteca_Utilidades.converter_xz_Lat_Long(navio_procurado.transform.position, x_origem, z_origem, lat_base, long_base, seletor_localidade.value);
                                    propriedades_navio.lat_txt = lat_long[1].Split(',')[0];
                                    propriedades_navio.long_txt = lat_long[1].Split(',')[1];
                                    List<GameObject> ais_list = GetComponent<AIS_Script>().ais_list;
                                    for (int j = 0; j < ais_list.Count; j++)
                                    {
                                        if (ais_list[j].GetComponent<Click_Alvo_Script>().navio_relacionado == navio_procurado)
                                        {
                                            ais_list[j].GetComponent<Click_Alvo_Script>().att_ais = true;
                                            ais_list[j].GetComponent<Click_Alvo_Script>().att_ais_func();
                                        }
                                    }

                                }
                                // Status containing 1 marks the target as having AIS; any other
                                // status clears it.
                                if (msg_sar[11].Split("*")[0].Contains("1"))
                                {
                                    propriedades_navio.ais_existe = true;
                                }
                                else
                                {
                                    propriedades_navio.ais_existe = false;
                                }
                            }


                        }

                        else //Pegar GPS do TMTGT da Solrolio
                        {
                            // Field 2 containing True describes the own ship: size goes to
                            // Ship_Script, the outline and the LOA/beam inputs, and
                            // usando_solrolio is set so other fixes stop moving the ship.
                            for (int j = 0; j < msg_sar.Length; j++)
                            {
                                if (Biblioteca_Utilidades.verificar_separador())
                                {
                                    msg_sar[j] = msg_sar[j].Replace(".", ",");
                                }
                            }
                            float comp = float.Parse(msg_sar[3]);
                            float largu = float.Parse(msg_sar[4]);
                            navio.GetComponent<Ship_Script>().comprimento = comp;
                            navio.GetComponent<Ship_Script>().largura = largu;
                            // The outline uses a /10 scale unlike the /45 and /315 of NPC models:
                            // 180 by 30 gives 3 by 18.
                            contorno_navio.transform.localScale = new Vector3(largu / 10, 1, comp / 10);
                            loa_input.text = comp.ToString();
                            beam_input.text = largu.ToString();
                            usando_solrolio = true;


                            // This branch always moves the ship, applying the same antenna offset
                            // as GGA.
                            float graus_W = float.Parse(msg_sar[6]);
                            float graus_S = float.Parse(msg_sar[7]);
                            float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W, graus_S, lat_base, long_base);

                            navio.transform.position = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                            
                        }
                    }

                }



                else if (msg_atual.Contains("GGA"))
                {
                    // GGA fields 2 and 4 hold ddmm.mmmm values that become graus_W and graus_S.
                    string[] msg_gps = msg_atual.Split(',');

                    for (int j = 0; j < msg_gps.Length; j++)
                    {
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            msg_gps[j] = msg_gps[j].Replace(".", ",");
                        }
                    }

                    // Degrees are the integer part of value/100; the remainder times 100 is
                    // minutes, divided by 60. Example: 2251.6465 gives 22 + 51.6465/60 = 22.86078.
                    float graus_W_parte_inteira = Mathf.Floor(Mathf.Abs(float.Parse(msg_gps[2]) / 100));
                    float graus_W_menos_inteiro = 0;
                    // With 0 whole degrees the modulo would be by zero, so the fraction is used
                    // directly: 0030.0 gives 0 + 30/60 = 0.5.
                    if (graus_W_parte_inteira != 0)
                    {
                        graus_W_menos_inteiro = (float.Parse(msg_gps[2]) / 100) % graus_W_parte_inteira;
                    }
                    else
                    {
                        graus_W_menos_inteiro = Mathf.Abs(float.Parse(msg_gps[2]) / 100);
                    }
                    graus_W_parte_inteira = graus_W_parte_inteira + ((graus_W_menos_inteiro * 100) / 60);

                    // Field 4 goes through the same degrees-and-minutes conversion.
                    float graus_S_parte_inteira = Mathf.Floor(Mathf.Abs(float.Parse(msg_gps[4]) / 100));
                    float graus_S_menos_inteiro = ((float.Parse(msg_gps[4]) / 100) % graus_S_parte_inteira);
                    graus_S_parte_inteira = graus_S_parte_inteira + ((graus_S_menos_inteiro * 100) / 60);

                    // The first fix also chooses the chart before converting, so lat_base,
                    // long_base and the origin match the place.
                    if (primeira_msg && graus_W_parte_inteira != 0)
                    {
                        descobrir_localidade(graus_W_parte_inteira, graus_S_parte_inteira);
                        primeira_msg = false;
                    }

                    float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W_parte_inteira, graus_S_parte_inteira, lat_base, long_base);
                    if (!usando_solrolio)
                    {
                        navio.transform.position = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                    }
                    
                    // pos_gps is kept up to date even when usando_solrolio blocks the ship move,
                    // so other code still sees the GNSS position.
                    pos_gps = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                    // Marks GNSS live and restarts both the 10-second flag and the 30-second alarm
                    // timer.
                    ultima_msg_pos = DateTime.Now;
                    usando_gps = true;
                    tempo_gps = System.DateTime.Now;
                    
                }
                else if (msg_atual.Contains("GLL"))
                {
                    // GLL carries the same ddmm.mmmm values in fields 1 and 3 and is converted the
                    // same way.
                    string[] msg_gps = msg_atual.Split(',');
                    if (usar_virgula)
                    {
                        for (int j = 0; j < msg_gps.Length; j++)
                        {
                            if (Biblioteca_Utilidades.verificar_separador())
                            {
                                msg_gps[j] = msg_gps[j].Replace(".", ",");
                            }
                        }
                    }
                    float graus_W_parte_inteira = Mathf.Floor(Mathf.Abs(float.Parse(msg_gps[1]) / 100));
                    float graus_W_menos_inteiro = 0;
                    if (graus_W_parte_inteira != 0)
                    {
                        graus_W_menos_inteiro = (float.Parse(msg_gps[1]) / 100) % graus_W_parte_inteira;
                    }
                    else
                    {
                        graus_W_menos_inteiro = Mathf.Abs(float.Parse(msg_gps[1]) / 100);
                    }
                    graus_W_parte_inteira = graus_W_parte_inteira + ((graus_W_menos_inteiro * 100) / 60);

                    float graus_S_parte_inteira = Mathf.Floor(Mathf.Abs(float.Parse(msg_gps[3]) / 100));
                    float graus_S_menos_inteiro = ((float.Parse(msg_gps[3]) / 100) % graus_S_parte_inteira);
                    graus_S_parte_inteira = graus_S_parte_inteira + ((graus_S_menos_inteiro * 100) / 60);

                    if (primeira_msg && graus_W_parte_inteira != 0)
                    {
                        descobrir_localidade(graus_W_parte_inteira, graus_S_parte_inteira);
                        primeira_msg = false;
                    }

                    float[] xz = Biblioteca_Utilidades.converter_graus_xz(graus_W_parte_inteira, graus_S_parte_inteira, lat_base, long_base);
                    if (!usando_solrolio)
                    {
                        navio.transform.position = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                    }
                    

                    pos_gps = new Vector3(xz[0] - x_origem + pos_antena_x * cos_hdg + pos_antena_z * sen_hdg, navio.transform.position.y, xz[1] - z_origem + pos_antena_z * cos_hdg + pos_antena_x * (-sen_hdg));
                    ultima_msg_pos = DateTime.Now;
                    usando_gps = true;
                    tempo_gps = System.DateTime.Now;

                }
                else if (msg_atual.Contains("VTG"))
                {
                    // VTG field 5 is speed and field 6 its unit: a unit containing k is multiplied
                    // by 0.539957, km/h to knots, one containing n is used as is, and any other
                    // unit leaves sog unchanged.
                    string[] msg_spd = msg_atual.Split(',');
                    Ship_Script propriedades_navio = navio.GetComponent<Ship_Script>();
                    for (int j = 0; j < msg_spd.Length; j++)
                    {
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            msg_spd[j] = msg_spd[j].Replace(".", ",");
                        }
                    }

                    if (msg_spd[6].ToLower().Contains("k"))
                    {
                        float sog = 0;
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            sog = float.Parse(msg_spd[5].Replace(".", ",")) * 0.539957f;
                        }
                        else
                        {
                            sog = float.Parse(msg_spd[5].Replace(",", ".")) * 0.539957f;
                        }

                        propriedades_navio.sog = sog;
                    }
                    else if (msg_spd[6].ToLower().Contains("n"))
                    {
                        float sog = 0;
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            sog = float.Parse(msg_spd[5].Replace(".", ","));
                        }
                        else
                        {
                            sog = float.Parse(msg_spd[5].Replace(",", "."));
                        }
                        propriedades_navio.sog = sog;
                    }

                    // Field 1 is taken as course only when field 2 contains t.
                    if (msg_spd[2].ToLower().Contains("t"))
                    {
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            propriedades_navio.cog_comando = float.Parse(msg_spd[1].Replace(".", ","));
                        }
                        else
                        {
                            propriedades_navio.cog_comando = float.Parse(msg_spd[1].Replace(",", ". "));
                        }
                    }
                    // Marking VTG live blocks own-ship AIS SOG and COG for the next 10 seconds.
                    usando_spd = true;
                    tempo_spd = System.DateTime.Now;
                    

                }
                else if (msg_atual.Contains("HDT"))
                {
                    // Heading is field 1; it is accepted when field 2 contains t or lacks m, so an
                    // empty unit field is accepted too.
                    string[] msg_hdt = msg_atual.Split(',');
                    Ship_Script propriedades_navio = navio.GetComponent<Ship_Script>();
                    for (int j = 0; j < msg_hdt.Length; j++)
                    {
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            msg_hdt[j] = msg_hdt[j].Replace(".", ",");
                        }
                    }
                    if (msg_hdt[2].ToLower().Contains("t") || !msg_hdt[2].ToLower().Contains("m"))
                    {
                        if (Biblioteca_Utilidades.verificar_separador())
                        {
                            propriedades_navio.hdg = float.Parse(msg_hdt[1].Replace(".", ","));
                        }
                        else
                        {
                            propriedades_navio.hdg = float.Parse(msg_hdt[1].Replace(",", "."));
                        }
                    }
                    // Marking HDT live blocks own-ship AIS heading for the next 10 seconds.
                    usando_hdt = true;
                    tempo_hdt = System.DateTime.Now;

                }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    // Only format, index and overflow errors are caught here; any other exception
                    // leaves Update.
                    Debug.LogWarning(e.Message);
                }
                
            }

            // Both sources are cleared after the batch, so the next frame sees empty text until
            // new data arrives.
            msg_anterior = msg_completa;

            cliente_tcp.msg = "";
            if (GetComponent<Multiplayer_script>().multiplayer_on && GetComponent<Multiplayer_script>().servidor)
            {
                GetComponent<Server>().ultima_msg = "";
            }
        }

        // The second client carries sea and rain: R-SEA sets waves and RRAIN sets rain times 3,
        // each from field 1 before '*'. Example: "RRAIN,2.5*..." gives chuva_selecionada 7.5.
        if (chuva_wave.usando_cliente)
        {
            if (chuva_wave.msg != "")
            {
                string[] msg_chuva_wave = chuva_wave.msg.Split(',');

                if (usar_virgula)
                {
                    for (int i = 0; i < msg_chuva_wave.Length; i++)
                    {
                        msg_chuva_wave[i] = msg_chuva_wave[i].Replace(".", ",");
                    }
                }
                try
                {
                    if (chuva_wave.msg.Contains("R-SEA"))
                    {
                        GetComponent<Raycast_Radar_Script>().waves = float.Parse(msg_chuva_wave[1].Split('*')[0]);
                    }
                    else if (chuva_wave.msg.Contains("RRAIN"))
                    {
                        GetComponent<Raycast_Radar_Script>().chuva_selecionada = float.Parse(msg_chuva_wave[1].Split('*')[0])*3;
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Debug.LogWarning(e.Message);
                }
                // The message is cleared even after a parse failure, so a bad message is not
                // retried every frame.
                chuva_wave.msg = "";
            }
        }
        Ship_Script propriedades = navio.GetComponent<Ship_Script>();

        // A click plays each time the whole-degree heading changes while sound is on; with sound
        // off hdg_anterior is not updated, so switching sound on can give one click.
        if (Mathf.Floor(propriedades.hdg) != hdg_anterior && sound_on.isOn)
        {
            click_hdt.Play();
            hdg_anterior = Mathf.Floor(propriedades.hdg);
        }
        

    }

    /// <summary>
    /// Switches chart for dropdown index valor: hides all sixteen charts, sets lat_base/long_base,
    /// sets x_origem/z_origem to the chart's reference point and shows that chart.
    /// </summary>
    public void alterar_localidade(int valor)
    {
        carta_nautica_amazonas.SetActive(false);
        carta_nautica_rio.SetActive(false);
        carta_santarem.SetActive(false);
        carta_trombetas.SetActive(false);
        carta_munguba.SetActive(false);
        carta_itaocatiara.SetActive(false);
        carta_santana.SetActive(false);
        carta_acu.SetActive(false);
        carta_nautica_sepetiba.SetActive(false);
        carta_nautica_Sao_luiz.SetActive(false);
        carta_sao_sebastiao.SetActive(false);
        carta_macaco_prego.SetActive(false);
        carta_parana_mocambo.SetActive(false);
        carta_chibatao.SetActive(false);
        carta_coari.SetActive(false);
        carta_obidos.SetActive(false);

        // Zero stands for not found in config.txt; each branch then computes the scale from its
        // chart latitude.
        lat_base = 0;
        long_base = 0;

        // A config.txt line containing the selected option's text gives the scale after ':', split
        // on ',': first part long_base, second lat_base. Example: "Place: 1843.2,1842.6" gives
        // long_base 1843.2 and lat_base 1842.6. Decimals must use '.', since ',' separates the
        // pair; a later matching line overwrites an earlier one.
        string[] infos = Biblioteca_Utilidades.abrir_txt("config.txt");
        for (int j = 0; j < infos.Length; j++)
        {
            if (infos[j].Contains(seletor_localidade.options[seletor_localidade.value].text))
            {
                if (Biblioteca_Utilidades.verificar_separador())
                {
                    lat_base = float.Parse(infos[j].Split(':')[1].Split(',')[1].Replace(".", ","));
                    long_base = float.Parse(infos[j].Split(':')[1].Split(',')[0].Replace(".", ","));
                }
                else
                {
                    lat_base = float.Parse(infos[j].Split(':')[1].Split(',')[1]);
                    long_base = float.Parse(infos[j].Split(':')[1].Split(',')[0]);
                }

            }

        }
        // In simulation mode indexes 4 to 10 become 9 to 15, so simulation's list reaches the
        // later charts from those positions; 0 to 3 keep their meaning.
        if (GetComponent<Raycast_Radar_Script>().modo_simulacao.isOn)
        {
            // The checks are one else-if chain, so each value is remapped once: 4 becomes 9 and
            // stays 9.
            if (valor == 4)
            {
                valor = 9;
            }
            else if (valor == 5)
            {
                valor = 10;
            }
            else if (valor == 6)
            {
                valor = 11;
            }
            else if (valor == 7)
            {
                valor = 12;
            }
            else if (valor == 8)
            {
                valor = 13;
            }
            else if (valor == 9)
            {
                valor = 14;
            }
            else if (valor == 10)
            {
                valor = 15;
            }
        }


        // Index 0 uses the same scale series as the other branches with fixed angle arguments and
        // a fixed origin, and places carta_nautica_rio at its own point relative to that origin.
        if (valor == 0)
        {
            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(-0.7979916f) + 1.175f * Mathf.Cos(-1.5959831f)) / 60;
                long_base = (111412.84f * Mathf.Cos(-0.3989958f) - 93.5f * Mathf.Cos(-1.1969873f)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(-22.860775f, -43.160095f, lat_base, long_base);
            float[] xz_carta_rio = Biblioteca_Utilidades.converter_graus_xz(-23.091667f, -43.318333f, lat_base, long_base);
            x_origem = xz[0];
            z_origem = xz[1];
            carta_nautica_rio.transform.position = new Vector3(xz_carta_rio[0] - xz[0], 2, xz_carta_rio[1] - xz[1]);
            carta_nautica_rio.SetActive(true);
        }
        else if (valor == 1)
        {
            float latitude_carta = -2.171903f;
            float longitude_carta = -56.10557f;

            if (lat_base == 0)
            {
                // Standard metres-per-degree series for latitude and longitude at the chart
                // latitude, divided by 60, giving metres per minute of arc.
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];
            // carta_nautica_amazonas is put at world zero; of the later charts only
            // carta_trombetas is moved here, the rest keep their scene positions.
            carta_nautica_amazonas.transform.position = new Vector3(0, 2, 0);
            carta_nautica_amazonas.SetActive(true);
        }
        else if (valor == 2)
        {
            float latitude_carta = -2.414151f;
            float longitude_carta = -54.73663f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            // The chart's reference point becomes the origin, so the chart itself sits at world
            // zero in local coordinates.
            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_santarem.SetActive(true);
        }
        else if (valor == 3)
        {
            float latitude_carta = -1.4601957f;
            float longitude_carta = -56.380463f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);
            x_origem = xz[0];
            z_origem = xz[1];
            carta_trombetas.transform.position = new Vector3(0, 2, 0);
            carta_trombetas.SetActive(true);
        }
        else if (valor == 4)
        {
            // Each remaining branch repeats the pattern with its own reference latitude and
            // longitude and its own chart.
            float latitude_carta = -3.1554804f;
            float longitude_carta = -58.432365f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];
            carta_itaocatiara.SetActive(true);
        }
        else if (valor == 5)
        {
            float latitude_carta = -0.91868335f;
            float longitude_carta = -52.424103f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_munguba.SetActive(true);
        }
        else if (valor == 6)
        {
            float latitude_carta = -0.061177056f;
            float longitude_carta = -51.16876f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_santana.SetActive(true);
        }
        else if (valor == 7)
        {
            float latitude_carta = -21.835033f;
            float longitude_carta = -40.986378f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_acu.SetActive(true);
        }
        else if (valor == 8)
        {
            float latitude_carta = -22.981497f;
            float longitude_carta = -43.911724f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_nautica_sepetiba.SetActive(true);
        }
        else if (valor == 9)
        {
            float latitude_carta = -2.563885f;
            float longitude_carta = -44.37937f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_nautica_Sao_luiz.SetActive(true);
        }
        else if (valor == 10)
        {
            float latitude_carta = -23.800024f;
            float longitude_carta = -45.384087f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_sao_sebastiao.SetActive(true);
        }
        else if (valor == 11)
        {
            float latitude_carta = -2.501019f;
            float longitude_carta = -57.28095f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_parana_mocambo.SetActive(true);
        }
        else if (valor == 12)
        {
            float latitude_carta = -5.385041f;
            float longitude_carta = -60.74412f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_macaco_prego.SetActive(true);
        }
        else if (valor == 13)
        {
            float latitude_carta = -3.163104f;
            float longitude_carta = -59.988903f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_chibatao.SetActive(true);
        }
        else if (valor == 14)
        {
            float latitude_carta = -3.94657f;
            float longitude_carta = -63.15863f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_coari.SetActive(true);
        }
        else if (valor == 15)
        {
            float latitude_carta = -1.914258f;
            float longitude_carta = -55.567657f;

            if (lat_base == 0)
            {
                lat_base = (111132.95f - 559.822f * Mathf.Cos(2 * latitude_carta * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * latitude_carta * Mathf.Deg2Rad)) / 60;
                long_base = (111412.84f * Mathf.Cos(latitude_carta * Mathf.Deg2Rad) - 93.5f * Mathf.Cos(3 * latitude_carta * Mathf.Deg2Rad)) / 60;
            }

            float[] xz = Biblioteca_Utilidades.converter_graus_xz(latitude_carta, longitude_carta, lat_base, long_base);

            x_origem = xz[0];
            z_origem = xz[1];

            carta_obidos.SetActive(true);
        }

        // The chosen scale is pushed to the radar script and shown in the inputs with '.' as
        // decimal, whatever the culture.
        GetComponent<Raycast_Radar_Script>().lat_base = lat_base;
        GetComponent<Raycast_Radar_Script>().long_base = long_base;
        latbase_input.text = lat_base.ToString().Replace(",",".");
        longbase_input.text = long_base.ToString().Replace(",", ".");
    }

    /// <summary>
    /// Picks the nearest of sixteen fixed places to the first fix and selects it in the dropdown;
    /// setting value raises the dropdown's change event when the index differs.
    /// </summary>
    public void descobrir_localidade(float lat_inicial, float long_inicial)
    {
        float[] latitudes_lugares = new float[]{ -23.091667f, -2.171903f, -2.414151f, -1.4601957f, -3.1554804f, -0.91868335f, -0.061177056f, -21.810791f, -22.981497f, -2.563885f, -23.800024f, -2.501019f, -5.385041f, -3.163104f, -3.94657f, -1.914258f };
        float[] longitudes_lugares = new float[]{ -43.160095f, -56.10557f, -54.73663f, -56.380463f, -58.432365f, -52.424103f, -51.16876f, -40.97711f, -43.911724f, -44.37937f, -45.384087f, -57.28095f, -60.74412f, -59.988903f, -63.15863f, -55.567657f };

        float menor_diff = 0;
        int index = -1;

        // The fix and every place are converted with the same fixed scale of 1852 on both axes,
        // independent of the active chart.
        float[] xz_inicial = Biblioteca_Utilidades.converter_graus_xz(lat_inicial, long_inicial, 1852, 1852);

        for (int i = 0; i < latitudes_lugares.Length; i++)
        {
            float[] xz_lugar = Biblioteca_Utilidades.converter_graus_xz(latitudes_lugares[i], longitudes_lugares[i], 1852, 1852);

            // Distance is the sum of absolute x and z differences, enough to rank places.
            float diff = Mathf.Abs(xz_lugar[0] - xz_inicial[0]) + Mathf.Abs(xz_lugar[1] - xz_inicial[1]);
            // menor_diff of 0 means no candidate yet, so the first place always sets index and
            // later ones replace it only when strictly closer.
            if (menor_diff == 0 || diff < menor_diff)
            {
                menor_diff = diff;
                index = i;
                // The log reads option i, so the dropdown needs at least sixteen options.
                Debug.Log(diff + ";" + seletor_localidade.options[i].text);
            }
        }


        seletor_localidade.value = index;
    }

    /// <summary>
    /// Sets the antenna x offset from input text and writes the text to index 4 of version.txt,
    /// which Start reads on the next run.
    /// </summary>
    public void setar_pos_antena_x(string valor)
    {
        if (usar_virgula)
        {
            pos_antena_x = float.Parse(valor.Replace(".", ","));
        }
        else
        {
            pos_antena_x = float.Parse(valor.Replace(",", "."));
        }
        string[] valores = Biblioteca_Utilidades.abrir_txt("version.txt");
        // The text is stored as typed, not the parsed float; Start accepts either separator when
        // it reads it back.
        valores[4] = valor;
        System.IO.File.WriteAllLines("version.txt", valores);
    }

    /// <summary>
    /// Same as the x setter, for the z offset at index 5 of version.txt.
    /// </summary>
    public void setar_pos_antena_z(string valor)
    {

        if (usar_virgula)
        {
            pos_antena_z = float.Parse(valor.Replace(".", ","));
        }
        else
        {
            pos_antena_z = float.Parse(valor.Replace(",", "."));
        }
        string[] valores = Biblioteca_Utilidades.abrir_txt("version.txt");
        valores[5] = valor;
        System.IO.File.WriteAllLines("version.txt", valores);
    }

    /// <summary>
    /// Builds a simulated NPC from "name;mmsi;length;beam;course;speed;heading;route;ais". Example:
    /// "Alpha;123;150;25;90;10;90;Route A;True" gives a 150 by 25 ship on course 90 at 10.
    /// </summary>
    public void criar_npc(string infos_navio)
    {
        string[] infos = infos_navio.Split(';');
        GameObject ship = Instantiate(navio_prefab);
        navios_npc.Add(ship);
        ship.name = infos[0];
        ship.GetComponent<Ship_Script>().nome = infos[0];
        ship.GetComponent<Ship_Script>().mmsi_txt = infos[1];
        // Position comes from Ajuste_Simulacao.pos_atual, which is reset to zero at the end so the
        // next ship needs a fresh pick.
        ship.transform.position = GetComponent<Ajuste_Simulacao>().pos_atual;
        // Length and beam go through int.Parse, so "150.5" throws a FormatException.
        float comprimento = int.Parse(infos[2]);
        float largura = int.Parse(infos[3]);
        ship.GetComponent<Ship_Script>().cog = float.Parse(infos[4]);
        ship.GetComponent<Ship_Script>().cog_comando = float.Parse(infos[4]);
        ship.GetComponent<Ship_Script>().sog = float.Parse(infos[5]);
        ship.GetComponent<Ship_Script>().hdg = float.Parse(infos[6]);

        TMP_Dropdown rotas = GetComponent<Ajuste_Simulacao>().rotas_dropdown;

        // The route is the last option whose text equals field 7; with no match rota stays −1.
        int rota_ship = -1;
        for (int i = 0; i < rotas.options.Count; i++)
        {
            if (infos[7] == rotas.options[i].text)
            {
                rota_ship = i;
            }
        }

        ship.GetComponent<Ship_Script>().rota = rota_ship;

        // Only the exact text "False" clears ais_existe; anything else keeps the prefab's value.
        if (infos[8] == "False")
        {
            ship.GetComponent<Ship_Script>().ais_existe = false;
        }

        ship.GetComponent<Ship_Script>().comprimento = comprimento;
        ship.GetComponent<Ship_Script>().largura = largura;
        ship.transform.localScale = new Vector3(largura / 45, 1, comprimento / 315);
        ship.GetComponent<Ship_Script>().modo_simulacao = true;

        GetComponent<Ajuste_Simulacao>().pos_atual = Vector3.zero;
        
    }

    /// <summary>
    /// Applies the same text format to the NPC at index npc. Unlike criar_npc it sets cog_comando
    /// but not cog, rescales the model without storing comprimento/largura, and only ever sets
    /// ais_existe to false.
    /// </summary>
    public void editar_npc(int npc, string infos_navio)
    {
        string[] infos = infos_navio.Split(';');
        GameObject ship = navios_npc[npc];
        ship.name = infos[0];
        ship.GetComponent<Ship_Script>().nome = infos[0];
        ship.GetComponent<Ship_Script>().mmsi_txt = infos[1];
        ship.transform.position = GetComponent<Ajuste_Simulacao>().pos_atual;
        float comprimento = int.Parse(infos[2]);
        float largura = int.Parse(infos[3]); 
        ship.GetComponent<Ship_Script>().cog_comando = float.Parse(infos[4]);
        ship.GetComponent<Ship_Script>().sog = float.Parse(infos[5]);
        ship.GetComponent<Ship_Script>().hdg = float.Parse(infos[6]);

        TMP_Dropdown rotas = GetComponent<Ajuste_Simulacao>().rotas_dropdown;

        int rota_ship = -1;
        for (int i = 0; i < rotas.options.Count; i++)
        {
            if (infos[7] == rotas.options[i].text)
            {
                rota_ship = i;
            }
        }

        ship.GetComponent<Ship_Script>().rota = rota_ship;

        if (infos[8] == "False")
        {
            ship.GetComponent<Ship_Script>().ais_existe = false;
        }
        ship.transform.localScale = new Vector3(largura / 45, 1, comprimento / 315);

        GetComponent<Ajuste_Simulacao>().pos_atual = Vector3.zero;
    }

    /// <summary>
    /// The outline length is LOA/10 on z: 180 becomes 18.
    /// </summary>
    public void set_ownship_loa(string valor)
    {
        if (usar_virgula)
        {
            contorno_navio.transform.localScale = new Vector3(contorno_navio.transform.localScale.x,contorno_navio.transform.localScale.y, float.Parse(valor.Replace(".", ",")) / 10);
        }
        else
        {
            contorno_navio.transform.localScale = new Vector3(contorno_navio.transform.localScale.x, contorno_navio.transform.localScale.y, float.Parse(valor.Replace(",", ".")) / 10);
        }
        // Flags a material re-pick and makes ativou_carta disagree with the toggle, so Update
        // recolours the outline after the material may have changed.
        mudou_escala = true;
        ativou_carta = !carta_toggle.isOn;
    }

    /// <summary>
    /// The outline beam is the value/10 on x: 30 becomes 3.
    /// </summary>
    public void set_ownship_beam(string valor)
    {
        if (usar_virgula)
        {
            contorno_navio.transform.localScale = new Vector3(float.Parse(valor.Replace(".", ",")) / 10, contorno_navio.transform.localScale.y, contorno_navio.transform.localScale.z);
        }
        else
        {
            contorno_navio.transform.localScale = new Vector3(float.Parse(valor.Replace(",", ".")) / 10, contorno_navio.transform.localScale.y, contorno_navio.transform.localScale.z);
        }
        mudou_escala = true;
        ativou_carta = !carta_toggle.isOn;
    }

    /// <summary>
    /// Destroys every NPC with its velocity line and the AIS list entry at the same index, then
    /// every alvo_list entry, then resets the radar visuals.
    /// </summary>
    public void resetar_radar()
    {
        // Loops run backward so Remove never shifts an entry not yet visited; ais_list must hold
        // an entry at each NPC index.
        for (int i = navios_npc.Count - 1; i >= 0; i--)
        {
            try
            {
                // A missing velocity line is ignored by the empty catch, so the ship itself is
                // still destroyed.
                Destroy(navios_npc[i].GetComponent<Ship_Script>().vel_line_ais.gameObject);
            }
            catch { }
            Destroy(navios_npc[i]);
            navios_npc.Remove(navios_npc[i]);
            Destroy(GetComponent<AIS_Script>().ais_list[i]);
            GetComponent<AIS_Script>().ais_list.Remove(GetComponent<AIS_Script>().ais_list[i]);
        }

        // Other targets are cleared the same way, each with its velocity line.
        for (int i = GetComponent<AIS_Script>().alvo_list.Count - 1; i >= 0; i--)
        {
            try
            {
                Destroy(GetComponent<AIS_Script>().alvo_list[i].GetComponent<Ship_Script>().vel_line_ais.gameObject);
            }
            catch { }
            Destroy(GetComponent<AIS_Script>().alvo_list[i]);
            GetComponent<AIS_Script>().alvo_list.Remove(GetComponent<AIS_Script>().alvo_list[i]);   
        }

        GetComponent<Raycast_Radar_Script>().resetar_visual();
    }

    /// <summary>
    /// Acknowledges the GNSS alarm: Update then shows it steady and silent, and clears the
    /// acknowledgement once a fresh fix arrives.
    /// </summary>
    public void ack_alarm_func()
    {
        ack_alarm = true;
    }
}
