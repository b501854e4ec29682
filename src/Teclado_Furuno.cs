/*
 * Turns packets from a serial keyboard into radar UI actions, once per frame. Update takes the
 * packet held in Serial_Thread.leitura and clears it. It matches code substrings such as "A44" in
 * a fixed order. It then moves sliders, flips a toggle, steps a dropdown or calls Lines_Control,
 * Raycast_Radar_Script, AIS_Script, Geolocalidade_Script and Modo_Noturno on the same GameObject.
 * A repeated packet is filtered through anterior and tempo_minimo. Trackball packets warp the
 * system cursor relative to its last known position, and click packets feed a synthetic touch to
 * the event system through ClickAt.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Deriving from StandaloneInputModule supplies the input property and the GetTouchPointerEventData
/// and ProcessTouchPress helpers that ClickAt relies on.
/// </summary>
public class Teclado_Furuno : StandaloneInputModule
{

    public Slider ganho;
    public Slider rain;
    public Slider sea;
    public Slider brill;
    public Toggle offcenter;
    public TMP_Dropdown vector_time;

    /// <summary>
    /// Chooses which of the two lines (1 or 2) the A40 bearing packets adjust. A11 sets it or
    /// alternates it, and A19 uses it to pick the offset line.
    /// </summary>
    public int ebl_selecionada = 1;
    /// <summary>
    /// Chooses which of the two lines (1 or 2) the A45 range packets adjust. A31 sets it or
    /// alternates it.
    /// </summary>
    public int vrm_selecionada = 1;

    /// <summary>
    /// Time of the last accepted packet. Once 0.3 s have passed since then, anterior is cleared so
    /// the same key can act again.
    /// </summary>
    DateTime tempo_minimo;
    /// <summary>
    /// Last accepted packet, kept for duplicate filtering and for the hold-to-hide behaviour of
    /// A18.
    /// </summary>
    string anterior = "";
    /// <summary>
    /// Local on/off state sent to Modo_Noturno on every A12 press; it starts false, so the first
    /// press turns chart mode on.
    /// </summary>
    bool carta_ligada; 
    /// <summary>
    /// Local on/off state sent to Modo_Noturno on every A13 press; it starts false, so the first
    /// press turns night mode on.
    /// </summary>
    bool modo_noturno; 
    public Image ebl_1;
    public Image ebl_2;
    public Image vrm_1;
    public Image vrm_2;
    /// <summary>
    /// Cursor position cached while the cursor is visible; trackball deltas are added to it before
    /// warping.
    /// </summary>
    float mouse_x;
    float mouse_y;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // While the cursor is hidden the cache is not refreshed, so trackball movement starts from
        // the last point seen while it was visible.
        if(Cursor.visible)
        {
            mouse_x = input.mousePosition.x;
            mouse_y = input.mousePosition.y;
        }

        // Each highlight image returns to white whenever the Lines_Control object paired with it
        // here is inactive. A yellow highlight therefore only remains on an active line. The
        // pairing is ebl_1 with vrm1, ebl_2 with vrm2, vrm_1 with ebl1 and vrm_2 with ebl2.
        if (!GetComponent<Lines_Control>().vrm1.gameObject.activeSelf)
        {
            ebl_1.color = new Color (1, 1, 1);
        }

        if (!GetComponent<Lines_Control>().vrm2.gameObject.activeSelf)
        {
            ebl_2.color = new Color (1, 1, 1);
        }
        if (!GetComponent<Lines_Control>().ebl1.gameObject.activeSelf)
        {
            vrm_1.color = new Color (1, 1, 1);
        }
        if (!GetComponent<Lines_Control>().ebl2.gameObject.activeSelf)
        {
            vrm_2.color = new Color (1, 1, 1);
        }

        // Packets are handled only while the serial reader component is enabled.
        if(GetComponent<Serial_Thread>().enabled)
        {
            string leitura = GetComponent<Serial_Thread>().leitura;
            // O pacote sai da porta ao ser lido: um pacote malformado falha uma vez, nao a cada quadro
            GetComponent<Serial_Thread>().leitura = "";

            if(leitura != "")
            {
                // An identical packet is ignored unless it contains a comma, so value-bearing
                // packets such as "A44,49" act on every repeat. Ignored repeats do not refresh
                // tempo_minimo. A held "A17" therefore acts once, then again roughly every 0.3 s
                // as anterior expires.
                if(anterior != leitura || anterior.Contains(","))
                {
                    // Matching uses Contains in this order, so the first code found in the packet
                    // wins within a chain. A packet without a comma makes the Split index throw,
                    // which ends this Update before anterior is updated.
                    if(leitura.Contains("A44")) // Gain +/-
                    {
                        // The number after the comma sets direction: below 50 increments, above 50
                        // decrements, exactly 50 does nothing. For example, "A44,49" raises gain
                        // by 1. Slider.value is clamped to the slider's own min and max.
                        if(int.Parse(leitura.Split(new char[] {','})[1]) < 50)
                        {
                            ganho.value +=1;
                        }
                        else if(int.Parse(leitura.Split(new char[] {','})[1]) > 50)
                        {
                            ganho.value -=1;
                        }
                    }
                    else if(leitura.Contains("A43")) // Sea +/-
                    {
                        if(int.Parse(leitura.Split(new char[] {','})[1]) < 50)
                        {
                            // Sea moves in steps of 500, unlike the steps of 1 for gain and rain
                            // and 20 for brightness.
                            sea.value +=500;
                        }
                        else if(int.Parse(leitura.Split(new char[] {','})[1]) > 50)
                        {
                            sea.value -=500;
                        }
                    }
                    // This test starts a new if chain, so packets already handled by A44 or A43
                    // are still checked against every later code.
                    if(leitura.Contains("A42")) // rain +/-
                    {
                        if(int.Parse(leitura.Split(new char[] {','})[1]) < 50)
                        {
                            rain.value +=1;
                        }
                        else if(int.Parse(leitura.Split(new char[] {','})[1]) > 50)
                        {
                            rain.value -=1;
                        }
                    }
                    else if(leitura.Contains("A41")) //brill +/-
                    {
                        if(int.Parse(leitura.Split(new char[] {','})[1]) < 50)
                        {
                            brill.value += 20;
                        }
                        else if(int.Parse(leitura.Split(new char[] {','})[1]) > 50)
                        {
                            brill.value -= 20;
                        } 
                    }
                    else if(leitura.Contains("A35")) //RANGE -UP
                    {
                        GetComponent<Raycast_Radar_Script>().alterar_range(1);
                    }
                    else if(leitura.Contains("A36")) //RANGE + DOWN
                    {
                        GetComponent<Raycast_Radar_Script>().alterar_range(-1);
                    }
                    else if(leitura.Contains("A17")) //Standby
                    {
                        GetComponent<Raycast_Radar_Script>().ligar_standby();
                    }
                    else if(leitura.Contains("A16")) //ACK
                    {
                        GetComponent<Geolocalidade_Script>().ack_alarm_func();
                    }
                    else if(leitura.Contains("A33")) //AIS Info
                    {
                        GetComponent<AIS_Script>().click_duplo = true;
                    }
                    else if(leitura.Contains("A11")) //EBL1/EBL2 Botão
                    {
                        
                        // The first press shows vrm1 (index 3) and the next shows vrm2 (index 4).
                        // Once both are visible, further presses only alternate ebl_selecionada
                        // and move the yellow highlight.
                        if(!GetComponent<Lines_Control>().vrm1.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(3);
                            ebl_selecionada = 1;
                            ebl_1.color = new Color (1, 1, 0);
                            ebl_2.color = new Color (1, 1, 1);
                        }
                        else if(!GetComponent<Lines_Control>().vrm2.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(4);
                            ebl_selecionada = 2;
                            ebl_1.color = new Color (1, 1, 1);
                            ebl_2.color = new Color (1, 1, 0);
                        }
                        else if (ebl_selecionada == 1)
                        {
                            ebl_selecionada = 2;
                            ebl_1.color = new Color (1, 1, 1);
                            ebl_2.color = new Color (1, 1, 0);
                        }
                        else
                        {
                            ebl_selecionada = 1;
                            ebl_1.color = new Color (1, 1, 0);
                            ebl_2.color = new Color (1, 1, 1);
                        }
                    }
                    else if(leitura.Contains("A10")) // EBL1/EBL2 Off 
                    {
                        // Only the first visible line among vrm1 and vrm2 is passed to
                        // ligar_ebl_VRM, with the same index A11 used to show it.
                        if(GetComponent<Lines_Control>().vrm1.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(3);
                        }
                        else if(GetComponent<Lines_Control>().vrm2.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(4);
                        }
                    }
                    else if(leitura.Contains("A30")) // VRM1/VRM2 Off
                    {
                        // Same pattern for ebl1 and ebl2, using indices 1 and 2.
                        if(GetComponent<Lines_Control>().ebl1.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(1);
                        }
                        else if(GetComponent<Lines_Control>().ebl2.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(2);
                        }
                    }
                    else if(leitura.Contains("A31")) // VRM1/VRM2 Botão 
                    {
                        
                        // Mirrors A11 for ebl1 and ebl2 with indices 1 and 2, tracking
                        // vrm_selecionada and the vrm_1/vrm_2 highlights.
                        if(!GetComponent<Lines_Control>().ebl1.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(1);
                            vrm_selecionada = 1;
                            vrm_1.color = new Color (1, 1, 0);
                            vrm_2.color = new Color (1, 1, 1);
                        }
                        else if(!GetComponent<Lines_Control>().ebl2.gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ligar_ebl_VRM(2);
                            vrm_selecionada = 2;
                            vrm_1.color = new Color (1, 1, 1);
                            vrm_2.color = new Color (1, 1, 0);
                        }
                        else if (vrm_selecionada == 1)
                        {
                            vrm_selecionada = 2;
                            vrm_1.color = new Color (1, 1, 1);
                            vrm_2.color = new Color (1, 1, 0);
                        }
                        else
                        {
                            vrm_selecionada = 1;
                            vrm_1.color = new Color (1, 1, 0);
                            vrm_2.color = new Color (1, 1, 1);
                        }
                    }
                    else if(leitura.Contains("A12")) // Chart Mode
                    {   
                        // Flips the local flag and always passes the new state, so Modo_Noturno
                        // follows the keyboard presses rather than its own state.
                        if(carta_ligada)
                        {
                            carta_ligada = false;
                        }
                        else
                        {
                            carta_ligada = true;
                        }
                        GetComponent<Modo_Noturno>().ligar_carta(carta_ligada);
                    }
                    else if(leitura.Contains("A13")) // Modo noturno
                    {   
                        if(modo_noturno)
                        {
                            modo_noturno = false;
                        }
                        else
                        {
                            modo_noturno = true;
                        }
                        GetComponent<Modo_Noturno>().setar_noturno(modo_noturno);
                    }
                    else if(leitura.Contains("A14")) // RINGS
                    {
                        GetComponent<Lines_Control>().ligar_rings();
                    }
                    else if(leitura.Contains("A15")) // Trail
                    {
                        GetComponent<Raycast_Radar_Script>().trocar_cor_radar();
                    }
                    else if(leitura.Contains("A40")) //EBL select bearing +1/-1
                    {
                        // Adding 2 maps selection 1 or 2 to the indices 3 or 4 that A11 uses for
                        // the same lines.
                        GetComponent<Lines_Control>().setar_ebl_vrm(ebl_selecionada + 2);
                        GetComponent<Lines_Control>().setando_ebl_teclado = true;
                        float value = int.Parse(leitura.Split(new char[] {','})[1]);
                        // The byte is read as signed: values above 100 become value minus 256. For
                        // example, 255 gives -1 and 250 gives -6, while 3 stays 3.
                        if(value > 100)
                        {
                            value =  -1*(256 - value);
                        }
                        if(ebl_selecionada == 1)
                        {
                            GetComponent<Lines_Control>().vrm1_value += value;
                        }
                        else if( ebl_selecionada == 2)
                        {
                            GetComponent<Lines_Control>().vrm2_value += value;
                        }
                        // setando_ebl_vrm is cleared before set_ebl_vrm applies the adjusted
                        // value.
                        GetComponent<Lines_Control>().setando_ebl_vrm = false;
                        GetComponent<Lines_Control>().set_ebl_vrm();
                        
                    } 
                    else if(leitura.Contains("A45")) //VRM select range +1/-1
                    {
                        GetComponent<Lines_Control>().setar_ebl_vrm(vrm_selecionada);
                        GetComponent<Lines_Control>().setando_ebl_teclado = true;
                        float value = int.Parse(leitura.Split(new char[] {','})[1]);
                        if(value > 100)
                        {
                            value =  -1*(256 - value);
                        }
                        // The step is a percentage of the current range. If
                        // range_list[range_atual] is 6, a step of 3 adds 0.18 and 253 (that is,
                        // -3) subtracts 0.18.
                        value = value*GetComponent<Raycast_Radar_Script>().range_list[GetComponent<Raycast_Radar_Script>().range_atual]/100f;
                        if(vrm_selecionada == 1)
                        {
                            GetComponent<Lines_Control>().ebl1_value += value;
                        }
                        else if( vrm_selecionada == 2)
                        {
                            GetComponent<Lines_Control>().ebl2_value += value;
                        }
                        GetComponent<Lines_Control>().setando_ebl_vrm = false;
                        GetComponent<Lines_Control>().set_ebl_vrm();

                    }                  
                    else if(leitura.Contains("A21")) // Offcenter ON/OFF
                    {
                        // Setting isOn to a new value fires the toggle's onValueChanged listeners,
                        // just as a click would.
                        offcenter.isOn = !offcenter.isOn;
                    } 
                    else if(leitura.Contains("A24")) //Vector Time 
                    {
                        // Steps through options 0 to 6 and wraps to 0 after 6.
                        if(vector_time.value == 6)
                        {
                            vector_time.value = 0;
                        }
                        else
                        {
                            vector_time.value +=1;
                        }
                    }
                    else if(leitura.Contains("A50") || leitura.Contains("A51"))
                    {
                        // A trackball packet may carry both axes separated by ';'. "A50,5;A51,252"
                        // moves x by +5 and y by -4. A missing axis stays 0, and a parse error is
                        // logged, keeping the axes parsed before it.
                        string[] dados_trackball = leitura.Split(';');
                        float x_mouse = 0;
                        float y_mouse = 0;
                        try
                        {
                            for(int i = 0; i < dados_trackball.Length; i++)
                            {
                                if(dados_trackball[i].Contains("A50")  && dados_trackball[i].Contains(","))
                                {
                                    x_mouse = float.Parse(dados_trackball[i].Split(new char[] {','})[1]);
                                }
                                if(dados_trackball[i].Contains("A51") && dados_trackball[i].Contains(","))
                                {
                                    y_mouse = float.Parse(dados_trackball[i].Split(new char[] {','})[1]);
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            Debug.Log(e.Message);
                        }
                        if(x_mouse > 100)
                        {
                            x_mouse =  -1*(256 - x_mouse);
                        }
                        if(y_mouse > 100)
                        {
                            y_mouse =  -1*(256 - y_mouse);
                        }
                        // Deltas are applied to the cached position and the cursor is made
                        // visible, so the next frame caches the warped position and movement
                        // accumulates.
                        x_mouse += mouse_x;
                        y_mouse += mouse_y;
                        Cursor.visible = true;
                        Mouse.current.WarpCursorPosition(new Vector2(x_mouse,y_mouse));
                    }
                    else if(leitura.Contains("A52"))
                    {
                        // Before the synthetic click, the flags that offcenter placement and
                        // offset-EBL placement watch are set, and EBL/VRM setting mode is ended.
                        // Whatever reads those flags therefore sees this click.
                        if(GetComponent<Raycast_Radar_Script>().offcenter_on)
                        {
                            GetComponent<Raycast_Radar_Script>().clicou_offcenter = true;
                        }
                        if(GetComponent<Lines_Control>().oc_ebl1_bool || GetComponent<Lines_Control>().oc_ebl2_bool)
                        {
                            GetComponent<Lines_Control>().click_oc_ebl = true;
                        }
                        if(GetComponent<Lines_Control>().setando_ebl_vrm)
                        {
                            GetComponent<Lines_Control>().setando_ebl_vrm = false;
                        }
                        // The click lands wherever the cursor currently is, usually where
                        // trackball packets last warped it.
                        ClickAt(Input.mousePosition.x, Input.mousePosition.y);
                    }
                    else if(leitura.Contains("A27")) //RESET TRAILS
                    {
                        // Trail reset passes -100 to setar_trail and then calls alterar_range with
                        // 0.
                        GetComponent<Raycast_Radar_Script>().setar_trail(-100);
                        GetComponent<Raycast_Radar_Script>().alterar_range(0);
                    }
                    else if(leitura.Contains("A37")) // DELETE TARGET
                    {
                        GetComponent<AIS_Script>().delet_target();
                    }
                    else if(leitura.Contains("A28")) // BRILHO
                    {
                        // Brightness rises in steps of 20 and wraps to 0 only when it is exactly
                        // 200.
                        if(brill.value == 200)
                        {
                            brill.value = 0;
                        }
                        else
                        {
                            brill.value += 20;
                        }
                    }
                    else if(leitura.Contains("A19")) //EBL_OFFSET
                    {
                        // Selection 1 maps to offset index 0 and selection 2 to index 1.
                        if(ebl_selecionada == 1)
                        {
                            GetComponent<Lines_Control>().ligar_oc_vrm_ebl(0);
                        }
                        if(ebl_selecionada == 2)
                        {
                            GetComponent<Lines_Control>().ligar_oc_vrm_ebl(1);
                        }
                    }
                    else if(leitura.Contains("A18")) //Off HDG/COG
                    {   
                        // A18 only hides the heading line. The block below keeps it hidden while
                        // A18 keeps arriving and shows it again once the key stops.
                        GetComponent<Lines_Control>().linha_proa.gameObject.SetActive(false);
                    }
                    else if(leitura.Contains("A22")) // Head-UP
                    {
                        // With headUp 2, only primeira_cup is set on the ship. Otherwise, if true
                        // motion is on, the stern offcenter is set and a new centre computed. In
                        // any other state nothing happens.
                        if(GetComponent<Raycast_Radar_Script>().headUp == 2)
                        {
                            GetComponent<Raycast_Radar_Script>().navio.GetComponent<Ship_Script>().primeira_cup = true;
                            GetComponent<Raycast_Radar_Script>().headUp = 2;
                        }
                        else if(GetComponent<Raycast_Radar_Script>().true_motion)
                        {
                            GetComponent<Raycast_Radar_Script>().true_motion = true;
                            GetComponent<Raycast_Radar_Script>().offcenter_stern = true;
                            GetComponent<Raycast_Radar_Script>().novo_centro();
                        }
                        
                    }
                    else if(leitura.Contains("A25")) // trocar AIS mode
                    {
                        GetComponent<AIS_Script>().setar_true_mode();
                    }
                    else if(leitura.Contains("A20")) //True motion
                    { 
                        // Successive presses cycle headUp 0 → 1 → 2 → 0 with ligar_true_motion. A
                        // further press while true_motion is set falls to the last branch, which
                        // keeps headUp 0 and clears true_motion.
                        if(GetComponent<Raycast_Radar_Script>().headUp == 0 && !GetComponent<Raycast_Radar_Script>().true_motion)
                        {
                            GetComponent<Raycast_Radar_Script>().headUp = 1;
                            GetComponent<Raycast_Radar_Script>().true_motion = false;
                        }
                        else if(GetComponent<Raycast_Radar_Script>().headUp == 1)
                        {
                            GetComponent<Raycast_Radar_Script>().headUp = 2;
                            GetComponent<Raycast_Radar_Script>().true_motion = false;
                        }
                        else if(GetComponent<Raycast_Radar_Script>().headUp == 2)
                        {
                            GetComponent<Raycast_Radar_Script>().headUp = 0;
                            GetComponent<Raycast_Radar_Script>().ligar_true_motion();
                        }
                        else if(GetComponent<Raycast_Radar_Script>().headUp == 0)
                        {
                            GetComponent<Raycast_Radar_Script>().headUp = 0;
                            GetComponent<Raycast_Radar_Script>().true_motion = false;
                        }
                    }
                    else if(leitura.Contains("A23")) //Paralelas indexadas
                    {
                        // The first press activates index 0 if neither line is active, otherwise
                        // index 1 if it is inactive. With both active it calls index 0, and with
                        // only index 1 active it calls index 1.
                        if(!GetComponent<Lines_Control>().paralelas_indexadas[0].gameObject.activeSelf && !GetComponent<Lines_Control>().paralelas_indexadas[1].gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ativar_paralela(0);
                        }
                        else if (!GetComponent<Lines_Control>().paralelas_indexadas[1].gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ativar_paralela(1);
                        }
                        else if(GetComponent<Lines_Control>().paralelas_indexadas[0].gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ativar_paralela(0);
                        }
                        else if(GetComponent<Lines_Control>().paralelas_indexadas[1].gameObject.activeSelf)
                        {
                            GetComponent<Lines_Control>().ativar_paralela(1);
                        }
                    }
                    else if(leitura.Contains("A55"))
                    {
                        if(leitura.Contains(","))
                        {
                            // Below 100 scrolls one way and 100 or more the other, in line with
                            // the signed-byte reading above.
                            if(int.Parse(leitura.Split(new char[] {','})[1]) < 100)
                            {
                                GetComponent<Lines_Control>().dir_scroll_teclado_furuno = 1;   
                            }
                            else
                            {
                                GetComponent<Lines_Control>().dir_scroll_teclado_furuno = -1;
                            }
                        }
                    }
                    else if(leitura.Contains("A34")) //Touch
                    {
                        ClickAt(Input.mousePosition.x, Input.mousePosition.y);
                    }
                    tempo_minimo = DateTime.Now;
                    anterior = leitura;
                }
                // A18 refreshes the timestamp even when it is a filtered repeat. Holding the key
                // therefore keeps the 0.3 s window from expiring and the heading line stays
                // hidden.
                if(leitura.Contains("A18"))
                {
                    tempo_minimo = DateTime.Now;
                    anterior = leitura;
                }
            }

            // Runs every frame, with or without a packet. Once 0.3 s pass with no accepted packet,
            // the heading line hidden by A18 comes back and anterior is forgotten.
            if(System.DateTime.Now.Subtract(tempo_minimo).TotalSeconds > 0.3)
            {
                if( anterior.Contains("A18")  && !leitura.Contains("A18"))
                {
                    GetComponent<Lines_Control>().linha_proa.gameObject.SetActive(true);
                }
                anterior = "";
            }

            leitura = GetComponent<Serial_Thread>().leitura = "";
            
        }
    }

    /// <summary>
    /// Builds a touch pointer event at (x, y) and processes it as both pressed and released in one
    /// call. A UI element at that point receives a full click.
    /// </summary>
    public void ClickAt(float x, float y) {

        // use system touch when Input.simulateMouseWithTouches = true
        Input.simulateMouseWithTouches = true;

        // simulate a pointer event on the given coordinates
        // see https://docs.unity3d.com/ScriptReference/EventSystems.PointerEventData.html
        // for possible values
        PointerEventData pointerData = GetTouchPointerEventData(new UnityEngine.Touch() { position = new Vector2(x, y) }, out bool pressed, out bool released);

        ProcessTouchPress(pointerData, true, true);
    }
}
