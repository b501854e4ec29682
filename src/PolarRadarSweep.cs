using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Biblioteca_TALVATEC;

/// <summary>
/// Radar sweep renderer driven by Raycast_Radar_Script. Each frame it advances the beam by
/// antennaRPM and time, casts a fan of rays for each whole degree crossed, and blends echoes,
/// clutter and noise into the caller's pixel buffer.
/// </summary>
public class PolarRadarSweep : MonoBehaviour
{
    [Header("Antenna Pattern")]
    [Tooltip("Horizontal beamwidth in degrees (-3dB). Typical: 0.95° (8ft), 1.2° (6ft), 1.9° (4ft)")]
    [Range(0.5f, 5f)]
    public float horizontalBeamwidth = 2.39f;

    [Tooltip("Vertical beamwidth in degrees (-3dB). Typical: 22-25° for marine X-band")]
    [Range(10f, 40f)]
    public float verticalBeamwidth = 13f;

    [Tooltip("Antenna rotation speed in RPM. Typical: 24-48 RPM")]
    [Range(12, 60)]
    public int antennaRPM = 24;

    [Header("Pulse & Resolution")]
    [Tooltip("Radar pulse length in meters. Short pulse ~15m, Long pulse ~150m")]
    [Range(5f, 200f)]
    public float pulseLength = 27f;

    [Tooltip("Number of sub-rays per azimuth bearing (horizontal fan density)")]
    [Range(3, 15)]
    public int azimuthSubRays = 7;

    [Tooltip("Number of elevation sub-rays (vertical fan density)")]
    [Range(3, 11)]
    public int elevationSubRays = 5;

    [Header("Echo Rendering")]
    [Tooltip("Maximum azimuth echo extent as fraction of display radius (safety clamp)")]
    [Range(0.05f, 0.25f)]
    public float maxAzimuthExtentFraction = 0.169f;

    [Tooltip("Minimum echo size in pixels (for very close targets)")]
    [Range(1, 4)]
    public int minEchoSizePx = 1;

    [Header("Anti-Clutter")]
    [Tooltip("Sea clutter intensity (0 = calm, 1 = heavy seas)")]
    [Range(0f, 1f)]
    public float seaClutterIntensity = 0.65f;

    [Tooltip("Sea clutter max range in meters")]
    public float seaClutterRange = 3000f;

    [Tooltip("Rain anti-clutter (0 = OFF, 1 = max). Narrows the effective beamwidth and raises the echo threshold, suppressing diffuse returns like rain cells while preserving hard targets.")]
    [Range(0f, 1f)]
    public float rainAntiClutter = 0f;

    [Header("Gain & Noise")]
    [Tooltip("Overall gain multiplier (maps to the Gain knob). Sweet spot 0.05-0.25; above 0.25 saturates.")]
    [Range(0f, 0.50f)]
    public float gainMultiplier = 0.15f;

    [Tooltip("Base noise probability per pixel per full sweep. Gain multiplies this — turning gain up raises the visible noise floor.")]
    [Range(0f, 0.01f)]
    public float baseNoiseProbability = 0.005f;

    [Tooltip("STC (Sensitivity Time Control) - reduces near-range saturation")]
    [Range(0f, 1f)]
    public float stcLevel = 0.478f;

    // Private references
    private Raycast_Radar_Script radarScript;
    private Camera mainCamera;
    private RectTransform canvasRect;

    // Antenna pattern state
    private float sigmaH;
    private float sigmaV;
    private float[] lobeH;
    private float[] lobeV;

    // Sweep state
    private float currentBearing = 0f;
    private float degreesPerSecond;
    // Fraction of a noise pixel carried to the next frame
    private float noiseRemainder;

    private HashSet<int> paintedPixels = new HashSet<int>();

    void Awake()
    {
        radarScript = GetComponent<Raycast_Radar_Script>();
        // Runs in Awake so values from radar.dat are in place before Start calls
        // RecalculateAntennaPattern. radarScript must be fetched first because the "usarPolar" key
        // writes into it.
        CarregarConfiguracoes();
    }

    void Start()
    {
        mainCamera = radarScript.main_camera;
        canvasRect = radarScript.canvas_1.GetComponent<RectTransform>();
        RecalculateAntennaPattern();
    }

