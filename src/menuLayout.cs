using UnityEngine;

/// <summary>
/// Awake runs before Start, so Start reads panelHeight and numberButtons after they are set.
/// </summary>
public class menuLayout : MonoBehaviour 
{
	private RectTransform panelRect;
	private UnityEngine.UI.GridLayoutGroup panelGrid;
	private float panelHeight;
	private float numberButtons;

	public float button_heightMax = 140.0f;
	public float grid_spacingYMax = 25.0f;
	
	public float button_heightMin = 120.0f;
	public float grid_spacingYMin = 15.0f;
	// Use this for initialization
	void Awake () 
	{
		panelRect = this.GetComponent<RectTransform>();
		panelHeight = panelRect.rect.height;
		panelGrid = this.GetComponent<UnityEngine.UI.GridLayoutGroup>();
		numberButtons = this.transform.childCount;
	}

	void Start()
	{
		// Two buttons per row; for example, 5 children give 3 rows.
		float num = Mathf.Ceil(numberButtons / 2.0f);
		float height = panelHeight /num;
		Debug.Log(height);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
