/*
 * Runs a Unity scenario editor for a ship simulator. It places NPC vessels and the own ship by
 * clicking on a chart camera, and it draws and drags route waypoints. It saves and loads NPCs,
 * routes and whole scenarios as semicolon-separated text files under ./NPCs, ./Routes and ./Sims.
 * It also forwards own-ship COG, SOG, heading and ROT commands, either to the local Ship_Script
 * or, when this instance is a multiplayer client, to Multiplayer_script. Update reacts to mouse
 * and keyboard input while a position pick or route edit is active. The public handlers set up
 * that state and later commit it: adquirir_posicao before salvar_novo_Npc, and nova_rota, then
 * posicionar_rota and clicks, then finalizar_rotas. The handlers share pos_atual, rota_list,
 * rotas_atuais_obj, and the -1 sentinels ultimo_editando and rota_editando.
 */
using Biblioteca_TALVATEC;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reaches Geolocalidade_Script, Raycast_Radar_Script, Modo_Noturno, Multiplayer_script and
/// AIS_Script through GetComponent, so those components are expected on the same GameObject.
/// </summary>
public class Ajuste_Simulacao : MonoBehaviour
{
    public GameObject lista_npcs_parent, rota_lista_parent, button_prefab, painel_npc, painel_rota, camera_carta, canvas_principal, canvas_editando, canvas_add_navio, interface_sim, rota_prefab, canvas_rota, finalizar_rota;
    public TMP_InputField nome_input, mmsi_input, cog_input, sog_input, hdg_input, comprimento_input, largura_input, hdg_input_ownship, route_name_input, sim_name_input, current_spd_input, current_dir_input;
    public TMP_Dropdown rotas_dropdown, localidade_Dropdown;
    public Toggle ais_on, follow_cog, usar_rota, rota_circular;
    /// <summary>
    /// ultimo_editando is -1 when the NPC form creates a new vessel, otherwise the index of the
    /// vessel being edited. rota_qtd is both the number of committed routes and the rota_list index
    /// of the route being built. rota_editando is -1 when the route panel builds a new route.
    /// </summary>
    private int ultimo_editando = -1, npc_qtd, rota_qtd, rota_editando = -1;
    public TextMeshProUGUI texto_pos, cog_txt_onwship, sog_txt_onwship;
    /// <summary>
    /// editando_pos makes Update wait for a right-click on the chart. pos_ownship decides whether
    /// that click moves the own ship or fills pos_atual. editando_rota enables waypoint clicks and
    /// dragging.
    /// </summary>
    private bool editando_pos = false, pos_ownship = false, editando_rota = false;
    /// <summary>
    /// Vector3.zero means no position has been picked, and salvar_novo_Npc refuses to save in that
    /// case.
    /// </summary>
    public Vector3 pos_atual;
    /// <summary>
    /// button_list_npc shares its indexes with Geolocalidade_Script.navios_npc and
    /// AIS_Script.ais_list. rotas_atuais_obj holds one marker per waypoint of the route on screen,
    /// with marker i standing for waypoint i.
    /// </summary>
    private List<GameObject> button_list_npc = new List<GameObject>(), button_list_rota = new List<GameObject>(), rotas_atuais_obj = new List<GameObject>();
    /// <summary>
    /// One inner list of waypoints per route, in dropdown order. A circular route is stored with
    /// its first point repeated at the end.
    /// </summary>
    public List<List<Vector3>> rota_list = new List<List<Vector3>>();
    /// <summary>
    /// Index in rotas_atuais_obj of the marker currently following the mouse, or -1 when none is
    /// being dragged.
    /// </summary>
    private int ponto_alterando = -1;
    /// <summary>
    /// Set by iniciar_sim and cleared by voltar_tela_sim. While true, Update keeps interface_sim
    /// active every frame.
    /// </summary>
    public bool play;
    public float current_spd, current_dir;
    public Slider cog_ownship_slider, sog_ownship_slider;
    /// <summary>
    /// Route name captured when editing starts, so finalizar_edicao_rota can find the dropdown
    /// option to rename.
    /// </summary>
    private string nome_rota_anterior;

