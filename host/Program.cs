using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// O início: monta a cena numa pasta de trabalho, roda os quadros em tempo real e executa os comandos
/// digitados (um por linha e por quadro) no lugar da interface da Unity; o README.md lista os comandos.
/// </summary>
public static class Program
{
    const BindingFlags membros = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;
    // Entradas que duram mais de um quadro: soltar a tecla ou o botão no quadro seguinte
    static readonly Queue<Action> acoes = new Queue<Action>();
    static int espera;

    // A entrada padrão passa por esta fila: leem dela os comandos e o diálogo de arquivo (Crosstales.FB)
    sealed class Entrada : TextReader
    {
        public readonly BlockingCollection<string> linhas = new BlockingCollection<string>();
        public override string ReadLine() => linhas.TryTake(out string l, -1) ? l : null;
    }

    public static void Main()
    {
        Cena.Pasta(Path.Combine(Path.GetTempPath(), "radar"));
        Cena.Montar();
        Entrada entrada = new Entrada();
        TextReader teclado = Console.In;
        Console.SetIn(entrada);
        new Thread(() =>
        {
            string l;
            while ((l = teclado.ReadLine()) != null) entrada.linhas.Add(l);
            entrada.linhas.CompleteAdding();
        }) { IsBackground = true }.Start();
        Stopwatch relogio = Stopwatch.StartNew();
        double anterior = 0;
        while (!HostLoop.QuitRequested)
        {
            double agora = relogio.Elapsed.TotalSeconds;
            // Como o maximumDeltaTime da Unity (1/3 s): um quadro lento não vira uma avalanche de passos fixos
            HostLoop.Step((float)Math.Min(agora - anterior, 1 / 3.0));
            anterior = agora;
            // Os comandos vêm depois do primeiro quadro, que roda o Start de todos os scripts
            if (!Acao() && entrada.linhas.TryTake(out string linha))
            {
                try { string saida = Executar(linha); if (saida != null) Console.WriteLine(saida); }
                catch (Exception e) { Console.WriteLine("erro: " + (e.InnerException ?? e).Message); }
            }
            Thread.Sleep(Math.Max(0, 16 - (int)((relogio.Elapsed.TotalSeconds - agora) * 1000)));
        }
        Sair();
    }

    // A thread de persistência da Raycast_Radar_Script só para quando a cena é destruída: o processo sai por Environment.Exit
    static void Sair()
    {
        HostLoop.SendQuit();
        Environment.Exit(0);
    }

    /// <summary>Depois de cada quadro: faz a ação pendente ou conta a espera de "frames"; true enquanto houver.</summary>
    public static bool Acao()
    {
        if (acoes.Count > 0) { acoes.Dequeue()(); return true; }
        if (espera > 0) { espera--; return true; }
        return false;
    }

