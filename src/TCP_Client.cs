/*
 * Keeps one line-based TCP connection for the scene. Start connects only when Host is not empty.
 * setupSocket opens the stream and starts the read_socket coroutine, which calls readSocket every
 * other frame while socketReady stays true and leaves the latest text in msg. Update copies
 * socketReady into usando_cliente, sends a fixed status line every 30 seconds and drains
 * msgs_a_enviar one entry at a time. socketReady is the shared gate: writeSocket, readSocket and
 * closeSocket all return early while it is false.
 */
using System.Net.Sockets;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




public class TCP_Client : MonoBehaviour
{
	internal Boolean socketReady;
	private TcpClient mySocket;
	private NetworkStream theStream;
	private StreamWriter theWriter;
	private StreamReader theReader;
	public bool usando_cliente;


	public String Host = "127.0.0.1";
	public Int32 Port = 3001;
	public String msg;
	public String msg_anterior;
	public string enviado;

	public List<string> msgs_a_enviar = new List<string>();

	// Variaveis para controle de tempo
	DateTime inicio;
	DateTime atual;
	DateTime tempo_msg;

	void Start()
	{
		inicio = DateTime.Now;
		tempo_msg = DateTime.Now;
		if(Host != "")
		{
			setupSocket();
		}
	}

	void Update()
	{
		usando_cliente = socketReady;
		// enviado holds the last line written, with "\r\n" appended, so the connection closes
		// right after any sent message containing "Fechar".
		if( enviado.Contains("Fechar"))
		{
			closeSocket();
			enviado = "";
		}
		if(DateTime.Now.Subtract(inicio).TotalSeconds > 30)
		{
			writeSocket("Radar XBRS ON");
			inicio = DateTime.Now;
		}
		if(msgs_a_enviar.Count >0)
		{
			// Queued messages go out oldest first, at most one per frame and one per 0.15 s; three
			// queued items take at least about 0.45 s.
			if(DateTime.Now.Subtract(tempo_msg).TotalSeconds > 0.15f)
			{
				writeSocket(msgs_a_enviar[0]);
				msgs_a_enviar.Remove(msgs_a_enviar[0]);
				tempo_msg = DateTime.Now;
			}
		}

	}

	IEnumerator read_socket ()
	{
		while(socketReady == true)
		{
			atual = DateTime.Now;
			yield return 0;
			try
			{
				readSocket();
			}
			catch
			{
				socketReady = false;
				usando_cliente = false;
				closeSocket();
			}
			
			yield return 0;

			usando_cliente = true;
		}	
	}

	public void setupSocket()
	{
		try
		{
			mySocket = new TcpClient(Host, Port);
			theStream = mySocket.GetStream();

			// With 5 ms timeouts a read with no data fails almost at once; readSocket's empty
			// catch absorbs it and returns the previous msg.
			theStream.ReadTimeout = 5;
			theStream.WriteTimeout = 5;

			theWriter = new StreamWriter(theStream);
			theReader = new StreamReader(theStream);
			socketReady = true;
			usando_cliente = true;

			StartCoroutine("read_socket");


		}
		catch (Exception e)
		{
			socketReady = false;
			usando_cliente = false;
			Debug.Log("Socket error: " + e);
		}
	}
	public void writeSocket(string theLine)
	{
		if (!socketReady)
			return;
		try{
			string tmpString = theLine + "\r\n";
			theWriter.Write(tmpString);
			theWriter.Flush();
			enviado = tmpString;
		}
		catch{
			usando_cliente = false;
			socketReady = false;
		}
	}
	
	public string readSocket()
	{
		if (!socketReady)
			return "";
		try{
			if (theStream.CanRead)
			{
				char[] buffer = new char[50000];
				// A count of zero ends the stream; the socket is closed and msg becomes an empty
				// string.
				int lidos = theReader.Read(buffer, 0, buffer.Length);
				// Nada lido: o servidor fechou a conexao
				if (lidos == 0)
				{
					closeSocket();
				}
				msg = new string(buffer, 0, lidos);
			}
		}catch{

		}
		return msg;
	}

	public void closeSocket()
	{
		if (!socketReady)
		return;
		theWriter.Close();
		theReader.Close();
		mySocket.Close();
		socketReady = false;
		usando_cliente = false;
	}



	public void config_ip (string ip_str)
	{
		Host = ip_str;	
	}

	/// <summary>
	/// An empty string keeps the current port; Host and Port only take effect on the next
	/// setupSocket.
	/// </summary>
	public void config_port (string port_str)
	{
		if(port_str != "")
		{
			Port = Int32.Parse(port_str);	
		}
	}
}
