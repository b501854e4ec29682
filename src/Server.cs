using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// Servidor TCP da estação (outros radares, plotter). A cada frame envia a todos os clientes as
/// mensagens enfileiradas em msgs_a_enviar e guarda em ultima_msg o último texto que eles enviaram.
/// </summary>
public class Server : MonoBehaviour
{
    public string ipAdress;
    public int port;

    public List<string> msgs_a_enviar = new List<string>();
    public string ultima_msg = "";

    private TcpListener servidor;
    private List<TcpClient> clientes = new List<TcpClient>();

    public void start_server()
    {
        // Reiniciar sem fechar antes deixaria a porta ocupada
        fechar_servidor();
        try
        {
            servidor = new TcpListener(IPAddress.Parse(ipAdress), port);
            servidor.Start();
        }
        catch (Exception e)
        {
            servidor = null;
            Debug.Log("Server error: " + e);
        }
    }

    void Update()
    {
        // Sem servidor a fila é descartada, para não crescer enquanto ninguém escuta
        if (servidor == null)
        {
            msgs_a_enviar.Clear();
            return;
        }

        // Aceita sem bloquear os clientes que chegaram desde o último frame
        while (servidor.Pending())
        {
            clientes.Add(servidor.AcceptTcpClient());
        }

        // As sentenças NMEA já terminam em CR LF; as outras ("Multiplayer_On") ganham o seu
        string texto = "";
        for (int i = 0; i < msgs_a_enviar.Count; i++)
        {
            texto += msgs_a_enviar[i].EndsWith("\n") ? msgs_a_enviar[i] : msgs_a_enviar[i] + "\r\n";
        }
        msgs_a_enviar.Clear();
        byte[] dados = Encoding.UTF8.GetBytes(texto);

        string recebido = "";
        for (int i = clientes.Count - 1; i >= 0; i--)
        {
            Socket cliente = clientes[i].Client;
            try
            {
                // Pronto para leitura sem nada a ler: o cliente fechou a conexão
                if (cliente.Poll(0, SelectMode.SelectRead) && cliente.Available == 0)
                {
                    throw new SocketException();
                }
                if (cliente.Available > 0)
                {
                    byte[] buffer = new byte[cliente.Available];
                    int lidos = cliente.Receive(buffer);
                    recebido += Encoding.UTF8.GetString(buffer, 0, lidos);
                }
                if (dados.Length > 0)
                {
                    cliente.Send(dados);
                }
            }
            catch
            {
                clientes[i].Close();
                clientes.RemoveAt(i);
            }
        }
        if (recebido != "")
        {
            ultima_msg = recebido;
        }
    }

    // A Unity destrói os objetos da cena velha ao carregar outra (reset_radar): a porta fica livre
    void OnDestroy()
    {
        fechar_servidor();
    }

    public void fechar_servidor()
    {
        for (int i = 0; i < clientes.Count; i++)
        {
            clientes[i].Close();
        }
        clientes.Clear();
        if (servidor != null)
        {
            servidor.Stop();
            servidor = null;
        }
    }
}
