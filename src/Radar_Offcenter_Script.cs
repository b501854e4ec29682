/*
 * Builds a ring of one-degree bearing ticks with degree labels around a radar picture whose centre
 * can sit off the screen centre, and repositions them every frame. Start creates the large (every
 * 10°), medium (every 5°) and small tick images under radar_parent and collects the tagged label
 * objects. Each Update, alinhar_marcadores redraws a range circle from Raycast_Radar_Script, bakes
 * it into a collider, casts one ray per degree against it, and turns each hit into canvas
 * coordinates for the matching tick. The ship and camera orientations are zeroed for that pass and
 * restored afterwards. desligar_angulos hides everything, and Update shows it again a few frames
 * later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using TMPro;

public class Radar_Offcenter_Script : MonoBehaviour
{
    public GameObject radar_parent;
    public GameObject marcador_p;
    public GameObject marcador_m;
    public GameObject marcador_g;
    public GameObject referencia;
    public GameObject main_camera;
    public GameObject plane_radar;
    public GameObject anel_colisor;
    /// <summary>
    /// Start replaces these three lists, so anything assigned in the Inspector is discarded;
    /// afterwards they hold 288 small, 36 large and 36 medium ticks in ascending degree order.
    /// </summary>
    public List<Image> marcadores_p;
    public List<Image> marcadores_g;
    public List<Image> marcadores_m;
    /// <summary>
    /// Indexed by j/10 for j from 0 to 350, so it needs at least 36 entries; Start appends to this
    /// initialised list rather than replacing it.
    /// </summary>
    public List<RectTransform> textos_graus = new List<RectTransform>();
    public LineRenderer referencia_circular;
    public Canvas canvas_1;
    public Camera camera_canvas;
    public Camera canvas_2;
    /// <summary>
    /// x_scale is the radial amount subtracted from tick positions and y_scale the amount
    /// subtracted from label positions, so their difference sets how far labels sit from the ticks.
    /// </summary>
    public float x_scale = 100f;
    public float y_scale = 100f;

    bool atualizar_prox;
    /// <summary>
    /// The same mesh is reused every frame as the bake target for the range circle's collider.
    /// </summary>
    private Mesh mesh;
    /// <summary>
    /// The flag and frame counter drive the delayed re-enable in Update after desligar_angulos.
    /// </summary>
    private bool religar_angulos_bool;
    private int contador_angulos;

    // Start is called before the first frame update
    void Start()
    {
        marcadores_p = new List<Image>();
        marcadores_m = new List<Image>();
        marcadores_g = new List<Image>();
        mesh = new Mesh();

        // Instantiate 360 blips.
        for (int i = 0; i < 360; i++)
        {
            // Grandes
            if (i % 10 == 0) {
                // Of the 360 degrees, 36 are multiples of 10 (large), 36 more are multiples of 5
                // (medium) and the remaining 288 are small.
                var newBlip = Instantiate(marcador_g);
                marcadores_g.Add(newBlip.GetComponent<Image>());
                newBlip.transform.SetParent(this.radar_parent.transform);
                // SetParent keeps the world scale by default, so the local scale is set back to 1
                // to match the parent's scale.
                newBlip.transform.localScale = new Vector3(1f,1f,1f);
            // Médios
            }
            else if (i % 5 == 0) {
                var newBlip = Instantiate(marcador_m);
                marcadores_m.Add(newBlip.GetComponent<Image>());
                newBlip.transform.SetParent(this.radar_parent.transform);
                newBlip.transform.localScale = new Vector3(1f,1f,1f);
            // Pequenos
            } else {
                var newBlip = Instantiate(marcador_p);
                marcadores_p.Add(newBlip.GetComponent<Image>());
                newBlip.transform.SetParent(this.radar_parent.transform);
                newBlip.transform.localScale = new Vector3(1f,1f,1f);
            }
        }

        GameObject[] listaTextosRadar = GameObject.FindGameObjectsWithTag("Texto_Radar");
        for (int i=0; i<listaTextosRadar.Length; i++) {
            // Label text is rewritten every frame in alinhar_marcadores, so the order returned
            // here only decides which object shows which number.
            textos_graus.Add(listaTextosRadar[i].GetComponent<RectTransform>());
        }
    
    }

    // Update is called once per frame
    void Update()
    {
        alinhar_marcadores();

        // Religamento delay text
        if (religar_angulos_bool) {
            contador_angulos++;
            // desligar_angulos resets the counter to 0; Update then counts 1, 2, 3, 4, so the
            // ticks come back on the fourth frame.
            if (contador_angulos > 3) {
                religar_angulos();
            }
        }
    }

    public void pre_marcadores() {
        Raycast_Radar_Script controle = GetComponent<Raycast_Radar_Script>();

        // A range of 5000 gives a ring scale of 0.5.
        float scale_anel = controle.range_list[controle.range_atual]/10000f;
        anel_colisor.transform.localScale = new Vector3(scale_anel, scale_anel, scale_anel);

        atualizar_prox = true;
    }

    //
    // Alinhar a posição dos marcadores de acordo com a posição na lista.
    //
    public void alinhar_marcadores() {
        Raycast_Radar_Script controle = GetComponent<Raycast_Radar_Script>();
        Lines_Control lines_control = GetComponent<Lines_Control>();
        // The circle is redrawn at the current range each frame, so a range change moves the ticks
        // on the next Update.
        lines_control.desenhar_circulo(this.referencia_circular, controle.range_list[controle.range_atual]);

        // Atualizar localização da referência circular
        referencia_circular.BakeMesh(mesh, false);
        // The collider needs the freshly baked mesh; otherwise the rays below would hit the
        // previous range's ring.
        referencia_circular.GetComponent<MeshCollider>().sharedMesh = mesh;

        // 256 is the bit mask 1 << 8, so the raycast only considers layer 8, the same layer tested
        // after a hit.
        int mascara_anel = 256;
        RaycastHit hit;

        RectTransform CanvasRect = canvas_1.GetComponent<RectTransform>();
        // The canvas uses the radar camera for this pass and is handed to canvas_2 again at the
        // end.
        canvas_1.worldCamera = GetComponent<Raycast_Radar_Script>().main_camera;

        int pequenos_contador = 0;
        int medios_contador = 0;
        int grandes_contador = 0;

        float offset_x = GetComponent<Raycast_Radar_Script>().offset_img_x;
        float offset_y = GetComponent<Raycast_Radar_Script>().offset_img_y;
        float centro_x, centro_y;
        float origem_x = 0f;
        float origem_y = 0f;

        // Yaw and roll are cleared and pitch is kept, so the centre and origin are projected
        // without camera heading.
        main_camera.transform.eulerAngles = new Vector3(main_camera.transform.eulerAngles.x, 0f, 0f);

        // Posição do centro do radar na tela
        Vector2 viewportPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(new Vector3(offset_x, 0f, offset_y));
        // Viewport 0..1 is mapped to canvas units centred on zero: with a width of 800 and a
        // viewport x of 0.75, x becomes 600 − 400 = 200.
        Vector2 WorldObject_ScreenPosition = new Vector2(
            ((viewportPoint.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f)),
            ((viewportPoint.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)));
        centro_x = WorldObject_ScreenPosition.x;
        centro_y = WorldObject_ScreenPosition.y;

        // Posição da origem na tela
        viewportPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(new Vector3(0f, 0f, 0f));
        WorldObject_ScreenPosition = new Vector2(
            ((viewportPoint.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f)),
            ((viewportPoint.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)));
        // The projected world origin is doubled before it is subtracted from each tick position.
        origem_x = WorldObject_ScreenPosition.x * 2f;
        origem_y = WorldObject_ScreenPosition.y * 2f;

        Vector3 angulos_navio = GetComponent<Raycast_Radar_Script>().navio.transform.eulerAngles;
        Vector3 angulos_navio_original = angulos_navio;
        // With headUp equal to 1 the ticks ignore the ship's heading; otherwise each ray is
        // rotated back by the ship's yaw. For example, a yaw of 30 sends the ray for j = 0 toward
        // −30°.
        if (GetComponent<Raycast_Radar_Script>().headUp == 1) {
            angulos_navio = Vector3.zero;
        }
        Vector3 angulos_camera_original = main_camera.transform.eulerAngles;


        // The ship is zeroed and the camera is pointed straight down so every degree is projected
        // from the same top-down view; both are restored after the loop.
        GetComponent<Raycast_Radar_Script>().navio.transform.eulerAngles = Vector3.zero;
        main_camera.transform.eulerAngles = new Vector3(90f, 0f, 0f);

        for (int j=0; j < 360; j++) {

            // Rotation and position are reset at the start of each iteration because the hit
            // branches below move referencia and turn it toward the camera.
            referencia.transform.eulerAngles = new Vector3(0, j - angulos_navio.y, 0);
            referencia.transform.localPosition = new Vector3(offset_x, 6000f, offset_y);

            // Calcula a componente X e Z
            float componente_x_texto = x_scale * Mathf.Sin((j - angulos_navio.y) * Mathf.Deg2Rad);
            float componente_z_texto = x_scale * Mathf.Cos((j - angulos_navio.y) * Mathf.Deg2Rad);
            float componente_x_texto_scale = (y_scale) * Mathf.Sin((j - angulos_navio.y) * Mathf.Deg2Rad);
            float componente_z_texto_scale = (y_scale) * Mathf.Cos((j - angulos_navio.y) * Mathf.Deg2Rad);

            var componente_x_plus = 0f;
            var componente_z_plus = 0f;

            // A missed ray advances no counter, so the later ticks of that size shift into earlier
            // slots and the last ones keep their old positions.
            if (Physics.Raycast(referencia.transform.position, referencia.transform.forward, out hit, 90000, mascara_anel)) {
                if (hit.collider.transform.gameObject.layer == 8) {

                    // The hit is projected as the ray direction times the hit distance, measured
                    // from the world origin, and converted to centred canvas coordinates as above.
                    viewportPoint = main_camera.GetComponent<Camera>().WorldToViewportPoint(this.transform.TransformDirection(referencia.transform.forward) * hit.distance);
                    WorldObject_ScreenPosition=new Vector2(
                    ((viewportPoint.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f)),
                    ((viewportPoint.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)));

                    //now you can set the position of the ui element
                    if (j % 10 == 0) {
                        // The anchored position is set first and z is zeroed, then the local
                        // position is shifted by the screen centre minus the radial offset minus
                        // the doubled origin.
                        marcadores_g[grandes_contador].GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
                        marcadores_g[grandes_contador].transform.localPosition = new Vector3(marcadores_g[grandes_contador].transform.localPosition.x, marcadores_g[grandes_contador].transform.localPosition.y, 0);

                        var component_pos = marcadores_g[grandes_contador].GetComponent<RectTransform>().localPosition;
                        marcadores_g[grandes_contador].GetComponent<RectTransform>().localPosition = new Vector3(component_pos.x + centro_x - componente_x_texto - origem_x, component_pos.y + centro_y - componente_z_texto - origem_y, component_pos.z);
                        
                        // referencia is placed at the hit direction on the ground plane, offset by
                        // the camera's x and z, and turned toward the camera; its yaw, negated,
                        // becomes the tick's z rotation.
                        referencia.transform.position = this.transform.TransformDirection(referencia.transform.forward) * hit.distance;
                        referencia.transform.position = new Vector3(referencia.transform.position.x + main_camera.transform.position.x, 0, referencia.transform.position.z + main_camera.transform.position.z);
                        referencia.transform.LookAt(main_camera.transform.position);
                        marcadores_g[grandes_contador].GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, -referencia.transform.eulerAngles.y);

                        // The label uses the y_scale offset and the slot j/10, which does not
                        // depend on grandes_contador, so labels and large ticks can fall out of
                        // step after a miss.
                        textos_graus[j/10].localPosition = new Vector3(component_pos.x + centro_x - componente_x_texto_scale - origem_x, component_pos.y + centro_y - componente_z_texto_scale - origem_y, component_pos.z);
                        // The label shows the bearing j itself, not the heading-adjusted angle
                        // used for its position.
                        textos_graus[j/10].GetComponent<TextMeshProUGUI>().text = j.ToString();
                        // Zeroing the world rotation keeps labels upright whatever the parent's
                        // rotation.
                        textos_graus[j/10].eulerAngles = new Vector3(0f, 0f, 0f);
                        
                        grandes_contador++;
                        
                    } else if (j % 5 == 0) {
                        // Medium ticks follow the same placement and orientation steps as large
                        // ticks, but they have no label.
                        marcadores_m[medios_contador].GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
                        marcadores_m[medios_contador].transform.localPosition = new Vector3(marcadores_m[medios_contador].transform.localPosition.x, marcadores_m[medios_contador].transform.localPosition.y, 0);

                        var component_pos = marcadores_m[medios_contador].GetComponent<RectTransform>().localPosition;
                        marcadores_m[medios_contador].GetComponent<RectTransform>().localPosition = new Vector3(component_pos.x + centro_x - componente_x_texto - origem_x, component_pos.y + centro_y - componente_z_texto - origem_y, component_pos.z);

                        referencia.transform.position = this.transform.TransformDirection(referencia.transform.forward) * hit.distance;
                        referencia.transform.position = new Vector3(referencia.transform.position.x + main_camera.transform.position.x, 0, referencia.transform.position.z + main_camera.transform.position.z);
                        referencia.transform.LookAt(main_camera.transform.position);
                        marcadores_m[medios_contador].GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, -referencia.transform.eulerAngles.y);

                        medios_contador++;
                    }
                    else {
                        marcadores_p[pequenos_contador].GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
                        marcadores_p[pequenos_contador].transform.localPosition = new Vector3(marcadores_p[pequenos_contador].transform.localPosition.x, marcadores_p[pequenos_contador].transform.localPosition.y, 0);

                        var component_pos = marcadores_p[pequenos_contador].GetComponent<RectTransform>().localPosition;
                        // Small ticks are placed the same way; the two extra terms are always 0
                        // here.
                        marcadores_p[pequenos_contador].GetComponent<RectTransform>().localPosition = new Vector3(component_pos.x + centro_x - componente_x_texto - origem_x + componente_x_plus, component_pos.y + centro_y - componente_z_texto - origem_y + componente_z_plus, component_pos.z);

                        referencia.transform.position = this.transform.TransformDirection(referencia.transform.forward) * hit.distance;
                        referencia.transform.position = new Vector3(referencia.transform.position.x + main_camera.transform.position.x, 0, referencia.transform.position.z + main_camera.transform.position.z);
                        referencia.transform.LookAt(main_camera.transform.position);
                        marcadores_p[pequenos_contador].GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, -referencia.transform.eulerAngles.y);

                        pequenos_contador++;
                    }

                }
            }
        }

        // The canvas goes back to canvas_2 once the projection pass is done.
        canvas_1.worldCamera = canvas_2;

        // The ship's original angles come back even in head-up mode, because the unmodified copy
        // is used.
        GetComponent<Raycast_Radar_Script>().navio.transform.eulerAngles = angulos_navio_original;
        main_camera.transform.eulerAngles = angulos_camera_original;
        // After the restore, the camera's local yaw and roll are cleared again and only its pitch
        // is kept.
        main_camera.transform.localEulerAngles = new Vector3(main_camera.transform.localEulerAngles.x, 0f, 0f);

    }

    // Desligar
    public void desligar_angulos() {
        // The ticks and labels are hidden, and Update counts frames from zero before showing them
        // again.
        for (int i=0; i<marcadores_g.Count; i++) {
            marcadores_g[i].gameObject.SetActive(false);
        }

        for (int i=0; i<marcadores_m.Count; i++) {
            marcadores_m[i].gameObject.SetActive(false);
        }

        for (int i=0; i<marcadores_p.Count; i++) {
            marcadores_p[i].gameObject.SetActive(false);
        }

        for (int i=0; i<textos_graus.Count; i++) {
            textos_graus[i].gameObject.SetActive(false);
        }

        religar_angulos_bool = true;
        contador_angulos = 0;
    }


    // Re Ligar, sempre utilizar o de cima.
    public void religar_angulos() {
        // Update calls this once contador_angulos passes 3; it only reactivates the objects and
        // leaves the flag and counter unchanged.
        for (int i=0; i<marcadores_g.Count; i++) {
            marcadores_g[i].gameObject.SetActive(true);
        }

        for (int i=0; i<marcadores_m.Count; i++) {
            marcadores_m[i].gameObject.SetActive(true);
        }

        for (int i=0; i<marcadores_p.Count; i++) {
            marcadores_p[i].gameObject.SetActive(true);
        }

        for (int i=0; i<textos_graus.Count; i++) {
            textos_graus[i].gameObject.SetActive(true);
        }
    }
}
