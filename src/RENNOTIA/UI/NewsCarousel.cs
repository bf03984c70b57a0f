/*
 * A three-slot news slider. On first enable it hides the slots and downloads a JSON feed, and
 * LoadData fills in titles, texts, links and images. ShowNews sets a target offset that Update
 * eases toward through an AnimationCurve, and Update also advances to the next slide every
 * changeNewsTime seconds. Download coroutines run on the game instance when it exists, so they do
 * not stop when this object is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using RENNOTIA.Util;
using System.Collections.Generic;

namespace RENNOTIA.UI
{

public class NewsCarousel : MonoBehaviour 
{
	/// <summary>
	/// Every array is indexed by news slot 0 to 2, and the code assumes three entries in each.
	/// </summary>
	public RectTransform[] panel_news = new RectTransform[3];


	public Text[] news_text = new Text[3]; // News body
	public Text[] news_title = new Text[3]; // News
	public Image[] news_img = new Image[3]; // News

	public Transform[] news_readMore = new Transform[3];

	public Button btnBanner;

	public float animSpeed = 1.0f;
	public float changeNewsTime = 7.0f;

	public string bannerURL = "http://www.studio.example";

	public float normTime = 0.0f;

	public float startPos = 0.0f;
	public float targetPos = 0.0f;

	public AnimationCurve curve;

	public string[] linkURL = new string[3];


	public UnityEngine.UI.Button btn0,btn1,btn2;
	EventSystem eventSystem;
	public Color col_btnSelected;
	public Color col_btnNormal;

	void OnEnable()
	{
		// myRT and eventSystem are looked up on each enable, and a GameObject named EventSystem
		// must exist.
		myRT = GetComponent<RectTransform>();

		GameObject goES = GameObject.Find("EventSystem");
		eventSystem = goES.GetComponent<EventSystem>();


		// newsDownloaded becomes true only after the download finishes, so enabling the object
		// again before then starts a second download.
		if(!newsDownloaded)
		{
			for(int i=0;i < news_img.Length;i++)
			{
				news_text[i].gameObject.SetActive(false);
				news_title[i].gameObject.SetActive(false);
				news_img[i].gameObject.SetActive(false);
			}

			if(RENNOTIA.OGAT.Game.instance != null)
				RENNOTIA.OGAT.Game.instance.StartCoroutine(downloadNews());
			else
				StartCoroutine(downloadNews());
		}
	}

	void Start()
	{
		ShowNews(0);
	}
	public bool newsDownloaded = false;
	IEnumerator downloadNews()
	{
		WWW www = new WWW("https://news.game.example/api/getNews");

		yield return www;

		// When the request completes, the text goes to LoadData and the timer restarts, so the
		// first slide gets a full interval.
		LoadData(www.text);
		newsDownloaded = true;
		elapsed = 0.0f;
	}

	private void SetBtnColor(UnityEngine.UI.Button btn,Color col)
	{
		// ColorBlock is a struct, so it is copied, edited and assigned back for the change to take
		// effect.
		ColorBlock col_block = btn.colors;
		col_block.normalColor = col;
		btn.colors = col_block;
	}



	public void ShowNews(int index)
	{
		currentNewsIndex = index;
		elapsed = 0.0f;
		normTime  = 0.0f;
		// The slide starts from panel 0's current position, so calling ShowNews mid-slide
		// continues smoothly. Example: with a width of 600, index 2 targets -1200, which places
		// panel 2 at 0.
		startPos = panel_news[0].anchoredPosition.x;
		float width = myRT.sizeDelta.x;
		switch(index)
		{
		case 0:				
			targetPos = 0.0f;
			SetBtnColor(btn0,col_btnSelected);
			SetBtnColor(btn1,col_btnNormal);
			SetBtnColor(btn2,col_btnNormal);
			break;
		case 1:
			targetPos = -width;
			SetBtnColor(btn0,col_btnNormal);
			SetBtnColor(btn1,col_btnSelected);
			SetBtnColor(btn2,col_btnNormal);
			break;
		case 2:
			targetPos = -width*2;
			SetBtnColor(btn0,col_btnNormal);
			SetBtnColor(btn1,col_btnNormal);
			SetBtnColor(btn2,col_btnSelected);
			break;
		}

		// The read-more control is shown only when the slot has a non-empty link.
		news_readMore[currentNewsIndex].gameObject.SetActive(linkURL[currentNewsIndex] != string.Empty);

		// Re-enables Update in case the component was disabled.
		enabled = true;
		eventSystem.SetSelectedGameObject(null);
	}

	public float elapsed = 0.0f;

	int currentNewsIndex = 0;
	RectTransform myRT;
	void Update()
	{	
		elapsed += Time.deltaTime;

		// Subtracting instead of zeroing keeps the leftover time, and (index+1)%3 wraps slide 2
		// back to 0.
		if(elapsed > changeNewsTime)
		{
			elapsed -= changeNewsTime;
			ShowNews((currentNewsIndex+1)%3);
		}

		if(normTime <= 1.0f)
		{
			// normTime grows until it passes 1 and then stops. With animSpeed 1, a slide takes
			// about one second.
			normTime += Time.deltaTime * animSpeed;

			float val = curve.Evaluate(normTime);

			float width = myRT.sizeDelta.x;
			Vector2 p = panel_news[0].anchoredPosition;

			p.x = Mathf.Lerp(startPos,targetPos,val);
			panel_news[0].anchoredPosition = p;
			
			// Panels 1 and 2 follow panel 0 at one and two widths to the right.
			p.x += width;
			panel_news[1].anchoredPosition = p;

			p.x += width;
			panel_news[2].anchoredPosition = p;
		}
	}

	/// <summary>
	/// Expects an object with a "newsData" array, whose items have title, text, link and imgURL,
	/// and a "banner" object with link and img. Any cast or missing-key error is caught and logged
	/// together with the raw JSON. Slots filled before the error keep their data.
	/// </summary>
	public void LoadData(string jsonData)
	{
		try
		{
			Dictionary<string, object> deserializedData = (Dictionary<string, object>)MiniJSON.Deserialize(jsonData);
			
			List<object> deserializedList = (List<object>)deserializedData["newsData"];
			for(int i=0;i < deserializedList.Count;i++)
			{
				Dictionary<string, object>deserializedIndex = (Dictionary<string, object>)deserializedList[i];
				news_title[i].text = (string)deserializedIndex["title"];
				news_text[i].text = (string)deserializedIndex["text"];
				
				news_text[i].gameObject.SetActive(true);
				news_title[i].gameObject.SetActive(true);
				
				linkURL[i] = (string)deserializedIndex["link"];
				
				DownloadImg(news_img[i],(string)deserializedIndex["imgURL"]);
			}
			

			Dictionary<string, object> deserializedBanner = (Dictionary<string, object>)deserializedData["banner"];
			bannerURL = (string)deserializedBanner["link"];
			string imgURL = (string)deserializedBanner["img"];
			
			// The banner image is the Image on the banner button's first child.
			Image bImg = btnBanner.transform.GetChild(0).GetComponent<Image>();
			DownloadImg(bImg,imgURL);
		}
		catch(System.Exception e)
		{
			Debug.LogError(e.ToString()+"\n"+jsonData);
		}
	}
	
	void DownloadImg(Image img, string url)
	{
		if(RENNOTIA.OGAT.Game.instance != null)
			RENNOTIA.OGAT.Game.instance.StartCoroutine(DownloadImageCoro(img,url));
		else
			StartCoroutine(DownloadImageCoro(img,url));
	}
	
	IEnumerator DownloadImageCoro(Image img,string url)
	{
		WWW www = new WWW(url);
		
		yield return www;
		
		// The sprite covers the whole downloaded texture, with its pivot at the bottom-left
		// corner. The image is shown only after the download arrives.
		Sprite s = Sprite.Create(www.textureNonReadable,new Rect(0, 0, www.textureNonReadable.width, www.textureNonReadable.height),Vector2.zero);
		img.sprite = s;
		img.gameObject.SetActive(true);


	}
	
	
	public void ReadMore()
	{
		Analytics.NewEvent("btn",0.0f,"ReadMore");
		Utils.OpenURL(linkURL[currentNewsIndex]);
	}
	
	public void OnBannerClicked()
	{
		Analytics.NewEvent("btn",0.0f,"OpenBanner");
		Utils.OpenURL(bannerURL);
	}
}
}
