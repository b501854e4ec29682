/*
 * Holds machine checks. `Start` runs `Getdisk`, which compares each ready drive whose name
 * contains "F" against the first line of a text file read from drive F and logs when its free byte
 * count, as text, equals that line. `GetEnderecoMAC1` returns the first non-empty physical address
 * among the network interfaces, or an empty string if there is none.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using Biblioteca_VDE;
using System.IO;

public class InfoMac : MonoBehaviour
{
    void Start()
    {
       
           Getdisk();
           
        
    }

    public static string GetEnderecoMAC1()
    {
        try
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            string enderecoMAC = string.Empty;

            // Interfaces keep being read only while no non-empty address has been found.
            foreach (NetworkInterface interf in interfaces)
                if (enderecoMAC == string.Empty)
                {
                    IPInterfaceProperties propriedades = interf.GetIPProperties();

                    enderecoMAC = interf.GetPhysicalAddress().ToString();

                    Debug.Log(enderecoMAC);
                }

            return enderecoMAC;
        }
        catch (System.Exception ex)
        {
            throw ex;
        }
    }

    public static void Getdisk()
    {
        foreach (var drive in DriveInfo.GetDrives())
        {
            if (drive.IsReady && drive.Name.ToString().Contains("F"))
            {
                string[] s = Biblioteca_Utilidades.abrir_txt(@"F:\Inf.txt");

                // Free space is compared as a decimal string, so the file's first line must hold
                // the exact byte count.
                if (drive.TotalFreeSpace.ToString() == s[0])
                {
                    Debug.Log("Permitida entrada");
                }
            }
        }
    }
}
