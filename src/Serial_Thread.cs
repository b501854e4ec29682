using System;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

/// <summary>
/// Lê o teclado Furuno pela porta serial (porta, ex. "COM3", da linha 6 do version.txt) numa thread
/// própria. O último pacote recebido, sem o CR LF, fica em leitura até o Teclado_Furuno o consumir.
/// </summary>
public class Serial_Thread : MonoBehaviour
{
    public string porta = "";
    public string leitura = "";

    private SerialPort serial;
    private Thread thread_leitura;
    private volatile bool lendo;

    // A porta fica aberta enquanto o componente está habilitado, com os parâmetros padrão dela
    void OnEnable()
    {
        try
        {
            serial = new SerialPort(porta);
            // O tempo limite deixa a thread ver que deve parar
            serial.ReadTimeout = 100;
            serial.Open();
            lendo = true;
            thread_leitura = new Thread(ler_porta);
            thread_leitura.IsBackground = true;
            thread_leitura.Start();
        }
        catch (Exception e)
        {
            serial = null;
            Debug.Log("Serial error: " + e);
        }
    }

    void ler_porta()
    {
        while (lendo)
        {
            try
            {
                leitura = serial.ReadLine().TrimEnd('\r');
            }
            catch (TimeoutException)
            {
            }
            catch
            {
                lendo = false;
            }
        }
    }

    void OnDisable()
    {
        fechar_porta();
    }

    void OnApplicationQuit()
    {
        fechar_porta();
    }

    void fechar_porta()
    {
        lendo = false;
        if (thread_leitura != null)
        {
            thread_leitura.Join();
            thread_leitura = null;
        }
        if (serial != null)
        {
            serial.Close();
            serial = null;
        }
    }
}
