/*
 * Drives the shared radar scene through its NMEA, AIS, TMTGT and sea/rain inputs, then checks that
 * ships, charts, readouts and alarms react. Input reaches the scene in one of two ways. Par is a
 * loopback TcpListener that plays the ship's equipment and writes CRLF-terminated lines to
 * whichever TCP_Client connects after Conectar presses the start button. Linhas instead writes
 * straight into tcp.msg and steps one frame so the scene parses it. Ate steps frames until a
 * condition holds, Perto compares x and z within a tolerance, and Cena_de turns a
 * latitude/longitude into scene coordinates. Because the Cena collection shares one scene, tests
 * restore what they change in finally blocks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Biblioteca_VDE;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    /// <summary>
    /// Sensores do navio próprio (NMEA por TCP), AIS, TMTGT (alvos, SART, Racon) e a alimentação de chuva e mar:
    /// um par TCP em 127.0.0.1 faz o papel do equipamento do navio, ao qual os TCP_Client da cena se conectam.
    /// </summary>
    [Collection("Cena")]
    public class SensoresTests
    {
        // A posição da origem da carta do Rio (índice 0), em NMEA
        const string GGA_ORIGEM = "$GPGGA,{0},2251.6465,S,04309.6060,W,1,08,0.9,5.0,M,0.0,M,,*4A";
        /// <summary>
        /// Time field for GGA sentences, advanced on each use so no two sentences built here carry
        /// the same time; 100000 gives a six-digit field such as "100000.00".
        /// </summary>
        static int relogio = 100000;

        /// <summary>
        /// Shared fixture that owns the scene, steps its frames and hands out its scripts.
        /// </summary>
        readonly CenaFixture cena;
        readonly Geolocalidade_Script geo;
        readonly Raycast_Radar_Script radar;
        readonly AIS_Script ais;
        readonly TCP_Client tcp;
        /// <summary>
        /// Ship_Script on the radar's own-ship object; tests preset its hdg, sog and cog_comando to
        /// sentinel values to see whether a sentence changed them.
        /// </summary>
        readonly Ship_Script proprio;

        /// <summary>
        /// xUnit builds a new instance for every test and injects the same collection fixture, so
        /// these lookups run per test but always find the same scene objects.
        /// </summary>
        public SensoresTests(CenaFixture cena)
        {
            this.cena = cena;
            geo = cena.Script<Geolocalidade_Script>();
            radar = cena.Script<Raycast_Radar_Script>();
            ais = cena.Script<AIS_Script>();
            tcp = cena.Script<TCP_Client>();
            proprio = radar.navio.GetComponent<Ship_Script>();
        }

        /// <summary>O equipamento do navio: escuta em 127.0.0.1 e manda linhas NMEA ao cliente conectado.</summary>
        sealed class Par : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free loopback port; Porta reads the chosen port back once
            /// Start has run.
            /// </summary>
            readonly TcpListener escuta = new TcpListener(IPAddress.Loopback, 0);
            TcpClient cliente;
            public Par() { escuta.Start(); }
            public int Porta => ((IPEndPoint)escuta.LocalEndpoint).Port;
            public void Enviar(params string[] linhas)
            {
                // Accepts lazily on the first send and keeps that connection for later sends.
                // Conectar must already have connected the scene's client, or AcceptTcpClient
                // would block here.
                cliente ??= escuta.AcceptTcpClient();
                // Every line gets its own CRLF and the whole batch goes out in one ASCII write, so
                // the client may receive several sentences in a single read.
                byte[] b = Encoding.ASCII.GetBytes(string.Join("", linhas.Select(l => l + "\r\n")));
                cliente.GetStream().Write(b, 0, b.Length);
            }
            /// <summary>
            /// Closing the accepted connection is what the scene's client sees as the equipment
            /// hanging up; stopping the listener frees the port.
            /// </summary>
            public void Dispose() { cliente?.Close(); escuta.Stop(); }
        }

        // Como o usuário: IP e porta na tela inicial e o botão iniciar; um cliente já ligado reconecta
        void Conectar(TCP_Client cliente, string campo_ip, string campo_porta, Par par)
        {
            // An already connected client is closed first so it reconnects to the new address
            // instead of keeping the old socket.
            if (cliente.usando_cliente) cliente.closeSocket();
            // The field names are parameters so the same helper serves both the main NMEA client
            // and the separate wave/rain client.
            Program.Executar("set Raycast_Radar_Script." + campo_ip + " 127.0.0.1");
            Program.Executar("set Raycast_Radar_Script." + campo_porta + " " + par.Porta);
            Program.Executar("call Raycast_Radar_Script iniciar");
            // Two frames let the start button take effect. If the client still is not connected,
            // setupSocket is called directly, and the assert makes the test stop here rather than
            // block later in Par.Enviar.
            cena.Passos(2);
            if (!cliente.usando_cliente) cliente.setupSocket();
            Assert.True(cliente.usando_cliente);
        }

        /// <summary>
        /// Steps at most quadros frames and stops early once the condition holds. The result is a
        /// final evaluation, so a condition already true returns true after zero frames, and one
        /// never met returns false after 100 frames by default.
        /// </summary>
        bool Ate(Func<bool> condicao, int quadros = 100)
        {
            for (int i = 0; i < quadros && !condicao(); i++) cena.Passos(1);
            return condicao();
        }

        // As linhas como o TCP_Client as entrega (msg), lidas no quadro seguinte
        void Linhas(params string[] linhas)
        {
            // Skips the socket by writing the text in the same CRLF form the client stores. Any
            // earlier unread content of msg is overwritten, and the scene parses the text on the
            // next frame.
            tcp.msg = string.Join("", linhas.Select(l => l + "\r\n"));
            cena.Passos(1);
        }

        /// <summary>
        /// With relogio at 100000, this yields "$GPGGA,100000.00,2251.6465,S,..." and leaves
        /// relogio at 100001.
        /// </summary>
        static string Gga() => string.Format(GGA_ORIGEM, (relogio++) + ".00");

        Vector3 Cena_de(float lat, float lon)
        {
            // converter_graus_xz returns x and z relative to the chart's base latitude/longitude;
            // subtracting the scene origin gives the position a ship at that coordinate should
            // have, with y set to 0.
            float[] xz = Biblioteca_Utilidades.converter_graus_xz(lat, lon, geo.lat_base, geo.long_base);
            return new Vector3(xz[0] - geo.x_origem, 0, xz[1] - geo.z_origem);
        }

        static void Perto(Vector3 esperado, Vector3 obtido, float tolerancia = 2)
        {
            // Only x and z are compared, so height differences never fail the check; the message
            // prints both vectors.
            Assert.True(Mathf.Abs(esperado.x - obtido.x) < tolerancia && Mathf.Abs(esperado.z - obtido.z) < tolerancia, esperado + " != " + obtido);
        }

        // Pelo botão de stand-by: Transmitir sai dele e devolve o estado anterior, que Voltar repõe
        bool Transmitir()
        {
            // ligar_standby is pressed only when the radar is in stand-by. The returned value is
            // the state before the call, which Voltar uses to put the radar back.
            bool stand_by = radar.stand_by;
            if (stand_by) Program.Executar("call Raycast_Radar_Script ligar_standby");
            return stand_by;
        }

        void Voltar(bool stand_by)
        {
            // The button is pressed only if the current state differs, so calling Voltar with
            // Transmitir's result restores the radar even when no toggle was needed.
            if (radar.stand_by != stand_by) Program.Executar("call Raycast_Radar_Script ligar_standby");
        }

        [Fact]
        public void Gga_vtg_hdt_por_tcp_movem_giram_e_preenchem_os_mostradores()
        {
            using Par par = new Par();
            Conectar(tcp, "ip_input", "porta_input", par);
            bool stand_by = Transmitir();
            // The display mode is saved and forced to 1 for the rotation check, then restored in
            // finally.
            int modo = radar.headUp;
            radar.headUp = 1;
            try
            {
                // GGA 2251.0000 S, 04309.0000 W is 22 + 51/60 = 22.85 S and 43 + 9/60 = 43.15 W,
                // which is the coordinate expected below.
                par.Enviar(string.Format("$GPGGA,{0}.00,2251.0000,S,04309.0000,W,1,08,0.9,5.0,M,0.0,M,,*4A", relogio++),
                    "$GPVTG,045.0,T,,M,10.0,N,18.5,K,A*00", "$HEHDT,030.5,T*00");
                // Heading is the last sentence of the batch, so waiting for it means the whole
                // batch was read; two more frames let position and text fields update.
                Assert.True(Ate(() => proprio.hdg == 30.5f));
                cena.Passos(2);
                Perto(Cena_de(-22.85f, -43.15f), radar.navio.transform.position);
                Assert.Equal(30.5f, radar.navio.transform.eulerAngles.y, 2);
                Assert.Equal("030.5", radar.hdg_txt.text);
                Assert.Equal("045.0", radar.cog_txt.text);
                Assert.Equal("10.00", radar.sog_txt.text);
                Assert.Equal("9.68", radar.spd_txt.text);
                // Latitude is shown as degrees, 'º', minutes to three decimals, then the
                // hemisphere; longitude uses three degree digits.
                Assert.Equal("22º51.000'S", radar.lat_txt.text);
                Assert.Equal("043º09.000'W", radar.long_txt.text);
            }
            finally
            {
                radar.headUp = modo;
                Voltar(stand_by);
            }
        }

        // O cliente guarda só o que leu; quando o equipamento fecha a conexão, ele se desliga
        [Fact]
        public void Uma_mensagem_curta_chega_inteira_e_o_fechamento_desliga_o_cliente()
        {
            // Not in a using block because disposing the pair mid-test is what is being tested.
            Par par = new Par();
            Conectar(tcp, "ip_input", "porta_input", par);
            par.Enviar("$HEHDT,030.5,T*00");
            Assert.True(Ate(() => tcp.msg != ""));
            // The stored text is exactly the sentence plus the CRLF Par appended, so the client
            // keeps what it read without adding or trimming.
            Assert.Equal("$HEHDT,030.5,T*00\r\n", tcp.msg);
            par.Dispose();
            // After the equipment closes, the client drops its usando_cliente flag within the
            // frame budget.
            Assert.True(Ate(() => !tcp.usando_cliente));
        }

        [Fact]
        public void Sem_gnss_por_30_s_o_alarme_soa_e_o_reconhecimento_o_cala()
        {
            // tempo_gps is private, so reflection sets the time of the last fix directly instead
            // of waiting 30 real seconds.
            FieldInfo tempo_gps = typeof(Geolocalidade_Script).GetField("tempo_gps", BindingFlags.Instance | BindingFlags.NonPublic);
            AudioSource som = geo.alarme_GNSS.GetComponent<AudioSource>();
            // A fresh GGA first, so the timeout below is measured from a known fix.
            Linhas(Gga());
            bool stand_by = Transmitir();
            try
            {
                // 31 s in the past is one second beyond the 30 s limit that raises the alarm.
                tempo_gps.SetValue(geo, DateTime.Now.AddSeconds(-31));
                cena.Passos(2);
                // On timeout, the acknowledge button shows, the sound plays, AIS is switched off
                // and position and course readouts drop to "--".
                Assert.True(geo.but_alarm_ack.activeSelf);
                Assert.True(som.enabled);
                Assert.False(ais.ais_on);
                Assert.Equal("--", radar.lat_txt.text);
                Assert.Equal("--", radar.cog_txt.text);

                Program.Executar("call Geolocalidade_Script ack_alarm_func");
                cena.Passos(2);
                // Acknowledging hides only the button and mutes the sound; the alarm object and
                // the "--" readouts stay until a new fix arrives.
                Assert.False(geo.but_alarm_ack.activeSelf);
                Assert.True(geo.alarme_GNSS.activeSelf);
                Assert.False(som.enabled);
                Assert.Equal("--", radar.lat_txt.text);

                // Uma posição nova apaga o alarme e religa o AIS
                Linhas(Gga());
                cena.Passos(1);
                Assert.False(geo.alarme_GNSS.activeSelf);
                Assert.True(ais.ais_on);
                Assert.NotEqual("--", radar.lat_txt.text);
            }
            finally
            {
                Voltar(stand_by);
                // Another GGA in finally leaves later tests a recent fix, so the timeout alarm
                // does not fire in them.
                Linhas(Gga());
            }
        }

        [Theory]
        // GGA em Santarém; GLL em Santana, a menos de um grau do equador (parte inteira 0)
        [InlineData("$GPGGA,120000.00,0224.8491,S,05444.1978,W,1,08,0.9,5.0,M,0.0,M,,*00", 2)]
        [InlineData("$GPGLL,0003.6706,S,05110.1256,W,120000.00,A*00", 6)]
        public void A_primeira_posicao_escolhe_a_carta_mais_proxima(string sentenca, int carta)
        {
            // The chart, ship position, GPS position and first-message flag are saved so finally
            // can undo the automatic chart choice.
            int anterior = geo.seletor_localidade.value;
            Vector3 pos = radar.navio.transform.position, gps = geo.pos_gps;
            bool primeira = geo.primeira_msg;
            // Forcing primeira_msg makes the next position go through the first-fix path that
            // picks a chart.
            geo.primeira_msg = true;
            try
            {
                // Case one: 0224.8491 S, 05444.1978 W is about 2.414 S, 54.737 W. Case two:
                // 0003.6706 S, 05110.1256 W is about 0.061 S, 51.169 W, where the degree part is
                // 0.
                Linhas(sentenca);
                Assert.Equal(carta, geo.seletor_localidade.value);
                Assert.False(geo.primeira_msg);
                // The radar copies the chosen chart's base latitude, so both scripts share the
                // same reference.
                Assert.Equal(geo.lat_base, radar.lat_base);
                // A posição é a origem da carta escolhida
                Perto(Vector3.zero, radar.navio.transform.position, 5);
            }
            finally
            {
                // The chart is restored through the same "set" command a user would trigger, then
                // the saved positions and flag are written back.
                Program.Executar("set Geolocalidade_Script.seletor_localidade " + anterior);
                radar.navio.transform.position = pos;
                geo.pos_gps = gps;
                geo.primeira_msg = primeira;
            }
        }

        [Theory]
        // Unidade K: km/h viram nós; unidade N: nós; o rumo só com o campo 2 "T"
        [InlineData("$GPVTG,090.0,T,,M,18.52,K,,*00", 10f, 90f)]
        [InlineData("$GPVTG,120.0,M,,M,7.5,N,,*00", 7.5f, 33f)]
        public void VTG_converte_a_velocidade_e_so_aceita_rumo_verdadeiro(string sentenca, float sog, float cog)
        {
            // 33 is a sentinel course: it survives only when the sentence's course is rejected.
            proprio.cog_comando = 33;
            // First case: 18.52 km/h / 1.852 = 10 knots with true course 90. Second case: 7.5
            // knots taken as is, but field 2 is "M", so the course stays 33.
            Linhas(sentenca);
            Assert.Equal(sog, proprio.sog, 2);
            Assert.Equal(cog, proprio.cog_comando);
            // Either case marks speed as coming from a dedicated sensor.
            Assert.True(geo.usando_spd);
        }

        [Theory]
        [InlineData("$HEHDT,271.5,T*00", 271.5f)]
        [InlineData("$HEHDT,272.5,*00", 272.5f)]
        [InlineData("$HEHDT,273.5,M*00", 33f)]
        public void HDT_aceita_proa_verdadeira_ou_sem_marca_mas_nao_magnetica(string sentenca, float hdg)
        {
            // Sentinel 33 remains only in the magnetic case; true or unmarked headings overwrite
            // it.
            proprio.hdg = 33;
            Linhas(sentenca);
            Assert.Equal(hdg, proprio.hdg);
        }

        [Fact]
        public void Sentencas_malformadas_sao_puladas_e_o_resto_do_lote_vale()
        {
            proprio.hdg = 33;
            // The first sentence has a non-numeric heading and the second is cut short, yet the
            // third still sets 123, so a bad sentence costs only itself.
            Linhas("$HEHDT,abc,T*00", "$GPVTG,1", "$HEHDT,123.0,T*00");
            Assert.Equal(123f, proprio.hdg);
        }

        [Theory]
        // VDO: sem VTG/HDT nos últimos 10 s, o AIS do próprio navio dá velocidade, rumo e proa; a posição sempre
        // (lotes repetidos são ignorados: os casos diferem no canal)
        [InlineData("A", false, 6.5f, 270f, 265f)]
        [InlineData("B", true, 1f, 2f, 3f)]
        public void VDO_move_o_navio_proprio_e_so_da_rumo_e_proa_sem_sensores_dedicados(string canal, bool sensores, float sog, float cog, float hdg)
        {
            Vector3 pos = radar.navio.transform.position;
            // Sentinels 1, 2 and 3 are kept only when the VDO may not override speed, course and
            // heading.
            proprio.sog = 1; proprio.cog_comando = 2; proprio.hdg = 3;
            geo.usando_spd = geo.usando_hdt = sensores;
            // Os sensores dedicados valem por 10 s de relógio depois da última sentença
            if (sensores) Linhas("$GPVTG,002.0,T,,M,1.0,N,1.9,K,A*00", "$HEHDT,003.0,T*00");
            try
            {
                Linhas("!AIVDO,1,1,," + canal + ",1:U6uP0011LrK;Ajri<:S8B00000,0*08");
                // Case A, without recent sensors, takes 6.5 knots, course 270 and heading 265 from
                // the VDO; case B keeps the sentinels.
                Assert.Equal(sog, proprio.sog, 2);
                Assert.Equal(cog, proprio.cog_comando, 2);
                Assert.Equal(hdg, proprio.hdg, 2);
                // Position comes from the VDO in both cases.
                Perto(Cena_de(-22.862f, -43.161f), radar.navio.transform.position);
            }
            finally
            {
                radar.navio.transform.position = pos;
                // Sensor flags are cleared so later VDO or VTG tests start without dedicated
                // sensors.
                geo.usando_spd = geo.usando_hdt = false;
            }
        }

        [Theory]
        // Estático de um navio desconhecido, segundo fragmento sozinho, primeiro fragmento no fim do lote, tipo 4
        [InlineData("!AIVDM,2,1,,A,5:U71Ih0Bm`M13WWWT0H4q@5<l40000000000016<Pj:<4000<P000000000,0*28", "!AIVDM,2,2,,A,00000000000,0*16")]
        [InlineData("!AIVDM,2,2,,A,00000000000,0*16", "$HEHDT,001.0,T*00")]
        [InlineData("$HEHDT,002.0,T*00", "!AIVDM,2,1,,A,5:U6vB@0Bm`M137;?@0p5HTv1@E=@D0000000016<Pj:<4000<P000000000,0*33")]
        [InlineData("!AIVDM,1,1,,A,4:U71IP000000000000000000000,0*52", "$HEHDT,003.0,T*00")]
        public void Relatos_AIS_sem_posicao_nao_criam_navio(string linha1, string linha2)
        {
            // Each case ends with the NPC list the same size: static data, a lone fragment, an
            // unfinished first fragment or a base-station report alone never creates a ship.
            int antes = geo.navios_npc.Count;
            Linhas(linha1, linha2);
            Assert.Equal(antes, geo.navios_npc.Count);
        }

        [Fact]
        public void Ais_cria_nomeia_dimensiona_e_enche_a_tabela_com_cpa()
        {
            using Par par = new Par();
            Conectar(tcp, "ip_input", "porta_input", par);
            // NPC names have the form "MMSI: <number> " with a trailing space, so the comparison
            // must include it.
            string nome = "MMSI: 710000201 ";
            // The ship must not exist yet, or the wait below would pass without this batch having
            // created it.
            Assert.DoesNotContain(geo.navios_npc, n => n.name == nome);
            // Navio parado na origem; o alvo 2,2' ao norte, a 12 nós para o sul
            par.Enviar(Gga(), "$GPVTG,000.0,T,,M,0.0,N,0.0,K,A*00",
                "!AIVDM,1,1,,A,1:U6vB@01pLrKL?jt9wo25`00000,0*25",
                "!AIVDM,2,1,,A,5:U6vB@0Bm`M137;?@0p5HTv1@E=@D0000000016<Pj:<4000<P000000000,0*33",
                "!AIVDM,2,2,,A,00000000000,0*16");
            // The GGA, VTG, position report and both static fragments arrive in one write; the
            // ship appears once the scene has parsed them.
            Assert.True(Ate(() => geo.navios_npc.Any(n => n.name == nome)));
            GameObject npc = geo.navios_npc.First(n => n.name == nome);
            Ship_Script s = npc.GetComponent<Ship_Script>();
            try
            {
                // 2.2 minutes of latitude is 2.2 / 60 degrees, added northward to the own ship's
                // coordinate.
                Perto(Cena_de(-22.860775f + 2.2f / 60, -43.160095f), npc.transform.position);
                Assert.Equal("NAVIO TESTE", s.nome);
                Assert.Equal(150, s.comprimento);
                Assert.Equal(22, s.largura);
                // Scale is width / 45 across and length / 315 along: 22 / 45 and 150 / 315 for
                // this 150 by 22 ship.
                Assert.Equal(new Vector3(22 / 45f, 1, 150 / 315f), npc.transform.localScale);
                Assert.Equal(12, s.sog, 2);
                Assert.Equal(180, s.cog_comando);
                // The AIS marker is created in a later frame, so a few frames pass before it is
                // looked up.
                cena.Passos(3);
                GameObject marca = ais.ais_list.First(m => m.GetComponent<Click_Alvo_Script>().navio_relacionado == npc);
                Click_Alvo_Script clique = marca.GetComponent<Click_Alvo_Script>();
                Assert.Equal(s.nome, clique.nome_txt.text);
                // A marca nova já lê o rumo do primeiro relato
                Assert.Equal("180.0º", clique.ais_cog);

                // O relato seguinte (2' ao norte) atualiza a marca; o clique nela enche a tabela
                string lat = clique.ais_lat;
                par.Enviar(Gga(), "!AIVDM,1,1,,A,1:U6vB@01pLrKL?jt2;o25`00000,0*62");
                // A changed latitude text on the marker shows the second report was applied.
                Assert.True(Ate(() => clique.ais_lat != lat));
                clique.preencher_tabela();
                Assert.Equal(s.nome, ais.nome_ais.text);
                Assert.Equal("180.0º", ais.cog_ais.text);
                Assert.Equal("12.00 knts", ais.sog_ais.text);
                Assert.Equal("0.0º", ais.brg_ais.text);
                // About 2 NM straight ahead, closing at 12 knots with the own ship stopped: 1.993
                // / 12 h is about 10 minutes, hence TCPA 00:10 and a CPA near zero.
                Assert.Equal("1.993 NM", ais.dist_ais.text);
                Assert.Equal("00:10", ais.tcpa_ais.text);
                Assert.True(float.Parse(ais.cpa_ais.text.Split(' ')[0], CultureInfo.InvariantCulture) < 0.02f);

                // Chaves do AIS, dos nomes, dos vetores e do vetor relativo
                Program.Executar("call AIS_Script setar_ais_on");
                Program.Executar("call AIS_Script setar_ais_name_on");
                Program.Executar("call AIS_Script set_vector_ais");
                Program.Executar("call AIS_Script setar_true_mode");
                cena.Passos(2);
                Assert.Equal("AIS OFF", ais.ais_on_txt.text);
                Assert.False(marca.activeSelf);
                Assert.False(clique.nome_txt.gameObject.activeSelf);
                Assert.False(s.vel_line_ais.gameObject.activeSelf);
                Assert.True(s.relativo);
                // AIS back on shows the marker again, but the vector stays hidden because its own
                // switch is still off.
                Program.Executar("call AIS_Script setar_ais_on");
                cena.Passos(2);
                Assert.True(marca.activeSelf);
                Assert.False(s.vel_line_ais.gameObject.activeSelf);
                // Toggling the other three again restores names, vectors and true mode, leaving
                // every switch as it was before the test.
                Program.Executar("call AIS_Script set_vector_ais");
                Program.Executar("call AIS_Script setar_ais_name_on");
                Program.Executar("call AIS_Script setar_true_mode");
                cena.Passos(2);
                Assert.True(s.vel_line_ais.gameObject.activeSelf);
                Assert.True(clique.nome_txt.gameObject.activeSelf);
                Assert.False(s.relativo);
                Assert.Equal("VECTOR ON", ais.ais_vetor_txt.text);

                // O mesmo estático como VDO dá o nome ao navio próprio
                Linhas("!AIVDO,2,1,,A,5:U6vB@0Bm`M137;?@0p5HTv1@E=@D0000000016<Pj:<4000<P000000000,0*00");
                // The same type 5 payload sent as VDO names the own ship instead of an NPC.
                Assert.Equal("NAVIO TESTE", proprio.nome);
            }
            finally
            {
                // The NPC is sent far away rather than destroyed; the own-ship name and the AIS
                // table are reset.
                proprio.nome = "NAVIO PROPRIO";
                ais.resetar_tabela_ais();
                npc.transform.position = new Vector3(0, 0, 100000);
            }
        }

        [Fact]
        public void Tmtgt_cria_alvos_poe_e_tira_sart_e_da_o_navio_proprio()
        {
            // The own ship's position, outline scale and size are saved because the own-ship TMTGT
            // below overwrites them.
            Vector3 pos = radar.navio.transform.position, contorno = geo.contorno_navio.transform.localScale;
            float comprimento = proprio.comprimento, largura = proprio.largura;
            try
            {
                // The fields checked below are id, own-ship flag, length, width, latitude,
                // longitude, heading, course, speed and a final type. Type 0 gives a target
                // without AIS, 1 a target with AIS and 2 a SART.
                Linhas("$RATMTGT,601,False,120,20,0,-22.855,-43.155,90.0,80.0,8.0,0*00",
                    "$RATMTGT,602,False,60,10,0,-22.856,-43.156,10.0,20.0,5.0,1*00",
                    "$RATMTGT,SART7,False,0,0,0,-22.857,-43.157,0,0,0,2*00");
                GameObject alvo = geo.navios_npc.First(n => n.name == "MMSI: 601 ");
                Ship_Script s = alvo.GetComponent<Ship_Script>();
                Perto(Cena_de(-22.855f, -43.155f), alvo.transform.position);
                // 20 / 45 across and 120 / 315 along, the same width/length scaling used for AIS
                // ships.
                Assert.Equal(new Vector3(20 / 45f, 1, 120 / 315f), alvo.transform.localScale);
                Assert.Equal(90f, s.hdg);
                Assert.Equal(80f, s.cog_comando);
                Assert.Equal(8f, s.sog);
                Assert.False(s.ais_existe);
                Assert.True(geo.navios_npc.First(n => n.name == "MMSI: 602 ").GetComponent<Ship_Script>().ais_existe);
                // A marca de cada alvo enche a tabela com o seu navio
                cena.Passos(2);
                ais.ais_list.First(m => m.GetComponent<Click_Alvo_Script>().navio_relacionado == alvo).GetComponent<Click_Alvo_Script>().preencher_tabela();
                Assert.Equal("8.00 knts", ais.sog_ais.text);
                GameObject sart = geo.SART_list.First(x => x.name == "SART7");
                Perto(Cena_de(-22.857f, -43.157f), sart.transform.position);

                // Type 3 with the same id removes the SART; its other fields are ignored for this
                // check.
                Linhas("$RATMTGT,SART7,False,0,0,0,0,0,0,0,0,3*00");
                Assert.DoesNotContain(geo.SART_list, x => x.name == "SART7");

                // A forma "True" é o navio próprio: tamanho do contorno e posição; o GNSS deixa de movê-lo
                Linhas("$RATMTGT,0,True,200,30,0,-22.858,-43.158,0,0,0,0*00");
                Assert.Equal(200, proprio.comprimento);
                // The outline scale is width / 10 by length / 10, so 30 and 200 give (3, 1, 20).
                Assert.Equal(new Vector3(3, 1, 20), geo.contorno_navio.transform.localScale);
                Perto(Cena_de(-22.858f, -43.158f), radar.navio.transform.position);
                // A GGA after the own-ship TMTGT leaves the position unchanged, proving TMTGT now
                // owns the position.
                Linhas(Gga());
                Perto(Cena_de(-22.858f, -43.158f), radar.navio.transform.position);
            }
            finally
            {
                // usando_solrolio is cleared along with the size, outline and position that the
                // own-ship TMTGT changed.
                geo.usando_solrolio = false;
                ais.resetar_tabela_ais();
                radar.navio.transform.position = pos;
                geo.contorno_navio.transform.localScale = contorno;
                proprio.comprimento = comprimento;
                proprio.largura = largura;
                foreach (GameObject n in geo.navios_npc.Where(n => n.name == "MMSI: 601 " || n.name == "MMSI: 602 "))
                    n.transform.position = new Vector3(0, 0, 100000);
            }
        }

        [Fact]
        public void A_varredura_mostra_as_linhas_do_sart_e_do_racon_e_o_racon_pisca()
        {
            Linhas(Gga());
            Racon_Script racon = UnityEngine.Object.FindObjectsOfType<Racon_Script>()[0];
            // O SART 500 m à frente do feixe, que anda 2,4° por passo
            float feixe = (float)typeof(Raycast_Radar_Script).GetField("dir_atual", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(radar);
            // 20° ahead of the beam at 2.4° per step is about 9 frames away, well inside the
            // 30-frame wait below.
            Vector3 p = radar.navio.transform.position + Quaternion.Euler(0, feixe + 20, 0) * new Vector3(0, 0, 500);
            // The first string is split at 'º' and the leading comma of the second piece is
            // trimmed, giving the two coordinate fields the TMTGT sentence needs.
            string[] graus = Biblioteca_Utilidades.converter_xz_Lat_Long(p, geo.x_origem, geo.z_origem, geo.lat_base, geo.long_base, 0)[0].Split('º');
            Linhas("$RATMTGT,SART8,False,0,0,0," + graus[0] + "," + graus[1].TrimStart(',') + ",0,0,0,2*00");
            GameObject sart = geo.SART_list.First(x => x.name == "SART8");
            LineRenderer[] linhas = sart.GetComponentInChildren<SART_Script>(true).linhas;
            // SART lines start hidden, so the later wait proves the sweep lit them.
            Assert.DoesNotContain(linhas, l => l.gameObject.activeSelf);
            // The Racon display is hidden first, so only the sweep can turn it on again.
            radar.racon_visual.SetActive(false);
            // O Racon aceso durante a volta
            racon.tempo_ligado = 1000;
            racon.tempo_desligado = 0;
            cena.Passos(1);
            bool stand_by = Transmitir();
            try
            {
                Assert.True(Ate(() => linhas.All(l => l.gameObject.activeSelf), 30));
                // A full turn at 2.4° per step takes 150 steps, so 160 frames cover one rotation
                // wherever the Racon lies.
                Assert.True(Ate(() => radar.racon_visual.activeSelf, 160));

                // O Racon pisca: apagado depois de tempo_ligado, aceso de novo depois de tempo_desligado
                racon.tempo_ligado = 0;
                racon.tempo_desligado = 1000;
                cena.Passos(1);
                Assert.False(racon.racon.activeSelf);
                racon.tempo_desligado = 0;
                cena.Passos(1);
                Assert.True(racon.racon.activeSelf);
            }
            finally
            {
                Voltar(stand_by);
                // Restores the blink times to 12 and 18, and type 3 removes SART8.
                racon.tempo_ligado = 12;
                racon.tempo_desligado = 18;
                Linhas("$RATMTGT,SART8,False,0,0,0,0,0,0,0,0,3*00");
            }
        }

        [Fact]
        public void R_sea_e_rrain_pela_segunda_conexao_ajustam_mar_e_chuva()
        {
            using Par par = new Par();
            // The wave/rain client has its own IP and port fields, so the second connection is set
            // up apart from the NMEA client.
            Conectar(geo.chuva_wave, "ip_wave_input", "port_wave_input", par);
            try
            {
                par.Enviar("$WIR-SEA,7.5*00");
                Assert.True(Ate(() => radar.waves == 7.5f));
                par.Enviar("$WIRRAIN,1.5*00");
                // The rain sentence carries 1.5 and the radar's selected rain ends at 4.5, three
                // times the value.
                Assert.True(Ate(() => radar.chuva_selecionada == 4.5f));
            }
            finally
            {
                // Sea and rain are put back to 1 and 0 so later sweeps are not affected.
                radar.waves = 1;
                radar.chuva_selecionada = 0;
            }
        }
    }
}
