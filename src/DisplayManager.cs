/*
 * Lets the user pick which monitor the game runs on and moves the Windows game window there,
 * persisting the choice in PlayerPrefs. Start fills the dropdown with one entry per detected
 * display, loads the saved index, and after a short delay runs SetDisplay. SetDisplay activates
 * the Unity display and starts the MoveToDisplay coroutine. That coroutine strips the window frame
 * through user32 calls, resizes and positions the window, and retargets every camera and canvas to
 * the chosen index. Later dropdown changes go through OnDisplayChanged, which the isInitialized
 * flag blocks until that first move has been applied. Ctrl+D or the public methods show and hide
 * the selection panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class DisplayManager : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] public TMP_Dropdown displayDropdown;
    /// <summary>
    /// Panel toggled by Ctrl+D and by ToggleJanelaScreen/SetJanelaScreenActive; when unassigned,
    /// Update only logs a warning and the public methods do nothing.
    /// </summary>
    [SerializeField] public GameObject janela_screen;

    // Windows API para mover janelas
    [DllImport("user32.dll")]
    private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(System.IntPtr hWnd, out RECT lpRect);

    // Funções compatíveis para 32 e 64 bits
    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLong32(System.IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
    private static extern System.IntPtr SetWindowLongPtr64(System.IntPtr hWnd, int nIndex, System.IntPtr dwNewLong);

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

    /// <summary>
    /// Picks the native entry point by process bitness, so callers always pass an IntPtr style
    /// value.
    /// </summary>
    private static System.IntPtr SetWindowLongPtr(System.IntPtr hWnd, int nIndex, System.IntPtr dwNewLong)
    {
        // IntPtr.Size is 8 in a 64-bit process; otherwise the value is narrowed to int for the
        // 32-bit SetWindowLong.
        if (System.IntPtr.Size == 8)
            return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
        else
            return new System.IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
    }

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Sequential layout keeps the four ints in the order GetWindowRect fills them: left, top,
    /// right, bottom in screen coordinates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    // Constants
    private const string DISPLAY_PREF_KEY = "SelectedDisplayIndex";
    /// <summary>
    /// The SWP_ flags are ORed into the uFlags argument of SetWindowPos; only SHOWWINDOW and
    /// FRAMECHANGED are combined in this class.
    /// </summary>
    private const uint SWP_SHOWWINDOW = 0x0040;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_FRAMECHANGED = 0x0020;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const int GWL_STYLE = -16;
    /// <summary>
    /// These WS_ bits are cleared together from the GWL_STYLE value to remove the title bar,
    /// resizable border and system buttons.
    /// </summary>
    private const int WS_CAPTION = 0x00C00000;
    private const int WS_THICKFRAME = 0x00040000;
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;
    private const int WS_SYSMENU = 0x00080000;
    private const int SW_RESTORE = 9;

    // Private variables
    private int currentDisplayIndex;
    /// <summary>
    /// Stays false until InitializeDisplay has applied the first display; OnDisplayChanged returns
    /// early while it is false.
    /// </summary>
    private bool isInitialized;

    private void Awake()
    {
        // Runs before Start, so the window is already in borderless fullscreen mode before any
        // display move.
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
    }

    void Start()
    {
        // Options must exist before LoadSavedDisplay assigns dropdown.value, or the index would
        // have no matching entry.
        PopulateDisplayDropdown();
        LoadSavedDisplay();

        if (displayDropdown != null)
        {
            // The listener is added after the saved value is assigned, so that assignment does not
            // trigger a save or a second move.
            displayDropdown.onValueChanged.AddListener(OnDisplayChanged);
        }
    }

    void Update()
    {
        // Ctrl + D abre/fecha a janela de seleção
        if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && 
            Input.GetKeyDown(KeyCode.D))
        {
            if (janela_screen != null)
            {
                janela_screen.SetActive(!janela_screen.activeSelf);
            }
            else
            {
                Debug.LogWarning("DisplayManager: janela_screen não foi atribuído no Inspector!");
            }
        }
    }

    private void PopulateDisplayDropdown()
    {
        if (displayDropdown == null)
        {
            Debug.LogError("DisplayManager: Dropdown não foi atribuído no Inspector!");
            return;
        }

        // Rebuilt from scratch so option i maps to display index i; the label is one-based, e.g.
        // index 0 shows "Display 1".
        displayDropdown.ClearOptions();

        List<string> displayOptions = new List<string>();

        for (int i = 0; i < Display.displays.Length; i++)
        {
            displayOptions.Add($"Display {i+1}");
        }

        displayDropdown.AddOptions(displayOptions);

        Debug.Log($"DisplayManager: {Display.displays.Length} displays disponíveis detectados");
    }

    private void LoadSavedDisplay()
    {
        if (PlayerPrefs.HasKey(DISPLAY_PREF_KEY))
        {
            currentDisplayIndex = PlayerPrefs.GetInt(DISPLAY_PREF_KEY);
            
            // A saved index that no longer exists falls back to 0, e.g. a saved 2 with only two
            // displays connected.
            if (currentDisplayIndex >= Display.displays.Length)
            {
                Debug.LogWarning($"DisplayManager: Display salvo ({currentDisplayIndex}) não está mais disponível. Usando Display 0.");
                currentDisplayIndex = 0;
            }
        }
        else
        {
            currentDisplayIndex = 0;
        }

        if (displayDropdown != null)
        {
            displayDropdown.value = currentDisplayIndex;
        }

        // The first move is deferred to a coroutine; see InitializeDisplay.
        StartCoroutine(InitializeDisplay());
    }

    private System.Collections.IEnumerator InitializeDisplay()
    {
        // Half a second passes before the first move is applied; isInitialized is set only after
        // SetDisplay returns.
        yield return new WaitForSeconds(0.5f);
        SetDisplay(currentDisplayIndex);
        isInitialized = true;
    }

    private void OnDisplayChanged(int displayIndex)
    {
        // Dropdown changes made before the initial move completes are dropped and not saved.
        if (!isInitialized) return;
        SetDisplay(displayIndex);
        SaveDisplayPreference(displayIndex);
    }

    /// <summary>
    /// Only activates the chosen display; Unity cannot deactivate a display once activated, so
    /// other active displays stay on and just lose their cameras in MoveToDisplay.
    /// </summary>
    private void DeactivateAllDisplaysExcept(int activeDisplayIndex)
    {
        for (int i = 0; i < Display.displays.Length; i++)
        {
            if (i == activeDisplayIndex)
            {
                if (!Display.displays[i].active)
                {
                    Display.displays[i].Activate();
                    Debug.Log($"DisplayManager: Display {i} ativado");
                }
            }
            else
            {
                // Se o display está ativo, só deixa (Unity não permite desativar depois de ativar)
                // Só ignoramos o display, a câmera nunca renderiza pra ele
                if (Display.displays[i].active)
                {
                    Debug.Log($"DisplayManager: Display {i} será ignorado (sem câmeras)");
                }
            }
        }
    }

    private void SetDisplay(int displayIndex)
    {
        // An out-of-range index logs an error and changes nothing, not even the Unity display
        // activation.
        if (displayIndex < 0 || displayIndex >= Display.displays.Length)
        {
            Debug.LogError($"DisplayManager: Índice de display inválido: {displayIndex}");
            return;
        }

        DeactivateAllDisplaysExcept(displayIndex);
        StartCoroutine(MoveToDisplay(displayIndex));
    }

    private System.Collections.IEnumerator MoveToDisplay(int displayIndex)
    {
        // Waiting for the end of the frame lets the display activation take effect before the
        // window is touched.
        yield return new WaitForEndOfFrame();

        // PEGA A JANELA (a deste processo, não a que estiver na frente)
        System.IntPtr windowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

        // Fallback when the process reports no main window: look it up by a window title equal to
        // the product name.
        if (windowHandle == System.IntPtr.Zero)
        {
            windowHandle = FindWindow(null, Application.productName);
        }

        if (windowHandle == System.IntPtr.Zero)
        {
            Debug.LogError("DisplayManager: Não foi possível obter o handle da janela");
            yield break;
        }

        // CALCULA A POSIÇÃO
        int displayX = 0;
        // The vertical offset stays 0, so the window is placed on the top edge of the virtual
        // desktop.
        int displayY = 0;

        // X is the sum of the widths of all lower-indexed displays, e.g. widths 1920 and 2560 with
        // index 2 give X = 4480.
        for (int j = 0; j < displayIndex; j++)
        {
            displayX += Display.displays[j].systemWidth;
        }

        int displayWidth = Display.displays[displayIndex].systemWidth;
        int displayHeight = Display.displays[displayIndex].systemHeight;

        Debug.Log($"DisplayManager: Movendo janela para Display {displayIndex}");
        Debug.Log($"DisplayManager: Posição alvo: ({displayX}, {displayY})");
        Debug.Log($"DisplayManager: Resolução alvo: {displayWidth}x{displayHeight}");

        // REMOVE BORDA/TITULO DA JANELA PRA CONSEGUIR MEXER
        int currentStyle = GetWindowLong(windowHandle, GWL_STYLE);
        // Masking with the complement clears just those style bits and keeps every other bit of
        // the current style.
        currentStyle = currentStyle & ~(WS_CAPTION | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX | WS_SYSMENU);
        SetWindowLongPtr(windowHandle, GWL_STYLE, new System.IntPtr(currentStyle));
        // Restores the window in case it is minimized or maximized, so the later size and position
        // apply.
        ShowWindow(windowHandle, SW_RESTORE);

        yield return new WaitForEndOfFrame();

        // DEFINE A RESOLUÇÃO
        Screen.SetResolution(displayWidth, displayHeight, FullScreenMode.FullScreenWindow);
        // After SetResolution, a short wait comes before SetWindowPos; SWP_FRAMECHANGED in that
        // call makes the style change above take effect.
        yield return new WaitForSeconds(0.1f);

        // COLOCA A JANELA NA POSIÇÃO
        bool success = SetWindowPos(
            windowHandle,
            System.IntPtr.Zero,
            displayX,
            displayY,
            displayWidth,
            displayHeight,
            SWP_SHOWWINDOW | SWP_FRAMECHANGED
        );

        yield return new WaitForEndOfFrame();

        // MOVE AS CÂMERAS PRO DISPLAY
        Camera[] allCameras = FindObjectsOfType<Camera>(true);
        // Passing true includes cameras on inactive objects, so they also render to the new
        // display when enabled later.
        foreach (Camera cam in allCameras)
        {
            cam.targetDisplay = displayIndex;
            Debug.Log($"DisplayManager: Câmera '{cam.name}' movida para Display {displayIndex}");
        }

        // MOVE OS CANVAS PRO MESMO DISPLAY
        Canvas[] allCanvases = FindObjectsOfType<Canvas>(true);
        foreach (Canvas canvas in allCanvases)
        {
            // Only these render modes use worldCamera. An overlay canvas is moved by its own
            // targetDisplay.
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera || 
                canvas.renderMode == RenderMode.WorldSpace)
            {
                // A camera-based canvas without a worldCamera is left unchanged, and only its log
                // line is written.
                if (canvas.worldCamera != null)
                {
                    canvas.worldCamera.targetDisplay = displayIndex;
                }
            }
            else
            {
                // Overlay canvases are routed by their own targetDisplay.
                canvas.targetDisplay = displayIndex;
            }

            Debug.Log($"DisplayManager: Canvas '{canvas.name}' processado");
        }

        // CONFIRMA A POSIÇÃO DEPOIS DE TUDO
        RECT windowRect;
        // Only for logging the actual rectangle; the result does not affect success.
        if (GetWindowRect(windowHandle, out windowRect))
        {
            Debug.Log($"DisplayManager: Posição real da janela: ({windowRect.Left}, {windowRect.Top})");
            Debug.Log($"DisplayManager: Tamanho real da janela: {windowRect.Right - windowRect.Left}x{windowRect.Bottom - windowRect.Top}");
        }

        // Success reflects SetWindowPos alone; cameras and canvases have already been retargeted,
        // and currentDisplayIndex only changes when it succeeds.
        if (success)
        {
            currentDisplayIndex = displayIndex;
            Debug.Log("DisplayManager: Janela movida com sucesso!");
        }
        else
        {
            Debug.LogError("DisplayManager: Falha ao mover a janela");
        }

        yield return new WaitForEndOfFrame();
        // Rebuilds canvas layouts after the resolution and display changes.
        Canvas.ForceUpdateCanvases();
    }

    private void SaveDisplayPreference(int displayIndex)
    {
        PlayerPrefs.SetInt(DISPLAY_PREF_KEY, displayIndex);
        // Save writes the preference to storage immediately rather than waiting for application
        // exit.
        PlayerPrefs.Save();
        Debug.Log($"DisplayManager: Preferência de display salva: {displayIndex}");
    }

    /// <summary>
    /// With a dropdown, the change goes through its value event to OnDisplayChanged, so the
    /// isInitialized gate applies; without one, SetDisplay runs directly, with no gate.
    /// </summary>
    public void ChangeDisplay(int displayIndex)
    {
        if (displayDropdown != null)
        {
            displayDropdown.value = displayIndex;
        }
        else
        {
            SetDisplay(displayIndex);
            SaveDisplayPreference(displayIndex);
        }
    }

    /// <summary>
    /// Returns the loaded index, or the last index MoveToDisplay successfully moved the window to.
    /// </summary>
    public int GetCurrentDisplay()
    {
        return currentDisplayIndex;
    }

    public int GetTotalDisplays()
    {
        return Display.displays.Length;
    }

    public void ToggleJanelaScreen()
    {
        if (janela_screen != null)
        {
            janela_screen.SetActive(!janela_screen.activeSelf);
        }
    }

    public void SetJanelaScreenActive(bool active)
    {
        if (janela_screen != null)
        {
            janela_screen.SetActive(active);
        }
    }

    /// <summary>
    /// Unregisters the callback added in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (displayDropdown != null)
        {
            displayDropdown.onValueChanged.RemoveListener(OnDisplayChanged);
        }
    }

    /// <summary>
    /// Exposed in the component's Inspector context menu; it only logs displays, cameras, canvases
    /// and the window rectangle.
    /// </summary>
    [ContextMenu("Debug Display Info")]
    private void DebugDisplayInfo()
    {
        Debug.Log($"Total de displays: {Display.displays.Length}");
        
        for (int i = 0; i < Display.displays.Length; i++)
        {
            Debug.Log($"Display {i}: {Display.displays[i].systemWidth}x{Display.displays[i].systemHeight} - Ativo: {Display.displays[i].active}");
        }
        
        Debug.Log($"Resolução atual: {Screen.width}x{Screen.height}");
        Debug.Log($"Modo de tela: {Screen.fullScreenMode}");

        Debug.Log("\n=== CÂMERAS ===");
        Camera[] allCameras = FindObjectsOfType<Camera>(true);
        foreach (Camera cam in allCameras)
        {
            Debug.Log($"Câmera: {cam.name} - Target Display: {cam.targetDisplay} - Ativa: {cam.gameObject.activeInHierarchy}");
        }

        Debug.Log("\n=== CANVAS ===");
        Canvas[] allCanvases = FindObjectsOfType<Canvas>(true);
        foreach (Canvas canvas in allCanvases)
        {
            // Overlay canvases usually have no worldCamera, so they are reported as "Sem câmera".
            string cameraInfo = canvas.worldCamera != null ? $"Display {canvas.worldCamera.targetDisplay}" : "Sem câmera";
            Debug.Log($"Canvas: {canvas.name} - Render Mode: {canvas.renderMode} - {cameraInfo}");
        }

        // Unlike MoveToDisplay, there is no FindWindow fallback here; with no main window handle,
        // the window section is skipped.
        System.IntPtr windowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
        if (windowHandle != System.IntPtr.Zero)
        {
            RECT rect;
            if (GetWindowRect(windowHandle, out rect))
            {
                Debug.Log($"\nPosição da janela: ({rect.Left}, {rect.Top})");
                Debug.Log($"Tamanho da janela: {rect.Right - rect.Left}x{rect.Bottom - rect.Top}");
            }
        }
    }

    /// <summary>
    /// Retargets cameras only, including inactive ones; canvases and the window position are left
    /// unchanged.
    /// </summary>
    [ContextMenu("Force Move All Cameras to Current Display")]
    private void ForceMoveAllCameras()
    {
        Camera[] allCameras = FindObjectsOfType<Camera>(true);
        foreach (Camera cam in allCameras)
        {
            cam.targetDisplay = currentDisplayIndex;
        }
        Debug.Log($"Todas as {allCameras.Length} câmeras movidas para Display {currentDisplayIndex}");
    }
}
