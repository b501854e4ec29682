/*
 * Forwards a button click to the tagged manager's Ajuste_Simulacao, choosing editar_npc or
 * editar_rota by the button name and passing it the number after the first space.
 */
using TMPro;
using UnityEngine;

public class Button_Script : MonoBehaviour
{
    GameObject manager;
    public TextMeshProUGUI texto;
    void Start()
    {
        manager = GameObject.FindGameObjectWithTag("Manager");
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void click_navio()
    {
        if (name.Contains("NPC"))
        {
            // A button named "NPC 3" passes 3; the second space-separated token must parse as an
            // integer.
            manager.GetComponent<Ajuste_Simulacao>().editar_npc(int.Parse(transform.name.Split(' ')[1]));
        }
        else
        {
            manager.GetComponent<Ajuste_Simulacao>().editar_rota(int.Parse(transform.name.Split(' ')[1]));
        }
    }
}
