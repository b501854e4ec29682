using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Biblioteca_VDE
{
    /// <summary>
    /// Biblioteca do projeto: arquivos, separador decimal, escala, conversões entre graus e a cena
    /// (metros, norte +z, leste +x) e decodificação das mensagens AIS (ITU-R M.1371).
    /// </summary>
    public class Biblioteca_Utilidades
    {
        public static string[] abrir_txt(string path)
        {
            return File.ReadAllLines(path);
        }

        public static bool verificar_separador()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",";
        }

        public static float map(float x, float inMin, float inMax, float outMin, float outMax)
        {
            return (x - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        /// <summary>
        /// Retorna {x, z} em metros. lat_base e long_base são metros por minuto. Cartas e AIS passam
        /// graus com sinal, GGA e GLL sem sinal: como todo lugar conhecido fica ao sul e a oeste, o
        /// módulo é tomado como sul e oeste, e os dois casos caem no mesmo ponto.
        /// </summary>
        public static float[] converter_graus_xz(float lat, float lon, float lat_base, float long_base)
        {
            return new float[] { -Math.Abs(lon) * 60 * long_base, -Math.Abs(lat) * 60 * lat_base };
        }

        /// <summary>
        /// Inverso de converter_graus_xz para uma posição da cena (somada à origem). [0] é
        /// "latº,lonº" em graus decimais com '.', [1] é "22º51.646'S,043º09.606'W" (minutos com '.').
        /// </summary>
        public static string[] converter_xz_Lat_Long(Vector3 pos, float x_origem, float z_origem, float lat_base, float long_base, int localidade)
        {
            double lat = ((double)pos.z + z_origem) / (60.0 * lat_base);
            double lon = ((double)pos.x + x_origem) / (60.0 * long_base);
            string graus = lat.ToString("0.000000", CultureInfo.InvariantCulture) + "º," + lon.ToString("0.000000", CultureInfo.InvariantCulture) + "º";
            return new string[] { graus, graus_minutos(lat, "00", lat < 0 ? "S" : "N") + "," + graus_minutos(lon, "000", lon < 0 ? "W" : "E") };
        }

        static string graus_minutos(double graus, string formato, string hemisferio)
        {
            // Em milésimos de minuto, para que 59.9996' vire o grau seguinte
            long milesimos = (long)Math.Round(Math.Abs(graus) * 60000);
            return (milesimos / 60000).ToString(formato) + "º" + ((milesimos % 60000) / 1000.0).ToString("00.000", CultureInfo.InvariantCulture) + "'" + hemisferio;
        }

        /// <summary>
        /// Decodifica o payload AIS (campo 5 do !AIVDM/!AIVDO) em linhas separadas por '\n'. A linha 0
        /// é sempre "MMSI: n ". Tipos 1-3: SOG, COG, HDG, "Graus Lat" (longitude, bits 61-88) e
        /// "Graus Long" (latitude, bits 89-115), nessa ordem, como Geolocalidade_Script as lê. Tipo 5:
        /// CALL, Nome, IMO e Dimensões. Um payload curto dá IndexOutOfRangeException.
        /// </summary>
        public static string ResolverAISMsg(string payload)
        {
            int[] bits = new int[payload.Length * 6];
            for (int i = 0; i < payload.Length; i++)
            {
                int valor = payload[i] - 48;
                if (valor > 40)
                {
                    valor -= 8;
                }
                for (int b = 0; b < 6; b++)
                {
                    bits[i * 6 + b] = (valor >> (5 - b)) & 1;
                }
            }

            long tipo = ler_bits(bits, 0, 6);
            string msg = "MMSI: " + ler_bits(bits, 8, 30) + " ";

            if (tipo >= 1 && tipo <= 3)
            {
                msg += "\nSOG: " + (ler_bits(bits, 50, 10) / 10f) + " Knts";
                msg += "\nCOG: " + (ler_bits(bits, 116, 12) / 10f) + "º";
                msg += "\nHDG: " + ler_bits(bits, 128, 9) + "º";
                msg += "\nGraus Lat: " + (ler_sinal(bits, 61, 28) / 600000.0).ToString("0.#######");
                msg += "\nGraus Long: " + (ler_sinal(bits, 89, 27) / 600000.0).ToString("0.#######");
            }
            else if (tipo == 5)
            {
                msg += "\nCALL: " + ler_texto(bits, 70, 7);
                msg += "\nNome: " + ler_texto(bits, 112, 20);
                msg += "\nIMO: " + ler_bits(bits, 40, 30);
                msg += "\nDimensões: A:" + ler_bits(bits, 240, 9) + " B:" + ler_bits(bits, 249, 9) + " C:" + ler_bits(bits, 258, 6) + " D:" + ler_bits(bits, 264, 6);
            }

            return msg;
        }

        static long ler_bits(int[] bits, int inicio, int tamanho)
        {
            long valor = 0;
            for (int i = inicio; i < inicio + tamanho; i++)
            {
                valor = (valor << 1) | (long)bits[i];
            }
            return valor;
        }

        static long ler_sinal(int[] bits, int inicio, int tamanho)
        {
            long valor = ler_bits(bits, inicio, tamanho);
            return bits[inicio] == 1 ? valor - (1L << tamanho) : valor;
        }

        static string ler_texto(int[] bits, int inicio, int caracteres)
        {
            string texto = "";
            for (int i = 0; i < caracteres; i++)
            {
                long c = ler_bits(bits, inicio + i * 6, 6);
                texto += (char)(c < 32 ? c + 64 : c);
            }
            return texto.Trim('@', ' ');
        }
    }
}

namespace Biblioteca_TALVATEC
{
    public class Biblioteca_Utilidades : Biblioteca_VDE.Biblioteca_Utilidades
    {
    }
}
