/*
 * Checks whether this machine is licensed. It reads the hardware address of the first active
 * network adapter and sends it to a web endpoint. ValidarMAC drives the flow: ObterMACAddress
 * builds an uppercase hex string, VerificarMACNoServidor sends it in a blocking GET, and ParseJSON
 * pulls flat key/value fields from the reply into a RespostaServidor. Every failure is logged and
 * returned as false, including no adapter, HTTP errors, timeouts and parse errors. Callers get
 * true only when the reply's status is Ativo.
 */
using UnityEngine;
using System.Net;
using System.IO;
using System.Text;
using System.Linq;

public class MACValidator : MonoBehaviour
{
    // URL do seu servidor PHP (ajustar conforme sua configuração)
    public string urlBase = "https://licencas.example/verificar_mac.php";
    
    /// <summary>
    /// Set by ValidarMAC on each call; it stays empty until then, or when no address could be read.
    /// </summary>
    private string macAddress = "";

    void Start()
    {
    }

    /// <summary>
    /// Obtém o MAC address da máquina em formato hexadecimal
    /// </summary>
    public string ObterMACAddress()
    {
        try
        {
            // Adapters are scanned in the order the OS reports them. The first one that is not
            // loopback or tunnel, is up and has a non-empty address wins, so the result can change
            // if adapter order or state changes.
            foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                    nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                {
                    if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        var addr = nic.GetPhysicalAddress().GetAddressBytes();
                        if (addr.Length > 0)
                        {
                            // Each byte becomes two uppercase hex digits with no separators. For
                            // example, bytes 0A 1B 2C 3D 4E 5F give "0A1B2C3D4E5F", and this
                            // string goes into the URL unchanged.
                            return string.Concat(addr.Select(b => b.ToString("X2")));
                        }
                    }
                }
            }
            
            Debug.LogError("Nenhum MAC address encontrado!");
            // An empty string is the failure signal that ValidarMAC checks for.
            return "";
        }
        catch (System.Exception e)
        {
            Debug.LogError("Erro ao obter MAC address: " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// Valida o MAC address consultando o servidor
    /// </summary>
    public bool ValidarMAC()
    {
        macAddress = ObterMACAddress();
        
        // No request is sent when no address could be read.
        if (string.IsNullOrEmpty(macAddress))
        {
            return false;
        }

        return VerificarMACNoServidor(macAddress);
    }

    /// <summary>
    /// Verifica o MAC no servidor
    /// </summary>
    private bool VerificarMACNoServidor(string mac)
    {
        // The hex string holds only 0-9 and A-F, so it needs no URL escaping.
        string url = urlBase + "?mac=" + mac;
        
        try
        {
            // Criar request com timeout de 10 segundos
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // Timeout limits waiting for the response and ReadWriteTimeout limits reading the
            // body, both 10000 ms. The call blocks the calling thread, so a call from a Unity
            // callback stalls that frame until it returns.
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            
            // GetResponse throws WebException for error statuses such as 404 or 500, which goes to
            // the WebException handler. Only non-error codes other than 200 reach the else branch.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string json = reader.ReadToEnd();
                        Debug.Log("Resposta do servidor: " + json);
                        
                        // Parse do JSON simples (sem biblioteca externa)
                        RespostaServidor resposta = ParseJSON(json);
                        
                        // status starts as an empty string, so a reply without a status key gives
                        // false rather than a null error. The comparison ignores case, so "ATIVO"
                        // also passes.
                        if (resposta.status.Equals("Ativo", System.StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    Debug.LogError(string.Format("Erro HTTP: {0}", response.StatusCode));
                    return false;
                }
            }
        }
        catch (WebException webEx)
        {
            // A timeout is singled out only for a clearer log message; every WebException returns
            // false.
            if (webEx.Status == WebExceptionStatus.Timeout)
            {
                Debug.LogError("Timeout: Servidor não respondeu em 10 segundos");
            }
            else
            {
                Debug.LogError("Erro de conexão: " + webEx.Message);
            }
            return false;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Erro ao processar resposta: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Parse simples de JSON (sem necessidade de biblioteca externa)
    /// </summary>
    private RespostaServidor ParseJSON(string json)
    {
        RespostaServidor resposta = new RespostaServidor();
        
        // Remove chaves
        json = json.Trim().Trim('{', '}');
        
        // Divide por vírgula
        string[] pares = json.Split(',');
        
        // The body loses its outer braces and is split on every comma, so only a flat object whose
        // values have no commas is read. For example, {"status":"Ativo","mac":"0A1B"} yields the
        // pairs status/Ativo and mac/0A1B.
        foreach (string par in pares)
        {
            // Splitting into at most two parts keeps any later colons inside the value.
            string[] chaveValor = par.Split(new[] { ':' }, 2);
            
            if (chaveValor.Length == 2)
            {
                string chave = chaveValor[0].Trim().Trim('"');
                string valor = chaveValor[1].Trim().Trim('"');
                
                // Keys match case-insensitively. Unknown keys and pieces without a colon are
                // ignored, and a repeated key keeps its last value.
                switch(chave.ToLower())
                {
                    case "status":
                        resposta.status = valor;
                        break;
                    case "mac":
                        resposta.mac = valor;
                        break;
                    case "descricao":
                        resposta.descricao = valor;
                        break;
                    case "mensagem":
                        resposta.mensagem = valor;
                        break;
                }
            }
        }
        
        return resposta;
    }

    /// <summary>
    /// Fields start as empty strings, so a key missing from the reply reads as empty, not null.
    /// </summary>
    [System.Serializable]
    private class RespostaServidor
    {
        public string status = "";
        public string mac = "";
        public string descricao = "";
        public string mensagem = "";
    }
}
