/*
 * Checks Biblioteca_Utilidades in both directions. It converts decimal degrees to chart x/z metres
 * and back to degree and degree-minute text. It also builds AIS sentences with Gerador_NMEA,
 * decodes them with ResolverAISMsg, and decodes fixed payloads. The static chart scales and origin
 * feed every conversion, and scene positions are taken relative to the origin by subtracting it.
 * valor pulls numbers out of the "Label: value" lines that ResolverAISMsg returns.
 */
using System;
using System.Globalization;
using Biblioteca_VDE;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    public class BibliotecaTests
    {
        // Rio de Janeiro chart (Geolocalidade_Script.alterar_localidade, valor 0)
        static readonly float lat_base = (111132.95f - 559.822f * Mathf.Cos(-0.7979916f) + 1.175f * Mathf.Cos(-1.5959831f)) / 60;
        /// <summary>
        /// Both scales are a length per degree divided by 60, so they are metres per minute of arc,
        /// the form the converters take as arguments.
        /// </summary>
        static readonly float long_base = (111412.84f * Mathf.Cos(-0.3989958f) - 93.5f * Mathf.Cos(-1.1969873f)) / 60;
        /// <summary>
        /// Chart origin in x/z metres. Tests subtract it to get scene positions, and pass its two
        /// values back as the origin arguments of converter_xz_Lat_Long.
        /// </summary>
        static readonly float[] origem = Biblioteca_Utilidades.converter_graus_xz(-22.860775f, -43.160095f, lat_base, long_base);

        /// <summary>
        /// Finds the line that starts with rotulo plus a colon and parses the text between the
        /// first colon and the first fim character. If no such line exists, linha stays null and
        /// the parse throws.
        /// </summary>
        static float valor(string[] linhas, string rotulo, char fim)
        {
            string linha = Array.Find(linhas, l => l.StartsWith(rotulo + ":"));
            return float.Parse(linha.Split(':')[1].Split(fim)[0]);
        }

        [Fact]
        public void Conversores_ida_e_volta_numa_carta()
        {
            float[] xz = Biblioteca_Utilidades.converter_graus_xz(-22.9f, -43.2f, lat_base, long_base);
            // GGA/GLL pass unsigned degrees and land on the same point
            Assert.Equal(xz, Biblioteca_Utilidades.converter_graus_xz(22.9f, 43.2f, lat_base, long_base));
            Vector3 pos = new Vector3(xz[0] - origem[0], 0, xz[1] - origem[1]);
            Assert.True(pos.x < 0 && pos.z < 0); // west and south of the chart origin

            // Index 0 is decimal degrees separated by 'º' and a comma, and index 1 is
            // degree-minute text. -22.9 becomes 22º54.000'S because 0.9 × 60 = 54, and -43.2
            // becomes 043º12.000'W because 0.2 × 60 = 12.
            string[] ll = Biblioteca_Utilidades.converter_xz_Lat_Long(pos, origem[0], origem[1], lat_base, long_base, 0);
            Assert.Equal("22º54.000'S,043º12.000'W", ll[1]);
            string[] graus = ll[0].Split('º');
            Assert.Equal(-22.9, double.Parse(graus[0], CultureInfo.InvariantCulture), 4);
            Assert.Equal(-43.2, double.Parse(graus[1].TrimStart(','), CultureInfo.InvariantCulture), 4);
        }

        [Fact]
        public void Gerador_NMEA_ida_e_volta()
        {
            // Both objects stay inactive. The test fills the ship fields by hand and calls the
            // generator directly, without running any frame.
            GameObject go = new GameObject("navio");
            go.SetActive(false);
            Ship_Script navio = go.AddComponent<Ship_Script>();
            GameObject manager = new GameObject("Manager");
            manager.SetActive(false);
            Gerador_NMEA gerador = manager.AddComponent<Gerador_NMEA>();

            Vector3 pos = new Vector3(1234.5f, 0, -2345.6f);
            navio.lat_long_graus_txt = Biblioteca_Utilidades.converter_xz_Lat_Long(pos, origem[0], origem[1], lat_base, long_base, 0)[0];
            navio.mmsi_txt = "710001234";
            navio.sog = 12.3f;
            navio.cog = 245.7f;
            navio.hdg = 244;
            navio.nome = "NAVIO TESTE";
            navio.comprimento = 180;
            navio.largura = 30;

            // Field 5 of the comma-separated sentence is the armored payload. Decoding it yields
            // newline-separated lines, the first being the MMSI with a trailing space.
            string[] tipo1 = Biblioteca_Utilidades.ResolverAISMsg(gerador.gerar_AIS_Tipo1(go, false).Split(',')[5]).Split('\n');
            Assert.Equal("MMSI: 710001234 ", tipo1[0]);
            // AIS carries speed and course in tenths, so 12.3 and 245.7 come back up to float
            // error.
            Assert.Equal(12.3f, valor(tipo1, "SOG", 'K'), 3);
            Assert.Equal(245.7f, valor(tipo1, "COG", 'º'), 3);
            Assert.Equal(244f, valor(tipo1, "HDG", 'º'));
            // Geolocalidade_Script: "Graus Long" is the latitude argument, "Graus Lat" the longitude
            float[] xz = Biblioteca_Utilidades.converter_graus_xz(valor(tipo1, "Graus Long", '\n'), valor(tipo1, "Graus Lat", '\n'), lat_base, long_base);
            // The 2 m window absorbs the position rounding in the message plus the float error of
            // the two conversions.
            Assert.InRange(xz[0] - origem[0] - pos.x, -2f, 2f);
            Assert.InRange(xz[1] - origem[1] - pos.z, -2f, 2f);

            string[] tipo5 = Biblioteca_Utilidades.ResolverAISMsg(gerador.gerar_AIS_Tipo5(go, true).Split(',')[5]).Split('\n');
            Assert.Equal("MMSI: 710001234 ", tipo5[0]);
            Assert.Equal("CALL: AAAAAA", tipo5[1]);
            Assert.Equal("Nome: NAVIO TESTE", tipo5[Array.FindIndex(tipo5, l => l.Contains("IMO")) - 1]);
            // The 180 m length and 30 m beam come back split evenly around the reference point:
            // 180 / 2 = 90 for A and B, and 30 / 2 = 15 for C and D.
            Assert.Contains("Dimensões: A:90 B:90 C:15 D:15", tipo5);
        }

        [Fact]
        public void Sentencas_AIS_padrao()
        {
            // !AIVDM,1,1,,B,177KQJ5000G?tO`K>RA1wUbN0TKH,0*5C: MMSI 477553000, 0 kn, course 51, heading 181, 47.582833N 122.345833W
            string[] tipo1 = Biblioteca_Utilidades.ResolverAISMsg("177KQJ5000G?tO`K>RA1wUbN0TKH").Split('\n');
            Assert.Equal("MMSI: 477553000 ", tipo1[0]);
            Assert.Equal(0f, valor(tipo1, "SOG", 'K'));
            Assert.Equal(51f, valor(tipo1, "COG", 'º'));
            Assert.Equal(181f, valor(tipo1, "HDG", 'º'));
            // Longitude sits under "Graus Lat" and latitude under "Graus Long", the same swap the
            // round-trip test relies on.
            Assert.Equal(-122.345833f, valor(tipo1, "Graus Lat", '\n'), 4);
            Assert.Equal(47.582833f, valor(tipo1, "Graus Long", '\n'), 4);
            Assert.True(Array.FindIndex(tipo1, l => l.StartsWith("Graus Lat")) < Array.FindIndex(tipo1, l => l.StartsWith("Graus Long")));

            // Two fragments joined (424 bits): EVER DIADEM
            string[] tipo5 = Biblioteca_Utilidades.ResolverAISMsg("55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp8" + "88888888880").Split('\n');
            Assert.Equal(new[] { "MMSI: 351759000 ", "CALL: 3FOF8", "Nome: EVER DIADEM", "IMO: 9134270", "Dimensões: A:225 B:70 C:1 D:31" }, tipo5);

            // Any other type (24): the MMSI line alone
            Assert.Equal("MMSI: 271041815 ", Biblioteca_Utilidades.ResolverAISMsg("H42O55i18tMET00000000000000"));
        }

        [Fact]
        public void Payload_curto_da_so_a_excecao_que_Geolocalidade_trata()
        {
            // An empty payload, a cut type 1 and a cut type 5 message each fail with
            // IndexOutOfRangeException rather than any other exception type.
            Assert.Throws<IndexOutOfRangeException>(() => Biblioteca_Utilidades.ResolverAISMsg(""));
            Assert.Throws<IndexOutOfRangeException>(() => Biblioteca_Utilidades.ResolverAISMsg("177KQJ5000G?tO"));
            Assert.Throws<IndexOutOfRangeException>(() => Biblioteca_Utilidades.ResolverAISMsg("55?MbV02;H;s<HtKR20EHE:0@T4@Dn"));
        }
    }
}
