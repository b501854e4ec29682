/*
 * Blinks the racon object on a repeating cycle: active for tempo_ligado seconds, then inactive for
 * tempo_desligado seconds, timed by wall-clock DateTime.Now, so Unity's time scale has no effect
 * on it.
 */
using UnityEngine;
using Ookii.Dialogs;
using System.Windows.Forms;
using System;
using System.Timers;

public class Racon_Script : MonoBehaviour
{

    public int tempo_ligado = 12;
    public int tempo_desligado = 18;

    /// <summary>
    /// Start of the current on or off phase, reset at each switch.
    /// </summary>
    private System.DateTime tempo;

    private bool ligado = true;

    public GameObject racon;

    // Start is called before the first frame update
    void Start()
    {
        tempo = System.DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        if(ligado)
        {
            if ((System.DateTime.Now.Subtract(tempo)).TotalSeconds > tempo_ligado)
            {
                ligado = false;
                tempo = System.DateTime.Now;
                racon.SetActive(false);
                // Returning leaves the off check for a later frame, so each Update makes at most
                // one switch.
                return;
            }
        }

        if(!ligado)
        {
            if ((System.DateTime.Now.Subtract(tempo)).TotalSeconds > tempo_desligado)
            {
                ligado = true;
                tempo = System.DateTime.Now;
                racon.SetActive(true);
            }
        }
    }
}
