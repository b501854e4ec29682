/*
 * Checks that the scene built by CenaFixture started without exceptions. It also checks that one
 * antenna revolution out of stand-by paints a ship placed 500 m north of the own ship onto the
 * radar texture.
 */
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    [Collection("Cena")]
    public class InicioTests
    {
        readonly CenaFixture cena;

        public InicioTests(CenaFixture cena) { this.cena = cena; }

        /// <summary>
        /// Counts pixels with nonzero alpha in the 31 × 31 square centred on (px, py). There is no
        /// bounds check, so the point must lie at least 15 pixels inside the image.
        /// </summary>
        static int Acesos(Texture2D tex, int px, int py)
        {
            Color32[] p = tex.GetPixels32();
            int n = 0;
            for (int y = py - 15; y <= py + 15; y++)
                for (int x = px - 15; x <= px + 15; x++)
                    if (p[y * tex.width + x].a > 0) n++;
            return n;
        }

        [Fact]
        public void A_cena_comeca_e_uma_varredura_pinta_um_navio_perto()
        {
            // Start de cada script rodou sem exceção
            Assert.DoesNotContain("Exception", cena.log_inicio);

            Raycast_Radar_Script radar = cena.Script<Raycast_Radar_Script>();
            GameObject npc = GameObject.Instantiate(cena.Script<Geolocalidade_Script>().navio_prefab);
            npc.transform.position = radar.navio.transform.position + new Vector3(0, 0, 500);
            npc.transform.localScale = new Vector3(20 / 45f, 1, 90 / 315f);
            Vector3 vp = radar.main_camera.WorldToViewportPoint(npc.transform.position);
            int px = (int)(vp.x * radar.img_x), py = (int)(vp.y * radar.img_y);
            // A/C sea no máximo: nenhum clutter de mar na imagem
            Program.Executar("set Teclado_Furuno.sea 10000");
            Assert.Equal(0, Acesos(radar.tex, px, py));

            Program.Executar("call Raycast_Radar_Script ligar_standby");
            // Uma volta a 120°/s são 150 passos fixos de 0,02 s
            cena.Passos(160);
            // The second toggle returns to stand-by and freezes the image. The ship is destroyed
            // before the assertion, so a failure does not leave it in the shared scene.
            Program.Executar("call Raycast_Radar_Script ligar_standby");
            Program.Executar("set Teclado_Furuno.sea 5000");
            GameObject.Destroy(npc);
            Assert.True(Acesos(radar.tex, px, py) > 0);
        }
    }
}
