/*
 * Switches a set of tagged UI texts and images between a red night palette and their day colors.
 * It also keeps the objects in cartas placed around their starting spots as the camera turns.
 * Start captures the tagged objects and each carta's starting local position into pos_base. Update
 * then applies, every frame, an offset read from Raycast_Radar_Script on the same object, rotated
 * by the camera's yaw. setar_noturno recolors through the arrays filled in Start, so it must not
 * run before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Modo_Noturno : MonoBehaviour
{
    /// <summary>
    /// cartas and pos_base are matched by index. pos_base is rebuilt in Start, so values set in the
    /// Inspector are overwritten.
    /// </summary>
    public GameObject[] cartas;
    public Vector3[] pos_base;
    public bool modo_noturno = false;
    private GameObject[] textos;
    private GameObject[] textos_Verdes;
    private GameObject[] textos_graus;
    private GameObject[] imgs_interface;

    // Start is called before the first frame update
    void Start()
    {
        // FindGameObjectsWithTag returns only active objects, so texts inactive at this moment are
        // never recolored.
        textos = GameObject.FindGameObjectsWithTag("Texto_Not");
        textos_Verdes = GameObject.FindGameObjectsWithTag("Texto_verde");
        textos_graus = GameObject.FindGameObjectsWithTag("Texto_Radar");
        imgs_interface = GameObject.FindGameObjectsWithTag("Img_Interface");

        pos_base = new Vector3[cartas.Length];
        for(int i = 0; i < cartas.Length; i++)
        {
            pos_base[i] = cartas[i].transform.localPosition;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(imgs_interface == null)
        {
            imgs_interface = GameObject.FindGameObjectsWithTag("Img_Interface");
        }
        if(imgs_interface != null)
        {
            // The image list is searched again every frame while fewer than 300 are found, so
            // images activated later get picked up. Once 300 or more exist, the list stays fixed.
            if(imgs_interface.Length < 300)
            {
                imgs_interface = GameObject.FindGameObjectsWithTag("Img_Interface");
            }
        }
        // Needs a Raycast_Radar_Script with main_camera set on the same GameObject; this lookup
        // repeats every frame.
        Raycast_Radar_Script script_raycast = gameObject.GetComponent<Raycast_Radar_Script>();
        Camera cam = script_raycast.main_camera;
        float offset_x = script_raycast.offset_img_x;
        float offset_y = script_raycast.offset_img_y;
        float sen_head = Mathf.Sin(cam.transform.eulerAngles.y*Mathf.Deg2Rad);
        float cos_head = Mathf.Cos(cam.transform.eulerAngles.y*Mathf.Deg2Rad);
        for (int i = 0; i < cartas.Length; i++)
        {
            // Rotates the image offset by the camera yaw and adds it to the base position. With
            // yaw 90, sen_head=1 and cos_head=0, so x gains offset_y and z loses offset_x. Height is fixed
            // at -12.
            cartas[i].transform.localPosition = new Vector3(pos_base[i].x + offset_x * cos_head + offset_y * sen_head, -12, pos_base[i].z + offset_y * cos_head + offset_x * (-sen_head));
        }
    }

    public void setar_noturno(bool valor)
    {
        modo_noturno = valor;
        if(modo_noturno)
        {
            for (int i = 0; i < textos.Length; i++)
            {
                // Night mode sets every tagged text and image to pure red (1, 0, 0).
                textos[i].GetComponent<TextMeshProUGUI>().color = new Color(255f/255f, 0f, 0f);
            }
            for (int i = 0; i < textos_Verdes.Length; i++)
            {
                textos_Verdes[i].GetComponent<TextMeshProUGUI>().color = new Color(255f / 255f, 0f, 0f);
            }
            for (int i = 0; i < textos_graus.Length; i++)
            {
                textos_graus[i].GetComponent<TextMeshProUGUI>().color = new Color(255f / 255f, 0f, 0f);
            }
            for (int i = 0; i < imgs_interface.Length; i++)
            {
                imgs_interface[i].GetComponent<Image>().color = new Color(255f / 255f, 0f, 0f);
            }
        }
        else
        {
            for (int i = 0; i < textos.Length; i++)
            {
                textos[i].GetComponent<TextMeshProUGUI>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
            }
            for (int i = 0; i < textos_Verdes.Length; i++)
            {
                // Day mode restores white, except the Texto_verde group, which gets green
                // 48/141/80 out of 255.
                textos_Verdes[i].GetComponent<TextMeshProUGUI>().color = new Color(48f / 255f, 141f / 255f, 80f / 255f);
            }
            for (int i = 0; i < textos_graus.Length; i++)
            {
                textos_graus[i].GetComponent<TextMeshProUGUI>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
            }
            for (int i = 0; i < imgs_interface.Length; i++)
            {
                imgs_interface[i].GetComponent<Image>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
            }
        }
    }
    public void ligar_carta(bool valor)
    {
        if(valor)
        {
            // Shows or hides every carta together; Update keeps setting their positions either
            // way.
            for(int i = 0; i < cartas.Length; i++)
            {
                cartas[i].SetActive(true);
            }
        }
        else
        {
            for(int i = 0; i < cartas.Length; i++)
            {
                cartas[i].SetActive(false);
            }
        }
    }
}
