/*
 * Drives one radar marker in one of two roles set by alvo_click: a target clicked on the radar, or
 * an AIS marker tied to a ship. Each frame a clicked target tries to link itself to the nearest
 * AIS marker's ship. It then moves through acquisition, valid and fading states on timers,
 * changing sprite and colour, and is destroyed if the link never forms or goes stale. AIS markers
 * copy heading, course, speed and position text from their ship, refreshed on a timer in
 * simulation mode. Selection goes through preencher_tabela, which fills or clears the manager's
 * AIS table, passes the selection to linked partners and clears the other active entries of the
 * same list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Click_Alvo_Script : MonoBehaviour
{
    public TextMeshProUGUI nome_txt;
    /// <summary>
    /// Start of the current timed phase; it is reset when fading begins and measures both the 15 s
    /// acquisition limit and the 10 s fade.
    /// </summary>
    public System.DateTime tempo_alvo;
    /// <summary>
    /// Time the AIS link was made; a link older than 40 s starts fading, and one older than 60 s
    /// lets the fade end in destruction.
    /// </summary>
    public System.DateTime tempo_ultimo_hit;
    public GameObject ais_relacionado;
    public GameObject manager;
    public GameObject navio_relacionado;
    public GameObject marca_ativo;
    public bool alvo_click;
    public bool desligando;
    public bool ais_com_alvo;
    public bool ativo;
    public bool alvo_valido;
    /// <summary>
    /// Colour restored while this target is not the active one; it is saved before the highlight
    /// colour overwrites the Image.
    /// </summary>
    Color ultima_cor;
    public Sprite normal, alvo_selecionado,aquisicao,valido;
    public bool att_ais = true;
    public string ais_lat, ais_long, ais_cog, ais_sog, ais_hdg,but_MMSI;
    /// <summary>
    /// Highlight colours for the active entry; the code compares against both so that a highlight
    /// is never saved into ultima_cor.
    /// </summary>
    Color cor_padrao_verde = new Color(1, 1, 0), cor_padrao_amarelo = new Color(0, 1, 0);
    /// <summary>
    /// World position of a clicked target while it is unlinked; each frame it is shifted by the
    /// rotated image offset and projected to the screen.
    /// </summary>
    public Vector3 pos_atual = new Vector3(0, 0, 0);
    bool modo_simulacao;
    System.DateTime contador_simulacao;
    /// <summary>
    /// Random integer from -2 to 3, so in simulation mode each marker refreshes its AIS text every
    /// 8 to 13 seconds.
    /// </summary>
    float value_ais;
    // Start is called before the first frame update
    void Start()
    {
        manager = GameObject.FindGameObjectWithTag("Manager");
        ultima_cor = new Color(1, 1, 1);
        tempo_alvo = System.DateTime.Now;
        tempo_ultimo_hit = System.DateTime.Now;

        // Only AIS markers have ship data to read at start.
        if (!alvo_click)
        {
            att_ais_func();
        }
        // Simulation mode is read only here, so toggling it later does not change this marker.
        modo_simulacao = manager.GetComponent<Raycast_Radar_Script>().modo_simulacao.isOn;
        if (modo_simulacao)
        {
            contador_simulacao = System.DateTime.Now;
            value_ais = Random.RandomRange(-2, 4);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        // Keeps the label unrotated and pinned to the icon, then offsets it: left and up for
        // clicked targets, right and higher for AIS markers.
        nome_txt.transform.eulerAngles = Vector3.zero;
        nome_txt.transform.position = transform.position;
        if (alvo_click)
        {
            nome_txt.transform.position = new Vector3(nome_txt.transform.position.x - 5,nome_txt.transform.position.y + 20, nome_txt.transform.position.z);
        }
        else
        {
            nome_txt.transform.position = new Vector3(nome_txt.transform.position.x + 5, nome_txt.transform.position.y + 30, nome_txt.transform.position.z);
        }
        if (modo_simulacao)
        {
            if(System.DateTime.Now.Subtract(contador_simulacao).TotalSeconds > 10 + value_ais)
            {
                contador_simulacao = System.DateTime.Now;
                att_ais = true;
                att_ais_func();
            }
        }
        if (alvo_click)
        {
            if(ais_relacionado == null)
            {
                Camera temp_cam = manager.GetComponent<Raycast_Radar_Script>().main_camera;
                Vector3 NewPosition = new Vector3();
                float img_pos_x = manager.GetComponent<Raycast_Radar_Script>().offset_img_x;
                float img_pos_y = manager.GetComponent<Raycast_Radar_Script>().offset_img_y;
                // Rotates the image offset by the camera yaw so the mark stays on its world point
                // as the view turns; at a yaw of 90° the x offset moves onto -z.
                float cos_cam = Mathf.Cos(temp_cam.transform.eulerAngles.y * Mathf.PI / 180);
                float sen_cam = Mathf.Sin(temp_cam.transform.eulerAngles.y * Mathf.PI / 180);
                NewPosition = new Vector3(pos_atual.x + img_pos_x * cos_cam + img_pos_y * sen_cam, 0, pos_atual.z + img_pos_y * cos_cam + img_pos_x * -sen_cam);

                NewPosition = temp_cam.WorldToScreenPoint(NewPosition);
                transform.position = NewPosition;
            }
            if (ais_relacionado)
            {
                // A linked target whose link is older than 40 s starts fading once, dropping its
                // validity and showing the acquisition sprite.
                if (System.DateTime.Now.Subtract(tempo_ultimo_hit).TotalSeconds > 40 && !desligando)
                {
                    desligando = true;
                    tempo_alvo = System.DateTime.Now;
                    alvo_valido = false;
                    GetComponent<Image>().sprite = aquisicao;
                }
            }
            // Unlinked for 15 s, or already fading: shows the warning colour (yellow when
            // cor_atual_radar is 2, red otherwise) and starts the fade timer only the first time,
            // so it is not restarted every frame.
            if ((System.DateTime.Now.Subtract(tempo_alvo).TotalSeconds > 15 && ais_relacionado == null) || desligando)
            {
                
                if (manager.GetComponent<Raycast_Radar_Script>().cor_atual_radar == 2)
                {
                    GetComponent<Image>().color = new Color(1, 1, 0);
                    nome_txt.color = new Color(1, 1, 0);
                    ultima_cor = new Color(1, 1, 0);
                }
                else
                {
                    GetComponent<Image>().color = new Color(1, 0, 0);
                    nome_txt.color = new Color(1, 0, 0);
                    ultima_cor = new Color(1, 0, 0);
                }
                if (!desligando)
                {
                    tempo_alvo = System.DateTime.Now;
                    desligando = true;
                }
                GetComponent<Image>().sprite = aquisicao;

            }
            else if(System.DateTime.Now.Subtract(tempo_alvo).TotalSeconds > 15 && ais_relacionado && !alvo_valido)
            {
                alvo_valido = true;
                if (ativo)
                {
                    preencher_tabela();
                }
                GetComponent<Image>().sprite = valido;
            }
            if(desligando)
            {
                // After 10 s of fading, a target that is unlinked or whose link is 60 s old is
                // removed; otherwise it returns to valid. A target that never links shows
                // acquisition at 0 s, starts fading at 15 s and is destroyed near 25 s.
                if (System.DateTime.Now.Subtract(tempo_alvo).TotalSeconds > 10)
                {
                    if (ais_relacionado == null || System.DateTime.Now.Subtract(tempo_ultimo_hit).TotalSeconds > 60)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        desligando = false;
                        GetComponent<Image>().sprite = valido;
                    }
                }
                
            }
            if (ais_relacionado == null)
            {
                List<GameObject> list_ais_alvo = manager.GetComponent<AIS_Script>().ais_list;
                
                float menor_distancia = 9999;
                for (int i = 0; i < list_ais_alvo.Count; i++)
                {
                    // Undoes the screen projection and the rotated image offset so that the
                    // target's position can be compared with ship world positions.
                    Vector3 pos_alvo = manager.GetComponent<Raycast_Radar_Script>().main_camera.ScreenToWorldPoint(transform.position);

                    Camera temp_cam = manager.GetComponent<Raycast_Radar_Script>().main_camera;

                    float img_pos_x = manager.GetComponent<Raycast_Radar_Script>().offset_img_x;
                    float img_pos_y = manager.GetComponent<Raycast_Radar_Script>().offset_img_y;
                    float cos_cam = Mathf.Cos(temp_cam.transform.eulerAngles.y * Mathf.PI / 180);
                    float sen_cam = Mathf.Sin(temp_cam.transform.eulerAngles.y * Mathf.PI / 180);
                    pos_alvo = new Vector3(pos_alvo.x - img_pos_x * cos_cam - img_pos_y * sen_cam, 0, pos_alvo.z - img_pos_y * cos_cam - img_pos_x * -sen_cam);
                    float distancia = Vector3.Distance(list_ais_alvo[i].GetComponent<Click_Alvo_Script>().navio_relacionado.transform.position, pos_alvo);

                    // Keeps the closest ship within 150 units. This target's label is appended to
                    // that marker's MMSI to form the string later passed to the table.
                    if (distancia < 150 && distancia < menor_distancia)
                    {
                        menor_distancia = distancia;
                        ais_relacionado = list_ais_alvo[i];
                        navio_relacionado = list_ais_alvo[i].GetComponent<Click_Alvo_Script>().navio_relacionado;
                        but_MMSI = list_ais_alvo[i].GetComponent<Click_Alvo_Script>().but_MMSI + nome_txt.text;
                        tempo_ultimo_hit = System.DateTime.Now;
                    }
                }
                // Only the nearest ship is linked back to this target.
                if (navio_relacionado)
                {
                    // The chosen ship points back at this target, which preencher_tabela uses to
                    // find its AIS marker.
                    navio_relacionado.GetComponent<Ship_Script>().alvo_relacionado = gameObject;
                }
            }
            else
            {
                // Flags the linked AIS marker as having a target; the colour turns white only
                // while the target is not fading, so the warning colour stays.
                if (!ais_relacionado.GetComponent<Click_Alvo_Script>().ais_com_alvo)
                {
                    ais_relacionado.GetComponent<Click_Alvo_Script>().ais_com_alvo = true;
                }
                if (!desligando)
                {
                    GetComponent<Image>().color = new Color(1, 1, 1);
                    ultima_cor = new Color(1, 1, 1);  
                }
                
                
            }
            if (ativo)
            {
                // Saves the current colour unless it is already a highlight, so deselecting
                // restores the colour the target had before it was highlighted.
                if (GetComponent<Image>().color != cor_padrao_verde && GetComponent<Image>().color != cor_padrao_amarelo)
                {
                    ultima_cor = GetComponent<Image>().color;
                }
                if (manager.GetComponent<Raycast_Radar_Script>().cor_atual_radar == 1)
                {
                    GetComponent<Image>().color = cor_padrao_amarelo;
                }
                else
                {
                    GetComponent<Image>().color = cor_padrao_verde;
                }
                
                nome_txt.color = new Color(1, 1, 0);
                // Delete removes the selected target, clears the table and marks the linked ship
                // inactive.
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    if (ativo)
                    {
                        manager.GetComponent<AIS_Script>().resetar_tabela_target();
                    }
                    if (ais_relacionado)
                    {
                        ais_relacionado.GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().ativo = false;
                    }

                    Destroy(gameObject);
                }
            }
            else
            {
                GetComponent<Image>().color = ultima_cor;
                nome_txt.color = ultima_cor;
            }
        }
        else
        {
            // AIS markers are green when cor_atual_radar is 2 and red otherwise; marca_ativo is
            // shown only for the active marker, kept upright and coloured like the highlight.
            if (manager.GetComponent<Raycast_Radar_Script>().cor_atual_radar == 2)
            {
                GetComponent<Image>().color = new Color(0, 1, 0);
                nome_txt.GetComponent<TextMeshProUGUI>().color = new Color(0, 1, 0);
            }
            else
            {
                GetComponent<Image>().color = new Color(1, 0, 0);
                nome_txt.GetComponent<TextMeshProUGUI>().color = new Color(1, 0, 0);
            }
            if (ativo)
            {

                marca_ativo.SetActive(true);
            }
            else
            {
                marca_ativo.SetActive(false);
            }
            if (marca_ativo.activeSelf)
            {
                marca_ativo.transform.eulerAngles = Vector3.zero;
                if (manager.GetComponent<Raycast_Radar_Script>().cor_atual_radar == 1)
                {
                    marca_ativo.GetComponent<Image>().color = cor_padrao_amarelo;
                }
                else
                {
                    marca_ativo.GetComponent<Image>().color = cor_padrao_verde;
                }
                
            }
        }
    }

    public void preencher_tabela()
    {
        // Valid targets and any AIS marker fill the table with but_MMSI; a target that is not yet
        // valid clears the table instead.
        if(alvo_valido || !alvo_click)
        {
            manager.GetComponent<AIS_Script>().preencher_tabela(but_MMSI);
        }
        if (alvo_click && !alvo_valido)
        {
            manager.GetComponent<AIS_Script>().resetar_tabela_target();
        }
        // An active AIS marker also selects its inactive linked targets. Their call runs after
        // this fill, so the last fill or reset comes from them. The not-active checks here and in
        // the next block stop the two from calling each other back.
        if (ativo && !alvo_click)
        {
            List<GameObject> navios_temp = manager.GetComponent<AIS_Script>().alvo_list;
            for (int i = 0; i < navios_temp.Count; i++)
            {
                if (navios_temp[i].GetComponent<Click_Alvo_Script>().ais_relacionado == gameObject && !navios_temp[i].GetComponent<Click_Alvo_Script>().ativo)
                {
                    navios_temp[i].GetComponent<Click_Alvo_Script>().preencher_tabela();
                }
            }
        }
        // An active target, with AIS on, refreshes the AIS markers whose ship points back at it
        // and reports ais_existe.
        if (ativo && alvo_click && manager.GetComponent<AIS_Script>().ais_on)
        {
            List<GameObject> navios_temp = manager.GetComponent<AIS_Script>().ais_list;
            for (int i = 0; i < navios_temp.Count; i++)
            {
                if (navios_temp[i].GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().alvo_relacionado == gameObject && navios_temp[i].GetComponent<Click_Alvo_Script>().navio_relacionado.GetComponent<Ship_Script>().ais_existe)
                {
                    navios_temp[i].GetComponent<Click_Alvo_Script>().preencher_tabela();
                }
            }
        }



        // Deactivates every entry of this instance's own list (AIS markers or clicked targets) and
        // then sets this one active, so the call ends with this as the active entry of its list.
        List<GameObject> list_ais = manager.GetComponent<AIS_Script>().ais_list;

        if (!alvo_click)
        {
            for (int i = 0; i < list_ais.Count; i++)
            {
                list_ais[i].GetComponent<Click_Alvo_Script>().ativo = false;
            }
        }
        else
        {
            list_ais = manager.GetComponent<AIS_Script>().alvo_list;
            for (int i = 0; i < list_ais.Count; i++)
            {
                list_ais[i].GetComponent<Click_Alvo_Script>().ativo = false;
            }
        }
        ativo = true;
    }
    /// <summary>
    /// Fills the display strings from the linked ship and changes nothing when no ship is linked.
    /// Commas become dots for comma-decimal cultures: hdg 45.2 shows as "045.2º" and sog 7.5 as
    /// "7.50 knts".
    /// </summary>
    public void att_ais_func()
    {
        if (!navio_relacionado)
        {
            return;
        }
        Ship_Script temp = navio_relacionado.GetComponent<Ship_Script>();
        ais_hdg = temp.hdg.ToString("#000.0").Replace(",", ".") + "º";
        ais_cog = temp.cog.ToString("#000.0").Replace(",", ".") + "º";
        ais_sog = temp.sog.ToString("#0.00").Replace(",", ".") + " knts";
        ais_lat = temp.lat_txt;
        ais_long = temp.long_txt;
    }
}
