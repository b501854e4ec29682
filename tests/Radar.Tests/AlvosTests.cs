/*
 * These xUnit tests drive the radar scene held by the shared "Cena" collection fixture. They act
 * on it through Program.Executar command strings, simulated HostInput mouse, key and scroll input,
 * and cena.Passos frame steps, then assert on public fields of the radar, AIS and Lines_Control
 * scripts. Target tests spawn an NPC relative to the own ship, acquire a target at its screen
 * point, and push timers past their thresholds by backdating tempo_alvo or tempo_ultimo_hit
 * instead of waiting. Line tests switch EBL/VRM, parallel index lines, the heading line and rings
 * on and off. Because the scene is shared between tests, each test restores the state it changed
 * in a finally block.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    /// <summary>Manual radar targets; EBL/VRM, parallel index lines, heading line and rings.</summary>
    [Collection("Cena")]
    public class AlvosTests
    {
        /// <summary>
        /// Script references are looked up from the fixture in the constructor, which xUnit runs
        /// once per test.
        /// </summary>
        readonly CenaFixture cena;
        readonly Raycast_Radar_Script radar;
        readonly AIS_Script ais;
        readonly Lines_Control lc;

        public AlvosTests(CenaFixture cena)
        {
            this.cena = cena;
            radar = cena.Script<Raycast_Radar_Script>();
            ais = cena.Script<AIS_Script>();
            lc = cena.Script<Lines_Control>();
        }

        /// <summary>
        /// Read fresh on each use, so it follows the own ship if that ship has moved.
        /// </summary>
        Vector3 Navio => radar.navio.transform.position;
        /// <summary>
        /// Converts a world point to screen pixels through the radar's main camera; tests aim
        /// HostInput.mousePosition this way.
        /// </summary>
        Vector3 Tela(Vector3 mundo) => radar.main_camera.WorldToScreenPoint(mundo);

        // Um navio NPC do editor a (x, z) metros do navio próprio, com a sua marca AIS, rumo norte
        GameObject Npc(float x, float z, string sog = "0")
        {
            // The placement goes through pos_atual before the create command runs. The sog
            // argument is spliced into the semicolon-separated fields, and 999000001 is the number
            // the TCPA test later passes to AIS preencher_tabela.
            cena.Script<Ajuste_Simulacao>().pos_atual = Navio + new Vector3(x, 0, z);
            Program.Executar("call Geolocalidade_Script criar_npc NPC;999000001;90;20;0;" + sog + ";0;;True");
            cena.Passos(2);
            // The newest NPC is the last entry of navios_npc.
            return cena.Script<Geolocalidade_Script>().navios_npc[^1];
        }

        void Transmitir(bool sim)
        {
            // ligar_standby toggles, so it is called only when the current state differs from the
            // wanted one. sim = true means transmitting, and calling this twice in a row is
            // harmless.
            if (radar.stand_by == sim) Program.Executar("call Raycast_Radar_Script ligar_standby");
        }

        // O alvo que a tecla TARGET do teclado (AIS_Script.click_duplo) adquire no ponto do mouse
        Click_Alvo_Script Adquirir(Vector3 mundo)
        {
            HostInput.mousePosition = Tela(mundo);
            ais.click_duplo = true;
            // No quadro seguinte a marca roda o seu Start e se liga ao navio sob ela
            cena.Passos(2);
            // Returns null only when alvo_list is empty; otherwise it returns the last entry.
            return ais.alvo_list.Count > 0 ? ais.alvo_list[^1].GetComponent<Click_Alvo_Script>() : null;
        }

        void Limpar()
        {
            // Every test's finally calls this: it returns to standby, resets the radar and steps
            // twice, so the next test starts with no targets.
            Transmitir(false);
            Program.Executar("call Geolocalidade_Script resetar_radar");
            cena.Passos(2);
        }

        [Fact]
        public void Um_clique_longo_adquire_um_alvo_que_fica_valido_preenche_a_tabela_e_a_tecla_Delete_apaga()
        {
            try
            {
                GameObject npc = Npc(0, 600);
                Transmitir(true);
                // Segurar o botão mais de 2,5 s no alcance também adquire (um duplo clique pede quadros de menos de 0,3 s)
                HostInput.mousePosition = Tela(npc.transform.position);
                // One step registers the press. Then 2600 ms of real time, not frame steps, passes
                // before the next step, which puts the hold 0.1 s past the 2.5 s threshold.
                HostInput.MouseDown(0);
                cena.Passos(1);
                Thread.Sleep(2600);
                cena.Passos(1);
                HostInput.MouseUp(0);
                cena.Passos(1);
                Assert.Single(ais.alvo_list);
                Click_Alvo_Script alvo = ais.alvo_list[0].GetComponent<Click_Alvo_Script>();
                Assert.True(alvo.alvo_click);
                Assert.Same(npc, alvo.navio_relacionado);
                // Acquisition links both ways: the target points to the NPC and the NPC's
                // Ship_Script points back to the target.
                Assert.Same(alvo.gameObject, npc.GetComponent<Ship_Script>().alvo_relacionado);
                Assert.False(alvo.alvo_valido);

                // 15 s depois da aquisição, ligado a um navio, o alvo fica válido
                alvo.tempo_alvo = DateTime.Now.AddSeconds(-16);
                cena.Passos(1);
                Assert.True(alvo.alvo_valido);
                Assert.Equal("valido", alvo.GetComponent<UnityEngine.UI.Image>().sprite.name);

                // Um clique na marca a seleciona e preenche a tabela de alvos
                Program.Executar("click");
                cena.Passos(3);
                Assert.Equal(alvo.nome_txt.text, ais.nome_target.text);
                // The NPC is 600 m due north: 600 / 1852 = 0.3240, shown as "0.324 NM", at a
                // bearing of 0.0º.
                Assert.Equal("0.324 NM", ais.dist_target.text);
                Assert.Equal("0.0º", ais.brg_target.text);

                // Delete empties the list, resets the table name to "--" and clears the NPC's
                // ativo flag.
                Program.Executar("key Delete");
                cena.Passos(3);
                Assert.Empty(ais.alvo_list);
                Assert.Equal("--", ais.nome_target.text);
                Assert.False(npc.GetComponent<Ship_Script>().ativo);
            }
            finally { Limpar(); }
        }

        public enum Perda { SemNavio, SemEcos }

        // Sem navio sob o clique o alvo se perde 15 s depois; ligado a um navio, 40 s sem ecos o desligam e 60 s o apagam
        [Theory]
        [InlineData(Perda.SemNavio)]
        [InlineData(Perda.SemEcos)]
        public void Um_alvo_sem_navio_ou_sem_ecos_se_perde(Perda caso)
        {
            try
            {
                GameObject npc = Npc(300, 300);
                // SemNavio clicks at (-300, -300), where no ship is. SemEcos clicks on the NPC at
                // (300, 300), so only that case gets an ais_relacionado.
                Click_Alvo_Script alvo = Adquirir(Navio + (caso == Perda.SemNavio ? new Vector3(-300, 0, -300) : new Vector3(300, 0, 300)));
                Assert.Equal(caso == Perda.SemEcos, alvo.ais_relacionado != null);
                // Each case is backdated 1 s past its own rule: 16 s for no ship, 41 s without a
                // hit.
                if (caso == Perda.SemNavio) alvo.tempo_alvo = DateTime.Now.AddSeconds(-16);
                else alvo.tempo_ultimo_hit = DateTime.Now.AddSeconds(-41);
                cena.Passos(1);
                Assert.True(alvo.desligando);
                Assert.False(alvo.alvo_valido);
                Assert.Equal("aquisicao", alvo.GetComponent<UnityEngine.UI.Image>().sprite.name);
                if (caso == Perda.SemNavio) Assert.Equal(new Color(1, 0, 0), alvo.GetComponent<UnityEngine.UI.Image>().color);

                // Both timers are pushed far enough back that either case reaches removal;
                // tempo_ultimo_hit goes 61 s back, past the 60 s rule.
                alvo.tempo_alvo = DateTime.Now.AddSeconds(-11);
                alvo.tempo_ultimo_hit = DateTime.Now.AddSeconds(-61);
                cena.Passos(2);
                // Unity's overloaded == reports a destroyed component as null; Assert.Null would
                // test the plain reference instead.
                Assert.True(alvo == null);
                Assert.Empty(ais.alvo_list);
            }
            finally { Limpar(); }
        }

        [Fact]
        public void Fora_do_alcance_nenhum_alvo_e_adquirido()
        {
            try
            {
                // The point is 10% beyond the current range_list entry due north, so Adquirir must
                // return null.
                Assert.Null(Adquirir(Navio + new Vector3(0, 0, radar.range_list[radar.range_atual] * 1.1f)));
            }
            finally { Limpar(); }
        }

        // Com a marca AIS e o alvo do mesmo navio selecionados, um novo clique num deles não chama o outro sem fim
        [Fact]
        public void Selecionar_de_novo_o_alvo_com_a_marca_AIS_do_navio_selecionada_preenche_as_duas_tabelas()
        {
            try
            {
                GameObject npc = Npc(0, 400);
                Click_Alvo_Script alvo = Adquirir(npc.transform.position);
                alvo.tempo_alvo = DateTime.Now.AddSeconds(-16);
                cena.Passos(1);
                Click_Alvo_Script marca_ais = npc.GetComponent<Ship_Script>().ais_relacionado.GetComponent<Click_Alvo_Script>();
                marca_ais.preencher_tabela();
                // Calling it a second time re-selects an already selected target. The test
                // returning at all shows the target and the AIS mark do not keep calling each
                // other.
                alvo.preencher_tabela();
                alvo.preencher_tabela();
                Assert.True(marca_ais.ativo && alvo.ativo);
                Assert.Equal("NPC", ais.nome_ais.text);
                Assert.Equal(alvo.nome_txt.text, ais.nome_target.text);
            }
            finally { Limpar(); }
        }

        // A busca do CPA anda minuto a minuto até a distância voltar a crescer, até 99:99; além disso, ">99"
        [Theory]
        [InlineData(-20000f, "0.270 NM", "21:36")]
        [InlineData(-100000f, ">99 NM", ">99:99")]
        public void O_TCPA_de_um_navio_lento_e_o_minuto_mais_proximo_ate_99_99(float z, string cpa, string tcpa)
        {
            try
            {
                // O navio próprio parado (um teste anterior pode tê-lo deixado andando pelo VTG)
                radar.navio.GetComponent<Ship_Script>().sog = 0;
                // The NPC passes 500 m east of the stopped own ship. 500 / 1852 = 0.2700 gives
                // "0.270 NM". At 0.5 kn (about 0.2572 m/s), 20000 m takes about 77760 s, which is
                // 21 h 36 min, or "21:36". 100000 m takes about 108 h, which is over 99, so the
                // result is ">99".
                Npc(500, z, "0.5");
                Program.Executar("call AIS_Script preencher_tabela 999000001");
                Assert.Equal((cpa, tcpa), (ais.cpa_ais.text, ais.tcpa_ais.text));
            }
            finally
            {
                // The AIS table this test filled is cleared here, because Limpar does not clear
                // it.
                ais.resetar_tabela_ais();
                Limpar();
            }
        }

        // A API apaga só o alvo selecionado; sem seleção, nada
        [Fact]
        public void delet_target_apaga_so_o_alvo_selecionado()
        {
            try
            {
                Click_Alvo_Script a = Adquirir(Navio + new Vector3(100, 0, 100));
                Click_Alvo_Script b = Adquirir(Navio + new Vector3(-100, 0, 100));
                // With nothing selected, delet_target must leave both targets.
                Program.Executar("call AIS_Script delet_target");
                cena.Passos(1);
                Assert.Equal(2, ais.alvo_list.Count);
                // Selecting a through preencher_tabela makes it the one delet_target removes.
                a.preencher_tabela();
                Program.Executar("call AIS_Script delet_target");
                cena.Passos(1);
                Assert.True(a == null);
                Assert.Same(b.gameObject, Assert.Single(ais.alvo_list));
            }
            finally { Limpar(); }
        }

        // Pontos de uma linha no mundo (no espaço local, pelo transform dela)
        static Vector3 Centro(LineRenderer l, int n)
        {
            Vector3 s = Vector3.zero;
            // Averages the first n points in world space. n must be at least 1 and no more than
            // the line's point count; n = 0 divides by zero.
            for (int i = 0; i < n; i++) s += l.useWorldSpace ? l.GetPosition(i) : l.transform.TransformPoint(l.GetPosition(i));
            return s / n;
        }

        static Vector3 Mundo(LineRenderer l, int i) => l.useWorldSpace ? l.GetPosition(i) : l.transform.TransformPoint(l.GetPosition(i));

        void Desligar(GameObject linha, string chamada)
        {
            // The Lines_Control commands toggle, so a line is switched only while it is active;
            // otherwise the call would turn it back on.
            if (linha.activeSelf) Program.Executar(chamada);
        }

        [Fact]
        public void O_mouse_ajusta_o_circulo_e_a_marcacao_com_leitura_verdadeira_e_relativa()
        {
            Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
            // The own heading is changed below and restored in finally.
            float hdg = proprio.hdg;
            try
            {
                // Half the current range keeps the mouse point inside the display.
                float r = radar.range_list[radar.range_atual] / 2;
                Program.Executar("call Lines_Control ligar_ebl_VRM 1");
                Program.Executar("call Lines_Control setar_ebl_vrm 1");
                HostInput.mousePosition = Tela(Navio + new Vector3(r, 0, 0));
                cena.Passos(1);
                Assert.Equal(r, lc.ebl1_value, 0);
                Assert.Equal((r / 1852).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), lc.ebl1_txt.text);
                // Point 25 of ebl1 is checked to lie at r from the ship.
                Assert.Equal(r, Vector3.Distance(Mundo(lc.ebl1, 25), Navio), 0);
                // The click ends setting mode, so later mouse moves no longer change ebl1.
                Program.Executar("click");
                cena.Passos(2);
                Assert.False(lc.setando_ebl_vrm);

                Program.Executar("call Lines_Control ligar_ebl_VRM 3");
                Program.Executar("call Lines_Control setar_ebl_vrm 3");
                // (r, 0, -r) lies southeast of the ship, a bearing of 135º. Point 1 minus point 0
                // of vrm1 should give a yaw of 135.
                HostInput.mousePosition = Tela(Navio + new Vector3(r, 0, -r));
                cena.Passos(1);
                Assert.Equal("135.0º", lc.vrm1_txt.text);
                Vector3 fim = Mundo(lc.vrm1, 1) - Mundo(lc.vrm1, 0);
                Assert.Equal(135, Quaternion.LookRotation(fim).eulerAngles.y, 0);
                Program.Executar("click");
                cena.Passos(2);

                // Relativa: a marcação menos a proa
                proprio.hdg = 100;
                Program.Executar("call Lines_Control set_vrm1_rel");
                cena.Passos(1);
                Assert.Equal("(R)", lc.vrm1_rel_txt.text);
                Assert.Equal("35.0º", lc.vrm1_txt.text);
            }
            finally
            {
                proprio.hdg = hdg;
                // Relative mode is undone only if still on, because set_vrm1_rel toggles.
                if (lc.vrm_1_rel) Program.Executar("call Lines_Control set_vrm1_rel");
                Desligar(lc.ebl1.gameObject, "call Lines_Control ligar_ebl_VRM 1");
                Desligar(lc.vrm1.gameObject, "call Lines_Control ligar_ebl_VRM 3");
                cena.Passos(1);
            }
        }

        // Os quatro ramos da leitura relativa: 360 - (proa - marcação), dentro de [0, 360)
        [Theory]
        [InlineData(30, 50, "20.0º")]
        [InlineData(50, 30, "340.0º")]
        [InlineData(10, -20, "330.0º")]
        [InlineData(350, -20, "350.0º")]
        public void A_leitura_relativa_do_VRM2_e_a_marcacao_menos_a_proa(float hdg, float valor, string leitura)
        {
            Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
            float hdg0 = proprio.hdg, valor0 = lc.vrm2_value;
            try
            {
                Program.Executar("call Lines_Control ligar_ebl_VRM 4");
                Program.Executar("call Lines_Control set_vrm2_rel");
                // Traces of 360 - (hdg - valor): 30/50 gives 380, wrapped to 20. 50/30 gives 340.
                // 10/-20 gives 330. 350/-20 gives -10, wrapped to 350.
                proprio.hdg = hdg;
                lc.vrm2_value = valor;
                cena.Passos(1);
                Assert.Equal(leitura, lc.vrm2_txt.text);
            }
            finally
            {
                proprio.hdg = hdg0;
                lc.vrm2_value = valor0;
                // This toggles back the relative mode switched on at the start of the test.
                Program.Executar("call Lines_Control set_vrm2_rel");
                Desligar(lc.vrm2.gameObject, "call Lines_Control ligar_ebl_VRM 4");
                cena.Passos(1);
            }
        }

        [Fact]
        public void O_EBL_fora_do_centro_fica_no_ponto_clicado_ate_ser_desligado()
        {
            try
            {
                Program.Executar("call Lines_Control ligar_ebl_VRM 2");
                Vector3 ponto = Navio + new Vector3(200, 0, 300);
                // Mode 1 of ligar_oc_vrm_ebl moves the EBL origin to the next click point.
                Program.Executar("call Lines_Control ligar_oc_vrm_ebl 1");
                HostInput.mousePosition = Tela(ponto);
                Program.Executar("click");
                cena.Passos(3);
                Assert.True(lc.ebl2_center.gameObject.activeSelf);
                // The mean of 100 ebl2 points, and of 5 center-marker points, equals the click
                // point in x and z.
                Vector3 c = Centro(lc.ebl2, 100);
                Assert.Equal(ponto.x, c.x, 0);
                Assert.Equal(ponto.z, c.z, 0);
                Assert.Equal(ponto.x, Centro(lc.ebl2_center, 5).x, 0);
                Assert.Equal(ponto.z, Centro(lc.ebl2_center, 5).z, 0);

                // The second toggle hides the center marker and brings ebl2 back to the own ship.
                Program.Executar("call Lines_Control ligar_oc_vrm_ebl 1");
                cena.Passos(1);
                Assert.False(lc.ebl2_center.gameObject.activeSelf);
                c = Centro(lc.ebl2, 100);
                Assert.Equal(Navio.x, c.x, 0);
                Assert.Equal(Navio.z, c.z, 0);
            }
            finally
            {
                if (lc.ebl2_center.gameObject.activeSelf) Program.Executar("call Lines_Control ligar_oc_vrm_ebl 1");
                Desligar(lc.ebl2.gameObject, "call Lines_Control ligar_ebl_VRM 2");
                cena.Passos(1);
            }
        }

        [Fact]
        public void A_paralela_indexada_liga_e_a_roda_muda_a_distancia_e_a_marcacao()
        {
            float dist = lc.dist_p2, brg = lc.brg_p2;
            try
            {
                Program.Executar("call Lines_Control ativar_paralela 1");
                Assert.Equal("ON", lc.p2_on.text);
                lc.dist_p2 = 0;
                lc.brg_p2 = 0;
                Program.Executar("call Lines_Control setar_dist 1");
                // Each scroll tick adds 18.52 m (0.01 NM), so three ticks give 55.56 m, shown as
                // "0.030 NM".
                for (int i = 0; i < 3; i++) { HostInput.scroll = 1; cena.Passos(1); }
                Assert.Equal(3 * 18.52f, lc.dist_p2, 2);
                Assert.Equal("0.030 NM", lc.p2_dist_atual.text);
                Program.Executar("call Lines_Control setar_brg 1");
                // Switching to bearing mode ends distance setting.
                Assert.False(lc.setando_posicao);
                // One tick down from 0 wraps to 359.5º, a step of 0.5º.
                HostInput.scroll = -1;
                cena.Passos(1);
                Assert.Equal("359.5º", lc.p2_brg_atual.text);
                Program.Executar("click");
                cena.Passos(2);
                Assert.False(lc.setando_direcao);
                // A linha passa a dist_p2 do navio, perpendicular à marcação
                LineRenderer l = lc.paralelas_indexadas[1];
                // The midpoint of the two ends, relative to the own-ship reference, must lie
                // dist_p2 away in the horizontal plane.
                Vector3 meio = (Mundo(l, 0) + Mundo(l, 1)) / 2 - lc.onwship_reference.transform.position;
                Assert.Equal(3 * 18.52f, new Vector3(meio.x, 0, meio.z).magnitude, 1);
                Program.Executar("call Lines_Control ativar_paralela 1");
                Assert.Equal("OFF", lc.p2_on.text);
            }
            finally
            {
                lc.dist_p2 = dist; lc.brg_p2 = brg;
                // Both setting modes are cleared in case the test stopped partway through.
                lc.setando_direcao = lc.setando_posicao = false;
                Desligar(lc.paralelas_indexadas[1].gameObject, "call Lines_Control ativar_paralela 1");
            }
        }

        [Fact]
        public void A_linha_de_proa_e_os_aneis_ligam_e_desligam()
        {
            try
            {
                // The heading line starts on, so one toggle turns it off; it is checked at once,
                // with no frame step.
                Program.Executar("call Lines_Control ligar_linha_proa");
                Assert.False(lc.linha_proa.gameObject.activeSelf);
                Program.Executar("call Lines_Control ligar_rings");
                cena.Passos(1);
                Assert.All(lc.aneis, a => Assert.False(a.gameObject.activeSelf));
                // With the rings off the radius text is "--"; with them on it ends in " NM".
                Assert.Equal("--", lc.raio_atual_txt.text);
                Program.Executar("call Lines_Control ligar_rings");
                cena.Passos(1);
                Assert.All(lc.aneis, a => Assert.True(a.gameObject.activeSelf));
                Assert.EndsWith(" NM", lc.raio_atual_txt.text);
            }
            finally
            {
                if (!lc.linha_proa.gameObject.activeSelf) Program.Executar("call Lines_Control ligar_linha_proa");
                // aneis[0] stands for all rings, because ligar_rings switches them together.
                if (!lc.aneis[0].gameObject.activeSelf) Program.Executar("call Lines_Control ligar_rings");
            }
        }
    }
}
