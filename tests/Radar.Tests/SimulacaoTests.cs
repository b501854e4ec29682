/*
 * Exercises the scenario editor, the simulation that serves AIS and TLL over TCP, multiplayer
 * commands and the Server, all on the shared scene. Editor actions go through Program.Executar
 * commands ("call", "set", "mouse", "click", "key") as a user would, and files are written under
 * Routes, NPCs and Sims in the working directory. File dialogs read their path from Console.In,
 * which Dialogo redirects. IniciarSimulacao picks a free port and starts simulation mode; Encerrar
 * undoes what simulation and editor tests change, so the next test finds the scene idle. Network
 * checks collect output with Ler and wait with Ate, which bounds waiting by wall-clock time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Biblioteca_VDE;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    /// <summary>Editor de cenário (Ajuste_Simulacao), simulação com Gerador_NMEA e Server, multiplayer.</summary>
    [Collection("Cena")]
    public class SimulacaoTests
    {
        /// <summary>
        /// Shared scene fixture; the scripts below are looked up from it once per test instance.
        /// </summary>
        readonly CenaFixture cena;
        readonly Ajuste_Simulacao ajuste;
        readonly Geolocalidade_Script geo;
        readonly Raycast_Radar_Script radar;
        /// <summary>
        /// The simulation's TCP server that other radars connect to; the tests also drive it
        /// directly.
        /// </summary>
        readonly Server server;

        public SimulacaoTests(CenaFixture cena)
        {
            this.cena = cena;
            ajuste = cena.Script<Ajuste_Simulacao>();
            geo = cena.Script<Geolocalidade_Script>();
            radar = cena.Script<Raycast_Radar_Script>();
            server = cena.Script<Server>();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port; the listener is stopped at once so the
        /// scene's server can bind that number.
        /// </summary>
        static int PortaLivre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        // O diálogo de arquivo (Crosstales.FB) lê o caminho escolhido na próxima linha da entrada
        static void Dialogo(string caminho, Action a)
        {
            // Console.In is restored in finally, so a throwing action cannot leave later reads on
            // the fake path.
            TextReader entrada = Console.In;
            Console.SetIn(new StringReader(caminho + "\n"));
            try { a(); } finally { Console.SetIn(entrada); }
        }

        // A tela inicial em modo simulação: o servidor escuta em 127.0.0.1 (o Update põe ali o endereço do host)
        int IniciarSimulacao()
        {
            // The port is chosen before anything starts, so the scene's server binds the number
            // the test will connect to.
            int porta = PortaLivre();
            // Resetting first clears NPCs and state left by earlier tests.
            geo.resetar_radar();
            Program.Executar("set Raycast_Radar_Script.modo_simulacao True");
            // One frame lets the simulation switch take effect before the address and port fields
            // are filled.
            cena.Passos(1);
            Program.Executar("set Raycast_Radar_Script.ip_input 127.0.0.1");
            Program.Executar("set Raycast_Radar_Script.porta_input " + porta);
            Program.Executar("call Raycast_Radar_Script iniciar");
            return porta;
        }

        void Encerrar()
        {
            // Stops playback, puts the radar in stand-by and leaves simulation mode for both the
            // radar and the own ship.
            ajuste.play = false;
            radar.stand_by = true;
            radar.modo_simulacao.isOn = false;
            Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
            proprio.modo_simulacao = false;
            // Course, speed and heading are zeroed and the ship is moved to the origin, so later
            // tests see a stationary own ship.
            proprio.cog_comando = proprio.sog = proprio.hdg = 0;
            radar.navio.transform.position = Vector3.zero;
            // The start screen is shown and the editor and simulation panels are hidden, matching
            // the scene before simulation started.
            radar.canvas_inicial.SetActive(true);
            ajuste.canvas_editando.SetActive(false);
            ajuste.interface_sim.SetActive(false);
            ajuste.current_spd = 0;
            // resetar_radar apaga também a marca AIS de cada navio, que o AIS_Script cria no quadro seguinte
            cena.Passos(1);
            // The second reset runs after the frame in which AIS markers for surviving ships are
            // created, so those markers are removed too.
            geo.resetar_radar();
            // Fora do modo simulação e sem cliente, o Raycast fecha o Server e desliga o Gerador_NMEA
            cena.Passos(2);
        }

        /// <summary>
        /// Reads everything already available without blocking and appends it to sb. The
        /// accumulated text is returned and is never null, so callers can test it inside a lambda
        /// on every frame.
        /// </summary>
        static string Ler(TcpClient c, StringBuilder sb)
        {
            while (c.Available > 0)
            {
                // The buffer is sized to what is available; Read may return fewer bytes, so only n
                // bytes are decoded.
                byte[] b = new byte[c.Available];
                int n = c.GetStream().Read(b, 0, b.Length);
                sb.Append(Encoding.UTF8.GetString(b, 0, n));
            }
            return sb.ToString();
        }

        // Passos até a condição (ou até o prazo em tempo real: o Gerador_NMEA conta segundos de relógio)
        void Ate(Func<bool> condicao, double segundos = 5)
        {
            // Waits up to segundos of real time and does not assert. Callers check the condition
            // again afterwards, so a timeout shows up as a failed assertion.
            Stopwatch sw = Stopwatch.StartNew();
            while (!condicao() && sw.Elapsed.TotalSeconds < segundos)
            {
                cena.Passos(1);
                // The 10 ms sleep lets wall-clock time pass between frames for code that counts
                // real seconds.
                System.Threading.Thread.Sleep(10);
            }
        }

        // O botão do editor com esse nome de navio (ativo, já iniciado) abre o navio no formulário
        void Clicar_botao(string nome)
        {
            // One frame lets the editor rebuild its ship buttons. First throws if no button shows
            // this name, and the assert checks that the form opened the right ship.
            cena.Passos(1);
            ajuste.lista_npcs_parent.GetComponentsInChildren<Button_Script>().First(b => b.texto.text == nome).click_navio();
            Assert.Equal(nome, ajuste.nome_input.text);
        }

        // Uma rota nova pelo clique direito na carta e Enter
        void Desenhar_rota(params string[] ys)
        {
            // nova_rota starts a route and posicionar_rota enters point placement. Each y is
            // clicked at x 650 with a right click, two frames per point, and Return ends
            // placement.
            Program.Executar("call Ajuste_Simulacao nova_rota");
            Program.Executar("call Ajuste_Simulacao posicionar_rota");
            foreach (string y in ys)
            {
                Program.Executar("mouse 650 " + y);
                Program.Executar("click 1");
                cena.Passos(2);
            }
            Program.Executar("key Return");
            cena.Passos(2);
        }

        // Um arquivo de rota (o nome na linha 0, depois os pontos "x;z") carregado pelo editor
        void Carregar_rota(string nome, params string[] pontos)
        {
            // Creates Routes if it is missing. For example, ("A", "0;0", "10;10") writes three
            // lines: "A", "0;0" and "10;10".
            Directory.CreateDirectory("Routes");
            File.WriteAllLines("Routes/" + nome + ".route", new[] { nome }.Concat(pontos).ToArray());
            Program.Executar("call Ajuste_Simulacao carregar_rota Routes/" + nome + ".route");
        }

        /// <summary>
        /// Field 5 of an AIVDM/AIVDO sentence is the payload; ResolverAISMsg turns it into readable
        /// text that begins with "MMSI: ".
        /// </summary>
        static string Ais(string sentenca) => Biblioteca_Utilidades.ResolverAISMsg(sentenca.Split(',')[5]);

        [Fact]
        public void O_editor_escolhe_posicao_cria_edita_e_apaga_npc_desenha_rota_e_salva_e_carrega_o_cenario()
        {
            // Starts from an empty scene, so navios_npc[0] below is the ship this test creates.
            geo.resetar_radar();
            try
            {
                // Posição pelo clique direito na carta (câmera das cartas olhando para baixo)
                Program.Executar("call Ajuste_Simulacao novo_npc");
                Program.Executar("call Ajuste_Simulacao adquirir_posicao");
                Program.Executar("mouse 700 450");
                Program.Executar("click 1");
                cena.Passos(2);
                // A right click on the chart yields a ground-level position (y 0), closes the
                // chart camera and shows a western longitude.
                Assert.True(ajuste.pos_atual != Vector3.zero && ajuste.pos_atual.y == 0);
                Assert.False(ajuste.camera_carta.activeSelf);
                Assert.EndsWith("'W", ajuste.texto_pos.text);
                Vector3 pos = ajuste.pos_atual;

                // Uma rota circular de dois pontos, clique direito em cada um e Enter
                Desenhar_rota("450", "500");
                Program.Executar("set Ajuste_Simulacao.route_name_input RotaG4");
                Program.Executar("set Ajuste_Simulacao.rota_circular True");
                Program.Executar("call Ajuste_Simulacao finalizar_rotas");
                int rota = ajuste.rotas_dropdown.options.FindIndex(o => o.text == "RotaG4");
                Assert.Equal(3, ajuste.rota_list[rota].Count);
                // A circular two-point route is stored with three points, the first repeated at
                // the end; its file has four lines, the name plus three points.
                Assert.Equal(ajuste.rota_list[rota][0], ajuste.rota_list[rota][2]);
                Assert.Equal(4, File.ReadAllLines("Routes/RotaG4.route").Length);

                // O NPC na posição escolhida, na rota
                ajuste.pos_atual = pos;
                Program.Executar("set Ajuste_Simulacao.nome_input NPCG4");
                Program.Executar("set Ajuste_Simulacao.sog_input 8");
                Program.Executar("set Ajuste_Simulacao.usar_rota True");
                Program.Executar("set Ajuste_Simulacao.rotas_dropdown " + rota);
                Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
                Assert.Single(geo.navios_npc);
                Ship_Script npc = geo.navios_npc[0].GetComponent<Ship_Script>();
                Assert.Equal(pos, npc.transform.position);
                Assert.Equal(rota, npc.rota);
                // Only the first 40 characters are compared; they cover name, MMSI, the next five
                // numeric fields, the route name and the AIS flag.
                Assert.Equal("NPCG4;999999999;90;20;0;8;0;RotaG4;True;", File.ReadAllLines("NPCs/NPCG4.npc")[0].Substring(0, 40));
                cena.Passos(1);

                // Editar: o formulário se enche com o navio e salvar aplica a mudança
                Program.Executar("call Ajuste_Simulacao editar_npc 0");
                Assert.Equal("8", ajuste.sog_input.text);
                Program.Executar("set Ajuste_Simulacao.sog_input 12");
                Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
                Assert.Equal(12, npc.sog);

                // Cenário salvo, navio apagado, cenário carregado pelo diálogo
                Program.Executar("set Ajuste_Simulacao.sim_name_input CenG4");
                Program.Executar("call Ajuste_Simulacao salvar_simulacao");
                // The scenario file lists the NPC's file name.
                Assert.Contains("NPCG4.npc", File.ReadAllLines("Sims/CenG4.sim"));
                // Com um segundo navio, apagar o primeiro: o botão do segundo abre o segundo
                ajuste.pos_atual = pos;
                Program.Executar("set Ajuste_Simulacao.nome_input NPCG4B");
                Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
                cena.Passos(1);
                Program.Executar("call Ajuste_Simulacao editar_npc 0");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
                // After the first ship is deleted, the remaining button must open the second ship,
                // so buttons keep pointing at the right index after a deletion.
                Clicar_botao("NPCG4B");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
                Assert.Empty(geo.navios_npc);
                int rotas = ajuste.rota_list.Count;
                // The dialog reads the scenario path from the redirected input; loading restores
                // the ship with its edited speed and adds its routes to the list.
                Dialogo("./Sims/CenG4.sim", () => Program.Executar("call Ajuste_Simulacao carregar_simulacao"));
                Assert.Single(geo.navios_npc);
                Assert.Equal(12, geo.navios_npc[0].GetComponent<Ship_Script>().sog);
                Assert.Equal(pos.x, geo.navios_npc[0].transform.position.x, 2);
                Assert.True(ajuste.rota_list.Count > rotas);
                // O botão do navio carregado tem o seu índice
                Clicar_botao("NPCG4");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
            }
            finally { Encerrar(); }
        }

        // Arquivos de rota com ponto ou vírgula decimal; a linha 0 é o nome
        [Theory]
        [InlineData("12.5;-30.25")]
        [InlineData("12,5;-30,25")]
        public void Carregar_rota_le_os_pontos_a_altura_10(string linha)
        {
            // rota_qtd, o índice da rota que entra, é o número de opções do dropdown
            int n = ajuste.rotas_dropdown.options.Count;
            // Both decimal forms parse to 12.5 and -30.25, and every point gets height 10.
            Carregar_rota("RotaArq", linha, "0;0");
            Assert.Equal(new Vector3(12.5f, 10, -30.25f), ajuste.rota_list[n][0]);
            Assert.Equal(2, ajuste.rota_list[n].Count);
            // The loaded route's name becomes the last dropdown option, which is why n was taken
            // before loading.
            Assert.Equal("RotaArq", ajuste.rotas_dropdown.options[^1].text);
        }

        // Um .npc: 11 campos; "False" desliga o AIS; o nome da rota acha o índice do dropdown
        [Fact]
        public void Carregar_npc_le_os_campos_e_a_posicao()
        {
            geo.resetar_radar();
            try
            {
                Carregar_rota("RotaNpcG4", "0;0", "10;10");
                // Eleven ';'-separated fields: name, MMSI, length, width, course, speed, heading,
                // route name, AIS flag, x and z. x uses a decimal comma ("100,5") and is still
                // read as 100.5.
                File.WriteAllLines("g4.npc", new[] { "G4N;710000042;150;30;45;9.5;40;RotaNpcG4;False;100,5;-200.25" });
                Program.Executar("call Ajuste_Simulacao carregar_npc g4.npc");
                Ship_Script s = geo.navios_npc[0].GetComponent<Ship_Script>();
                Assert.Equal(("G4N", "710000042", 45f, 9.5f, 40f, false), (s.nome, s.mmsi_txt, s.cog, s.sog, s.hdg, s.ais_existe));
                // FindLastIndex is used because earlier tests in the shared scene may have loaded
                // a route with the same name.
                Assert.Equal(ajuste.rotas_dropdown.options.FindLastIndex(o => o.text == "RotaNpcG4"), s.rota);
                Assert.Equal(new Vector3(100.5f, 0, -200.25f), s.transform.position);
                // Width 30 and length 150 give a scale of 30 / 45 across and 150 / 315 along.
                Assert.Equal(new Vector3(30 / 45f, 1, 150 / 315f), s.transform.localScale);
                // Loading a ship from a file leaves the editor's chosen position at zero.
                Assert.Equal(Vector3.zero, ajuste.pos_atual);
                cena.Passos(1);
                Program.Executar("call Ajuste_Simulacao editar_npc 0");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
            }
            finally { Encerrar(); }
        }

        // Caminhos vazios: cancelar o diálogo não carrega nada; sem posição ou sem pontos nada é salvo
        [Fact]
        public void Cancelar_o_dialogo_ou_salvar_sem_posicao_nao_faz_nada()
        {
            geo.resetar_radar();
            int rotas = ajuste.rota_list.Count, opcoes = ajuste.rotas_dropdown.options.Count;
            // An empty path stands for a cancelled dialog; neither load changes ships or routes.
            Dialogo("", () => Program.Executar("call Ajuste_Simulacao carregar_npc"));
            Dialogo("", () => Program.Executar("call Ajuste_Simulacao carregar_rota"));
            Assert.Empty(geo.navios_npc);
            Assert.Equal(rotas, ajuste.rota_list.Count);

            Program.Executar("call Ajuste_Simulacao novo_npc");
            // After novo_npc, no position has been chosen, and saving creates no ship.
            Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
            Assert.Empty(geo.navios_npc);

            Program.Executar("call Ajuste_Simulacao nova_rota");
            // Finishing a route with no points adds no dropdown option; cancelar_rota then leaves
            // route editing.
            Program.Executar("call Ajuste_Simulacao finalizar_rotas");
            Assert.Equal(opcoes, ajuste.rotas_dropdown.options.Count);
            Program.Executar("call Ajuste_Simulacao cancelar_rota");
        }

        // Editar uma rota circular tira o ponto de fechamento; cancelar o devolve
        [Fact]
        public void Editar_rota_circular_tira_e_devolve_o_ponto_de_fechamento()
        {
            int n = ajuste.rotas_dropdown.options.Count;
            Carregar_rota("RotaCircG4", "0;0", "50;0", "0;0");
            // The switch is turned off first, so turning it on shows that editing detected the
            // repeated end point.
            ajuste.rota_circular.isOn = false;
            Program.Executar("call Ajuste_Simulacao editar_rota " + n);
            Assert.True(ajuste.rota_circular.isOn);
            // While the route is edited, the closing point is removed and two points remain;
            // cancelling puts it back, restoring three points with the last equal to the first.
            Assert.Equal(2, ajuste.rota_list[n].Count);
            Assert.Equal("RotaCircG4", ajuste.route_name_input.text);
            Program.Executar("call Ajuste_Simulacao cancelar_rota");
            Assert.Equal(3, ajuste.rota_list[n].Count);
            Assert.Equal(ajuste.rota_list[n][0], ajuste.rota_list[n][2]);
        }

        // Editar uma rota aberta depois de uma circular não a fecha; depois de editar, uma rota nova é criada; a cancelada não deixa pontos
        [Fact]
        public void Rotas_editadas_ou_canceladas_nao_mudam_a_rota_seguinte()
        {
            int n = ajuste.rotas_dropdown.options.Count;
            Carregar_rota("RotaCircG5", "0;0", "50;0", "0;0");
            Carregar_rota("RotaAbertaG5", "0;0", "50;0", "50;50");
            // The circular route is opened and finished first, so the open route is edited right
            // after a circular one.
            Program.Executar("call Ajuste_Simulacao editar_rota " + n);
            Program.Executar("call Ajuste_Simulacao finalizar_rotas");
            Program.Executar("call Ajuste_Simulacao editar_rota " + (n + 1));
            Assert.False(ajuste.rota_circular.isOn);
            Program.Executar("call Ajuste_Simulacao finalizar_rotas");
            // Finishing the open route keeps its three points; no closing point is added.
            Assert.Equal(3, ajuste.rota_list[n + 1].Count);

            Desenhar_rota("450", "500");
            // The drawn route is cancelled, so its two points must not reach the next route.
            Program.Executar("call Ajuste_Simulacao cancelar_rota");
            Desenhar_rota("450");
            Program.Executar("set Ajuste_Simulacao.route_name_input RotaNovaG5");
            Program.Executar("call Ajuste_Simulacao finalizar_rotas");
            Assert.Equal("RotaNovaG5", ajuste.rotas_dropdown.options[n + 2].text);
            // The new route sits at n + 2 and has exactly one point, so the cancelled route added
            // neither an option nor points.
            Assert.Single(ajuste.rota_list[n + 2]);
            Assert.Equal(3, ajuste.rota_list[n + 1].Count);
        }

        // Editar um navio sem rota depois de um com rota desliga a chave da rota, e salvar não lhe dá rota
        [Fact]
        public void Editar_npc_sem_rota_desliga_a_chave_da_rota()
        {
            geo.resetar_radar();
            try
            {
                Carregar_rota("RotaNpcG5", "0;0", "10;10");
                // Two ships at the same position, both with the last dropdown option selected;
                // only the first has the route switch on.
                foreach (string nome in new[] { "ComRotaG5", "SemRotaG5" })
                {
                    Program.Executar("call Ajuste_Simulacao novo_npc");
                    ajuste.pos_atual = new Vector3(100, 0, 100);
                    Program.Executar("set Ajuste_Simulacao.nome_input " + nome);
                    Program.Executar("set Ajuste_Simulacao.usar_rota " + (nome == "ComRotaG5"));
                    Program.Executar("set Ajuste_Simulacao.rotas_dropdown " + (ajuste.rotas_dropdown.options.Count - 1));
                    Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
                }
                cena.Passos(1);
                Program.Executar("call Ajuste_Simulacao editar_npc 0");
                Assert.True(ajuste.usar_rota.isOn);
                Program.Executar("call Ajuste_Simulacao cancelar_npc");
                Program.Executar("call Ajuste_Simulacao editar_npc 1");
                // Opening the second ship right after the first turns the switch off instead of
                // keeping the first ship's state.
                Assert.False(ajuste.usar_rota.isOn);
                Program.Executar("call Ajuste_Simulacao salvar_novo_Npc");
                // A route index of -1 means the saved ship has no route.
                Assert.Equal(-1, geo.navios_npc[1].GetComponent<Ship_Script>().rota);
                Program.Executar("call Ajuste_Simulacao editar_npc 1");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
                Program.Executar("call Ajuste_Simulacao editar_npc 0");
                Program.Executar("call Ajuste_Simulacao excluir_npc");
            }
            finally { Encerrar(); }
        }

        [Fact]
        public void A_simulacao_move_os_navios_e_serve_VDO_e_VDM_a_outro_radar()
        {
            int porta = IniciarSimulacao();
            try
            {
                // Starting in simulation mode enables the server and opens the editor canvas.
                Assert.True(server.enabled && ajuste.canvas_editando.activeSelf);
                ajuste.pos_atual = new Vector3(500, 0, 0);
                // Same field order as an .npc line, with an empty route; the ship starts at the
                // chosen position (500, 0, 0).
                geo.criar_npc("SIMG4;710000051;90;20;90;10;90;;True");
                Transform npc = geo.navios_npc[0].transform;
                using TcpClient cliente = new TcpClient("127.0.0.1", porta);
                Program.Executar("call Ajuste_Simulacao iniciar_sim");
                Program.Executar("set Ajuste_Simulacao.cog_ownship_slider 90");
                Program.Executar("set Ajuste_Simulacao.sog_ownship_slider 12");
                // tempo_vdm 0 makes VDM go out without the usual interval; finally sets it back to
                // 10.
                cena.Script<Gerador_NMEA>().tempo_vdm = 0;
                Ship_Script proprio = radar.navio.GetComponent<Ship_Script>();
                Vector3 inicio = radar.navio.transform.position, inicio_npc = npc.position;
                float hdg = proprio.hdg;

                StringBuilder recebido = new StringBuilder();
                // Relatórios de posição (tipo 1) do navio próprio (VDO) e do NPC (VDM)
                string vdo = "MMSI: " + proprio.mmsi_txt + " \nSOG: 12", vdm = "MMSI: 710000051 \nSOG: 10";
                Func<string, bool> tem = inicio => recebido.ToString().Split("\r\n").Any(l => l.StartsWith("!AIVD") && Ais(l).StartsWith(inicio));
                Ate(() => Ler(cliente, recebido) != null && tem(vdo) && tem(vdm));
                Assert.True(tem(vdo) && tem(vdm), recebido.ToString());
                // Every received line is VDO exactly when its decoded MMSI is the own ship's, and
                // VDM otherwise.
                Assert.All(recebido.ToString().Split("\r\n").Where(l => l != ""), l => Assert.Equal(Ais(l).StartsWith("MMSI: " + proprio.mmsi_txt + " "), l.StartsWith("!AIVDO")));
                // Ambos andaram para leste
                Assert.True(radar.navio.transform.position.x > inicio.x && npc.position.x > inicio_npc.x);
                Assert.Equal(90, proprio.cog);
                Assert.Equal(12, proprio.sog);

                // Leme fino e giro do navio próprio
                Program.Executar("call Ajuste_Simulacao cog_fino 0");
                Program.Executar("call Ajuste_Simulacao cog_fino 1");
                Program.Executar("call Ajuste_Simulacao cog_fino 1");
                Assert.Equal(89.5f, proprio.cog);
                Program.Executar("call Ajuste_Simulacao set_onwship_rot 60");
                cena.Passos(50);
                // With a turn rate of 60, fifty frames raise the heading by 1°, checked to one
                // decimal.
                Assert.Equal(hdg + 1, proprio.hdg, 1);

                // De volta ao editor: parado
                Program.Executar("call Ajuste_Simulacao voltar_tela_sim");
                Vector3 parado = npc.position;
                // Back in the editor, the NPC stays still over three frames and the radar is in
                // stand-by.
                cena.Passos(3);
                Assert.Equal(parado, npc.position);
                Assert.True(radar.stand_by && ajuste.canvas_editando.activeSelf);
            }
            finally
            {
                cena.Script<Gerador_NMEA>().tempo_vdm = 10;
                // The own ship's turn rate is cleared, since Encerrar does not reset it.
                radar.navio.GetComponent<Ship_Script>().rot = 0;
                Encerrar();
            }
        }

        [Fact]
        public void Multiplayer_o_servidor_aplica_MTPLAYER_e_o_cliente_envia_e_recebe_o_seu_navio()
        {
            int porta = IniciarSimulacao();
            Multiplayer_script mp = cena.Script<Multiplayer_script>();
            TCP_Client tcp = cena.Script<TCP_Client>();
            try
            {
                ajuste.pos_atual = new Vector3(300, 0, 300);
                geo.criar_npc("MPG4;710000061;90;20;0;5;0;;True");
                Ship_Script npc = geo.navios_npc[0].GetComponent<Ship_Script>();
                // A one-point route is given to the NPC so the test can see MTPLAYER commands take
                // it off the route.
                ajuste.rota_list.Add(new System.Collections.Generic.List<Vector3> { new Vector3(300, 10, 900) });
                npc.rota = ajuste.rota_list.Count - 1;
                // Turning on the multiplayer server cuts the VDM interval to 2.
                Program.Executar("call Multiplayer_script ligar_multiplayer_server True");
                Assert.Equal(2, cena.Script<Gerador_NMEA>().tempo_vdm);

                // Um cliente (outro radar) manda comandos para o navio que pilota
                using TcpClient cliente = new TcpClient("127.0.0.1", porta);
                cena.Passos(2);
                // Commands are ';'-separated: tag, field, MMSI padded with spaces, value; each
                // ends with CRLF.
                cliente.GetStream().Write(Encoding.UTF8.GetBytes("MTPLAYER;COG; 710000061 ;123.5\r\nMTPLAYER;SOG; 710000061 ;7\r\n"));
                Ate(() => npc.cog == 123.5f && npc.sog == 7, 3);
                // The NPC takes course 123.5 and speed 7, and its route becomes -1.
                Assert.Equal((123.5f, 7f, -1), (npc.cog, npc.sog, npc.rota));
                // ultima_msg ends empty, so the commands are consumed, not just stored.
                Assert.Equal("", server.ultima_msg);

                // Agora esta estação é o cliente que pilota o MMSI: o leme envia MTPLAYER...
                mp.servidor = false;
                mp.mmsi_navio = " 710000061 ";
                tcp.msgs_a_enviar.Clear();
                Program.Executar("set Ajuste_Simulacao.cog_ownship_slider 200");
                Program.Executar("call Ajuste_Simulacao set_onwship_rot 3");
                // The queue was cleared first, so these are exactly the two messages from the
                // course slider and the turn rate, in that order.
                Assert.Equal(new[] { "MTPLAYER;COG; 710000061 ;200", "MTPLAYER;ROT; 710000061 ;3" }, tcp.msgs_a_enviar.ToArray());
                // ...e o VDM do seu navio vira VDO: move o navio próprio em vez de criar um NPC
                npc.transform.position = new Vector3(700, 0, -400);
                cena.Passos(1);
                // A type 1 report of the NPC at its new position is generated and fed to the
                // client as if received; the own ship moves there and no second NPC appears.
                string vdm = cena.Script<Gerador_NMEA>().gerar_AIS_Tipo1(npc.gameObject, false);
                tcp.msg = vdm;
                cena.Passos(2);
                Assert.Single(geo.navios_npc);
                Assert.True(Vector3.Distance(new Vector3(700, 0, -400), radar.navio.transform.position) < 2, radar.navio.transform.position.ToString());
            }
            finally
            {
                // Multiplayer role, MMSI, queues, VDM interval and the added route are all undone
                // before Encerrar.
                mp.multiplayer_on = mp.servidor = false;
                mp.mmsi_navio = "";
                tcp.msgs_a_enviar.Clear();
                tcp.msg = "";
                cena.Script<Gerador_NMEA>().tempo_vdm = 10;
                ajuste.rota_list.RemoveAt(ajuste.rota_list.Count - 1);
                Encerrar();
            }
        }

        // Um alvo manual válido ligado a um navio sai como $RATLL com a posição do navio e o checksum NMEA
        [Fact]
        public void A_simulacao_serve_TLL_do_alvo_manual_valido()
        {
            int porta = IniciarSimulacao();
            AIS_Script ais = cena.Script<AIS_Script>();
            try
            {
                // The NPC is placed 600 units along z from the origin.
                ajuste.pos_atual = new Vector3(0, 0, 600);
                geo.criar_npc("TLLG4;710000071;90;20;0;0;0;;True");
                Ship_Script npc = geo.navios_npc[0].GetComponent<Ship_Script>();
                using TcpClient cliente = new TcpClient("127.0.0.1", porta);
                Program.Executar("call Ajuste_Simulacao iniciar_sim");
                // Leaving stand-by lets the radar acquire targets.
                radar.stand_by = false;
                cena.Passos(2);
                // Clique longo (> 2,5 s) sobre o navio adquire o alvo; 15 s depois ele fica válido
                HostInput.mousePosition = radar.main_camera.WorldToScreenPoint(npc.transform.position);
                HostInput.MouseDown(0);
                cena.Passos(1);
                // The 2.6 s real-time sleep between mouse down and up exceeds the 2.5 s hold that
                // acquires a target.
                System.Threading.Thread.Sleep(2600);
                cena.Passos(1);
                HostInput.MouseUp(0);
                cena.Passos(2);
                Click_Alvo_Script alvo = ais.alvo_list[0].GetComponent<Click_Alvo_Script>();
                // Backdating acquisition by 16 s passes the 15 s after which the target counts as
                // valid.
                alvo.tempo_alvo = DateTime.Now.AddSeconds(-16);
                StringBuilder recebido = new StringBuilder();
                Ate(() => Ler(cliente, recebido).Contains("$RATLL"));
                string tll = recebido.ToString().Split("\r\n").FirstOrDefault(l => l.StartsWith("$RATLL")) ?? recebido.ToString();
                // Keeps the degree and minute digits: "22º51.646'S" becomes "2251.646".
                Func<string, string> ddmm = t => t.Replace("º", "").Split('\'')[0];
                Assert.StartsWith("$RATLL," + alvo.nome_txt.text + "," + ddmm(npc.lat_txt) + ",S," + ddmm(npc.long_txt) + ",W,", tll);
                // Removing '$' leaves the part before '*', whose characters XORed together and
                // written as two uppercase hex digits must equal the text after '*'.
                string[] partes = tll.Substring(1).Split('*');
                Assert.Equal(partes[0].Aggregate(0, (x, ch) => x ^ ch).ToString("X2"), partes[1]);
            }
            finally { Encerrar(); }
        }

        // Server: o que um cliente envia chega a ultima_msg; fechar e reiniciar volta a atender
        [Fact]
        public void Server_recebe_do_cliente_e_reinicia_depois_de_fechar()
        {
            int porta = PortaLivre();
            server.ipAdress = "127.0.0.1";
            server.port = porta;
            // The server is set to a free loopback port before being started by hand.
            server.enabled = true;
            // Fora da simulação e sem cliente NMEA o Raycast_Radar_Script fecha o Server
            radar.modo_simulacao.isOn = true;
            try
            {
                server.start_server();
                using (TcpClient c = new TcpClient("127.0.0.1", porta))
                {
                    c.GetStream().Write(Encoding.UTF8.GetBytes("Radar XBRS ON\r\n"));
                    Ate(() => server.ultima_msg != "", 3);
                    // The server stores the received text whole, CRLF included.
                    Assert.Equal("Radar XBRS ON\r\n", server.ultima_msg);
                }
                server.fechar_servidor();
                // After fechar_servidor nothing listens on the port, so connecting throws.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", porta));
                // Starting again on the same port accepts a new client, so closing leaves the
                // server restartable.
                server.start_server();
                using TcpClient c2 = new TcpClient("127.0.0.1", porta);
                cena.Passos(2);
                server.msgs_a_enviar.Add("$RATLL,01,2251.646,S,04309.606,W,01,,T,\r\n");
                server.msgs_a_enviar.Add("Multiplayer_On");
                StringBuilder sb = new StringBuilder();
                Ate(() => Ler(c2, sb).Contains("Multiplayer_On\r\n"), 3);
                // The output has one CRLF after each queued message, whether or not it was queued
                // with one, and the queue is drained afterwards.
                Assert.Equal("$RATLL,01,2251.646,S,04309.606,W,01,,T,\r\nMultiplayer_On\r\n", sb.ToString());
                Assert.Empty(server.msgs_a_enviar);

                // Destruído com a cena velha (reset_radar), um Server libera a porta
                server.fechar_servidor();
                // A second Server on the same port, destroyed one frame later, must stop
                // listening, so connecting throws.
                GameObject velho = new GameObject("Server velho", typeof(Server));
                velho.GetComponent<Server>().ipAdress = "127.0.0.1";
                velho.GetComponent<Server>().port = porta;
                velho.GetComponent<Server>().start_server();
                GameObject.Destroy(velho);
                cena.Passos(1);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", porta));
            }
            finally
            {
                // The stored message, server and simulation switch are reset, and one frame lets
                // the radar react to leaving simulation mode.
                server.ultima_msg = "";
                server.fechar_servidor();
                radar.modo_simulacao.isOn = false;
                cena.Passos(1);
            }
        }
    }
}
