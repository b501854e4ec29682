/*
 * Exercises Ship_Script inside the shared scene: a simulated ship's motion, a ship following a
 * route, the own ship's yaw in each display orientation, and the position texts at known points.
 * Npc instantiates the locality's ship prefab in simulation mode with a given course and speed.
 * Each test undoes its changes to Ajuste_Simulacao or the own ship in finally. It then steps one
 * more frame so destroyed objects and reset values take effect before the next test runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    /// <summary>Ship_Script na cena do início: movimento, rotas, orientação e textos de posição.</summary>
    [Collection("Cena")]
    public class NavioTests
    {
        readonly CenaFixture cena;
        readonly Ajuste_Simulacao ajuste;
        readonly Raycast_Radar_Script radar;

        public NavioTests(CenaFixture cena)
        {
            this.cena = cena;
            ajuste = cena.Script<Ajuste_Simulacao>();
            radar = cena.Script<Raycast_Radar_Script>();
        }

        Ship_Script Npc(Vector3 pos, float cog, float sog)
        {
            GameObject go = Object.Instantiate(cena.Script<Geolocalidade_Script>().navio_prefab);
            go.transform.position = pos;
            Ship_Script s = go.GetComponent<Ship_Script>();
            s.cog_comando = cog;
            s.hdg = cog;
            s.sog = sog;
            s.modo_simulacao = true;
            return s;
        }

        [Fact]
        public void Um_navio_simulado_anda_na_sua_velocidade_e_rumo()
        {
            Ship_Script s = Npc(new Vector3(3000, 0, 3000), 90, 10);
            ajuste.current_spd = 0;
            ajuste.play = true;
            try
            {
                // One frame runs first so the measurement starts from a running simulation. The
                // next 50 frames of 0.02 s make exactly 1 s, so the ship should move 10 × 1852 /
                // 3600 ≈ 5.14 m east.
                cena.Passos(1);
                Vector3 inicio = s.transform.position;
                cena.Passos(50);
                // 1 s a 10 nós para leste (rumo 90): 10 * 1852 / 3600 m
                Assert.Equal(10 * 1852f / 3600, s.transform.position.x - inicio.x, 2);
                Assert.Equal(0, s.transform.position.z - inicio.z, 2);
                Assert.Equal(90, s.cog);
                // With play off the frames still run, but the ship must stay exactly where it was.
                ajuste.play = false;
                inicio = s.transform.position;
                cena.Passos(5);
                Assert.Equal(inicio, s.transform.position);
            }
            finally { ajuste.play = false; Object.Destroy(s.gameObject); cena.Passos(1); }
        }

        [Theory]
        [InlineData(false, new[] { 0, 1 })]
        [InlineData(true, new[] { 0, 1, 0, 1 })]
        public void Um_navio_na_rota_chega_aos_pontos_em_ordem(bool circular, int[] esperado)
        {
            List<Vector3> pontos = new List<Vector3> { new Vector3(3040, 10, 3000), new Vector3(3040, 10, 3040) };
            // Repeating the first point closes the route, so within the 110 frames the ship cycles
            // through the points again. The open route yields one visit of each point.
            if (circular) pontos.Add(pontos[0]);
            ajuste.rota_list.Add(pontos);
            Ship_Script s = Npc(new Vector3(3000, 0, 3000), 0, 100);
            // The ship follows the route just appended, found by its index in rota_list. finally
            // sets rota back to -1 and removes the list.
            s.rota = ajuste.rota_list.Count - 1;
            ajuste.current_spd = 0;
            ajuste.play = true;
            // 100 nós são 1,03 m por quadro; o navio passa ao ponto seguinte a 10 m de cada um
            List<int> visitas = new List<int>();
            try
            {
                for (int f = 0; f < 110; f++)
                {
                    cena.Passos(1);
                    // A point counts when the ship comes within 11 m of it in the horizontal
                    // plane, since its y is forced to the route's 10. That is one metre beyond the
                    // 10 m switch distance. A visit is recorded only when it differs from the
                    // previous one, so staying near a point for several frames adds it once.
                    for (int i = 0; i < 2; i++)
                        if (Vector3.Distance(new Vector3(s.transform.position.x, 10, s.transform.position.z), pontos[i]) < 11 && (visitas.Count == 0 || visitas[^1] != i))
                            visitas.Add(i);
                }
                Assert.Equal(esperado, visitas.ToArray());
            }
            finally
            {
                ajuste.play = false;
                s.rota = -1;
                ajuste.rota_list.Remove(pontos);
                Object.Destroy(s.gameObject);
                cena.Passos(1);
            }
        }

        // headUp 0 N-UP, 1 H-UP, 2 H-ST, 3 C-UP (set_headup percorre nesta ordem): a proa é 30 ao entrar e 50 depois
        [Theory]
        [InlineData(0, 0f)]
        [InlineData(1, 50f)]
        [InlineData(2, 30f)]
        [InlineData(3, 30f)]
        public void Cada_modo_de_orientacao_gira_o_navio_proprio(int modo, float yaw)
        {
            Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
            // The own ship is shared by every test in the collection, so its hdg and rot are saved
            // and put back in finally.
            float hdg = proprio.hdg, rot = proprio.rot;
            radar.headUp = 0;
            proprio.rot = 0;
            proprio.hdg = 30;
            try
            {
                cena.Passos(1);
                for (int i = 0; i < modo; i++)
                {
                    Program.Executar("call Raycast_Radar_Script set_headup");
                    // A frame after each set_headup lets the mode take in heading 30 before hdg
                    // becomes 50. The two later frames then show whether the yaw follows the new
                    // heading or keeps the old one.
                    cena.Passos(1);
                }
                proprio.hdg = 50;
                cena.Passos(2);
                Assert.Equal(yaw, radar.navio.transform.eulerAngles.y, 2);
            }
            finally
            {
                radar.headUp = 0;
                proprio.hdg = hdg;
                proprio.rot = rot;
                cena.Passos(1);
            }
        }

        [Fact]
        public void Os_textos_de_posicao_seguem_um_ponto_conhecido()
        {
            Geolocalidade_Script geo = cena.Script<Geolocalidade_Script>();
            // Locality 0 is set both on the selector and through alterar_localidade, so the chart
            // origin and scales are the Rio ones.
            geo.seletor_localidade.value = 0;
            geo.alterar_localidade(0);
            // A origem da carta do Rio e um minuto ao norte e a oeste dela
            Ship_Script s = Npc(Vector3.zero, 0, 0);
            try
            {
                s.transform.position = new Vector3(0, 0, 0);
                cena.Passos(1);
                // The world origin is the chart origin -22.860775, -43.160095. 0.860775 × 60 =
                // 51.6465 minutes gives 22º51.646'S, and 0.160095 × 60 = 9.6057 gives
                // 043º09.606'W.
                Assert.Equal("22º51.646'S", s.lat_txt);
                Assert.Equal("043º09.606'W", s.long_txt);
                Assert.StartsWith("-22.8607", s.lat_long_graus_txt);
                Assert.Contains("º,-43.1600", s.lat_long_graus_txt);
                // lat_base and long_base are metres per minute, so this point lies one minute
                // north and one minute west. The south latitude drops to 50.646' and the west
                // longitude grows to 10.606'.
                s.transform.position = new Vector3(-geo.long_base, 0, geo.lat_base);
                cena.Passos(1);
                Assert.Equal("22º50.646'S", s.lat_txt);
                Assert.Equal("043º10.606'W", s.long_txt);
            }
            finally { Object.Destroy(s.gameObject); cena.Passos(1); }
        }
    }
}