    void CarregarConfiguracoes()
    {
        // This is a relative path, so it resolves against the process working directory. When the
        // file is absent, the inspector values stay as they are.
        string caminhoArquivo = "radar.dat";
        if (File.Exists(caminhoArquivo))
        {
            try
            {
                string[] linhas = File.ReadAllLines(caminhoArquivo);

                foreach (string linha in linhas)
                {
                    // Only lines containing ';' are read. The key is field 0 and the value is
                    // field 1; any further fields are ignored.
                    if (!string.IsNullOrWhiteSpace(linha) && linha.Contains(";"))
                    {
                        string[] partes = linha.Split(';');
                        string chave = partes[0].Trim();
                        // The comma is turned into a dot so "0,65" parses as 0.65 under the
                        // invariant culture used by the float keys.
                        string valor = partes[1].Trim().Replace(",", ".");

                        // Unknown keys fall through silently. When a key repeats, the last
                        // occurrence wins.
                        switch (chave)
                        {
                            case "usarPolar":
                                if (bool.TryParse(valor, out bool up))
                                    radarScript.usarVarreduraV2 = up;
                                break;
                            case "horizontalBeamwidth":
                                // On a failed parse, TryParse still writes 0 into its out field. A
                                // malformed value therefore zeroes the setting instead of keeping
                                // the previous one.
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out horizontalBeamwidth);
                                break;
                            case "verticalBeamwidth":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out verticalBeamwidth);
                                break;
                            case "antennaRPM":
                                // The int keys take a whole number, also written with zero decimals
                                // such as "24.0".
                                int.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out antennaRPM);
                                break;
                            case "pulseLength":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out pulseLength);
                                break;
                            case "azimuthSubRays":
                                int.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out azimuthSubRays);
                                break;
                            case "elevationSubRays":
                                int.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out elevationSubRays);
                                break;
                            case "maxAzimuthExtentFraction":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out maxAzimuthExtentFraction);
                                break;
                            case "minEchoSizePx":
                                int.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out minEchoSizePx);
                                break;
                            case "seaClutterIntensity":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out seaClutterIntensity);
                                break;
                            case "seaClutterRange":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out seaClutterRange);
                                break;
                            case "rainAntiClutter":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out rainAntiClutter);
                                break;
                            case "gainMultiplier":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out gainMultiplier);
                                break;
                            case "baseNoiseProbability":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out baseNoiseProbability);
                                break;
                            case "stcLevel":
                                float.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out stcLevel);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops processing at that point. Keys already applied from earlier
                // lines keep their new values.
                Debug.LogError("Erro ao ler radar.dat: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Precompute Gaussian lobe weights for azimuth and elevation
    /// </summary>
    public void RecalculateAntennaPattern()
    {
        // Convert beamwidth from degrees to radians for Gaussian sigma
        // sigma = beamwidth / 2.355 (since FWHM = 2.355 * sigma for Gaussian)
        sigmaH = horizontalBeamwidth * Mathf.Deg2Rad / 2.355f;
        // A Gaussian's full width at half maximum equals 2.355 sigma. The -3 dB beamwidth
        // therefore maps to sigma = BW / 2.355.
        sigmaV = verticalBeamwidth * Mathf.Deg2Rad / 2.355f;

        degreesPerSecond = antennaRPM * 6f; // RPM → degrees/sec (360 deg per 60 s)

        // Precompute horizontal lobe weights (Gaussian profile across azimuth offsets)
        lobeH = new float[azimuthSubRays];
        // The sub-rays span the full beamwidth, so the first and last sit at ±BW/2, where the
        // weight is exactly 0.5. Example: 7 sub-rays over 2.39° gives a step of about 0.398°. At
        // least two sub-rays are needed for this division.
        float stepH = horizontalBeamwidth / (azimuthSubRays - 1);
        for (int i = 0; i < azimuthSubRays; i++)
        {
            // Centered: from -(BW/2) to +(BW/2)
            float offsetDeg = -horizontalBeamwidth / 2f + i * stepH;
            float offsetRad = offsetDeg * Mathf.Deg2Rad;
            // The centre sub-ray gets weight 1. The weights fall symmetrically to 0.5 at both
            // edges.
            lobeH[i] = Mathf.Exp(-(offsetRad * offsetRad) / (2f * sigmaH * sigmaH));
        }

        // Precompute vertical (elevation) lobe weights
        lobeV = new float[elevationSubRays];
        float stepV = verticalBeamwidth / (elevationSubRays - 1);
        for (int i = 0; i < elevationSubRays; i++)
        {
            float offsetDeg = -verticalBeamwidth / 2f + i * stepV;
            float offsetRad = offsetDeg * Mathf.Deg2Rad;
            lobeV[i] = Mathf.Exp(-(offsetRad * offsetRad) / (2f * sigmaV * sigmaV));
        }
    }

    /// <summary>
    /// Execute one frame of polar sweep.
    /// </summary>
    public float ExecuteSweep(Color32[] pixelBuffer, int imgWidth, int imgHeight, Color32 radarColor)
    {
        // In stand-by nothing is painted and the bearing stays frozen until stand-by ends.
        if (radarScript.stand_by) return currentBearing;

        // --- GUI Settings Sync ---
        seaClutterIntensity = Mathf.Clamp01(radarScript.waves);

        // Maps erro_prob 1..6000 onto 0..1; for example, 3000 gives about 0.5. This value is used
        // only as the sea clutter filter, not as gainMultiplier.
        float seaFilter = Mathf.Clamp01((radarScript.erro_prob - 1f) / 5999f);

        // Rain selection 0..3 becomes 0..1.
        float rainNorm = Mathf.Clamp(radarScript.chuva_selecionada, 0f, 3f) / 3.0f;

        // Maps 0..20 onto 0..1. Writing it back into rainAntiClutter overrides the inspector and
        // config value every frame, and PaintEchoBlob reads that field.
        float rainAA = Mathf.Clamp01(radarScript.cluter_rain_float / 20f);
        rainAntiClutter = rainAA;

        // Bearing step per frame
        float bearingStep = degreesPerSecond * Time.deltaTime;

        // Sweep from currentBearing to currentBearing + bearingStep, one degree at a time
        float startBearing = currentBearing;
        float endBearing = currentBearing + bearingStep;

        // Rays ignore layer 8. Hits on layer 15 are discarded after the cast.
        int layerMask = ~(1 << 8);

        // Radar center position
        Vector3 radarPos = radarScript.navio.transform.position;
        // The rays start 10 units up, whatever the ship's own height.
        Vector3 radarOrigin = new Vector3(radarPos.x, 10f, radarPos.z);

        // Image offset and mapping variables
        float offsetImgX = radarScript.offset_img_x;
        float offsetImgY = radarScript.offset_img_y;
        Vector3 cameraRot = mainCamera.transform.eulerAngles;
        float cosRot = Mathf.Cos(cameraRot.y * Mathf.Deg2Rad);
        float sinRot = Mathf.Sin(cameraRot.y * Mathf.Deg2Rad);
        float maxRange = radarScript.range_list[radarScript.range_atual];

        List<GameObject> npcs = GetComponent<Geolocalidade_Script>().navios_npc;
        List<GameObject> alvos;
        alvos = GetComponent<AIS_Script>().alvo_list;

        // Pre-calculate ship pixel center for bearing spread
        Vector3 shipProj = new Vector3(
            radarPos.x + offsetImgX * cosRot + offsetImgY * sinRot,
            0f,
            radarPos.z + offsetImgY * cosRot + offsetImgX * (-sinRot)
        );
        Vector2 shipVP = mainCamera.WorldToViewportPoint(shipProj);
        // Every painter uses the same canvas-to-pixel mapping (-800..800 by -600..600 onto the
        // image). Changing it in one place would misalign echoes, clutter and noise.
        int shipPx = (int)Biblioteca_Utilidades.map((shipVP.x - 0.5f) * canvasRect.sizeDelta.x, -800f, 800f, 0f, imgWidth);
        int shipPy = (int)Biblioteca_Utilidades.map((shipVP.y - 0.5f) * canvasRect.sizeDelta.y, -600f, 600f, 0f, imgHeight);

        // --- Bearing-by-bearing sweep (1 degree at a time for visible cone) ---
        for (float b = startBearing; b < endBearing; b += 1f)
        {
            // The end bearing can exceed 360 because only the start is wrapped, so each step is
            // wrapped here.
            float bearing = b % 360f;
            paintedPixels.Clear();

            // === CONE CHEIO: cast rays across beam width for solid echoes ===
            for (int ij = 0; ij < azimuthSubRays; ij++)
            {
                float azYawDeg = bearing + (-horizontalBeamwidth / 2f + ij * (horizontalBeamwidth / (azimuthSubRays - 1)));
                float lobeH_val = lobeH[ij];

                for (int jj = 0; jj < elevationSubRays; jj++)
                {
                    float elPitchDeg = -verticalBeamwidth / 2f + jj * (verticalBeamwidth / (elevationSubRays - 1));
                    float lobeV_val = lobeV[jj];

                    // Combined Gaussian lobe — determines echo brightness
                    float antennaGain = lobeH_val * lobeV_val;
                    // Because the grid spans exactly ±BW/2, the smallest product is 0.5 × 0.5 =
                    // 0.25. This cut therefore removes nothing while both fans keep that span.
                    if (antennaGain < 0.05f) continue;

                    // Build beam direction via Quaternion
                    Vector3 beamDir = Quaternion.Euler(elPitchDeg, azYawDeg, 0f) * Vector3.forward;

                    RaycastHit hit;
                    if (Physics.Raycast(radarOrigin, beamDir, out hit, 50000f, layerMask))
                    {
                        if (hit.transform.gameObject.layer == 15) continue;
                        // Hits up to 10% beyond the selected range are still drawn, so echoes
                        // reach the display edge.
                        if (hit.distance > maxRange * 1.1f) continue;
                        float hitDist = hit.distance;

                        // Apply radar range attenuation (R^-2 model approximation)
                        float rangeAtten = hitDist > 100f
                            ? Mathf.Clamp01(10000f / (hitDist * hitDist) * maxRange)
                            : 1f;

                        // STC: reduce near-range saturation near the radar
                        float stcGain = stcLevel > 0f && hitDist < maxRange * 0.1f
                            ? Mathf.Lerp(1f - stcLevel, 1f, hitDist / (maxRange * 0.1f))
                            : 1f;

                        // Final echo intensity: antenna gain × range attenuation × STC
                        float rawSignal = Mathf.Clamp01(antennaGain * rangeAtten * stcGain);

                        // Project the 3D hit point onto the radar image plane with ship offset
                        Vector3 projPoint = radarOrigin + beamDir * hitDist;
                        // The hit is flattened so the camera projection depends only on horizontal
                        // position.
                        projPoint.y = 0f; // Project onto the horizontal plane

                        Vector3 imgProj = new Vector3(
                            projPoint.x + offsetImgX * cosRot + offsetImgY * sinRot,
                            0f,
                            projPoint.z + offsetImgY * cosRot + offsetImgX * (-sinRot)
                        );

                        Vector2 proj = mainCamera.WorldToViewportPoint(imgProj);
                        int cx = (int)Biblioteca_Utilidades.map((proj.x - 0.5f) * canvasRect.sizeDelta.x, -800f, 800f, 0f, imgWidth);
                        int cy = (int)Biblioteca_Utilidades.map((proj.y - 0.5f) * canvasRect.sizeDelta.y, -600f, 600f, 0f, imgHeight);

                        // A 3-pixel border is skipped entirely, so targets at the very edge paint
                        // no echo and refresh no contacts.
                        if (cx < 3 || cy < 3 || cx >= imgWidth - 3 || cy >= imgHeight - 3)
                            continue;

                        // Refresh the last-hit time of tracked targets near this echo
                        if (npcs.Count > 0)
                        {
                            // Every ray hit within 300 m of an NPC refreshes every target linked
                            // to that NPC. The cost per hit is npcs × alvos, including a
                            // GetComponent call on each iteration.
                            for (int n = 0; n < npcs.Count; n++)
                            {
                                if (Vector3.Distance(projPoint, npcs[n].transform.position) < 300f)
                                {
                                    for (int a = 0; a < alvos.Count; a++)
                                    {
                                        Click_Alvo_Script cl = alvos[a].GetComponent<Click_Alvo_Script>();
                                        if (cl.navio_relacionado == npcs[n])
                                        {
                                            // This uses wall-clock time, so a paused or slowed
                                            // simulation still shows the hit at real time.
                                            cl.tempo_ultimo_hit = DateTime.Now;
                                        }
                                    }
                                }
                            }
                        }

                        if (hit.collider.CompareTag("Racon") || hit.collider.CompareTag("SART"))
                        {
                            // Transponder hits are reported once per ray, so a wide fan can report
                            // the same beacon several times per bearing.
                            radarScript.ProcessarRaconSart(hit, projPoint);
                        }
                        // Paint an ellipse blob — conic beam cross-section projected at a
                        // grazing angle gives an apparent width = R * beamwidth, independent of
                        // the receiver's pulse length. Pulse length only sets the range (depth)
                        // extent of the blob. Orientation follows the ship→target radial so the
                        // blob looks like the real elliptical footprint of a radar target echo.
                        PaintEchoBlob(pixelBuffer, imgWidth, imgHeight, cx, cy, shipPx, shipPy, rawSignal, radarColor, hitDist, maxRange);

                        continue;
                    }
                }
            }

            // === Additional clutter and noise (applied per bearing step) ===

            // Sea clutter — near-range diffuse returns
            if (seaClutterIntensity > 0 && seaFilter < 1f)
            {
                PaintSeaClutter(pixelBuffer, imgWidth, imgHeight, bearing, radarOrigin, maxRange, radarColor, cosRot, sinRot, offsetImgX, offsetImgY, seaFilter);
            }

            // Rain clutter — scattered noise patches
            if (rainNorm > 0 && rainAA < 1f)
            {
                PaintRainClutter(pixelBuffer, imgWidth, imgHeight, bearing, radarOrigin, maxRange, radarColor, cosRot, sinRot, offsetImgX, offsetImgY, rainNorm, rainAA);
            }
        }
        // --- Noise floor (once per sweep segment, not per bearing step) ---
        // Noise probability scales with the square of the gain.
        float noiseProbability = baseNoiseProbability * gainMultiplier * gainMultiplier;
        if (noiseProbability > 0f)
        {
            PaintSweepNoise(pixelBuffer, imgWidth, imgHeight, radarColor, shipPx, shipPy, startBearing, endBearing, maxRange, noiseProbability, cameraRot.y);
        }

        // Wrapping happens only after drawing, so a frame's sweep can cross 360 as one continuous
        // span.
        currentBearing = endBearing % 360f;
        return currentBearing;
    }

    /// <summary>
    /// Paint an elliptical echo on the raster, oriented along the ship→target radial. Cross-
    /// range (arc) axis: derived from R * halfBeamwidth, so frequency-agnostic. Range (depth)
    /// axis: derived from pulse length, so the pulse slider still visibly affects the receiver.
    /// </summary>
    private void PaintEchoBlob(Color32[] buffer, int imgW, int imgH, int cx, int cy, int shipPx, int shipPy, float rawSignal, Color32 color, float hitDist, float maxRange)
    {
        // Pixels per meter on screen at this target's range.
        float pxPerM = (imgW * 0.5f) / maxRange;

        // Beamwidth-derived cross-range half-extent (the footprint width).
        // Narrowed when rain anti-clutter is active: the effective beamwidth narrows, tightening the beam and making blobs smaller/sharper.
        float beamHalfRad = horizontalBeamwidth * Mathf.Deg2Rad * 0.5f;
        // At full anti-clutter, 30% of the beamwidth remains.
        float effectiveBeamHalfRad = beamHalfRad * (1f - rainAntiClutter * 0.7f);
        // Example: a half-beam of 0.0209 rad at 2000 m gives 2000 × 0.171 × 0.0209, about 7.1 px.
        // The upper clamp is 512 × 0.169, about 86.5 px.
        float arcHalfPx = Mathf.Clamp(hitDist * pxPerM * effectiveBeamHalfRad,
                                      minEchoSizePx,
                                      imgW * 0.5f * maxAzimuthExtentFraction);

        // Pulse-derived range depth (what the receiver actually resolves). Pulse length
        // widens the depth extent, so the Pulse slider visibly matters.
        float rngHalfPx = Mathf.Max(minEchoSizePx, pulseLength * pxPerM * (1f - rainAntiClutter * 0.7f) * 0.5f);

        // Gaussian sigmas derived from half-extent ≈ 2.355 * sigma.
        float sigmaArcPx = Mathf.Max(0.4f, arcHalfPx / 1.177f);
        // Both sigmas come from the same relation, 2 × half-extent / 2.355; 1.177 is 2.355 / 2.
        float sigmaRngPx = Mathf.Max(0.4f, (rngHalfPx * 2f) / 2.355f);

        // Radial unit vector ship→target (image-plane). This is the ellipse's range/depth axis;
        // its perpendicular is the arc (cross-range) axis.
        float vdx = cx - shipPx;
        float vdy = cy - shipPy;
        float vdist = Mathf.Sqrt(vdx * vdx + vdy * vdy);
        float radN_x, radN_y;
        if (vdist > 0.5f)
        {
            radN_x = vdx / vdist;
            radN_y = vdy / vdist;
        }
        else
        {
            // Degenerate: target essentially at the ship pixel. Default radial = "down" (-y).
            radN_x = 0f;
            radN_y = -1f;
        }

        // Core ellipse footprint.
        float rainThreshold = rainAntiClutter * 0.35f;

        // The square radius covers the larger of the arc half-extent and twice the range
        // half-extent, so the ellipse is never cropped.
        int r = Mathf.Max(Mathf.CeilToInt(arcHalfPx) + 1, Mathf.CeilToInt(rngHalfPx * 2f) + 1);

        float invCoreArc = 1f / (2f * sigmaArcPx * sigmaArcPx);
        float invCoreRng = 1f / (2f * sigmaRngPx * sigmaRngPx);

        for (int di = -r; di <= r; di++)
        {
            for (int dj = -r; dj <= r; dj++)
            {
                // Rotate pixel offset into ship-radial coordinates (v=range, s=arc).
                // v > 0 = downrange (away from ship); |s| = perpendicular distance from boresight axis.
                float v = di * radN_x + dj * radN_y;
                // Pixels more than 1 px on the ship side are dropped. Clamping v at 0 gives pixels
                // just behind the centre full weight, so the blob extends downrange only.
                if (v < -1f) continue;
                float s = -di * radN_y + dj * radN_x;
                float vc = Mathf.Max(0f, v);
                float rho = vc * vc * invCoreRng + s * s * invCoreArc;
                // At rho = 4.5 the intensity is exp(-4.5), about 0.011, which the 0.02 cut below
                // would reject anyway.
                if (rho > 4.5f) continue; // ~3 sigma on bounding axis

                float intensity = Mathf.Exp(-rho);
                // At full anti-clutter, faint fringes below 0.35 of the peak are removed, which
                // tightens blobs.
                if (intensity < rainThreshold) continue;
                float outSignal = rawSignal * intensity * gainMultiplier;
                // With gainMultiplier at 0.15, a pixel needs rawSignal × intensity ≥ 0.133 to
                // show.
                if (outSignal < 0.02f) continue;

                int px = cx + di;
                int py = cy + dj;
                if (px < 0 || py < 0 || px >= imgW || py >= imgH) continue;

                int idx = px + py * imgW;
                // Echoes add to the existing alpha and cap at 255, so overlapping sub-ray hits
                // brighten a target. Clutter and noise keep only the brighter value instead.
                buffer[idx] = new Color32(color.r, color.g, color.b, (byte)Mathf.Min(255, buffer[idx].a + (byte)(Mathf.Clamp01(outSignal) * 255f)));
            }
        }
    }

    // --- Sea Clutter: diffuse near-range returns with bearing noise ---
    private void PaintSeaClutter(Color32[] buffer, int imgW, int imgH, float bearing, Vector3 radarPos, float maxRange, Color32 color, float cosRot, float sinRot, float offX, float offY, float seaFilter)
    {
        float seaRange = 5000f * seaClutterIntensity;
        if (seaRange <= 0f || seaFilter >= 1f) return;

        // The filter (A/C sea): at 1 there are no points, and at 0 there are up to 250
        // per bearing.
        int seaPoints = (int)(250f * seaClutterIntensity * (1f - seaFilter));
        float seaGainScale = Mathf.Clamp01((gainMultiplier * 4f) + 0.2f);

        for (int i = 0; i < seaPoints; i++)
        {
            float t = UnityEngine.Random.value;
            // Inverse-Rayleigh sampling. The factor 0.99 keeps the log argument above zero. The
            // largest draw is √(-2 ln 0.01) × 0.3, about 0.91 × seaRange, so the points cluster
            // near the ship.
            float pt = seaRange * Mathf.Sqrt(-2f * Mathf.Log(1f - t * 0.99f)) * 0.3f;
            if (pt > seaRange || pt > maxRange * 1.5f) continue;

            float az = (bearing + UnityEngine.Random.Range(-1.5f, 1.5f)) * Mathf.Deg2Rad;
            Vector3 point = radarPos + new Vector3(Mathf.Sin(az) * pt, 0, Mathf.Cos(az) * pt);
            Vector3 imgPt = new Vector3(
                point.x + offX * cosRot + offY * sinRot, 0,
                point.z + offY * cosRot + offX * (-sinRot)
            );
            Vector2 proj = mainCamera.WorldToViewportPoint(imgPt);
            int px = (int)Biblioteca_Utilidades.map((proj.x - 0.5f) * canvasRect.sizeDelta.x, -800f, 800f, 0f, imgW);
            int py = (int)Biblioteca_Utilidades.map((proj.y - 0.5f) * canvasRect.sizeDelta.y, -600f, 600f, 0f, imgH);

            // The 1-pixel margin keeps all four neighbour indices inside the buffer.
            if (px < 1 || py < 1 || px >= imgW - 1 || py >= imgH - 1) continue;

            byte intensity = (byte)Mathf.Clamp(seaClutterIntensity * (1f - (pt / seaRange)) * 255f * seaGainScale * (1f - seaFilter), 0f, 255f);
            int idx = px + py * imgW;
            // Clutter only raises alpha and never dims an echo already painted this frame.
            if (buffer[idx].a < intensity)
                buffer[idx] = new Color32(color.r, color.g, color.b, intensity);

            byte adjInt = (byte)(intensity * 0.7f);
            if (px + 1 < imgW && buffer[idx + 1].a < adjInt)
                buffer[idx + 1] = new Color32(color.r, color.g, color.b, adjInt);
            if (px - 1 >= 0 && buffer[idx - 1].a < adjInt)
                buffer[idx - 1] = new Color32(color.r, color.g, color.b, adjInt);
            if (py + 1 < imgH && buffer[idx + imgW].a < adjInt)
                buffer[idx + imgW] = new Color32(color.r, color.g, color.b, adjInt);
            if (py - 1 >= 0 && buffer[idx - imgW].a < adjInt)
                buffer[idx - imgW] = new Color32(color.r, color.g, color.b, adjInt);
        }
    }

    // --- Rain Clutter: scattered noise patches ---
    private void PaintRainClutter(Color32[] buffer, int imgW, int imgH, float bearing, Vector3 radarPos, float maxRange, Color32 color, float cosRot, float sinRot, float offX, float offY, float rainLevel, float rainFilter)
    {
        // At most 180 points per bearing at full rain with anti-clutter off.
        int rainPoints = (int)(rainLevel * 180f * (1f - rainFilter));
        float rainGainScale = Mathf.Clamp01((gainMultiplier * 3f) + 0.3f);

        for (int i = 0; i < rainPoints; i++)
        {
            float pt = UnityEngine.Random.Range(100f, maxRange * 0.95f);
            float az = (bearing + UnityEngine.Random.Range(-3f, 3f)) * Mathf.Deg2Rad;
            Vector3 point = radarPos + new Vector3(Mathf.Sin(az) * pt, 0, Mathf.Cos(az) * pt);
            Vector3 imgPt = new Vector3(
                point.x + offX * cosRot + offY * sinRot, 0,
                point.z + offY * cosRot + offX * (-sinRot)
            );
            Vector2 proj = mainCamera.WorldToViewportPoint(imgPt);
            int px = (int)Biblioteca_Utilidades.map((proj.x - 0.5f) * canvasRect.sizeDelta.x, -800f, 800f, 0f, imgW);
            int py = (int)Biblioteca_Utilidades.map((proj.y - 0.5f) * canvasRect.sizeDelta.y, -600f, 600f, 0f, imgH);

            // The 3-pixel margin matches the largest chunk radius of 3.
            if (px < 3 || py < 3 || px >= imgW - 3 || py >= imgH - 3) continue;

            byte intensity = (byte)Mathf.Clamp((UnityEngine.Random.Range(40, 220) * rainLevel) * rainGainScale * (1f - rainFilter), 0f, 255f);
            // The integer Random.Range excludes its maximum, so chunk is 1, 2 or 3.
            int chunk = UnityEngine.Random.Range(1, 4);

            for (int dx = -chunk; dx <= chunk; dx++)
            {
                for (int dy = -chunk; dy <= chunk; dy++)
                {
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    if (dist > chunk) continue;
                    int nx = px + dx, ny = py + dy;
                    if (nx < 0 || nx >= imgW || ny < 0 || ny >= imgH) continue;
                    int nidx = nx + ny * imgW;
                    // Brightness falls linearly toward the rim; for chunk 3, the edge pixel keeps
                    // 25% of the intensity.
                    byte rainInt = (byte)Mathf.Clamp(intensity * (1f - dist / (chunk + 1f)), 0f, 255f);
                    if (buffer[nidx].a < rainInt)
                        buffer[nidx] = new Color32(color.r, color.g, color.b, rainInt);
                }
            }
        }
    }

    // --- Sweep Noise: random noise across bearing range ---
    private void PaintSweepNoise(Color32[] buffer, int imgW, int imgH, Color32 color, int shipPx, int shipPy, float startBearing, float endBearing, float maxRange, float noiseProbability, float cameraYRotation)
    {
        float radarImageRadius = imgW * 0.5f;
        float bearingSpan = endBearing - startBearing;
        if (bearingSpan <= 0f) return;

        // The pixel count scales with the image radius and the degrees swept. A frame with a
        // larger time step gets proportionally more noise. The fraction left over carries to the
        // next frame, so less than one pixel per frame still adds up.
        noiseRemainder += noiseProbability * radarImageRadius * bearingSpan;
        int noisePixels = (int)noiseRemainder;
        noiseRemainder -= noisePixels;

        // Noise intensity range, darker than echoes.
        int minNoiseIntensity = (int)Mathf.Clamp(10f * gainMultiplier, 3f, 50f);
        int maxNoiseIntensity = (int)Mathf.Clamp(60f * gainMultiplier, 20f, 180f);

        for (int i = 0; i < noisePixels; i++)
        {
            // Subtracting the camera yaw turns world bearing into display angle, matching the
            // rotation applied to echoes.
            float az = (UnityEngine.Random.Range(startBearing, endBearing) - cameraYRotation) * Mathf.Deg2Rad;
            float dist = UnityEngine.Random.Range(2f, radarImageRadius);
            int nx = shipPx + (int)(Mathf.Sin(az) * dist);
            int ny = shipPy + (int)(Mathf.Cos(az) * dist);

            if (nx >= 0 && ny >= 0 && nx < imgW && ny < imgH)
            {
                int idx = nx + ny * imgW;
                // The integer upper bound is exclusive, so maxNoiseIntensity itself is never
                // drawn.
                byte noiseInt = (byte)UnityEngine.Random.Range(minNoiseIntensity, maxNoiseIntensity);
                if (buffer[idx].a < noiseInt)
                    buffer[idx] = new Color32(color.r, color.g, color.b, noiseInt);
            }
        }
    }

    /// <summary>
    /// Called by external code to check where the sweep currently is
    /// </summary>
    public float GetCurrentBearing() => currentBearing;

    /// <summary>
    /// Reset sweep to bearing 0
    /// </summary>
    public void ResetSweep()
    {
        currentBearing = 0f;
    }

    /// <summary>
    /// Update gain setting
    /// </summary>
    public void SetGain(float gain) => gainMultiplier = gain;

    /// <summary>
    /// Update sea clutter
    /// </summary>
    public void SetSeaClutter(float value) => seaClutterIntensity = Mathf.Clamp01(value);
    public void SetRainAntiClutter(float value) => rainAntiClutter = Mathf.Clamp01(value);
}