    // Start is called before the first frame update
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {
        if (follow_cog.isOn)
        {
            // Mirrors the COG slider into the heading field every frame, formatted with three
            // integer digits, e.g. 45.5 becomes "045.5".
            hdg_input_ownship.text = cog_ownship_slider.value.ToString("#000.0");
        }


        // A right-click ends a position pick started by adquirir_posicao or
        // adquirir_posicao_ownship.
        if (editando_pos && Input.GetMouseButtonDown(1))
        {
            // The camera's height is passed as the depth, so ScreenToWorldPoint projects the click
            // that far in front of the chart camera.
            Vector3 pos_mouse = new Vector3(Input.mousePosition.x, Input.mousePosition.y, camera_carta.transform.position.y);
            pos_mouse = camera_carta.GetComponent<Camera>().ScreenToWorldPoint(pos_mouse);
            // NPC and own-ship positions are flattened to y = 0. Route points use y = 10 instead.
            pos_atual = new Vector3(pos_mouse.x, 0, pos_mouse.z);
            // Undoes the view switch made by adquirir_posicao: chart camera off, main canvases and
            // main camera back on.
            camera_carta.SetActive(false);
            canvas_principal.SetActive(true);
            canvas_editando.SetActive(true);
            GetComponent<Modo_Noturno>().ligar_carta(false);
            GetComponent<Raycast_Radar_Script>().main_camera.gameObject.SetActive(true);
            editando_pos = false;
            // The own ship is moved at once, and pos_atual is zeroed so this click cannot later be
            // saved as an NPC position.
            if (pos_ownship)
            {
                GetComponent<Raycast_Radar_Script>().navio.transform.position = pos_atual;
                pos_atual = Vector3.zero;
                pos_ownship = false;
            }
            else
            {
                Geolocalidade_Script comp = GetComponent<Geolocalidade_Script>();
                // Only element [1] of the converted coordinates is shown, with commas turned into
                // line breaks and minus signs removed.
                texto_pos.text = Biblioteca_Utilidades.converter_xz_Lat_Long(pos_atual, comp.x_origem, comp.z_origem, comp.lat_base, comp.long_base, comp.seletor_localidade.value)[1].Replace(",", "\n").Replace("-", "");
            }
        }

        if (editando_rota)
        {
            // A left-click grabs a marker within 50 world units of the click. The loop does not
            // stop at the first hit, so when several markers are that close the one latest in the
            // list is taken.
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 pos_mouse = new Vector3(Input.mousePosition.x, Input.mousePosition.y, camera_carta.transform.position.y);
                pos_mouse = camera_carta.GetComponent<Camera>().ScreenToWorldPoint(pos_mouse);
                pos_atual = new Vector3(pos_mouse.x, 10, pos_mouse.z);
                for(int i = 0; i < rotas_atuais_obj.Count; i++)
                {
                    if (Vector3.Distance(pos_atual, rotas_atuais_obj[i].transform.position)<50)
                    {
                        ponto_alterando = i;
                    }
                }
            }
            // A right-click adds a waypoint only when no marker is being dragged. While dragging,
            // a right-click instead drops the marker further below.
            if (Input.GetMouseButtonDown(1) && ponto_alterando == -1)
            {
                Vector3 pos_mouse = new Vector3(Input.mousePosition.x, Input.mousePosition.y, camera_carta.transform.position.y);
                pos_mouse = camera_carta.GetComponent<Camera>().ScreenToWorldPoint(pos_mouse);
                pos_atual = new Vector3(pos_mouse.x, 10, pos_mouse.z);

                // A new route appends to the list created by nova_rota at index rota_qtd. An
                // edited route appends to rota_editando.
                if (rota_editando == -1)
                {
                    rota_list[rota_qtd].Add(pos_atual);
                    GameObject temp = Instantiate(rota_prefab);
                    temp.transform.position = pos_atual;
                    // The label is the 1-based position of the waypoint, e.g. the third point
                    // shows "03".
                    temp.GetComponentInChildren<TextMeshPro>().text = rota_list[rota_qtd].Count.ToString("#00");
                    rotas_atuais_obj.Add(temp);
                    if (rota_list[rota_qtd].Count>1)
                    {
                        // Each marker's own line runs back to the previous waypoint, so the first
                        // marker draws no segment.
                        temp.GetComponentInChildren<LineRenderer>().SetPosition(1, rota_list[rota_qtd][rota_list[rota_qtd].Count- 2]);
                        temp.GetComponentInChildren<LineRenderer>().SetPosition(0, temp.transform.position);
                        // The line child is placed at the origin so its world-coordinate endpoints
                        // are not offset by the marker's position.
                        temp.GetComponentInChildren<LineRenderer>().transform.position = new Vector3(0, 0, 0);
                    }
                }
                else
                {
                    rota_list[rota_editando].Add(pos_atual);
                    GameObject temp = Instantiate(rota_prefab);
                    temp.transform.position = pos_atual;
                    temp.GetComponentInChildren<TextMeshPro>().text = rota_list[rota_editando].Count.ToString("#00");
                    rotas_atuais_obj.Add(temp);
                    if (rota_list[rota_editando].Count > 1)
                    {
                        temp.GetComponentInChildren<LineRenderer>().SetPosition(1, rota_list[rota_editando][rota_list[rota_editando].Count - 2]);
                        temp.GetComponentInChildren<LineRenderer>().SetPosition(0, temp.transform.position);
                        temp.GetComponentInChildren<LineRenderer>().transform.position = new Vector3(0, 0, 0);
                    }
                }

            }

            // Enter only leaves chart mode. The waypoints and markers stay until finalizar_rotas
            // or cancelar_rota.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                sair_edicao_rota();
            }
            // While dragging, the marker follows the mouse every frame, and both segments that
            // touch it are redrawn.
            if (ponto_alterando != -1)
            {
                Vector3 pos_mouse = new Vector3(Input.mousePosition.x, Input.mousePosition.y, camera_carta.transform.position.y);
                pos_mouse = camera_carta.GetComponent<Camera>().ScreenToWorldPoint(pos_mouse);
                pos_atual = new Vector3(pos_mouse.x, 10, pos_mouse.z);
                rotas_atuais_obj[ponto_alterando].transform.position = pos_atual;
                // Redraws the dragged marker's own segment back to its predecessor. Marker 0 has
                // none.
                if (ponto_alterando>0)
                {
                    rotas_atuais_obj[ponto_alterando].GetComponentInChildren<LineRenderer>().SetPosition(1, rotas_atuais_obj[ponto_alterando - 1].transform.position);
                    rotas_atuais_obj[ponto_alterando].GetComponentInChildren<LineRenderer>().SetPosition(0, rotas_atuais_obj[ponto_alterando].transform.position);

                    rotas_atuais_obj[ponto_alterando].GetComponentInChildren<LineRenderer>().transform.position = new Vector3(0, 0, 0);

                }
                // Redraws the next marker's segment, which ends at the dragged marker. The last
                // marker has no successor.
                if (ponto_alterando < rotas_atuais_obj.Count -1)
                {
                    
                    rotas_atuais_obj[ponto_alterando+1].GetComponentInChildren<LineRenderer>().SetPosition(1, rotas_atuais_obj[ponto_alterando].transform.position);
                    rotas_atuais_obj[ponto_alterando+1].GetComponentInChildren<LineRenderer>().SetPosition(0, rotas_atuais_obj[ponto_alterando + 1].transform.position);

                    rotas_atuais_obj[ponto_alterando+1].GetComponentInChildren<LineRenderer>().transform.position = new Vector3(0, 0, 0);
                }
                // rota_list keeps the old point until this right-click copies the marker position
                // back at the same index and ends the drag.
                if (Input.GetMouseButtonDown(1))
                {
                    if (rota_editando == -1)
                    {
                        rota_list[rota_qtd][ponto_alterando] = rotas_atuais_obj[ponto_alterando].transform.position;
                    }
                    else
                    {
                        rota_list[rota_editando][ponto_alterando] = rotas_atuais_obj[ponto_alterando].transform.position;
                    }
                    ponto_alterando = -1;
                }
            }


            
        }
        if (play)
        {
            interface_sim.SetActive(true);
        }
    }

    /// <summary>
    /// Saves the NPC form as a new vessel, or as an edit when ultimo_editando is set. Blank fields
    /// get defaults first, so edits receive them as well.
    /// </summary>
    public void salvar_novo_Npc()
    {
        // Without a picked position, nothing is created or written.
        if (pos_atual == Vector3.zero)
        {
            return;
        }
        if (mmsi_input.text == "")
        {
            // For the int overload the upper bound is exclusive, so the random value lies from
            // 900000000 to 999999998.
            mmsi_input.text = UnityEngine.Random.RandomRange(900000000, 999999999).ToString("#0");
        }
        if (largura_input.text == "")
        {
            largura_input.text = "20";
        }
        if (comprimento_input.text == "")
        {
            comprimento_input.text = "90";
        }
        if (cog_input.text == "")
        {
            cog_input.text = "0";
        }
        if (sog_input.text == "")
        {
            sog_input.text = "0";
        }
        if (hdg_input.text == "")
        {
            hdg_input.text = "0";
        }
        if (nome_input.text == "")
        {
            // The default name uses the count before it is incremented, e.g. with three NPCs
            // already listed it becomes "NPC 3".
            nome_input.text = "NPC " + npc_qtd.ToString();
        }
        // Editing is handled by terminar_edicao_npc, which writes the file and resets the form
        // itself.
        if (ultimo_editando != -1)
        {
            terminar_edicao_npc();
            return;
        }
        GameObject temp_button = Instantiate(button_prefab);
        temp_button.name = "NPC " + npc_qtd.ToString();
        npc_qtd++;
        temp_button.GetComponent<Button_Script>().texto.text = nome_input.text;
        temp_button.transform.SetParent(lista_npcs_parent.transform);
        temp_button.transform.localScale = new Vector3(1, 1, 1);
        button_list_npc.Add(temp_button);
        int rota_selecionada = -1;
        // A route is attached only when the toggle is on and at least one route exists. It is
        // stored by its display name, not by index.
        if (usar_rota.isOn && rotas_dropdown.options.Count > 0)
        {
            rota_selecionada = rotas_dropdown.value;
        }
        string rota_txt = "";
        if (rota_selecionada != -1)
        {
            rota_txt = rotas_dropdown.options[rota_selecionada].text;
        }
        // Nine fields: name, MMSI, length, width, COG, SOG, heading, route name (empty if none)
        // and AIS flag.
        string dados_npc = nome_input.text + ";" + mmsi_input.text + ";" + comprimento_input.text + ";" + largura_input.text + ";" + cog_input.text + ";" + sog_input.text + ";" + hdg_input.text + ";" + rota_txt  + ";" + ais_on.isOn.ToString();
        // The file line adds x and z as fields 9 and 10, which is the layout carregar_npc reads
        // back.
        string[] file = new string[1] { dados_npc + ";" + pos_atual.x.ToString() + ";" + pos_atual.z.ToString() };
        // criar_npc receives no coordinates in the string. pos_atual still holds the picked
        // position during this call, just as carregar_npc sets it before the same call.
        GetComponent<Geolocalidade_Script>().criar_npc(dados_npc);
        if (!Directory.Exists("./NPCs"))
        {
            Directory.CreateDirectory("./NPCs");
        }
        // The file is named after the NPC, so saving another NPC with the same name overwrites it.
        File.WriteAllLines("./NPCs/" + nome_input.text + ".npc", file);
        canvas_add_navio.SetActive(false);
        // Cleared so the next new NPC needs a fresh position pick.
        pos_atual = Vector3.zero;
    }

    /// <summary>
    /// Fills the NPC form from the vessel at index npc in Geolocalidade_Script.navios_npc. It then
    /// sets ultimo_editando so the next save becomes an edit. An open route panel is cancelled
    /// first, so only one editor is active.
    /// </summary>
    public void editar_npc(int npc)
    {
        Ship_Script temp;
        temp = GetComponent<Geolocalidade_Script>().navios_npc[npc].GetComponent<Ship_Script>();
        canvas_add_navio.SetActive(true);
        if (painel_rota.activeSelf)
        {
            cancelar_rota();
        }
        nome_input.text = temp.nome;
        mmsi_input.text = temp.mmsi_txt;
        cog_input.text = temp.cog.ToString();
        sog_input.text = temp.sog.ToString();
        hdg_input.text = temp.hdg.ToString();
        // Length and width are recovered from the vessel's scale, e.g. a z scale of 0.2 gives
        // "63".
        comprimento_input.text = (temp.transform.localScale.z* 315).ToString("#0");
        largura_input.text = (temp.transform.localScale.x * 45).ToString("#0");
        ais_on.isOn = temp.ais_existe;
        // The route is restored only if its index still exists in the dropdown; otherwise the
        // route toggle is cleared.
        if (temp.rota !=-1 && rotas_dropdown.options.Count>temp.rota)
        {
            rotas_dropdown.value = temp.rota;
            usar_rota.isOn = true;
        }
        else
        {
            usar_rota.isOn = false;
        }
        // Reusing the vessel's current position lets the zero check in salvar_novo_Npc pass
        // without a new pick.
        pos_atual = temp.transform.position;
        texto_pos.text = temp.lat_txt + "\n" + temp.long_txt;
        ultimo_editando = npc;
    }

    /// <summary>
    /// Loads route rota for editing. rota_editando is set first, so clicks in Update add to this
    /// route, and one marker with its segment is rebuilt per stored waypoint. The open NPC form is
    /// cancelled afterwards.
    /// </summary>
    public void editar_rota(int rota)
    {
        rota_editando = rota;
        // Identical first and last points mark a circular route, and only they. The closing
        // duplicate is removed here, so markers are created only for distinct waypoints.
        if (rota_list[rota][rota_list[rota].Count-1] == rota_list[rota][0])
        {
            rota_circular.isOn = true;
        }
        else
        {
            rota_circular.isOn = false;
        }
        if (rota_circular.isOn)
        {
            rota_list[rota].RemoveAt(rota_list[rota].Count - 1);
        }
        for (int i = 0; i < rota_list[rota].Count; i++)
        {
            GameObject temp = Instantiate(rota_prefab);
            temp.transform.position = rota_list[rota][i];
            // Labels are 1-based to match the ones Update gives new waypoints.
            temp.GetComponentInChildren<TextMeshPro>().text = (i + 1).ToString("#00");
            rotas_atuais_obj.Add(temp);
            if (i > 0)
            {
                temp.GetComponentInChildren<LineRenderer>().SetPosition(1, rota_list[rota][i-1]);
                temp.GetComponentInChildren<LineRenderer>().SetPosition(0, temp.transform.position);
                temp.GetComponentInChildren<LineRenderer>().transform.position = new Vector3(0, 0, 0);
            }

        }

        // The editable name comes from the route button's label, not from the route file.
        route_name_input.text = button_list_rota[rota].GetComponentInChildren<TextMeshProUGUI>().text;
        nome_rota_anterior = route_name_input.text;
        painel_rota.SetActive(true);
        if (canvas_add_navio.activeSelf)
        {
            cancelar_npc();
        }
    }

    /// <summary>
    /// Commits the NPC form to the vessel at ultimo_editando. It updates the button label, passes
    /// the nine-field string to Geolocalidade_Script.editar_npc and rewrites the .npc file under
    /// the current name.
    /// </summary>
    public void terminar_edicao_npc()
    {
        button_list_npc[ultimo_editando].GetComponent<Button_Script>().texto.text = nome_input.text;
        int rota_selecionada = -1;
        if (usar_rota.isOn  && rotas_dropdown.options.Count > 0)
        {
            rota_selecionada = rotas_dropdown.value;
        }
        string rota_txt = "";
        if (rota_selecionada != -1)
        {
            rota_txt = rotas_dropdown.options[rota_selecionada].text;
        }
        string dados_npc = nome_input.text + ";" + mmsi_input.text + ";" + comprimento_input.text + ";" + largura_input.text + ";" + cog_input.text + ";" + sog_input.text + ";" + hdg_input.text + ";" + rota_txt + ";" + ais_on.isOn.ToString();
        string[] file = new string[1] { dados_npc + ";" + pos_atual.x.ToString() + ";" + pos_atual.z.ToString() };
        GetComponent<Geolocalidade_Script>().editar_npc(ultimo_editando, dados_npc);
        canvas_add_navio.SetActive(false);
        // Cleared before the file write, so a later save through salvar_novo_Npc creates a new
        // NPC.
        ultimo_editando = -1;
        if (!Directory.Exists("./NPCs"))
        {
            Directory.CreateDirectory("./NPCs");
        }
        File.WriteAllLines("./NPCs/" + nome_input.text + ".npc", file);
        canvas_add_navio.SetActive(false);
        pos_atual = Vector3.zero;

    }

    /// <summary>
    /// Switches to the chart view and sets editando_pos. The right-click in Update then stores the
    /// point in pos_atual and restores the views.
    /// </summary>
    public void adquirir_posicao()
    {
        camera_carta.SetActive(true);
        canvas_principal.SetActive(false);
        canvas_editando.SetActive(false);
        GetComponent<Raycast_Radar_Script>().main_camera.gameObject.SetActive(false);
        editando_pos = true;
        GetComponent<Modo_Noturno>().ligar_carta(true);
        pos_ownship = false;
    }
    /// <summary>
    /// Same view switch as adquirir_posicao, but the right-click moves the own ship instead of
    /// filling the NPC form.
    /// </summary>
    public void adquirir_posicao_ownship()
    {
        camera_carta.SetActive(true);
        canvas_principal.SetActive(false);
        canvas_editando.SetActive(false);
        GetComponent<Raycast_Radar_Script>().main_camera.gameObject.SetActive(false);
        editando_pos = true;
        GetComponent<Modo_Noturno>().ligar_carta(true);
        pos_ownship = true;
    }

    /// <summary>
    /// Starts the run: own-ship controls reset to zero, follow_cog cleared, ship switched to
    /// simulation mode. The scenario is then saved to ./Sims under the name in sim_name_input.
    /// </summary>
    public void iniciar_sim()
    {
        
        play = true;
        canvas_editando.SetActive(false);
        cog_ownship_slider.value = 0;
        sog_ownship_slider.value = 0;
        hdg_input_ownship.text = "0";
        follow_cog.isOn = false;
        GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().modo_simulacao = true;
        salvar_simulacao();
    }

    /// <summary>
    /// Accepts either decimal separator. When verificar_separador returns true, dots become commas
    /// before parsing, e.g. "1.5" becomes "1,5", otherwise commas become dots. float.Parse throws
    /// on empty or non-numeric text.
    /// </summary>
    public void set_current_spd(string valor)
    {
        if (Biblioteca_Utilidades.verificar_separador())
        {
            current_spd = float.Parse(valor.Replace(".", ","));
        }
        else
        {
            current_spd = float.Parse(valor.Replace(",", "."));
        }
    }

    public void set_current_dir(string valor)
    {
        if (Biblioteca_Utilidades.verificar_separador())
        {
            current_dir = float.Parse(valor.Replace(".", ","));
        }
        else
        {
            current_dir = float.Parse(valor.Replace(",", "."));
        }
    }

    /// <summary>
    /// Returns to the editor only when the radar script's simulation toggle is on, and puts the
    /// radar in stand-by.
    /// </summary>
    public void voltar_tela_sim()
    {
        if (GetComponent<Raycast_Radar_Script>().modo_simulacao.isOn)
        {
            play = false;
            canvas_editando.SetActive(true);
            GetComponent<Raycast_Radar_Script>().stand_by = true;
        }
    }

    /// <summary>
    /// A multiplayer client sends the COG through Multiplayer_script. Otherwise it is written to
    /// cog_comando, not to cog. The label always shows a dot separator, e.g. 7.5 gives "COG:
    /// 007.5º".
    /// </summary>
    public void set_onwship_cog(float valor)
    {
        if (GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor)
        {
            GetComponent<Multiplayer_script>().set_cog(valor);
            cog_txt_onwship.text = "COG: " + (valor).ToString("#000.0").Replace(",",".") + "º";
            if (follow_cog.isOn)
            {
                hdg_input_ownship.text = valor.ToString("#000.0");
            }
        }
        else
        {
            GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog_comando = valor;
            cog_txt_onwship.text = "COG: " + (valor).ToString("#000.0").Replace(",", ".") + "º";
            if (follow_cog.isOn)
            {
                hdg_input_ownship.text = valor.ToString("#000.0");
            }
        }
        
    }

    /// <summary>
    /// Same client/local split as COG, but locally the value goes straight into the ship's sog. The
    /// label shows one decimal, e.g. "SOG: 12.0 Knts".
    /// </summary>
    public void set_onwship_sog(float valor)
    {
        if (GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor)
        {
            GetComponent<Multiplayer_script>().set_sog(valor);
            sog_txt_onwship.text = "SOG: " + (valor).ToString("#0.0").Replace(",", ".") + " Knts";
        }
        else
        {
            GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().sog = valor;
            sog_txt_onwship.text = "SOG: " + (valor).ToString("#0.0").Replace(",", ".") + " Knts";
        }
    }

    /// <summary>
    /// A client always forwards the heading. Locally it is applied only while the ship's rot is 0
    /// or follow_cog is off, so a turning ship that follows COG ignores typed headings.
    /// </summary>
    public void set_onwship_hdg(string valor)
    {
        if (GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor)
        {
            if (Biblioteca_Utilidades.verificar_separador())
            {
                GetComponent<Multiplayer_script>().set_hdg(float.Parse(valor.Replace(".", ",")));
            }
            else
            {
                GetComponent<Multiplayer_script>().set_hdg(float.Parse(valor.Replace(",", ".")));
            }
            }
            
        else
        {
            if (GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().rot == 0 || !follow_cog.isOn)
            {
                if (Biblioteca_Utilidades.verificar_separador())
                {
                    GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().hdg = float.Parse(valor.Replace(".", ","));
                }
                else
                {
                    GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().hdg = float.Parse(valor.Replace(",", "."));
                }
            }
        }
        
        
    }

    /// <summary>
    /// Parses the rate of turn with the same separator handling and sends it to the server as a
    /// client, or to the local ship otherwise.
    /// </summary>
    public void set_onwship_rot(string valor)
    {
        if (GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor)
        {
            if (Biblioteca_Utilidades.verificar_separador())
            {
                GetComponent<Multiplayer_script>().set_rot(float.Parse(valor.Replace(".", ",")));
            }
            else
            {
                GetComponent<Multiplayer_script>().set_rot(float.Parse(valor.Replace(",", ".")));
            }
        }
        else
        {
            if (Biblioteca_Utilidades.verificar_separador())
            {
                GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().rot = float.Parse(valor.Replace(".", ","));
            }
            else
            {
                GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().rot = float.Parse(valor.Replace(",", "."));
            }
        }
        
    }

    /// <summary>
    /// Nudges COG by 0.5 degrees: valor 0 adds, any other value subtracts, e.g. 10 becomes 10.5.
    /// Unlike set_onwship_cog, this changes the ship's cog field directly. As a client, the local
    /// value is changed first and the result is sent.
    /// </summary>
    public void cog_fino(int valor)
    {
        if (GetComponent<Multiplayer_script>().multiplayer_on && !GetComponent<Multiplayer_script>().servidor)
        {
            float temp = 0;
            if (valor == 0)
            {
                GetComponent<Multiplayer_script>().set_cog(GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog += 0.5f);          
                temp = GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog;
            }
            else
            {
                GetComponent<Multiplayer_script>().set_cog(GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog -= 0.5f);               
                temp = GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog;
            }
            cog_txt_onwship.text = "COG: " + (temp).ToString("#000.0").Replace(",",".") + "º";
            if (follow_cog.isOn)
            {
                hdg_input_ownship.text = temp.ToString("#000.0");
            }
        }
        else
        {
            if (valor == 0)
            {
                GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog += 0.5f ;
            }
            else
            {
                GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog -= 0.5f;
            }
            float temp = GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().cog;
            cog_txt_onwship.text = "COG: " + (temp).ToString("#000.0").Replace(",", ".") + "º";
            if (follow_cog.isOn)
            {
                hdg_input_ownship.text = temp.ToString("#000.0");
            }
        }
    }

    /// <summary>
    /// Resets the NPC form for a new vessel. The MMSI field is prefilled, so the random MMSI in
    /// salvar_novo_Npc applies only if the user clears it.
    /// </summary>
    public void novo_npc()
    {
        nome_input.text = "NPC";
        mmsi_input.text = "999999999";
        texto_pos.text = "";
        pos_atual = Vector3.zero;
        cog_input.text = "0";
        sog_input.text = "0";
        hdg_input.text = "0";
        comprimento_input.text = "90";
        largura_input.text = "20";
        usar_rota.isOn = false;
        ais_on.isOn = true;
    }

    /// <summary>
    /// Opens the route panel and appends an empty waypoint list. It relies on rota_list.Count
    /// equalling rota_qtd beforehand, so the new list sits at index rota_qtd.
    /// </summary>
    public void nova_rota()
    {
        painel_rota.SetActive(true);
        // The default name is 1-based, e.g. with two routes committed it is "Route 3".
        route_name_input.text = "Route " + (rota_qtd + 1).ToString();
        rota_circular.isOn = false;
        rota_list.Add(new List<Vector3>());
    }

    /// <summary>
    /// Enters chart mode for waypoint input: left-click drags, right-click adds or drops, Enter
    /// leaves. Any pending NPC position pick is cancelled.
    /// </summary>
    public void posicionar_rota()
    {

        canvas_rota.SetActive(true);
        finalizar_rota.SetActive(true);
        camera_carta.SetActive(true);
        canvas_principal.SetActive(false);
        canvas_editando.SetActive(false);
        GetComponent<Raycast_Radar_Script>().main_camera.gameObject.SetActive(false);
        editando_rota = true;
        editando_pos = false;
        GetComponent<Modo_Noturno>().ligar_carta(true);
        pos_ownship = false;
    }

    /// <summary>
    /// Commits the route in the panel. Edits go to finalizar_edicao_rota. A new route with no
    /// points returns early and leaves the panel open.
    /// </summary>
    public void finalizar_rotas()
    {
        if (rota_editando != -1)
        {
            finalizar_edicao_rota();
            return;
        }

        if (rota_list[rota_qtd].Count == 0)
        {
            return;
        }
        if (rota_circular.isOn)
        {
            // Closes a circular route by repeating its first point at the end. editar_rota later
            // detects and strips this repeat.
            rota_list[rota_qtd].Add(rota_list[rota_qtd][0]);
        }

        painel_rota.SetActive(false);
        for (int i = 0; i < rotas_atuais_obj.Count; i++)
        {
            Destroy(rotas_atuais_obj[i]);
        }
        rotas_atuais_obj.Clear();
        GameObject temp_button = Instantiate(button_prefab);
        temp_button.name = "ROTA " + rota_qtd.ToString();
        temp_button.GetComponent<Button_Script>().texto.text = route_name_input.text;
        temp_button.transform.SetParent(rota_lista_parent.transform);
        temp_button.transform.localScale = new Vector3(1, 1, 1);
        button_list_rota.Add(temp_button);
        TMP_Dropdown.OptionData temp_opt = new TMP_Dropdown.OptionData();
        temp_opt.text = route_name_input.text;
        // Dropdown options are appended in the same order as rota_list, so option i names route i.
        rotas_dropdown.options.Add(temp_opt);

        List<string> file = new List<string>();
        file.Add(route_name_input.text);
        for (int i = 0; i < rota_list[rota_qtd].Count; i++)
        {
            // Each line after the name is "x;z", using the float's default string form, e.g.
            // "120.5;-40". The loaders accept either decimal separator. y is not saved.
            file.Add(rota_list[rota_qtd][i].x + ";" + rota_list[rota_qtd][i].z);
        }
        if (!Directory.Exists("./Routes"))
        {
            Directory.CreateDirectory("./Routes");
        }
        File.WriteAllLines("./Routes/" + route_name_input.text + ".route", file.ToArray());
        // Incremented last, after the list at the old index is complete.
        rota_qtd++;
    }

    /// <summary>
    /// Commits an edited route. It re-closes circular routes, renames the button and every dropdown
    /// option whose text matched the old name, and writes the .route file under the current name.
    /// </summary>
    void finalizar_edicao_rota()
    {
        if (rota_circular.isOn)
        {
            rota_list[rota_editando].Add(rota_list[rota_editando][0]);
        }
        painel_rota.SetActive(false);
        for (int i = 0; i < rotas_atuais_obj.Count; i++)
        {
            Destroy(rotas_atuais_obj[i]);
        }
        rotas_atuais_obj.Clear();
        button_list_rota[rota_editando].GetComponent<Button_Script>().texto.text = route_name_input.text;
        for (int i = 0; i< rotas_dropdown.options.Count; i++)
        {
            if (rotas_dropdown.options[i].text == nome_rota_anterior)
            {
                rotas_dropdown.options[i].text = route_name_input.text;
            }
        }

        List<string> file = new List<string>();
        file.Add(route_name_input.text);
        for (int i = 0; i < rota_list[rota_editando].Count; i++)
        {
            file.Add(rota_list[rota_editando][i].x + ";" + rota_list[rota_editando][i].z);
        }
        if (!Directory.Exists("./Routes"))
        {
            Directory.CreateDirectory("./Routes");
        }
        File.WriteAllLines("./Routes/" + route_name_input.text + ".route", file.ToArray());
        rota_editando = -1;

    }

    /// <summary>
    /// Leaves the chart view only. Waypoints, markers and the route panel are kept.
    /// </summary>
    public void sair_edicao_rota()
    {
        camera_carta.SetActive(false);
        canvas_principal.SetActive(true);
        canvas_editando.SetActive(true);
        finalizar_rota.SetActive(false);
        GetComponent<Modo_Noturno>().ligar_carta(false);
        GetComponent<Raycast_Radar_Script>().main_camera.gameObject.SetActive(true);
        editando_rota = false;
    }
    /// <summary>
    /// Closes the route panel and destroys the markers. An edited circular route gets back the
    /// closing point that editar_rota removed, so its stored form stays circular.
    /// </summary>
    public void cancelar_rota()
    {
        painel_rota.SetActive(false);
        for (int i = 0; i < rotas_atuais_obj.Count; i++)
        {
            Destroy(rotas_atuais_obj[i]);
        }
        rotas_atuais_obj.Clear();

        // When the route is new, its list is removed, so the next new route starts empty.
        if (rota_editando != -1 && rota_circular.isOn)
        {
            rota_list[rota_editando].Add(rota_list[rota_editando][0]);
        }
        else if (rota_editando == -1)
        {
            rota_list.RemoveAt(rota_qtd);
        }
        rota_editando = -1;
    }


    /// <summary>
    /// Hides the NPC panel and clears ultimo_editando, so the next save creates a new NPC.
    /// </summary>
    public void cancelar_npc()
    {
        ultimo_editando = -1;
        painel_npc.SetActive(false);
    }

    /// <summary>
    /// Loads an .npc file: an empty caminho opens a file browser in ./NPCs, and an empty result
    /// (e.g. a cancelled dialog) returns. The first line must hold at least eleven fields, or
    /// indexing throws.
    /// </summary>
    public void carregar_npc(string caminho)
    {
        string file_path = caminho;
        if (caminho =="")
        {
            file_path = FileBrowser.OpenSingleFile("", "./NPCs", "npc");
        }
        
        if (file_path == "")
        {
            return;
        }
        string[] file_temp = Biblioteca_Utilidades.abrir_txt(file_path);
        string[] temp = file_temp[0].Split(';');
        GameObject temp_button = Instantiate(button_prefab);
        temp_button.name = "NPC " + npc_qtd.ToString();
        npc_qtd++;
        temp_button.GetComponent<Button_Script>().texto.text = temp[0];
        temp_button.transform.SetParent(lista_npcs_parent.transform);
        temp_button.transform.localScale = new Vector3(1, 1, 1);
        button_list_npc.Add(temp_button);
        // Fields 0 to 8 are rebuilt into the same nine-field string salvar_novo_Npc passes to
        // criar_npc. Fields 9 and 10 are the x and z position.
        string dados_npc = temp[0] + ";" + temp[1] + ";" + temp[2] + ";" + temp[3] + ";" + temp[4] + ";" + temp[5] + ";" + temp[6] + ";" + temp[7] + ";" + temp[8];
        if (Biblioteca_Utilidades.verificar_separador())
        {
            pos_atual = new Vector3(float.Parse(temp[9].Replace(".", ",")), 0, float.Parse(temp[10].Replace(".", ",")));
        }
        else
        {
            pos_atual = new Vector3(float.Parse(temp[9].Replace(",", ".")), 0, float.Parse(temp[10].Replace(",", ".")));
        }
        GetComponent<Geolocalidade_Script>().criar_npc(dados_npc);
        // pos_atual holds the loaded position only during criar_npc. Clearing it keeps it from
        // leaking into the NPC form.
        pos_atual = Vector3.zero;
    }

    public void carregar_rota(string caminho)
    {
        string file_path = caminho;
        if (caminho == "")
        {
            file_path = FileBrowser.OpenSingleFile("", "./Routes", "route");
        }

        if (file_path == "")
        {
            return;
        }
        string[] file_temp = Biblioteca_Utilidades.abrir_txt(file_path);
        rota_list.Add(new List<Vector3>());

        for (int i = 1; i < file_temp.Length; i++)
        {
            if (Biblioteca_Utilidades.verificar_separador())
            {
                // Points get y = 10, the same height Update gives waypoints placed by clicks.
                rota_list[rota_qtd].Add(new Vector3(float.Parse(file_temp[i].Split(';')[0].Replace(".", ",")), 10, float.Parse(file_temp[i].Split(';')[1].Replace(".", ","))));
            }
            else
            {
                rota_list[rota_qtd].Add(new Vector3(float.Parse(file_temp[i].Split(';')[0].Replace(",", ".")), 10, float.Parse(file_temp[i].Split(';')[1].Replace(",", "."))));
            }
        }
        GameObject temp_button = Instantiate(button_prefab);
        temp_button.name = "ROTA " + rota_qtd.ToString();
        temp_button.GetComponent<Button_Script>().texto.text = file_temp[0];
        temp_button.transform.SetParent(rota_lista_parent.transform);
        temp_button.transform.localScale = new Vector3(1, 1, 1);
        button_list_rota.Add(temp_button);
        TMP_Dropdown.OptionData temp_opt = new TMP_Dropdown.OptionData();
        temp_opt.text = file_temp[0];
        // The dropdown option is added in the same order as rota_list, as in finalizar_rotas.
        rotas_dropdown.options.Add(temp_opt);
        
        rota_qtd++;
    }

    /// <summary>
    /// Writes a .sim file: name, own-ship "x;z", "current direction;current speed", location
    /// dropdown index. Then one route file name per route button, followed by one NPC file name per
    /// NPC button, both taken from the button labels.
    /// </summary>
    public void salvar_simulacao()
    {
        List<string> file = new List<string>();
        file.Add(sim_name_input.text);
        file.Add(GetComponent<Raycast_Radar_Script>().navio.transform.position.x.ToString() + ";" + GetComponent<Raycast_Radar_Script>().navio.transform.position.z.ToString());
        file.Add(current_dir.ToString() + ";" + current_spd.ToString());
        file.Add(localidade_Dropdown.value.ToString());
        // Routes are listed before NPCs. carregar_simulacao loads in file order, so routes are in
        // rota_list and the dropdown before NPCs that name them are created.
        for (int i = 0; i < button_list_rota.Count; i++)
        {
            file.Add(button_list_rota[i].GetComponentInChildren<TextMeshProUGUI>().text + ".route");
        }
        for (int i = 0; i < button_list_npc.Count; i++)
        {
            file.Add(button_list_npc[i].GetComponentInChildren<TextMeshProUGUI>().text + ".npc");
        }
        
        if (!Directory.Exists("./Sims"))
        {
            Directory.CreateDirectory("./Sims");
        }
        File.WriteAllLines("./Sims/" + sim_name_input.text + ".sim", file.ToArray());
    }

    /// <summary>
    /// Reads a .sim file in the layout written by salvar_simulacao. It restores the name, own-ship
    /// position, current and location, then loads every listed route and NPC from ./Routes and
    /// ./NPCs.
    /// </summary>
    public void carregar_simulacao()
    {
        string file_path = FileBrowser.OpenSingleFile("", "./Sims", "sim");
        if (file_path == "")
        {
            return;
        }
        string[] file_temp = Biblioteca_Utilidades.abrir_txt(file_path);
        sim_name_input.text = file_temp[0];
        if (Biblioteca_Utilidades.verificar_separador())
        {
            GetComponent<Raycast_Radar_Script>().navio.transform.position = new Vector3(float.Parse(file_temp[1].Split(';')[0].Replace(".", ",")) ,0, float.Parse(file_temp[1].Split(';')[1].Replace(".", ",")));
            // The current inputs receive the separator-normalized text as well, so the fields show
            // what was parsed.
            current_dir_input.text = file_temp[2].Split(';')[0].Replace(".", ",");
            current_spd_input.text = file_temp[2].Split(';')[1].Replace(".", ",");
            current_spd = float.Parse(file_temp[2].Split(';')[1].Replace(".", ","));
            current_dir = float.Parse(file_temp[2].Split(';')[0].Replace(".", ","));
        }
        else
        {
            GetComponent<Raycast_Radar_Script>().navio.transform.position = new Vector3(float.Parse(file_temp[1].Split(';')[0].Replace(",", ".")), 0, float.Parse(file_temp[1].Split(';')[1].Replace(",", ".")));
            current_dir_input.text = file_temp[2].Split(';')[0].Replace(",", ".");
            current_spd_input.text = file_temp[2].Split(';')[1].Replace(",", ".");
            current_spd = float.Parse(file_temp[2].Split(';')[1].Replace(",", "."));
            current_dir = float.Parse(file_temp[2].Split(';')[0].Replace(",", "."));
        }
        localidade_Dropdown.value = int.Parse(file_temp[3]);
        for (int i = 4; i < file_temp.Length; i++)
        {
            if (file_temp[i].Contains(".npc"))
            {
                carregar_npc("./NPCs/" + file_temp[i]);
            }
            else if (file_temp[i].Contains(".route"))
            {
                carregar_rota("./Routes/" + file_temp[i]);
            }
        }
    }

    /// <summary>
    /// Deletes the NPC being edited. The same index is removed from the vessel, button and AIS
    /// lists to keep them aligned, and each remaining button is renamed to its new index.
    /// </summary>
    public void excluir_npc()
    {
        Destroy(GetComponent<Geolocalidade_Script>().navios_npc[ultimo_editando]);
        GetComponent<Geolocalidade_Script>().navios_npc.RemoveAt(ultimo_editando);
        Destroy(button_list_npc[ultimo_editando]);
        // Removes the AIS entry at the same index, so ais_list stays aligned with navios_npc.
        Destroy(GetComponent<AIS_Script>().ais_list[ultimo_editando]);
        GetComponent<AIS_Script>().ais_list.RemoveAt(ultimo_editando);
        // Removes the destroyed button's entry. Later buttons shift down one index, which is why
        // the loop below renames them.
        button_list_npc.Remove(button_list_npc[ultimo_editando]);
        for (int i = 0; i < button_list_npc.Count; i++)
        {
            button_list_npc[i].name = "NPC " + i.ToString();
        }
        // Resyncing the count continues new button names after the survivors, e.g. deleting one of
        // four NPCs makes the next one "NPC 3".
        npc_qtd = button_list_npc.Count;
        // Clears ultimo_editando and hides the NPC panel, since the edited vessel no longer
        // exists.
        cancelar_npc();
    }

}
