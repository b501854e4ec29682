/*
 * Builds AIS and radar NMEA 0183 sentences from scene ships and queues them as text on the
 * `Server` component's `msgs_a_enviar` list. `Update` works off wall-clock timers kept in fields.
 * It sends one target-position sentence per second in round robin over the AIS component's target
 * list. While the simulation plays, it also sends own-ship VDO messages of types 1 and 5, and VDM
 * messages of types 1 and 5 in round robin over the NPC ships. Each generator packs its fields
 * into a string of '0'/'1' characters, turns each 6 bits into one AIS armoured character, adds the
 * NMEA header and appends the XOR checksum.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Gerador_NMEA : MonoBehaviour
{
    /// <summary>
    /// Both lists are replaced every frame by the lists held on other components, so these initial
    /// empty lists only matter before the first `Update`.
    /// </summary>
    private List<GameObject> navio_list = new List<GameObject>();
    private List<GameObject> alvo_list = new List<GameObject>();

    /// <summary>
    /// Timestamps of the last sentence of each kind sent; each is compared against `DateTime.Now`
    /// to space out sends.
    /// </summary>
    private DateTime tempo_vdo_1;
    private DateTime tempo_vdo_5;

    private DateTime tempo_vdm_1;
    private DateTime tempo_vdm_5;

    private DateTime tempo_alvo;

    private GameObject ownship;

    /// <summary>
    /// Scratch transform that `gerar_TTM` moves onto a target and turns toward the own ship, so its
    /// yaw can be read as a bearing.
    /// </summary>
    public GameObject reference;

    /// <summary>
    /// Seconds for one full pass of type 1 messages over all NPC ships; `Update` splits it evenly
    /// between them.
    /// </summary>
    public int tempo_vdm = 10;

    /// <summary>
    /// Round-robin positions in the NPC ship list and the target list; each wraps to 0 once it
    /// reaches the list length.
    /// </summary>
    private int navio_atual_1, navio_atual_5, alvo_atual;


    // Start is called before the first frame update
    void Start()
    {
        // Starting every timer at the current time makes each sentence kind wait one full interval
        // before it is first sent.
        tempo_vdo_1 = DateTime.Now;
        tempo_vdo_5 = DateTime.Now;
        tempo_vdm_1 = DateTime.Now;
        tempo_vdm_5 = DateTime.Now;
        tempo_alvo = DateTime.Now;
        ownship = GetComponent<Raycast_Radar_Script>().navio;
       
       
    }

    // Update is called once per frame
    void Update()
    {

        // Targets are reported when the simulation-mode toggle is off, or while the simulation
        // plays.
        if (!GetComponent<Raycast_Radar_Script>().modo_simulacao.isOn || GetComponent<Ajuste_Simulacao>().play)
        {
            alvo_list = GetComponent<AIS_Script>().alvo_list;          

            if (alvo_list.Count > 0)
            {
                
                // The target list can shrink between frames, so an index past its end is wrapped
                // back to the start first.
                if (alvo_atual >= alvo_list.Count) { alvo_atual = 0; }

                // A target with no related ship, or one not marked valid, is skipped at once
                // without waiting for the timer, so the next frame checks the next target.
                if (alvo_list[alvo_atual].GetComponent<Click_Alvo_Script>().navio_relacionado != null && alvo_list[alvo_atual].GetComponent<Click_Alvo_Script>().alvo_valido)
                {
                    // At most one TLL per second; the index only advances after a sentence is
                    // sent.
                    if (DateTime.Now.Subtract(tempo_alvo).TotalSeconds > 1.0f)
                    {
                        string alvo = gerar_TLL(alvo_list[alvo_atual].GetComponent<Click_Alvo_Script>().navio_relacionado, alvo_list[alvo_atual].GetComponent<Click_Alvo_Script>().nome_txt.text);
                        tempo_alvo = DateTime.Now;
                        GetComponent<Server>().msgs_a_enviar.Add(alvo);
                        alvo_atual++;
                    }
                }
                else
                {
                    alvo_atual++;
                }
            }
        }

        // Own-ship and NPC AIS traffic is produced only while `play` is set.
        if (GetComponent<Ajuste_Simulacao>().play)
        {

            
            // Own-ship position (type 1) goes out as VDO after more than 1 s, and static data
            // (type 5) after more than 10 s.
            if (DateTime.Now.Subtract(tempo_vdo_1).TotalSeconds > 1.0f)
            {

                string tipo1 = gerar_AIS_Tipo1(ownship, true);
                tempo_vdo_1 = DateTime.Now;

                GetComponent<Server>().msgs_a_enviar.Add(tipo1);

            }

            if (DateTime.Now.Subtract(tempo_vdo_5).TotalSeconds > 10.0f)
            {

                string tipo5 = gerar_AIS_Tipo5(ownship, true);
                tempo_vdo_5 = DateTime.Now;

                GetComponent<Server>().msgs_a_enviar.Add(tipo5);

            }

            // NPC ships are read again each frame, so ships added or removed are picked up by the
            // next pass.
            navio_list = GetComponent<Geolocalidade_Script>().navios_npc;

            if (navio_list.Count > 0)
            {
                if (navio_atual_1 >= navio_list.Count) { navio_atual_1 = 0; }
                if (navio_atual_5 >= navio_list.Count) { navio_atual_5 = 0; }

                if (navio_list[navio_atual_1].GetComponent<Ship_Script>().ais_existe)
                {
                    // The interval uses integer division: with `tempo_vdm` 10 and 4 ships it is 2
                    // s, with 3 ships it is 3 s, and with more than 10 ships it is 0, so a ship is
                    // sent on every frame. A ship with AIS but an empty position text keeps the
                    // index on it until the text is filled.
                    if (DateTime.Now.Subtract(tempo_vdm_1).TotalSeconds > (tempo_vdm / navio_list.Count) && navio_list[navio_atual_1].GetComponent<Ship_Script>().lat_long_graus_txt != "")
                    {

                        string tipo1 = gerar_AIS_Tipo1(navio_list[navio_atual_1], false);
                        tempo_vdm_1 = DateTime.Now;
                        navio_atual_1++;

                        GetComponent<Server>().msgs_a_enviar.Add(tipo1);

                    }
                }
                else
                {
                    // Ships without AIS are skipped one per frame without using up time.
                    navio_atual_1++;
                }


                if (navio_list[navio_atual_5].GetComponent<Ship_Script>().ais_existe)
                {
                    // Static data for NPC ships goes out for one ship every 6 s, whatever the
                    // number of ships.
                    if (DateTime.Now.Subtract(tempo_vdm_5).TotalSeconds > 6.0)
                    {
                        string tipo5 = gerar_AIS_Tipo5(navio_list[navio_atual_5], false);
                        tempo_vdm_5 = DateTime.Now;
                        navio_atual_5++;

                        GetComponent<Server>().msgs_a_enviar.Add(tipo5);

                        // The non-short-circuit `&` still yields true only when multiplayer is on
                        // and this instance is the server, which then adds a plain marker string
                        // after the type 5 message.
                        if (GetComponent<Multiplayer_script>().multiplayer_on & GetComponent<Multiplayer_script>().servidor)
                        {
                            GetComponent<Server>().msgs_a_enviar.Add("Multiplayer_On");
                        }
                    }
                }
                else
                {
                    navio_atual_5++;
                }
            }
        }

    }



    /// <summary>
    /// Builds a 168-bit type 1 position report for `navio` as one `!AIVDO` sentence (own ship) or
    /// one `!AIVDM` sentence, ending with checksum and CRLF. It parses `mmsi_txt` and the combined
    /// position text, so text that is not numeric makes `int.Parse`/`float.Parse` throw.
    /// </summary>
    public string gerar_AIS_Tipo1(GameObject navio, bool vdo)
    {
        string nmea = "";
        string nmea_hex = "";
        Ship_Script ss = navio.GetComponent<Ship_Script>();


        //Montagem NMEA

        //MMSI

        string MMSI = "";
        // `Convert.ToString(value, 2)` gives the bare binary digits, which are then left-padded
        // with zeros to the 30-bit field.
        MMSI = Convert.ToString(int.Parse(ss.mmsi_txt), 2);

        while (MMSI.Length < 30)
        {
            MMSI = "0" + MMSI;
        }


        // STATUS

        string STATUS = "";
        STATUS = Convert.ToString(int.Parse("0"), 2);
        while (STATUS.Length < 4)
        {
            STATUS = "0" + STATUS;
        }

        // ROT

        string ROT = "";
        // ROT is rounded to an integer. A negative value gives a 32-bit two's complement string
        // that the cut below trims to 8 bits: -5 becomes "11111011".
        ROT = Convert.ToString(int.Parse(ss.rot.ToString("#0")), 2);
        while (ROT.Length < 8)
        {
            ROT = "0" + ROT;
        }

        if (ROT.Length > 8)
        {
            ROT = ROT.Substring(ROT.Length - 8, 8);
        }


        // SOG

        string SOG = "";
        // SOG is in tenths of a knot: 12.3 → 123 → "0001111011".
        SOG = Convert.ToString(int.Parse((ss.sog*10).ToString("#0")), 2);
        while (SOG.Length < 10)
        {
            SOG = "0" + SOG;
        }

        

        // LAT

        string LAT = "";

        // The 28-bit field takes the number after the first 'º' and then after its first comma. If
        // that parse is outside ±180, the text is parsed again with '.' replaced by ','.
        if ((float.Parse(ss.lat_long_graus_txt.Split('º')[1].Split(',')[1])) > 180 || (float.Parse(ss.lat_long_graus_txt.Split('º')[1].Split(',')[1])) < -180)

        {
            LAT = Convert.ToString(Convert.ToInt32((float.Parse(ss.lat_long_graus_txt.Split('º')[1].Split(',')[1].Replace('.', ',')) * 600000f).ToString("#0")), 2);
        }
        else
        {
            // Degrees × 600000 gives units of 1/10000 minute: 1.5° → 900000.
            LAT = Convert.ToString(Convert.ToInt32((float.Parse(ss.lat_long_graus_txt.Split('º')[1].Split(',')[1]) * 600000f).ToString("#0")), 2);
        }
        while (LAT.Length < 28)
        {
            LAT = "0" + LAT;
        }

        // Negative positions come out as 32-bit two's complement, so keeping the last 28 bits
        // gives the field's two's complement form: -1 → 28 ones.
        if (LAT.Length > 28)
        {
            LAT = LAT.Substring(LAT.Length - 28, 28);
        }

        // LONG

        string LONG = "";
        // The 27-bit field takes the text before the first 'º', with the same ±180 reparse,
        // scaling and truncation as above.
        if ((float.Parse(ss.lat_long_graus_txt.Split('º')[0])) > 180 || (float.Parse(ss.lat_long_graus_txt.Split('º')[0])) < -180)
        {
            LONG = Convert.ToString(Convert.ToInt32((float.Parse(ss.lat_long_graus_txt.Split('º')[0].Replace('.', ',')) * 600000f).ToString("#0")), 2);
        }
        else
        {
            LONG = Convert.ToString(Convert.ToInt32((float.Parse(ss.lat_long_graus_txt.Split('º')[0]) * 600000f).ToString("#0")), 2);
        }
        while (LONG.Length < 27)
        {
            LONG = "0" + LONG;
        }

        if (LONG.Length > 27)
        {
            LONG = LONG.Substring(LONG.Length - 27, 27);
        }


        // COG

        string COG = "";
        // COG is in tenths of a degree: 245.7 → 2457.
        COG = Convert.ToString(int.Parse((ss.cog * 10).ToString("#0")), 2);
        while (COG.Length < 12)
        {
            COG = "0" + COG;
        }

        //HEADING

        string HEADING = "";
        HEADING = Convert.ToString(int.Parse(ss.hdg.ToString("#0")), 2);
        while (HEADING.Length < 9)
        {
            HEADING = "0" + HEADING;
        }


        // Widths 8+30+4+8+10+1+28+27+12+9+6+8+17 add up to 168 bits. The leading "000001" is
        // message type 1, and the fixed tail fills the remaining fields.
        nmea = "00000110" + MMSI + STATUS + ROT + SOG + "0" + LAT + LONG + COG + HEADING + "110101" + "00000000" + "00101111001000100";


        // Appending the int 0 to a string adds the character '0'; this pads only when the fields
        // came out shorter than 168 bits.
        while (nmea.Length < 168)
        {
            nmea += 0;
        }


        // 168 bits give 28 armoured characters.
        nmea_hex = Transformar_6bits(nmea);
        if (vdo)
        {
            nmea_hex = "!AIVDO,1,1,,A," + nmea_hex + ",0*";
        }

        else
        {
            nmea_hex = "!AIVDM,1,1,,A," + nmea_hex + ",0*";
        }

        // The sentence starts with '!', so `IndexOf('$')` is -1 and the seed is the '!' at index
        // 0. The loop then XORs '!' again, cancelling it, and leaves the XOR of every character
        // between '!' and '*'.
        byte checksum = Convert.ToByte(nmea_hex[nmea_hex.IndexOf('$') + 1]);
        for (int i = nmea_hex.IndexOf('$') + 1; i < nmea_hex.IndexOf('*'); i++)
        {
            checksum ^= Convert.ToByte(nmea_hex[i]);
        }
        nmea_hex = nmea_hex + checksum.ToString("X2")+ "\r\n"; //checksum


        return nmea_hex;
    }


    /// <summary>
    /// Builds a type 5 static and voyage message for `navio` as VDO or VDM. The call sign, ship
    /// type, ETA and destination are fixed values, the IMO number is random, and only the MMSI,
    /// name and dimensions come from `Ship_Script`.
    /// </summary>
    public string gerar_AIS_Tipo5(GameObject navio, bool vdo)
    {
        string nmea = "00010100";
        string nmea_hex = "";
        Ship_Script ss = navio.GetComponent<Ship_Script>();


        //Montagem NMEA

        //MMSI

        string MMSI = "";
        MMSI = Convert.ToString(int.Parse(ss.mmsi_txt), 2);

        while (MMSI.Length < 30)
        {
            MMSI = "0" + MMSI;
        }

        nmea += MMSI;
        
        // Identificação do AIS

        nmea += "00"; //2 bits

        // IMO

        string IMO = "";
        // A new random 7-digit IMO number is drawn on every call, so the value changes between
        // broadcasts of the same ship.
        IMO = Convert.ToString(UnityEngine.Random.RandomRange(9000000, 9999999), 2);
        while (IMO.Length < 30)
        {
            IMO = "0" + IMO;
        }

        nmea += IMO;

        
        // Indicativo de Chamada

        string CHAMADA = "";
        // Six letters give 36 bits. One "100000" (value 32) group is prepended to reach the 42-bit
        // field, so any fill goes before the text, not after it.
        CHAMADA = ascii_6bytes_to_hex("AAAAAA");
        while (CHAMADA.Length < 42) // @@@@@@@
        {
            CHAMADA = "100000" + CHAMADA;
        }

        nmea += CHAMADA;


        // Nome do Navio

        string NOME = "";

        

        // Names are cut to 20 characters (120 bits). Characters missing from the 6-bit table add
        // no bits, and the gap is filled by prepended "100000" groups.
        if (ss.nome.Length > 20)
        {
             NOME = ascii_6bytes_to_hex(ss.nome.Substring(0,20));
        }

        else
        {
            NOME = ascii_6bytes_to_hex(ss.nome);
        }

        while (NOME.Length < 120)
        {
            NOME = "100000" + NOME;
        }

        nmea += NOME;



        // Tipo do Navio

        string TIPO = "";
        TIPO = Convert.ToString(int.Parse("0"), 2);
        while (TIPO.Length < 8)
        {
            TIPO = "0" + TIPO;
        }

        nmea += TIPO;

        // Calado e Posição do Sensor AIS

        string DIM_C = "";
        string DIM_D = "";
        string DIM_E = "";
        string DIM_B = "";

        // The ship's length and beam are each split in half between the two sides. Length 200 →
        // 100 → "001100100" in 9 bits; values that do not fit are not cut.
        DIM_C = Convert.ToString(int.Parse((ss.comprimento/2).ToString("#0")), 2);
        while (DIM_C.Length < 9)
        {
            DIM_C = "0" + DIM_C;
        }

        DIM_D = Convert.ToString(int.Parse((ss.comprimento / 2).ToString("#0")), 2);
        while (DIM_D.Length < 9)
        {
            DIM_D = "0" + DIM_D;
        }

        DIM_E = Convert.ToString(int.Parse((ss.largura / 2).ToString("#0")), 2);
        while (DIM_E.Length < 6)
        {
            DIM_E = "0" + DIM_E;
        }

        DIM_B = Convert.ToString(int.Parse((ss.largura / 2).ToString("#0")), 2);
        while (DIM_B.Length < 6)
        {
            DIM_B = "0" + DIM_B;
        }

        nmea += DIM_C+ DIM_D+ DIM_E+ DIM_B;


        // Tipo de Posicionamento

        nmea += "0000"; //4 bits


        // Hora Estimada

        string ETA = "";
        

        // ETA is built as month, day, hour, minute, each equal to 1. The cumulative widths 4, 9,
        // 14 and 20 correspond to fields of 4, 5, 5 and 6 bits; each field is padded at its own
        // start.
        ETA += Convert.ToString(int.Parse("01"), 2);
        while (ETA.Length < 4)
        {
            ETA = "0" + ETA;
        }

        if (ETA.Length > 4)
        {
            ETA = ETA.Substring(ETA.Length - 4, 4);
        }

        // After the month, "0001" + "1" = "00011" gets zeros inserted at position 4 until it is 9
        // long: "000100001".
        ETA += Convert.ToString(int.Parse("01"), 2);
        while (ETA.Length < 9)
        {
            ETA = ETA.Insert(4, "0");
        }

        if (ETA.Length > 9)
        {
            ETA = ETA.Substring(ETA.Length - 9, 9);
        }

        ETA += Convert.ToString(int.Parse("01"), 2);
        while (ETA.Length < 14)
        {
            ETA = ETA.Insert(9, "0");
        }

        if (ETA.Length > 14)
        {
            ETA = ETA.Substring(ETA.Length - 14, 14);
        }


        ETA += Convert.ToString(int.Parse("01"), 2);
        while (ETA.Length < 20)
        {
            ETA = ETA.Insert(14, "0");
        }

        if (ETA.Length > 20)
        {
            ETA = ETA.Substring(ETA.Length - 20, 20);
        }


        nmea += ETA;

        // Rota
        nmea += "00000000"; //8 bits 


        // Destino

        string DESTINO = "";

        // The destination literal has 14 characters, so it never takes the cut branch. Its 84 bits
        // get six "100000" groups prepended to reach 120.
        if ("RIO DE JANEIRO".Length > 20)
        {
            DESTINO = ascii_6bytes_to_hex("RIO DE JANEIRO".Substring(0, 20));
        }

        else
        {
            DESTINO = ascii_6bytes_to_hex("RIO DE JANEIRO");
        }

        while (DESTINO.Length < 120)
        {
            DESTINO = "100000" + DESTINO;
        }

        nmea += DESTINO;

        // tudo 0 e padrões
        nmea += "0000";


        // The fields total 426 bits, a multiple of 6, which `Transformar_6bits` needs; they encode
        // to 71 characters.
        nmea_hex = Transformar_6bits(nmea);

        if (vdo)
        {
            nmea_hex = "!AIVDO,1,1,,A," + nmea_hex + ",0*";
        }

        else
        {
            nmea_hex = "!AIVDM,1,1,,A," + nmea_hex + ",0*";
        }

        // The same '!'-cancelling XOR as in the type 1 builder.
        byte checksum = Convert.ToByte(nmea_hex[nmea_hex.IndexOf('$') + 1]);
        for (int i = nmea_hex.IndexOf('$') + 1; i < nmea_hex.IndexOf('*'); i++)
        {
            checksum ^= Convert.ToByte(nmea_hex[i]);
        }
        nmea_hex = nmea_hex + checksum.ToString("X2") + "\r\n"; //checksum


        return nmea_hex;
    }


    /// <summary>
    /// Maps each 6-bit group to an AIS armoured character: values 0–39 add 48 ('0'..'W'), and 40–63
    /// add 56 ('`'..'w'). Input whose length is not a multiple of 6 yields an empty string.
    /// </summary>
    string Transformar_6bits(string s)
    {
        string nmea_hex = "";
        int valor = 0, i = 0;
        
        if ((s.Length % 6) == 0)
        {
            for (i = 0; i < s.Length;)

            {

                valor = Convert.ToInt32(s.Substring(i,6),2);

                
                // For example, "101000" = 40 → 96 '`', and "000001" = 1 → 49 '1'.
                if (valor >= 40)
                {
                    valor = valor + 8 + 48;
                }
                else
                {
                    valor = valor + 48;
                }

                nmea_hex += (char)valor;
                i+=6;
            }
        }

        return nmea_hex;
    }

    /// <summary>
    /// Turns each pair of hex digits into 6 bits: the first digit (0–3) gives 2 bits and the second
    /// (0–F) gives 4, so "1A" → "011010". Input must have even length, and digits outside these
    /// ranges add nothing.
    /// </summary>
    string convert_hex_to_byte(string entrada)
    {
        string saida = "";


        for (int i = 0;i<entrada.Length;i+=2)
        {
            string temp = entrada[i].ToString();
            if (temp == "0")
            {saida += "00";}
            else if (temp == "1")
            { saida += "01"; }
            else if (temp == "2")
            { saida += "10"; }
            else if (temp == "3")
            { saida += "11"; }

            temp = entrada[i + 1].ToString();
            if (temp == "0")
            { saida += "0000"; }
            else if (temp == "1")
            { saida += "0001"; }
            else if (temp == "2")
            { saida += "0010"; }
            else if (temp == "3")
            { saida += "0011"; }
            else if (temp == "4")
            { saida += "0100"; }
            else if (temp == "5")
            { saida += "0101"; }
            else if (temp == "6")
            { saida += "0110"; }
            else if (temp == "7")
            { saida += "0111"; }
            else if (temp == "8")
            { saida += "1000"; }
            else if (temp == "9")
            { saida += "1001"; }
            else if (temp == "A")
            { saida += "1010"; }
            else if (temp == "B")
            { saida += "1011"; }
            else if (temp == "C")
            { saida += "1100"; }
            else if (temp == "D")
            { saida += "1101"; }
            else if (temp == "E")
            { saida += "1110"; }
            else if (temp == "F")
            { saida += "1111"; }
        }
        
        return saida;
    }

    /// <summary>
    /// Maps '@'..'_' to 00–1F and ' '..'?' to 20–3F as two hex digits per character, which
    /// `convert_hex_to_byte` then turns into 6 bits each. Lowercase and any other characters are
    /// dropped.
    /// </summary>
    string ascii_6bytes_to_hex(string entrada)
    {
        string saida = "";


        for (int i = 0; i < entrada.Length; i++)
        {
            string temp = entrada[i].ToString();
            if (temp == "@")
            { saida += "00"; }
            else if (temp == "A")
            { saida += "01"; }
            else if (temp == "B")
            { saida += "02"; }
            else if (temp == "C")
            { saida += "03"; }
            else if (temp == "D")
            { saida += "04"; }
            else if (temp == "E")
            { saida += "05"; }
            else if (temp == "F")
            { saida += "06"; }
            else if (temp == "G")
            { saida += "07"; }
            else if (temp == "H")
            { saida += "08"; }
            else if (temp == "I")
            { saida += "09"; }
            else if (temp == "J")
            { saida += "0A"; }

            else if (temp == "K")
            { saida += "0B"; }
            else if (temp == "L")
            { saida += "0C"; }
            else if (temp == "M")
            { saida += "0D"; }
            else if (temp == "N")
            { saida += "0E"; }
            else if (temp == "O")
            { saida += "0F"; }
            else if (temp == "P")
            { saida += "10"; }
            else if (temp == "Q")
            { saida += "11"; }
            else if (temp == "R")
            { saida += "12"; }
            else if (temp == "S")
            { saida += "13"; }
            else if (temp == "T")
            { saida += "14"; }

            else if (temp == "U")
            { saida += "15"; }
            else if (temp == "V")
            { saida += "16"; }
            else if (temp == "W")
            { saida += "17"; }
            else if (temp == "X")
            { saida += "18"; }
            else if (temp == "Y")
            { saida += "19"; }
            else if (temp == "Z")
            { saida += "1A"; }
            else if (temp == "[")
            { saida += "1B"; }
            else if (temp == "\\")
            { saida += "1C"; }
            else if (temp == "]")
            { saida += "1D"; }
            else if (temp == "^")
            { saida += "1E"; }
            else if (temp == "_")
            { saida += "1F"; }

            else if (temp == " ")
            { saida += "20"; }
            else if (temp == "!")
            { saida += "21"; }
            else if (temp == "\"")
            { saida += "22"; }
            else if (temp == "#")
            { saida += "23"; }
            else if (temp == "$")
            { saida += "24"; }
            else if (temp == "%")
            { saida += "25"; }
            else if (temp == "&")
            { saida += "26"; }
            else if (temp == "'")
            { saida += "27"; }
            else if (temp == "(")
            { saida += "28"; }
            else if (temp == ")")
            { saida += "29"; }
            else if (temp == "*")
            { saida += "2A"; }

            else if (temp == "+")
            { saida += "2B"; }
            else if (temp == ",")
            { saida += "2C"; }
            else if (temp == "-")
            { saida += "2D"; }
            else if (temp == ".")
            { saida += "2E"; }
            else if (temp == "/")
            { saida += "2F"; }
            else if (temp == "0")
            { saida += "30"; }
            else if (temp == "1")
            { saida += "31"; }
            else if (temp == "2")
            { saida += "32"; }
            else if (temp == "3")
            { saida += "33"; }
            else if (temp == "4")
            { saida += "34"; }

            else if (temp == "5")
            { saida += "35"; }
            else if (temp == "6")
            { saida += "36"; }
            else if (temp == "7")
            { saida += "37"; }
            else if (temp == "8")
            { saida += "38"; }
            else if (temp == "9")
            { saida += "39"; }
            else if (temp == ":")
            { saida += "3A"; }
            else if (temp == ";")
            { saida += "3B"; }
            else if (temp == "<")
            { saida += "3C"; }
            else if (temp == "=")
            { saida += "3D"; }
            else if (temp == ">")
            { saida += "3E"; }
            else if (temp == "?")
            { saida += "3F"; }
        }

        return convert_hex_to_byte(saida);
    }

    /// <summary>
    /// Builds a `$RATTM` tracked-target sentence with the target's distance and bearing relative to
    /// the own ship, plus its speed and course, and logs it.
    /// </summary>
    string gerar_TTM(GameObject alvo, string id)
    {
        string TTM = "$RATTM," + id + ","; //TTM, ID do alvo

        // Dividing by 1852 (metres per nautical mile) gives nautical miles when scene units are
        // metres.
        float distancia = Vector3.Distance(alvo.transform.position, ownship.transform.position) / 1852f;
        // Placing `reference` on the target and turning it toward the own ship makes its yaw the
        // bearing from the target to the own ship.
        reference.transform.position = alvo.transform.position;
        reference.transform.LookAt(ownship.transform.position);
        float bearing = reference.transform.eulerAngles.y;

        float speed = alvo.GetComponent<Ship_Script>().sog;
        float course = alvo.GetComponent<Ship_Script>().cog;

        // Decimal commas from the current culture are swapped for dots because NMEA fields use
        // '.'.
        TTM += distancia.ToString("#0.0").Replace(",", ".") + "," + bearing.ToString("#0.0").Replace(",", ".") + ",T," + speed.ToString("#0.0").Replace(",", ".") + "," + course.ToString("#0.0").Replace(",", ".") + ",T,0.0,0.0,N,,Q,," + DateTime.Now.ToString("HHmmss.ffT") + ",M,*";
        // The seed is '$' at index 0, and the loop XORs '$' again, cancelling it. The result is
        // the XOR of the characters between '$' and '*'.
        byte checksum = Convert.ToByte(TTM[TTM.IndexOf('$')]);
        for (int i = TTM.IndexOf('$'); i < TTM.IndexOf('*'); i++)
        {
            checksum ^= Convert.ToByte(TTM[i]);
        }
        TTM = TTM + checksum.ToString("X2") + "\r\n"; //checksum
        Debug.Log(TTM);
        return TTM;
    }

    /// <summary>
    /// Builds a `$RATLL` target position sentence in ddmm.mmm form from the target ship's latitude
    /// and longitude texts, which are split on 'º' and '\''.
    /// </summary>
    string gerar_TLL(GameObject alvo, string id)
    {
       
        string TLL = "$RATLL," + id + ",";
       
        // Minus signs are removed because the hemispheres are written as fixed letters below.
        string lat_alvo = alvo.GetComponent<Ship_Script>().lat_txt.Replace("-","");
        string long_alvo = alvo.GetComponent<Ship_Script>().long_txt.Replace("-", "");
        
        float graus_lat = float.Parse(lat_alvo.Split('º')[0]);
       // Degrees × 100 plus minutes makes ddmm.mmm: 22º 54.5' → 2200 + 54.5 = 2254.5.
       graus_lat *= 100;

        float graus_long = float.Parse(long_alvo.Split('º')[0]);
        graus_long *= 100;

        float minutos_lat = 0;

        // The library check picks whether the minutes text is normalised to ',' or '.' before
        // `float.Parse`.
        if (Biblioteca_VDE.Biblioteca_Utilidades.verificar_separador())
        {
            minutos_lat = float.Parse(lat_alvo.Split('º')[1].Split('\'')[0].Replace(".", ","));
        }
        else
        {
            minutos_lat = float.Parse(lat_alvo.Split('º')[1].Split('\'')[0].Replace(",", "."));
        }

        float minutos_long = 0;

        if (Biblioteca_VDE.Biblioteca_Utilidades.verificar_separador())
        {
            minutos_long = float.Parse(long_alvo.Split('º')[1].Split('\'')[0].Replace(".", ","));
        }
        else
        {
            minutos_long = float.Parse(long_alvo.Split('º')[1].Split('\'')[0].Replace(",", "."));
        }

       graus_lat += minutos_lat;
       graus_long += minutos_long;
        

        // Latitude is always tagged S and longitude W. A "0" is prepended to longitude: 43º 10.2'
        // → "04310.200".
        TLL += graus_lat.ToString("#0.000").Replace(",", ".") + ",S,0" + graus_long.ToString("#0.000").Replace(",", ".") + ",W,ARP," + DateTime.Now.ToString("HHmmss.ffT") + ",,*";
        byte checksum = Convert.ToByte(TLL[TLL.IndexOf('$')]);
        for (int i = TLL.IndexOf('$'); i < TLL.IndexOf('*'); i++)
        {
            checksum ^= Convert.ToByte(TLL[i]);
        }
        TLL = TLL + checksum.ToString("X2") + "\r\n"; //checksum
        return TLL;
    }

   

}
