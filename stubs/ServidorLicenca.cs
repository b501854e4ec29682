// Stand-in written for this project: replaces the licence server that MACValidator asks (verificar_mac.php).
// A tiny HTTP listener on 127.0.0.1 that always refuses: whatever address it is asked about, its answer's
// status is "Inativo", never "Ativo", so the program runs its trial as it does without a licence.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class ServidorLicenca
{
    static string url;

    /// <summary>Starts the listener once (on a free port) and gives the address for MACValidator.urlBase.</summary>
    public static string Iniciar()
    {
        if (url != null) return url;
        TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        HttpListener ouvinte = new HttpListener();
        ouvinte.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        ouvinte.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext pedido = ouvinte.GetContext();
                // The same flat JSON object MACValidator parses into RespostaServidor
                byte[] resposta = Encoding.UTF8.GetBytes("{\"status\":\"Inativo\",\"mac\":\"" + pedido.Request.QueryString["mac"] + "\",\"descricao\":\"\",\"mensagem\":\"MAC sem licença\"}");
                pedido.Response.ContentType = "application/json";
                pedido.Response.OutputStream.Write(resposta, 0, resposta.Length);
                pedido.Response.Close();
            }
        }) { IsBackground = true }.Start();
        url = "http://127.0.0.1:" + porta + "/verificar_mac.php";
        return url;
    }
}
