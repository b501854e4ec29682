/*
 * Drives the radar's AIS overlay. Each frame it keeps one screen marker per simulated ship in
 * Geolocalidade_Script.navios_npc and places each marker in screen space from its stored position.
 * A double click or a long press inside radar range drops a numbered manual target. Two info
 * tables, one for the selected AIS marker and one for the selected manual target, are refilled
 * through preencher_tabela, which finds a marker by MMSI, formats position, course, speed,
 * distance and bearing, and estimates CPA and TCPA by stepping both ships minute by minute. The
 * toggle methods flip display flags and their button labels, and Update applies the AIS, name and
 * true/relative flags to markers and ships every frame.
 */
using System;
using System.Collections.Generic;
using Biblioteca_TALVATEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class AIS_Script : MonoBehaviour
{
    /// <summary>
    /// Marker i is paired with ship i of Geolocalidade_Script.navios_npc. Update relies on that
    /// shared order, and preencher_tabela removes from both lists together to keep it.
    /// </summary>
    public List<GameObject> ais_list = new List<GameObject>();
    /// <summary>
    /// Manual targets created by double click. Destroyed entries become null and are pruned in
    /// Update.
    /// </summary>
    public List<GameObject> alvo_list = new List<GameObject>();
    public GameObject ais_prefab;
    public GameObject click_prefab;
    public GameObject ais_parent;
    public GameObject ownship;
    public GameObject vel_ref;
    public GameObject referencia;
    public Camera main_camera;
    /// <summary>
    /// Most recently created manual target.
    /// </summary>
    private GameObject alvo_atual;

    //text_bot
    public TextMeshProUGUI vetor_vel_text;
    public TextMeshProUGUI ais_on_txt;
    public TextMeshProUGUI ais_name_txt;

    //text_tabela_alvo
    public TextMeshProUGUI nome_target;
    public TextMeshProUGUI lat_target;
    public TextMeshProUGUI long_target;
    public TextMeshProUGUI cog_target;
    public TextMeshProUGUI sog_target;
    public TextMeshProUGUI hdg_target;
    public TextMeshProUGUI brg_target;
    public TextMeshProUGUI dist_target;
    public TextMeshProUGUI cpa_target;
    public TextMeshProUGUI tcpa_target;

    //text_tabela_ais
    public TextMeshProUGUI nome_ais;
    public TextMeshProUGUI lat_ais;
    public TextMeshProUGUI long_ais;
    public TextMeshProUGUI cog_ais;
    public TextMeshProUGUI sog_ais;
    public TextMeshProUGUI hdg_ais;
    public TextMeshProUGUI brg_ais;
    public TextMeshProUGUI dist_ais;
    public TextMeshProUGUI cpa_ais;
    public TextMeshProUGUI tcpa_ais;

    public TextMeshProUGUI ais_vetor_txt;

    /// <summary>
    /// When false, Update marks every AIS ship as relativo; when true, it clears that flag.
    /// </summary>
    public bool true_mode = true;
    public bool ais_on = true;
    public bool ais_name_on = true;
    public bool vector_ais_on = true;

    //tempo
    private float tempo_vel;

    //Click
    public bool clicou;
    /// <summary>
    /// clicou marks a press that may still become a double click or long press. click_duplo is
    /// raised when it does and is cleared as soon as the target is placed.
    /// </summary>
    public bool click_duplo;
    /// <summary>
    /// Time of the last left-button press, compared against the 0.3 s and 2.5 s windows in Update.
    /// </summary>
    private DateTime tempo_click;
    private DateTime tempo_alvo;

    /// <summary>
    /// Markers currently shown in the AIS and target tables. Update refreshes each one every frame
    /// and resets its table when it is null or destroyed.
    /// </summary>
    private GameObject ultimo_clicado_ais;
    private GameObject ultimo_clicado_target;

    /// <summary>
    /// Last refresh time per table. preencher_tabela skips a repeated request for the same marker
    /// until more than 2 seconds have passed.
    /// </summary>
    private DateTime atualizar_cpa_ais;
    private DateTime atualizar_cpa_target;

    //numero alvos;
    int total_alvos;

    // Start is called before the first frame update
    void Start()
    {
        // Camera and own ship are taken from the radar component on this GameObject, so both must
        // be set there before Update first runs.
        main_camera = GetComponent<Raycast_Radar_Script>().main_camera;
        ownship = GetComponent<Raycast_Radar_Script>().navio;
        // With both timers starting now, a first selection still fills its table at once, because
        // the same-marker check fails for a marker that was not shown before.
        atualizar_cpa_ais = DateTime.Now;
        atualizar_cpa_target = DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        // Unity's overloaded bool test treats a destroyed marker as false, so a deleted selection
        // falls through to the reset branch.
        if(ultimo_clicado_ais)
        {
            // The refresh goes through the same MMSI lookup as a click, and the 2 s throttle in
            // preencher_tabela limits how often the text actually changes.
            preencher_tabela(ultimo_clicado_ais.GetComponent<Click_Alvo_Script>().but_MMSI);
        }
        else
        {
            resetar_tabela_ais();
        }

        if (ultimo_clicado_target)
        {
            preencher_tabela(ultimo_clicado_target.GetComponent<Click_Alvo_Script>().but_MMSI);
        }
        else
        {
            resetar_tabela_target();
        }

        // Removing while stepping backward leaves the entries still to be checked in place, so
        // every destroyed entry is removed in this frame.
        for(int i = alvo_list.Count - 1; i >= 0; i--)
        {
            if(alvo_list[i] == null)
            {
                alvo_list.Remove(alvo_list[i]);
            }
        }

        //VERIFICAR SE CLICOU OU SE FOI CLICK DUPLO
        if (clicou)
        {
            // While the radar is in stand-by, any pending press is dropped.
            if (!GetComponent<Raycast_Radar_Script>().stand_by)
            {
                // A second press within 0.3 s counts as a double click. Holding the button for
                // more than 2.5 s counts the same way. Releasing in between cancels the pending
                // press.
                if (DateTime.Now.Subtract(tempo_click).TotalSeconds < 0.3f)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        click_duplo = true;
                    }
                }
                else if (DateTime.Now.Subtract(tempo_click).TotalSeconds > 2.5f)
                {
                    if (Input.GetMouseButton(0))
                    {
                        click_duplo = true;
                    }
                }
                else if (!Input.GetMouseButton(0))
                {
                    clicou = false;
                }
            }
            else
            {
                clicou = false;
            }

        }

        // This is checked before the new press below is recorded, so the press that completes a
        // double click does not start another click.
        if (click_duplo)
        {
            click_duplo = false;
            clicou = false;
            // The click is turned into a point on the radar plane: screen to world, height
            // flattened to 0, then the display offset is removed after being rotated by the camera
            // yaw.
            Camera camera_radar = GetComponent<Raycast_Radar_Script>().main_camera;
            Vector3 pos_click = Input.mousePosition;
            pos_click = camera_radar.ScreenToWorldPoint(pos_click);
            pos_click = new Vector3(pos_click.x, 0, pos_click.z);
            float img_x = GetComponent<Raycast_Radar_Script>().offset_img_x;
            float img_z = GetComponent<Raycast_Radar_Script>().offset_img_y;
            float cos_click = Mathf.Cos(camera_radar.transform.eulerAngles.y * Mathf.Deg2Rad);
            // With a yaw of 90°, cos is 0 and sin is 1, so the correction below becomes x − img_z
            // and z + img_x.
            float sin_click = Mathf.Sin(camera_radar.transform.eulerAngles.y * Mathf.Deg2Rad);

            //correcao da rotacao do pitch
            pos_click = new Vector3(pos_click.x - (img_x * cos_click) - (img_z * sin_click), 0, pos_click.z - (img_z * cos_click) - (img_x * -sin_click));

            // Targets are only created inside the current radar range: the distance from the own
            // ship is compared with range_list at index range_atual.
            if (Vector3.Distance(new Vector3(pos_click.x + img_x, 0, pos_click.z + img_z), GetComponent<Raycast_Radar_Script>().navio.transform.position) < GetComponent<Raycast_Radar_Script>().range_list[GetComponent<Raycast_Radar_Script>().range_atual])
            {
                alvo_atual = Instantiate(click_prefab);
                alvo_atual.transform.SetParent(ais_parent.transform);
                alvo_atual.transform.localScale = new Vector3(1f, 1f, 1f);
                // The marker is a UI object under ais_parent, so it takes the raw mouse position
                // in screen space, while pos_atual keeps the world point.
                alvo_atual.transform.position = Input.mousePosition;
                tempo_alvo = DateTime.Now;
                // Names run 01, 02 and on; '#00' pads to two digits, so the 7th target reads 07
                // and the 123rd reads 123.
                alvo_atual.GetComponent<Click_Alvo_Script>().nome_txt.text = (total_alvos + 1).ToString("#00");
                total_alvos++;
                alvo_atual.GetComponent<Click_Alvo_Script>().tempo_alvo = DateTime.Now;
                // alvo_click marks this as a manual target, which sends preencher_tabela to the
                // target table instead of the AIS table.
                alvo_atual.GetComponent<Click_Alvo_Script>().alvo_click = true;
                alvo_atual.GetComponent<Click_Alvo_Script>().pos_atual = pos_click;
                alvo_list.Add(alvo_atual);
            }
        }



        // A fresh press starts the timing window that the checks at the top evaluate on the
        // following frames.
        if (Input.GetMouseButtonDown(0))
        {
            clicou = true;
            tempo_click = DateTime.Now;
        }

        // The own ship's tempo_vel is copied to every AIS ship below, so all vectors share one
        // time length.
        tempo_vel = ownship.GetComponent<Ship_Script>().tempo_vel;

        List<GameObject> ais_ativo = GetComponent<Geolocalidade_Script>().navios_npc;

        //add subtituir/remover ais
        while (ais_list.Count < ais_ativo.Count)
        {
            // Markers are only added here, one per ship beyond the current count. Ship and marker
            // are linked both ways and the MMSI is taken from the ship's mmsi_txt. The unit local
            // scale is reset after reparenting under the UI parent.
            ais_list.Add(Instantiate(ais_prefab));
            ais_list[ais_list.Count - 1].GetComponent<Click_Alvo_Script>().nome_txt.text = ais_ativo[ais_list.Count - 1].GetComponent<Ship_Script>().nome;
            ais_list[ais_list.Count - 1].GetComponent<Click_Alvo_Script>().navio_relacionado = ais_ativo[ais_list.Count - 1];
            ais_list[ais_list.Count - 1].GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().ais_relacionado = ais_list[ais_list.Count - 1];
            ais_list[ais_list.Count - 1].GetComponent<Click_Alvo_Script>().but_MMSI = ais_list[ais_list.Count - 1].GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().mmsi_txt;
            ais_list[ais_list.Count - 1].transform.SetParent(ais_parent.transform);
            ais_list[ais_list.Count - 1].transform.localScale = new Vector3(1f, 1f, 1f);
        }
        

        Raycast_Radar_Script script_rad = GetComponent<Raycast_Radar_Script>();
        float offset_x = script_rad.offset_img_x;
        float offset_z = script_rad.offset_img_y;
        float sin = Mathf.Sin(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);
        float cos = Mathf.Cos(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);

        // Each pass reads ais_ativo at the marker's own index, relying on the paired order noted
        // on ais_list.
        for (int i = 0; i < ais_list.Count; i++)
        {
            Vector3 pos_ais = ais_ativo[i].transform.position;
            // pos_atual is only refreshed from the ship when the marker's att_ais flag is raised,
            // and the flag is then cleared, so in between the marker keeps its earlier position
            // while the ship moves.
            if (ais_list[i].GetComponent<Click_Alvo_Script>().att_ais)
            {
                ais_list[i].GetComponent<Click_Alvo_Script>().pos_atual = pos_ais;
                ais_list[i].GetComponent<Click_Alvo_Script>().att_ais = false;
            }

            pos_ais = ais_list[i].GetComponent<Click_Alvo_Script>().pos_atual;
            Geolocalidade_Script ges_script = GetComponent<Geolocalidade_Script>();
            // The own ship's displacement from pos_gps is subtracted from the marker position.
            // When pos_gps has -1 in both x and z, no shift is applied.
            float pos_gps_navio_x = ges_script.navio.transform.position.x - ges_script.pos_gps.x;
            float pos_gps_navio_z = ges_script.navio.transform.position.z - ges_script.pos_gps.z;
            if (ges_script.pos_gps.x == -1 && ges_script.pos_gps.z == -1)
            {
                pos_gps_navio_x = 0;
                pos_gps_navio_z = 0;
            }
            //correcao da rotacao do pitch
            pos_ais = new Vector3(pos_ais.x + (offset_x * cos) + (offset_z * sin) - pos_gps_navio_x, 0, pos_ais.z + (offset_z * cos) + (offset_x * -sin) - pos_gps_navio_z);

            // WorldToScreenPoint gives pixel coordinates, which are written straight into the UI
            // marker's position.
            pos_ais = main_camera.WorldToScreenPoint(pos_ais);
            ais_list[i].transform.position = pos_ais;
            // Screen rotation combines ship and camera yaw. For example, a ship at yaw 90° under a
            // camera at yaw 0 gets z = −90 + 180 + 0 = 90.
            ais_list[i].transform.eulerAngles = new Vector3(0, 0, -ais_ativo[i].transform.eulerAngles.y + 180 + main_camera.transform.eulerAngles.y);

            // Manual targets tied to this AIS follow the ship's live position, not the stored one,
            // and apply the rotated offset without the GPS shift.
            pos_ais = ais_ativo[i].transform.position;
            //marcar alvos
            for (int j = 0; j < alvo_list.Count; j++)
            {
                if (alvo_list[j].GetComponent<Click_Alvo_Script>().ais_relacionado == ais_list[i])
                {
                    alvo_list[j].GetComponent<Click_Alvo_Script>().pos_atual = pos_ais;
                    Vector3 pos_tela = new Vector3(pos_ais.x + (offset_x * cos) + (offset_z * sin), 0, pos_ais.z + (offset_z * cos) + (offset_x * -sin));
                    pos_tela = main_camera.WorldToScreenPoint(pos_tela);

                    alvo_list[j].transform.position = pos_tela;
                }
            }

            ais_ativo[i].GetComponent<Ship_Script>().tempo_vel = tempo_vel;

            // Visibility and mode flags are pushed every frame, so a toggle takes effect on the
            // next Update.
            if (ais_on)
            {
                ais_list[i].gameObject.SetActive(true);
                ais_ativo[i].GetComponent<Ship_Script>().ais_on = true;
            }
            else
            {
                ais_list[i].gameObject.SetActive(false);
                ais_ativo[i].GetComponent<Ship_Script>().ais_on = false;
            }

            if (ais_name_on)
            {
                ais_list[i].GetComponent<Click_Alvo_Script>().nome_txt.gameObject.SetActive(true);
            }
            else
            {
                ais_list[i].GetComponent<Click_Alvo_Script>().nome_txt.gameObject.SetActive(false);
            }

            // A marker created while its ship had an empty name picks the name up here once the
            // ship has one.
            if(ais_list[i].GetComponent<Click_Alvo_Script>().nome_txt.text == "")
            {
                ais_list[i].GetComponent<Click_Alvo_Script>().nome_txt.text = ais_ativo[i].GetComponent<Ship_Script>().nome;

            }

            if (true_mode)
            {
                ais_ativo[i].GetComponent<Ship_Script>().relativo = false;
            }
            else
            {
                ais_ativo[i].GetComponent<Ship_Script>().relativo = true;
            }
        }
    }

    /// <summary>
    /// Flips between true and relative vectors. The ships' relativo flags follow on the next
    /// Update.
    /// </summary>
    public void setar_true_mode()
    {
        true_mode = !true_mode;
        if (true_mode)
        {
            vetor_vel_text.text = "Vetor (T)";
        }
        else
        {
            vetor_vel_text.text = "Vetor (R)";
        }
    }

    /// <summary>
    /// After flipping, a selected AIS marker is deselected: its table is cleared and its ativo flag
    /// is dropped.
    /// </summary>
    public void setar_ais_on()
    {
        ais_on = !ais_on;
        if (!ais_on)
        {
            ais_on_txt.text = "AIS OFF";
            
        }
        else
        {
            ais_on_txt.text = "AIS ON";
        }

        if (ultimo_clicado_ais == null)
        {
            return;
        }

        for(int i = 0; i < ais_list.Count; i++)
        {
            if(ultimo_clicado_ais == ais_list[i])
            {
                resetar_tabela_ais();
                ais_list[i].GetComponent<Click_Alvo_Script>().ativo = false;

            }
        }
    }

    public void setar_ais_name_on()
    {
        ais_name_on = !ais_name_on;
        if (!ais_name_on)
        {
            ais_name_txt.text = "NAME OFF";
        }
        else
        {
            ais_name_txt.text = "NAME ON";
        }
    }

    /// <summary>
    /// Finds the marker whose but_MMSI equals mmsi, searching AIS markers first and manual targets
    /// second. If several match, the last one in the list wins. Returns quietly when nothing
    /// matches.
    /// </summary>
    public void preencher_tabela(string mmsi)
    {
        GameObject ais = null;
        Vector3 pos_alvo = Vector3.zero;

        for (int i = 0; i < ais_list.Count; i++)
        {
            if (ais_list[i].GetComponent<Click_Alvo_Script>().but_MMSI == mmsi)
            {
                ais = ais_list[i];
            }
        }

        // A multiplayer client that has not chosen a ship yet takes the clicked AIS ship as its
        // own. The ship leaves navios_npc and its marker leaves ais_list together, so the pairing
        // holds. Both objects are destroyed, and the simulation interface replaces the waiting
        // message.
        if(GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor && GetComponent<Multiplayer_script>().mmsi_navio == "" && ais != null)
        {
            GetComponent<Multiplayer_script>().mmsi_navio = mmsi;
            //apagar o nav e ais

            GetComponent<Geolocalidade_Script>().navios_npc.Remove(ais.GetComponent<Click_Alvo_Script>().navio_relacionado);

            Destroy(ais.GetComponent<Click_Alvo_Script>().navio_relacionado);
            Destroy(ais);
            ais_list.Remove(ais);
            GetComponent<Multiplayer_script>().msg_multiplayer.SetActive(false);
            GetComponent<Ajuste_Simulacao>().interface_sim.SetActive(true);
            GetComponent<Raycast_Radar_Script>().alterar_range(-1);

        }

        if(ais == null)
        {
            for(int i = 0; i < alvo_list.Count; i++)
            {
                // The truthiness check skips targets destroyed earlier before reading their
                // component.
                if(alvo_list[i] && alvo_list[i].GetComponent<Click_Alvo_Script>().but_MMSI == mmsi){
                    ais = alvo_list[i];
                }
            }
        }

        if(ais == null)
        {
            return;
        }

        Click_Alvo_Script alvo_script = ais.GetComponent<Click_Alvo_Script>();

        // If more than 2 seconds have passed since the last refresh, the timer restarts and the
        // table is refreshed. Otherwise only a different marker gets through, so a new click shows
        // at once while the same selection is redrawn at most every 2 seconds.
        if (alvo_script.alvo_click)
        {
            if(DateTime.Now.Subtract(atualizar_cpa_target).TotalSeconds > 2)
            {
                atualizar_cpa_target = DateTime.Now;
            }
            else if(ultimo_clicado_target == ais)
            {
                return;
            }

            ultimo_clicado_target = ais;
        }
        else
        {
            if (DateTime.Now.Subtract(atualizar_cpa_ais).TotalSeconds > 2)
            {
                atualizar_cpa_ais = DateTime.Now;
            }
            else if (ultimo_clicado_ais == ais)
            {
                return;
            }

            ultimo_clicado_ais = ais;
        }

        // Manual targets read live values from the ship of their linked AIS marker. A target with
        // no link clears the target table and the selection.
        if (alvo_script.alvo_click)
        {
            ultimo_clicado_target = ais;
            if(alvo_script.ais_relacionado == null)
            {
                resetar_tabela_target();
                ultimo_clicado_target = null;
                return;
            }

            Ship_Script ship_script = alvo_script.ais_relacionado.GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>();
            pos_alvo = alvo_script.pos_atual;

            if (ais_on)
            {
                // '#000.0' pads to three integer digits, so 7.2 prints as 007.2. The comma that
                // comma-decimal cultures produce is replaced by a point.
                hdg_target.text = ship_script.hdg.ToString("#000.0").Replace(",", ".") + "º";
            }
            else
            {
                hdg_target.text = "--";
            }
            nome_target.text = alvo_script.nome_txt.text;
            cog_target.text = ship_script.cog.ToString("#000.0").Replace(",", ".") + "º";
            sog_target.text = ship_script.sog.ToString("#0.00").Replace(",", ".") + " knts";

            Geolocalidade_Script ges_script = GetComponent<Geolocalidade_Script>();

            // With both solrolio and GPS in use, the own ship's GPS displacement is removed before
            // conversion, matching the shift Update applies to markers.
            if (GetComponent<Geolocalidade_Script>().usando_solrolio && GetComponent<Geolocalidade_Script>().usando_gps)
            {
                Geolocalidade_Script script = GetComponent<Geolocalidade_Script>();
                pos_alvo = new Vector3(pos_alvo.x - (script.navio.transform.position.x - script.pos_gps.x), 0, pos_alvo.z - (script.navio.transform.position.z - script.pos_gps.z));
            }
            // Element 1 of the converter's result is split on the comma into latitude and
            // longitude, and minus signs are stripped so only magnitudes are shown.
            string[] lat_long = Biblioteca_Utilidades.converter_xz_Lat_Long(pos_alvo, ges_script.x_origem, ges_script.z_origem, ges_script.lat_base, ges_script.long_base, ges_script.seletor_localidade.value);
            lat_target.text = lat_long[1].Split(',')[0].Replace("-", "");
            long_target.text = lat_long[1].Split(',')[1].Replace("-", "");
        }
        else
        {
            // AIS markers show the text values stored on the marker itself (ais_hdg, ais_cog and
            // so on), not the ship's live state.
            ultimo_clicado_ais = ais;
            Ship_Script ship_script = alvo_script.navio_relacionado.GetComponent<Ship_Script>();
            pos_alvo = alvo_script.pos_atual;
            if (alvo_script.nome_txt.text != "")
            {
                nome_ais.text = alvo_script.nome_txt.text;
            }
            else
            {
                nome_ais.text = "--";
            }
            hdg_ais.text = alvo_script.ais_hdg.Replace(",", ".");
            cog_ais.text = alvo_script.ais_cog.Replace(",", ".");
            sog_ais.text = alvo_script.ais_sog.Replace(",", ".");
            lat_ais.text = alvo_script.ais_lat.Replace("-", "");
            long_ais.text = alvo_script.ais_long.Replace("-", "");
        }

        // Distance is divided by 1852 to give nautical miles from metres, so 3704 prints as 2.000
        // NM.
        float dist_alvo = Vector3.Distance(pos_alvo, ownship.transform.position);

        if (alvo_script.alvo_click)
        {
            dist_target.text = (dist_alvo / 1852).ToString("#0.000").Replace(",", ".") + " NM";
        }
        else
        {
            dist_ais.text = (dist_alvo / 1852).ToString("#0.000").Replace(",", ".") + " NM";

        }

        float brg_alvo;
        // Bearing comes from pointing the helper object at the target and reading its yaw, which
        // Unity reports in the 0–360° range.
        referencia.transform.position = ownship.transform.position;

        referencia.transform.LookAt(pos_alvo);
        brg_alvo = referencia.transform.eulerAngles.y;
        if (!alvo_script.alvo_click)
        {
            brg_ais.text = brg_alvo.ToString("#0.0").Replace(",", ".") + "º";
        }
        else
        {
            brg_target.text = brg_alvo.ToString("#0.0").Replace(",", ".") + "º";
        }

        //menor distancia
        int menor_minuto = -1;
        // menor_minuto stays -1 and menor_distancia stays 1e10 until the search records a sample.
        float menor_distancia = 1e10f;

        float cog_navio_1;
        float cog_navio_2;
        float sog_navio_1;
        float sog_navio_2;

        if (!alvo_script.alvo_click)
        {
            // AIS course and speed arrive as display text. Course is cut at 'º', and speed is cut
            // at the first 'k' after lowercasing, so '12.5 knts' gives '12.5 '. The decimal mark
            // is swapped to whatever verificar_separador reports so that float.Parse can read it.
            bool usar_virgula = Biblioteca_Utilidades.verificar_separador();
            //primeiro fazer o meu navio andar
            cog_navio_1 = ownship.GetComponent<Ship_Script>().cog;
            if (usar_virgula)
            {
                cog_navio_2 = float.Parse(alvo_script.ais_cog.Split('º')[0].Replace(".", ","));
            }
            else
            {
                cog_navio_2 = float.Parse(alvo_script.ais_cog.Split('º')[0].Replace(",", "."));

            }
            sog_navio_1 = ownship.GetComponent<Ship_Script>().sog;
            if (usar_virgula)
            {
                sog_navio_2 = float.Parse(alvo_script.ais_sog.ToLower().Split('k')[0].Replace(".", ","));

            }
            else
            {
                sog_navio_2 = float.Parse(alvo_script.ais_sog.ToLower().Split('k')[0].Replace(",", "."));

            }
        }
        else
        {
            cog_navio_1 = ownship.GetComponent<Ship_Script>().cog;
            cog_navio_2 = alvo_script.navio_relacionado.GetComponent<Ship_Script>().cog;
            sog_navio_1 = ownship.GetComponent<Ship_Script>().sog;
            sog_navio_2 = alvo_script.navio_relacionado.GetComponent<Ship_Script>().sog;
        }

        // CPA is only searched when at least one ship makes 0.5 kn or more and the two differ in
        // speed or course. Otherwise the final block reports >99.
        if (sog_navio_1 >= 0.5f || sog_navio_2 >= 0.5f)
        {
            if ((sog_navio_1 != sog_navio_2) || (cog_navio_1 != cog_navio_2))
            {
                // sinal is the time direction: 1 projects both ships forward and -1 projects them
                // backward.
                int sinal = 1;
                float distancia_antiga = 0;
                int n_minutos = 10;
                // Steps ahead one minute per iteration: knots times 0.514444 gives metres per
                // second, times 60 the metres per minute. The limit grows while the distance keeps
                // falling, so the search continues until the distance rises again after minute 5.
                for (int i = 1; i < n_minutos; i++)
                {
                    referencia.transform.position = ownship.transform.position;
                    referencia.transform.eulerAngles = new Vector3(0, cog_navio_1, 0);
                    // At 10 kn, minute 3 moves a ship about 926 m along its course (10 × 0.514444
                    // × 60 × 3).
                    referencia.transform.Translate(0, 0, sog_navio_1 * 0.514444f * 60 * i * sinal);
                    Vector3 pos_navio1 = referencia.transform.position;

                    referencia.transform.position = pos_alvo;
                    referencia.transform.eulerAngles = new Vector3(0, cog_navio_2, 0);
                    referencia.transform.Translate(0, 0, sog_navio_2 * 0.514444f * 60 * i * sinal);
                    float nova_distancia = Vector3.Distance(referencia.transform.position, pos_navio1);

                    if (nova_distancia < menor_distancia)
                    {
                        menor_distancia = nova_distancia;
                        menor_minuto = i;
                    }

                    // If minute 2 is already farther apart than minute 1, the remaining steps
                    // project into the past, and the time is later shown with a minus sign.
                    if (i == 2 && menor_distancia != nova_distancia)
                    {
                        sinal = -1;
                    }

                    // Setting i to the limit ends the loop once the distance starts growing after
                    // minute 5, so the minimum already found is kept as the CPA.
                    if (i > 5 && distancia_antiga < nova_distancia)
                    {
                        i = n_minutos;
                    }
                    else if (i > 8)
                    {
                        n_minutos++;
                        // Past 6039 the limit resets to zero, which ends the loop; the checks
                        // below then report ">99" instead of a time.
                        if(n_minutos > 6039)
                        {
                            n_minutos = 0;
                        }
                    }
                    distancia_antiga = nova_distancia;
                }

                if (alvo_script.alvo_click)
                {
                    if(menor_minuto != -1 && n_minutos > 0)
                    {
                        cpa_target.text = (menor_distancia / 1852).ToString("#0.000").Replace(",", ".") + " NM";
                        // The minute index is split into hh:mm, so minute 75 gives 01:15.
                        int horas = menor_minuto / 60;
                        int minutos = menor_minuto % 60;
                        if (sinal == 1)
                        {
                            tcpa_target.text = horas.ToString("#00") + ":" + minutos.ToString("#00");
                        }
                        else
                        {
                            tcpa_target.text = "-" + horas.ToString("#00") + ":" + minutos.ToString("#00");
                        }
                    }
                    else
                    {
                        cpa_target.text = ">99 NM";
                        tcpa_target.text = ">99:99";
                    }
                }
                else
                {
                    if (menor_minuto != -1 && n_minutos > 0)
                    {
                        cpa_ais.text = (menor_distancia / 1852).ToString("#0.000").Replace(",", ".") + " NM";
                        int horas = menor_minuto / 60;
                        int minutos = menor_minuto % 60;
                        if (sinal == 1)
                        {
                            tcpa_ais.text = horas.ToString("#00") + ":" + minutos.ToString("#00");
                        }
                        else
                        {
                            tcpa_ais.text = "-" + horas.ToString("#00") + ":" + minutos.ToString("#00");
                        }
                    }
                    else
                    {
                        cpa_ais.text = ">99 NM";
                        tcpa_ais.text = ">99:99";
                    }
                }
                // Returning here keeps the >99 fallback below from overwriting the result just
                // written.
                return;
            }
        }

        // Reached when neither ship reaches 0.5 kn, or when both share the same course and speed.
        if (alvo_script.alvo_click)
        {
            cpa_target.text = ">99 NM";
            tcpa_target.text = ">99:99";
        }
        else
        {
            cpa_ais.text = ">99 NM";
            tcpa_ais.text = ">99:99";
        }
    }

    /// <summary>
    /// Clearing the selection first makes Update keep this table blank until a new target is
    /// chosen.
    /// </summary>
    public void resetar_tabela_target()
    {
        ultimo_clicado_target = null;

        lat_target.text = "--";
        long_target.text = "--";
        cog_target.text = "--";
        sog_target.text = "--";
        hdg_target.text = "--";
        nome_target.text = "--";
        cpa_target.text = "--";
        tcpa_target.text = "--";
        dist_target.text = "--";
        brg_target.text = "--";
    }

    public void resetar_tabela_ais()
    {
        ultimo_clicado_ais = null;

        lat_ais.text = "--";
        long_ais.text = "--";
        cog_ais.text = "--";
        sog_ais.text = "--";
        hdg_ais.text = "--";
        nome_ais.text = "--";
        cpa_ais.text = "--";
        tcpa_ais.text = "--";
        dist_ais.text = "--";
        brg_ais.text = "--";
    }

    public void set_vector_ais()
    {
        vector_ais_on = !vector_ais_on;
        if (vector_ais_on)
        {
            ais_vetor_txt.text = "VECTOR ON";
        }
        else
        {
            ais_vetor_txt.text = "VECTOR OFF";
        }
    }

    /// <summary>
    /// Deletes the manual target whose ativo flag is set, taking the last one if several are set.
    /// It clears the ativo flag on the ship behind the target's linked AIS marker, then destroys
    /// the target. With no active target it does nothing.
    /// </summary>
    public void delet_target()
    {
        GameObject alvo = null;
        for (int i = 0; i < alvo_list.Count; i++)
        {
            if (alvo_list[i].GetComponent<Click_Alvo_Script>().ativo)
            {
                alvo = alvo_list[i];
            }
        }

        if(alvo == null)
        {
            return;
        }

        // Removing before Destroy drops the entry from the list at once, instead of leaving it to
        // the null pruning in Update.
        alvo_list.Remove(alvo);

        if (alvo.GetComponent<Click_Alvo_Script>().ais_relacionado)
        {
            alvo.GetComponent<Click_Alvo_Script>().ais_relacionado.GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().ativo = false;

        }

        Destroy(alvo);
        
    }
}
