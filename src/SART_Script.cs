using UnityEngine;

/// <summary>
/// Fica no prefab do SART, abaixo do colisor com a tag "SART". A varredura do radar colore e mostra
/// as linhas de eco do SART.
/// </summary>
public class SART_Script : MonoBehaviour
{
    public LineRenderer[] linhas;
}
