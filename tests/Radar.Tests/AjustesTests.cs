/*
 * Integration tests that drive the shared scene from CenaFixture through Program.Executar's get,
 * set and call commands and through direct script calls, checking that settings land in config.txt
 * and version.txt and take effect, and covering Furuno keyboard packets, display choice, licence
 * and trial checks, the chart camera, editor buttons and reset. The scene and the files in the
 * working directory are shared by every test in the "Cena" collection, so each test snapshots what
 * it changes and puts it back in finally. Restaurar is the common way back for the two settings
 * files. Only one test opens a real serial link, through the socat pair in Teclado; the others
 * write packets straight into Serial_Thread.leitura.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Radar.Tests
{
    /// <summary>
    /// Ajustes e periféricos: carta e geodésia com config.txt e version.txt, modo noturno e carta,
    /// teclado Furuno na porta serial, escolha de tela, licença e teste, câmera da carta, botões do editor,
    /// Movimento_teste e reset.
    /// </summary>
    [Collection("Cena")]
    public class AjustesTests
    {
        /// <summary>
        /// Used to reach private instance members by reflection: start_time, ultimo_editando,
        /// atualizar_cor and ValidateTemporalAccess.
        /// </summary>
        const BindingFlags privado = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly CenaFixture cena;
        readonly Raycast_Radar_Script radar;
        readonly Geolocalidade_Script geo;

        /// <summary>
        /// xUnit passes in the collection's single fixture, and the two scripts most tests touch
        /// are looked up once per test instance.
        /// </summary>
        public AjustesTests(CenaFixture cena)
        {
            this.cena = cena;
            radar = cena.Script<Raycast_Radar_Script>();
            geo = cena.Script<Geolocalidade_Script>();
        }

        /// <summary>
        /// The value comes back as text, so asserts compare strings such as "1.25".
        /// </summary>
        static string Get(string caminho) => Program.Executar("get " + caminho);

        // Os arquivos de ajuste voltam como estavam, e os valores lidos deles também
        void Restaurar(string[] config, string[] version)
        {
            Program.Executar("set Raycast_Radar_Script.passo_input " + version[1]);
            Program.Executar("set Geolocalidade_Script.pos_antena_x_input " + version[4]);
            Program.Executar("call Raycast_Radar_Script ajustar_fator_escala " + config[3]);
            File.WriteAllLines("config.txt", config);
            File.WriteAllLines("version.txt", version);
            geo.alterar_localidade(geo.seletor_localidade.value);
        }

        [Fact]
        public void Ajustes_de_carta_e_radar_sao_gravados_e_valem()
        {
            // Both files are read before any change, because the set commands below rewrite them.
            string[] config = File.ReadAllLines("config.txt"), version = File.ReadAllLines("version.txt");
            bool carta = geo.carta_toggle.isOn;
            try
            {
                // The test expects one input to reach both scripts and to end the current
                // location's "name:..." line in config.txt with the new base.
                Program.Executar("set Geolocalidade_Script.latbase_input 1840");
                Assert.Equal(1840f, radar.lat_base);
                Assert.Equal(1840f, geo.lat_base);
                string lugar = geo.seletor_localidade.options[geo.seletor_localidade.value].text;
                Assert.EndsWith(",1840", File.ReadAllLines("config.txt").Single(l => l.StartsWith(lugar + ":")));
                // A base também mantém o par "radar;chuva" das linhas 0 e 1
                Assert.Equal(geo.chuva_wave.Port.ToString(), File.ReadAllLines("config.txt")[1].Split(';')[1]);

                // A antena (Geolocalidade_Script) e o passo (Raycast_Radar_Script) escrevem linhas do mesmo version.txt
                Program.Executar("set Geolocalidade_Script.pos_antena_x_input 3.5");
                Program.Executar("set Raycast_Radar_Script.passo_input 0.5");
                string[] v = File.ReadAllLines("version.txt");
                // Comparing a tuple reports both version.txt lines together when either is wrong.
                Assert.Equal(("3.5", "0.5"), (v[4], v[1]));
                Assert.Equal("3.5", Get("Geolocalidade_Script.pos_antena_x"));

                // O fator de escala mantém o par "radar;chuva" das linhas 0 e 1
                Program.Executar("call Raycast_Radar_Script ajustar_fator_escala 1.25");
                Assert.Equal("1.25", Get("Raycast_Radar_Script.fator_escala"));
                string[] c = File.ReadAllLines("config.txt");
                Assert.Equal(geo.chuva_wave.Port.ToString(), c[1].Split(';')[1]);
                Assert.Equal("1.25", c[3]);

                // Comprimento e boca do navio dão a escala do contorno e o material do casco longo; com a carta, ele fica preto
                Program.Executar("set Geolocalidade_Script.carta_toggle True");
                // A frame runs after each of the two inputs before the scale is checked.
                Program.Executar("set Geolocalidade_Script.loa_input 200");
                cena.Passos(1);
                Program.Executar("set Geolocalidade_Script.beam_input 30");
                cena.Passos(1);
                // Beam 30 and length 200 each divided by ten give x = 3 and z = 20; y stays 1.
                Assert.Equal(new Vector3(3, 1, 20), geo.contorno_navio.transform.localScale);
                Assert.Same(geo.navio_grande, geo.contorno_navio.GetComponent<MeshRenderer>().material);
                Assert.Equal(new Color(0, 0, 0), geo.navio_grande.color);
            }
            finally
            {
                Program.Executar("set Geolocalidade_Script.carta_toggle " + carta);
                // The scale is set back directly, since it was derived from the inputs rather than
                // read from the files.
                geo.contorno_navio.transform.localScale = Vector3.one;
                Restaurar(config, version);
            }
        }

        [Theory]
        [InlineData("en-US", "1.5")]
        [InlineData("en-US", "1,5")]
        [InlineData("pt-BR", "1.5")]
        [InlineData("pt-BR", "1,5")]
        public void Ajustes_aceitam_ponto_ou_virgula_em_qualquer_cultura(string cultura, string texto)
        {
            string[] config = File.ReadAllLines("config.txt"), version = File.ReadAllLines("version.txt");
            CultureInfo antes = CultureInfo.CurrentCulture;
            try
            {
                // pt-BR uses a comma as decimal separator and en-US a point, so the four cases
                // cover each separator under each culture, and all must give 1.5.
                CultureInfo.CurrentCulture = new CultureInfo(cultura);
                radar.ajustar_fator_escala(texto);
                radar.alterar_passo(texto);
                // Put back before reading, so only the parsing in the two calls above runs under
                // the test culture.
                CultureInfo.CurrentCulture = antes;
                Assert.Equal("1.5", Get("Raycast_Radar_Script.fator_escala"));
                Assert.Equal("1.5", Get("Raycast_Radar_Script.passo"));
            }
            finally
            {
                CultureInfo.CurrentCulture = antes;
                Restaurar(config, version);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Localidade_usa_a_base_do_config_ou_a_da_latitude_da_carta(bool com_linha)
        {
            string[] config = File.ReadAllLines("config.txt"), version = File.ReadAllLines("version.txt");
            try
            {
                // Trombetas (3): sem linha, a base sai da latitude -1.4601957 da carta
                File.WriteAllLines("config.txt", config.Where(l => !l.StartsWith("Trombetas")).Concat(com_linha ? new[] { "Trombetas:1850.25,1842.5" } : new string[0]));
                geo.seletor_localidade.value = 3;
                // The selector is set and the handler called explicitly, so the location loads
                // from the rewritten file.
                geo.alterar_localidade(3);
                // Without a line the base is the meridian length of one degree at that latitude
                // divided by 60. For -1.4601957°: cos(2φ) ≈ 0.99870 and cos(4φ) ≈ 0.99481, so
                // 111132.95 − 559.095 + 1.169 ≈ 110575.02 m, and /60 ≈ 1842.92.
                float esperada = com_linha ? 1842.5f : (111132.95f - 559.822f * Mathf.Cos(2 * -1.4601957f * Mathf.Deg2Rad) + 1.175f * Mathf.Cos(4 * -1.4601957f * Mathf.Deg2Rad)) / 60;
                Assert.Equal(esperada, radar.lat_base, 3);
                Assert.True(geo.carta_trombetas.activeSelf && !geo.carta_nautica_rio.activeSelf);
            }
            finally
            {
                geo.seletor_localidade.value = int.Parse(config[2]);
                Restaurar(config, version);
            }
        }

        // No modo simulação as entradas 4 a 10 da lista são as cartas 9 a 15, cada uma remapeada uma só vez
        [Fact]
        public void No_modo_simulacao_a_entrada_4_da_lista_e_a_carta_9()
        {
            string[] config = File.ReadAllLines("config.txt"), version = File.ReadAllLines("version.txt");
            radar.modo_simulacao.isOn = true;
            try
            {
                Program.Executar("set Geolocalidade_Script.seletor_localidade 4");
                Assert.True(geo.carta_nautica_Sao_luiz.activeSelf);
                Assert.False(geo.carta_coari.activeSelf);
            }
            finally
            {
                // Simulation mode is switched off before the selector is restored, so the restored
                // index is not remapped.
                radar.modo_simulacao.isOn = false;
                geo.seletor_localidade.value = int.Parse(config[2]);
                Restaurar(config, version);
            }
        }

        [Theory]
        [InlineData(1, 8, 2)]
        [InlineData(0, 16, 8)]
        public void Versao_escolhe_a_faixa_do_ganho_e_fica_no_version(int versao, float maximo, float ganho)
        {
            string[] version = File.ReadAllLines("version.txt");
            float antes = radar.ganho_slider.value;
            try
            {
                // Moving to the other value first makes the second assignment a real change, so
                // its handler runs even when versao already held this value.
                radar.versao.value = 1 - versao;
                radar.versao.value = versao;
                // Version 1 gives a range up to 8 with gain 2; version 0 gives up to 16 with gain
                // 8.
                Assert.Equal((maximo, ganho), (radar.ganho_slider.maxValue, radar.ganho_slider.value));
                Assert.Equal(versao.ToString(), File.ReadAllLines("version.txt")[2]);
            }
            finally
            {
                radar.versao.value = int.Parse(version[2]);
                radar.ganho_slider.value = antes;
                File.WriteAllLines("version.txt", version);
            }
        }

        [Fact]
        public void Modo_noturno_e_carta()
        {
            Modo_Noturno noturno = cena.Script<Modo_Noturno>();
            // As marcas da escala somem por alguns quadros a cada troca de escala
            cena.Passos(5);
            // Only the first object with each tag is checked.
            TextMeshProUGUI grau = GameObject.FindGameObjectsWithTag("Texto_Radar")[0].GetComponent<TextMeshProUGUI>();
            Image marca = GameObject.FindGameObjectsWithTag("Img_Interface")[0].GetComponent<Image>();
            noturno.setar_noturno(true);
            Assert.Equal(new Color(1, 0, 0), grau.color);
            Assert.Equal(new Color(1, 0, 0), marca.color);
            Assert.Equal(new Color(1, 0, 0), radar.texto_vteste.color);
            noturno.setar_noturno(false);
            Assert.Equal(new Color(1, 1, 1), grau.color);
            Assert.Equal(new Color(1, 1, 1), radar.texto_vteste.color);

            bool carta = geo.carta_toggle.isOn;
            Program.Executar("set Geolocalidade_Script.carta_toggle " + !carta);
            Assert.Equal(!carta, noturno.cartas[0].activeSelf);
            Program.Executar("set Geolocalidade_Script.carta_toggle " + carta);
            Assert.Equal(carta, noturno.cartas[0].activeSelf);

            bool camera = radar.camera_carta.activeSelf;
            // Turning the overlay on is expected to give Depth, so the radar camera draws over the
            // chart; turning it off gives SolidColor.
            radar.ligar_carta();
            Assert.Equal(!camera, radar.camera_carta.activeSelf);
            Assert.Equal(camera ? CameraClearFlags.SolidColor : CameraClearFlags.Depth, radar.main_camera.clearFlags);
            radar.ligar_carta();
            Assert.Equal(camera, radar.camera_carta.activeSelf);
            // A sobreposição, ligada, acompanha a câmera do radar em tamanho e posição
            if (!camera) radar.ligar_carta();
            bool stand_by = radar.stand_by;
            // The two frames run with stand_by off, and its earlier value is put back right after.
            radar.stand_by = false;
            cena.Passos(2);
            radar.stand_by = stand_by;
            Camera sobreposicao = radar.camera_carta.GetComponent<Camera>();
            Assert.Equal(radar.main_camera.orthographicSize, sobreposicao.orthographicSize);
            Assert.Equal(radar.main_camera.transform.position, sobreposicao.transform.position);
            if (!camera) radar.ligar_carta();
        }

        // O par de pseudoterminais do socat: COM_A faz o papel da porta do teclado, COM_B é o teclado
        sealed class Teclado : IDisposable
        {
            readonly Process socat;
            public readonly string pasta, com_a, com_b;

            public Teclado()
            {
                // The process id keeps the folder apart from other test runs on the same machine.
                pasta = Path.Combine(Path.GetTempPath(), "teclado-" + Environment.ProcessId);
                Directory.CreateDirectory(pasta);
                com_a = Path.Combine(pasta, "COM_A");
                com_b = Path.Combine(pasta, "COM_B");
                // socat joins two raw pseudoterminals with echo off and links each at a fixed
                // path, so writing to one is read from the other.
                socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={com_a} pty,raw,echo=0,link={com_b}") { RedirectStandardError = true });
                // Waits up to 100 × 20 ms = 2 s for both links to appear; if they don't, the
                // constructor returns anyway and the test fails later.
                for (int i = 0; i < 100 && !(File.Exists(com_a) && File.Exists(com_b)); i++) Thread.Sleep(20);
            }

            public void Escrever(string codigo)
            {
                using FileStream f = new FileStream(com_b, FileMode.Open, FileAccess.Write);
                // Each code is sent as one line ended by CR LF.
                f.Write(System.Text.Encoding.ASCII.GetBytes(codigo + "\r\n"));
            }

            public void Dispose()
            {
                // socat is stopped and awaited before the folder holding its links is deleted.
                socat.Kill();
                socat.WaitForExit();
                Directory.Delete(pasta, true);
            }
        }

        void Ligar_teclado(string porta)
        {
            // The port is set before the scripts are enabled; an empty port is passed by tests
            // that write packets straight into leitura.
            cena.Script<Serial_Thread>().porta = porta;
            cena.Script<Serial_Thread>().enabled = true;
            cena.Script<Teclado_Furuno>().enabled = true;
        }

        void Desligar_teclado()
        {
            cena.Script<Teclado_Furuno>().enabled = false;
            cena.Script<Serial_Thread>().enabled = false;
            // Clearing leitura keeps a packet left over from this test from reaching the next one.
            cena.Script<Serial_Thread>().leitura = "";
        }

        [Fact]
        public void Codigo_do_teclado_na_porta_serial_muda_a_escala()
        {
            int antes = radar.range_atual;
            // alterar_range takes a change, not a value: from range 5, 3 − 5 = −2 brings it to 3.
            // The result is read back rather than assumed.
            radar.alterar_range(3 - antes);
            int range = radar.range_atual;
            using Teclado teclado = new Teclado();
            try
            {
                // Como Raycast_Radar_Script.Start faz com a linha 6 do version.txt
                Ligar_teclado(teclado.com_a);
                teclado.Escrever("A35");
                // The packet crosses the pty and the port thread, so up to 100 frames with 10 ms
                // pauses are run until the range moves.
                for (int i = 0; i < 100 && radar.range_atual == range; i++)
                {
                    Thread.Sleep(10);
                    cena.Passos(1);
                }
                Assert.Equal(range + 1, radar.range_atual);
                // An empty leitura shows the packet was consumed once.
                Assert.Equal("", cena.Script<Serial_Thread>().leitura);
            }
            finally
            {
                Desligar_teclado();
                // The same change form takes the range back to its value before the test.
                radar.alterar_range(antes - radar.range_atual);
            }
        }

        // Os pacotes que a thread da porta deixa em leitura, lidos pelo Teclado_Furuno no quadro seguinte
        void Tecla(string codigo)
        {
            cena.Script<Serial_Thread>().leitura = codigo;
            cena.Passos(1);
        }

        [Theory]
        [InlineData("A44,30", 1)]
        [InlineData("A44,70", -1)]
        [InlineData("A44,50", 0)]
        public void Botao_giratorio_do_ganho_sobe_abaixo_de_50_e_desce_acima(string codigo, float passo)
        {
            float antes = radar.ganho_slider.value;
            // The gain starts at a known 8; codes with 30, 70 and 50 are expected to give +1, −1
            // and no change.
            float ganho = radar.ganho_slider.value = 8;
            try
            {
                Ligar_teclado("");
                Tecla(codigo);
                Assert.Equal(ganho + passo, radar.ganho_slider.value);
            }
            finally
            {
                Desligar_teclado();
                radar.ganho_slider.value = antes;
            }
        }

        [Fact]
        public void Tecla_repetida_vale_uma_vez_ate_soltar_e_trackball_move_o_cursor()
        {
            int antes = radar.range_atual;
            radar.alterar_range(3 - antes);
            int range = radar.range_atual;
            try
            {
                Ligar_teclado("");
                Tecla("A36");
                // The second identical packet arrives with no gap, so it counts as the same key
                // held, and the range drops only once.
                Tecla("A36");
                Assert.Equal(range - 1, radar.range_atual);
                // 0,3 s sem pacote contam como tecla solta
                Thread.Sleep(350);
                cena.Passos(1);
                Tecla("A36");
                Assert.Equal(range - 2, radar.range_atual);

                // Deslocamentos em complemento de 256: 10 para a direita, 6 para baixo
                HostInput.mousePosition = new Vector3(600, 450, 0);
                cena.Passos(1);
                // Two packets in one read, separated by ';'. 10 moves x by +10 and 250 is 250 −
                // 256 = −6 in y, so (600, 450) becomes (610, 444).
                Tecla("A50,10;A51,250");
                Assert.Equal(new Vector3(610, 444, 0), Input.mousePosition);
            }
            finally
            {
                Desligar_teclado();
                radar.alterar_range(antes - radar.range_atual);
            }
        }

        [Fact]
        public void Ctrl_d_abre_a_janela_e_a_lista_de_telas_grava_a_escolha()
        {
            DisplayManager telas = cena.Script<DisplayManager>();
            bool janela = telas.janela_screen.activeSelf;
            // Ctrl and D are held together for one frame, then released.
            HostInput.KeyDown(KeyCode.LeftControl);
            HostInput.KeyDown(KeyCode.D);
            cena.Passos(1);
            HostInput.KeyUp(KeyCode.D);
            HostInput.KeyUp(KeyCode.LeftControl);
            Assert.Equal(!janela, telas.janela_screen.activeSelf);
            // The window is toggled back to how it was before the test.
            telas.ToggleJanelaScreen();

            // Only one display is present in this run.
            Assert.Equal(new[] { "Display 1" }, telas.displayDropdown.options.Select(o => o.text));
            // A escolha vale depois da primeira colocação (0,5 s); com uma tela só, a lista volta à Display 1
            cena.Passos(30);
            // Index 1 does not exist with one display, so the choice falls back to 0, which is
            // saved in PlayerPrefs.txt as key, tab, value.
            telas.ChangeDisplay(1);
            Assert.Equal(0, telas.GetCurrentDisplay());
            Assert.Contains("SelectedDisplayIndex\t0", File.ReadAllLines("PlayerPrefs.txt"));
        }

        [Fact]
        public void Sem_licenca_o_teste_de_10_minutos_encerra_o_programa()
        {
            FieldInfo inicio = typeof(Raycast_Radar_Script).GetField("start_time", privado);
            DateTime antes = (DateTime)inicio.GetValue(radar);
            PropertyInfo sair = typeof(HostLoop).GetProperty("QuitRequested");
            try
            {
                Assert.False(radar.versao_validada);
                Assert.True(radar.tela_inicial_mac.activeSelf);
                // The trial lasts 600 s: 590 s ago leaves 10 s, shown as "0 Min", and the program
                // keeps running; 601 s ago is past the limit and asks to quit.
                inicio.SetValue(radar, DateTime.Now.AddSeconds(-590));
                cena.Passos(1);
                Assert.StartsWith("Versão de Teste - Tempo Restante: 0 Min", radar.texto_vteste.text);
                Assert.False(HostLoop.QuitRequested);
                inicio.SetValue(radar, DateTime.Now.AddSeconds(-601));
                cena.Passos(1);
                Assert.True(HostLoop.QuitRequested);
            }
            finally
            {
                inicio.SetValue(radar, antes);
                // QuitRequested is cleared so later tests do not see the program as quitting.
                sair.SetValue(null, false);
            }
        }

        [Fact]
        public void Chave_gerada_para_outro_endereco_e_recusada_nesta_maquina()
        {
            MACAddressEncryption chave = cena.Script<MACAddressEncryption>();
            // Um endereço digitado que não é o desta máquina
            Assert.NotEqual("000000000000", cena.Script<MACValidator>().ObterMACAddress());
            // The presence of key.dat is recorded, so the test can show that a refused key neither
            // creates nor removes it.
            bool havia = File.Exists("key.dat");
            Program.Executar("set MACAddressEncryption.key_txt 000000000000");
            Program.Executar("call MACAddressEncryption gerar_key");
            string gerada = chave.key_gerada.text;
            int desloc = int.Parse(gerada.Substring(12));
            Assert.InRange(desloc, 10, 98);
            // The key is 12 copies of one hex digit, chosen by the offset mod 16, followed by the
            // offset: for 27, 27 % 16 = 11 gives "BBBBBBBBBBBB27".
            Assert.Equal(new string("0123456789ABCDEF"[desloc % 16], 12) + desloc, gerada);
            Program.Executar("call MACAddressEncryption CopyText");
            Assert.Equal(gerada, GUIUtility.systemCopyBuffer);

            Program.Executar("set MACAddressEncryption.key_txt " + gerada);
            Program.Executar("call MACAddressEncryption validar_key");
            // The refused key leaves the start screen shown.
            Assert.True(chave.tela_inicial.activeSelf);
            Assert.Equal(havia, File.Exists("key.dat"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("0A1B2C")]
        [InlineData("000000000000XY")]
        [InlineData("00000000000017")]
        public void Key_dat_com_chave_errada_nao_valida(string chave)
        {
            MACAddressEncryption mac = cena.Script<MACAddressEncryption>();
            string[] antes = File.Exists("key.dat") ? File.ReadAllLines("key.dat") : null;
            try
            {
                // The key goes on the second line after the fixed prefix; the cases are empty, too
                // short, a non-numeric offset and a well-formed key not made for this machine.
                File.WriteAllLines("key.dat", new[] { "SEM PERMISSÃO PARA ABRIR O ARQUIVO.", "NÚMERO DE VERIFICAÇÃO:" + chave });
                mac.verificar_key();
                Assert.False(radar.versao_validada);
                Assert.True(mac.tela_inicial.activeSelf);
            }
            finally
            {
                // key.dat is restored if it existed and deleted otherwise.
                if (antes != null) File.WriteAllLines("key.dat", antes);
                else File.Delete("key.dat");
            }
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 1)]
        [InlineData(11, 0)]
        public void Contador_de_meses_do_t_valid(int meses, int passados)
        {
            int atual = DateTime.Now.Month;
            // The month meses months before the current one, wrapped to 1..12: in January with
            // meses 1, ((0 − 1) % 12 + 12) % 12 + 1 = 12.
            int anterior = ((atual - 1 - meses) % 12 + 12) % 12 + 1;
            string[] chave = File.Exists("key.dat") ? File.ReadAllLines("key.dat") : null;
            // key.dat is removed first, so its presence afterwards comes only from the validator.
            File.Delete("key.dat");
            try
            {
                // t_valid.dat holds the last month seen on line one and the months counted on line
                // two.
                File.WriteAllText("t_valid.dat", anterior + "\n" + passados);
                typeof(TemporalValidator).GetMethod("ValidateTemporalAccess", privado).Invoke(cena.Script<TemporalValidator>(), null);
                string[] t = File.ReadAllLines("t_valid.dat");
                // With no month passed the file stays as it was; otherwise the month becomes the
                // current one and the count grows by meses. The cases end at counts 1, 2 and 11.
                Assert.Equal(meses == 0 ? new[] { anterior + "", passados + "" } : new[] { atual + "", passados + meses + "" }, t);
                // Passado o limite de 2 meses, key.dat recebe o número de verificação
                Assert.Equal(passados + meses > 2, File.Exists("key.dat"));
                if (passados + meses > 2) Assert.Matches("^[0-9A-F]{8}$", File.ReadAllLines("key.dat")[2]);
            }
            finally
            {
                File.Delete("t_valid.dat");
                File.Delete("key.dat");
                if (chave != null) File.WriteAllLines("key.dat", chave);
            }
        }

        [Fact]
        public void Carta_arrasta_e_amplia_botoes_do_editor_movimento_e_reset()
        {
            // Câmera da carta: arrastar para a direita leva a câmera para a esquerda; a roda troca o zoom
            Ajuste_Simulacao editor = cena.Script<Ajuste_Simulacao>();
            bool ligada = editor.camera_carta.activeSelf;
            editor.camera_carta.SetActive(true);
            Camera carta = editor.camera_carta.GetComponent<Camera>();
            cena.Passos(1);
            Vector3 pos = carta.transform.position;
            float zoom = carta.orthographicSize;
            HostInput.mousePosition = new Vector3(600, 450, 0);
            HostInput.MouseDown(0);
            cena.Passos(1);
            HostInput.mousePosition = new Vector3(700, 450, 0);
            cena.Passos(1);
            HostInput.MouseUp(0);
            cena.Passos(1);
            Vector3 d = carta.transform.position - pos;
            // A 100-pixel drag to the right must move the camera more than one unit toward −x,
            // leave z almost unchanged and y exactly.
            Assert.True(d.x < -1 && Mathf.Abs(d.z) < 0.01f && d.y == 0, d.ToString());
            int[] zooms = editor.camera_carta.GetComponent<DragMap>().zoom_list;
            HostInput.scroll = -1;
            cena.Passos(1);
            // One scroll down moves one step along zoom_list, with the expected index capped at 5.
            Assert.Equal(zooms[Math.Min(Array.IndexOf(zooms, (int)zoom) + 1, 5)], carta.orthographicSize);
            // Seven scrolls up are enough to reach the first entry of the list from any index up
            // to 5.
            for (int i = 0; i < 7; i++) { HostInput.scroll = 1; cena.Passos(1); }
            Assert.Equal(zooms[0], carta.orthographicSize);
            // Scrolling down as many steps as the starting index returns to the starting zoom
            // before the camera is put back.
            for (int i = 0; i < Array.IndexOf(zooms, (int)zoom); i++) { HostInput.scroll = -1; cena.Passos(1); }
            carta.transform.position = pos;
            editor.camera_carta.SetActive(ligada);

            // Botão de navio do editor: abre o navio do seu número para edição
            editor.pos_atual = radar.navio.transform.position + new Vector3(300, 0, 300);
            geo.criar_npc("BOTAO;710000001;90;20;0;0;0;;True");
            // The new ship is the last entry, and the button's name carries that index.
            int n = geo.navios_npc.Count - 1;
            GameObject botao = GameObject.Instantiate(editor.button_prefab);
            botao.name = "NPC " + n;
            cena.Passos(1);
            botao.GetComponent<Button_Script>().click_navio();
            Assert.True(editor.painel_npc.activeSelf);
            Assert.Equal("BOTAO", editor.nome_input.text);
            // The private ultimo_editando must hold the index of the ship opened.
            Assert.Equal(n, typeof(Ajuste_Simulacao).GetField("ultimo_editando", privado).GetValue(editor));
            editor.cancelar_npc();
            GameObject.Destroy(botao);

            // Movimento_teste: 3 m/s para -x e 5 m/s para -z
            Transform teste = GameObject.FindObjectsOfType<Movimento_teste>()[0].transform;
            Vector3 p0 = teste.position;
            // The expected offset matches 10 steps of 0.02 s: 3 × 0.2 = 0.6 and 5 × 0.2 = 1.
            cena.Passos(10);
            Assert.True(Vector3.Distance(teste.position - p0, new Vector3(-0.6f, 0, -1f)) < 1e-3f, (teste.position - p0).ToString());

            // resetar_radar apaga os navios e as suas marcas AIS
            GameObject npc = geo.navios_npc[n];
            geo.resetar_radar();
            cena.Passos(1);
            // Compared with == rather than Assert.Null, so a destroyed Unity object counts as
            // null.
            Assert.True(npc == null);
            Assert.Empty(geo.navios_npc);
            Assert.Empty(cena.Script<AIS_Script>().ais_list);

            // reset_radar monta a cena de novo, e a thread de persistência da imagem da cena velha para
            Thread persistencia = (Thread)typeof(Raycast_Radar_Script).GetField("atualizar_cor", privado).GetValue(radar);
            GameObject velho = cena.manager;
            Program.Executar("call Raycast_Radar_Script reset_radar");
            cena.Passos(2);
            Assert.True(velho == null);
            Assert.NotNull(cena.manager);
            // The old scene's persistence thread must finish within 5 s.
            Assert.True(persistencia.Join(5000));
        }
    }
}