    /// <summary>Executa um comando digitado; devolve o que ele imprime (ou null).</summary>
    public static string Executar(string linha)
    {
        string[] p = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0) return null;
        GameObject manager = GameObject.FindGameObjectWithTag("Manager");
        switch (p[0])
        {
            case "call":
                // Um handler de um script do Manager; argumentos que faltam são "" (carregar_npc abre o diálogo)
                Component c = Componente(manager, p[1]);
                MethodInfo m = c.GetType().GetMethods().First(x => x.Name == p[2] && x.GetParameters().Length >= p.Length - 3);
                object[] args = m.GetParameters().Select((q, i) => Convert.ChangeType(i + 3 < p.Length ? p[i + 3] : "", q.ParameterType, inv)).ToArray();
                return m.Invoke(c, args)?.ToString();
            case "set":
            {
                string[] caminho = p[1].Split('.');
                object dono = Seguir(manager, caminho, caminho.Length - 1);
                string valor = linha.Substring(linha.IndexOf(p[1]) + p[1].Length).Trim();
                switch (Membro(dono, caminho[^1]))
                {
                    case Slider s: s.value = float.Parse(valor, inv); break;
                    case Toggle t: t.isOn = bool.Parse(valor); break;
                    case TMP_Dropdown d: d.value = int.Parse(valor); break;
                    case TMP_InputField i: i.text = valor; i.onEndEdit.Invoke(valor); break;
                    default:
                        FieldInfo f = dono.GetType().GetField(caminho[^1], membros);
                        if (f != null) f.SetValue(dono, Convert.ChangeType(valor, f.FieldType, inv));
                        else { PropertyInfo pr = dono.GetType().GetProperty(caminho[^1], membros); pr.SetValue(dono, Convert.ChangeType(valor, pr.PropertyType, inv)); }
                        break;
                }
                return null;
            }
            case "get":
            {
                string[] caminho = p[1].Split('.');
                return Texto(Seguir(manager, caminho, caminho.Length));
            }
            case "mouse": HostInput.mousePosition = new Vector3(float.Parse(p[1], inv), float.Parse(p[2], inv), 0); return null;
            case "click":
                int b = p.Length > 1 ? int.Parse(p[1]) : 0;
                HostInput.MouseDown(b);
                acoes.Enqueue(() => HostInput.MouseUp(b));
                return null;
            case "dclick":
                HostInput.MouseDown(0);
                acoes.Enqueue(() => { HostInput.MouseUp(0); HostInput.MouseDown(0); });
                acoes.Enqueue(() => HostInput.MouseUp(0));
                return null;
            case "mousedown": HostInput.MouseDown(int.Parse(p[1])); return null;
            case "mouseup": HostInput.MouseUp(int.Parse(p[1])); return null;
            case "scroll": HostInput.scroll = float.Parse(p[1], inv); return null;
            case "press":
                // Um botão da UI pelo nome do seu objeto (os botões de navio e de rota do editor)
                string nome = linha.Substring(p[0].Length).Trim();
                UnityEngine.Object.FindObjectsOfType<Button>().First(x => x.name == nome).onClick.Invoke();
                return null;
            case "key":
                KeyCode k = Enum.Parse<KeyCode>(p[1]);
                HostInput.KeyDown(k);
                acoes.Enqueue(() => HostInput.KeyUp(k));
                return null;
            case "keydown": HostInput.KeyDown(Enum.Parse<KeyCode>(p[1])); return null;
            case "keyup": HostInput.KeyUp(Enum.Parse<KeyCode>(p[1])); return null;
            case "frames": espera = int.Parse(p[1]); return null;
            case "png": Png(manager.GetComponent<Raycast_Radar_Script>(), p[1]); return null;
            case "quit": Sair(); return null;
            default: return "comando desconhecido: " + p[0];
        }
    }

    // "Script.campo.campo…": um componente do Manager, depois campos ou propriedades; depois de um
    // GameObject, também um componente pelo nome do tipo
    static object Seguir(GameObject manager, string[] caminho, int n)
    {
        object o = Componente(manager, caminho[0]);
        for (int i = 1; i < n; i++) o = o is GameObject g && Componente(g, caminho[i]) is Component c ? c : Membro(o, caminho[i]);
        return o;
    }

    static Component Componente(GameObject g, string tipo) => g.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType().Name == tipo);

    static object Membro(object o, string nome)
    {
        FieldInfo f = o.GetType().GetField(nome, membros);
        return f != null ? f.GetValue(o) : o.GetType().GetProperty(nome, membros).GetValue(o);
    }

    static string Texto(object v)
    {
        switch (v)
        {
            case TMP_Text t: return t.text;
            case TMP_InputField i: return i.text;
            case Slider s: return s.value.ToString(inv);
            case Toggle t: return t.isOn.ToString();
            case TMP_Dropdown d: return d.value + (d.value < d.options.Count ? " " + d.options[d.value].text : "");
            case GameObject g: return g.name + (g.activeSelf ? " ativo" : " inativo");
            case string s: return s;
            case ICollection l: return l.Count.ToString();
            case IFormattable f: return f.ToString(null, inv);
            default: return v == null ? "null" : v.ToString();
        }
    }

    // A imagem do radar (a textura de fundo) sobre a cor de fundo da câmera, norte para cima, num PNG RGB
    static void Png(Raycast_Radar_Script radar, string caminho)
    {
        Texture2D tex = (Texture2D)radar.fundo.material.mainTexture;
        Color32[] px = tex.GetPixels32();
        Color32 fundo = radar.main_camera.backgroundColor;
        MemoryStream linhas = new MemoryStream();
        for (int y = tex.height - 1; y >= 0; y--)
        {
            linhas.WriteByte(0);
            for (int x = 0; x < tex.width; x++)
            {
                Color32 c = px[y * tex.width + x];
                linhas.WriteByte((byte)((c.r * c.a + fundo.r * (255 - c.a)) / 255));
                linhas.WriteByte((byte)((c.g * c.a + fundo.g * (255 - c.a)) / 255));
                linhas.WriteByte((byte)((c.b * c.a + fundo.b * (255 - c.a)) / 255));
            }
        }
        MemoryStream z = new MemoryStream();
        using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) linhas.WriteTo(zs);
        byte[] cabecalho = new byte[13];
        cabecalho[3] = (byte)tex.width; cabecalho[2] = (byte)(tex.width >> 8);
        cabecalho[7] = (byte)tex.height; cabecalho[6] = (byte)(tex.height >> 8);
        cabecalho[8] = 8; cabecalho[9] = 2;
        using FileStream arquivo = File.Create(caminho);
        arquivo.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Bloco(arquivo, "IHDR", cabecalho);
        Bloco(arquivo, "IDAT", z.ToArray());
        Bloco(arquivo, "IEND", new byte[0]);
    }

    static void Bloco(Stream s, string tipo, byte[] dados)
    {
        byte[] b = System.Text.Encoding.ASCII.GetBytes(tipo).Concat(dados).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte x in b)
        {
            crc ^= x;
            for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
        }
        crc = ~crc;
        s.Write(new[] { (byte)(dados.Length >> 24), (byte)(dados.Length >> 16), (byte)(dados.Length >> 8), (byte)dados.Length });
        s.Write(b);
        s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
    }
}
