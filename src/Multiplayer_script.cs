/*
 * Shows a multiplayer prompt on a client when multiplayer is on but no MMSI has been chosen. It
 * also queues this ship's heading, course, speed and turn rate as text messages for the TCP_Client
 * on the same GameObject. Each set_ method appends one semicolon-separated line of the form
 * MTPLAYER;FIELD;mmsi;value to msgs_a_enviar.
 */
using UnityEngine;

public class Multiplayer_script : MonoBehaviour
{
    public string mmsi_navio = "";
    public bool multiplayer_on;
    public bool servidor;
    public GameObject msg_multiplayer;
    // Start is called before the first frame update
    void Start()
    {
        if(!servidor)
        {
            msg_multiplayer.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Update overrides Start from the first frame, so the prompt is visible only while all
        // three conditions hold.
        if(multiplayer_on && mmsi_navio == "" && !servidor)
        {
            msg_multiplayer.SetActive(true);
        }
        else
        {
            msg_multiplayer.SetActive(false);
        }
    }

    public void set_hdg(float hdg)
    {
        // For example, mmsi_navio "123" and hdg 45.5 give MTPLAYER;HDG;123;45.5. The float is
        // written using the current culture's number format.
        gameObject.GetComponent<TCP_Client>().msgs_a_enviar.Add("MTPLAYER;HDG;" + mmsi_navio + ";" + hdg);
    }
    public void set_cog(float cog)
    {
        gameObject.GetComponent<TCP_Client>().msgs_a_enviar.Add("MTPLAYER;COG;" + mmsi_navio + ";" + cog);
    }
    public void set_sog(float sog)
    {
        gameObject.GetComponent<TCP_Client>().msgs_a_enviar.Add("MTPLAYER;SOG;" + mmsi_navio + ";" + sog);
    }
    public void set_rot(float rot)
    {
        gameObject.GetComponent<TCP_Client>().msgs_a_enviar.Add("MTPLAYER;ROT;" + mmsi_navio + ";" + rot);
    }
    public void ligar_multiplayer_server(bool valor)
    {
        // Makes this instance the server, which also hides the prompt from the next Update, and
        // sets tempo_vdm on Gerador_NMEA to 2.
        multiplayer_on = true;
        servidor = true;
        gameObject.GetComponent<Gerador_NMEA>().tempo_vdm = 2;
    }
}
