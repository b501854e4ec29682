/*
 * Ties the program to one machine's network address through a reversible scramble of its twelve
 * hex digits. EncryptMACAddress shifts each hex digit, swaps the two digits of each byte, reverses
 * the byte order and appends the shift number. ValidateEncryptedMAC undoes these steps and
 * compares the result with the live address. verificar_key checks the key saved in key.dat and, if
 * it fails, shows tela_inicial with the raw address. gerar_key builds a key from a typed address,
 * and validar_key accepts a typed key and writes it to key.dat.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class MACAddressEncryption : MonoBehaviour
{
    /// <summary>
    /// Cached address; empty means the machine's address is read on the next encrypt, and gerar_key
    /// overwrites it with typed text.
    /// </summary>
    private string macAddress = "";
    public GameObject tela_inicial;
    public TextMeshProUGUI key_gerada;
    public TMP_InputField key_txt;
    
    public string EncryptMACAddress(int shiftValue)
    {
        if (macAddress == "")
        {
            macAddress = GetMACAddress();
        }

        if (string.IsNullOrEmpty(macAddress))
        {
            Debug.LogError("Não foi possível obter o endereço MAC");
            return null;
        }

        Debug.Log("MAC Original: " + macAddress);

        // 1. Remove hífens ou dois pontos
        string cleanMAC = macAddress.Replace("-", "").Replace(":", "").ToUpper();

        // 2. Troca de posição (par por par)
        StringBuilder swappedMAC = new StringBuilder();
        // With shift 1 and digits "1234", the pairs become "32" and "54", giving "3254", which the
        // next loop reverses to "5432" before "1" is appended. A trailing unpaired character is
        // dropped.
        for (int i = 0; i < cleanMAC.Length; i += 2)
        {
            if (i + 1 < cleanMAC.Length)
            {
                char first = cleanMAC[i];
                char second = cleanMAC[i + 1];

                // Aplica o deslocamento
                char shiftedFirst = ApplyShift(first, shiftValue);
                char shiftedSecond = ApplyShift(second, shiftValue);

                // Inverte a posição (segundo vem primeiro)
                swappedMAC.Append(shiftedSecond);
                swappedMAC.Append(shiftedFirst);
            }
        }
        string swapString = swappedMAC.ToString();
        // 3. Inverte a ordem dos pares
        StringBuilder finalReversed = new StringBuilder();
        for (int i = swapString.Length - 2; i >= 0; i -= 2)
        {
            finalReversed.Append(swapString[i]);
            finalReversed.Append(swapString[i + 1]);
        }

        // 4. Concatena com o valor de deslocamento
        string result = finalReversed.ToString() + shiftValue.ToString();
        Debug.Log("MAC Criptografado: " + result);

        return result;
    }
    public bool ValidateEncryptedMAC(string encryptedMAC)
    {
        if (string.IsNullOrEmpty(encryptedMAC))
        {
            Debug.LogError("String criptografada inválida");
            return false;
        }

        // A key needs twelve digits plus at least one shift digit; everything after the twelfth
        // character is parsed as the shift.
        if (encryptedMAC.Length < 13)
        {
            Debug.LogError("String criptografada muito curta");
            return false;
        }

        try
        {
            // 1. Extrai o valor de deslocamento (após os 12 primeiros caracteres)
            string shiftString = encryptedMAC.Substring(12);
            int shiftValue = int.Parse(shiftString);

            // 2. String criptografada (sem o deslocamento)
            string encrypted = encryptedMAC.Substring(0, 12);

            // 3. Inverte para reverter o passo 3
            StringBuilder reversed = new StringBuilder();
            for (int i = encrypted.Length - 2; i >= 0; i -= 2)
            {
                reversed.Append(encrypted[i]);
                reversed.Append(encrypted[i + 1]);
            }
            string reversedString = reversed.ToString();

            // 4. Reverte os pares (reverte o passo 2)
            StringBuilder unswapped = new StringBuilder();
            for (int i = 0; i < reversedString.Length; i += 2)
            {
                if (i + 1 < reversedString.Length)
                {
                    char first = reversedString[i];
                    char second = reversedString[i + 1];

                    // Reverte o shift e inverte a posição
                    char unshiftedSecond = ApplyShift(first, -shiftValue);
                    char unshiftedFirst = ApplyShift(second, -shiftValue);

                    unswapped.Append(unshiftedFirst);
                    unswapped.Append(unshiftedSecond);
                }
            }
            string unswappedString = unswapped.ToString();

            // 5. Formata como MAC (adiciona separadores)
            string recoveredMAC = FormatMAC(unswappedString);

            // 6. Compara com o MAC atual
            string currentMAC = GetMACAddress().Replace("-", "").Replace(":", "").ToUpper();

            bool isValid = unswappedString.Equals(currentMAC, StringComparison.OrdinalIgnoreCase);
            Debug.Log("Validação: " + (isValid ? "SUCESSO" : "FALHA"));

            return isValid;
        }
        catch (Exception e)
        {
            Debug.LogError("Erro ao descriptografar: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns the first interface that is up, not loopback and has a physical address, in
    /// BitConverter's hyphenated hex form; returns null otherwise.
    /// </summary>
    private string GetMACAddress()
    {
        try
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    byte[] addressBytes = nic.GetPhysicalAddress().GetAddressBytes();
                    if (addressBytes.Length > 0)
                    {
                        return BitConverter.ToString(addressBytes);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Erro ao obter MAC Address: " + e.Message);
        }
        return null;
    }

    /// <summary>
    /// Rotates a hex digit around the 16-digit cycle, so shifts act modulo 16: 'F' with 17 gives
    /// '0', and '0' with -17 gives 'F'. Non-hex characters pass through unchanged.
    /// </summary>
    private char ApplyShift(char c, int shift)
    {
        const string hexChars = "0123456789ABCDEF";
        int currentIndex = hexChars.IndexOf(char.ToUpper(c));

        if (currentIndex == -1)
        {
            Debug.LogWarning($"Caractere inválido: {c}");
            return c;
        }

        int newIndex = (currentIndex + shift) % hexChars.Length;
        // The C# remainder keeps the sign of the dividend, so negative results are wrapped into
        // 0..15 here.
        if (newIndex < 0) newIndex += hexChars.Length;

        return hexChars[newIndex];
    }

    /// <summary>
    /// Input that is not exactly 12 characters long is returned unchanged.
    /// </summary>
    private string FormatMAC(string mac)
    {
        if (mac.Length != 12)
            return mac;

        return $"{mac.Substring(0, 2)}-{mac.Substring(2, 2)}-{mac.Substring(4, 2)}-" +
               $"{mac.Substring(6, 2)}-{mac.Substring(8, 2)}-{mac.Substring(10, 2)}";
    }

    void Start()
    {
        
    }
    public void verificar_key()
    {
        // The key sits on the second line, after the colon, matching the line that validar_key
        // writes.
        string[] key = Biblioteca_TALVATEC.Biblioteca_Utilidades.abrir_txt("key.dat");
        string ver = key[1].Split(':')[1];
        if (ValidateEncryptedMAC(ver))
        {
            // Marks the Raycast_Radar_Script on this GameObject as validated and skips the prompt.
            GetComponent<Raycast_Radar_Script>().versao_validada = true;
            return;
        }
        tela_inicial.gameObject.SetActive(true);
        // Shows the hyphenated address so the user can pass it on.
        key_gerada.text = GetMACAddress();
    }
    public void gerar_key()
    {
        macAddress = key_txt.text;
        // Integer Range excludes the upper bound, so the shift is 10 to 98.
        int shift = UnityEngine.Random.Range(10, 99); ;

       string encrypted = EncryptMACAddress(shift);

        key_gerada.text = encrypted;
       
    }
    public void validar_key()
    {
        if (ValidateEncryptedMAC(key_txt.text))
        {
            tela_inicial.SetActive(false);
            string[] linhas = new string[2];
            linhas[0] = "SEM PERMISSÃO PARA ABRIR O ARQUIVO.";
            // The key follows the only colon in this fixed text, which is where verificar_key
            // reads it back.
            linhas[1] = "EM CASO DE PROBLEMAS, ENTRE EM CONTATO COM O ADMINISTRADOR DO RADAR E INFORME SEU NÚMERO DE VERIFICAÇÃO:"+key_txt.text;
            File.WriteAllLines("key.dat", linhas);
        }
    }
    public void CopyText()
    {
        GUIUtility.systemCopyBuffer = key_gerada.text;
    }
}
