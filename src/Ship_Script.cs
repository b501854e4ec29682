using System.Collections.Generic;
using UnityEngine;
using Biblioteca_VDE;

/// <summary>
/// Fica no navio próprio e em cada NPC (navio_prefab): proa, rumo, velocidade (nós), giro (graus
/// por minuto), movimento na simulação, rotas, orientação, textos de posição e vetor de velocidade.
/// </summary>
public class Ship_Script : MonoBehaviour
{
    public float hdg, cog, sog, rot, comprimento, largura, tempo_vel;
    public string nome = "", mmsi_txt = "", lat_txt = "", long_txt = "", lat_long_graus_txt = "";
    public bool ais_existe = true, ais_on, ativo, relativo, modo_simulacao, primeira_cup;
    public int rota = -1;
    public GameObject ais_relacionado, alvo_relacionado;
    public LineRenderer vel_line_ais;

    // Tempos do vetor em minutos, na ordem do dropdown vector_time (índices 0 a 6)
    float[] tempos_vetor = { 0.5f, 1, 3, 6, 12, 15, 30 };
    float cog_comando_atual;
    float hdg_fixo;
    int ponto_rota;
    GameObject manager;

    // Um novo cog_comando (VTG, AIS, editor, MTPLAYER) vira o rumo na hora; cog_fino altera o cog direto
    public float cog_comando
    {
        get { return cog_comando_atual; }
        set
        {
            if (value != cog_comando_atual) cog = value;
            cog_comando_atual = value;
        }
    }

    void Start()
    {
        manager = GameObject.FindGameObjectWithTag("Manager");
    }

    void Update()
    {
        Raycast_Radar_Script radar = manager.GetComponent<Raycast_Radar_Script>();
        Ajuste_Simulacao ajuste = manager.GetComponent<Ajuste_Simulacao>();
        Geolocalidade_Script geo = manager.GetComponent<Geolocalidade_Script>();

        if (modo_simulacao && ajuste.play)
        {
            // Na rota, o navio segue para cada ponto; a rota circular (último ponto igual ao primeiro) recomeça
            if (rota >= 0 && rota < ajuste.rota_list.Count)
            {
                List<Vector3> pontos = ajuste.rota_list[rota];
                if (ponto_rota >= pontos.Count && pontos.Count > 1 && pontos[pontos.Count - 1] == pontos[0])
                {
                    ponto_rota = 0;
                }
                if (ponto_rota < pontos.Count)
                {
                    Vector3 destino = pontos[ponto_rota] - transform.position;
                    cog = hdg = Mathf.Repeat(Mathf.Atan2(destino.x, destino.z) * Mathf.Rad2Deg, 360);
                    if (new Vector2(destino.x, destino.z).magnitude < Mathf.Max(10, sog * 1852f / 3600f * Time.deltaTime))
                    {
                        ponto_rota++;
                    }
                }
            }
            hdg = Mathf.Repeat(hdg + rot / 60f * Time.deltaTime, 360);
            // sog e corrente em nós (1852 m por hora); a cena é em metros
            transform.position += (direcao(cog) * sog + direcao(ajuste.current_dir) * ajuste.current_spd) * 1852f / 3600f * Time.deltaTime;
        }

        if (gameObject == radar.navio)
        {
            // A câmera do radar está no navio próprio, então o yaw gira a imagem: 0 em N-UP, hdg em H-UP,
            // e em H-ST/C-UP a proa tomada ao entrar ou quando primeira_cup é ligado
            if (radar.headUp == 1 || primeira_cup)
            {
                hdg_fixo = hdg;
                primeira_cup = false;
            }
            transform.eulerAngles = new Vector3(0, radar.headUp == 0 ? 0 : hdg_fixo, 0);
        }
        else
        {
            transform.eulerAngles = new Vector3(0, hdg, 0);
        }

        // Sem carta escolhida (lat_base 0) os textos ficam "" e o Gerador_NMEA segura o navio
        if (geo.lat_base != 0)
        {
            string[] lat_long = Biblioteca_Utilidades.converter_xz_Lat_Long(transform.position, geo.x_origem, geo.z_origem, geo.lat_base, geo.long_base, geo.seletor_localidade.value);
            lat_txt = lat_long[1].Split(',')[0];
            long_txt = lat_long[1].Split(',')[1];
            lat_long_graus_txt = lat_long[0];
        }

        if (vel_line_ais != null)
        {
            // Vetor de velocidade para tempo_vel minutos, verdadeiro ou relativo ao navio próprio
            vel_line_ais.gameObject.SetActive(ais_on && manager.GetComponent<AIS_Script>().vector_ais_on);
            Vector3 vetor = direcao(cog) * sog;
            if (relativo)
            {
                Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
                vetor -= direcao(proprio.cog) * proprio.sog;
            }
            vel_line_ais.SetPosition(0, transform.position);
            vel_line_ais.SetPosition(1, transform.position + vetor * 1852f / 60f * tempo_vel);
        }
    }

    Vector3 direcao(float graus)
    {
        return new Vector3(Mathf.Sin(graus * Mathf.Deg2Rad), 0, Mathf.Cos(graus * Mathf.Deg2Rad));
    }

    public void anterar_tempo_vel(int valor)
    {
        tempo_vel = tempos_vetor[valor];
    }
}
