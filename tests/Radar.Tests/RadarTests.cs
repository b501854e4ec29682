/*
 * Checks the radar picture and its display controls in the scene shared through CenaFixture,
 * mostly by issuing console commands through Program.Executar and running fixed 0.02 s frames. The
 * constructor puts the shared radar into stand-by, N-UP, relative motion, centred, range index 3
 * and no clutter before each test, and tests restore what they change. Results are read from the
 * private saida buffer, painted by the current sweep, and from the tex texture, which keeps echoes
 * by persistence. Pixel maps world points to image pixels through the radar camera, and Varrer
 * sweeps from a bearing for a set number of steps.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Biblioteca_VDE;
using Xunit;

namespace Radar.Tests
{
    /// <summary>A imagem do radar e a sua apresentação, pelos comandos do início.</summary>
    [Collection("Cena")]
    public class RadarTests
    {
        readonly CenaFixture cena;
        readonly Raycast_Radar_Script radar;
        readonly Ship_Script proprio;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. alterar_range
        /// takes a relative step, and 3 - range_atual lands on index 3 from wherever the previous
        /// test left it.
        /// </summary>
        public RadarTests(CenaFixture cena)
        {
            this.cena = cena;
            radar = cena.Script<Raycast_Radar_Script>();
            proprio = radar.navio.GetComponent<Ship_Script>();
            // Estado de partida: stand-by, N-UP, movimento relativo, centrado, alcance 0.75, sem chuva nem mar
            radar.stand_by = true;
            radar.headUp = 0;
            radar.true_motion = false;
            radar.usarVarreduraV2 = false;
            radar.iniciar_offcenter(false);
            radar.alterar_range(3 - radar.range_atual);
            Exec("set Teclado_Furuno.sea 10000", "call Raycast_Radar_Script selecionar_chuva 0", "set Raycast_Radar_Script.ganho_slider 8");
            cena.Passos(1);
        }

        static void Exec(params string[] comandos)
        {
            foreach (string c in comandos) Program.Executar(c);
        }

        /// <summary>
        /// Reads a field by name through reflection, whether private or public. GetField returns
        /// null for an unknown name, so a misspelt name surfaces as a NullReferenceException.
        /// </summary>
        static object Campo(object o, string nome) => o.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// saida holds what the current sweep paints. The persisted picture lives in tex, which
        /// tests read separately.
        /// </summary>
        Color32[] Saida() => (Color32[])Campo(radar, "saida");

        // O pixel da imagem onde cai um ponto do mundo (a câmera do radar olha para baixo)
        (int x, int y) Pixel(Vector3 mundo)
        {
            // Viewport coordinates run from 0 to 1 over the camera view, so scaling by the image
            // size and truncating gives the pixel column and row.
            Vector3 vp = radar.main_camera.WorldToViewportPoint(mundo);
            return ((int)(vp.x * radar.img_x), (int)(vp.y * radar.img_y));
        }

        /// <summary>
        /// Counts lit pixels in the (2r + 1)² square around c, 441 pixels for the default r of 10.
        /// The buffer is read row by row with img_x as stride, so c must lie at least r pixels
        /// inside the image.
        /// </summary>
        int Acesos(Color32[] p, (int x, int y) c, int r = 10)
        {
            int n = 0;
            for (int y = c.y - r; y <= c.y + r; y++)
                for (int x = c.x - r; x <= c.x + r; x++)
                    if (p[y * radar.img_x + x].a > 0) n++;
            return n;
        }

        GameObject Navio(Vector3 relativo)
        {
            GameObject npc = GameObject.Instantiate(cena.Script<Geolocalidade_Script>().navio_prefab);
            npc.transform.position = radar.navio.transform.position + relativo;
            npc.transform.localScale = new Vector3(20 / 45f, 1, 90 / 315f);
            return npc;
        }

        // Fora do stand-by, com o feixe partindo da marcação dada, por n passos fixos
        void Varrer(float marcacao, int passos)
        {
            // Both bearings are set so that whichever sweep is active starts at the same place.
            // The first ligar_standby leaves stand-by and the second returns to it, so the image
            // stays as the last step left it.
            Exec("set Raycast_Radar_Script.dir_atual " + marcacao, "set PolarRadarSweep.currentBearing " + marcacao, "call Raycast_Radar_Script ligar_standby");
            cena.Passos(passos);
            Exec("call Raycast_Radar_Script ligar_standby");
        }

        [Fact]
        public void V1_pinta_o_navio_na_sua_marcacao_e_distancia_e_a_persistencia_o_guarda()
        {
            GameObject npc = Navio(new Vector3(400, 0, 0));
            var leste = Pixel(npc.transform.position);
            var oeste = Pixel(radar.navio.transform.position - new Vector3(400, 0, 0));
            // Rastro de 10 min, para que a persistência guarde o eco por mais que a volta leve
            radar.setar_trail(-10);
            // setar_trail moves by steps: -10 reaches OFF from any setting, and 6 steps from OFF
            // reach 10 min.
            radar.setar_trail(6);
            radar.resetar_visual();
            // 80° a 120,8° em passos de 2,4°: o feixe passa pelo navio a 090° e a saída é limpa nos 120°
            Varrer(80, 17);
            GameObject.Destroy(npc);
            // Um passo além de 10 min volta a OFF
            radar.setar_trail(1);
            // The sweep buffer was cleared past 120°, so only the persisted texture still holds
            // the echo. Nothing appears at the mirror point 400 m west.
            Assert.Equal(0, Acesos(Saida(), leste));
            Texture2D tex = radar.tex;
            Assert.True(Acesos(tex.GetPixels32(), leste) > 20);
            Assert.Equal(0, Acesos(tex.GetPixels32(), oeste));
            // O eco do navio próprio no centro
            Assert.True(Acesos(tex.GetPixels32(), Pixel(radar.navio.transform.position), 3) > 0);
        }

        [Theory]
        [InlineData("set Teclado_Furuno.sea 0")]
        [InlineData("call Raycast_Radar_Script selecionar_chuva 3")]
        [InlineData("set Raycast_Radar_Script.ganho_slider 16")]
        public void Mar_chuva_e_ganho_mudam_o_que_se_pinta(string comando)
        {
            GameObject npc = Navio(new Vector3(400, 0, 0));
            // 81° a 88,2°: nenhuma limpeza da saída no meio
            radar.resetar_visual();
            Varrer(81, 3);
            // Each run sweeps the same sector from a fresh image, so the change in lit pixels
            // comes only from the command. The defaults go back before the assertion, so a failure
            // does not leave them changed for other tests.
            int base_ = Saida().Count(c => c.a > 0);
            Exec(comando);
            radar.resetar_visual();
            Varrer(81, 3);
            int depois = Saida().Count(c => c.a > 0);
            GameObject.Destroy(npc);
            Exec("set Teclado_Furuno.sea 10000", "call Raycast_Radar_Script selecionar_chuva 0", "set Raycast_Radar_Script.ganho_slider 8");
            Assert.True(depois > base_ + 20, base_ + " -> " + depois);
        }

        [Fact]
        public void V2_por_Ctrl_P_pinta_o_mesmo_navio()
        {
            // Ctrl is held through HostInput while the P key command and one frame run, so the key
            // handler sees Ctrl+P.
            HostInput.KeyDown(KeyCode.LeftControl);
            Exec("key P");
            cena.Passos(1);
            HostInput.KeyUp(KeyCode.LeftControl);
            Assert.True(radar.usarVarreduraV2);
            GameObject npc = Navio(new Vector3(0, 0, -400));
            var sul = Pixel(npc.transform.position);
            // 24 × 360 / 60 = 144° per second gives the 2.88° per step, and the ship due south at
            // 180° lies inside the swept sector.
            radar.resetar_visual();
            // 24 rpm: 2,88° por passo, de 171° a 188,3° (sem limpeza da saída no meio)
            Varrer(171, 6);
            GameObject.Destroy(npc);
            radar.usarVarreduraV2 = false;
            Assert.True(Acesos(Saida(), sul) > 5);
        }

        // O ruído de fundo da V2 se acumula entre quadros: com o ganho padrão cada quadro tem menos de um pixel dele
        [Fact]
        public void V2_com_o_ganho_padrao_pinta_o_ruido_de_fundo()
        {
            // ExecuteSweep is called directly on a separate buffer, so the radar's own image is
            // left alone. stand_by and waves are restored in finally.
            PolarRadarSweep polar = cena.Script<PolarRadarSweep>();
            float ondas = radar.waves;
            Color32[] imagem = new Color32[radar.img_x * radar.img_y];
            radar.stand_by = false;
            radar.waves = 0;
            try
            {
                // Duas voltas da antena em passos de 0,02 s, sem mar e sem alvos no alcance
                for (int i = 0; i < 250; i++) polar.ExecuteSweep(imagem, radar.img_x, radar.img_y, radar.cor_radar);
                Assert.Contains(imagem, p => p.a > 0);
            }
            finally
            {
                radar.stand_by = true;
                radar.waves = ondas;
            }
        }

        [Fact]
        public void Radar_dat_liga_a_V2_e_ajusta_a_varredura()
        {
            PolarRadarSweep polar = cena.Script<PolarRadarSweep>();
            // The file is read from the working directory. The decimal comma in 1,5 is accepted,
            // and neither the unknown key nor the line without a semicolon stops the other
            // settings from loading.
            System.IO.File.WriteAllLines("radar.dat", new[] { "usarPolar;true", "antennaRPM;48", "horizontalBeamwidth;1,5", "chave;desconhecida", "sem separador" });
            try
            {
                typeof(PolarRadarSweep).GetMethod("CarregarConfiguracoes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(polar, null);
                radar.alterar_range(0);
                Assert.True(radar.usarVarreduraV2);
                Assert.Equal(48, polar.antennaRPM);
                Assert.Equal(1.5f, polar.horizontalBeamwidth);
                // degreesPerSecond follows antennaRPM: 48 × 360 / 60 = 288.
                Assert.Equal(288f, (float)Campo(polar, "degreesPerSecond"));
            }
            finally
            {
                // Defaults go back and RecalculateAntennaPattern runs again, so the new beamwidth
                // does not carry into other tests.
                System.IO.File.Delete("radar.dat");
                radar.usarVarreduraV2 = false;
                polar.antennaRPM = 24;
                polar.horizontalBeamwidth = 2.39f;
                polar.RecalculateAntennaPattern();
            }
        }

        [Fact]
        public void O_alcance_muda_texto_camera_aneis_e_escala()
        {
            Radar_Offcenter_Script ro = cena.Script<Radar_Offcenter_Script>();
            Lines_Control lc = cena.Script<Lines_Control>();
            // One step up from index 3 gives the 1 NM range. The camera half-height is half of it
            // in metres: 1852 / 2 = 926.
            Exec("call Raycast_Radar_Script alterar_range 1");
            cena.Passos(1);
            Assert.Equal("1", radar.range_atual_txt.text);
            Assert.Equal(926f, radar.main_camera.orthographicSize);
            Assert.Equal("0.08 NM", lc.raio_atual_txt.text);
            // Os anéis, no espaço local do navio: o sexto é o círculo do alcance
            Vector3 p = lc.aneis[5].GetPosition(0);
            Assert.Equal(926f, new Vector2(p.x, p.z).magnitude, 1);
            // The collider ring scale is the same radius divided by 10000: 926 / 10000 = 0.0926.
            Assert.Equal(0.0926f, ro.anel_colisor.transform.localScale.x, 4);
            // O anel da escala de marcações é o círculo do alcance
            p = ro.referencia_circular.GetPosition(0);
            Assert.Equal(926f, Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(radar.navio.transform.position.x, 0, radar.navio.transform.position.z)), 1);
            Exec("call Raycast_Radar_Script alterar_range -1");
            Assert.Equal("0.75", radar.range_atual_txt.text);
            Assert.Equal(radar.range_list[3], radar.main_camera.orthographicSize);
        }

        [Theory]
        [InlineData(-20, 0, "0.125", 115f)]
        [InlineData(20, 9, "24", 22224f)]
        [InlineData(-1, 2, "0.5", 463f)]
        [InlineData(2, 5, "1.5", 1389f)]
        public void O_alcance_fica_entre_0_e_9_e_cresce_com_o_indice(int passo, int indice, string texto, float tamanho)
        {
            // From index 3 the step is clamped to 0..9. Each orthographic size is the range in
            // metres halved, for example 24 × 1852 / 2 = 22224 and 1.5 × 1852 / 2 = 1389.
            radar.alterar_range(passo);
            Assert.Equal(indice, radar.range_atual);
            Assert.Equal(texto, radar.range_atual_txt.text);
            Assert.Equal(tamanho, radar.main_camera.orthographicSize);
        }

        [Theory]
        [InlineData(1, "15s", 30f)]
        [InlineData(6, "10 min", 1200f)]
        [InlineData(7, "OFF", 15f)]
        [InlineData(-3, "OFF", 15f)]
        public void O_rastro_vai_de_OFF_a_10_min_no_fio_de_persistencia(int passo, string texto, float tempo)
        {
            // From OFF, one step gives 15s and six give 10 min. Seven steps go past the end back
            // to OFF, and negative steps stay at OFF. trail_time is read from the cores_atuais
            // object through two reflection lookups.
            radar.setar_trail(-10);
            Assert.Equal("OFF", radar.trail_atual_txt.text);
            radar.setar_trail(passo);
            Assert.Equal(texto, radar.trail_atual_txt.text);
            Assert.Equal(tempo, (float)Campo(Campo(radar, "cores_atuais"), "trail_time"));
        }

        [Fact]
        public void Com_rastro_OFF_o_eco_pintado_se_apaga()
        {
            GameObject npc = Navio(new Vector3(400, 0, 0));
            var leste = Pixel(npc.transform.position);
            radar.setar_trail(-10);
            radar.resetar_visual();
            Varrer(80, 17);
            GameObject.Destroy(npc);
            Assert.True(Acesos(radar.tex.GetPixels32(), leste) > 20);
            // A persistência apaga um passo de cor a cada 15/255 s: em 5 s o eco já se foi
            System.Threading.Thread.Sleep(5000);
            // The persistence runs on its own thread in real time, hence the Sleep rather than
            // frames. The one-step sweep at 130°, away from the ship's bearing, runs before the
            // texture is read.
            Varrer(130, 1);
            Assert.Equal(0, Acesos(radar.tex.GetPixels32(), leste));
        }

        [Fact]
        public void Cores_e_brilho()
        {
            while (radar.cor_atual_radar != 2) radar.trocar_cor_radar();
            // trocar_cor_radar cycles an index: the loop brings it to 2, this command moves it on
            // to green, and the next call gives yellow.
            Exec("call Raycast_Radar_Script trocar_cor_radar");
            Assert.Equal(new Color32(0, 255, 0, 255), radar.cor_radar);
            // O eco do navio próprio sai na cor nova
            Varrer(81, 1);
            var centro = Pixel(radar.navio.transform.position);
            // Varrer leaves the image as the last step painted it, so the own-ship pixel at the
            // centre shows the new color at full alpha.
            Color32 c = Saida()[centro.y * radar.img_x + centro.x];
            Assert.Equal((0, 255, 0, 255), (c.r, c.g, c.b, c.a));
            Exec("call Raycast_Radar_Script trocar_cor_radar");
            Assert.Equal(new Color32(255, 255, 0, 255), radar.cor_radar);
            while (radar.cor_atual_fundo != 0) radar.trocar_cor_background();
            Exec("call Raycast_Radar_Script trocar_cor_background");
            Assert.Equal((Color)new Color32(16, 0, 102, 255), radar.main_camera.backgroundColor);
            Exec("set Teclado_Furuno.brill 50");
            Assert.Equal(150 / 255f, radar.brilho_img.color.a, 4);
            Exec("set Teclado_Furuno.brill 200");
            Assert.Equal(0f, radar.brilho_img.color.a);
        }

        [Fact]
        public void Apresentacao_modos_movimento_verdadeiro_descentrado_e_stand_by()
        {
            Vector3 inicio = radar.navio.transform.position;
            proprio.hdg = 30;
            // Leaving stand-by here keeps the radar transmitting for the rest of the test. That is
            // why stand_by_txt is still hidden at the end until ligar_standby runs again.
            Exec("call Raycast_Radar_Script ligar_standby", "call Raycast_Radar_Script set_headup");
            cena.Passos(1);
            Assert.Equal("H-UP", radar.head_up_txt.text);
            Assert.Equal(30f, radar.navio.transform.eulerAngles.y, 2);
            // Three more calls after H-UP come back to N-UP, so set_headup cycles through four
            // modes.
            Exec("call Raycast_Radar_Script set_headup", "call Raycast_Radar_Script set_headup", "call Raycast_Radar_Script set_headup");
            cena.Passos(1);
            Assert.Equal("N-UP", radar.head_up_txt.text);
            Assert.Equal(0f, radar.navio.transform.eulerAngles.y, 2);

            // Movimento verdadeiro: o centro fica onde estava enquanto o navio anda
            Exec("call Raycast_Radar_Script ligar_true_motion");
            radar.navio.transform.position = inicio + new Vector3(0, 0, 100);
            cena.Passos(1);
            Assert.Equal("TM (R)", radar.true_motion_txt.text);
            // In true motion the image centre stays put, so the offset equals the 100 m the ship
            // moved north. Switching back to relative motion returns the offset to 0.
            Assert.Equal(100f, radar.offset_img_y, 1);
            Exec("call Raycast_Radar_Script ligar_true_motion");
            cena.Passos(1);
            radar.navio.transform.position = inicio;
            Assert.Equal("RM (T)", radar.true_motion_txt.text);
            Assert.Equal(0f, radar.offset_img_y);

            // Descentrado: o toggle e um clique põem o centro sob o mouse (200 px à direita)
            Exec("mouse 800 450", "set Teclado_Furuno.offcenter true");
            cena.Passos(1);
            Exec("click");
            cena.Passos(2);
            // The mouse at x 800 is 200 pixels right of the centre, and 900 pixels of screen
            // height span 2 × orthographicSize metres. A size of 694.5 m, for instance, gives 200
            // × 2 × 694.5 / 900 ≈ 308.7 m.
            Assert.Equal(200 * 2 * radar.main_camera.orthographicSize / 900, radar.offset_img_x, 0);
            Assert.Equal(0f, radar.offset_img_y, 0);
            Assert.Equal(radar.offset_img_x, cena.Script<Lines_Control>().onwship_reference.transform.localPosition.x);
            // O eco do navio próprio sai onde o navio está na imagem, não no centro
            radar.resetar_visual();
            Exec("set Raycast_Radar_Script.dir_atual 81");
            cena.Passos(1);
            Assert.True(Acesos(Saida(), Pixel(radar.navio.transform.position + new Vector3(radar.offset_img_x, 0, 0)), 3) > 0);
            Assert.Equal(0, Acesos(Saida(), Pixel(radar.navio.transform.position), 3));
            Exec("set Teclado_Furuno.offcenter false");
            Assert.Equal(0f, radar.offset_img_x);

            Assert.False(radar.stand_by_txt.activeSelf);
            Exec("call Raycast_Radar_Script ligar_standby");
            cena.Passos(1);
            Assert.True(radar.stand_by_txt.activeSelf);
        }

        [Fact]
        public void O_cursor_le_marcacao_distancia_e_posicao_sem_GPS()
        {
            Geolocalidade_Script g = cena.Script<Geolocalidade_Script>();
            Vector3 inicio = radar.navio.transform.position;
            // Sem fix de GNSS (pos_gps no seu padrão), mas sem alarme; o navio próprio andou 500 m para leste
            g.pos_gps = new Vector3(-1, -1, -1);
            // tempo_gps is private, so it is set to the current time through reflection.
            typeof(Geolocalidade_Script).GetField("tempo_gps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(g, DateTime.Now);
            radar.navio.transform.position = inicio + new Vector3(500, 0, 0);
            // 300 px acima do centro: 300 · 2 · tamanho da câmera / 900 m ao norte
            Exec("mouse 600 750", "call Raycast_Radar_Script ligar_standby");
            cena.Passos(1);
            Exec("call Raycast_Radar_Script ligar_standby");
            // With a size of 694.5 m, for instance, 300 pixels are 300 × 2 × 694.5 / 900 = 463 m,
            // shown as 0.250 NM.
            float d = 300 * 2 * radar.main_camera.orthographicSize / 900;
            Assert.Equal("0.0º", radar.mouse_brg_txt.text);
            Assert.Equal((d / 1852f).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), radar.mouse_dist_txt.text);
            // Without a GPS fix the ship and cursor texts come from converting scene positions
            // with the chart origin and scales, so the expected strings are built the same way.
            string[] navio = Biblioteca_Utilidades.converter_xz_Lat_Long(radar.navio.transform.position, g.x_origem, g.z_origem, radar.lat_base, radar.long_base, 0)[1].Split(',');
            string[] mouse = Biblioteca_Utilidades.converter_xz_Lat_Long(radar.navio.transform.position + new Vector3(0, 0, d), g.x_origem, g.z_origem, radar.lat_base, radar.long_base, 0)[1].Split(',');
            Assert.Equal((navio[0], navio[1]), (radar.lat_txt.text, radar.long_txt.text));
            Assert.Equal((mouse[0], mouse[1]), (radar.mouse_lat.text, radar.mouse_long.text));
            radar.navio.transform.position = inicio;
            // Relativa: 000° verdadeiro com proa 350° dá 010°
            proprio.hdg = 350;
            Exec("call Raycast_Radar_Script relative_true", "call Raycast_Radar_Script ligar_standby");
            cena.Passos(1);
            // The bearing text keeps the relative value from the frame that ran, true 000° minus
            // heading 350° wrapping to 010°. The label already reads T after the second
            // relative_true.
            Exec("call Raycast_Radar_Script ligar_standby", "call Raycast_Radar_Script relative_true");
            proprio.hdg = 0;
            Assert.Equal("010.0º", radar.mouse_brg_txt.text);
            Assert.Equal("T", radar.mouse_relative_txt.text);
        }

        [Fact]
        public void Escala_de_marcacoes_360_marcas_e_36_rotulos_no_circulo()
        {
            Radar_Offcenter_Script ro = cena.Script<Radar_Offcenter_Script>();
            cena.Passos(5);
            Assert.Equal(360, ro.marcadores_g.Count + ro.marcadores_m.Count + ro.marcadores_p.Count);
            Assert.Equal(36, ro.marcadores_g.Count);
            Assert.Equal(Enumerable.Range(0, 36).Select(i => (i * 10).ToString()), ro.textos_graus.Select(t => t.GetComponent<TMPro.TextMeshProUGUI>().text));
            Assert.All(ro.textos_graus, t => Assert.True(t.gameObject.activeSelf));
            // Os rótulos ficam num círculo em volta do centro, 0 em cima e 90 à direita
            float[] raios = ro.textos_graus.Select(t => new Vector2(t.localPosition.x, t.localPosition.y).magnitude).ToArray();
            Assert.All(raios, r => Assert.Equal(raios[0], r, 0));
            Assert.True(raios[0] > 100, "raio " + raios[0]);
            // Label 0 sits at the top and label 9, which reads 90, at the right, each within 1% of
            // the common radius along its axis.
            Assert.True(ro.textos_graus[0].localPosition.y > raios[0] * 0.99f);
            Assert.True(ro.textos_graus[9].localPosition.x > raios[0] * 0.99f);
            float[] ticks = ro.marcadores_p.Select(m => new Vector2(m.transform.localPosition.x, m.transform.localPosition.y).magnitude).ToArray();
            Assert.All(ticks, r => Assert.Equal(ticks[0], r, 0));
        }
    }
}
