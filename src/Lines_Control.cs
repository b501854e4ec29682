using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Lines_Control : MonoBehaviour
{

	/// <summary>
	/// ebl1 and ebl2 are drawn as circles by desenhar_circulo, vrm1 and vrm2 as two-point lines
	/// from the own ship, and the two *_center renderers hold the five-point crosses that mark
	/// off-center points.
	/// </summary>
	public LineRenderer linha_proa, ebl1, ebl2, vrm1, vrm2, ebl1_center, ebl2_center;
	/// <summary>
	/// Ring i gets radius anel_base * (i + 1) in alterar_raio; the active state of aneis[0] is read
	/// as the state of every ring, both in ligar_rings and in the Update label check.
	/// </summary>
	public LineRenderer[] aneis;
	public TextMeshProUGUI raio_atual_txt;
	/// <summary>
	/// Readouts for the two parallel lines; the distance and bearing labels are refreshed only
	/// while their adjust mode runs.
	/// </summary>
	public TextMeshProUGUI p1_dist_atual, p2_dist_atual;
	public TextMeshProUGUI p1_brg_atual, p2_brg_atual;
	public TextMeshProUGUI p1_on, p2_on;
	public TextMeshProUGUI ebl1_txt, ebl2_txt, vrm1_txt, vrm2_txt;
	public TextMeshProUGUI ebl1_unit, ebl2_unit;
	public TextMeshProUGUI vrm1_rel_txt, vrm2_rel_txt;
	/// <summary>
	/// Ring spacing in meters; alterar_raio replaces the inspector value with one sixth of the
	/// current range during Start.
	/// </summary>
	public float anel_base = 0.5f;

	[SerializeField]
	private int raio_atual = 1;
	private float[] tabela_valores = { 0.125f, 0.25f, 0.5f, 0.75f, 1f, 1.5f, 3f, 6f};

	/// <summary>
	/// Line widths indexed by the radar's range_atual, so that index must stay below 10, the table
	/// length; widths grow from 0.25 at index 0 to 72 at index 9.
	/// </summary>
	public float[] tabela_aneis_tamanho = { 0.25f, 0.5f, 1f, 1.5f, 3f, 6f, 12f, 24f, 48f, 72f };

	/// <summary>
	/// Ship transform taken from Raycast_Radar_Script in Start; its Ship_Script.hdg and its yaw
	/// drive the heading line and the relative bearing readouts.
	/// </summary>
	Transform pos_navio;

	/// <summary>
	/// Scratch transform shared by every drawing method: each sets position and rotation first and
	/// then uses Translate along its own forward axis to reach points, so whatever it holds between
	/// calls carries no meaning.
	/// </summary>
	public GameObject reference; // referencia para rotacao

	/// <summary>
	/// The two parallel index lines cloned from linha_proa in Start; indexes 0 and 1 match
	/// paralela_atual and the p1/p2 fields.
	/// </summary>
	public List<LineRenderer> paralelas_indexadas = new List<LineRenderer>();

	/// <summary>
	/// Last image offset seen by ajustando_offcenter; both start at 0, so the rings are not moved
	/// until the offset first differs from zero.
	/// </summary>
	private float offcenter_x_anterior, offcenter_y_anterior;

	public bool criando_paralela;

	public bool setando_direcao, setando_posicao;

	public bool set_ebl, set_vrm, setando_ebl_vrm;

	/// <summary>
	/// Used by criando_paralela_indexada as the index of the clone it just added, which requires
	/// this count to equal paralelas_indexadas.Count before each Add.
	/// </summary>
	private int qtd_paralelas;

	public GameObject onwship_reference;
	public GameObject ebl_vrm_reference;
	public GameObject ownship_real;

	/// <summary>
	/// Circle radii in meters; the default 185 m shows as 0.100 NM, since 185 / 1852 is about
	/// 0.0999.
	/// </summary>
	public float ebl1_value = 185f, ebl2_value = 185f;

	/// <summary>
	/// dist_p*: parallel offset in meters, negative values put the line on the other side; brg_p*:
	/// parallel bearing in degrees, kept between -360 and 360; vrm*_value: bearing of each line in
	/// degrees.
	/// </summary>
	public float dist_p1, dist_p2, brg_p1, brg_p2, vrm1_value, vrm2_value;
	/// <summary>
	/// paralela_atual picks the parallel line (0 or 1) the setters change; vrm_ebl_atual picks the
	/// target of set_ebl_vrm, 1 and 2 being the circles and 3 and 4 the bearing lines.
	/// </summary>
	private int paralela_atual, vrm_ebl_atual;

	/// <summary>
	/// When true, the line's readout is its angle relative to the ship's hdg and is marked "(R)";
	/// when false, the stored angle is shown, marked "(T)".
	/// </summary>
	public bool vrm_1_rel, vrm_2_rel;

	/// <summary>
	/// Raised by ligar_oc_vrm_ebl to arm the next pick of an off-center point; lowered by
	/// calcular_oc_vrm_ebl once the pick is taken.
	/// </summary>
	public bool oc_vrm1_bool, oc_vrm2_bool, oc_ebl1_bool, oc_ebl2_bool;
	/// <summary>
	/// Off-center points stored relative to onwship_reference at pick time; Vector3.zero means
	/// none, so every comparison with zero is the on/off switch for off-center drawing, and the vrm
	/// and ebl points of a pair are set and cleared together.
	/// </summary>
	private Vector3 oc_vrm1 = Vector3.zero, oc_vrm2 = Vector3.zero, oc_ebl1 = Vector3.zero, oc_ebl2 = Vector3.zero, oc_ebl1_base = Vector3.zero, oc_ebl2_base = Vector3.zero;

	/// <summary>
	/// Ship position stored when the first or second off-center point was picked; later frames
	/// subtract it to find how far the picture has moved since.
	/// </summary>
	private Vector3 navio_pos_rel_1 = Vector3.zero, navio_pos_rel_2 = Vector3.zero, navio_pos_rel_giro = Vector3.zero;
	
	private Camera main_camera;

	/// <summary>
	/// Lets a caller take the off-center pick at the current pointer position without a left click;
	/// cleared as soon as it is used.
	/// </summary>
	public bool click_oc_ebl;
	/// <summary>
	/// One-shot flag that sends set_ebl_vrm into its wheel-step branch even when the pointer is
	/// inside the range circle; reset there on use.
	/// </summary>
	public bool setando_ebl_teclado;
	/// <summary>
	/// Sign of a keyboard step for the parallel lines, positive up and negative down, read like a
	/// wheel notch and reset to 0 by alterar_dist_paralela and alterar_brg_paralela on every call.
	/// </summary>
	public int dir_scroll_teclado_furuno;

	void Start()
	{

		// Requires Raycast_Radar_Script on the same object; the later steps depend on its ship,
		// camera and range data.
		pos_navio = this.GetComponent<Raycast_Radar_Script>().navio.transform;
		main_camera = this.GetComponent<Raycast_Radar_Script>().main_camera;
		// Placeholder only; alterar_raio on the next line replaces it with the label for the real
		// range.
		raio_atual_txt.text = "0.5 NM";
		alterar_raio();

		//pegar a posição atual do navio e deixar a linha reta ali
		linha_proa.SetVertexCount(2);
		// Point 0 at the ship, point 1 found by facing hdg and moving 50000 units ahead, then
		// flattened to y = 0 so the line lies in the radar plane.
		linha_proa.SetPosition(0, pos_navio.position);
		reference.transform.position = pos_navio.position;
		reference.transform.eulerAngles = new Vector3(0, pos_navio.GetComponent<Ship_Script>().hdg, 0);
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		reference.transform.position = new Vector3(reference.transform.position.x, 0f, reference.transform.position.z);
		linha_proa.SetPosition(1, reference.transform.position);
		// Cloned after alterar_raio, so the copies inherit the width it just set; both start
		// hidden and run along +z through the first line's position.
		criando_paralela_indexada(); // cria as duas paralelas logo de inicio, restrições de operação, não afeta nada no funcionamento, por enquanto
		criando_paralela_indexada();
		// Initial circles at the default radius of 185 m around ownship_real.
		desenhar_circulo(ebl1, ebl1_value);
		desenhar_circulo(ebl2, ebl2_value);
		// Only point 0 of each bearing line is set here, 50000 units out along its angle from
		// onwship_reference; atualizar_ebl_vrm redraws both points from the first frame on.
		reference.transform.position = new Vector3(onwship_reference.transform.position.x, 0f, onwship_reference.transform.position.z);
		reference.transform.eulerAngles = new Vector3(0f, vrm1_value, 0f);
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		vrm1.SetPosition(0, reference.transform.position);
		reference.transform.position = new Vector3(onwship_reference.transform.position.x, 0f, onwship_reference.transform.position.z);
		reference.transform.eulerAngles = new Vector3(0f, vrm2_value, 0f);
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		vrm2.SetPosition(0, reference.transform.position);

		// Flips the rings once from whatever state the scene gave them.
		ligar_rings();


	}

	// Update is called once per frame
	void Update()
	{

		// Order matters: the offset is applied before the lines that use it, and the adjust modes
		// run before atualizar_ebl_vrm, which redraws circles and bearing lines from their stored
		// values every frame, so those values are what persists.
		ajustando_offcenter();

		ajustando_linha_proa();

		// Each adjust mode runs every frame while its flag is set; a mouse click inside the called
		// method clears the flag.
		if (setando_direcao)
		{
			alterar_brg_paralela();
		}
		if (setando_posicao)
		{
			alterar_dist_paralela();
		}
		if (setando_ebl_vrm)
		{
			set_ebl_vrm();
		}
		
		atualizar_ebl_vrm();

		// While the rings are hidden the label reads "--"; when they come back, that "--" is the
		// cue to recompute the label and redraw the rings once.
		if (!aneis[0].gameObject.activeSelf)
		{
			raio_atual_txt.text = "--";
		}
		else if (raio_atual_txt.text == "--")
		{
			alterar_raio();
		}

		float offset_img_x = this.GetComponent<Raycast_Radar_Script>().offset_img_x, offset_img_y = this.GetComponent<Raycast_Radar_Script>().offset_img_y;

		// Image offset rotated by the ship's yaw θ: x' = x cos θ + y sin θ and z' = y cos θ − x
		// sin θ; for θ = 90 and offset (10, 0) this gives (0, −10).
		ebl_vrm_reference.transform.localPosition = new Vector3(offset_img_x * Mathf.Cos(pos_navio.transform.eulerAngles.y * Mathf.Deg2Rad) + offset_img_y * Mathf.Sin(pos_navio.transform.eulerAngles.y * Mathf.Deg2Rad), 0f, offset_img_y * Mathf.Cos(pos_navio.transform.eulerAngles.y * Mathf.Deg2Rad) + offset_img_x * -Mathf.Sin(pos_navio.transform.eulerAngles.y * Mathf.Deg2Rad));

		// onwship_reference gets the offset without rotation; off-center picks and the parallel
		// lines are measured from it.
		onwship_reference.transform.localPosition = new Vector3(this.GetComponent<Raycast_Radar_Script>().offset_img_x, 0f, this.GetComponent<Raycast_Radar_Script>().offset_img_y);

		//verificar o ativado e desativado de EBL_CENTER

		if (!ebl1.gameObject.activeSelf && !vrm1.gameObject.activeSelf)
		{
			ebl1_center.gameObject.SetActive(false);
		}
		if (!ebl2.gameObject.activeSelf && !vrm2.gameObject.activeSelf)
		{
			ebl2_center.gameObject.SetActive(false);
		}

		calcular_oc_vrm_ebl();

		// The parallel lines are children of onwship_reference; zeroing their world rotation every
		// frame keeps the parent from turning them, so their two points alone set their direction.
		for (int i = 0; i < paralelas_indexadas.Count; i++)
        {
			paralelas_indexadas[i].gameObject.transform.eulerAngles = new Vector3(0, 0, 0);
        }

	}

	void ajustando_offcenter()
	{
		float offset_img_x = 0, offset_img_y = 0;
		offset_img_x = this.GetComponent<Raycast_Radar_Script>().offset_img_x;
		offset_img_y = this.GetComponent<Raycast_Radar_Script>().offset_img_y;

		// The heading line follows the offset every frame, while the rings are moved only when the
		// offset differs from the cached one.
		linha_proa.transform.localPosition = new Vector3(offset_img_x, 0f, offset_img_y);

		if (offset_img_x != offcenter_x_anterior || offset_img_y != offcenter_y_anterior)
		{
			for (int j = 0; j < aneis.Length; j++)
			{
				aneis[j].transform.localPosition = new Vector3(offset_img_x, 0f, offset_img_y);
			}
			offcenter_x_anterior = offset_img_x;
			offcenter_y_anterior = offset_img_y;
		}
	}

	void ajustando_linha_proa()
	{
		// reference sits at the origin facing hdg minus the ship's yaw: hdg 45 with yaw 45 gives
		// 0, a line along +z, and hdg 50 with yaw 45 gives 5 degrees.
		reference.transform.position = Vector3.zero;
		linha_proa.SetPosition(0, Vector3.zero);
		reference.transform.eulerAngles = new Vector3(0, pos_navio.GetComponent<Ship_Script>().hdg - pos_navio.eulerAngles.y, 0);
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		// y is forced to 0 so the far end stays in the radar plane.
		linha_proa.SetPosition(1, new Vector3(reference.transform.position.x, 0, reference.transform.position.z));
	}

	public void desenhar_circulo(LineRenderer LineDrawer, float radius)
	{
		// 101 points in 3.6 degree steps, the last at 360 degrees landing on the first to close
		// the ring; x = sin and z = cos, so angle 0 lies on +z and 90 on +x, e.g. radius 926 puts
		// point 25 at (926, 0, 0). The center is chosen by parent name, so moving a renderer under
		// another parent changes which center it gets.
		if (LineDrawer.gameObject.transform.parent.name == "Aneis")
		{
			// Rings under "Aneis" are drawn around the local origin.
			float x;
			float y = 0f;
			float z;
			int res = 100;

			float angle = 0f;


			//desenhando o circulo
			LineDrawer.SetVertexCount(res + 1);
			for (int i = 0; i < (res + 1); i++)
			{
				x = Mathf.Sin(Mathf.Deg2Rad * angle) * radius;
				z = Mathf.Cos(Mathf.Deg2Rad * angle) * radius;

				LineDrawer.SetPosition(i, new Vector3(x, y, z));
				angle += (360f / res);
			}
		}
		else
		{
			// Every other renderer is drawn around the world position of ownship_real, so its
			// circle has to be redrawn each frame to follow the ship.
			float x;
			float y = 0f;
			float z;
			int res = 100;

			float angle = 0f;

			//desenhando o circulo
			LineDrawer.SetVertexCount(res + 1);
			for (int i = 0; i < (res + 1); i++)
			{
				x = Mathf.Sin(Mathf.Deg2Rad * angle) * radius + ownship_real.transform.position.x;
				z = Mathf.Cos(Mathf.Deg2Rad * angle) * radius + ownship_real.transform.position.z;

				LineDrawer.SetPosition(i, new Vector3(x, y, z));
				angle += (360f / res);
			}
		}

	}

	public void alterar_raio()
	{
		// One sixth of the current range, giving six rings out to the range edge.
		anel_base = this.GetComponent<Raycast_Radar_Script>().range_list[this.GetComponent<Raycast_Radar_Script>().range_atual] / 6;

		// Integer division on the left only equals the float quotient for a whole NM: range 11112
		// m gives 1852, 1 == 1.0, "1 NM"; range 5556 m gives 926, 0 against 0.5, "0.50 NM".
		if ((int)anel_base / 1852 == (anel_base / 1852f))
		{
			raio_atual_txt.text = (anel_base / 1852f).ToString().Replace(",", ".") + " NM";
		}
		else
		{
			raio_atual_txt.text = (anel_base / 1852f).ToString("#0.00").Replace(",", ".") + " NM";
		}

		//aumentando os multiplicadores
		int temp_range = this.GetComponent<Raycast_Radar_Script>().range_atual;
		// Radii 926, 1852, 2778 and so on for spacing 926; every overlay gets the width for the
		// current range index.
		for (int i = 0; i < aneis.Length; i++)
		{
			desenhar_circulo(aneis[i], anel_base + (i * anel_base));
			aneis[i].widthMultiplier = tabela_aneis_tamanho[temp_range];
		}
		linha_proa.widthMultiplier = tabela_aneis_tamanho[temp_range];
		for (int i = 0; i < paralelas_indexadas.Count; i++)
        {
			paralelas_indexadas[i].widthMultiplier = tabela_aneis_tamanho[temp_range];
        }
		ebl1.widthMultiplier = tabela_aneis_tamanho[temp_range];
		ebl2.widthMultiplier = tabela_aneis_tamanho[temp_range];
		vrm1.widthMultiplier = tabela_aneis_tamanho[temp_range];
		vrm2.widthMultiplier = tabela_aneis_tamanho[temp_range];
		ebl1_center.widthMultiplier = tabela_aneis_tamanho[temp_range];
		ebl2_center.widthMultiplier = tabela_aneis_tamanho[temp_range];

		// Both reference objects go back to the unrotated offset here; Update re-rotates
		// ebl_vrm_reference on the next frame.
		ebl_vrm_reference.transform.localPosition = new Vector3(this.GetComponent<Raycast_Radar_Script>().offset_img_x, 0f, this.GetComponent<Raycast_Radar_Script>().offset_img_y);
		onwship_reference.transform.localPosition = new Vector3(this.GetComponent<Raycast_Radar_Script>().offset_img_x, 0f, this.GetComponent<Raycast_Radar_Script>().offset_img_y);
	}



	//CONTROLE PARALELAS

	public void set_criando_paralela()
	{
		// Only raises the flag and the counter; no line is added to paralelas_indexadas here.
		criando_paralela = true;
		qtd_paralelas++;
	}

	void criando_paralela_indexada()
	{
		// The copy takes linha_proa's settings, then is re-parented under onwship_reference,
		// hidden and colored red.
		paralelas_indexadas.Add(Instantiate(linha_proa));
		paralelas_indexadas[qtd_paralelas].gameObject.transform.SetParent(onwship_reference.transform);
		paralelas_indexadas[qtd_paralelas].gameObject.SetActive(false);
		paralelas_indexadas[qtd_paralelas].SetColors(new Color(1f, 0f, 0f), new Color(1f, 0f, 0f));
		// After SetParent the clone keeps its world position, so its local position is reset to
		// sit on onwship_reference.
		paralelas_indexadas[qtd_paralelas].transform.localPosition = Vector3.zero;
		// paralela_atual is 0 at Start, so both lines are built through the first clone's
		// position.
		reference.transform.position = paralelas_indexadas[paralela_atual].gameObject.transform.position;
		reference.transform.eulerAngles = new Vector3(0, 0, 0);
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		paralelas_indexadas[qtd_paralelas].SetPosition(0, reference.transform.position);
		reference.transform.Translate(0.0f, 0.0f, -50000f * 2);
		paralelas_indexadas[qtd_paralelas].SetPosition(1, reference.transform.position);
		// Keeps the counter equal to the list length for the next call.
		qtd_paralelas++;
	}

	void alterar_dist_paralela()
	{
		if (paralela_atual == 0)
		{
			// The point lies dist along the direction 90 degrees clockwise of brg, since (cos b,
			// 0, −sin b) is the unit vector at yaw b + 90; brg 0 and dist 1852 give (1852, 0, 0),
			// with the line then running along +z through it.
			reference.transform.position = new Vector3(Mathf.Cos(brg_p1 * Mathf.Deg2Rad) * dist_p1, 0f, -Mathf.Sin(brg_p1 * Mathf.Deg2Rad) * dist_p1);

			reference.transform.eulerAngles = new Vector3(0f, brg_p1, 0f);
			if (Input.mouseScrollDelta.y > 0f || this.dir_scroll_teclado_furuno > 0)
			{
				dist_p1 += 18.52f; // +0.01NM a cada mudança positiva
			}
			else if (Input.mouseScrollDelta.y < 0f || this.dir_scroll_teclado_furuno < 0)
			{
				dist_p1 -= 18.52f; // -0.01NM a cada mudança negativa
			}
			// Within one NM on either side three decimals are shown, otherwise two: 925.9 gives
			// "0.500 NM" and 3704 gives "2.00 NM"; negative distances keep their sign.
			if (dist_p1 < 1852 && dist_p1 > -1852)
			{
				p1_dist_atual.text = (dist_p1 / 1852f).ToString("#0.000").Replace(",", ".") + " NM";
			}
			else
			{
				p1_dist_atual.text = (dist_p1 / 1852f).ToString("#0.00").Replace(",", ".") + " NM";
			}


		}
		else if (paralela_atual == 1)
		{
			reference.transform.position = new Vector3(Mathf.Cos(brg_p2 * Mathf.Deg2Rad) * dist_p2, 0f, -Mathf.Sin(brg_p2 * Mathf.Deg2Rad) * dist_p2);

			reference.transform.eulerAngles = new Vector3(0f, brg_p2, 0f);
			if (Input.mouseScrollDelta.y > 0f || this.dir_scroll_teclado_furuno > 0f)
			{
				dist_p2 += 18.52f; // +0.01NM a cada mudança positiva
			}
			else if (Input.mouseScrollDelta.y < 0f || this.dir_scroll_teclado_furuno < 0f)
			{
				dist_p2 -= 18.52f; // -0.01NM a cada mudança negativa
			}
			if (dist_p2 < 1852 && dist_p2 > -1852)
			{
				p2_dist_atual.text = (dist_p2 / 1852f).ToString("#0.000").Replace(",", ".") + " NM";
			}
			else
			{
				p2_dist_atual.text = (dist_p2 / 1852f).ToString("#0.00").Replace(",", ".") + " NM";
			}
		}
		// The ends go 50000 units out each way along brg through the offset point.
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		paralelas_indexadas[paralela_atual].SetPosition(0, reference.transform.position);
		reference.transform.Translate(0.0f, 0.0f, -50000f * 2);
		paralelas_indexadas[paralela_atual].SetPosition(1, reference.transform.position);

		// Either mouse button ends distance mode.
		if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0)) setando_posicao = false;

		// A keyboard step counts once; without this reset it would repeat every frame.
		this.dir_scroll_teclado_furuno = 0;


	}

	void alterar_brg_paralela()
    {
		
		// The position uses the stored distance; only the bearing changes in this mode.
		if (paralela_atual == 0)
		{
			reference.transform.position = new Vector3(Mathf.Cos(brg_p1 * Mathf.Deg2Rad) * dist_p1, 0f, -Mathf.Sin(brg_p1 * Mathf.Deg2Rad) * dist_p1);
			// Two separate ifs, so a wheel notch up and a keyboard step down in the same frame
			// cancel out.
			if (Input.mouseScrollDelta.y > 0f || this.dir_scroll_teclado_furuno > 0f)
			{
				brg_p1 += 0.5f;
			}
			if (Input.mouseScrollDelta.y < 0f || this.dir_scroll_teclado_furuno < 0f)
			{
				brg_p1 -= 0.5f;
			}
			reference.transform.eulerAngles = new Vector3(0f, brg_p1, 0f);
		}
		else if (paralela_atual == 1)
		{
			reference.transform.position = new Vector3(Mathf.Cos(brg_p2 * Mathf.Deg2Rad) * dist_p2, 0f, -Mathf.Sin(brg_p2 * Mathf.Deg2Rad) * dist_p2);
			if (Input.mouseScrollDelta.y > 0f || this.dir_scroll_teclado_furuno > 0f)
			{
				brg_p2 += 0.5f;
			}
			if (Input.mouseScrollDelta.y < 0f || this.dir_scroll_teclado_furuno < 0f)
			{
				brg_p2 -= 0.5f;
			}
			reference.transform.eulerAngles = new Vector3(0f, brg_p2, 0f);
		}
		// Steps are 0.5 degrees, so one correction is enough to keep the value inside −360 to 360:
		// 359.5 + 0.5 = 360 becomes 0.
		if (brg_p1 >= 360f) brg_p1 -= 360f;
		if (brg_p2 >= 360f) brg_p2 -= 360f;
		if (brg_p1 <= -360f) brg_p1 += 360f;
		if (brg_p2 <= -360f) brg_p2 += 360f;
		reference.transform.Translate(0.0f, 0.0f, 50000f);
		paralelas_indexadas[paralela_atual].SetPosition(0, reference.transform.position);
		reference.transform.Translate(0.0f, 0.0f, -50000f * 2);
		paralelas_indexadas[paralela_atual].SetPosition(1, reference.transform.position);
		

		// Negative bearings are shown as 360 + b, so −30 reads "330.0º"; both labels are refreshed
		// whichever line is being changed.
		if(brg_p1 >= 0f)
        {
			p1_brg_atual.text = brg_p1.ToString("#0.0").Replace(",", ".") + "º";
		}
		else
        {
			p1_brg_atual.text = (360f + brg_p1).ToString("#0.0").Replace(",", "." )+ "º";
        }
		if(brg_p2 >= 0f)
        {
			p2_brg_atual.text = brg_p2.ToString("#0.0").Replace(",", ".") + "º";

		}
		else
        {
			p2_brg_atual.text = (360f + brg_p2).ToString("#0.0").Replace(",", ".") + "º";
		}

		// Either mouse button ends bearing mode; the keyboard step is consumed below.
		if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0)) setando_direcao = false;

		this.dir_scroll_teclado_furuno = 0;
	}

	public void ativar_paralela(int valor)
	{
		// valor must index an existing line, 0 or 1 after Start.
		paralelas_indexadas[valor].gameObject.SetActive(!paralelas_indexadas[valor].gameObject.activeSelf);
		if (valor == 0 && paralelas_indexadas[valor].gameObject.activeSelf)
		{
			p1_on.text = "ON";
			this.paralela_atual = 0;
			// Turning a line on also selects it and draws it at once at its stored offset and
			// bearing; that call also applies any wheel input of this frame and clears the
			// keyboard step.
			alterar_dist_paralela();
		}
		else if(valor == 0)
        {
			p1_on.text = "OFF";
		}
		if (valor == 1 && paralelas_indexadas[valor].gameObject.activeSelf)
		{
			p2_on.text = "ON";
			this.paralela_atual = 1;
			alterar_dist_paralela();
		}
		else if(valor == 1)
        {
			p2_on.text = "OFF";
        }

	}

	public void setar_brg(int valor)
	{
		// Bearing and distance modes are exclusive; each setter turns the other off.
		this.paralela_atual = valor;
		this.setando_direcao = true;
		this.setando_posicao = false;
	}
	public void setar_dist(int valor)
	{
		this.paralela_atual = valor;
		this.setando_posicao = true;
		this.setando_direcao = false;
	}

	// FIM DO CONTROLE DE PARALELAS

	//CONTROLE DE EBL E VRM

	public void ligar_ebl_VRM(int valor)
	{
		// 1 and 2 toggle the circles, 3 and 4 the bearing lines; any other value toggles nothing
		// but still becomes vrm_ebl_atual and refreshes the labels.
		if (valor == 1)
		{


			ebl1.gameObject.SetActive(!ebl1.gameObject.activeSelf);
		}
		if (valor == 2)
		{

			ebl2.gameObject.SetActive(!ebl2.gameObject.activeSelf);
		}
		if (valor == 3)
		{

			vrm1.gameObject.SetActive(!vrm1.gameObject.activeSelf);
		}
		if (valor == 4)
		{

			vrm2.gameObject.SetActive(!vrm2.gameObject.activeSelf);
		}
		vrm_ebl_atual = valor;
		// 1 and 2 set vrm_selecionada, 3 and 4 set ebl_selecionada on the component fetched here,
		// which must exist on the same object.
		if (vrm_ebl_atual == 1) this.GetComponent<Teclado_Furuno>().vrm_selecionada = 1;
		else if (vrm_ebl_atual == 2) this.GetComponent<Teclado_Furuno>().vrm_selecionada = 2;
		else if (vrm_ebl_atual == 3) this.GetComponent<Teclado_Furuno>().ebl_selecionada = 1;
		else if (vrm_ebl_atual == 4) this.GetComponent<Teclado_Furuno>().ebl_selecionada = 2;

		if (!ebl1.gameObject.activeSelf)
		{
			ebl1_txt.text = "--";
		}
		else
		{
			// Values below 1852 m, one NM, get three decimals: the default 185 reads "0.100".
			if (ebl1_value < 1852 || ebl1_value < -1852)
			{
				ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.000").Replace(",", ".");
				ebl1_unit.text = "NM";
			}
			else
			{
				ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.00").Replace(",", ".");
				ebl1_unit.text = "NM";
			}
		}

		if (!ebl2.gameObject.activeSelf)
		{
			ebl2_txt.text = "--";
		}
		else
		{
			if (ebl2_value < 1852 || ebl2_value < -1852)
			{
				ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.000").Replace(",", ".");
				ebl2_unit.text = "NM";
			}
			else
			{
				ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.00").Replace(",", ".");
				ebl2_unit.text = "NM";
			}
		}

		// Line labels are only cleared here; atualizar_ebl_vrm fills them every frame while the
		// line is on.
		if (!vrm1.gameObject.activeSelf)
		{
			vrm1_txt.text = "--";
		}

		if (!vrm2.gameObject.activeSelf)
		{
			vrm2_txt.text = "--";
		}
	}

	public void setar_ebl_vrm(int valor)
	{
		// set_ebl_vrm then runs from Update every frame until a mouse click clears the flag.
		setando_ebl_vrm = true;
		vrm_ebl_atual = valor;
	}

	public void set_ebl_vrm()
	{
		Camera main_camera = this.GetComponent<Raycast_Radar_Script>().main_camera;
		float offset_img_x = this.GetComponent<Raycast_Radar_Script>().offset_img_x, offset_img_y = this.GetComponent<Raycast_Radar_Script>().offset_img_y;

		// Camera yaw, used to rotate the image offset into world space the same way Update rotates
		// it with the ship's yaw.
		float cos = Mathf.Cos(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad), sin = Mathf.Sin(main_camera.transform.eulerAngles.y * Mathf.Deg2Rad);

		bool dentro_circulo = true;

		// Pointer projected into the world and flattened to y = 0.
		Vector3 pos_mouse = (main_camera).ScreenToWorldPoint(Input.mousePosition);

		pos_mouse = new Vector3(pos_mouse.x, 0, pos_mouse.z);

		// reference now sits at the ship; the wheel-step branch for the bearing lines draws from
		// here.
		reference.transform.position = new Vector3(pos_navio.position.x, 0, pos_navio.position.z);
		// Beyond the full range from the ship the pointer is taken as off the picture, and the
		// wheel steps the value; inside, the pointer position sets it directly.
		if (Vector3.Distance(reference.transform.position, pos_mouse) > this.GetComponent<Raycast_Radar_Script>().range_list[this.GetComponent<Raycast_Radar_Script>().range_atual])
		{
			dentro_circulo = false;
		}

		if (!dentro_circulo || setando_ebl_teclado)
		{
			setando_ebl_teclado = false;

			if (vrm_ebl_atual == 1)
			{
				// Returning while the target is hidden also skips the click check at the end, so
				// the mode stays set.
				if (!ebl1.gameObject.activeSelf) return;

				// Radius steps of 18.52 m per notch, clamped at 0 below.
				if (Input.mouseScrollDelta.y > 0f)
				{
					ebl1_value += 18.52f; // +0.01NM a cada mudança positiva
				}
				else if (Input.mouseScrollDelta.y < 0f)
				{
					ebl1_value -= 18.52f; // -0.01NM a cada mudança negativa
				}

				if (ebl1_value < 0f) ebl1_value = 0f; // VALOR MINIMO de ebl1_value (0 praticamente);

				if (ebl1_value < 1852 && ebl1_value > -1852)
				{
					ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.000").Replace(",", ".");
					ebl1_unit.text = "NM";
				}
				else
				{
					ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.00").Replace(",", ".");
					ebl1_unit.text = "NM";
				}
				desenhar_circulo(ebl1, ebl1_value);


			}
			if (vrm_ebl_atual == 2)
			{
				if (!ebl2.gameObject.activeSelf) return;

				if (Input.mouseScrollDelta.y > 0f)
				{
					ebl2_value += 18.52f; // +0.01NM a cada mudança positiva
				}
				else if (Input.mouseScrollDelta.y < 0f)
				{
					ebl2_value -= 18.52f; // -0.01NM a cada mudança negativa
				}
				if (ebl2_value < 0f) ebl2_value = 0f;

				if (ebl2_value < 1852 && ebl2_value > -1852)
				{
					ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.000").Replace(",", ".");
					ebl2_unit.text = "NM";
				}
				else
				{
					ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.00").Replace(",", ".");
					ebl2_unit.text = "NM";
				}

				desenhar_circulo(ebl2, ebl2_value);

			}
			if (vrm_ebl_atual == 3)
			{
				if (!vrm1.gameObject.activeSelf) return;

				if (Input.mouseScrollDelta.y > 0f)
				{
					vrm1_value += 0.1f; // +0.1º a cada mudança positiva
				}
				else if (Input.mouseScrollDelta.y < 0f)
				{
					vrm1_value -= 0.1f; // -0.1º a cada mudança negativa
				}
				// Wraps to 0–360: 0 − 0.1 becomes 359.9.
				if (vrm1_value < 0f) vrm1_value += 360f;
				if (vrm1_value > 360f) vrm1_value -= 360f;
				// The line starts at the ship and ends 50000 units out along the new angle.
				vrm1.SetPosition(0, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, vrm1_value, 0);
				reference.transform.Translate(0.0f, 0.0f, 50000f);

				vrm1.SetPosition(1, reference.transform.position);


			}
			if (vrm_ebl_atual == 4)
			{
				if (!vrm2.gameObject.activeSelf) return;

				if (Input.mouseScrollDelta.y > 0f)
				{
					vrm2_value += 0.1f; // +0.1º a cada mudança positiva
				}
				else if (Input.mouseScrollDelta.y < 0f)
				{
					vrm2_value -= 0.1f; // -0.1º a cada mudança negativa
				}
				if (vrm2_value < 0f) vrm2_value += 360f;
				if (vrm2_value > 360f) vrm2_value -= 360f;
				vrm2.SetPosition(1, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, vrm2_value, 0);
				reference.transform.Translate(0.0f, 0.0f, 50000f);
				vrm2.SetPosition(0, reference.transform.position);


			}
		}
		else
		{
			// Pointer branch: circles take their radius from the pointer distance, lines their
			// angle from the pointer direction.
			if (vrm_ebl_atual == 1)
			{
				if (!ebl1.gameObject.activeSelf) return;
				Vector3 screenPos = main_camera.ScreenToWorldPoint(Input.mousePosition);

				// With an off-center point, the pointer is moved into the frame the point was
				// stored in: minus onwship_reference, plus the rotated offset, plus the ship's
				// travel since the pick.
				if (oc_ebl1 != Vector3.zero)
				{
					screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x + offset_img_x * cos + offset_img_y * sin + (pos_navio.position.x - this.navio_pos_rel_1.x), 0f, screenPos.z - this.onwship_reference.transform.position.z + offset_img_y * cos + offset_img_x * -sin + (pos_navio.position.z - this.navio_pos_rel_1.z));
				}
				else
				{
					screenPos = new Vector3(screenPos.x, 0f, screenPos.z);
				}

				// Radius is the distance from the center, own ship or off-center point plus the
				// rotated offset, to the pointer: center (0, 0, 0) and pointer (3, 0, 4) give 5 m.
				if (oc_ebl1 == Vector3.zero)
				{
					ebl1_value = Vector3.Distance(new Vector3(ownship_real.transform.position.x + offset_img_x * cos + offset_img_y * sin, 0, ownship_real.transform.position.z + offset_img_y * cos + offset_img_x * -sin), screenPos);
				}
				else
				{
					ebl1_value = Vector3.Distance(new Vector3(oc_ebl1.x + offset_img_x * cos + offset_img_y * sin, 0, oc_ebl1.z + offset_img_y * cos + offset_img_x * -sin), screenPos);
				}


				if (ebl1_value < 0f) ebl1_value = 0f; // VALOR MINIMO de ebl1_value (0 praticamente);


				if (ebl1_value < 1852 && ebl1_value > -1852)
				{
					ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.000").Replace(",", ".");
					ebl1_unit.text = "NM";
				}
				else
				{
					ebl1_txt.text = (ebl1_value / 1852f).ToString("#0.00").Replace(",", ".");
					ebl1_unit.text = "NM";
				}
				desenhar_circulo(ebl1, ebl1_value);


			}
			if (vrm_ebl_atual == 2)
			{
				if (!ebl2.gameObject.activeSelf) return;
				Vector3 screenPos = main_camera.ScreenToWorldPoint(Input.mousePosition);

				if(oc_ebl2 != Vector3.zero)
                {
					screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x + offset_img_x * cos + offset_img_y * sin + (pos_navio.position.x - this.navio_pos_rel_2.x), 0f, screenPos.z - this.onwship_reference.transform.position.z + offset_img_y * cos + offset_img_x * -sin + (pos_navio.position.z - this.navio_pos_rel_2.z));
                }
                else
                {
					screenPos = new Vector3(screenPos.x, 0f, screenPos.z);
				}

				if (oc_ebl2 == Vector3.zero)
				{
					ebl2_value = Vector3.Distance(new Vector3(ownship_real.transform.position.x + offset_img_x * cos + offset_img_y * sin, 0, ownship_real.transform.position.z + offset_img_y * cos + offset_img_x * -sin), screenPos);
				}
				else
				{
					ebl2_value = Vector3.Distance(new Vector3(oc_ebl2.x + offset_img_x * cos + offset_img_y * sin, 0, oc_ebl2.z + offset_img_y * cos + offset_img_x * -sin), screenPos);
				}
				if (ebl2_value < 0f) ebl2_value = 0f;

				if (ebl2_value < 1852 && ebl2_value > -1852)
				{
					ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.000").Replace(",", ".");
					ebl2_unit.text = "NM";
				}
				else
				{
					ebl2_txt.text = (ebl2_value / 1852f).ToString("#0.00").Replace(",", ".");
					ebl2_unit.text = "NM";
				}

				desenhar_circulo(ebl2, ebl2_value);

			}
			if (vrm_ebl_atual == 3)
			{
				if (!vrm1.gameObject.activeSelf) return;
				Vector3 screenPos = main_camera.ScreenToWorldPoint(Input.mousePosition);

				if (oc_ebl1 != Vector3.zero)
				{
					screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x + offset_img_x * cos + offset_img_y * sin + (pos_navio.position.x - this.navio_pos_rel_1.x), 0f, screenPos.z - this.onwship_reference.transform.position.z + offset_img_y * cos + offset_img_x * -sin + (pos_navio.position.z - this.navio_pos_rel_1.z));
				}
				else
				{
					screenPos = new Vector3(screenPos.x, 0f, screenPos.z);
				}

				// Standing at the pointer and looking at the center gives the bearing toward the
				// center; subtracting 180 turns it into the bearing from center to pointer.
				reference.transform.position = screenPos;

				if (oc_ebl1 == Vector3.zero)
				{
					reference.transform.LookAt(new Vector3(ownship_real.transform.position.x + offset_img_x * cos + offset_img_y * sin, 0, ownship_real.transform.position.z + offset_img_y * cos + offset_img_x * -sin));
				}
				else
				{
					reference.transform.LookAt(new Vector3(oc_ebl1.x + offset_img_x * cos + offset_img_y * sin, 0, oc_ebl1.z + offset_img_y * cos + offset_img_x * -sin));
				}
				// Pointer due east of the center: LookAt faces 270, and 270 − 180 = 90; results
				// fall in −180 to 180, and the labels add 360 to negatives.
				vrm1_value = reference.transform.eulerAngles.y - 180;

				// The line starts at the ship, or at the off-center point when one is set.
				if (oc_ebl1 == Vector3.zero)
				{
					reference.transform.position = new Vector3(ownship_real.transform.position.x, 0f, ownship_real.transform.position.z);
				}
				else
				{
					reference.transform.position = new Vector3(oc_vrm1.x, 0f, oc_vrm1.z);
				}
				vrm1.SetPosition(0, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, vrm1_value, 0);
				reference.transform.Translate(0.0f, 0.0f, 50000f);

				vrm1.SetPosition(1, reference.transform.position);


			}
			if (vrm_ebl_atual == 4)
			{
				if (!vrm2.gameObject.activeSelf) return;
				Vector3 screenPos = main_camera.ScreenToWorldPoint(Input.mousePosition);

				if (oc_ebl2 != Vector3.zero)
				{
					screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x + offset_img_x * cos + offset_img_y * sin + (pos_navio.position.x - this.navio_pos_rel_2.x), 0f, screenPos.z - this.onwship_reference.transform.position.z + offset_img_y * cos + offset_img_x * -sin + (pos_navio.position.z - this.navio_pos_rel_2.z));
				}
				else
				{
					screenPos = new Vector3(screenPos.x, 0f, screenPos.z);
				}

				reference.transform.position = screenPos;

				if (oc_ebl2 == Vector3.zero)
				{
					reference.transform.LookAt(new Vector3(ownship_real.transform.position.x + offset_img_x * cos + offset_img_y * sin, 0, ownship_real.transform.position.z + offset_img_y * cos + offset_img_x * -sin));

				}
				else
				{
					reference.transform.LookAt(new Vector3(oc_ebl2.x + offset_img_x * cos + offset_img_y * sin, 0, oc_ebl2.z + offset_img_y * cos + offset_img_x * -sin));
				}
				vrm2_value = reference.transform.eulerAngles.y - 180;

				// Chooses the start by oc_vrm2, which is set and cleared together with oc_ebl2, so
				// the choice matches the checks above.
				if (oc_vrm2 == Vector3.zero)
				{
					reference.transform.position = new Vector3(ownship_real.transform.position.x, 0f, ownship_real.transform.position.z);
				}
				else
				{
					reference.transform.position = new Vector3(oc_vrm2.x, 0f, oc_vrm2.z);
				}
				vrm2.SetPosition(1, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, vrm2_value, 0);
				reference.transform.Translate(0.0f, 0.0f, 50000f);

				vrm2.SetPosition(0, reference.transform.position);


			}
		}
		// Any mouse click ends the adjust mode.
		if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0)) setando_ebl_vrm = false;
	}

	private void atualizar_ebl_vrm()
	{
		// Redrawn every frame so the circles follow ownship_real.
		if (ebl1.gameObject.activeSelf) desenhar_circulo(ebl1, ebl1_value);
		if (ebl2.gameObject.activeSelf) desenhar_circulo(ebl2, ebl2_value);
		if (vrm1.gameObject.activeSelf)
		{
			// Line from the ship out 50000 units along the stored angle, redrawn every frame.
			reference.transform.position = new Vector3(ownship_real.transform.position.x, 0f, ownship_real.transform.position.z);
			vrm1.SetPosition(0, reference.transform.position);
			reference.transform.eulerAngles = new Vector3(0f, vrm1_value, 0f);
			reference.transform.Translate(0.0f, 0.0f, 50000f);
			vrm1.SetPosition(1, reference.transform.position);
			// Head-up display: the line is redrawn with the ship's yaw added, so a value of 90 at
			// yaw 30 is drawn at 120.
			if (this.GetComponent<Raycast_Radar_Script>().headUp == 1)
			{
				reference.transform.position = new Vector3(ownship_real.transform.position.x, 0, ownship_real.transform.position.z);
				vrm1.SetPosition(0, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0f, vrm1_value + ownship_real.transform.eulerAngles.y, 0f);
				reference.transform.Translate(0.0f, 0.0f, 50000f);
				vrm1.SetPosition(1, reference.transform.position);
			}
			if (!vrm_1_rel)
			{
				// True readout: negatives get 360 added, so −90 reads "270.0º".
				if (vrm1_value >= 0f) vrm1_txt.text = vrm1_value.ToString("#0.0").Replace(",", ".") + "º";
				else vrm1_txt.text = (360f + vrm1_value).ToString("#0.0").Replace(",", ".") + "º";
			}
			else
			{
				// Relative readout is value − hdg wrapped into 0–360, computed as 360 − (hdg −
				// value): hdg 30 and value 90 give 360 − (360 + 30 − 90) = 60; hdg 100 and value
				// 40 give 360 − 60 = 300; negative values are first moved into 0–360.
				if (vrm1_value >= 0f && pos_navio.GetComponent<Ship_Script>().hdg - vrm1_value >= 0f) vrm1_txt.text = (360f - (pos_navio.GetComponent<Ship_Script>().hdg - vrm1_value)).ToString("#0.0").Replace(",", ".") + "º";
				else if (vrm1_value >= 0f && pos_navio.GetComponent<Ship_Script>().hdg - vrm1_value < 0f) vrm1_txt.text = (360f - (360f + pos_navio.GetComponent<Ship_Script>().hdg - vrm1_value)).ToString("#0.0").Replace(",", ".") + "º";
				else if (vrm1_value < 0f && pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm1_value) >= 0f) vrm1_txt.text = (360f - (pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm1_value))).ToString("#0.0").Replace(",", ".") + "º";
				else vrm1_txt.text = (360f - (360f + pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm1_value))).ToString("#0.0").Replace(",", ".") + "º";
			}
			// Equal hdg and value give 360 − 0, shown as 0.0 instead of 360.0.
			if (vrm1_txt.text == "360.0º") vrm1_txt.text = "0.0º";
		}
		if (vrm2.gameObject.activeSelf)
		{
			reference.transform.position = new Vector3(ownship_real.transform.position.x, 0f, ownship_real.transform.position.z);
			vrm2.SetPosition(0, reference.transform.position);
			reference.transform.eulerAngles = new Vector3(0f, vrm2_value, 0f);
			reference.transform.Translate(0.0f, 0.0f, 50000f);
			vrm2.SetPosition(1, reference.transform.position);
			if (this.GetComponent<Raycast_Radar_Script>().headUp == 1)
			{
				reference.transform.position = new Vector3(ownship_real.transform.position.x, 0, ownship_real.transform.position.z);
				vrm2.SetPosition(0, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0f, vrm2_value + ownship_real.transform.eulerAngles.y, 0f);
				reference.transform.Translate(0.0f, 0.0f, 50000f);
				vrm2.SetPosition(1, reference.transform.position);
			}
			if (!vrm_2_rel)
			{
				if (vrm2_value >= 0f) vrm2_txt.text = vrm2_value.ToString("#0.0").Replace(",", ".") + "º";
				else vrm2_txt.text = (360f + vrm2_value).ToString("#0.0").Replace(",", ".") + "º";
			}
			else
			{
				if (vrm2_value >= 0f && pos_navio.GetComponent<Ship_Script>().hdg - vrm2_value >= 0f) vrm2_txt.text = (360f - (pos_navio.GetComponent<Ship_Script>().hdg - vrm2_value)).ToString("#0.0").Replace(",", ".") + "º";
				else if (vrm2_value >= 0f && pos_navio.GetComponent<Ship_Script>().hdg - vrm2_value < 0f) vrm2_txt.text = (360f - (360f + pos_navio.GetComponent<Ship_Script>().hdg - vrm2_value)).ToString("#0.0").Replace(",", ".") + "º";
				else if (vrm2_value < 0f && pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm2_value) >= 0f) vrm2_txt.text = (360f - (pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm2_value))).ToString("#0.0").Replace(",", ".") + "º";
				else vrm2_txt.text = (360f - (360f + pos_navio.GetComponent<Ship_Script>().hdg - (360f + vrm2_value))).ToString("#0.0").Replace(",", ".") + "º";
			}
			if (vrm2_txt.text == "360.0º") vrm2_txt.text = "0.0º";
		}
	}
	//FIM DO CONTROLE DE EBL E VRM

	public void ligar_rings()
	{
		// All rings follow ring 0, so a mixed state becomes uniform after one call.
		bool state = aneis[0].gameObject.activeSelf;
		for (int i = 0; i < aneis.Length; i++)
		{
			aneis[i].gameObject.SetActive(!state);
		}
	}

	public void set_vrm1_rel()
	{
		// Only switches the readout; the drawn line does not change.
		vrm_1_rel = !vrm_1_rel;
		if (vrm_1_rel) vrm1_rel_txt.text = "(R)";
		else vrm1_rel_txt.text = "(T)";
	}
	public void set_vrm2_rel()
	{
		vrm_2_rel = !vrm_2_rel;
		if (vrm_2_rel) vrm2_rel_txt.text = "(R)";
		else vrm2_rel_txt.text = "(T)";
	}

	public void ligar_linha_proa()
	{
		// Hidden and shown by its active state alone; ajustando_linha_proa keeps updating its
		// points either way.
		linha_proa.gameObject.SetActive(!linha_proa.gameObject.activeSelf);
	}

	void calcular_oc_vrm_ebl()
	{
		Raycast_Radar_Script radar = this.GetComponent<Raycast_Radar_Script>();
		// Ship yaw in degrees, used to rotate the image offset.
		float heading = pos_navio.transform.eulerAngles.y;

		if (oc_ebl1 != Vector3.zero)
		{
			// With an off-center point the circle object moves to that point plus the rotated
			// offset, minus how far the camera stands from where the ship was at pick time;
			// without one it sits on its parent's origin.
			ebl1.gameObject.transform.position = new Vector3(oc_ebl1.x + radar.offset_img_x * Mathf.Cos(heading * Mathf.Deg2Rad) + radar.offset_img_y * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.x - this.navio_pos_rel_1.x), 0f, oc_ebl1.z + radar.offset_img_y * Mathf.Cos(heading * Mathf.Deg2Rad) - radar.offset_img_x * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.z - this.navio_pos_rel_1.z));
		}
		else
		{

			ebl1.transform.localPosition = Vector3.zero;
		}
		if (oc_ebl2 != Vector3.zero)
		{
			ebl2.gameObject.transform.position = new Vector3(oc_ebl2.x + radar.offset_img_x * Mathf.Cos(heading * Mathf.Deg2Rad) + radar.offset_img_y * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.x - this.navio_pos_rel_2.x), 0f, oc_ebl2.z + radar.offset_img_y * Mathf.Cos(heading * Mathf.Deg2Rad) - radar.offset_img_x * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.z - this.navio_pos_rel_2.z));
		}
		else
		{
			ebl2.transform.localPosition = Vector3.zero;
		}
		// Each bearing line is placed from the same point as the circle of its pair.
		if (oc_ebl1 != Vector3.zero)
		{
			vrm1.gameObject.transform.position = new Vector3(oc_ebl1.x + radar.offset_img_x * Mathf.Cos(heading * Mathf.Deg2Rad) + radar.offset_img_y * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.x - this.navio_pos_rel_1.x), 0f, oc_ebl1.z + radar.offset_img_y * Mathf.Cos(heading * Mathf.Deg2Rad) - radar.offset_img_x * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.z - this.navio_pos_rel_1.z));
		}
		else
		{
			vrm1.transform.localPosition = Vector3.zero;
		}
		if (oc_ebl2 != Vector3.zero)
		{
			vrm2.gameObject.transform.position = new Vector3(oc_ebl2.x + radar.offset_img_x * Mathf.Cos(heading * Mathf.Deg2Rad) + radar.offset_img_y * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.x - this.navio_pos_rel_2.x), 0f, oc_ebl2.z + radar.offset_img_y * Mathf.Cos(heading * Mathf.Deg2Rad) - radar.offset_img_x * Mathf.Sin(heading * Mathf.Deg2Rad) - (this.main_camera.transform.position.z - this.navio_pos_rel_2.z));
		}
		else
		{
			vrm2.transform.localPosition = Vector3.zero;
		}
		// The armed pick is taken on the next left click, or at once when click_oc_ebl is set.
		if (oc_ebl1_bool)
		{
			if (Input.GetMouseButtonDown(0) || click_oc_ebl == true)
			{
				click_oc_ebl = false;
				Vector3 screenPos; //Possition of the click
				Vector2 clickPos = new Vector2(); // localizar de onde o mouse tá vindo
				clickPos.x = Input.mousePosition.x;
				clickPos.y = Input.mousePosition.y;
				// Pointer projected at the camera's near clip plane depth.
				screenPos = main_camera.ScreenToWorldPoint(new Vector3(clickPos.x, clickPos.y, main_camera.nearClipPlane));
				// Stored relative to onwship_reference so it can be re-placed after the offset
				// changes.
				screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x, 0f, screenPos.z - this.onwship_reference.transform.position.z);
				// Zero also means unset, so a click exactly on onwship_reference leaves the pair
				// without an off-center point.
				oc_vrm1 = oc_ebl1 = oc_ebl1_base = screenPos;

				ebl1_center.gameObject.SetActive(true);

				// Cross of five points with arm length range / 60: north tip, south tip, center,
				// east tip, west tip; range 11112 m gives arms of 185.2 m.
				ebl1_center.positionCount = 5;

				reference.transform.position = screenPos;
				
				reference.transform.eulerAngles = new Vector3(0, 0, 0);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl1_center.SetPosition(0, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
				ebl1_center.SetPosition(1, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl1_center.SetPosition(2, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, 90, 0);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl1_center.SetPosition(3, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
				ebl1_center.SetPosition(4, reference.transform.position);


				// One click serves the whole pair, so both flags are lowered.
				oc_vrm1_bool = oc_ebl1_bool = false;
				// Ship position at pick time, the base for the motion correction in later frames.
				navio_pos_rel_1 = this.GetComponent<Raycast_Radar_Script>().navio.transform.position;

			}
		}
		if (oc_ebl2_bool)
		{
			if (Input.GetMouseButtonDown(0) || click_oc_ebl == true)
			{
				click_oc_ebl = false;
				Vector3 screenPos; //Possition of the click 
				Vector2 clickPos = new Vector2(); // localizar de onde o mouse tá vindo
				clickPos.x = Input.mousePosition.x;
				clickPos.y = Input.mousePosition.y;
				screenPos = main_camera.ScreenToWorldPoint(new Vector3(clickPos.x, clickPos.y, main_camera.nearClipPlane));
				screenPos = new Vector3(screenPos.x - this.onwship_reference.transform.position.x, 0f, screenPos.z - this.onwship_reference.transform.position.z);
				// Same pick for the second pair, stored in its own fields.
				oc_vrm2 = oc_ebl2 = oc_ebl2_base = screenPos;

				ebl2_center.gameObject.SetActive(true);
				ebl2_center.positionCount = 5;
				reference.transform.position = screenPos;
				
				reference.transform.eulerAngles = new Vector3(0, 0, 0);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl2_center.SetPosition(0, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
				ebl2_center.SetPosition(1, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl2_center.SetPosition(2, reference.transform.position);
				reference.transform.eulerAngles = new Vector3(0, 90, 0);
				reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
				ebl2_center.SetPosition(3, reference.transform.position);
				reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
				ebl2_center.SetPosition(4, reference.transform.position);
				// Disarms the second pair and records the ship position for it.
				oc_vrm2_bool = oc_ebl2_bool = false;
				navio_pos_rel_2 = this.GetComponent<Raycast_Radar_Script>().navio.transform.position;

			}
		}
		// Runs after any pick so a new cross is rebuilt in the same frame.
		recalc_ebl_center();
	}
	public void ligar_oc_vrm_ebl(int valor)
	{
		// Toggle: with no point set it arms a pick; with one set it clears all three points and
		// hides the cross.
		if (valor == 0)
		{
			if (oc_ebl1 == Vector3.zero)
			{
				oc_ebl1_bool = true;
			}
			else
			{
				oc_ebl1 = oc_vrm1 = oc_ebl1_base = Vector3.zero;
				ebl1_center.gameObject.SetActive(false);
			}
		}
		else if (valor == 1)
		{
			if (oc_ebl2 == Vector3.zero)
			{
				oc_ebl2_bool = true;
			}
			else
			{
				oc_ebl2 = oc_vrm2 = oc_ebl2_base = Vector3.zero;
				ebl2_center.gameObject.SetActive(false);
			}

		}
	}

	void recalc_ebl_center()
	{
		if (ebl1_center.gameObject.activeSelf)
		{
			// Point count is reset on every rebuild, and the arms follow the current range, so
			// changing range resizes the cross.
			ebl1_center.positionCount = 5;
			Raycast_Radar_Script radar = this.GetComponent<Raycast_Radar_Script>();
			// The cross is rebuilt every frame from the own ship's position, where the line starts,
			// so it follows the moving picture even while the line is off.
			reference.transform.position = new Vector3(ownship_real.transform.position.x + oc_ebl1.x - (this.main_camera.transform.position.x - this.navio_pos_rel_1.x), 0f, ownship_real.transform.position.z + oc_ebl1.z - (this.main_camera.transform.position.z - this.navio_pos_rel_1.z));
			
			reference.transform.eulerAngles = new Vector3(0, 0, 0);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl1_center.SetPosition(0, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
			ebl1_center.SetPosition(1, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl1_center.SetPosition(2, reference.transform.position);
			reference.transform.eulerAngles = new Vector3(0, 90, 0);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl1_center.SetPosition(3, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
			ebl1_center.SetPosition(4, reference.transform.position);
		}
		if (ebl2_center.gameObject.activeSelf)
		{
			ebl2_center.positionCount = 5;
			Raycast_Radar_Script radar = this.GetComponent<Raycast_Radar_Script>();
			// Same cross for the second pair, placed from the own ship plus its point, minus the
			// camera's distance from the ship position stored at its pick.
			reference.transform.position = new Vector3(ownship_real.transform.position.x + oc_ebl2.x - (this.main_camera.transform.position.x - this.navio_pos_rel_2.x), 0f, ownship_real.transform.position.z + oc_ebl2.z - (this.main_camera.transform.position.z - this.navio_pos_rel_2.z));
			
			reference.transform.eulerAngles = new Vector3(0, 0, 0);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl2_center.SetPosition(0, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
			ebl2_center.SetPosition(1, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl2_center.SetPosition(2, reference.transform.position);
			reference.transform.eulerAngles = new Vector3(0, 90, 0);
			reference.transform.Translate(0.0f, 0.0f, radar.range_list[radar.range_atual] / 60);
			ebl2_center.SetPosition(3, reference.transform.position);
			reference.transform.Translate(0.0f, 0.0f, -2 * radar.range_list[radar.range_atual] / 60);
			ebl2_center.SetPosition(4, reference.transform.position);
		}
	}
}
